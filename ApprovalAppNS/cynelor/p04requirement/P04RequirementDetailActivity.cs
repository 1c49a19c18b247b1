/*
 * Shows one requirement received as JSON in the "item" extra, with its header fields and one
 * inflated row per line item, and lets the user approve it or reject it with a reason. A decision
 * sends that single ID through MobileAPIService on a new Java thread. The UI callback toasts the
 * server's messages and finishes the screen when any status is OK. The item field is shared by
 * FillInfo, the buttons and that callback, and it is read once and never reloaded.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using MobileDataAccess.JSON;
using Newtonsoft.Json;
using Android.Support.V4.Widget;
using Android.Text.Style;
using Android.Text;
using Android.Text.Method;
using Android.Text.Util;
using Android.Provider;
using MobileDataAccess.Interface;
using MobileDataAccess.Service;
using Android.Views.Animations;
using MobileDataAccess.Model;
using Java.Lang;
using ApprovalAppNS.cynelor.Helpers;
using AlertDialog = Android.App.AlertDialog;

namespace ApprovalAppNS.cynelor.p04requirement
{
    [Activity(Label = "ProPlanListView", Theme = "@style/MyTheme")]
    public class P04RequirementDetailActivity : ActionBarActivity
    {
        private Android.Support.V7.Widget.Toolbar mToolbarLogged;
        private List<P04Requirement> mItems;
        LinearLayout llResultsItem;
        GridLayout gl;
        private ProgressBar mProgressBar;
        private TextView mTxtEmptyResult;
        private MobileAPIService mobileAPIService;
        private User user;
        /// <summary>
        /// The requirement on screen; its ID is what both decision buttons send.
        /// </summary>
        private P04Requirement item;
        int save = 0;
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            item = JsonConvert.DeserializeObject<P04Requirement>(Intent.GetStringExtra("item"));
            mItems = new List<P04Requirement>();

            user = (User)Application;
            mobileAPIService = new MobileAPIService(user); //novy nez v OnCreate, aby se vykonal v UI threadu

            // Set our view from the layout resource
            SetContentView(Resource.Layout.p04_requirement_detail);

            //app content
            mToolbarLogged = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar_header);
            SetSupportActionBar(mToolbarLogged);
            SupportActionBar.Title = "ProPlan";         //Android.Support.V7.App.AppCompatActivity

            // The header shows the document number in place of a module name.
            FindViewById<TextView>(Resource.Id.txtSwipeModuleName).Text = item.DocNum;

            mTxtEmptyResult = FindViewById<TextView>(Resource.Id.txt_empty_result);
            FindViewById<ImageButton>(Resource.Id.ibBack).Click += delegate
            {
                Finish();
            };
            mProgressBar = FindViewById<ProgressBar>(Resource.Id.progress_bar);
            llResultsItem = FindViewById<LinearLayout>(Resource.Id.LLResultsItem);
            gl = FindViewById<GridLayout>(Resource.Id.GLheader);

            ImageButton ibActionY = FindViewById<ImageButton>(Resource.Id.ibActionY);
            ImageButton ibActionN = FindViewById<ImageButton>(Resource.Id.ibActionN);
            ibActionY.Click += ibActionsButtons_click;
            ibActionN.Click += ibActionsButtons_click;

            // FillInfo runs only here, so the rows reflect the item as it was passed in.
            FillInfo();
        }

        /// <summary>
        /// Fills the header and appends one row per line item. A failed parse leaves
        /// DateTime.MinValue and 0. The format "#,#" prints zero as an empty string, so a bad
        /// amount shows only the currency, and a bad date shows 01.01.0001 00:00. Parsing and
        /// grouping follow the current culture, so 1234567.8 becomes 1,234,568 in en-US.
        /// </summary>
        private void FillInfo()
        {
            DateTime date_created = DateTime.MinValue;
            DateTime.TryParse(item.CreatedTime, out date_created);
            double Requirement_amount = 0;
            double.TryParse(item.RequirementAmount, out Requirement_amount);

            FindViewById<TextView>(Resource.Id.txtDocNumV).Text = item.DocNum;
            FindViewById<TextView>(Resource.Id.txtCreatedTimeV).Text        = string.Format("{0:dd.MM.yyyy HH:mm}", date_created);     //Created time
            FindViewById<TextView>(Resource.Id.txtRequirementAmountV).Text       = string.Format("{0:#,#} {1}", Requirement_amount, item.RequirementCurrency);     //Requirement amount & currency
            FindViewById<TextView>(Resource.Id.txtCustomerNameV).Text        = item.nameConsumer;     //Name of the subject
            FindViewById<TextView>(Resource.Id.txtNameV).Text = item.Name;     //Name of the subject
            FindViewById<TextView>(Resource.Id.txtRequirementTypeV).Text       = item.RequirementType;     //Requirement type
            FindViewById<TextView>(Resource.Id.txtFOVCisloV).Text          = item.COCislo;     //Financial organization unit number
            FindViewById<TextView>(Resource.Id.txtFOVNameV).Text               = item.COName;     //Financial organization unit name
            FindViewById<TextView>(Resource.Id.txtCONoteV).Text               = item.CONote;     //Comment

            //itemy
            if (item.Items.Count == 0)
            {
                // With no line items the empty text shows and no rows are added.
                mTxtEmptyResult.Visibility = ViewStates.Visible;
                return;
            }
            int i = 0;
            IList <View> layouts = new List<View>();

            foreach (P04RequirementItem requirementItem in item.Items)
            {
                // Inflating with a null root drops the row layout's own root layout parameters, so
                // AddView gives each row the container's defaults.
                View child = LayoutInflater.From(this).Inflate(Resource.Layout.p04_requirement_detail_row, null);

                //KSM kod
                ((TextView)child.FindViewById(Resource.Id.txtKSMCodeItemV)).Text = "KSMCode: " + requirementItem.KSMCode;

                ((TextView)child.FindViewById(Resource.Id.txtNameItemV)).Text = requirementItem.Name;                     //Name
                ((TextView)child.FindViewById(Resource.Id.txtDetailItemV)).Text = requirementItem.Detail;                   //Detail

                // The Price line is unit price times amount: Price "1200" and Amount "3" give
                // 3600, shown as 3,600 plus the currency in en-US. The Value line shows the unit
                // price per MJ, and the Amount line prints the raw string.
                double localPrice = 0;
                double.TryParse(requirementItem.Price, out localPrice);
                double localAmount = 0;
                double.TryParse(requirementItem.Amount, out localAmount);
                ((TextView)child.FindViewById(Resource.Id.txtPriceItemV)).Text = string.Format("{0:#,#} {1}", localPrice * localAmount, requirementItem.Currency);   //Price
                ((TextView)child.FindViewById(Resource.Id.txtValueItemV)).Text = string.Format("{0:#,#} {1} / {2}", localPrice, requirementItem.Currency, requirementItem.MJ);
                ((TextView)child.FindViewById(Resource.Id.txtAmountItemV)).Text = string.Format("{0} {1}", requirementItem.Amount, requirementItem.MJ);   //Amount

                layouts.Add(child);
                i++;
            }

            // Rows are inflated first and attached together afterwards.
            foreach (var layout in layouts)
                llResultsItem.AddView(layout);


            llResultsItem.RequestLayout();
        }

        /// <summary>
        /// Tridni trida s metodami pro upravu pozic v listView 
        /// </summary>
        public class Utility
        {
            /// <summary>
            /// Each adapter row is measured at most the list's current width with an unspecified
            /// height, since a spec of 0 means unspecified. The list's height becomes the sum, plus
            /// one divider between each pair of rows, plus 20 pixels.
            /// </summary>
            public static void SetListViewHeightBasedOnChildren(ListView listView)
            {
                IListAdapter listAdapter = listView.Adapter;  //first get the adapter of the passed ListView...
                if (listAdapter == null)  // pre-condition
                {
                    return;
                }


                int totalHeight = 0;
                int desiredWidth = View.MeasureSpec.MakeMeasureSpec(listView.Width, MeasureSpecMode.AtMost);
                for (int i = 0; i < listAdapter.Count; i++)
                {
                    View listItem = listAdapter.GetView(i, null, listView);
                    listItem.Measure(desiredWidth, 0);
                    totalHeight += listItem.MeasuredHeight;
                }

                ViewGroup.LayoutParams layoutParams = listView.LayoutParameters; //now set the height to the given ListView...
                // Three rows of 100 px with a 2 px divider give 300 + 4 + 20 = 324; an empty
                // adapter gives 20 minus one divider height, e.g. 18.
                layoutParams.Height = totalHeight
                                          + (listView.DividerHeight * (listAdapter.Count - 1)) + 20; // --> V pripade, ze by byl dividerheight-linka mezi radky tabulky (se zadanou min velikosti 10dp)
                listView.LayoutParameters = layoutParams;
                listView.RequestLayout();
            }
        }

        /// <summary>
        /// Only counts calls; item needs no saving because a recreated activity receives the same
        /// intent and OnCreate reads it again.
        /// </summary>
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
        /// ibActionY asks for confirmation and sends this item's ID; ibActionN opens the reason
        /// dialog. Both dialogs return at once, so the final toast runs with outErrorMessage still
        /// empty.
        /// </summary>
        void ibActionsButtons_click(object sender, EventArgs e)
        {
            ImageButton btn = (ImageButton)sender;
            string outErrorMessage = "";

            switch (btn.Id)
            {
                case Resource.Id.ibActionY:
                    AlertDialog.Builder alertApprove = new AlertDialog.Builder(this);
                    alertApprove.SetMessage(Resource.String.warning_approve_confirm);
                    alertApprove.SetPositiveButton(Resource.String.yes, (senderAlert, args) =>
                    {
                        try
                        {
                            // Decision true with an empty reason; the callback reports the
                            // outcome, not this call.
                            callNewThread_SetP04Requirement(true, item.ID, "", out outErrorMessage);
                        }
                        catch (ConnectionIntranetException e1)
                        {
                            ToastHelper.ShowNoInternetConnection(this);
                        }
                    });
                    alertApprove.SetNegativeButton(Resource.String.no, (senderAlert, args) =>
                    {

                    });
                    Dialog dialog1 = alertApprove.Create();
                    dialog1.Show();
                    break;
                case Resource.Id.ibActionN:
                    ShowAlertDialogWithReasonForOneItem(item.ID, Resource.String.warning_unapprove_confirm);

                    break;
            }
            ToastHelper.ShowOutputMessage(this, outErrorMessage);
        }

        //Volani metody ve vlakne
        bool callNewThread_SetP04Requirement(bool decision, string id, string reason, out string errorMessage)
        {
            // Builds a P04ReqModel with just the given ID, awaits CallSetP04Requirement on a new
            // Java thread and handles the answer in a UI callback. It returns right after starting
            // the thread, before that callback can set isErrorMain, so the result is true and
            // errorMessage stays empty.
            errorMessage = "";
            bool isErrorMain = false;
            try
            {
                // Being async, the Action ends the Java thread's run at the first await; the rest
                // continues off the UI thread, so all view work goes through RunOnUiThread.
                System.Action action = new System.Action(async () =>
                {
                    bool isError = false;
                    bool isDataOK = false;
                    string result = "";
                    try
                    {
                        //vyplnit
                        P04ReqModel model = new P04ReqModel
                        {
                            Decision = decision,
                            Reason = reason,
                        };
                        model.Ids.Add(id);

                        System.Threading.Tasks.Task<JSONReturnSetCollections> task = mobileAPIService.CallSetP04Requirement(model);
                        JSONReturnSetCollections obj = await task;
                        if (task.IsCompleted)
                        {
                            // Messages are joined without a separator, so statuses with A and B
                            // toast as "AB". One OK status is enough for isDataOK, even if others
                            // fail.
                            foreach (var status in obj.Items)
                            {
                                if (status.Status)
                                {
                                    //ok
                                    isDataOK = true;
                                }
                                result += status.Message;
                            }
                        }
                    }
                    catch (Java.Lang.Exception e)
                    {
                        isError = true;
                    }
                    catch (System.Exception e)
                    {
                        isError = true;
                    }
                    // The empty text is set again from item.Items and the progress bar is hidden.
                    // A failure shows the no-connection toast and leaves the screen open for
                    // another try.
                    this.RunOnUiThread(new System.Action(() =>
                    {
                        if (item.Items.Count == 0)
                        {
                            mTxtEmptyResult.Visibility = ViewStates.Visible;
                        }
                        mProgressBar.Visibility = ViewStates.Invisible;

                        if (isError)
                        {
                            ToastHelper.ShowNoInternetConnection(this);
                            isErrorMain = true;
                        }
                        else
                        {
                            Toast.MakeText(this, result, ToastLength.Long)
                              .Show();
                            // When the server accepts the decision the detail screen closes, and
                            // the list screen reloads in its OnResume.
                            if (isDataOK)
                            {
                                Finish();
                            }
                        }
                    }));
                });

                Java.Lang.Thread thread = new Java.Lang.Thread(action);
                thread.Start();

                // Set right after Start on the calling thread, so the progress bar stays visible
                // until the callback hides it.
                mTxtEmptyResult.Visibility = ViewStates.Invisible;
                mProgressBar.Visibility = ViewStates.Visible;

            }
            catch (System.Exception e)
            {
                // Only failures in creating or starting the thread land here; request errors are
                // caught inside the Action.
                ToastHelper.ShowNoInternetConnection(this);
            }
            if (!isErrorMain)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Yes with an empty reason toasts warning_act_need_reason and reopens this dialog with the
        /// same arguments. Otherwise it sends decision false with the reason for id. No does
        /// nothing, and fromDialog is only passed through.
        /// </summary>
        public void ShowAlertDialogWithReasonForOneItem(string id, int resId, bool fromDialog = false)
        {
            string outErrorMessage = "";
            AlertDialog.Builder alert = new AlertDialog.Builder(this);
            alert.SetMessage(resId);

            EditText input = new EditText(this);
            input.SetHint(Resource.String.hint_reason);
            LinearLayout.LayoutParams lp = new LinearLayout.LayoutParams(
                    LinearLayout.LayoutParams.MatchParent,
                    LinearLayout.LayoutParams.MatchParent);
            // These margins are in pixels, not dp.
            lp.SetMargins(10, 0, 10, 0);

            input.LayoutParameters = lp;

            alert.SetView(input);

            alert.SetPositiveButton(Resource.String.yes, (senderAlert, args) =>
            {

                try
                {
                    string reason = input.Text.ToString();
                    if (string.IsNullOrEmpty(reason))
                    {
                        Toast.MakeText(this, Resource.String.warning_act_need_reason, ToastLength.Short).Show();
                        ShowAlertDialogWithReasonForOneItem(id, resId, fromDialog);
                    }
                    else
                    {
                        callNewThread_SetP04Requirement(false, id, reason, out outErrorMessage);
                    }
                }
                catch (ConnectionIntranetException e1)
                {
                    ToastHelper.ShowNoInternetConnection(this);
                }
            });
            alert.SetNegativeButton(Resource.String.no, (senderAlert, args) =>
            {
            });
            Dialog dialog = alert.Create();
            dialog.Show();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.title_activity_p04_requirement_detail, menu);
            return base.OnCreateOptionsMenu(menu);
        }
    }
}
