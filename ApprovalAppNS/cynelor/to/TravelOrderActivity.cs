/*
 * Shows a list of travel orders fetched from MobileAPIService and lets the user accept or decline
 * the rows they selected, or decline every loaded row at once. Loading and sending each start a
 * new Java thread that awaits the service call. The thread then uses RunOnUiThread to replace
 * mItems, rebuild the TravelOrderListViewAdapter and stop the refresh or progress indicator, and a
 * successful send triggers a reload. Selection lives in the adapter: a long-press toggles it and
 * the action buttons read it through CheckedItems, so every rebuild of the adapter clears it.
 * mItems survives recreation as JSON in the saved-state bundle under "mItemsSaved".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Graphics.Drawables;
using Android.Database;
using Android.Content.PM;

using Newtonsoft.Json;
using Android.Support.V4.Widget;
using Android.Webkit;
using Android.Support.V7.App;
using Android.Support.V7.Widget;

using MobileDataAccess.Service;
using MobileDataAccess.JSON;
using MobileDataAccess.Interface;
using MobileDataAccess.Model;

using ApprovalAppNS.cynelor.Helpers;

using Toolbar = Android.Support.V7.Widget.Toolbar;
using AlertDialog = Android.App.AlertDialog;

namespace ApprovalAppNS.cynelor.to
{
    [Activity(Label = "ProPlanListView", Theme = "@style/MyTheme")]
    public class TravelOrderActivity : ActionBarActivity
    {
        private Toolbar mToolbarLogged = null;
        /// <summary>
        /// Current rows, shared by reference with the adapter built from them; fetches replace the
        /// whole list rather than editing it in place.
        /// </summary>
        private List<TravelOrder> mItems;
        private ListView mListView;
        /// <summary>
        /// Recreated whenever the rows are reloaded or a decision returns, which resets every row's
        /// selection flag to false.
        /// </summary>
        private TravelOrderListViewAdapter adapter;
        /// <summary>
        /// Visible while a decision is being sent, hidden again by the send's UI callback.
        /// </summary>
        private ProgressBar mProgressBar;
        private TextView mTxtEmptyResult;

        private MobileAPIService mobileAPIService;
        private User user;

        /// <summary>
        /// Its Refreshing flag serves as the loading indicator for list fetches: set true when a
        /// fetch starts, false when it ends.
        /// </summary>
        private SwipeRefreshLayout swipeContainer;
        private int save;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            if (bundle != null)
            {
                // Restores the rows saved by OnSaveInstanceState so they show at once after
                // recreation, before any server answer.
                mItems = JsonConvert.DeserializeObject<List<TravelOrder>>(bundle.GetString("mItemsSaved"));
                
            }
            else
            {
                mItems = new List<TravelOrder>();
            }
            
            // The application object is cast to User and given to the service that makes every
            // server call from this screen.
            user = (User)this.Application;
            mobileAPIService = new MobileAPIService(user);

            this.SetContentView(Resource.Layout.ProPlanListView);
            

            mToolbarLogged = FindViewById<Toolbar>(Resource.Id.toolbar_logged);
            // The toolbar becomes the support action bar, so OnCreateOptionsMenu inflates the
            // reload item into it and its clicks reach mToolbarLogged_MenuItemClick.
            SetSupportActionBar(mToolbarLogged);
            SupportActionBar.Title = "ProPlan";

            mToolbarLogged.MenuItemClick += mToolbarLogged_MenuItemClick;
            //^ nahoře zapíná MenuInflater v onCreateOptionsMenu()

            TextView mTxtViewTitle = FindViewById<TextView>(Resource.Id.txtViewTitle);
            mTxtViewTitle.SetText(Resource.String.proPlanTitle);

            //načítácí refresh okno:
            swipeContainer = FindViewById<SwipeRefreshLayout>(Resource.Id.swipeContainer);
            swipeContainer.Refresh += new EventHandler(SwipeContainer_Refresh);

            mTxtEmptyResult = FindViewById<TextView>(Resource.Id.txtEmptyResult);
            // Ukoncení aktivity pomocí tlačítka
            ImageButton ibCloseActivity = FindViewById<ImageButton>(Resource.Id.ibBack);
            ibCloseActivity.Click += delegate {
                Finish();
            };

            mProgressBar = FindViewById<ProgressBar>(Resource.Id.changeTranslatePassiveProgressBar);
            mListView = FindViewById<ListView>(Resource.Id.schedulerList);
            // The ListView tracks several checked rows, but the action buttons read selection from
            // the adapter's own flags instead.
            mListView.ChoiceMode = ChoiceMode.Multiple;
            adapter = new TravelOrderListViewAdapter(this, mItems);
            mListView.Adapter = adapter;
            // An empty list, fresh or restored, shows the empty-result text until a fetch hides
            // it.
            if (mItems.Count == 0)
            {
                mTxtEmptyResult.Visibility = ViewStates.Visible;
            }
            mListView.ItemClick += mListView_ItemClick;
            mListView.ItemLongClick += mListView_ItemLongClick;

            ImageButton ibShowList = FindViewById<ImageButton>(Resource.Id.ibShowList);
            ImageButton ibAccept = FindViewById<ImageButton>(Resource.Id.ibAccept);
            ImageButton ibDecline = FindViewById<ImageButton>(Resource.Id.ibDecline);
            // All three action buttons share one handler, which branches on the button's id.
            ibShowList.Click += ibActionsButtons_click;
            ibAccept.Click += ibActionsButtons_click;
            ibDecline.Click += ibActionsButtons_click;

            if (bundle == null)
            {
                // Post queues the fetch on the view's message queue, so it runs after OnCreate
                // returns; OnResume also starts a fetch on every resume, restored or not.
                swipeContainer.Post(() => { callNewThread_wsGetList(); });
            }
        }

        #region swipeContainer
        private void SwipeContainer_Refresh(object sender, System.EventArgs e)
        {
            // Pull-to-refresh already shows the spinner; the fetch's UI callback turns it off when
            // the answer or error arrives.
            callNewThread_wsGetList();
        }

        #endregion
        #region otocení obrazovky
        protected override void OnResume()
        {
            base.OnResume();

            // Reloads every time the activity returns to the foreground, for example after
            // TravelOrderDetailActivity closes.
            callNewThread_wsGetList();
        }
        /// <summary>
        /// http://stackoverflow.com/questions/7419891/activity-got-destroyed-on-screen-rotation-how-to-restore-the-adapters-state -> jen do nejakeho listu ulozit položky z listView abych je tam mel dostupné když se listView po startu bude ze savedInstance načítat
        /// </summary>
        /// <param name="outState"></param>
        protected override void OnSaveInstanceState(Bundle outState)
        {
            save++;
            // The whole list goes in as one JSON string, read back in OnCreate and
            // OnRestoreInstanceState.
            outState.PutString("mItemsSaved", JsonConvert.SerializeObject(mItems));

            base.OnSaveInstanceState(outState);
        }
        protected override void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            // Runs after OnCreate, so mItems gets a second copy parsed from the same JSON while
            // the adapter keeps the list it was built with; both hold the same rows.
            mItems = JsonConvert.DeserializeObject<List<TravelOrder>>(savedInstanceState.GetString("mItemsSaved"));

            base.OnRestoreInstanceState(savedInstanceState);
        }
        #endregion

        /// <summary>
        /// Reakce na MenuItemClick v toolbaru
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mToolbarLogged_MenuItemClick(object sender, Toolbar.MenuItemClickEventArgs e)
        {
            switch (e.Item.ItemId)
            {
                case Resource.Id.menu_reload:
                    // Posted the same way as in OnCreate, so the reload starts after the menu
                    // click returns.
                    swipeContainer.Post(() => { callNewThread_wsGetList(); });
                    break;
            }
        }

        private void ibActionsButtons_click(object sender, System.EventArgs e)
        {
            ImageButton ib = (ImageButton)sender;

            // Changed here only when no row is selected; the dialog callbacks assign it later,
            // after ShowOutputMessage at the end has run.
            string outErrorMessage = "";

            List<TravelOrder> validaceChecked = adapter.CheckedItems;
            if (ib.Id == Resource.Id.ibShowList)
            {
                // Decline-all acts on every loaded row and ignores the long-press selection.
                validaceChecked = mItems;
            }
            // For example, pressing Accept with no long-pressed row sets NOT_CHECKED and opens no
            // dialog.
            if (validaceChecked.Count == 0)
            {
                outErrorMessage = ToastHelper.NOT_CHECKED;
            }
            else
            {
                switch (ib.Id)
                {
                    case Resource.Id.ibAccept:

                        AlertDialog.Builder builderAccept = new AlertDialog.Builder(this);
                        builderAccept.SetMessage(Resource.String.alertDialogApproveMessage);
                        builderAccept.SetPositiveButton(Resource.String.yes, (senderAlert, args) => {
                            try
                            {
                                // Sends an approval with an empty reason for all checked rows in
                                // one request.
                                callNewThread_SetTravelOrder(true, validaceChecked, "", out outErrorMessage);
                            }
                            catch (ConnectionIntranetException)
                            {
                                ToastHelper.ShowNoInternetConnection(this);
                            }
                        });
                        // No just closes the dialog without sending.
                        builderAccept.SetNegativeButton(Resource.String.no, (senderAlert, args) => { });

                        Dialog dialogAccept = builderAccept.Create();
                        dialogAccept.Show();

                        break;
                    case Resource.Id.ibDecline:

                        // A decline needs a reason, so a text-input dialog collects it and starts
                        // the send itself.
                        ShowAlertDialogWithReasonForOneItem(validaceChecked, Resource.String.alertDialogReasonForDecline, false);

                        break;
                    case Resource.Id.ibShowList:

                        AlertDialog.Builder builderDecline = new AlertDialog.Builder(this);
                        builderDecline.SetMessage(Resource.String.alertDialogDeclineAllMessage);
                        builderDecline.SetPositiveButton(Resource.String.yes, (senderAlert, args) => {
                            try
                            {
                                // Declines every row in mItems with an empty reason, without
                                // asking for one.
                                callNewThread_SetTravelOrder(false, validaceChecked, "", out outErrorMessage);
                            }
                            catch (ConnectionIntranetException)
                            {
                                ToastHelper.ShowNoInternetConnection(this);
                            }
                        });
                        builderDecline.SetNegativeButton(Resource.String.no, (senderAlert, args) => { });

                        Dialog dialogDecline = builderDecline.Create();
                        dialogDecline.Show();
                        break;
                }
            }

            // Runs as soon as a dialog is shown, before the user answers, so it receives either
            // NOT_CHECKED or the empty string.
            ToastHelper.ShowOutputMessage(this, outErrorMessage);

        }


        #region CallMethods
        /// <summary>
        /// Sends one decision for all given rows and returns as soon as the thread starts; the
        /// server answer is handled later on the UI thread. errorMessage is only ever set to empty,
        /// and isErrorMain changes only inside the UI callback, which runs after this method has
        /// returned.
        /// </summary>
        private bool callNewThread_SetTravelOrder(bool decision, List<TravelOrder> validItems, string reason, out string errorMessage)
        {
            errorMessage = "";
            bool isErrorMain = false;
            try
            {
                new Java.Lang.Thread(async () =>
                {
                    bool isError = false;
                    bool isDataOK = false;
                    string result = "";
                    try
                    {
                        TravelOrderModel model = new TravelOrderModel();
                        model.Decision = decision;
                        model.Reason = reason;
                        foreach (TravelOrder to in validItems)
                        {
                            // Each row contributes its Id, so a single request carries the
                            // decision for all of them.
                            model.Ids.Add(to.Id);
                        }
                        Task<JSONReturnSetCollections> task = mobileAPIService.CallSetTravelOrder(model);

                        JSONReturnSetCollections items = await task;
                        if (task.IsCompleted)
                        {
                            foreach (JSONReturnSetStatus jsr in items.Items)
                            {
                                if (jsr.Status)
                                {
                                    isDataOK = true;
                                }
                                // Each status adds a line "index:message", e.g. two answers give
                                // "\n0:<first message>\n1:<second message>"; IndexOf returns the
                                // position of the first equal entry.
                                result += "\n" + items.Items.IndexOf(jsr) + ":" + jsr.Message;

                            }
                        }
                    }
                    catch (Java.Lang.Exception ex)
                    {
                        // Any failure while building, sending or awaiting sets isError, so the UI
                        // callback shows the no-connection toast instead of the result.
                        isError = true;
                    }
                    catch (Exception ex)
                    {
                        isError = true;

                    }
                    RunOnUiThread(() =>
                    {
                        if (mItems.Count == 0)
                        {
                            mTxtEmptyResult.Visibility = ViewStates.Visible;
                        }
                        // Rebuilt over the unchanged mItems, which clears all selection flags
                        // before the reload below replaces the rows.
                        adapter = new TravelOrderListViewAdapter(this, mItems);
                        mListView.Adapter = adapter;

                        mProgressBar.Visibility = ViewStates.Invisible;

                        if (isError == true)
                        {
                            ToastHelper.ShowNoInternetConnection(this);
                            isErrorMain = true;
                        }
                        else
                        {
                            Toast.MakeText(this, result, ToastLength.Long).Show();

                            // A successful send reloads the list so it matches the server after
                            // the decision.
                            callNewThread_wsGetList();
                        }
                    });
                }).Start();
                // These run on the UI thread right after Start, before the RunOnUiThread callback
                // can run, so the callback's visibility settings come last.
                mTxtEmptyResult.Visibility = ViewStates.Invisible;
                mProgressBar.Visibility = ViewStates.Visible;

            }
            catch (Exception e)
            {
                // Catches only failures in creating or starting the thread; errors inside it are
                // caught there.
                ToastHelper.ShowNoInternetConnection(this);
            }

            if (isErrorMain == false)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Fetches the current travel orders on a background thread and, back on the UI thread,
        /// replaces mItems and rebuilds the adapter. Refreshing is set true at the end of this
        /// method and false in the callback.
        /// </summary>
        private void callNewThread_wsGetList()
        {
            new Java.Lang.Thread(async () =>
            {
                bool isError = false;
                bool isDataOK = false;
                try
                {
                    Task<TravelOrderCollections> task = mobileAPIService.CallGetTravelOrder();

                    TravelOrderCollections items = await task;
                    if (task.IsCompleted)
                    {
                        isDataOK = true;
                        // A null Items leaves mItems unchanged, so the previous rows stay on
                        // screen.
                        if (items.Items != null)
                        {
                            // If the server collection is not a List, the cast yields null and the
                            // null check below skips the empty-text step. The list is swapped on
                            // the UI thread, ahead of the callback below, so a tap never reads rows
                            // the adapter lacks.
                            RunOnUiThread(() => mItems = items.Items as List<TravelOrder>);
                        }
                    }
                }
                catch (Java.Lang.Exception ex)
                {
                    isError = true;
                }
                catch (Exception ex)
                {
                    isError = true;

                }
                RunOnUiThread(() =>
                {
                    // The empty-result text is shown only for an empty list; otherwise it stays
                    // hidden, as set when the fetch started.
                    if (mItems != null && mItems.Count == 0)
                    {
                        mTxtEmptyResult.Visibility = ViewStates.Visible;
                    }
                    // A fresh adapter over the new rows also resets every selection flag.
                    adapter = new TravelOrderListViewAdapter(this, mItems);
                    mListView.Adapter = adapter;

                    // Stops the spinner whether the fetch succeeded or failed.
                    swipeContainer.Refreshing = false;

                    if (isError == true)
                    {
                        ToastHelper.ShowNoInternetConnection(this);
                    }
                });
            }).Start();
            // Runs before the callback above, which may show the empty text again.
            mTxtEmptyResult.Visibility = ViewStates.Invisible;

            swipeContainer.Refreshing = true;
        }
        #endregion VolaniMetod
        private void mListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            Intent newIntent = new Intent(this, typeof(TravelOrderDetailActivity));
            // The whole row goes to the detail screen as JSON under "item"; the position indexes
            // mItems, which the adapter was built from.
            newIntent.PutExtra("item", JsonConvert.SerializeObject(mItems[e.Position]));
            StartActivity(newIntent);
        }
        /// <summary>
        /// Stisknutim se pouze nastavi na list Checked ktery je pouzit u dalsich buttonu
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mListView_ItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
        {
            e.View.Selected = true; // necháno volsky, ale to tady asi ani není potřeba
            // Sets the ListView's own checked state to the value it already has; the selection the
            // buttons use is flipped in the adapter on the next line.
            mListView.SetItemChecked(e.Position, mListView.IsItemChecked(e.Position));
            // toggleClick already requests a redraw; the next line requests another.
            adapter.toggleClick(e.Position);
            adapter.NotifyDataSetChanged();
        }
        /// <summary>
        /// Asks for a decline reason in a text field and sends the decline for items with that
        /// reason. fromDialog is only passed on when the dialog reopens.
        /// </summary>
        public void ShowAlertDialogWithReasonForOneItem(List<TravelOrder> items, int resId, Boolean fromDialog = false)
        {
            string outErrorMessage = "";
            AlertDialog.Builder builderOne = new AlertDialog.Builder(this);
            builderOne.SetMessage(resId);
            EditText input = new EditText(this);
            input.SetHint(Resource.String.alertDialogReasonHint);
            LinearLayout.LayoutParams lp = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent);
            // Margins are in pixels: 10 on the left and right.
            lp.SetMargins(10, 0, 10, 0);
            input.LayoutParameters = lp;
            builderOne.SetView(input);
            builderOne.SetPositiveButton(Resource.String.yes, (senderAlert, args) => {
                try
                {
                    string text = input.Text.ToString();
                    if (string.IsNullOrEmpty(text))
                    {
                        // An empty reason shows an error toast and opens a new dialog with a new,
                        // empty field, repeating until a reason is typed or No is pressed.
                        Toast.MakeText(this, Resource.String.alertDialogReasonError, ToastLength.Short).Show();

                        //opet zobrazim okno pokud je polozka prazdna
                        this.ShowAlertDialogWithReasonForOneItem(items, resId, fromDialog);
                    }
                    else
                    {
                        // Declines the given rows with the typed reason in a single request.
                        callNewThread_SetTravelOrder(false, items, text, out outErrorMessage);
                    }
                }
                catch (ConnectionIntranetException)
                {
                    ToastHelper.ShowNoInternetConnection(this);
                }
            });
            builderOne.SetNegativeButton(Resource.String.no, (senderAlert, args) => { });

            Dialog dialogOne = builderOne.Create();
            dialogOne.Show();
        }
        #region Toolbar
        public override bool OnCreateOptionsMenu(Android.Views.IMenu menu)
        {
            // Inflates the reload item that mToolbarLogged_MenuItemClick handles by its id.
            this.MenuInflater.Inflate(Resource.Menu.toolbar_menu_reload, menu);
            return base.OnCreateOptionsMenu(menu);
        }
        #endregion
    }

    /// <summary>
    /// Binds travel orders to list rows and keeps its own selection flag per position, all false at
    /// construction. The flags only match the list the adapter was built with, so the activity
    /// builds a new adapter whenever it replaces the rows.
    /// </summary>
    class TravelOrderListViewAdapter : BaseAdapter<TravelOrder>
    {
        private List<TravelOrder> mItems;
        private Context mContext;

        /// <summary>
        /// Position to selected flag; long-press toggles a flag and GetView reads it to pick the
        /// row icon.
        /// </summary>
        private Dictionary<int, bool> checkedItems = new Dictionary<int, bool>();


        /// <summary>
        /// Vrati list zasktnutych polozek bez ohledu na stav Checked(checked zde uz neznamena stisknuty)
        /// </summary>
        public List<TravelOrder> CheckedItems
        {
            get
            {
                // Builds a new list on each read from the positions flagged true, e.g. flags
                // {0:false, 1:true, 2:true} give rows 1 and 2.
                var checks = new List<TravelOrder>();
                foreach (KeyValuePair<int, bool> kvp in checkedItems)
                {
                    if (kvp.Value)
                    {
                        checks.Add(mItems.ElementAt(kvp.Key));
                    }
                }
                return checks;
            }
        }

        public TravelOrderListViewAdapter(Context context, List<TravelOrder> items)
        {
            mItems = items; // radky seznamu
            mContext = context;
            // One false flag per row, so GetView can look up checkedItems for every position.
            for (int i = 0; i < items.Count; i++)
            {
                checkedItems.Add(i, false);
            }
        }
        public override long GetItemId(int position)
        {
            // The row id is the position, so ids carry no identity once the rows are replaced.
            return position;
        }
        public override int Count
        {
            get
            {
                // A null list shows zero rows.
                if (mItems == null)
                {
                    return 0;
                }
                else
                {
                    return mItems.Count;
                }
            }
        }
        public override TravelOrder this[int position]
        {
            get
            {
                return mItems[position];
            }
        }
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View row = convertView;
            // A recycled row is reused and a new one is inflated only when none is given; every
            // field is set below, so reused rows show no leftover values.
            if (row == null)
            {
                row = LayoutInflater.From(mContext).Inflate(Resource.Layout.TravelOrderListTemplate, null, false);
            }
            ImageView ivColor = row.FindViewById<ImageView>(Resource.Id.ivColor);
            // A selected row shows the filled circle icon, an unselected row the plain one.
            if (checkedItems[position])
            {
                //zmena barvy mezi vybranym a nevybranym
                ivColor.SetImageResource(Resource.Drawable.ic_circle_item_on);
            }
            else
            {
                ivColor.SetImageResource(Resource.Drawable.ic_circle_item);
            }
            ImageView ivShowItem = row.FindViewById<ImageView>(Resource.Id.ivShowItem);
            TextView txtActivityT = row.FindViewById<TextView>(Resource.Id.txtActivityT);
            TextView txtActivityV = row.FindViewById<TextView>(Resource.Id.txtActivityV);

            // Activity "V" shows the V label; any other value, null included, shows the T label.
            if (mItems[position].Activity == "V")
            {
                txtActivityV.Visibility = ViewStates.Visible;
                txtActivityT.Visibility = ViewStates.Gone;
            }
            else
            {
                txtActivityT.Visibility = ViewStates.Visible;
                txtActivityV.Visibility = ViewStates.Gone;
            }

            TextView txtTitle = row.FindViewById<TextView>(Resource.Id.txtTitleSchdulerList); // nastaveno v code nize
            // The title joins the two values with " - ", as in "<Start> - <End>".
            txtTitle.Text = mItems[position].Start + " - " + mItems[position].End;

            TextView txtSubtitle = row.FindViewById<TextView>(Resource.Id.txtSubtitle); // nastaveno v code nize
            txtSubtitle.Text = mItems[position].To;

            TextView txtLocation = row.FindViewById<TextView>(Resource.Id.txtLocation); // nastaveno v code nize
            txtLocation.Text = mItems[position].Name;

            TextView txtPurpose = row.FindViewById<TextView>(Resource.Id.txtPurpose); // nastaveno v code nize
            txtPurpose.Text = mItems[position].Purpose.ToString();

            return row;
        }


        public void toggleClick(int position)
        {
            // Positions without a flag are ignored; a known position flips and asks the list to
            // redraw so its icon changes.
            if (checkedItems.ContainsKey(position))
            {
                checkedItems[position] = !checkedItems[position];

                NotifyDataSetChanged();
            }
        }

    }
}
