/*
 * The launcher activity shows either a login form or a dashboard, depending on whether the
 * application-wide User is logged in; it can also log in again from a UserState kept in the
 * instance bundle. A successful login passes the server's answer to user.RESTLogin, records a new
 * UserState and switches to the dashboard layout. The dashboard loads all collections and the
 * server's app version on a background thread, then sets counters, an update banner and the
 * refresh spinner on the UI thread. That load runs when the dashboard is first shown, on every
 * resume while logged in and on pull-to-refresh. Logout from the toolbar menu expires the saved
 * state and returns to the login form.
 */
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Views;
using Android.Widget;
using ApprovalAppNS.cynelor.Helpers;
using ApprovalAppNS.cynelor.ln;
using ApprovalAppNS.cynelor.p04internal;
using ApprovalAppNS.cynelor.p04requirement;
using ApprovalAppNS.cynelor.to;
using MobileDataAccess.Exceptions;
using MobileDataAccess.Interface;
using MobileDataAccess.JSON;
using MobileDataAccess.Service;
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

using Android.Runtime;
using AllCollections = MobileDataAccess.JSON.AllCollections;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace ApprovalAppNS
{
    /// <summary>
    /// MainLauncher makes this activity the one the launcher icon starts.
    /// </summary>
    [Activity(MainLauncher = true, Theme = "@style/MyTheme")]
    public class MainActivity : ActionBarActivity
    {
        private Toolbar mToolbarLogged;
        /// <summary>
        /// This is the process-wide Application object, so its login state outlives a recreation of
        /// this activity while the process lives.
        /// </summary>
        private User user;

        TextView contentLogged_TxtUserInfoUser;

        EditText mTxtLogin;
        EditText mTxtPass;
        RelativeLayout mRrLoginContainer;
        LinearLayout mLlLoginProcess;

        /// <summary>
        /// Replaced on each successful login, written to the bundle in OnSaveInstanceState and read
        /// back in OnCreate when the activity is recreated.
        /// </summary>
        UserState mUserStateClass;
        SwipeRefreshLayout swipeContainer;

        string SERIALIZABLE_USER_FILENAME="userState.bin";
        string userStateFilePath = "";

        /// <summary>
        /// Created with the user in SetContentViewAsLoggedUser; callNewThread_wsGetList depends on
        /// it, so that method must run before any list load.
        /// </summary>
        MobileAPIService mobileAPIService;

        RelativeLayout rrButtonPPValidaceUkolTitle;
        RelativeLayout rrButtonPPValidaceZakTitle;


        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            string sddirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
            userStateFilePath = System.IO.Path.Combine(sddirectory, SERIALIZABLE_USER_FILENAME);

            // The cast throws InvalidCastException unless the app's Application object is a User.
            user = (User)this.Application;
            mUserStateClass = new UserState();
            
            // The bundle is non-null only when the activity is being recreated, and then the state
            // saved by OnSaveInstanceState replaces the empty one.
            if (bundle != null){
                mUserStateClass = (UserState)bundle.GetSerializable("userState");
            }

            System.Console.WriteLine("--cynelor-- Main Activity");

            // Login if not
                if (!user.Logged && mUserStateClass.isValidLogin())
                {
                    user.LoginByUserState(mUserStateClass);
                }

                // Decided after the restore attempt, so a successful restore goes straight to the
                // dashboard.
                if (!user.Logged)
                {
                    SetContentViewAsUnLoggedUser();
                }
                else
                {
                    SetContentViewAsLoggedUser();
                }
        }

        protected override void OnResume() {
            base.OnResume();
            // Refreshes the counters each time the activity returns to the foreground while logged
            // in, for example after one of the detail activities closes.
            if (user.Logged) {
                callNewThread_wsGetList();
            }         
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            // This is the key that OnCreate reads back.
            outState.PutSerializable("userState", mUserStateClass);
            base.OnSaveInstanceState(outState);
        }

        /// <summary>
        /// Each SetContentView inflates new views, so every field that points into the layout is
        /// looked up again here.
        /// </summary>
        private void SetContentViewAsUnLoggedUser()
        {
            SetContentView(Resource.Layout.message_not_logged);

            Button btn = FindViewById<Button>(Resource.Id.contentNonLogged_BtnLogin);
            // Removing the handler before adding it leaves at most one subscription of the login
            // handler on this button.
            btn.Click -= buttonLogin_Click;
            btn.Click += buttonLogin_Click;
            

            Button logout = FindViewById<Button>(Resource.Id.logintButton_Logout);
            // The logout, validation and profile buttons are hidden because they apply only to a
            // logged-in user.
            logout.Visibility = Android.Views.ViewStates.Gone;

            Button btnPPValidace = FindViewById<Button>(Resource.Id.logintButton_BtnPPValidace);
            btnPPValidace.Visibility = Android.Views.ViewStates.Gone;

            
            Button profil = FindViewById<Button>(Resource.Id.loginButton_Profil);
            profil.Visibility = Android.Views.ViewStates.Gone;

            mTxtLogin = FindViewById<EditText>(Resource.Id.contentNonLogged_TxtLogin);
            // Login is never cleared on logout, so the form shows the last name used to log in.
            mTxtLogin.Text = mUserStateClass.Login;

            mTxtPass = FindViewById<EditText>(Resource.Id.contentNonLogged_TxtPass);

            mRrLoginContainer = FindViewById<RelativeLayout>(Resource.Id.contentNonLogged_LoginContainer);
            // This progress panel is swapped with the login container while a login request is
            // pending.
            mLlLoginProcess = FindViewById<LinearLayout>(Resource.Id.content_LoginProcess);
        }

        void SwipeContainer_Refresh(object sender, EventArgs e)
        {
            callNewThread_wsGetList();
        }

        /// <summary>
        /// Called from OnCreate and after a successful login, and each time against freshly
        /// inflated views, so the handlers added here do not pile up.
        /// </summary>
        private void SetContentViewAsLoggedUser()
        {
            SetContentView(Resource.Layout.message_logged);

            

            mToolbarLogged = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbarWrapper);
            // Bound to the logged-in user, unlike the short-lived service the login handler
            // creates.
            mobileAPIService = new MobileAPIService(user);
            swipeContainer = FindViewById<SwipeRefreshLayout>(Resource.Id.logged_swipeRefreshLayout);
            
            swipeContainer.Refresh +=
                SwipeContainer_Refresh;

            SetSupportActionBar(mToolbarLogged);
            SupportActionBar.Title = "Schvalování";

            mToolbarLogged.InflateMenu(Resource.Menu.menu_logout);
            // Routes toolbar menu taps to mToolbar_MenuItemClick, which handles logout.
            mToolbarLogged.MenuItemClick += mToolbar_MenuItemClick;


            Button btnLn = FindViewById<Button>(Resource.Id.loginButton_BtnOznameniLekare);
            // Each of the four category buttons only starts the matching detail activity.
            btnLn.Click += (sender, e) =>
            {
                Intent furloughIntent = new Intent(this, typeof(FurloughActivity));
                this.StartActivity(furloughIntent);
            };

            Button btnTo = FindViewById<Button>(Resource.Id.loginButton_BtnTO);
            btnTo.Click += (sender, e) =>
            {
                Intent travelOrderIntent = new Intent(this, typeof(TravelOrderActivity));
                this.StartActivity(travelOrderIntent);
            };




            Button btnP04Requirement = FindViewById<Button>(Resource.Id.loginButton_BtnLekarskaProhlidka);
            btnP04Requirement.Click += (sender, e) =>
            {
                Intent p04RequirementIntent = new Intent(this, typeof(P04RequirementActivity));
                this.StartActivity(p04RequirementIntent);
            };

            Button btnP04Internal = FindViewById<Button>(Resource.Id.loginButton_BtnVnitropodnikovka);
            btnP04Internal.Click += (sender, e) =>
            {
                Intent p04InternalIntent = new Intent(this, typeof(P04InternalActivity));
                this.StartActivity(p04InternalIntent);
            };

            Version ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            FindViewById<TextView>(Resource.Id.txtAppVersion).Text = String.Format("Verze {0}.{1}.{2}.{3}", ver.Major, ver.Minor, ver.Build, ver.Revision);

            contentLogged_TxtUserInfoUser = FindViewById<TextView>(Resource.Id.contentLogged_TxtUserInfoUser);
            contentLogged_TxtUserInfoUser.Text = user.FirstName + " " + user.LastName;

            // Post queues the first load on the UI thread, so it runs after this method and the
            // rest of the layout setup have returned.
            swipeContainer.Post(
                () => {
                    callNewThread_wsGetList();
                });

            
        }

        /// <summary>
        /// Starts the fetch on a worker thread and turns the spinner on. The worker later posts one
        /// UI update that resets and fills the counters, may show the update banner, stops the
        /// spinner and reports failure.
        /// </summary>
        private void callNewThread_wsGetList()
        {
            // The async lambda becomes an async void Action, so the Java thread ends at the first
            // await that does not complete at once. Code after an await may resume on another
            // thread, which is why every view change goes through RunOnUiThread.
            new Java.Lang.Thread(async () => {
                AllCollections data = null;
                VersionApp dataVersion = null;
                bool isError = false;

                try
                {
                    data = await mobileAPIService.CallGetAll();

                    // The version is asked for only after CallGetAll succeeds. If CallGetAll
                    // throws, data and dataVersion both stay null. If only CallGetVersion throws,
                    // the counters are still filled, but the error toast is shown.
                    dataVersion = await mobileAPIService.CallGetVersion();
                }
                catch (Java.Lang.Exception)
                {
                    // Java and .NET exceptions end the same way: isError is set and no detail is
                    // kept.
                    isError = true;
                }
                catch (Exception)
                {
                    isError = true;
                }

                RunOnUiThread(() => {
                    TextView txtFurloughCount = FindViewById<TextView>(Resource.Id.textView_cnt_ozn);
                    TextView txtTravelOrderCount = FindViewById<TextView>(Resource.Id.textView_cnt_to);
                    TextView txtP04RequirementCount = FindViewById<TextView>(Resource.Id.textView_cnt_In);
                    TextView txtP04InternalCount = FindViewById<TextView>(Resource.Id.textView_cnt_Ex);

                    // All four counters are first reset to a disabled "0", so a refresh with fewer
                    // items never leaves an older count on screen.
                    txtFurloughCount.Text = "0";
                    txtTravelOrderCount.Text = "0";
                    txtP04RequirementCount.Text = "0";
                    txtP04InternalCount.Text = "0";

                    txtFurloughCount.Enabled = false;
                    txtTravelOrderCount.Enabled = false;
                    txtP04RequirementCount.Enabled= false;
                    txtP04InternalCount.Enabled = false;

                    if (data != null)
                    {
                        // A counter is shown and enabled only for a non-empty collection. With 3
                        // furlough items and no travel orders, the first shows an enabled "3" and
                        // the second a disabled "0".
                        if (data.Furlough.Items.Count > 0)
                        {
                            txtFurloughCount.Text = data.Furlough.Items.Count.ToString();
                            txtFurloughCount.Enabled = true;
                        }

                        if (data.TravelOrder.Items.Count > 0)
                        {
                            txtTravelOrderCount.Text = data.TravelOrder.Items.Count.ToString();
                            txtTravelOrderCount.Enabled = true;
                        }
                        if (data.P04Requirement.Items.Count > 0)
                        {
                            txtP04RequirementCount.Text = data.P04Requirement.Items.Count.ToString();
                            txtP04RequirementCount.Enabled = true;
                        }
                        if (data.P04Internal.Items.Count > 0)
                        {
                            txtP04InternalCount.Text = data.P04Internal.Items.Count.ToString();
                            txtP04InternalCount.Enabled = true;

                        }
                    }


                    if (dataVersion != null)
                    {
                        Version androidVer= Assembly.GetExecutingAssembly().GetName().Version;
                        Version newVer = new Version(dataVersion.Major, dataVersion.Minor, dataVersion.Build, dataVersion.Revision);
                         

                        // compare version parts
                        if ( androidVer < newVer)
                        {
                            var linlayUpdateArea = FindViewById<LinearLayout>(Resource.Id.lla_message_logged_update);
                            // Nothing here hides the banner again; it stays visible until the
                            // layout is inflated again.
                            linlayUpdateArea.Visibility = Android.Views.ViewStates.Visible;
                            // Removing the handler first keeps a single subscription however many
                            // refreshes find a newer version, so one tap opens the store once.
                            linlayUpdateArea.Click -= linlayUpdateArea_Click;
                            linlayUpdateArea.Click += linlayUpdateArea_Click;
                            // Html.FromHtml turns the <br /> into a line break and the <b> into a
                            // bold version number.
                            FindViewById<TextView>(Resource.Id.tv_message_logged_curAppVersion).SetText(Html.FromHtml("Současná verze aplikace:<br /><b>" +
                                String.Format("{0}.{1}.{2}.{3}",
                                androidVer.Major,
                                androidVer.Minor,
                                androidVer.Build,
                                androidVer.Revision) + "</b>"
                            ), TextView.BufferType.Spannable);
                            FindViewById<TextView>(Resource.Id.tv_message_logged_remAppVersion).SetText(Html.FromHtml("Nová verze aplikace:<br /><b>" +
                                String.Format("{0}.{1}.{2}.{3}",
                                newVer.Major,
                                newVer.Minor,
                                newVer.Build,
                                newVer.Revision) + "</b>"
                            ), TextView.BufferType.Spannable);
                        }
                    }

                    // The spinner is stopped in every outcome, because this runs after the
                    // try/catch has finished.
                    swipeContainer.Refreshing = false;

                    // A failed or empty answer is reported, so the zero counters are not taken
                    // for nothing awaiting approval.
                    if (isError || data == null)
                    {
                        ToastHelper.ShowNoInternetConnection(this);
                    }

                });
            }).Start();


            // Callers run on the UI thread, so the worker's RunOnUiThread callback is queued and
            // cannot run before this line. The spinner is therefore switched off only after it has
            // been switched on.
            swipeContainer.Refreshing = true;

        }

        void linlayUpdateArea_Click(object sender, EventArgs e)
        {
            // Opens the store address from a string resource with a view intent.
            var androidUri = Android.Net.Uri.Parse(GetString(Resource.String.market_uri));
            var intent = new Intent(Intent.ActionView, androidUri);
            StartActivity(intent);
        }

        /// <summary>
        /// async void, because it is an event handler, so every exception is caught here: a
        /// rejected login and a failed connection each show their message.
        /// </summary>
        private async void buttonLogin_Click(object sender, EventArgs e)
        {

            // IsNullOrEmpty lets whitespace-only input through; only empty fields are rejected
            // here.
            if (String.IsNullOrEmpty(mTxtLogin.Text) || String.IsNullOrEmpty(mTxtPass.Text))
            {
                Toast.MakeText(this, Resource.String.message_err_login_and_password_reqired, ToastLength.Long).Show();
            }
            else { 
                // The form is hidden while the request is pending, which blocks a second tap on
                // the login button.
                mRrLoginContainer.Visibility = Android.Views.ViewStates.Invisible;
                mLlLoginProcess.Visibility = Android.Views.ViewStates.Visible;

                Toast.MakeText(this, "Přihlašuji...", ToastLength.Short).Show();

                // This is a separate service created without a user, used only for this login
                // call.
                MobileAPIService mobileAPIService = new MobileAPIService();

                try
                {
                    var androidVersion = Assembly.GetExecutingAssembly().GetName().Version;
                    // The app version is sent along with the credentials.
                    Task<AuthorizationJSON> loginTask = mobileAPIService.Login(mTxtLogin.Text, mTxtPass.Text, androidVersion);
                    AuthorizationJSON data = await loginTask;

                    if (loginTask.IsCompleted)
                    {
                        // RESTLogin decides whether the user is logged in. If Logged stays false,
                        // the form simply comes back with no message.
                        user.RESTLogin(data);
                        if (user.Logged)
                        {
                            // Kept for the login prefill and the saved instance state.
                            mUserStateClass = new UserState(user) { Login = mTxtLogin.Text };
                            SetContentViewAsLoggedUser();
                        }
                    }
                    else
                    {
                        Toast.MakeText(this, Resource.String.message_err_connection_not_completed, ToastLength.Long).Show();
                    }
                }
                catch (ExceptionUnauthorize)
                {
                    Toast.MakeText(this, Resource.String.message_err_login_incorect, ToastLength.Long).Show();
                }
                catch (Exception)
                {
                    Toast.MakeText(this, Resource.String.message_err_connection_not_completed, ToastLength.Long).Show();
                }

                // After a successful login the layout has already been replaced, so these lines
                // then change only the detached login views.
                mRrLoginContainer.Visibility = Android.Views.ViewStates.Visible;
                mLlLoginProcess.Visibility = Android.Views.ViewStates.Invisible;
            }
            
            return;
        }   
       
        private void mToolbar_MenuItemClick(object sender, Toolbar.MenuItemClickEventArgs e)
        {
            // Handle action bar actions click
            switch (e.Item.ItemId)
            {
                // Only the logout item is handled; any other item id is ignored.
                case Resource.Id.menu_logout:
                    user.Logout();
                    // Expired, so a recreated activity does not log in again from saved state.
                    mUserStateClass.loginTo = DateTime.MinValue;
                    // The login field is prefilled again with the name kept in mUserStateClass.
                    SetContentViewAsUnLoggedUser();
                    break;
            }

        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // Puts the logout item into the activity's options menu; the base call's result
            // decides whether that menu is shown.
            MenuInflater.Inflate(Resource.Menu.menu_logout, menu);
            return base.OnCreateOptionsMenu(menu);
        }
    }
}
