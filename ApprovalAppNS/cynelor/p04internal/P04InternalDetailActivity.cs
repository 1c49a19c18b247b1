/*
 * Shows one P04Internal request that arrives as JSON, together with its line items, and lets the
 * approver accept or decline it. OnCreate reads the "item" extra, builds the API service from the
 * application-wide User and sends both action buttons to one handler. FillInfo fills the header
 * fields, formats the amounts, and inflates one row per line item into llResultsItem, or shows the
 * empty-result text when there are none. Accept confirms and decline asks for a reason. Both call
 * callNewThread_SetP04Internal, which hides the empty-result text, shows the progress bar, sends
 * the decision on a new thread and closes the screen on success.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V7.App;
using Newtonsoft.Json;
using MobileDataAccess.JSON;
using MobileDataAccess.Service;
using Android.Graphics;
using Android.Support.V7.Widget;
using MobileDataAccess.Interface;
using ApprovalAppNS.cynelor.Helpers;
using Java.Text;
using Android.Content.Res;
using Android.Text;
using MobileDataAccess.Model;

namespace ApprovalAppNS.cynelor.p04internal
{
    [Activity(Label = "ProPlanListView", Theme = "@style/MyTheme")]
    public class P04InternalDetailActivity : ActionBarActivity
    {
        Android.Support.V7.Widget.Toolbar mToolbarLogged;

        LinearLayout llResultsItem;

        GridLayout gl;
        ProgressBar mProgressBar;
        /// <summary>
        /// Text shown when the request has no line items. It is hidden again when a decision is
        /// sent.
        /// </summary>
        TextView mTxtEmptyResult;
        MobileAPIService mobileAPIService;
        User user;

        P04Internal item;
        int save = 0;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // The caller must supply the request as JSON under "item". Every later step depends on
            // it, including the header title set below.
            item = JsonConvert.DeserializeObject<P04Internal>(this.Intent.GetStringExtra("item"));
            // The cast throws unless the app's application class is User.
            user = (User)this.Application;
            mobileAPIService = new MobileAPIService(user);

            SetContentView(Resource.Layout.ItemP04InternalDetailLayout);           

            mToolbarLogged = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbarLogged);
            SetSupportActionBar(mToolbarLogged);
            SupportActionBar.Title = "ProPlan";

            // The header shows the document number here, not a name.
            FindViewById<TextView>(Resource.Id.tvHeaderTitle).Text = item.DocNum;

            mTxtEmptyResult = FindViewById<TextView>(Resource.Id.txtEmptyResult);

            FindViewById<ImageButton>(Resource.Id.ibHeaderLeft).Click += delegate
            {
                this.Finish();
            };

            mProgressBar = FindViewById<ProgressBar>(Resource.Id.progress_bar);

            llResultsItem = FindViewById<LinearLayout>(Resource.Id.llResultsItem);

            gl = FindViewById<GridLayout>(Resource.Id.gridLayout);

            ImageButton ibActionsButtonsAccept = FindViewById<ImageButton>(Resource.Id.ibActionsButtonsAccept);
            ImageButton ibActionsButtonsDecline = FindViewById<ImageButton>(Resource.Id.ibActionsButtonsDecline);

            ibActionsButtonsAccept.Click += ibActionsButtons_click;
            ibActionsButtonsDecline.Click += ibActionsButtons_click;

            // FillInfo needs item, mTxtEmptyResult and llResultsItem, so it runs after all of them
            // are set.
            FillInfo();
        }

        /// <summary>
        /// Fills the header fields from item first, then builds one row per line item under
        /// llResultsItem.
        /// </summary>
        private void FillInfo()
        {
            Double amount = 0;
            // TryParse uses the current culture and leaves 0 on failure, so an unparsable Amount
            // shows as zero instead of throwing.
            Double.TryParse(item.Amount, out amount);

            FindViewById<TextView>(Resource.Id.ProPlanAgreeNumberTextView).Text = item.AgreeNum;
            FindViewById<TextView>(Resource.Id.ProPlanKopNumberTextView).Text = item.DocNum;
            FindViewById<TextView>(Resource.Id.ProPlanKSMTextView).Text = item.ParKSM;
            FindViewById<TextView>(Resource.Id.ProPlanKSMDescTextView).Text = item.Name;
            FindViewById<TextView>(Resource.Id.ProPlanKSMSubjectTextView).Text = item.Subject;
            FindViewById<TextView>(Resource.Id.ProPlanKSMCostCenterNoTextView).Text = item.COCislo;
            FindViewById<TextView>(Resource.Id.ProPlanKSMCostCenterTypeTextView).Text = item.COType;
            FindViewById<TextView>(Resource.Id.ProPlanKSMCostCenterTextView).Text = item.CONote;

            // The "#,#" format groups thousands and drops the decimals by rounding. With comma
            // grouping, 1234567.8 shows as "1,234,568". A zero amount prints no digits at all,
            // leaving only a space and the currency.
            FindViewById<TextView>(Resource.Id.ProPlanInfoCenterAmountTextView).Text = String.Format("{0:#,#} {1}", amount, item.Currency);

            // With no line items, the empty-result text is shown and no rows are built. The header
            // fields above are already filled by then.
            if (item.Items.Count == 0)
            {
                mTxtEmptyResult.Visibility = ViewStates.Visible;
                return;
            }

            int pos = 0;
            IList<View> rows = new List<View>();
            foreach (var i in item.Items)
            {
                // The row is inflated without a parent, so any layout_ attributes on its root are
                // dropped. llResultsItem applies its default parameters when AddView is called
                // below.
                var convertView = LayoutInflater.From(this).Inflate(Resource.Layout.ItemsP04InternalDetailRow, null, false);
                // The cost-centre line joins three fields with commas after a fixed "COCislo: "
                // label.
                convertView.FindViewById<TextView>(Resource.Id.ProPlanInfoDKPTextView).Text = "COCislo: " + i.COCislo + ", " + i.COName + ", " + i.COType;
                convertView.FindViewById<TextView>(Resource.Id.ProPlanKSMDescTextView).Text = i.Name;
                convertView.FindViewById<TextView>(Resource.Id.ProPlanKSMDetailTextView).Text = i.Detail;

                Double itemsAmount = 0;
                Double itemsPrice = 0;
                // The value parsed from Total is treated as the unit price, and the row total is
                // that value times the parsed Amount. For Total "12", Amount "4" and currency EUR,
                // the total reads "48 EUR" and the unit line reads "12 EUR / " followed by MJ. If
                // either value fails to parse, the product is 0 and only the currency shows.
                Double.TryParse(i.Total, out itemsPrice);
                Double.TryParse(i.Amount, out itemsAmount);

                convertView.FindViewById<TextView>(Resource.Id.ProPlanInfoCenterAmountTextView).Text = String.Format("{0:#,#} {1}", itemsPrice * itemsAmount, i.Currency);
                convertView.FindViewById<TextView>(Resource.Id.ProPlanInfoCenterPerPiecePriceTextView).Text = String.Format("{0:#,#} {1} / {2}", itemsPrice, i.Currency, i.MJ);
                // The quantity line uses the raw Amount string, not the parsed number, so it
                // appears exactly as received.
                convertView.FindViewById<TextView>(Resource.Id.ProPlanInfoCenterPieceAmountTextView).Text = String.Format("{0} {1}", i.Amount, i.MJ);                

                rows.Add(convertView);
                pos++;
            }

            // Rows are added only after all of them are built. A single RequestLayout then asks
            // the container to measure them together.
            foreach (var row in rows)
            {
                llResultsItem.AddView(row);
            }

            llResultsItem.RequestLayout();
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            // Only counts how many times state has been saved. Nothing is stored in the bundle, so
            // recreation rebuilds the screen from the intent extra.
            save++;
            base.OnSaveInstanceState(outState);
        }

        protected override void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            base.OnRestoreInstanceState(savedInstanceState);
        }

        private void ibActionsButtons_click(object sender, EventArgs e)
        {
            ImageButton imgBtn = (ImageButton)sender;
            String outErrorMessage = "";

            // Accept leads to callNewThread_SetP04Internal(true, ID, ""). Decline leads to the
            // reason prompt, which sends false with the typed reason.
            switch (imgBtn.Id)
            {
                case Resource.Id.ibActionsButtonsAccept:

                    // A plain confirmation. Only the positive button sends the approval, and the
                    // negative button just closes the dialog.
                    Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
                    alert.SetMessage(Resource.String.alert_dialog_simple_confirm);

                    alert.SetPositiveButton(Resource.String.alert_dialog_common_positive, (senderAlert, args) =>
                    {
                        try
                        {
                            callNewThread_SetP04Internal(true, item.ID, "", out outErrorMessage);                            
                        }
                        catch (ConnectionIntranetException)
                        {
                            ToastHelper.ShowNoInternetConnection(this);
                        }
                    });
                    alert.SetNegativeButton(Resource.String.alert_dialog_common_negative, (senderAlert, args) =>
                    {
                    });

                    Dialog dialog = alert.Create();
                    dialog.Show();
                    break;
                case Resource.Id.ibActionsButtonsDecline:
                    // Declining sends nothing until the reason dialog receives non-empty text.
                    ShowAlertDialogWithReasonForOneItem(item.ID, Resource.String.alert_dialog_item_decline_title, false);
                    break;
                default:
                    break;
            }

            ToastHelper.ShowOutputMessage(this, outErrorMessage);
        }

        /// <summary>
        /// Sends one decision for one ID on a new Java thread and returns straight away. The user
        /// sees the outcome only through the toast posted back to the UI thread.
        /// </summary>
        private Boolean callNewThread_SetP04Internal(Boolean decision, String id, String reason, out String errorMessage)
        {
            errorMessage = "";
            Boolean isErrorMain = false;

            try
            {
                // The async lambda makes Run return at the first await. Every exception from the
                // model or the service call is caught inside the lambda, never by the outer try.
                new Java.Lang.Thread(new Java.Lang.Runnable(async () =>
                {
                    bool isError = false;
                    bool isDataOK = false;
                    String result = "";

                    try
                    {
                        P04IntModel model = new P04IntModel() { Decision = decision, Reason = reason };
                        // Ids is a list, but this method sends exactly one ID with the shared
                        // decision and reason.
                        model.Ids.Add(id);

                        var task = mobileAPIService.CallSetP04Internal(model);

                        JSONReturnSetCollections results = await task;
                        // Any item with Status true marks success and closes the screen, and all
                        // messages are concatenated without a separator. For example, (false,
                        // "A.") and (true, "B.") toast "A.B." and then finish.
                        if (task.IsCompleted)
                        {
                            foreach (JSONReturnSetStatus js in results.Items)
                            {
                                if (js.Status)
                                {
                                    isDataOK = true;
                                }

                                result += js.Message;
                            }
                        }

                    }
                    catch (Java.Lang.Exception)
                    {
                        // Both exception kinds only mark failure. The UI then shows the
                        // no-connection toast regardless of the cause.
                        isError = true;
                    }

                    catch (System.Exception)
                    {
                        isError = true;
                    }

                    // UI changes must go back to the main thread; when the server accepts the
                    // decision the activity closes, otherwise it stays open so the user can retry.
                    RunOnUiThread(() =>
                    {
                        mProgressBar.Visibility = ViewStates.Invisible;

                        if (isError)
                        {
                            ToastHelper.ShowNoInternetConnection(this);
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
                }
                )).Start();

                // Both visibility changes run on the calling thread right after Start. The UI
                // callback later hides the progress bar but leaves the empty-result text hidden.
                mTxtEmptyResult.Visibility = ViewStates.Invisible;
                mProgressBar.Visibility = ViewStates.Visible;
            }
            catch (System.Exception)
            {
                // Reached only when creating or starting the thread fails. Request failures are
                // handled inside the thread.
                ToastHelper.ShowNoInternetConnection(this);
            }


            if (!isErrorMain)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Shows the message resource resId above a text field and sends a negative decision for id
        /// once a reason is typed.
        /// </summary>
        public void ShowAlertDialogWithReasonForOneItem(String id, int resId, Boolean fromDialog = false)
        {
            String outErrorMessage = "";

            Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
            alert.SetMessage(resId);

            EditText input = new EditText(this);
            input.SetHint(Resource.String.alert_dialog_item_decline_edittext_hint);
            LinearLayout.LayoutParams lp = new LinearLayout.LayoutParams(
                    ViewGroup.LayoutParams.MatchParent,
                    ViewGroup.LayoutParams.MatchParent);
            // SetMargins takes pixels, so this is 10 px per side whatever the screen density.
            lp.SetMargins(10, 0, 10, 0);
            input.LayoutParameters = lp;

            alert.SetView(input);

            alert.SetPositiveButton(Resource.String.alert_dialog_common_positive, (senderAlert, args) =>
            {
                try
                {
                    
                    String removeReason = input.Text.ToString();
                    // Empty input shows an error toast and reopens a new copy of this dialog with
                    // an empty field. Input made only of spaces counts as a reason.
                    if (string.IsNullOrEmpty(removeReason))
                    {
                        Toast.MakeText(this, Resource.String.alert_dialog_item_decline_edittext_error_prompt, ToastLength.Short).Show();
                        ShowAlertDialogWithReasonForOneItem(id, resId, fromDialog);                        
                    }
                    else
                    {
                        callNewThread_SetP04Internal(false, id, removeReason, out outErrorMessage);
                    }
                }
                catch (ConnectionIntranetException)
                {
                    ToastHelper.ShowNoInternetConnection(this);
                }
            });
            alert.SetNegativeButton(Resource.String.alert_dialog_common_negative, (senderAlert, args) =>
            {
            });

            Dialog dialog = alert.Create();
            dialog.Show();
        }

        public class Utility
        {
            /// <summary>
            /// Fixes a ListView's height to the sum of its measured rows so it shows them all
            /// without scrolling. A list with no adapter is left alone.
            /// </summary>
            public static void SetListViewHeightBasedOnChildren(ListView listView)
            {
                IListAdapter listAdapter = listView.Adapter;
                if (listAdapter == null)
                {
                    return;
                }

                int totalHeight = 0;
                // The width is capped at the list's current width, and the height spec 0 below
                // means UNSPECIFIED, so rows take their natural height. The list should already be
                // laid out for the width to be meaningful.
                int desiredWidth = View.MeasureSpec.MakeMeasureSpec(listView.Width, MeasureSpecMode.AtMost);

                for (int i = 0; i < listAdapter.Count; i++)
                {
                    View listItem = listAdapter.GetView(i, null, listView);
                    listItem.Measure(desiredWidth, 0);
                    totalHeight += listItem.MeasuredHeight;

                }
                ViewGroup.LayoutParams par = listView.LayoutParameters;
                // Adds one divider between rows plus 20 px. For 4 rows of 50 px and a 1 px
                // divider: 200 + 3 + 20 = 223. With no rows the result is 20 − DividerHeight.
                par.Height = totalHeight + (listView.DividerHeight * (listAdapter.Count - 1)) + 20;
                listView.LayoutParameters = par;
                listView.RequestLayout();
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // Inflates menu_main, then returns the base class's answer on whether to show the
            // menu.
            this.MenuInflater.Inflate(Resource.Menu.menu_main, menu);
            return base.OnCreateOptionsMenu(menu);
        }
    }
}
