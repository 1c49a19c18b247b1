// Stand-in for the Android host: the views, menus, adapters and widgets the app calls
// (Android.Views, Android.Widget, Android.Text, Android.Support.V4.Widget,
// Android.Support.V7.Widget). Not the real Android; see README.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    public enum WindowFeatures { NoTitle = 1 }
    public enum MeasureSpecMode { Unspecified = 0, Exactly = 1073741824, AtMost = -2147483648 }

    public class Window : Java.Lang.Object
    {
        /// <summary>
        /// Always returns true in this stub. In Android the result can be false for an unsupported
        /// feature, and the call throws if the feature is requested after content has been set.
        /// </summary>
        public bool RequestFeature(WindowFeatures featureId) { return true; }
    }

    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }

        public Context Context { get; }
        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Selected { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public int Width { get; internal set; }
        public int MeasuredHeight { get; private set; }

        public event EventHandler Click;
        internal bool HasClickHandler { get { return Click != null; } }

        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        public bool Post(Action action) { Device.Post(action); return true; }
        public void RequestLayout() { }
        /// <summary>
        /// Both specs are ignored here and MeasuredHeight is set to 0. Android measures the view's
        /// content against the specs instead.
        /// </summary>
        public void Measure(int widthMeasureSpec, int heightMeasureSpec) { MeasuredHeight = 0; }

        public virtual View FindViewById(int id) { return Id == id ? this : null; }
        public T FindViewById<T>(int id) where T : View { return (T)FindViewById(id); }

        public static class MeasureSpec
        {
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) { return size | (int)mode; }
        }
    }

    public class ViewGroup : View
    {
        internal readonly List<View> Children = new List<View>();
        public ViewGroup(Context context) : base(context) { }

        public void AddView(View child) { Children.Add(child); }
        public int ChildCount { get { return Children.Count; } }

        public override View FindViewById(int id)
        {
            if (Id == id) return this;
            foreach (var child in Children)
            {
                var found = child.FindViewById(id);
                if (found != null) return found;
            }
            return null;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            /// <summary>
            /// The margins are dropped in this stub, unlike Android, which stores them on the
            /// layout params.
            /// </summary>
            public void SetMargins(int left, int top, int right, int bottom) { }
        }
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        string Title { get; }
    }

    public interface IMenu
    {
        IMenuItem Add(int itemId, string title);
        IReadOnlyList<IMenuItem> Items { get; }
    }

    public class MenuInflater : Java.Lang.Object
    {
        readonly Context context;
        public MenuInflater(Context context) { this.context = context; }
        public void Inflate(int menuRes, IMenu menu) { Device.Resources.InflateMenu(menuRes, menu); }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context context;
        LayoutInflater(Context context) { this.context = context; }

        public static LayoutInflater From(Context context) { return new LayoutInflater(context); }

        public View Inflate(int resource, ViewGroup root) { return Inflate(resource, root, root != null); }

        /// <summary>
        /// When root is given but attachToRoot is false, Android still builds layout params from
        /// root for the new view. This stub ignores root in that case.
        /// </summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Device.Resources.InflateLayout(resource, context);
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }
    }
}

namespace Android.App
{
    class Menu : IMenu
    {
        readonly List<IMenuItem> items = new List<IMenuItem>();
        public IReadOnlyList<IMenuItem> Items { get { return items; } }

        public IMenuItem Add(int itemId, string title)
        {
            var item = new MenuItem(itemId, title);
            items.Add(item);
            return item;
        }

        class MenuItem : IMenuItem
        {
            public MenuItem(int itemId, string title) { ItemId = itemId; Title = title; }
            public int ItemId { get; }
            public string Title { get; }
        }
    }
}

namespace Java.Lang
{
    public interface ICharSequence { }
}

namespace Android.Text
{
    public interface ISpanned : Java.Lang.ICharSequence { }

    public static class Html
    {
        /// <summary>The text without its tags; a &lt;br /&gt; becomes a line break.</summary>
        public static ISpanned FromHtml(string source)
        {
            // Only <br> becomes a line break here. Android's legacy mode also breaks lines around
            // block tags such as <p> and <div>, and keeps styling such as bold or links as spans,
            // which this stub drops.
            var text = Regex.Replace(source, @"<br\s*/?>", "\n", RegexOptions.IgnoreCase);
            return new Spanned(WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", "")));
        }

        class Spanned : Java.Lang.Object, ISpanned
        {
            readonly string text;
            public Spanned(string text) { this.text = text; }
            public override string ToString() { return text; }
        }
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }
    public enum ChoiceMode { None = 0, Single = 1, Multiple = 2 }

    public class Toast : Java.Lang.Object
    {
        readonly string text;
        Toast(string text) { this.text = text; }

        /// <summary>
        /// Both overloads ignore the duration in this stub, while Android shows the toast for a
        /// short or long time according to it.
        /// </summary>
        public static Toast MakeText(Context context, int resId, ToastLength duration) { return new Toast(context.GetString(resId)); }
        public static Toast MakeText(Context context, string text, ToastLength duration) { return new Toast(text); }
        public void Show() { Device.ShowToast(text); }
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }

        public string Text { get; set; } = "";
        public string Hint { get; set; }

        public void SetText(int resId) { Text = Context.GetString(resId); }
        public void SetText(Java.Lang.ICharSequence text, BufferType type) { Text = text.ToString(); }
        public void SetHint(int resId) { Hint = Context.GetString(resId); }

        public enum BufferType { Normal = 0, Spannable = 1, Editable = 2 }
    }

    public class EditText : TextView { public EditText(Context context) : base(context) { } }
    public class Button : TextView { public Button(Context context) : base(context) { } }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public int ImageResource { get; private set; }
        public void SetImageResource(int resId) { ImageResource = resId; }
    }

    public class ImageButton : ImageView { public ImageButton(Context context) : base(context) { } }
    public class ProgressBar : View { public ProgressBar(Context context) : base(context) { } }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public class RelativeLayout : ViewGroup { public RelativeLayout(Context context) : base(context) { } }
    public class GridLayout : ViewGroup { public GridLayout(Context context) : base(context) { } }

    public interface IListAdapter
    {
        int Count { get; }
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        public abstract int Count { get; }
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        /// <summary>
        /// Does nothing in this stub. In Android it tells the registered observers, such as an
        /// attached ListView, to redraw their rows.
        /// </summary>
        public void NotifyDataSetChanged() { }
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
    }

    public class AdapterView : ViewGroup
    {
        public AdapterView(Context context) : base(context) { }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemLongClickEventArgs : ItemClickEventArgs
        {
            public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id) : base(parent, view, position, id) { Handled = handled; }
            public bool Handled { get; set; }
        }
    }

    public class ListView : AdapterView
    {
        readonly HashSet<int> checkedPositions = new HashSet<int>();
        public ListView(Context context) : base(context) { }

        public IListAdapter Adapter { get; set; }
        public ChoiceMode ChoiceMode { get; set; }
        public int DividerHeight { get; set; } = 1;

        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;

        public void SetItemChecked(int position, bool value) { if (value) checkedPositions.Add(position); else checkedPositions.Remove(position); }
        public bool IsItemChecked(int position) { return checkedPositions.Contains(position); }

        internal View RowView(int position) { return Adapter.GetView(position, null, this); }

        internal void TapRow(int position, bool longPress)
        {
            var row = RowView(position);
            // Both events get the position as the id, where Android passes the adapter's GetItemId
            // for that row.
            if (longPress) ItemLongClick?.Invoke(this, new ItemLongClickEventArgs(true, this, row, position, position));
            else ItemClick?.Invoke(this, new ItemClickEventArgs(this, row, position, position));
        }
    }
}

namespace Android.Support.V4.Widget
{
    public class SwipeRefreshLayout : ViewGroup
    {
        public SwipeRefreshLayout(Context context) : base(context) { }
        public bool Refreshing { get; set; }
        public event EventHandler Refresh;

        internal void Pull()
        {
            Refreshing = true;
            Refresh?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context) { }

        public IMenu Menu { get; } = new Android.App.Menu();
        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;

        public void InflateMenu(int resId) { Device.Resources.InflateMenu(resId, Menu); }

        internal void ClickItem(IMenuItem item) { MenuItemClick?.Invoke(this, new MenuItemClickEventArgs(true, item)); }

        public class MenuItemClickEventArgs : EventArgs
        {
            public MenuItemClickEventArgs(bool handled, IMenuItem item) { Handled = handled; Item = item; }
            public bool Handled { get; set; }
            public IMenuItem Item { get; }
        }
    }
}
