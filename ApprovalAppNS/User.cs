/*
 * Holds the signed-in person's identity for the whole Android process, plus a serializable
 * snapshot of it. The Application subclass keeps name, login id, SAP number, auth token, a
 * logged-in flag and a version pair. UserState copies the identity with a thirty-minute expiry. A
 * session starts in one of three ways: RESTLogin from a server authorization reply,
 * LoginByUserState from a saved snapshot, or one of the fixed BETA logins. Logout only clears the
 * flag. Activities reach the one shared instance by casting their Application, so every screen
 * reads the same fields.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using MobileDataAccess.Interface;
using MobileDataAccess.JSON;


namespace ApprovalAppNS
{
	/// <summary>
	/// The [Application] attribute registers this class as the process's application object, so
	/// Android creates a single instance that all activities share.
	/// </summary>
	[Application]
    class User : Application, IUser
    {

        /// <summary>
        /// These static defaults seed the per-instance version fields when the object is built; the
        /// login methods overwrite only the instance copies, never these.
        /// </summary>
        public static double APP_VERSION = 1.1;
        public static DateTime APP_VERSION_DATE = new DateTime(2016, 4, 6, 13, 0, 0);

        private string firstName;
        private string lastName;
        private string uid;

        private int sapid;

        private Boolean logged;

        /// <summary>
        /// Because these start from the statics, the instance reports the built-in version and date
        /// until a login resets them.
        /// </summary>
        private DateTime aPPNewVersionDate = APP_VERSION_DATE;
        private double aPPNewVersion = APP_VERSION;

        private string token;


        public string FirstName
        {
            get
            {
                return this.firstName;
            }
            set
            {
                this.firstName = value;
            }
        }

        public string LastName
        {
            get
            {
                return this.lastName;
            }
            set
            {
                this.lastName = value;
            }
        }

        /// <summary>
        /// The parts are always joined with one space, even when one is empty. With the constructor
        /// defaults this gives the placeholder first name followed by a trailing space.
        /// </summary>
        public string FullName
        {
            get
            {
                return firstName + " " + lastName;
            }


        }
        public string UID
        {
            get
            {
                return this.uid;
            }
            set
            {
                this.uid = value;
            }
        }

        public int SapId
        {
            get
            {
                return this.sapid;
            }
            set
            {
                this.sapid = value;
            }
        }

        /// <summary>
        /// Has no setter; only the login methods set it and only Logout clears it.
        /// </summary>
        public Boolean Logged  // read-only instance property
        {
            get { return this.logged; }
        }

        public DateTime APPNewVersionDate  // read-only instance property
        {
            get { return this.aPPNewVersionDate; }
        }

        public double APPNewVersion  // read-only instance property
        {
            get { return this.aPPNewVersion; }
        }

        public string Token
        {
            get
            {
                return this.token;
            }
        }


        /// <summary>
        /// Xamarin uses this handle constructor when it wraps the Java-side application object. The
        /// placeholders mean the name and id fields are non-null before any login.
        /// </summary>
        public User(IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer)
            : base(handle, transfer)
        {
            firstName = "Neznámý uživatel";
            lastName = "";
            uid = "";
            sapid = 0;

            token = "";

        }
        public override void OnCreate()
        {
            base.OnCreate();

        }
        /// <summary>
        /// Restores the identity, SAP id included, from a saved UserState. The token is left
        /// unchanged.
        /// </summary>
        public bool LoginByUserState(UserState ustate)
        {
            firstName = ustate.FirstName;
            lastName = ustate.LastName;
            uid = ustate.UID;

            sapid = ustate.SapId;

            this.logged = true;

            return true;

        }
        /// <summary>
        /// Copies identity and token only when auth.Status is true. A failed reply leaves every
        /// field, Logged included, exactly as it was. On success the version pair is reset to 1 and
        /// the current time.
        /// </summary>
        public void RESTLogin(AuthorizationJSON auth)
        {
            if (auth.Status)
            {
                firstName = auth.FirstName;
                lastName = auth.LastName;
                uid = auth.Login;

                token = auth.Token;

                this.logged = true;

                aPPNewVersion = 1;
                aPPNewVersionDate = DateTime.Now;

                // TryParse writes 0 into sapid when SAPId is null or not a whole number (for
                // example "7110A" gives 0). A bad value therefore clears any earlier id instead of
                // keeping it.
                int.TryParse(auth.SAPId, out sapid);
            }

        }
        /// <summary>
        /// Only the flag changes. Names, token and SAP id stay in memory until the next login
        /// overwrites them.
        /// </summary>
        public void Logout()
        {
            this.logged = false;
        }

        //POUZE PRO BETA VERZI
        internal void BETALoginFurlough()
        {
            // Sets a fixed identity, token and SAP id without contacting the server. It marks the
            // session logged in with the same version reset that RESTLogin performs.
            firstName = "BETA";
            lastName = "Dovolenky a Cesťáky";
            uid = "demo4FurloughAcestak";

            token = "<BETA_FURLOUGH_TOKEN>";

            this.logged = true;

            aPPNewVersion = 1;
            aPPNewVersionDate = DateTime.Now;

            sapid = 71105248;
        }

        /// <summary>
        /// Same steps as BETALoginFurlough with a different fixed identity, token and SAP id.
        /// </summary>
        internal void BETALoginP04()
        {
            firstName = "BETA";
            lastName = "P04Requirement";
            uid = "demo4GetP04Requirement";

            token = "<BETA_P04_TOKEN>";

            this.logged = true;

            aPPNewVersion = 1;
            aPPNewVersionDate = DateTime.Now;

            sapid = 71105252;
        }

        /// <summary>
        /// Same steps again, with its own fixed identity, token and SAP id.
        /// </summary>
        internal void BETALoginP04Internal()
        {
            firstName = "BETA";
            lastName = "P04RequirementInternal";
            uid = "demo4GetP04Internal";

            token = "<BETA_P04_INTERNAL_TOKEN>";

            this.logged = true;

            aPPNewVersion = 1;
            aPPNewVersionDate = DateTime.Now;

            sapid = 71105494;
        }


    }
    /// <summary>
    /// Implementing Java.IO.ISerializable lets instances go where Android expects a Java
    /// Serializable, such as Intent or Bundle extras. The token is not part of the snapshot.
    /// </summary>
    [Serializable]
    class UserState : Java.Lang.Object, Java.IO.ISerializable
    {

        private string firstName;
        private string lastName;
        private string uid;
        /// <summary>
        /// The constructor that copies a User does not set this field, so it stays null unless
        /// assigned through the property.
        /// </summary>
        private string login;
        private int sapid;
        /// <summary>
        /// Exposed both as this public field and through the read-only LoginTo property.
        /// </summary>
        public DateTime loginTo;

        public string FirstName
        {
            get
            {
                return this.firstName;
            }
            set
            {
                this.firstName = value;
            }
        }

        public string LastName
        {
            get
            {
                return this.lastName;
            }
            set
            {
                this.lastName = value;
            }
        }

        public string FullName
        {
            get
            {
                return firstName + " " + lastName;
            }


        }
        public string UID
        {
            get
            {
                return this.uid;
            }
            set
            {
                this.uid = value;
            }
        }

        public string Login
        {
            get
            {
                return this.login;
            }
            set
            {
                this.login = value;
            }
        }

        public int SapId
        {
            get
            {
                return this.sapid;
            }
            set
            {
                this.sapid = value;
            }
        }

        public DateTime LoginTo
        {
            get
            {
                return this.loginTo;
            }
        }

        /// <summary>
        /// Leaves every field at its default; loginTo stays DateTime.MinValue, so isValidLogin
        /// returns false for such an instance.
        /// </summary>
        public UserState()
        {

        }

        public UserState(User user)
        {
            FirstName = user.FirstName;
            LastName = user.LastName;
            UID = user.UID;
            SapId = user.SapId;
            // Rebuilds the current time without its fraction of a second, then adds 30 minutes.
            // For example, 14:05:07.830 becomes a loginTo of 14:35:07.
            this.loginTo = (new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second)).AddMinutes(30);
        }

        /// <summary>
        /// The snapshot counts as valid while loginTo is at or after the current time. At exactly
        /// loginTo it is still true; one tick later it is false.
        /// </summary>
        public bool isValidLogin()
        {
            try
            {
                if (this.loginTo >= DateTime.Now)
                {
                    //MENSI CAS O ZUSTAC PRIHLASEN
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return false;
        }


    }
}
