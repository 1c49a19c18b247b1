// Stand-in for an Android device: starts the app, runs its activities' lifecycle and its one
// UI thread, inflates its layouts and takes typed taps on standard input. Not the real Android;
// see README.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.Content;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public static class Device
    {
        static readonly BlockingCollection<Action> uiQueue = new BlockingCollection<Action>();
        static readonly object idleLock = new object();
        static int busy;
        static Thread uiThread;
        static readonly TrackingContext uiContext = new TrackingContext(true), workerContext = new TrackingContext(false);

        static readonly List<Activity> stack = new List<Activity>();
        static readonly List<Dialog> dialogs = new List<Dialog>();
        public static List<string> Toasts { get; } = new List<string>();
        public static List<string> Opened { get; } = new List<string>();
        public static List<Exception> Crashes { get; } = new List<Exception>();
        public static Resources Resources { get; private set; }
        public static Application Application { get; private set; }
        public static bool Ended { get; private set; }

        public static Activity Top { get { lock (stack) return stack.LastOrDefault(); } }
        public static Dialog OpenDialog { get { lock (dialogs) return dialogs.LastOrDefault(); } }

        /// <summary>Starts the app as Android does: its [Application] class, then its launcher activity.</summary>
        public static void Start(Assembly app)
        {
            EnsureUiThread();
            WaitIdle();
            lock (stack) stack.Clear();
            lock (dialogs) dialogs.Clear();
            Toasts.Clear(); Opened.Clear(); Crashes.Clear();
            Ended = false;
            Resources = new Resources(app);
            Run(() =>
            {
                var appType = app.GetTypes().Single(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
                Application = (Application)Activator.CreateInstance(appType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                    new object[] { IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer }, null);
                Application.OnCreate();
                var launcher = app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
                StartActivity(new Intent(Application, launcher));
            });
        }

        static void EnsureUiThread()
        {
            if (uiThread != null) return;
            uiThread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(uiContext);
                foreach (var action in uiQueue.GetConsumingEnumerable())
                {
                    try { action(); }
                    catch (Exception e) { Crash(e); }
                    finally { Leave(); }
                }
            }) { IsBackground = true, Name = "main" };
            uiThread.Start();
        }

        internal static void Enter() { lock (idleLock) busy++; }
        internal static void Leave() { lock (idleLock) { busy--; Monitor.PulseAll(idleLock); } }

        /// <summary>
        /// On Android an uncaught exception kills the app. Here it is only recorded and printed,
        /// and the UI loop or worker goes on.
        /// </summary>
        internal static void Crash(Exception e)
        {
            lock (Crashes) Crashes.Add(e);
            Console.Error.WriteLine("FATAL EXCEPTION: " + e);
        }

        /// <summary>Queues work on the UI thread.</summary>
        public static void Post(Action action)
        {
            Enter();
            uiQueue.Add(action);
        }

        internal static void RunOnUiThread(Action action)
        {
            if (Thread.CurrentThread == uiThread) action();
            else Post(action);
        }

        internal static void StartWorker(Action action)
        {
            Enter();
            new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(workerContext);
                try { action(); }
                catch (Exception e) { Crash(e); }
                finally { Leave(); }
            }) { IsBackground = true }.Start();
        }

        /// <summary>Waits until no UI work is queued or running and every worker thread and async
        /// operation it started has finished.</summary>
        public static void WaitIdle()
        {
            lock (idleLock)
            {
                var deadline = DateTime.UtcNow.AddMinutes(2);
                while (busy > 0)
                {
                    if (!Monitor.Wait(idleLock, deadline - DateTime.UtcNow))
                        throw new TimeoutException("the app did not become idle");
                }
            }
        }

        /// <summary>Runs an action on the UI thread and waits until the app is idle.</summary>
        public static void Run(Action action)
        {
            Post(action);
            WaitIdle();
        }

        internal static void StartActivity(Intent intent)
        {
            // An intent with no component class is not resolved to another app as on Android. Its
            // URI is only added to Opened.
            if (intent.Component == null)
            {
                lock (Opened) Opened.Add(intent.Data?.ToString());
                return;
            }
            var activity = (Activity)Activator.CreateInstance(intent.Component);
            activity.Application = Application;
            activity.Intent = intent;
            lock (stack) stack.Add(activity);
            Create(activity, null);
        }

        /// <summary>
        /// Runs OnCreate, builds the options menu, restores saved state and then calls OnResume. No
        /// OnStart runs, unlike Android, which calls OnStart before OnRestoreInstanceState and
        /// builds the menu later.
        /// </summary>
        static void Create(Activity activity, Bundle bundle)
        {
            activity.PerformCreate(bundle);
            activity.InvalidateOptionsMenu();
            if (bundle != null) activity.PerformRestoreInstanceState(bundle);
            activity.PerformResume();
        }

        /// <summary>
        /// Android would call OnPause, OnStop and OnDestroy here, but none of them run. Every open
        /// dialog is dropped, not only this activity's, and the new top is resumed only if the
        /// finished activity was on top.
        /// </summary>
        internal static void FinishActivity(Activity activity)
        {
            bool wasTop;
            lock (stack)
            {
                wasTop = stack.LastOrDefault() == activity;
                if (!stack.Remove(activity)) return;
            }
            lock (dialogs) dialogs.Clear();
            if (Top == null) Ended = true;
            else if (wasTop) Top.PerformResume();
        }

        /// <summary>
        /// Android destroys the old activity through OnPause, OnStop and OnDestroy, but here it
        /// only saves state and is replaced in place. The new instance reuses the old Application
        /// and Intent.
        /// </summary>
        static void Rotate()
        {
            var old = Top;
            var bundle = new Bundle();
            old.PerformSaveInstanceState(bundle);
            lock (dialogs) dialogs.Clear();
            var activity = (Activity)Activator.CreateInstance(old.GetType());
            activity.Application = old.Application;
            activity.Intent = old.Intent;
            lock (stack) stack[stack.IndexOf(old)] = activity;
            Create(activity, bundle);
        }

        internal static void ShowDialog(Dialog dialog) { lock (dialogs) dialogs.Add(dialog); }
        internal static void DismissDialog(Dialog dialog) { lock (dialogs) dialogs.Remove(dialog); }

        internal static void ShowToast(string text)
        {
            lock (Toasts) Toasts.Add(text);
        }

        /// <summary>The view with this id name on the top activity's screen.</summary>
        public static T Find<T>(string idName) where T : View
        {
            return Top?.FindViewById<T>(Resources.Id(idName));
        }

        // ---- typed commands ----

        public const string Help = @"commands:
  show                 print the screen
  tap ID               tap the view with that id
  type ID TEXT         type TEXT into a field (with a dialog open: type TEXT into its field)
  row N | hold N       tap or long-press row N (from 0) of the list on the screen
  menu ID              pick the toolbar menu item ID
  refresh              pull the screen to refresh
  yes | no             answer the open dialog
  back                 close the dialog or the screen
  rotate               rotate the device
  quit                 end";

        /// <summary>Runs one typed command on the UI thread, waits until the app is idle and returns
        /// the new toasts and the screen.</summary>
        public static string Execute(string line)
        {
            int toastsBefore = Toasts.Count, openedBefore = Opened.Count;
            var parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            string verb = parts.Length > 0 ? parts[0] : "", arg = parts.Length > 1 ? parts[1] : "";
            string error = null;
            if (verb == "help") return Help + "\n";
            if (verb != "show")
            {
                Run(() =>
                {
                    try { error = Command(verb, arg); }
                    catch (CommandException e) { error = e.Message; }
                });
            }
            var output = new StringBuilder();
            if (error != null) output.AppendLine("! " + error);
            foreach (var toast in Toasts.Skip(toastsBefore)) output.AppendLine("toast: " + toast.Replace("\n", " | "));
            foreach (var uri in Opened.Skip(openedBefore)) output.AppendLine("opens: " + uri);
            output.Append(Ended ? "the app has closed\n" : Screen());
            return output.ToString();
        }

        class CommandException : Exception { public CommandException(string message) : base(message) { } }

        static string Command(string verb, string arg)
        {
            var top = Top ?? throw new CommandException("the app has closed");
            var dialog = OpenDialog as AlertDialog;
            switch (verb)
            {
                case "tap":
                    var view = VisibleView(top, arg);
                    if (!view.Enabled) return arg + " is disabled";
                    if (!view.PerformClick()) return arg + " does nothing";
                    return null;
                case "type":
                    if (dialog?.View is EditText field) { field.Text = arg; return null; }
                    var words = arg.Split(' ', 2);
                    ((TextView)VisibleView(top, words[0])).Text = words.Length > 1 ? words[1] : "";
                    return null;
                case "row":
                case "hold":
                    var list = Visible(top.Content).OfType<ListView>().FirstOrDefault() ?? throw new CommandException("no list on the screen");
                    if (!int.TryParse(arg, out int position) || position < 0 || position >= (list.Adapter?.Count ?? 0))
                        throw new CommandException("no row " + arg);
                    list.TapRow(position, verb == "hold");
                    return null;
                case "menu":
                    var toolbar = (top as ActionBarActivity)?.SupportToolbar ?? throw new CommandException("no toolbar");
                    int itemId = IdOf(arg);
                    var item = MenuItems(top).FirstOrDefault(i => i.ItemId == itemId) ?? throw new CommandException("no menu item " + arg);
                    toolbar.ClickItem(item);
                    return null;
                case "refresh":
                    var swipe = Visible(top.Content).OfType<SwipeRefreshLayout>().FirstOrDefault() ?? throw new CommandException("nothing to refresh");
                    swipe.Pull();
                    return null;
                case "yes":
                case "no":
                    if (dialog == null) throw new CommandException("no dialog is open");
                    // The dialog is dismissed before its button handler runs. Android's
                    // AlertDialog calls the click listener first and dismisses afterwards.
                    dialog.Dismiss();
                    var handler = verb == "yes" ? dialog.Positive : dialog.Negative;
                    handler?.Invoke(dialog, new DialogClickEventArgs());
                    return null;
                case "back":
                    // No back-press callback runs here. The top dialog is dismissed or, with none
                    // open, the activity is finished directly.
                    if (OpenDialog != null) OpenDialog.Dismiss();
                    else FinishActivity(top);
                    return null;
                case "rotate":
                    Rotate();
                    return null;
                default:
                    throw new CommandException("unknown command; type help");
            }
        }

        static View VisibleView(Activity top, string idName)
        {
            if (OpenDialog != null) throw new CommandException("a dialog is open; answer yes or no");
            int id = IdOf(idName);
            return Visible(top.Content).FirstOrDefault(v => v.Id != 0 && v.Id == id)
                ?? throw new CommandException("no visible view " + idName);
        }

        static int IdOf(string idName)
        {
            try { return Resources.Id(idName); }
            catch (KeyNotFoundException) { throw new CommandException("no id " + idName); }
        }

        static IEnumerable<IMenuItem> MenuItems(Activity top)
        {
            var toolbar = (top as ActionBarActivity)?.SupportToolbar;
            var items = (top.OptionsMenu?.Items ?? new IMenuItem[0]).Concat(toolbar?.Menu.Items ?? new IMenuItem[0]);
            return items.GroupBy(i => i.ItemId).Select(g => g.First());
        }

        static IEnumerable<View> Visible(View view)
        {
            if (view == null || view.Visibility != ViewStates.Visible) yield break;
            yield return view;
            if (view is ViewGroup group)
                foreach (var child in group.Children.ToList())
                    foreach (var v in Visible(child)) yield return v;
        }

        /// <summary>The top activity's visible views by id name, its list rows and the open dialog.</summary>
        public static string Screen()
        {
            var top = Top;
            var output = new StringBuilder();
            output.AppendLine("== " + top.GetType().Name + " ==");
            if (top is ActionBarActivity bar && bar.SupportActionBar != null && Visible(top.Content).Contains(bar.SupportToolbar))
            {
                output.AppendLine("title: " + bar.SupportActionBar.Title);
                var items = MenuItems(top).Select(i => Resources.Name(Resources.IdType, i.ItemId)).ToList();
                if (items.Count > 0) output.AppendLine("menu: " + string.Join(", ", items));
            }
            foreach (var view in Visible(top.Content))
            {
                if (view is ListView list)
                {
                    int count = list.Adapter?.Count ?? 0;
                    output.AppendLine($"{Resources.Name(Resources.IdType, list.Id)}: {count} rows");
                    for (int i = 0; i < count; i++)
                        output.AppendLine($"  row {i}: " + string.Join(" | ", Visible(list.RowView(i)).Select(Describe).Where(d => d != null)));
                }
                else if (view.Id != 0)
                {
                    output.AppendLine(Resources.Name(Resources.IdType, view.Id) + ": " + Describe(view));
                }
            }
            if (OpenDialog is AlertDialog dialog)
            {
                output.AppendLine("dialog: " + dialog.Message);
                if (dialog.View is EditText field) output.AppendLine($"  field: \"{field.Text}\" ({field.Hint})");
                output.AppendLine($"  yes: {dialog.PositiveText}   no: {dialog.NegativeText}");
            }
            return output.ToString();
        }

        static string Describe(View view)
        {
            string state = view.Enabled ? "" : " (disabled)";
            switch (view)
            {
                case EditText edit: return $"[{edit.Text}] ({edit.Hint})" + state;
                case TextView text: return text.Text.Replace("\n", " / ") + state;
                case ImageView image: return image.ImageResource == 0 ? "[image]" : $"[{Resources.Name(Resources.DrawableType, image.ImageResource)}]";
                case SwipeRefreshLayout swipe: return swipe.Refreshing ? "(refreshing)" : null;
                case ProgressBar _: return "(progress)";
                default: return view.HasClickHandler ? "(tap)" : null;
            }
        }

        /// <summary>Reads typed commands until quit or the app closes.</summary>
        public static void Main(Assembly app, TextReader input, TextWriter output)
        {
            Start(app);
            output.Write(Execute("show"));
            string line;
            while (!Ended && (line = input.ReadLine()) != null && line.Trim() != "quit")
            {
                if (line.Trim().Length == 0) continue;
                output.Write(Execute(line));
            }
        }

        /// <summary>Counts the async operations started under it and runs their continuations on the
        /// UI queue or, for worker threads, on the thread pool.</summary>
        class TrackingContext : SynchronizationContext
        {
            readonly bool ui;
            public TrackingContext(bool ui) { this.ui = ui; }

            public override void OperationStarted() { Enter(); }
            public override void OperationCompleted() { Leave(); }

            public override void Post(SendOrPostCallback d, object state)
            {
                if (ui) { Device.Post(() => d(state)); return; }
                Enter();
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    SynchronizationContext.SetSynchronizationContext(this);
                    try { d(state); }
                    catch (Exception e) { Crash(e); }
                    finally { Leave(); }
                });
            }

            public override void Send(SendOrPostCallback d, object state) { d(state); }
            public override SynchronizationContext CreateCopy() { return this; }
        }
    }
}
