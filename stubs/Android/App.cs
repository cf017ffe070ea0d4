// Plain stand-in of the Android platform for running the app here: the main (UI) thread with its
// queue, the activity stack and lifecycle, dialogs, the download manager, and what the device
// recorded for the person (toasts, links, downloads, clipboard, crashes).
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public static class ActivityThread
    {
        static readonly object gate = new object();
        static readonly Queue<Action> queue = new Queue<Action>();
        static readonly List<Activity> stack = new List<Activity>();
        static readonly List<(string Kind, string Text)> events = new List<(string, string)>();
        static Thread thread;
        static bool running;
        static long executed;
        static int http;

        public static bool IsUiThread => Thread.CurrentThread == thread;

        // Loads the app's resources and starts the main thread (once per process).
        public static void Start(Assembly app)
        {
            // The phone's locale: a device in Mexico.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = new CultureInfo("es-MX");
            ResourceTable.Load(app);
            lock (gate)
            {
                if (thread != null) return;
                DiagnosticListener.AllListeners.Subscribe(new HttpWatch());
                thread = new Thread(Loop) { IsBackground = true, Name = "main" };
                thread.Start();
            }
        }

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new UiContext());
            while (true)
            {
                Action action;
                lock (gate)
                {
                    while (queue.Count == 0) Monitor.Wait(gate);
                    action = queue.Dequeue();
                    running = true;
                }
                try { action(); }
                catch (Exception e) { Crash(e); }
                finally { lock (gate) { running = false; executed++; Monitor.PulseAll(gate); } }
            }
        }

        sealed class UiContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => ActivityThread.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }

        // Counts the HTTP requests in flight, so Wait knows the app still expects answers.
        sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            public void OnNext(DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener") listener.Subscribe(this, (Predicate<string>)(_ => true));
            }
            public void OnNext(KeyValuePair<string, object> e)
            {
                if (e.Key.EndsWith("HttpRequestOut.Start")) Interlocked.Increment(ref http);
                else if (e.Key.EndsWith("HttpRequestOut.Stop")) Interlocked.Decrement(ref http);
            }
            public void OnError(Exception error) { }
            public void OnCompleted() { }
        }

        public static void Post(Action action)
        {
            lock (gate) { queue.Enqueue(action); Monitor.PulseAll(gate); }
        }

        // Runs the action on the main thread and waits for it; its exception is rethrown here.
        public static void Invoke(Action action)
        {
            if (IsUiThread) { action(); return; }
            Exception error = null;
            using var done = new ManualResetEventSlim();
            Post(() => { try { action(); } catch (Exception e) { error = e; } finally { done.Set(); } });
            done.Wait();
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        public static T Invoke<T>(Func<T> func) { T result = default; Invoke(() => { result = func(); }); return result; }

        // Waits until the main thread's queue is empty (what the last command posted has run).
        public static void Drain(int timeoutMs = 10000)
        {
            var until = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            lock (gate)
                while ((queue.Count > 0 || running) && DateTime.UtcNow < until) Monitor.Wait(gate, 100);
        }

        // Waits until the app has been quiet for settleMs: nothing run on the main thread, no HTTP
        // request in flight, no queued or CPU-busy background work. False if it is still busy at timeout.
        public static bool WaitIdle(int settleMs = 1500, int timeoutMs = 60000)
        {
            var clock = Stopwatch.StartNew();
            long quietSince = 0, last = -1;
            var cpu = System.Environment.CpuUsage.TotalTime;
            while (clock.ElapsedMilliseconds < timeoutMs)
            {
                Thread.Sleep(50);
                var nowCpu = System.Environment.CpuUsage.TotalTime;
                bool busy;
                lock (gate) { busy = queue.Count > 0 || running || executed != last; last = executed; }
                busy |= Volatile.Read(ref http) > 0 || ThreadPool.PendingWorkItemCount > 0 || (nowCpu - cpu).TotalMilliseconds > 20;
                cpu = nowCpu;
                if (busy) quietSince = clock.ElapsedMilliseconds;
                else if (clock.ElapsedMilliseconds - quietSince >= settleMs) return true;
            }
            return false;
        }

        public static IReadOnlyList<Activity> Activities { get { lock (gate) return stack.ToList(); } }
        public static Activity Top { get { lock (gate) return stack.LastOrDefault(); } }

        public static IReadOnlyList<(string Kind, string Text)> Events { get { lock (gate) return events.ToList(); } }

        // The person's answer when the app asks for a permission: granted unless listed here (tests deny through it).
        public static readonly HashSet<string> DeniedPermissions = new HashSet<string>();

        internal static Permission Answer(string permission) { lock (gate) return DeniedPermissions.Contains(permission) ? Permission.Denied : Permission.Granted; }

        public static void Record(string kind, string text)
        {
            lock (gate) events.Add((kind, text));
            Console.WriteLine($"[device] {kind}: {text}");
        }

        internal static void Crash(Exception e)
        {
            Record("crash", $"{e.GetType().Name}: {e.Message}");
            Console.WriteLine(e);
        }

        // Ends every activity and forgets the events: the app is started anew.
        public static void Reset()
        {
            Invoke(() =>
            {
                foreach (var a in Activities.Reverse())
                    try { Destroy(a); } catch (Exception e) { Crash(e); }
            });
            Drain();
            lock (gate) events.Clear();
        }

        static void Destroy(Activity a)
        {
            if (a.resumed) a.PerformPause();
            lock (gate) stack.Remove(a);
            if (a.started) a.PerformStop();
            a.PerformDestroy();
        }

        internal static void StartActivity(Activity from, Intent intent, int requestCode, object requester) => Post(() =>
        {
            var type = intent.Component;
            // Every implicit intent is taken as handled here, while Android throws
            // ActivityNotFoundException when no app can take it.
            if (type == null) { Open(intent); return; }
            if (intent.Flags.HasFlag(ActivityFlags.ClearTask))
                foreach (var a in Activities.Reverse()) Destroy(a);
            else if (intent.Flags.HasFlag(ActivityFlags.ClearTop))
            {
                var list = Activities.ToList();
                var at = list.FindLastIndex(a => a.GetType() == type);
                if (at >= 0) foreach (var a in list.Skip(at).Reverse()) Destroy(a);
            }
            var prev = Top;
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            activity.caller = from;
            activity.requestCode = requestCode;
            activity.requester = requester;
            if (prev != null && prev.resumed) prev.PerformPause();
            lock (gate) stack.Add(activity);
            activity.PerformCreate();
            if (!activity.IsFinishing)
            {
                activity.PerformStart();
                activity.PerformResume();
            }
            if (prev != null && prev.started && Top != prev) prev.PerformStop();
        });

        internal static void Finish(Activity a)
        {
            lock (gate) if (!stack.Contains(a)) return;
            var wasTop = Top == a;
            if (a.resumed) a.PerformPause();
            lock (gate) stack.Remove(a);
            if (a.requestCode >= 0 && a.caller != null)
            {
                if (a.requester is AndroidX.Fragment.App.Fragment f) f.OnActivityResult(a.requestCode, (int)a.resultCode, a.resultData);
                else a.caller.DeliverResult(a.requestCode, a.resultCode, a.resultData);
            }
            var below = Top;
            if (wasTop && below != null)
            {
                if (!below.started) { below.PerformRestart(); below.PerformStart(); }
                if (!below.resumed) below.PerformResume();
            }
            if (a.started) a.PerformStop();
            a.PerformDestroy();
        }

        // An intent no activity of the app takes: the device's other apps (browser, files) open it.
        static void Open(Intent intent)
        {
            if (intent.Action == DownloadManager.ActionViewDownloads) Record("downloads", "opened the Downloads list");
            else if (intent.Action == Intent.ActionView && intent.Data?.Scheme is "http" or "https") Record("browser", intent.Data.ToString());
            else Record("open", $"{intent.Action} {intent.Data} {intent.Type}".Trim());
        }
    }

    public enum Result { Canceled = 0, Ok = -1 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
    }

    public class Application : ContextWrapper
    {
        public static Context Context { get; } = new Application();
    }

    public class Service : ContextWrapper { }

    public class Activity : ContextWrapper
    {
        internal bool created, started, resumed;
        internal Activity caller;
        internal int requestCode = -1;
        internal object requester;
        internal Result resultCode = Result.Canceled;
        internal Intent resultData;
        internal readonly List<Dialog> dialogs = new List<Dialog>();
        string title;

        public Activity() { Window = new Window(this); }

        public Window Window { get; }
        public Intent Intent { get; set; }
        public bool IsFinishing { get; private set; }
        public bool IsDestroyed { get; private set; }
        public string Title
        {
            // With no title or Label set, this falls back to the class name, whereas Android falls
            // back to the application's label.
            get => title ?? GetType().GetCustomAttribute<ActivityAttribute>()?.Label ?? GetType().Name;
            set => title = value;
        }
        public LayoutInflater LayoutInflater => LayoutInflater.From(this);
        public MenuInflater MenuInflater => new MenuInflater(this);
        public View CurrentFocus => Window.CurrentFocus;
        // The dialogs shown over this activity, the last on top.
        public IReadOnlyList<Dialog> Dialogs => dialogs.ToList();
        // The menu of the action bar, once OnCreateOptionsMenu made it.
        public IMenu OptionsMenu { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnBackPressed() => Finish();
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual bool DispatchTouchEvent(MotionEvent ev) => Window.Deliver(ev);

        internal virtual void PerformCreate() { created = true; OnCreate(null); }
        internal virtual void PerformStart() { OnStart(); started = true; }
        internal void PerformRestart() => OnRestart();
        internal virtual void PerformResume()
        {
            OnResume();
            resumed = true;
            if (OptionsMenu == null) InvalidateOptionsMenu();
        }
        internal virtual void PerformPause() { OnPause(); resumed = false; }
        internal virtual void PerformStop() { OnStop(); started = false; }
        internal virtual void PerformDestroy() { dialogs.Clear(); OnDestroy(); IsDestroyed = true; }
        internal void DeliverResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        public void InvalidateOptionsMenu()
        {
            var menu = new Menu(this);
            OptionsMenu = OnCreateOptionsMenu(menu) ? menu : null;
        }

        public void SetContentView(int layoutResID) => Window.SetContent(LayoutInflater.Inflate(layoutResID, null));
        public View FindViewById(int id) => Window.DecorView.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public void Finish()
        {
            if (IsFinishing) return;
            IsFinishing = true;
            ActivityThread.Post(() => ActivityThread.Finish(this));
        }

        public void SetResult(Result resultCode, Intent data) { this.resultCode = resultCode; resultData = data; }

        public void RunOnUiThread(Action action)
        {
            if (ActivityThread.IsUiThread) action();
            else ActivityThread.Post(action);
        }

        public override void StartActivity(Intent intent) => ActivityThread.StartActivity(this, intent, -1, null);
    }

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        bool cancelable = true;
        IDialogInterfaceOnDismissListener dismissListener;
        Activity owner;
        bool created;

        public Dialog(Context context) { Context = context; Window = new Window(this); }

        public Context Context { get; }
        public Window Window { get; }
        public bool IsShowing { get; private set; }
        public event EventHandler DismissEvent, CancelEvent, ShowEvent;

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        public void SetContentView(View view) => Window.SetContent(view);
        public View FindViewById(int id) => Window.DecorView.FindViewById(id);
        public void SetCancelable(bool flag) => cancelable = flag;
        public void SetOnDismissListener(IDialogInterfaceOnDismissListener listener) => dismissListener = listener;

        public virtual void Show()
        {
            if (IsShowing) return;
            if (!created) { created = true; OnCreate(null); }
            // A Context that is not an activity borrows the top activity here, whereas Android
            // throws BadTokenException when a dialog is shown over an application context. With no
            // activity at all, this throws InvalidOperationException rather than that exception.
            owner = Context as Activity ?? ActivityThread.Top ?? throw new InvalidOperationException("BadTokenException: no window to show the dialog over");
            owner.dialogs.Add(this);
            IsShowing = true;
            ShowEvent?.Invoke(this, EventArgs.Empty);
        }

        public void Dismiss()
        {
            if (!IsShowing) return;
            IsShowing = false;
            owner.dialogs.Remove(this);
            DismissEvent?.Invoke(this, EventArgs.Empty);
            dismissListener?.OnDismiss(this);
        }

        public void Cancel()
        {
            if (!IsShowing) return;
            CancelEvent?.Invoke(this, EventArgs.Empty);
            Dismiss();
        }

        public virtual void OnBackPressed() { if (cancelable) Cancel(); }
        public virtual bool DispatchTouchEvent(MotionEvent ev) => Window.Deliver(ev);
    }

    public enum DownloadNetwork { Wifi = 2 }
    public enum DownloadVisibility { VisibleNotifyCompleted = 1 }

    // Downloads into the device's Downloads folder; this machine has no network beyond itself,
    // so only loopback and file addresses can be fetched.
    public class DownloadManager : Java.Lang.Object
    {
        public const string ActionViewDownloads = "android.intent.action.VIEW_DOWNLOADS";
        internal static readonly DownloadManager Instance = new DownloadManager();
        static readonly HttpClient client = new HttpClient();
        long next;

        public long Enqueue(Request request)
        {
            Task.Run(request.Download);
            return Interlocked.Increment(ref next);
        }

        public class Request : Java.Lang.Object
        {
            readonly Android.Net.Uri uri;
            string title, folder = Android.OS.Environment.DirectoryDownloads, file;

            /// <summary>
            /// Any scheme is accepted here, and a file address is later copied. Android's
            /// DownloadManager.Request throws IllegalArgumentException for anything but http or
            /// https.
            /// </summary>
            public Request(Android.Net.Uri uri) { this.uri = uri; }

            public Request SetTitle(string title) { this.title = title; return this; }
            /// <summary>
            /// These three setters ignore their argument, while Android's DownloadManager applies
            /// the network, roaming and notification settings to the download.
            /// </summary>
            public Request SetAllowedNetworkTypes(DownloadNetwork flags) => this;
            public Request SetAllowedOverRoaming(bool allowed) => this;
            public Request SetNotificationVisibility(DownloadVisibility visibility) => this;
            public Request SetDestinationInExternalPublicDir(string dirType, string subPath) { folder = dirType; file = subPath; return this; }

            internal async Task Download()
            {
                var path = Path.Combine(Android.OS.Environment.Storage(folder), file ?? uri.LastPathSegment ?? "download");
                try
                {
                    if (uri.Scheme == "file") File.Copy(uri.Path, path, true);
                    else if (IPAddress.TryParse(uri.Host, out var ip) && IPAddress.IsLoopback(ip) || uri.Host == "localhost")
                        await File.WriteAllBytesAsync(path, await client.GetByteArrayAsync(uri.ToString()));
                    else throw new HttpRequestException("no network beyond this machine");
                    ActivityThread.Record("download", $"{title ?? uri.LastPathSegment} -> {path}");
                }
                catch (Exception e)
                {
                    ActivityThread.Record("download failed", $"{uri}: {e.Message}");
                }
            }
        }
    }
}
