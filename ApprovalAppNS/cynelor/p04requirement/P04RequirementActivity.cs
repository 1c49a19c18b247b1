/*
 * Shows the pending requirements fetched from MobileAPIService and opens one in
 * P04RequirementDetailActivity on tap. Long presses check rows, and the buttons send approve or
 * reject decisions for the checked rows, or approve for all rows. Each server call runs its async
 * work on a new Java thread and posts results back with RunOnUiThread, where a new adapter over
 * mItems is bound to the ListView. mItems is the shared state: restored from the bundle, replaced
 * by each fetch, and read by the adapter, taps and approve-all. A fetch follows every decision
 * call that does not throw, and OnResume fetches too.
 */
using Android.App;
using Android.Support.V7.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;
using Newtonsoft.Json;
using Android.Content;
using MobileDataAccess.JSON;
using System.Collections.Generic;
using Android.Support.V4.Widget;
using System;
using MobileDataAccess.Interface;
using Java.Lang;
using MobileDataAccess.Service;
using Exception = System.Exception;
using ApprovalAppNS.cynelor.Helpers;
using System.Threading.Tasks;
using MobileDataAccess.Exceptions;
using MobileDataAccess.Model;
using AlertDialog = Android.App.AlertDialog;

namespace ApprovalAppNS.cynelor.p04requirement
{
    [Activity(Label = "ProPlanListView", Theme = "@style/MyTheme")]
    public class P04RequirementActivity : ActionBarActivity
    {
        private Android.Support.V7.Widget.Toolbar mToolbarLogged;
        /// <summary>
        /// Rows on screen. Each fetch replaces the list as a whole instead of editing it, and it is
        /// saved as JSON under "mItemsSaved". It can become null when a fetch returns Items that is
        /// not a List.
        /// </summary>
        private List<P04Requirement> mItems;
        private ListView mListView;
        /// <summary>
        /// Replaced by a new instance after every server call; the action buttons read its
        /// CheckedItems and long presses toggle rows through it, so both use whichever instance is
        /// bound at that moment.
        /// </summary>
        P04RequirementListViewAdapter adapter;
        private ProgressBar mProgressBar;
        private TextView mTxtEmptyResult;
        private MobileAPIService mobileAPIService;
        private User user;
        private SwipeRefreshLayout swipeContainer;

        int save = 0;
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // After recreation the rows come from the bundle, so the previous list shows at once;
            // the posted fetch below is skipped then, though OnResume still fetches.
            if (bundle != null)
            {
                mItems = JsonConvert.DeserializeObject<List<P04Requirement>>(bundle.GetString("mItemsSaved"));
            }
            else
            {
                mItems = new List<P04Requirement>();
            }

            user = (User)Application;
            mobileAPIService = new MobileAPIService(user); //novy nez v OnCreate, aby se vykonal v UI threadu

            // Set our view from the layout resource
            SetContentView(Resource.Layout.p04_requirement);

            //app content
            mToolbarLogged = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar_header);
            SetSupportActionBar(mToolbarLogged);
            SupportActionBar.Title = "ProPlan";         //Android.Support.V7.App.AppCompatActivity
            mToolbarLogged.MenuItemClick += mToolbarLogged_MenuItemClick;

            FindViewById<TextView>(Resource.Id.txtSwipeModuleName).SetText(Resource.String.module_proPlan);

            swipeContainer = FindViewById<SwipeRefreshLayout>(Resource.Id.swipe_container);
            swipeContainer.Refresh += SwipeContainer_Refresh;

            mTxtEmptyResult = FindViewById<TextView>(Resource.Id.txt_empty_result);
            FindViewById<ImageButton>(Resource.Id.ibBack).Click += delegate
            {
                Finish();
            };
            mProgressBar = FindViewById<ProgressBar>(Resource.Id.progress_bar);
            mListView = FindViewById<ListView>(Resource.Id.lvItemList);
            // Multiple lets the ListView keep several rows checked at once.
            mListView.ChoiceMode = Android.Widget.ChoiceMode.Multiple;
            adapter = new P04RequirementListViewAdapter(this, mItems);
            mListView.Adapter = adapter;

            // The empty text is shown only here and in the server callbacks; each new fetch or
            // decision hides it again when its thread starts.
            if (mItems.Count == 0)
            {
                mTxtEmptyResult.Visibility = ViewStates.Visible;

            }

            mListView.ItemClick += mListView_ItemClick;
            mListView.ItemLongClick += mListView_ItemLongClick;

            ImageButton ibaTop = FindViewById<ImageButton>(Resource.Id.ibaTop);
            ImageButton ibActionY = FindViewById<ImageButton>(Resource.Id.ibActionY);
            ImageButton ibActionN = FindViewById<ImageButton>(Resource.Id.ibActionN);
            // All three buttons share one handler, which tells them apart by the sender's Id.
            ibaTop.Click += ibActionsButtons_click;
            ibActionY.Click += ibActionsButtons_click;
            ibActionN.Click += ibActionsButtons_click;

            // Only on a fresh start: Post queues the fetch so it runs after OnCreate has finished,
            // and OnResume starts another fetch as well.
            if (bundle == null)
            {

                //vyvola udalost refresh
                swipeContainer.Post(() =>
                {
                    callNewThread_wsGetList();
                });
            }


        }

        /// <summary>
        /// Pull-to-refresh handler; the fetch sets Refreshing itself and clears it when the request
        /// ends.
        /// </summary>
        void SwipeContainer_Refresh(object sender, EventArgs e)
        {
            callNewThread_wsGetList();
        }

        /// <summary>
        /// Fetches each time the screen returns to the front, so a decision made in the detail
        /// screen shows up here once that screen finishes.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            callNewThread_wsGetList();

    
        }

        /// <summary>
        /// Stores the current rows as JSON so the next instance can rebuild them in OnCreate and
        /// OnRestoreInstanceState without a network call.
        /// </summary>
        protected override void OnSaveInstanceState(Bundle outState)
        {

            save++;
            outState.PutString("mItemsSaved", JsonConvert.SerializeObject(mItems));
            base.OnSaveInstanceState(outState);
        }
        /// <summary>
        /// Runs after OnCreate, which already read the same key, and sets mItems to a freshly
        /// deserialized list.
        /// </summary>
        protected override void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            mItems = JsonConvert.DeserializeObject<List<P04Requirement>>(savedInstanceState.GetString("mItemsSaved"));
            base.OnRestoreInstanceState(savedInstanceState);
        }

        /// <summary>
        /// Only action_refresh is handled, posting the same fetch as pull-to-refresh; any other
        /// item is ignored.
        /// </summary>
        void mToolbarLogged_MenuItemClick(object sender, Android.Support.V7.Widget.Toolbar.MenuItemClickEventArgs e)
        {
            switch (e.Item.ItemId)
            {
                case Resource.Id.action_refresh:
                    swipeContainer.Post(() =>
                    {
                        callNewThread_wsGetList();
                    });
                    break;
            }
        }

        /// <summary>
        /// ibaTop acts on every row in mItems, while ibActionY and ibActionN act on the rows
        /// checked in the current adapter. An empty selection yields the NOT_CHECKED message.
        /// Otherwise ibActionY and ibaTop ask for confirmation and ibActionN asks for a reason. The
        /// dialogs return at once, so the final toast carries only NOT_CHECKED or the empty string.
        /// </summary>
        void ibActionsButtons_click(object sender, EventArgs e)
        {

            ImageButton btn = (ImageButton)sender;
            string outErrorMessage = "";
            List<P04Requirement> validaceChecked = adapter.CheckedItems;
            if (btn.Id == Resource.Id.ibaTop)
            {
                validaceChecked = mItems;
            }
            if (validaceChecked.Count == 0)
            {
                //not checked
                outErrorMessage = ToastHelper.NOT_CHECKED;
            }
            else
            {
                switch (btn.Id)
                {
                    case Resource.Id.ibActionY:
                        AlertDialog.Builder alertApprove = new AlertDialog.Builder(this);
                        alertApprove.SetMessage(Resource.String.warning_approve_confirm);
                        // Yes sends decision true with an empty reason; the call returns before
                        // the server answers, and its own UI callback reports the outcome.
                        alertApprove.SetPositiveButton(Resource.String.yes, (senderAlert, args) =>
                        {

                            try
                            {
                                callNewThread_SetP04Requirement(true, validaceChecked, "", out outErrorMessage);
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
                    // Same request as ibActionY, but with every row and the approve-all
                    // confirmation text.
                    case Resource.Id.ibaTop:
                        AlertDialog.Builder alertApproveAll = new AlertDialog.Builder(this);
                        alertApproveAll.SetMessage(Resource.String.warning_approve_all_confirm);
                        alertApproveAll.SetPositiveButton(Resource.String.yes, (senderAlert, args) =>
                        {

                            try
                            {
                                callNewThread_SetP04Requirement(true, validaceChecked, "", out outErrorMessage);
                            }
                            catch (ConnectionIntranetException e1)
                            {
                                ToastHelper.ShowNoInternetConnection(this);
                            }
                        });
                        alertApproveAll.SetNegativeButton(Resource.String.no, (senderAlert, args) =>
                        {

                        });
                        Dialog dialogAll = alertApproveAll.Create();
                        dialogAll.Show();
                        break;
                    case Resource.Id.ibActionN:
                        // A rejection needs a reason, so the rows go to the reason dialog, which
                        // sends them itself.
                        ShowAlertDialogWithReasonForOneItem(validaceChecked, Resource.String.warning_unapprove_confirm);
                        break;
                }
            }
            ToastHelper.ShowOutputMessage(this, outErrorMessage);
        }


        //Volani metody ve vlakne
        bool callNewThread_SetP04Requirement(bool decision, List<P04Requirement> validItems, string reason, out string errorMessage)
        {
            // Builds a P04ReqModel from decision, reason and each row's ID, awaits
            // CallSetP04Requirement on a new Java thread and reports through a UI callback. The
            // method returns as soon as the thread starts. isErrorMain is only written inside that
            // callback, which the UI thread cannot run before this method returns, so the result
            // is true and errorMessage stays empty.
            errorMessage = "";
            bool isErrorMain = false;
            try
            {
                // Because the Action is async, the Java thread's run ends at the first await and
                // the rest continues off the UI thread, which is why views are touched only inside
                // RunOnUiThread.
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
                        foreach (P04Requirement item in validItems)
                        {
                            model.Ids.Add(item.ID);
                        }

                        System.Threading.Tasks.Task<JSONReturnSetCollections> task = mobileAPIService.CallSetP04Requirement(model);
                        JSONReturnSetCollections obj = await task;
                        if (task.IsCompleted)
                        {
                            foreach (var item in obj.Items)
                            {
                                if (item.Status)
                                {
                                    //ok
                                    isDataOK = true;
                                }
                                // Each status adds "\n<index>:<message>"; statuses with messages A
                                // and B give "\n0:A\n1:B". IndexOf supplies the index, so it is
                                // the position of the first matching entry.
                                result += "\n" + obj.Items.IndexOf(item) + ":" + item.Message;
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
                    // Runs whether the request succeeded or failed: the adapter is rebuilt over
                    // the unchanged mItems and the progress bar is hidden. Success toasts the
                    // server messages and reloads the rows, while failure shows only the
                    // no-connection toast.
                    this.RunOnUiThread(new System.Action(() =>
                    {
                        if (mItems.Count == 0)
                        {
                            mTxtEmptyResult.Visibility = ViewStates.Visible;

                        }

                        adapter = new P04RequirementListViewAdapter(this, mItems);
                        mListView.Adapter = adapter;
                        mProgressBar.Visibility = ViewStates.Invisible;

                        if (isError)
                        {
                            ToastHelper.ShowNoInternetConnection(this);
                            isErrorMain = true;
                        }else
                        {
                            Toast.MakeText(this, result, ToastLength.Long)
                              .Show();
                            callNewThread_wsGetList();
                        }
                    }));
                });

                Java.Lang.Thread thread = new Java.Lang.Thread(action);
                thread.Start();

                // Run on the calling thread right after Start, before the callback can hide the
                // progress bar again.
                mTxtEmptyResult.Visibility = ViewStates.Invisible;
                mProgressBar.Visibility = ViewStates.Visible;

            }
            catch (System.Exception e)
            {
                ToastHelper.ShowNoInternetConnection(this);
            }
            if (!isErrorMain)
            {
                return true;
            }
            return false;
        }

        //Volani metody ve vlakne
        private void callNewThread_wsGetList()
        {
            // Awaits CallGetP04Requirement on a new Java thread and swaps mItems on the UI thread
            // when Items is present. It then rebinds a new adapter and stops the spinner. If the
            // request fails or Items is null, mItems keeps its previous rows, so the old list
            // stays on screen.
            System.Action action = new System.Action(async () =>
            {
                bool isError = false;
                bool isDataOK = false;
                try
                {
                    System.Threading.Tasks.Task<P04RequirementCollections> task = mobileAPIService.CallGetP04Requirement();
                    P04RequirementCollections obj = await task;
                    if (task.IsCompleted)
                    {
                        isDataOK = true;
                        if (obj.Items != null)
                        {
                            // The "as" cast gives null if Items is not a List, and the null check
                            // on the UI thread below guards against that. The list is swapped on
                            // the UI thread, ahead of that callback, so a tap never reads rows the
                            // adapter lacks.
                            this.RunOnUiThread(new System.Action(() => mItems = obj.Items as List<P04Requirement>));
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
                // The empty text shows only for a non-null empty list, and Refreshing = false ends
                // the spinner started below or by the pull gesture.
                this.RunOnUiThread(new System.Action(() =>
                {
                    if (mItems != null && mItems.Count == 0)
                    {
                        mTxtEmptyResult.Visibility = ViewStates.Visible;
                    }

                    adapter = new P04RequirementListViewAdapter(this, mItems);
                    mListView.Adapter = adapter;
                    swipeContainer.Refreshing = false;

                    if (isError)
                    {
                        ToastHelper.ShowNoInternetConnection(this);
                    }
                }));
            });

            Java.Lang.Thread thread = new Java.Lang.Thread(action);
            thread.Start();

            // Set right after Start on the calling thread, so the spinner is on before the
            // callback can clear it.
            mTxtEmptyResult.Visibility = ViewStates.Invisible;
            swipeContainer.Refreshing = true;



        }
        /// <summary>
        /// SetItemChecked receives the row's current checked state, so the ListView's own state is
        /// unchanged; the toggle lives in the adapter, and NotifyDataSetChanged redraws rows to
        /// show it.
        /// </summary>
        private void mListView_ItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
        {
            e.View.Selected = true;
            mListView.SetItemChecked(e.Position, mListView.IsItemChecked(e.Position));
            adapter.toggleClick(e.Position);
            adapter.NotifyDataSetChanged();
        }

        /// <summary>
        /// Passes the tapped row as JSON in the "item" extra for the detail screen; e.Position
        /// indexes mItems because the bound adapter was built from it.
        /// </summary>
        private void mListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            Intent intent = new Intent(this, typeof(P04RequirementDetailActivity));
            intent.PutExtra("item", JsonConvert.SerializeObject(mItems[e.Position]));
            StartActivity(intent);
        }
        /// <summary>
        /// Asks for a rejection reason. Yes with an empty reason toasts warning_act_need_reason and
        /// reopens the dialog with the same arguments, as often as needed. A non-empty reason sends
        /// decision false for every row in items. No does nothing, and fromDialog is only passed
        /// through.
        /// </summary>
        public void ShowAlertDialogWithReasonForOneItem(List<P04Requirement> items, int resId, bool fromDialog = false)
        {
            string outErrorMessage = "";
            AlertDialog.Builder alert = new AlertDialog.Builder(this);
            alert.SetMessage(resId);

            EditText input = new EditText(this);
            input.SetHint(Resource.String.hint_reason);
            LinearLayout.LayoutParams lp = new LinearLayout.LayoutParams(
                    LinearLayout.LayoutParams.MatchParent,
                    LinearLayout.LayoutParams.MatchParent);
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
                        ShowAlertDialogWithReasonForOneItem(items, resId, fromDialog);
                    }
                    else
                    {
                        callNewThread_SetP04Requirement(false, items, reason, out outErrorMessage);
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
            MenuInflater.Inflate(Resource.Menu.title_activity_p04_requirement, menu);
            return base.OnCreateOptionsMenu(menu);
        }
    }
}
