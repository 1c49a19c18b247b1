/*
 * Shows one travel order, received as JSON in the "item" intent extra, and lets the user approve
 * or deny it. OnCreate deserializes the order and takes the shared User from the Application to
 * build the API service. It then wires the toolbar and the two action buttons and calls FillInfo.
 * FillInfo writes the header fields and cost totals, then adds one inflated view per trip row.
 * Approve asks for confirmation; deny asks for a reason in a dialog that reopens itself while the
 * reason is empty. Both paths end in callNewThread_SetTravelOrder, which sends the decision on a
 * background thread. Back on the UI thread it shows the server messages and closes the screen once
 * any item is accepted.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using Android.Support.V7.App;
using Android.Text;
using ApprovalAppNS.cynelor.Helpers;
using MobileDataAccess.Service;
using MobileDataAccess.JSON;
using AlertDialog = Android.App.AlertDialog;

namespace ApprovalAppNS.cynelor.to
{
    [Activity(Label = "ProPlanListView", Theme = "@style/MyTheme")]
    public class TravelOrderDetailActivity : ActionBarActivity
    {

        /// <summary>
        /// Sizes a ListView to the full height of its rows, so it can sit inside a scrolling parent
        /// and show every row.
        /// </summary>
        public class Utility
        {
            public static void SetListViewHeightBasedOnChildren(ListView listView)
            {
                IListAdapter listAdapter = listView.Adapter;
                if (listAdapter == null)
                {
                    // pre-condition
                    return;
                }
                int totalHeight = 0;
                // The width spec lets each row be at most as wide as the list. The height spec of
                // 0 is Unspecified mode with size 0, so each row takes its natural height.
                int desiredWidth = View.MeasureSpec.MakeMeasureSpec(listView.Width, MeasureSpecMode.AtMost);
                for (int i = 0; i < listAdapter.Count; i++)
                {
                    // Passing null as the convert view makes the adapter build a fresh view for
                    // every position, so each row is measured independently.
                    View listItem = listAdapter.GetView(i, null, listView);
                    listItem.Measure(desiredWidth, 0);
                    totalHeight += listItem.MeasuredHeight;
                }

                ViewGroup.LayoutParams parameters = listView.LayoutParameters;
                // Adds one divider per gap (Count - 1 of them) plus 20 px. Three rows of 50 px
                // with 2 px dividers give 150 + 4 + 20 = 174. An empty adapter gives 20 minus one
                // divider height.
                parameters.Height = totalHeight + (listView.DividerHeight * (listAdapter.Count - 1)) + 20;
                listView.LayoutParameters = parameters;
                listView.RequestLayout();
            }
        }

        //toolbar settings
        private Android.Support.V7.Widget.Toolbar mToolbarLogged;

        private LinearLayout llResultsItem;
        private GridLayout gl;
        private ProgressBar mProgressBar;

        private MobileAPIService mobileAPIService;

        private User user;

        /// <summary>
        /// Set once in OnCreate; FillInfo and both decision paths read it.
        /// </summary>
        private MobileDataAccess.JSON.TravelOrder item;
        private int save;


        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // The launching intent must carry the order as JSON under "item"; the rest of OnCreate
            // and FillInfo dereference the result.
            item = JsonConvert.DeserializeObject<MobileDataAccess.JSON.TravelOrder>(Intent.GetStringExtra("item"));

            // The cast works because User is the registered application object; the service
            // receives that same shared instance.
            user = (User)Application;
            mobileAPIService = new MobileAPIService(user);

            SetContentView(Resource.Layout.list_item_travel_order2);

            mToolbarLogged = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(mToolbarLogged);
            SupportActionBar.Title = "ProPlan";



            FindViewById<TextView>(Resource.Id.tvToolBarStr).Text = item.Name;
            FindViewById<ImageButton>(Resource.Id.ibClose).Click += delegate { Finish(); };

            mProgressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);
            llResultsItem = FindViewById<LinearLayout>(Resource.Id.llResultsItem);
            gl = FindViewById<GridLayout>(Resource.Id.grid_layout_item);

            ImageButton approveButton = FindViewById<ImageButton>(Resource.Id.btnApp);
            ImageButton denyButton = FindViewById<ImageButton>(Resource.Id.btnDen);
            // Both buttons share one handler, which branches on the clicked view's id.
            approveButton.Click += ibActionsButtons_click;
            denyButton.Click += ibActionsButtons_click;

            // Must run after SetContentView and after item is set, since FillInfo looks up views
            // in this layout and reads the order.
            FillInfo();

        }

        private void FillInfo()
        {
            //ID
            TextView tvID = FindViewById<TextView>(Resource.Id.tvID);

            TextView tvDepartCis = FindViewById<TextView>(Resource.Id.tvDepartCis);
            TextView tvName = FindViewById<TextView>(Resource.Id.tvName);

            TextView tvResidence = FindViewById<TextView>(Resource.Id.tvResidence);
            TextView tvPurpose = FindViewById<TextView>(Resource.Id.tvPurpose);

            //Od
            TextView tvStart = FindViewById<TextView>(Resource.Id.tvStart);
            //Do
            TextView tvEnd = FindViewById<TextView>(Resource.Id.tvEnd);

            TextView tvDepartPlace = FindViewById<TextView>(Resource.Id.tvDepartPlace);
            TextView tvDepartType = FindViewById<TextView>(Resource.Id.tvDepartType);

            TextView tvEndPlace = FindViewById<TextView>(Resource.Id.tvEndPlace);

            LinearLayout llTI = FindViewById<LinearLayout>(Resource.Id.llTI);

            TextView tvNoDetails = FindViewById<TextView>(Resource.Id.tvNoDetails);
            TextView tvEndTime = FindViewById<TextView>(Resource.Id.tvEndTime);

            TextView tvTotalFare = FindViewById<TextView>(Resource.Id.tvTotalFare);
            TextView tvTotalLodging = FindViewById<TextView>(Resource.Id.tvTotalLodging);
            TextView tvTotalCatering = FindViewById<TextView>(Resource.Id.tvTotalCatering);
            TextView tvTotalCosts = FindViewById<TextView>(Resource.Id.tvTotalCosts);
            //Cena celkem
            TextView tvTotal = FindViewById<TextView>(Resource.Id.tvTotal);

            //ID
            tvID.Text = item.Id;

            tvDepartCis.Text = item.DepartCis;
            tvName.Text = item.Name;

            //Od
            tvStart.Text = item.Start + " " + item.StartTime;
            //Do
            tvEnd.Text = item.End + " " + item.EndTime;

            tvDepartPlace.Text = item.From;
            tvDepartType.Text = item.To;

            tvResidence.Text = item.Residence;
            //tvPurposeValue
            tvPurpose.Text = item.Purpose;
            tvEndPlace.Text = item.EndTo;

            // Only the activity code "V" shows the end time and the cost totals. Any other value,
            // null included, hides the details panel and shows the no-details text instead.
            if (item.Activity == "V")
            {

                //Place = type
                tvEndTime.Visibility = ViewStates.Visible;
                tvNoDetails.Visibility = ViewStates.Gone;

                //Details
                llTI.Visibility = ViewStates.Visible;

                // "{0:#,#}" prints the number rounded to a whole value, with the current culture's
                // group separator. For example, 12345.6 becomes 12,346 in an English culture. A
                // value of zero formats as an empty string.
                tvTotalFare.Text = String.Format("{0:#,#}", item.TotalFare);
                tvTotalLodging.Text = String.Format("{0:#,#}", item.TotalLodging);
                tvTotalCatering.Text = String.Format("{0:#,#}", item.TotalCatering);
                tvTotalCosts.Text = String.Format("{0:#,#}", item.TotalCosts);
                //Total
                tvTotal.Text = String.Format("{0:#,#}", item.Total);
            }
            else
            {
                tvEndTime.Visibility = ViewStates.Gone;
                tvNoDetails.Visibility = ViewStates.Visible;
                llTI.Visibility = ViewStates.Gone;
            }



            // Rows must not be null; an empty list skips the block and adds no row views.
            if (item.Rows.Count != 0)
            {
                int position = 0;

                IList<View> lst = new List<View>();
                foreach (TravelOrderRow itemRow in item.Rows)
                {
                    //Pridane radky
                    View view = LayoutInflater.From(this).Inflate(Resource.Layout.list_items_travel_order_items2, null, false);
                    //my View on your activity 
                    TextView tvPlaceStart = (TextView)view.FindViewById(Resource.Id.tvPlaceStart);
                    TextView tvDateStart = (TextView)view.FindViewById(Resource.Id.tvDateStart);
                    TextView tvPlaceEnd = (TextView)view.FindViewById(Resource.Id.tvPlaceEnd);
                    TextView tvDateEnd = (TextView)view.FindViewById(Resource.Id.tvDateEnd);
                    TextView tvNumItems = (TextView)view.FindViewById(Resource.Id.tvNumItems);
                    TextView tvPrices = (TextView)view.FindViewById(Resource.Id.tvPrices);

                    // Only the place name is wrapped in <b>, so the fixed label before it stays in
                    // normal weight.
                    tvPlaceStart.SetText(Html.FromHtml("Z: <b>" + itemRow.PlaceStart + "</b>"), TextView.BufferType.Spannable);
                    tvDateStart.Text = (itemRow.DateStart);
                    tvPlaceEnd.SetText(Html.FromHtml("Do: <b>" + itemRow.PlaceEnd + "</b>"), TextView.BufferType.Spannable);
                    tvDateEnd.Text = (itemRow.DateEnd);

                    double tp = 0;
                    // Row amounts arrive as strings. TryParse uses the current culture and leaves
                    // 0 for null or unparsable text, which "{0:#,#}" then shows as nothing after
                    // the label.
                    double.TryParse(itemRow.Total, out tp);

                    double fa = 0;
                    double.TryParse(itemRow.Fare, out fa);

                    double co = 0;
                    double.TryParse(itemRow.Costs, out co);

                    double lo = 0;
                    double.TryParse(itemRow.Lodging, out lo);



                    tvNumItems.SetText(Html.FromHtml("Celkem: <b>" + String.Format("{0:#,#}", tp) + "</b>"), TextView.BufferType.Spannable);
                    // The three amounts go into one TextView, separated into lines by <br />.
                    tvPrices.SetText(Html.FromHtml("Jízdné: <b>" + String.Format("{0:#,#}", fa) + "</b><br />Nocležné: <b>" + String.Format("{0:#,#}", lo) + "</b><br />Ostatní: <b>" + String.Format("{0:#,#}", co) + "</b>"), TextView.BufferType.Spannable);

                    lst.Add(view);
                    position++;
                }

                // All row views are inflated and filled first, then attached in the same order as
                // item.Rows.
                foreach (View v in lst)
                {
                    llResultsItem.AddView(v);
                }
                llResultsItem.RequestLayout();
            }

        }


        protected override void OnSaveInstanceState(Bundle outState)
        {
            save++;
            base.OnSaveInstanceState(outState);
        }

        protected override void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            base.OnRestoreInstanceState(savedInstanceState);
        }

        /// <summary>
        /// Voperace se schvalenim
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ibActionsButtons_click(object sender, EventArgs e)
        {
            // The cast holds because this handler is attached only to the two ImageButtons.
            ImageButton Button = (ImageButton)sender;
            string outErrorMessage = "";
            switch (Button.Id)
            {
                case Resource.Id.btnApp:

                    AlertDialog.Builder dialogApprove = new AlertDialog.Builder(this);

                    dialogApprove.SetMessage(Resource.String.dialogApproveBody);
                    // Confirming starts an approval with an empty reason; the negative button
                    // below only dismisses the dialog.
                    dialogApprove.SetPositiveButton(Resource.String.dialogApproveConfirm, delegate
                    {
                        try
                        {
                            callNewThread_SetTravelOrder(true, item.Id, "", out outErrorMessage);
                        }
                        catch (ConnectionIntranetException)
                        {
                            ApprovalAppNS.cynelor.Helpers.ToastHelper.ShowNoInternetConnection(this);
                        }


                    });
                    dialogApprove.SetNegativeButton(Resource.String.dialogApproveEnd, delegate
                    {

                    });

                    dialogApprove.Create().Show();

                    break;
                case Resource.Id.btnDen:

                    // Denial always goes through the reason dialog, which calls the same
                    // background method with decision false.
                    ShowAlertDialogWithReasonForOneItem(item.Id, Resource.String.dialogDenyBody);

                    break;
            }
            ToastHelper.ShowOutputMessage(this, outErrorMessage);
        }


        /// <summary>
        /// Starts the request on a Java thread and returns as soon as the thread is started. The
        /// server outcome is reported only later, from the UI-thread callback inside.
        /// </summary>
        private bool callNewThread_SetTravelOrder(bool decision, string id, string reason, out string errorMessage)
        {
            errorMessage = "";
            bool isErrorMain = false;
            try
            {
                //THREADS
                new Java.Lang.Thread(async () =>
                {
                    bool isError = false;
                    bool isDataOK = false;

                    string result = "";

                    try
                    {
                        // Builds a request for this single order: Ids holds only this id, Decision
                        // is true to approve or false to deny, and Reason carries the denial text.
                        MobileDataAccess.Model.TravelOrderModel tModel = new MobileDataAccess.Model.TravelOrderModel();
                        tModel.Decision = decision;
                        tModel.Reason = reason;
                        tModel.Ids.Add(id);

                        var task = mobileAPIService.CallSetTravelOrder(tModel);

                        JSONReturnSetCollections results = await task;

                        if (task.IsCompleted)
                        {
                            // isDataOK is set if any item reports success, and only then does
                            // the screen close. Messages from all items are joined with no
                            // separator.
                            foreach (JSONReturnSetStatus itemJSON in results.Items)
                            {
                                if (itemJSON.Status)
                                {
                                    isDataOK = true;
                                }
                                result += itemJSON.Message;
                            }
                        }
                    }
                    catch (Java.Lang.Exception)
                    {
                        // Both Java and .NET exceptions from building the request, the call or the
                        // await land here. Each sets isError, which the UI callback turns into the
                        // no-connection toast.
                        isError = true;
                    }
                    catch (System.Exception)
                    {
                        isError = true;
                    }

                    // Views may be changed only on the UI thread. When the server accepts the
                    // decision the activity closes; otherwise it stays open for another try.
                    RunOnUiThread(() =>
                    {
                        // Hides the spinner shown just after the thread starts, whatever the
                        // outcome.
                        mProgressBar.Visibility = ViewStates.Invisible;
                        if (isError)
                        {
                            ApprovalAppNS.cynelor.Helpers.ToastHelper.ShowNoInternetConnection(this);
                            isErrorMain = true;
                        }
                        else
                        {
                            Toast.MakeText(this, result, ToastLength.Long).Show();
                            if (isDataOK)
                            {
                                this.Finish();
                            }
                        }
                    });
                }).Start();
                // The spinner is shown from the calling UI thread right after Start; the callback
                // above hides it again.
                mProgressBar.Visibility = ViewStates.Visible;
            }
            catch (Exception)
            {
                ApprovalAppNS.cynelor.Helpers.ToastHelper.ShowNoInternetConnection(this);
            }
            if (!isErrorMain) return true;
            return false;
        }


        /// <summary>
        /// fromDialog is only passed on unchanged when the dialog reopens itself.
        /// </summary>
        public void ShowAlertDialogWithReasonForOneItem(string id, int resId, bool fromDialog = false)
        {
            
            string outErrorMessage = "";
            AlertDialog.Builder alert = new AlertDialog.Builder(this);

            alert.SetMessage(resId);

            EditText input = new EditText(this);
            input.SetHint(Resource.String.dialogDenyReason);
            LinearLayout.LayoutParams lp = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent,
                                LinearLayout.LayoutParams.MatchParent);
            // The margins are plain pixel values, 10 on the left and right.
            lp.SetMargins(10, 0, 10, 0);
            input.LayoutParameters = lp;
            alert.SetView(input);

            alert.SetPositiveButton(Resource.String.dialogApproveConfirm, delegate
            {
                try
                {
                    string textInput = input.Text.ToString();

                    // An empty reason shows a toast and opens a fresh copy of this dialog with the
                    // same arguments, so a denial cannot be sent without text. The fresh copy
                    // starts empty. Whitespace such as " " passes this check.
                    if (string.IsNullOrEmpty(textInput))
                    {
                        Toast.MakeText(this, Resource.String.errorMissingReason, ToastLength.Short).Show();
                        ShowAlertDialogWithReasonForOneItem(id, resId, fromDialog);
                    }
                    else
                    {
                        // Sends the denial with the typed reason as decision false.
                        callNewThread_SetTravelOrder(false, id, textInput, out outErrorMessage);
                    }
                }
                catch (ConnectionIntranetException)
                {
                    ApprovalAppNS.cynelor.Helpers.ToastHelper.ShowNoInternetConnection(this);
                }


            });
            alert.SetNegativeButton(Resource.String.dialogApproveEnd, delegate
            {
            });

            alert.Create().Show();
        }



        /// <summary>
        /// Adds overview_menu to the toolbar; the base call's result decides whether the menu is
        /// shown.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {

            MenuInflater.Inflate(Resource.Menu.overview_menu, menu);
            return base.OnCreateOptionsMenu(menu);
        }


    }
}
