// Stand-in for the Android host: application, activity, dialog, intent and bundle types
// (Android.App, Android.Content, Android.OS, Android.Net, Android.Support.V7.App).
// Not the real Android; the text device in Device.cs drives them. See README.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public Context() { }
        public Context(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        /// <summary>
        /// An unknown id throws KeyNotFoundException here, where Android throws
        /// Resources.NotFoundException.
        /// </summary>
        public string GetString(int resId) { return Android.App.Device.Resources.GetString(resId); }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        readonly Dictionary<string, string> extras = new Dictionary<string, string>();

        public Intent(Context packageContext, Type type) { Component = type; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }

        public Type Component { get; }
        public string Action { get; }
        public Android.Net.Uri Data { get; }

        public Intent PutExtra(string name, string value) { extras[name] = value; return this; }
        public string GetStringExtra(string name) { return extras.TryGetValue(name, out var v) ? v : null; }
    }

    public class DialogClickEventArgs : EventArgs { }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void PutString(string key, string value) { values[key] = value; }
        public string GetString(string key) { return values.TryGetValue(key, out var v) ? v as string : null; }
        public void PutSerializable(string key, Java.IO.ISerializable value) { values[key] = value; }
        public Java.IO.ISerializable GetSerializable(string key) { return values.TryGetValue(key, out var v) ? v as Java.IO.ISerializable : null; }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;
        Uri(string text) { this.text = text; }
        public static Uri Parse(string uriString) { return new Uri(uriString); }
        public override string ToString() { return text; }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public string Theme { get; set; }
        public string Label { get; set; }
    }

    public class Application : Context
    {
        public Application(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }
        public virtual void OnCreate() { }
    }

    public class Activity : Context
    {
        internal ViewGroup Content { get; private set; }
        internal IMenu OptionsMenu { get; private set; }

        public Application Application { get; internal set; }
        public Intent Intent { get; internal set; }
        public MenuInflater MenuInflater { get { return new MenuInflater(this); } }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnSaveInstanceState(Bundle outState) { }
        protected virtual void OnRestoreInstanceState(Bundle savedInstanceState) { }
        public virtual bool OnCreateOptionsMenu(IMenu menu) { return true; }

        internal void PerformCreate(Bundle bundle) { OnCreate(bundle); }
        internal void PerformResume() { OnResume(); }
        internal void PerformSaveInstanceState(Bundle outState) { OnSaveInstanceState(outState); }
        internal void PerformRestoreInstanceState(Bundle bundle) { OnRestoreInstanceState(bundle); }

        /// <summary>
        /// Builds a fresh menu and calls OnCreateOptionsMenu at once, and is internal. On Android,
        /// InvalidateOptionsMenu is public and rebuilds the menu later, calling
        /// OnPrepareOptionsMenu as well.
        /// </summary>
        internal void InvalidateOptionsMenu()
        {
            OptionsMenu = new Menu();
            OnCreateOptionsMenu(OptionsMenu);
        }

        /// <summary>
        /// The layout is inflated into a new LinearLayout root rather than into the window's
        /// content frame, so Content is always that extra wrapper.
        /// </summary>
        public void SetContentView(int layoutResId)
        {
            var root = new LinearLayout(this);
            LayoutInflater.From(this).Inflate(layoutResId, root, true);
            Content = root;
        }

        public T FindViewById<T>(int id) where T : View { return Content?.FindViewById<T>(id); }

        public void RunOnUiThread(Action action) { Device.RunOnUiThread(action); }
        public void StartActivity(Intent intent) { Device.Post(() => Device.StartActivity(intent)); }
        public void Finish() { Device.Post(() => Device.FinishActivity(this)); }
    }

    public class Dialog : Java.Lang.Object
    {
        protected readonly Context context;
        public Dialog(Context context) { this.context = context; }

        public Window Window { get; } = new Window();
        public bool IsShowing { get; private set; }

        public void Show() { IsShowing = true; Device.ShowDialog(this); }
        public void Dismiss() { IsShowing = false; Device.DismissDialog(this); }
    }

    public class AlertDialog : Dialog
    {
        internal string Message;
        internal View View;
        internal string PositiveText, NegativeText;
        internal EventHandler<DialogClickEventArgs> Positive, Negative;

        AlertDialog(Context context) : base(context) { }

        public class Builder
        {
            readonly AlertDialog dialog;
            public Builder(Context context) { dialog = new AlertDialog(context); }

            public Builder SetMessage(int messageId) { dialog.Message = dialog.context.GetString(messageId); return this; }
            public Builder SetView(View view) { dialog.View = view; return this; }

            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.PositiveText = dialog.context.GetString(textId);
                dialog.Positive = handler;
                return this;
            }

            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.NegativeText = dialog.context.GetString(textId);
                dialog.Negative = handler;
                return this;
            }

            /// <summary>
            /// Returns the same AlertDialog on every call, whereas Android's Builder.create makes a
            /// new dialog each time.
            /// </summary>
            public AlertDialog Create() { return dialog; }
        }
    }

    public class DialogFragment : Java.Lang.Object
    {
        Dialog dialog;
        /// <summary>
        /// Lazily makes a plain Dialog with a null context, whereas Android's DialogFragment gives
        /// null here until its dialog has been created.
        /// </summary>
        public Dialog Dialog { get { return dialog ??= new Dialog(null); } }
        public Bundle Arguments { get; set; }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) { return null; }
        public virtual void OnActivityCreated(Bundle savedInstanceState) { }
        public void Dismiss() { Dialog.Dismiss(); }
    }
}

namespace Android.Support.V7.App
{
    public class ActionBar : Java.Lang.Object
    {
        public string Title { get; set; }
    }

    public class ActionBarActivity : Android.App.Activity
    {
        internal Android.Support.V7.Widget.Toolbar SupportToolbar { get; private set; }
        public ActionBar SupportActionBar { get; private set; }

        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar)
        {
            SupportToolbar = toolbar;
            SupportActionBar = new ActionBar();
            Android.App.Device.Post(InvalidateOptionsMenu);
        }
    }
}
