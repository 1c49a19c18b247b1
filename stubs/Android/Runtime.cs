// Stand-in for the Android host: the Mono.Android runtime and Java types the app calls
// (Android.Runtime, Java.Lang, Java.IO). Not the real Android; see README.
using System;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}

namespace Java.Lang
{
    public class Object
    {
        public Object() { }
        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { }
    }

    public class Exception : System.Exception { }

    public interface IRunnable
    {
        void Run();
    }

    public class Runnable : Object, IRunnable
    {
        readonly Action action;
        public Runnable(Action action) { this.action = action; }
        public void Run() { action(); }
    }

    /// <summary>Runs its action on a worker thread that the device counts until it and the
    /// async work it starts are done.</summary>
    public class Thread : Object
    {
        readonly Action action;
        public Thread(Action action) { this.action = action; }
        public Thread(IRunnable runnable) { action = runnable.Run; }

        public void Start()
        {
            Android.App.Device.StartWorker(action);
        }
    }
}

namespace Java.IO
{
    public interface ISerializable { }
}

// Namespaces the app only names in a using directive.
namespace Android.Graphics { internal class Placeholder { } }
namespace Android.Graphics.Drawables { internal class Placeholder { } }
namespace Android.Database { internal class Placeholder { } }
namespace Android.Content.PM { internal class Placeholder { } }
namespace Android.Content.Res { internal class Placeholder { } }
namespace Android.Webkit { internal class Placeholder { } }
namespace Android.Text.Style { internal class Placeholder { } }
namespace Android.Text.Method { internal class Placeholder { } }
namespace Android.Text.Util { internal class Placeholder { } }
namespace Android.Provider { internal class Placeholder { } }
namespace Android.Views.Animations { internal class Placeholder { } }
namespace Android.Media { internal class Placeholder { } }
namespace Java.Text { internal class Placeholder { } }
