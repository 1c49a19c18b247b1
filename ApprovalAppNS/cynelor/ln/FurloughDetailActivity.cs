/*
 * Shows one furlough request that arrives as JSON and lets the approver accept or decline it.
 * OnCreate reads the "item" intent extra, builds the API service from the application-wide User,
 * fills the detail fields through FillInfo and sends both action buttons to one click handler.
 * Accepting asks for a plain confirmation and declining asks for a written reason. Both paths end
 * in callNewThread_SetFurlough, which sends the decision on a new thread, shows the progress bar
 * while it runs and closes the activity when the server reports success. Utility is a nested class
 * that holds a static helper for sizing a ListView to its rows.
 */
using System;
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

namespace ApprovalAppNS.cynelor.ln
{
    [Activity(Label = "ProPlanListView", Theme = "@style/MyTheme")]
    public class FurloughDetailActivity : ActionBarActivity
    {
        Android.Support.V7.Widget.Toolbar mToolbarLogged;

        LinearLayout llResultsItem;

        GridLayout gl;
        ProgressBar mProgressBar;
        MobileAPIService mobileAPIService;
        User user;

        /// <summary>
        /// The request on screen. OnCreate sets it once from the intent extra, and the decision
        /// handlers later read its ID from it.
        /// </summary>
        Furlough item;
        int save = 0;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // The caller must put the request under the "item" extra as JSON. Every later step
            // reads from item, so it has to be set before the layout is filled.
            item = JsonConvert.DeserializeObject<Furlough>(this.Intent.GetStringExtra("item"));
            // The Application object is cast to User, so the app's application class must be User
            // or the cast throws here.
            user = (User)this.Application;
            mobileAPIService = new MobileAPIService(user);

            SetContentView(Resource.Layout.ItemFurloughDetailLayout);           

            mToolbarLogged = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbarLogged);
            SetSupportActionBar(mToolbarLogged);
            SupportActionBar.Title = "ProPlan";

            FindViewById<TextView>(Resource.Id.tvHeaderTitle).Text = item.Name;

            // The header's left button closes this screen without sending anything.
            FindViewById<ImageButton>(Resource.Id.ibHeaderLeft).Click += delegate
            {
                this.Finish();
            };

            mProgressBar = FindViewById<ProgressBar>(Resource.Id.progress_bar);

            llResultsItem = FindViewById<LinearLayout>(Resource.Id.llResultsItem);

            gl = FindViewById<GridLayout>(Resource.Id.gridLayout);

            ImageButton ibActionsButtonsAccept = FindViewById<ImageButton>(Resource.Id.ibActionsButtonsAccept);
            ImageButton ibActionsButtonsDecline = FindViewById<ImageButton>(Resource.Id.ibActionsButtonsDecline);

            // Both buttons share one handler, which tells them apart by view Id.
            ibActionsButtonsAccept.Click += ibActionsButtons_click;
            ibActionsButtonsDecline.Click += ibActionsButtons_click;

            // FillInfo runs last because it needs both item and the inflated layout.
            FillInfo();
        }

        /// <summary>
        /// Copies the request's string fields straight into the text views. Days is the only value
        /// that needs converting, and it goes through ToString.
        /// </summary>
        private void FillInfo()
        {
            TextView IDTextView = FindViewById<TextView>(Resource.Id.IDTextView);
            TextView DateTextView = FindViewById<TextView>(Resource.Id.DateTextView); 
            TextView DepartCisTextView = FindViewById<TextView>(Resource.Id.DepartCisTextView);
            TextView NameTextView = FindViewById<TextView>(Resource.Id.NameTextView);
            TextView StartTextView = FindViewById<TextView>(Resource.Id.StartTextView);
            TextView EndTextView = FindViewById<TextView>(Resource.Id.EndTextView);
            TextView DaysTextView = FindViewById<TextView>(Resource.Id.DaysTextView);
            TextView PlaceTextView = FindViewById<TextView>(Resource.Id.PlaceTextView);
            TextView DescriptionTextView = FindViewById<TextView>(Resource.Id.DescriptionTextView);

            IDTextView.Text = item.ID;
            DateTextView.Text = item.Date;
            DepartCisTextView.Text = item.DepartCis;          
            NameTextView.Text = item.Name;
            StartTextView.Text = item.Start;
            EndTextView.Text = item.End;
            DaysTextView.Text = item.Days.ToString();
            PlaceTextView.Text = item.Place;  
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            // This override only counts how many times state has been saved and adds nothing to
            // the bundle. When the screen is recreated, OnCreate rebuilds it from the intent
            // extra.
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

            // Accept sends callNewThread_SetFurlough with true and an empty reason. Decline sends
            // false with the typed reason.
            switch (imgBtn.Id)
            {
                case Resource.Id.ibActionsButtonsAccept:

                    // Accepting needs only a yes/no confirmation. The request is sent only from
                    // the positive button, and the negative button just closes the dialog.
                    Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
                    alert.SetMessage(Resource.String.alert_dialog_simple_confirm);

                    alert.SetPositiveButton(Resource.String.alert_dialog_common_positive, (senderAlert, args) =>
                    {
                        try
                        {
                            callNewThread_SetFurlough(true, item.ID, "", out outErrorMessage);                            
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
                // Declining goes through the reason dialog, which sends nothing until text is
                // entered.
                case Resource.Id.ibActionsButtonsDecline:
                    ShowAlertDialogWithReasonForOneItem(item.ID, Resource.String.alert_dialog_item_decline_title, false);
                    break;
                default:
                    break;
            }

            ToastHelper.ShowOutputMessage(this, outErrorMessage);
        }

        /// <summary>
        /// Sends one decision for one ID on a new Java thread and returns straight away. The
        /// outcome reaches the user only through the toast posted back to the UI thread, so callers
        /// cannot wait for it here.
        /// </summary>
        private Boolean callNewThread_SetFurlough(Boolean decision, String id, String reason, out String errorMessage)
        {
            errorMessage = "";
            Boolean isErrorMain = false;

            try
            {
                // The Runnable wraps an async lambda, so the thread's Run returns at the first
                // await and the rest finishes as a continuation. Exceptions from building the
                // model or calling the service are caught inside this lambda, not by the outer
                // try.
                new Java.Lang.Thread(new Java.Lang.Runnable(async () =>
                {
                    bool isError = false;
                    bool isDataOK = false;
                    String result = "";

                    try
                    {
                        // Ids is a collection, but this method adds exactly one ID, and that ID
                        // shares the single decision and reason.
                        FurloughModel model = new FurloughModel() { Decision = decision, Reason = reason };
                        model.Ids.Add(id);

                        var task = mobileAPIService.CallSetFurlough(model);

                        JSONReturnSetCollections results = await task;
                        // One item with Status true is enough to close the screen. Every item's
                        // Message is joined without a separator. For example, items (false, "Saved
                        // partly.") and (true, "Done.") give isDataOK true and the toast "Saved
                        // partly.Done.".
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
                        // Java and .NET exceptions are handled the same way. Both only mark the
                        // call as failed, and the UI then shows the no-connection toast whatever
                        // the actual cause was.
                        isError = true;
                    }

                    catch (System.Exception)
                    {
                        isError = true;
                    }

                    // UI work returns to the main thread; a decision the server accepted closes
                    // the activity, an exception or a refused decision keeps it open for a retry.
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
                // This runs on the calling thread right after Start, so the bar appears while the
                // request is in flight. The UI callback hides it again.
                mProgressBar.Visibility = ViewStates.Visible;
            }
            catch (System.Exception)
            {
                // Reached only if creating or starting the thread fails. Failures of the request
                // itself are handled inside the thread.
                ToastHelper.ShowNoInternetConnection(this);
            }


            if (!isErrorMain)
            {
                return true;
            }        

            return false;
        }

        /// <summary>
        /// Asks for a decline reason and sends a negative decision for id once text is present.
        /// resId is the message resource shown above the input.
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
            // SetMargins takes pixels, so this is 10 px on the left and right regardless of screen
            // density.
            lp.SetMargins(10, 0, 10, 0);
            input.LayoutParameters = lp;

            alert.SetView(input);

            alert.SetPositiveButton(Resource.String.alert_dialog_common_positive, (senderAlert, args) =>
            {
                try
                {
                    
                    String removeReason = input.Text.ToString();
                    // An empty entry shows an error toast and opens a fresh copy of this dialog
                    // with the same arguments, and the new dialog has a new, empty EditText. Text
                    // made only of spaces passes this check.
                    if (string.IsNullOrEmpty(removeReason))
                    {
                        Toast.MakeText(this, Resource.String.alert_dialog_item_decline_edittext_error_prompt, ToastLength.Short).Show();
                        ShowAlertDialogWithReasonForOneItem(id, resId, fromDialog);                        
                    }
                    else
                    {
                        callNewThread_SetFurlough(false, id, removeReason, out outErrorMessage);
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
            /// Makes a ListView tall enough to show every row without scrolling. It measures each
            /// adapter view and sets the sum as the list's fixed height. A list with no adapter is
            /// left unchanged.
            /// </summary>
            public static void SetListViewHeightBasedOnChildren(ListView listView)
            {
                IListAdapter listAdapter = listView.Adapter;
                if (listAdapter == null)
                {
                    return;
                }

                int totalHeight = 0;
                // The row width is capped at the list's current width, so the list should already
                // be laid out for rows to wrap as they will on screen. The height spec passed
                // below is 0, which means UNSPECIFIED, so each row takes its natural height.
                int desiredWidth = View.MeasureSpec.MakeMeasureSpec(listView.Width, MeasureSpecMode.AtMost);

                for (int i = 0; i < listAdapter.Count; i++)
                {
                    View listItem = listAdapter.GetView(i, null, listView);
                    listItem.Measure(desiredWidth, 0);
                    totalHeight += listItem.MeasuredHeight;

                }
                ViewGroup.LayoutParams par = listView.LayoutParameters;
                // Adds one divider between each pair of rows plus 20 px of slack. For 3 rows of
                // 100 px and a 2 px divider: 300 + 2 × 2 + 20 = 324. With no rows the divider term
                // goes negative, giving 20 − DividerHeight.
                par.Height = totalHeight + (listView.DividerHeight * (listAdapter.Count - 1)) + 20;
                listView.LayoutParameters = par;
                listView.RequestLayout();
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // Inflates menu_main into the options menu, then returns whatever the base class
            // decides about showing it.
            this.MenuInflater.Inflate(Resource.Menu.menu_main, menu);
            return base.OnCreateOptionsMenu(menu);
        }
    }
}
