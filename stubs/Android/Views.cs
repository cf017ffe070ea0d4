// Plain stand-in of the Android platform for running the app here: views that hold their state,
// windows with focus and touch delivery, menus, and the layout inflater that builds view trees
// from the app's layout XML.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Widget;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    public enum MotionEventActions { Down = 0, Up = 1, Cancel = 3 }

    public interface IViewParent { IViewParent Parent { get; } }

    public class MotionEvent : Java.Lang.Object
    {
        // A tap on a view: the device knows the view instead of the coordinates.
        public MotionEvent(MotionEventActions action, View target) { Action = action; Target = target; }
        public MotionEventActions Action { get; }
        public View Target { get; }
    }

    public class KeyEvent : Java.Lang.Object { }

    public class View : Java.Lang.Object
    {
        bool? clickable;
        EventHandler click;
        IOnTouchListener touchListener;

        public View(Context context) { Context = context; }

        public interface IOnTouchListener { bool OnTouch(View v, MotionEvent e); }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }
            public bool HasFocus { get; }
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }

        public Context Context { get; }
        /// <summary>
        /// In this stub a view without an id starts at 0, whereas on Android it has View.NO_ID,
        /// which is -1.
        /// </summary>
        public virtual int Id { get; set; }
        public IViewParent Parent { get; internal set; }
        public ViewStates Visibility { get; set; }
        public virtual bool Enabled { get; set; } = true;
        public Java.Lang.Object Tag { get; set; }
        public string ContentDescription { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public bool Clickable { get => clickable ?? DefaultClickable; set => clickable = value; }
        internal virtual bool DefaultClickable => false;
        internal virtual bool FocusableInTouchMode => false;

        public event EventHandler Click { add { click += value; Clickable = true; } remove { click -= value; } }
        public event EventHandler<FocusChangeEventArgs> FocusChange;
        public event EventHandler<TouchEventArgs> Touch;

        public void SetOnTouchListener(IOnTouchListener listener) => touchListener = listener;

        public virtual bool PerformClick()
        {
            var handled = click != null;
            click?.Invoke(this, EventArgs.Empty);
            return handled;
        }

        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            if (Enabled && touchListener != null && touchListener.OnTouch(this, e)) return true;
            if (Enabled && Touch != null)
            {
                var args = new TouchEventArgs(true, e);
                Touch(this, args);
                if (args.Handled) return true;
            }
            return OnTouchEvent(e);
        }

        public virtual bool OnTouchEvent(MotionEvent e)
        {
            if (!Enabled) return Clickable;
            if (e.Action == MotionEventActions.Down && FocusableInTouchMode) RequestFocus();
            if (e.Action == MotionEventActions.Up && Clickable) PerformClick();
            return Clickable;
        }

        public View RootView { get { var v = this; while (v.Parent is View p) v = p; return v; } }
        internal Window Window => (RootView as DecorView)?.Window;
        public Android.OS.IBinder WindowToken => Window?.Token;
        public bool IsShown
        {
            get
            {
                for (var v = this; v != null; v = v.Parent as View) if (v.Visibility != ViewStates.Visible) return false;
                return Window != null;
            }
        }

        public bool IsFocused => Window?.focused == this;
        public bool HasFocus { get { for (var v = Window?.focused; v != null; v = v.Parent as View) if (v == this) return true; return false; } }

        /// <summary>
        /// In this stub any enabled, visible view in a window takes focus, whereas Android also
        /// requires the view to be focusable (in touch mode, while touch mode is on) and otherwise
        /// returns false.
        /// </summary>
        public bool RequestFocus()
        {
            var w = Window;
            if (w == null || !Enabled || Visibility != ViewStates.Visible) return false;
            w.Focus(this);
            return true;
        }

        public void ClearFocus() { if (IsFocused) Window.Focus(null); }
        internal void OnFocusChanged(bool hasFocus) => FocusChange?.Invoke(this, new FocusChangeEventArgs(hasFocus));

        public View FindViewById(int id) => id == 0 ? null : Find(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
        internal virtual View Find(int id) => Id == id ? this : null;

        /// <summary>
        /// This stub neither draws nor stores the colour, whereas on Android it becomes the view's
        /// background.
        /// </summary>
        public void SetBackgroundColor(Color color) { }

        // Reads the view's attributes from its layout element (values already resolved).
        internal virtual void Inflate(Func<string, string> attr)
        {
            var id = attr("id");
            if (id != null) Id = LayoutInflater.IdOf(id);
            Visibility = attr("visibility") switch { "gone" => ViewStates.Gone, "invisible" => ViewStates.Invisible, _ => ViewStates.Visible };
            if (attr("enabled") == "false") Enabled = false;
            if (attr("clickable") is string c) Clickable = c == "true";
            if (attr("tag") is string tag) Tag = tag;
            ContentDescription = attr("contentDescription");
        }

        // Called once the layout element's children are in.
        internal virtual void FinishInflate() { }
    }

    public class ViewGroup : View, IViewParent
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        IViewParent IViewParent.Parent => Parent;
        public int ChildCount => children.Count;
        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;
        public int IndexOfChild(View child) => children.IndexOf(child);

        public void AddView(View child) => AddView(child, -1);
        public virtual void AddView(View child, int index)
        {
            if (child.Parent != null) throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            child.Parent = this;
            if (index < 0 || index > children.Count) children.Add(child); else children.Insert(index, child);
        }

        public void RemoveView(View child)
        {
            if (!children.Remove(child)) return;
            if (child.HasFocus) child.Window.Focus(null);
            child.Parent = null;
        }
        public void RemoveAllViews() { foreach (var c in children.ToList()) RemoveView(c); }

        internal override View Find(int id) => base.Find(id) ?? children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);

        public class LayoutParams : Java.Lang.Object
        {
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
        }
    }

    // The root of a window's view tree.
    sealed class DecorView : FrameLayout
    {
        public DecorView(Context context, Window window) : base(context) { Window = window; }
        public new Window Window { get; }
    }

    public class Window : Java.Lang.Object
    {
        sealed class Binder : Java.Lang.Object, IBinder { }
        internal View focused;
        internal readonly IBinder Token = new Binder();

        internal Window(Context context) { DecorView = new DecorView(context ?? Application.Context, this); }
        internal Window(Dialog dialog) : this(dialog.Context) { }

        public View DecorView { get; }
        public View CurrentFocus => focused;

        internal void SetContent(View content)
        {
            var decor = (ViewGroup)DecorView;
            decor.RemoveAllViews();
            decor.AddView(content);
        }

        internal void Focus(View view)
        {
            if (focused == view) return;
            var old = focused;
            focused = view;
            old?.OnFocusChanged(false);
            view?.OnFocusChanged(true);
        }

        // Delivers a touch to its view; what the view doesn't take goes up to its parents, and a
        // list takes a tap on an item as the item's click.
        internal bool Deliver(MotionEvent e)
        {
            for (var v = e.Target; v != null; v = v.Parent as View)
            {
                if (v.DispatchTouchEvent(e)) return true;
                if (v.Parent is AdapterView list)
                {
                    if (e.Action == MotionEventActions.Up) list.PerformItemClick(v, list.IndexOfChild(v), 0);
                    return true;
                }
            }
            return false;
        }
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        string TitleFormatted { get; }
        bool IsVisible { get; }
        IMenuItem SetVisible(bool visible);
    }

    public interface IMenu
    {
        IMenuItem Add(int groupId, int itemId, int order, string title);
        IMenuItem FindItem(int id);
        IMenuItem GetItem(int index);
        int Size();
    }

    sealed class Menu : Java.Lang.Object, IMenu
    {
        sealed class Item : Java.Lang.Object, IMenuItem
        {
            public int ItemId { get; init; }
            public string TitleFormatted { get; set; }
            public bool IsVisible { get; set; } = true;
            public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
        }

        readonly List<IMenuItem> items = new List<IMenuItem>();
        public Menu(Context context) { }
        /// <summary>
        /// In this stub groupId and order are dropped, so items stay in the order they were added,
        /// whereas Android sorts menu items by their order value.
        /// </summary>
        public IMenuItem Add(int groupId, int itemId, int order, string title) { var i = new Item { ItemId = itemId, TitleFormatted = title }; items.Add(i); return i; }
        public IMenuItem FindItem(int id) => items.FirstOrDefault(i => i.ItemId == id);
        public IMenuItem GetItem(int index) => items[index];
        public int Size() => items.Count;
    }

    public class MenuInflater : Java.Lang.Object
    {
        public MenuInflater(Context context) { }

        /// <summary>
        /// In this stub only id, title and visible are read, and items of nested menus land flat in
        /// this menu; Android also reads icons, enabled, checkable and showAsAction, and builds a
        /// submenu for a nested menu.
        /// </summary>
        public void Inflate(int menuRes, IMenu menu)
        {
            XNamespace android = "http://schemas.android.com/apk/res/android";
            foreach (var e in ResourceTable.File("menu", menuRes).Root.Descendants("item"))
            {
                var item = menu.Add(0, LayoutInflater.IdOf((string)e.Attribute(android + "id")), 0, ResourceTable.Resolve((string)e.Attribute(android + "title")));
                if ((string)e.Attribute(android + "visible") == "false") item.SetVisible(false);
            }
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        const string Tools = "http://schemas.android.com/tools";
        static Dictionary<string, Type> types;
        static Assembly typesApp;
        readonly Context context;

        LayoutInflater(Context context) { this.context = context; }
        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            View view;
            if ((resource >> 24) == 0x01) view = new TextView(context) { Id = Android.Resource.Id.Text1 };
            else
            {
                var top = ResourceTable.File("layout", resource).Root;
                // Android throws an InflateException for a merge layout unless a root is given and
                // attachToRoot is true; this stub attaches to the root anyway and fails with a
                // null root.
                if (top.Name.LocalName == "merge")
                {
                    foreach (var child in top.Elements()) root.AddView(Build(child, root));
                    return root;
                }
                view = Build(top, root);
            }
            if (root != null && attachToRoot) { root.AddView(view); return root; }
            return view;
        }

        internal static int IdOf(string reference)
        {
            if (reference == null) return 0;
            var name = reference.Substring(reference.IndexOf('/') + 1);
            return reference.StartsWith("@android:") || reference.StartsWith("@+android:")
                ? Android.Resource.Framework.FirstOrDefault(f => f.Type == "id" && f.Name == name).Id
                : ResourceTable.IdOf("id", name);
        }

        View Build(XElement e, ViewGroup parent)
        {
            string Attr(string name) => ResourceTable.Resolve(e.Attributes().FirstOrDefault(a => a.Name.LocalName == name && a.Name.NamespaceName != Tools)?.Value);
            View view;
            if (e.Name.LocalName == "include")
            {
                var layout = ResourceTable.IdOf("layout", Attr("layout").Substring("@layout/".Length));
                view = Inflate(layout, null, false);
                if (Attr("id") is string id) view.Id = IdOf(id);
                if (Attr("visibility") is string vis) view.Visibility = vis == "gone" ? ViewStates.Gone : vis == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            }
            else
            {
                var type = TypeOf(e.Name.LocalName, e.HasElements);
                view = (View)Activator.CreateInstance(type, context);
                view.Inflate(Attr);
                if (view is ViewGroup group)
                    foreach (var child in e.Elements()) group.AddView(Build(child, group));
                view.FinishInflate();
            }
            // In this stub a size such as "12dp" or "12.5sp" becomes its leading integer, here 12,
            // with no unit conversion, whereas Android scales dp and sp by the display's density.
            int Size(string v) => v switch
            {
                "match_parent" or "fill_parent" => -1,
                null or "wrap_content" => -2,
                _ => int.TryParse(Regex.Match(v, @"^\d+").Value, out var n) ? n : -2
            };
            int w = Size(Attr("layout_width")), h = Size(Attr("layout_height"));
            // In this stub the top view gets layout parameters even with no parent, whereas
            // Android's inflate(res, null) leaves them null because there is no root to generate
            // them.
            view.LayoutParameters = parent is LinearLayout
                ? new LinearLayout.LayoutParams(w, h) { Weight = float.TryParse(Attr("layout_weight"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var weight) ? weight : 0 }
                : new ViewGroup.LayoutParams(w, h);
            return view;
        }

        // A layout tag names a view class by its simple or Java name; the stand-in's classes and
        // the app's own views answer to their simple names.
        static Type TypeOf(string tag, bool hasChildren)
        {
            if (typesApp != ResourceTable.App)
            {
                var found = new Dictionary<string, Type>();
                foreach (var t in typeof(View).Assembly.GetTypes().Concat(ResourceTable.App.GetTypes()))
                    if (t.IsPublic || t.IsNestedPublic)
                        if (typeof(View).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(new[] { typeof(Context) }) != null)
                            found[t.Name] = t;
                types = found;
                typesApp = ResourceTable.App;
            }
            // An unknown tag becomes a FrameLayout, or a plain View if it has no children, in this
            // stub; Android's inflater throws an InflateException for a class it cannot find.
            return types.TryGetValue(tag.Substring(tag.LastIndexOf('.') + 1), out var type) ? type
                : hasChildren ? typeof(FrameLayout) : typeof(View);
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction { Unspecified = 0, Go = 2, Search = 3, Send = 4, Next = 5, Done = 6 }
    public enum HideSoftInputFlags { None = 0 }

    // The soft keyboard: up while an editable field has focus, until the app hides it.
    public class InputMethodManager : Java.Lang.Object
    {
        internal static readonly InputMethodManager Instance = new InputMethodManager();
        bool hidden;

        public bool IsAcceptingText => !hidden && ActivityThread.Top?.CurrentFocus is EditText e && e.InputType != InputTypes.Null;
        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags) { hidden = true; return windowToken != null; }
        internal void Shown() => hidden = false;
    }
}
