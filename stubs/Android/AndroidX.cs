// Plain stand-in of the Android platform for running the app here: the AndroidX and Material
// libraries (AppCompat activities and alert dialogs, fragments with their manager, RecyclerView,
// SwipeRefreshLayout, layouts, ContextCompat, text input layouts).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : FragmentActivity { }

    public class AppCompatDialog : Dialog { public AppCompatDialog(Context context) : base(context) { } }

    public class AlertDialog : AppCompatDialog
    {
        string title, message;
        View view;
        string[] items;
        EventHandler<DialogClickEventArgs> itemsHandler;
        readonly (string Text, EventHandler<DialogClickEventArgs> Handler)[] buttons = new (string, EventHandler<DialogClickEventArgs>)[3];

        protected AlertDialog(Context context) : base(context) { }

        // Title, message, items, the app's view, then the positive, negative and neutral buttons.
        protected override void OnCreate(Bundle savedInstanceState)
        {
            var root = new LinearLayout(Context) { Orientation = Orientation.Vertical };
            if (title != null) root.AddView(new TextView(Context) { Id = Android.Resource.Id.Title, Text = title });
            if (message != null) root.AddView(new TextView(Context) { Id = Android.Resource.Id.Message, Text = message });
            if (items != null)
            {
                var list = new ListView(Context) { Id = Android.Resource.Id.List };
                list.Adapter = new ArrayAdapter<string>(Context, Android.Resource.Layout.SimpleListItem1, items);
                list.ItemClick += (s, e) => { itemsHandler?.Invoke(this, new DialogClickEventArgs(e.Position)); Dismiss(); };
                root.AddView(list);
            }
            if (view != null) root.AddView(view);
            for (int i = 0; i < 3; i++)
                if (buttons[i].Text != null)
                    root.AddView(new DialogButton(this, -1 - i, buttons[i].Handler) { Id = Android.Resource.Id.Button1 + i, Text = buttons[i].Text });
            SetContentView(root);
        }

        // A button of the dialog: runs its handler and closes the dialog, unless the app took its clicks.
        sealed class DialogButton : Button
        {
            readonly Dialog dialog;
            readonly int which;
            readonly EventHandler<DialogClickEventArgs> handler;

            public DialogButton(Dialog dialog, int which, EventHandler<DialogClickEventArgs> handler) : base(dialog.Context)
            { this.dialog = dialog; this.which = which; this.handler = handler; }

            public override bool PerformClick()
            {
                if (!base.PerformClick())
                {
                    handler?.Invoke(dialog, new DialogClickEventArgs(which));
                    dialog.Dismiss();
                }
                return true;
            }
        }

        public class Builder : Java.Lang.Object
        {
            string title, message;
            View view;
            bool cancelable = true;
            string[] items;
            EventHandler<DialogClickEventArgs> itemsHandler;
            IDialogInterfaceOnDismissListener dismissListener;
            readonly (string, EventHandler<DialogClickEventArgs>)[] buttons = new (string, EventHandler<DialogClickEventArgs>)[3];

            public Builder(Context context) { Context = context; }

            public Context Context { get; }

            public Builder SetTitle(int titleId) => SetTitle(Context.GetString(titleId));
            public Builder SetTitle(string title) { this.title = title; return this; }
            public Builder SetMessage(string message) { this.message = message; return this; }
            public Builder SetView(View view) { this.view = view; return this; }
            public Builder SetCancelable(bool cancelable) { this.cancelable = cancelable; return this; }
            public Builder SetOnDismissListener(IDialogInterfaceOnDismissListener listener) { dismissListener = listener; return this; }
            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) { this.items = items; itemsHandler = handler; return this; }

            Builder Button(int index, string text, EventHandler<DialogClickEventArgs> handler) { buttons[index] = (text, handler); return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(0, text, handler);
            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => Button(0, Context.GetString(textId), handler);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(1, text, handler);
            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => Button(1, Context.GetString(textId), handler);

            public virtual AlertDialog Create()
            {
                var dialog = new AlertDialog(Context)
                {
                    title = title, message = message, items = items, itemsHandler = itemsHandler,
                    view = view
                };
                Array.Copy(buttons, dialog.buttons, 3);
                dialog.SetCancelable(cancelable);
                dialog.SetOnDismissListener(dismissListener);
                return dialog;
            }

            public AlertDialog Show()
            {
                var dialog = Create();
                dialog.Show();
                return dialog;
            }
        }
    }
}

namespace AndroidX.AppCompat.Widget { public class Placeholder { } }

namespace AndroidX.Fragment.App
{
    public class FragmentActivity : Activity
    {
        public FragmentActivity() { SupportFragmentManager = new FragmentManager(this); }

        public FragmentManager SupportFragmentManager { get; }

        internal override void PerformStart() { base.PerformStart(); SupportFragmentManager.Update(); }
        internal override void PerformResume() { base.PerformResume(); SupportFragmentManager.Update(); }
        internal override void PerformPause() { SupportFragmentManager.Down(true, false); base.PerformPause(); }
        internal override void PerformStop() { SupportFragmentManager.Down(false, true); base.PerformStop(); }
        internal override void PerformDestroy() { SupportFragmentManager.Down(false, false); base.PerformDestroy(); }
    }

    public class Fragment : Java.Lang.Object
    {
        internal bool created, started, resumed;

        public FragmentActivity Activity { get; internal set; }
        public Context Context => Activity;
        public Resources Resources => (Activity ?? throw new InvalidOperationException($"Fragment {GetType().Name} not attached to a context.")).Resources;
        public View View { get; internal set; }
        public Bundle Arguments { get; set; }
        public int Id { get; internal set; }

        public virtual void OnAttach(Context context) { }
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }
        public virtual void OnDetach() { }
        public virtual void OnActivityResult(int requestCode, int resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        public FragmentActivity RequireActivity() => Activity ?? throw new InvalidOperationException($"Fragment {GetType().Name} not attached to an activity.");
        public string GetString(int resId, params Java.Lang.Object[] formatArgs) => Resources.GetString(resId, formatArgs);
        public void StartActivity(Intent intent) => RequireActivity().StartActivity(intent);
        public void StartActivityForResult(Intent intent, int requestCode) => ActivityThread.StartActivity(RequireActivity(), intent, requestCode, this);

        /// <summary>
        /// No prompt is ever shown: the answer arrives on the main thread's next turn, granting
        /// each permission unless it is in ActivityThread.DeniedPermissions. Android instead asks
        /// the person through a system dialog.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode) =>
            ActivityThread.Post(() => OnRequestPermissionsResult(requestCode, permissions, permissions.Select(ActivityThread.Answer).ToArray()));
    }

    public class FragmentManager : Java.Lang.Object
    {
        readonly FragmentActivity host;
        readonly List<Fragment> added = new List<Fragment>();
        readonly List<(int Container, Fragment Fragment)> pending = new List<(int, Fragment)>();

        internal FragmentManager(FragmentActivity host) { this.host = host; }

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        internal void Commit(List<(int, Fragment)> replaces)
        {
            pending.AddRange(replaces);
            ActivityThread.Post(() => ExecutePendingTransactions());
        }

        // Each committed fragment takes the place of those in its container.
        void ExecutePendingTransactions()
        {
            while (pending.Count > 0)
            {
                var (container, f) = pending[0];
                pending.RemoveAt(0);
                foreach (var old in added.Where(o => o.Id == container).ToList())
                {
                    added.Remove(old);
                    Tear(old, true);
                }
                f.Id = container;
                added.Add(f);
                Bring(f);
            }
        }

        // Moves a fragment up to its host's state: created, with its view in the container, started, resumed.
        void Bring(Fragment f)
        {
            if (!f.created)
            {
                f.Activity = host;
                f.OnAttach(host);
                f.OnCreate(null);
                f.created = true;
            }
            if (f.View == null && host.created)
            {
                var container = f.Id != 0 ? host.FindViewById<ViewGroup>(f.Id) : null;
                var view = f.OnCreateView(LayoutInflater.From(host), container, null);
                if (view != null)
                {
                    f.View = view;
                    f.OnViewCreated(view, null);
                    container?.AddView(view);
                }
            }
            if (host.started && !f.started) { f.OnStart(); f.started = true; }
            if (host.resumed && !f.resumed) { f.OnResume(); f.resumed = true; }
        }

        void Tear(Fragment f, bool destroy)
        {
            if (f.resumed) { f.OnPause(); f.resumed = false; }
            if (f.started) { f.OnStop(); f.started = false; }
            if (f.View != null)
            {
                (f.View.Parent as ViewGroup)?.RemoveView(f.View);
                f.OnDestroyView();
                f.View = null;
            }
            if (!destroy) return;
            f.OnDestroy();
            f.OnDetach();
            f.created = false;
            f.Activity = null;
        }

        internal void Update() { foreach (var f in added.ToList()) Bring(f); }

        internal void Down(bool pause, bool stop)
        {
            foreach (var f in added.ToList())
            {
                if (f.resumed) { f.OnPause(); f.resumed = false; }
                if (pause) continue;
                if (f.started) { f.OnStop(); f.started = false; }
                if (!stop) Tear(f, true);
            }
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager manager;
        readonly List<(int, Fragment)> replaces = new List<(int, Fragment)>();

        internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment) { replaces.Add((containerViewId, fragment)); return this; }
        /// <summary>
        /// Always returns 0 here, while Android's commit returns a negative number when the
        /// transaction was not added to the back stack.
        /// </summary>
        public int Commit() { manager.Commit(replaces); return 0; }
    }
}

namespace AndroidX.RecyclerView.Widget
{
    public class RecyclerView : ViewGroup
    {
        Adapter adapter;
        LayoutManager layout;
        readonly List<ViewHolder> holders = new List<ViewHolder>();
        bool queued;

        public RecyclerView(Context context) : base(context) { }

        public void SetAdapter(Adapter adapter)
        {
            this.adapter?.views.Remove(this);
            this.adapter = adapter;
            adapter?.views.Add(this);
            Changed();
        }
        public void SetLayoutManager(LayoutManager layout) => this.layout = layout;
        public LayoutManager GetLayoutManager() => layout;
        /// <summary>
        /// This does nothing, whereas Android's RecyclerView scrolls to the position.
        /// </summary>
        public void SmoothScrollToPosition(int position) { }

        public int GetChildAdapterPosition(View child) => holders.FindIndex(h => h.ItemView == child);

        // Lays the items out on the main thread's next turn, as the real view does after a change.
        internal void Changed()
        {
            if (queued) return;
            queued = true;
            ActivityThread.Post(() => { queued = false; Layout(); });
        }

        // Creates and binds a holder for every item.
        void Layout()
        {
            RemoveAllViews();
            holders.Clear();
            if (adapter == null) return;
            // Android binds only the items on screen and recycles holders; here every layout
            // builds a fresh holder for every position, so OnCreateViewHolder runs ItemCount times
            // after each change.
            for (int i = 0; i < adapter.ItemCount; i++)
            {
                var type = adapter.GetItemViewType(i);
                var holder = adapter.OnCreateViewHolder(this, type);
                holder.ItemViewType = type;
                holder.position = i;
                holders.Add(holder);
                AddView(holder.ItemView);
                adapter.OnBindViewHolder(holder, i);
            }
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal readonly List<RecyclerView> views = new List<RecyclerView>();
            public abstract int ItemCount { get; }
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public virtual int GetItemViewType(int position) => 0;
            public void NotifyDataSetChanged() { foreach (var v in views) v.Changed(); }
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            internal int position = -1;
            protected ViewHolder(View itemView) { ItemView = itemView; }
            public View ItemView { get; }
            public int ItemViewType { get; internal set; }
        }

        public abstract class LayoutManager : Java.Lang.Object { }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Vertical = 1;
        public LinearLayoutManager(Context context) : this(context, Vertical, false) { }
        /// <summary>
        /// reverseLayout is ignored here, while Android's LinearLayoutManager lays the items out
        /// from the end when it is true.
        /// </summary>
        public LinearLayoutManager(Context context, int orientation, bool reverseLayout) { Orientation = orientation; }
        public int Orientation { get; set; }
    }

    public class GridLayoutManager : LinearLayoutManager
    {
        public GridLayoutManager(Context context, int spanCount) : base(context) { SpanCount = spanCount; }
        /// <summary>
        /// This value is only stored and Layout never reads it, whereas Android's GridLayoutManager
        /// arranges the items in SpanCount columns.
        /// </summary>
        public int SpanCount { get; set; }
    }
}

namespace AndroidX.SwipeRefreshLayout.Widget
{
    public class SwipeRefreshLayout : ViewGroup
    {
        public SwipeRefreshLayout(Context context) : base(context) { }
        public bool Refreshing { get; set; }
        public event EventHandler Refresh;

        // A tap on the layout itself stands for the person's pull-down.
        public override bool OnTouchEvent(MotionEvent e)
        {
            if (e.Target != this || !Enabled) return false;
            if (e.Action == MotionEventActions.Up) { Refreshing = true; Refresh?.Invoke(this, EventArgs.Empty); }
            return true;
        }
    }
}

namespace AndroidX.CoordinatorLayout.Widget { public class CoordinatorLayout : FrameLayout { public CoordinatorLayout(Context context) : base(context) { } } }

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static int GetColor(Context context, int id) => ResourceTable.Color(id);
        public static Permission CheckSelfPermission(Context context, string permission) => ActivityThread.Answer(permission);
    }
}

namespace Google.Android.Material.TextField
{
    public class TextInputLayout : LinearLayout
    {
        public TextInputLayout(Context context) : base(context) { }
        public string Hint { get; set; }
        public string Error { get; set; }

        internal override void Inflate(Func<string, string> attr) { base.Inflate(attr); Hint = attr("hint"); }
    }

    public class TextInputEditText : EditText { public TextInputEditText(Context context) : base(context) { } }
}

namespace Google.Android.Material.Button { public class Placeholder { } }
namespace Google.Android.Material.FloatingActionButton { public class FloatingActionButton : ImageButton { public FloatingActionButton(Context context) : base(context) { } } }
namespace Google.Android.Material.MaterialSwitch { public class Placeholder { } }
namespace Google.Android.Material.Dialog { public class Placeholder { } }
