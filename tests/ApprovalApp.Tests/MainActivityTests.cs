/*
 * Drives the dashboard and login screen through a Phone, which starts a fresh approvals service
 * from the seed data and then the app on the device. Each test sends typed commands such as type,
 * tap, refresh, rotate and menu, then checks texts, visibility and toasts. Every test that builds
 * a Phone does so in a using declaration, so its service is stopped and disposed when the test
 * ends. Tests that need the logged-in dashboard call LogIn first, which uses the default seed
 * login. The last three tests call User and UserState directly without a Phone, to check how a
 * login answer or a saved state becomes the signed-in user.
 */
using System;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Widget;
using ApprovalAppNS;
using MobileDataAccess.JSON;
using MobileDataAccess.Model;
using MobileDataAccess.Service;
using Xunit;

namespace ApprovalApp.Tests
{
    public class MainActivityTests
    {
        /// <summary>
        /// View ids of the four dashboard counters, in the order the counter assertions compare
        /// them; Counters.Select(phone.Text) reads the current text of each one.
        /// </summary>
        static readonly string[] Counters = { "textView_cnt_ozn", "textView_cnt_to", "textView_cnt_In", "textView_cnt_Ex" };

        [Fact]
        public void LogInShowsTheDashboardWithTheCounters()
        {
            using var phone = new Phone();
            // Before login the screen dump contains the login button, so the form is showing.
            Assert.Contains("contentNonLogged_BtnLogin", phone.Do("show"));

            phone.LogIn();

            Assert.Equal("Jan Novák", phone.Text("contentLogged_TxtUserInfoUser"));
            Assert.Equal("Verze 1.1.0.0", phone.Text("txtAppVersion"));
            Assert.Equal(new[] { "3", "2", "2", "2" }, Counters.Select(phone.Text));
            Assert.True(phone.View<TextView>("textView_cnt_ozn").Enabled);
            // The update notice stays hidden while the seed's version is not raised; the test that
            // sets Minor to 2 shows the opposite case.
            Assert.Equal(ViewStates.Gone, phone.View<LinearLayout>("lla_message_logged_update").Visibility);
        }

        [Fact]
        public void AUserWithNothingPendingGetsDisabledZeroCounters()
        {
            using var phone = new Phone();
            // This login has no pending items in the seed, so every counter reads 0 and each
            // counter view is disabled, unlike the enabled counters of the default user.
            phone.LogIn("svoboda", "heslo456");

            Assert.Equal(new[] { "0", "0", "0", "0" }, Counters.Select(phone.Text));
            Assert.All(Counters, id => Assert.False(phone.View<TextView>(id).Enabled));
        }

        [Fact]
        public void AMissingOrWrongPasswordKeepsTheLoginForm()
        {
            using var phone = new Phone();
            // Only the login name is typed, so the password is empty; the tap gives the prompt
            // toast and no "Přihlašuji..." toast, which shows that no login request was started.
            string screen = phone.Do("type contentNonLogged_TxtLogin novak", "tap contentNonLogged_BtnLogin");
            Assert.Contains("toast: Zadejte přihlašovací jméno a heslo.", screen);
            Assert.DoesNotContain("Přihlašuji...", Device.Toasts);

            phone.LogIn("novak", "spatne");

            // A wrong password does reach the service; the last toast is the incorrect-login
            // resource string, and the login field and form container stay visible.
            Assert.Equal(Device.Top.GetString(Resource.String.message_err_login_incorect), Device.Toasts.Last());
            Assert.NotNull(phone.View<EditText>("contentNonLogged_TxtLogin"));
            Assert.Equal(ViewStates.Visible, phone.View<RelativeLayout>("contentNonLogged_LoginContainer").Visibility);
        }

        [Fact]
        public void PullingAndComingBackFromAListReloadTheCounters()
        {
            using var phone = new Phone();
            phone.LogIn();
            var user = (User)Device.Application;
            // Deciding TO2001 straight through the client, as another device would, leaves one
            // pending travel order; the dashboard keeps the old count until refresh reloads it.
            new MobileAPIService(user).CallSetTravelOrder(new TravelOrderModel { Ids = { "TO2001" }, Decision = true }).Wait();

            phone.Do("refresh");
            Assert.Equal("1", phone.Text("textView_cnt_to"));

            // Opens the list behind the first counter, long-presses row 0, approves it, confirms
            // and goes back; returning to MainActivity reloads the counters, so the first one
            // drops from 3 to 2.
            phone.Do("tap loginButton_BtnOznameniLekare", "hold 0", "tap ibApproveButton", "yes", "back");
            Assert.Equal("MainActivity", phone.Activity);
            Assert.Equal("2", phone.Text("textView_cnt_ozn"));
        }

        [Fact]
        public void ANewerVersionShowsTheUpdateNoticeThatOpensTheStoreOnce()
        {
            using var phone = new Phone(seed => seed["AppVersion"]["Minor"] = 2);
            phone.LogIn();
            phone.Do("refresh", "refresh");

            Assert.Equal(ViewStates.Visible, phone.View<LinearLayout>("lla_message_logged_update").Visibility);
            Assert.Equal("Současná verze aplikace:\n1.1.0.0", phone.Text("tv_message_logged_curAppVersion"));
            Assert.Equal("Nová verze aplikace:\n1.2.0.0", phone.Text("tv_message_logged_remAppVersion"));

            phone.Do("tap lla_message_logged_update");
            // Device.Opened holds exactly one entry after the tap, so the store link is opened
            // once.
            Assert.Equal(new[] { "market://details?id=cz.cynelor.approvalApp" }, Device.Opened);
        }

        [Fact]
        public void ALostConnectionIsReportedOnTheDashboardAndAtLogin()
        {
            using var phone = new Phone();
            phone.LogIn();
            // Stopping the service takes it off the network while the app stays logged in, so the
            // next refresh shows the no-internet toast.
            phone.StopService();

            Assert.Contains("toast: " + phone.String(Resource.String.noInternetConnection), phone.Do("refresh"));

            phone.Do("menu menu_logout");
            // A login attempt with the service down ends on the connection-not-completed toast and
            // leaves the login form visible.
            phone.LogIn();
            Assert.Equal(phone.String(Resource.String.message_err_connection_not_completed), Device.Toasts.Last());
            Assert.Equal(ViewStates.Visible, phone.View<RelativeLayout>("contentNonLogged_LoginContainer").Visibility);
        }

        [Fact]
        public void LogoutReturnsToTheFormWithTheLoginNameAndRotatingKeepsIt()
        {
            using var phone = new Phone();
            phone.LogIn();

            // Logout returns to the form with the login name kept and the password field cleared.
            phone.Do("menu menu_logout");
            Assert.Equal("novak", phone.Text("contentNonLogged_TxtLogin"));
            Assert.Equal("", phone.Text("contentNonLogged_TxtPass"));

            // Rotation recreates the activity; the login name survives, and the logged-in user
            // view is not on screen.
            phone.Do("rotate");
            Assert.Equal("novak", phone.Text("contentNonLogged_TxtLogin"));
            Assert.Null(phone.View<TextView>("contentLogged_TxtUserInfoUser"));
        }

        [Fact]
        public void RotatingTheDashboardKeepsTheUserLoggedIn()
        {
            using var phone = new Phone();
            phone.LogIn();

            // Rotation recreates the activity, yet the user name and the first counter show again
            // without a new login.
            phone.Do("rotate");

            Assert.Equal("Jan Novák", phone.Text("contentLogged_TxtUserInfoUser"));
            Assert.Equal("3", phone.Text("textView_cnt_ozn"));
        }

        [Fact]
        public void RestLoginTakesOnlyASuccessfulAnswerAndParsesTheSapId()
        {
            // User is built from a zero JNI handle, so RESTLogin can be called without a running
            // app.
            var user = new User(IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
            // An answer with Status false is ignored even though it carries a name and a token;
            // the user stays logged out and FullName falls back to the unknown-user text.
            user.RESTLogin(new AuthorizationJSON { Status = false, FirstName = "X", Token = "t" });
            Assert.False(user.Logged);
            Assert.Equal("Neznámý uživatel ", user.FullName);

            user.RESTLogin(new AuthorizationJSON { Status = true, FirstName = "Jan", LastName = "Novák", Login = "novak", Token = "t1", SAPId = "71105248" });
            Assert.True(user.Logged);
            Assert.Equal(("t1", 71105248, "novak"), (user.Token, user.SapId, user.UID));

            // A SAPId that is not a number leaves SapId at 0 rather than throwing.
            user.RESTLogin(new AuthorizationJSON { Status = true, SAPId = "abc" });
            Assert.Equal(0, user.SapId);
        }

        [Fact]
        public void RestoringAUserStateKeepsItsIdentityAndSapId()
        {
            var user = new User(IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
            // LoginByUserState marks the user logged in and takes the names, UID and SapId from
            // the saved state; FullName joins first and last name with a space.
            user.LoginByUserState(new UserState { FirstName = "Jan", LastName = "Novák", UID = "novak", SapId = 71105248 });
            Assert.True(user.Logged);
            Assert.Equal(("Jan Novák", "novak", 71105248), (user.FullName, user.UID, user.SapId));
        }

        [Fact]
        public void AUserStateIsValidOnlyUntilItExpires()
        {
            // A default UserState is not valid; one built from a User is valid and expires between
            // 29 and 30 minutes from now.
            Assert.False(new UserState().isValidLogin());
            var state = new UserState(new User(IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer));
            Assert.True(state.isValidLogin());
            Assert.InRange(state.LoginTo, DateTime.Now.AddMinutes(29), DateTime.Now.AddMinutes(30));
            // Moving the loginTo field one second into the past makes isValidLogin return false.
            state.loginTo = DateTime.Now.AddSeconds(-1);
            Assert.False(state.isValidLogin());
        }
    }
}
