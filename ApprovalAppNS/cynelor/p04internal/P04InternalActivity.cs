/*
 * Shows a swipe-refreshable list of P04Internal records fetched through MobileAPIService and lets
 * the user approve or reject several of them in one request. OnCreate either restores the rows
 * from the saved bundle or starts with an empty list, then wires the toolbar, the list and the
 * three action buttons, and on a fresh start queues a fetch. OnResume, a swipe and the refresh
 * menu item also start a fetch. Fetches and decisions run on a background Java thread that awaits
 * the service call and then returns to the UI thread through RunOnUiThread, and only there are
 * mItems and adapter replaced. Long-press toggles the adapter's check state, and a tap opens the
 * detail activity with the row serialized as JSON.
 */
namespace ApprovalAppNS.cynelor.p04internal
{
    using Android.OS;
    using Android.Support.V7.App;
    using Android.Support.V7.Widget;
    using Android.Widget;
    using Android.App;
    using Android.Content;
    using MobileDataAccess.Service;
    using MobileDataAccess.Interface;
    using MobileDataAccess.Model;
    using Helpers;
    using MobileDataAccess.JSON;
    using Java.Lang;
    using System;
    using System.Collections.Generic;
    using Android.Views;
    using Android.Support.V4.Widget;
    using Newtonsoft.Json;
    using Toolbar = Android.Support.V7.Widget.Toolbar;

    [Activity(Label = "ProPlanListView", Theme = "@style/MyTheme")]
    public class P04InternalActivity : ActionBarActivity
    {
        private Toolbar mToolbarLogged;
        /// <summary>
        /// The list the adapter shows. A fetch swaps in a new list instead of changing this one, so
        /// the adapter has to be rebuilt each time it changes.
        /// </summary>
        private List<P04Internal> mItems;
        private ListView mListView;
        private P04InternalListViewAdapter adapter;
        private ProgressBar mProgressBar;
        private TextView mTxtEmptyResult;

        private MobileAPIService mobileAPIService;
        private User user;

        private SwipeRefreshLayout swipeContainer;

        #region overrideMethods
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // A non-null bundle means the activity is being recreated: the rows saved as JSON
            // under mItemsSaved are reused and no fetch is queued below. OnResume still fetches
            // afterwards.
            if (bundle != null)
            {
                mItems = JsonConvert.DeserializeObject<List<P04Internal>>(bundle.GetString("mItemsSaved"));
            }
            else
            {
                mItems = new List<P04Internal>();
            }

            // The cast requires the app's Application object to be a User; otherwise it throws
            // InvalidCastException here.
            user = (User)this.Application;
            mobileAPIService = new MobileAPIService(user);

            this.SetContentView(Resource.Layout.P04InternalLayout);

            mToolbarLogged = FindViewById<Toolbar>(Resource.Id.my_toolbarLogged);
            this.SetSupportActionBar(mToolbarLogged);
            SupportActionBar.Title = "ProPlan";
            mToolbarLogged.MenuItemClick += mToolbarLogged_MenuItemClick;

            TextView headerTitle = this.FindViewById<TextView>(Resource.Id.txtTopHeaderTitle);
            headerTitle.SetText(Resource.String.title_requirements);


            this.swipeContainer = FindViewById<SwipeRefreshLayout>(Resource.Id.swipeContainer);
            this.swipeContainer.Refresh += SwipeContainer_Refresh;

            mTxtEmptyResult = FindViewById<TextView>(Resource.Id.txtRequirementsEmptyResult);

            ImageButton BackTopLeftButton = FindViewById<ImageButton>(Resource.Id.ibTopHeaderBackButton);
            BackTopLeftButton.Click += (object sender, EventArgs e) =>
            {
                this.Finish();
            };
            mProgressBar = FindViewById<ProgressBar>(Resource.Id.progressbar_marginRight);

            mListView = FindViewById<ListView>(Resource.Id.roomListView);
            // The list's own choice mode does not decide which rows count as selected; the action
            // buttons read the adapter's CheckedItems, which only long-press toggles.
            this.mListView.ChoiceMode = ChoiceMode.Multiple;

            adapter = new P04InternalListViewAdapter(this, mItems);
            mListView.Adapter = adapter;

            // The empty label is only ever made visible here and in the fetch callbacks. Every
            // fetch or decision hides it first, and the label comes back only if the list ends up
            // empty.
            if (mItems.Count == 0)
            {
                this.mTxtEmptyResult.Visibility = ViewStates.Visible;
            }

            mListView.ItemClick += mListView_ItemClick;
            mListView.ItemLongClick += mListView_ItemLongClick;

            ImageButton ibOrderActionsLeft = FindViewById<ImageButton>(Resource.Id.ibActionsLeft);

            ImageButton ibOrderActionsRight = FindViewById<ImageButton>(Resource.Id.ibActionsRight);

            ImageButton ibOrderActionsAll = FindViewById<ImageButton>(Resource.Id.ibActionsAll);
            ibOrderActionsLeft.Click += ibActionsButtons_click;
            ibOrderActionsRight.Click += ibActionsButtons_click;
            ibOrderActionsAll.Click += ibActionsButtons_click;

            // On a fresh start this queued fetch is followed by the one in OnResume, so two
            // requests can be in flight. Post delays the call until the swipe container has
            // processed its queue, so the Refreshing spinner can show.
            if (bundle == null)
            {

                swipeContainer.Post(() =>
                {
                    this.callNewThread_wsGetList();
                });
            }

        }

        void SwipeContainer_Refresh(object sender, EventArgs e)
        {
            this.callNewThread_wsGetList();
        }


        protected override void OnResume()
        {
            base.OnResume();
            this.callNewThread_wsGetList();
        }

        int save = 0;

        protected override void OnSaveInstanceState(Bundle outState)
        {
            save++;
            // The whole row list goes into the bundle as JSON, so a recreated activity can show
            // rows before the next fetch completes. OnCreate and OnRestoreInstanceState both read
            // this key.
            outState.PutString("mItemsSaved", JsonConvert.SerializeObject(mItems));
            base.OnSaveInstanceState(outState);
        }

        protected override void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            // Runs after OnCreate with the same bundle, so mItems becomes a second deserialized
            // copy while the adapter built in OnCreate still holds the first. The two line up
            // again when a fetch rebuilds the adapter.
            mItems = JsonConvert.DeserializeObject<List<P04Internal>>(savedInstanceState.GetString("mItemsSaved"));

            // Always call the superclass so it can restore the view hierarchy
            base.OnRestoreInstanceState(savedInstanceState);
        }

        #endregion

        #region Events

        private void mToolbarLogged_MenuItemClick(object sender, Toolbar.MenuItemClickEventArgs e)
        {
            switch (e.Item.ItemId)
            {

                // Wrapped in Post like the first fetch in OnCreate, so the spinner update runs
                // from the view's message queue.
                case (Resource.Id.actionRequirementsRefresh):
                    swipeContainer.Post(() =>
                    {
                        this.callNewThread_wsGetList();
                    });

                    break;

            }
        }

        private void ibActionsButtons_click(object sender, EventArgs e)
        {
            ImageButton ibButtonClicked = (ImageButton)sender;
            string outErrorMessage = "";
            // The left and right buttons act on the rows the adapter marks as checked. The All
            // button replaces them with every loaded row, whatever is checked.
            List<P04Internal> validaceChecked = adapter.CheckedItems;

            if (ibButtonClicked.Id == Resource.Id.ibActionsAll)
            {
                validaceChecked = mItems;
            }

            // With nothing to act on, the only effect is the NOT_CHECKED message shown at the end.
            // Otherwise the chosen button opens a confirmation or reason dialog.
            if (validaceChecked.Count == 0)
            {
                outErrorMessage = ToastHelper.NOT_CHECKED;
            }
            else
            {
                switch (ibButtonClicked.Id)
                {
                    case Resource.Id.ibActionsLeft:
                        // Rejecting needs a written reason, so it goes through the reason dialog,
                        // which sends decision false.
                        ShowAlertDialogWithReasonForOneItem(validaceChecked, Resource.String.alert_sureToReject_Notes);
                        break;
                    case Resource.Id.ibActionsRight:
                        Android.App.AlertDialog.Builder builderApprove = new Android.App.AlertDialog.Builder(this);
                        builderApprove.SetMessage(Resource.String.alert_sureToApprove_Notes);
                        builderApprove.SetPositiveButton(Resource.String.button_yes, (object senderAlert, DialogClickEventArgs args) =>
                        {
                            try
                            {
                                // Approval is decision true with an empty reason. A
                                // ConnectionIntranetException thrown while starting the request
                                // becomes the no-connection toast.
                                callNewThread_SetP04Internal(true, validaceChecked, "", out outErrorMessage);
                            }
                            catch (ConnectionIntranetException)
                            {
                                ToastHelper.ShowNoInternetConnection(this);
                            }

                        });
                        builderApprove.SetNegativeButton(Resource.String.button_no, (object senderAlert, DialogClickEventArgs args) =>
                        {
                        });
                        builderApprove.Create().Show();
                        break;
                    case Resource.Id.ibActionsAll:
                        Android.App.AlertDialog.Builder builderApproveAll = new Android.App.AlertDialog.Builder(this);
                        builderApproveAll.SetMessage(Resource.String.alert_sureToApproveAll_Notes);
                        builderApproveAll.SetPositiveButton(Resource.String.button_yes, (object senderAlert, DialogClickEventArgs args) =>
                        {
                            try
                            {
                                callNewThread_SetP04Internal(true, validaceChecked, "", out outErrorMessage);
                            }
                            catch (ConnectionIntranetException)
                            {
                                ToastHelper.ShowNoInternetConnection(this);
                            }

                        });
                        builderApproveAll.SetNegativeButton(Resource.String.button_no, (object senderAlert, DialogClickEventArgs args) =>
                        {
                        });
                        builderApproveAll.Create().Show();
                        break;
                    default:
                        break;
                }
            }

            // Runs as soon as a dialog is shown, not after the user chooses. At this point
            // outErrorMessage holds NOT_CHECKED when nothing was selected, and is empty otherwise.
            ToastHelper.ShowOutputMessage(this, outErrorMessage);
        }

        /// <summary>
        /// Sends one decision for all the given rows. It builds a P04IntModel from decision, reason
        /// and the row IDs, posts it on a background thread, then shows the per-row server messages
        /// and refetches the list. The method returns right after starting the thread, with the
        /// progress bar visible.
        /// </summary>
        private bool callNewThread_SetP04Internal(bool decision, List<P04Internal> validItems, string reason, out string errorMessage)
        {
            errorMessage = "";
            bool isErrorMain = false;


            try
            {
                new Thread(
                    async () =>
                    {

                        bool isError = false;
                        bool isDataOK = false;
                        string result = "";
                        try
                        {
                            P04IntModel validace = new P04IntModel { Decision = decision, Reason = reason };
                            // Every row's ID goes into a single request. Approving three checked
                            // rows sends one call carrying three IDs.
                            foreach (P04Internal item in validItems)
                            {
                                validace.Ids.Add(item.ID);
                            }
                            var task = mobileAPIService.CallSetP04Internal(validace);
                            JSONReturnSetCollections statusList = await task;

                            if (task.IsCompleted)
                            {
                                foreach (JSONReturnSetStatus item in statusList.Items)
                                {
                                    if (item.Status) //Validny vysledek ( i co je jiz schvalen, i odmitnut)
                                    {
                                        isDataOK = true;
                                    }
                                    // Adds one line per returned status, prefixed with its index.
                                    // For two statuses with messages A and B, result becomes
                                    // "\n0:A\n1:B", which is the text of the toast below.
                                    result = result + "\n" + statusList.Items.IndexOf(item) + ":" + item.Message;
                                }
                            }
                        }
                        catch (Java.Lang.Exception)
                        {
                            isError = true;
                        }
                        catch (System.Exception)
                        {
                            //pokud nema data stahnuta, nechame prazdny zaznam a nic neukladame
                            isError = true;
                        }
                        // mItems is unchanged by a decision, so this rebuild redraws the old rows
                        // and hides the progress bar. On success, the fetch queued next replaces
                        // them with the server's current list.
                        this.RunOnUiThread(() =>
                        {
                            if (mItems.Count == 0)
                            {
                                this.mTxtEmptyResult.Visibility = ViewStates.Visible;
                            }

                            adapter = new P04InternalListViewAdapter(this, mItems);
                            mListView.Adapter = adapter;

                            mProgressBar.Visibility = ViewStates.Invisible;

                            if (isError)
                            {
                                ToastHelper.ShowNoInternetConnection(this);
                                isErrorMain = true;
                            }
                            else
                            {
                                // The list is reloaded so that rows already decided reflect their
                                // new state. The toast shows each row's status message built
                                // above.
                                this.callNewThread_wsGetList();
                                Toast.MakeText(this, result, ToastLength.Long).Show();
                            }
                        });
                    }
                    ).Start();

                this.mTxtEmptyResult.Visibility = ViewStates.Invisible;

                this.mProgressBar.Visibility = ViewStates.Visible;



            }
            catch (System.Exception)
            {
                ToastHelper.ShowNoInternetConnection(this);
            }

            if (!isErrorMain)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Reloads the list. A background thread awaits CallGetP04Internal, swaps mItems on the UI
        /// thread, then rebuilds the adapter, shows the empty label if needed and stops the
        /// spinner. If the call throws, mItems is left as it was and the no-connection toast
        /// appears, so the last loaded rows stay on screen.
        /// </summary>
        private void callNewThread_wsGetList()
        {

            new Thread(
                async () =>
                {
                    bool isError = false;
                    bool isDataOK = false;
                    try
                    {
                        var task = mobileAPIService.CallGetP04Internal();
                        var ordersList = await task;

                        if (task.IsCompleted)
                        {
                            isDataOK = true;
                            // A null Items leaves mItems unchanged, so the callback below redraws
                            // the previous rows.
                            if (ordersList.Items != null)
                            {
                                // When Items is not a List<P04Internal> the cast gives null, and
                                // the null check below then skips the empty label. The list is
                                // swapped on the UI thread, ahead of the callback below, so a tap
                                // or a saved state never reads rows the adapter lacks.
                                this.RunOnUiThread(() => mItems = ordersList.Items as List<P04Internal>);
                            }
                        }
                    }
                    catch (Java.Lang.Exception)
                    {
                        isError = true;
                    }
                    catch (System.Exception)
                    {
                        //pokud nema data stahnuta, nechame prazdny zaznam a nic neukladame
                        isError = true;
                    }

                    this.RunOnUiThread(() =>
                    {
                        if (mItems != null && mItems.Count == 0)
                        {
                            this.mTxtEmptyResult.Visibility = ViewStates.Visible;
                        }

                        adapter = new P04InternalListViewAdapter(this, mItems);
                        mListView.Adapter = adapter;

                        // Stops the spinner started at the end of this method, whether the fetch
                        // succeeded or failed.
                        swipeContainer.Refreshing = false;

                        if (isError)
                        {
                            ToastHelper.ShowNoInternetConnection(this);
                        }
                    });
                }
                ).Start();
            // These run right after the thread starts, on the caller's thread. Every caller,
            // including the one inside RunOnUiThread after a decision, is on the UI thread.
            this.mTxtEmptyResult.Visibility = ViewStates.Invisible;
            swipeContainer.Refreshing = true;
        }

        #endregion

        private void mListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            Intent intent = new Intent(this, typeof(P04InternalDetailActivity));
            // The position indexes mItems directly, so it relies on mItems holding the same rows
            // as the current adapter. The row is passed to P04InternalDetailActivity as JSON under
            // "item".
            intent.PutExtra("item", JsonConvert.SerializeObject(mItems[e.Position]));
            this.StartActivity(intent);
        }


        private void mListView_ItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
        {
            // Long-press is the only way to select rows. It flips the adapter's check for this
            // position and redraws the list so the check image updates.
            e.View.Selected = true;
            this.adapter.toggleClick(e.Position);
            this.adapter.NotifyDataSetChanged();
        }

        #region UI

        /// <summary>
        /// Asks for a reason and sends a rejection (decision false) for all given rows. An empty
        /// reason shows a toast and opens the same dialog again with the same arguments, so the
        /// prompt repeats until text is entered or Cancel is pressed. fromDialog is only passed
        /// along to that repeat.
        /// </summary>
        public void ShowAlertDialogWithReasonForOneItem(List<P04Internal> items, int resId, bool fromDialog = false)
        {
            string outErrorMessage = "";
            Android.App.AlertDialog.Builder builderReasonForOne = new Android.App.AlertDialog.Builder(this);
            builderReasonForOne.SetMessage(resId);
            EditText input = new EditText(this);
            input.SetHint(Resource.String.title_notes_hint);
            // SetMargins takes pixels, so the 10-unit side margins do not scale with screen
            // density.
            LinearLayout.LayoutParams layoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent);
            layoutParams.SetMargins(10, 0, 10, 0);
            input.LayoutParameters = layoutParams;
            builderReasonForOne.SetView(input);

            builderReasonForOne.SetPositiveButton(Resource.String.button_ok, (object senderAlert, DialogClickEventArgs args) =>
            {
                try
                {
                    string reason = input.Text.ToString();
                    if (string.IsNullOrEmpty(reason))
                    {
                        Toast.MakeText(this, Resource.String.text_needToFillHint, ToastLength.Short).Show();
                        ShowAlertDialogWithReasonForOneItem(items, resId, fromDialog);
                    }
                    else
                    {
                        this.callNewThread_SetP04Internal(false, items, reason, out outErrorMessage);
                    }
                }
                catch (ConnectionIntranetException)
                {
                    ToastHelper.ShowNoInternetConnection(this);
                }

            });
            builderReasonForOne.SetNegativeButton(Resource.String.button_cancel, (object senderAlert, DialogClickEventArgs args) =>
            {
            });
            builderReasonForOne.Create().Show();
        }

        /// <summary>
        /// Inflates the requirements menu, which includes the refresh action, into the support
        /// action bar set from mToolbarLogged in OnCreate.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.my_additional_menu_requirements, menu);

            return base.OnCreateOptionsMenu(menu);
        }

        #endregion
    }
}
