// Plain stand-in of the Android platform for running the app here: contexts, intents, the
// clipboard, the package manager (read from the app's AndroidManifest.xml) and dialog interfaces.
using System;
using System.Xml.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string ClipboardService = "clipboard";
        public const string InputMethodService = "input_method";
        public const string DownloadService = "download";
        public const string LayoutInflaterService = "layout_inflater";

        public virtual Resources Resources => Resources.Instance;
        public string PackageName => PackageManager.Manifest.Attribute("package")?.Value;
        public PackageManager PackageManager { get; } = new PackageManager();
        public ContentResolver ContentResolver { get; } = new ContentResolver();

        public string GetString(int resId) => Resources.GetString(resId);
        public string GetString(int resId, params Java.Lang.Object[] formatArgs) => Resources.GetString(resId, formatArgs);

        public Java.Lang.Object GetSystemService(string name) => name switch
        {
            ClipboardService => ClipboardManager.Instance,
            InputMethodService => InputMethodManager.Instance,
            DownloadService => DownloadManager.Instance,
            LayoutInflaterService => LayoutInflater.From(this),
            _ => null
        };

        public TypedArray ObtainStyledAttributes(int[] attrs) => new TypedArray();

        public virtual void StartActivity(Intent intent) => ActivityThread.StartActivity(this as Activity, intent, -1, null);
        /// <summary>
        /// Grants nothing, unlike Android, which gives the named package access to the URI.
        /// </summary>
        public void GrantUriPermission(string toPackage, Android.Net.Uri uri, ActivityFlags modeFlags) { }
    }

    public class ContextWrapper : Context { }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 1,
        NewTask = 0x10000000, ClearTop = 0x04000000, ClearTask = 0x8000
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";

        Bundle extras = new Bundle();

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context packageContext, Type type) { Component = type; }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; set; }
        public ActivityFlags Flags { get; set; }
        // The activity class the intent names (Android's component).
        public Type Component { get; set; }
        public Bundle Extras => extras.IsEmpty ? null : new Bundle(extras);

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }

        Intent Put(string name, object value) { extras.Map[name] = value; return this; }
        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, string[] value) => Put(name, value);
        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, long value) => Put(name, value);
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public void RemoveExtra(string name) => extras.Remove(name);
        public bool HasExtra(string name) => extras.ContainsKey(name);

        public string[] GetStringArrayExtra(string name) => extras.GetStringArray(name);
        public int GetIntExtra(string name, int defaultValue) => extras.GetInt(name, defaultValue);
        public long GetLongExtra(string name, long defaultValue) => extras.GetLong(name, defaultValue);
        public bool GetBooleanExtra(string name, bool defaultValue) => extras.GetBoolean(name, defaultValue);
    }

    public class ClipData : Java.Lang.Object
    {
        public class Item : Java.Lang.Object
        {
            public Item(string text) { Text = text; }
            public string Text { get; }
        }

        readonly Item item;
        ClipData(string label, string text) { Label = label; item = new Item(text); }
        public string Label { get; }
        /// <summary>
        /// The index is ignored and the single item always comes back, whereas Android throws for
        /// an index past the item count.
        /// </summary>
        public Item GetItemAt(int index) => item;
        public static ClipData NewPlainText(string label, string text) => new ClipData(label, text);
    }

    public class ClipboardManager : Java.Lang.Object
    {
        internal static readonly ClipboardManager Instance = new ClipboardManager();
        ClipData clip;

        public ClipData PrimaryClip
        {
            get => clip;
            set { clip = value; ActivityThread.Record("clipboard", value?.GetItemAt(0).Text); }
        }
    }

    public class ContentResolver : Java.Lang.Object
    {
        /// <summary>
        /// Treats the URI's path as a local file path and ignores the mode, whereas Android
        /// resolves content URIs through their provider.
        /// </summary>
        public ParcelFileDescriptor OpenFileDescriptor(Android.Net.Uri uri, string mode) => new ParcelFileDescriptor(uri.Path);
    }

    public interface IDialogInterface { }

    public interface IDialogInterfaceOnDismissListener { void OnDismiss(IDialogInterface dialog); }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Granted = 0, Denied = -1 }
    public enum ScreenOrientation { Portrait = 1 }
    [Flags] public enum PackageInfoFlags { MetaData = 0x80 }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }
        public string VersionName { get; internal set; }
        public int VersionCode { get; internal set; }
        public long LongVersionCode => VersionCode;
    }

    public class PackageManager : Java.Lang.Object
    {
        internal static XElement Manifest => ResourceTable.Manifest.Root;

        /// <summary>
        /// The flags are ignored, and an unknown package throws InvalidOperationException rather
        /// than Android's PackageManager.NameNotFoundException.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            XNamespace android = "http://schemas.android.com/apk/res/android";
            var m = Manifest;
            if ((string)m.Attribute("package") != packageName) throw new InvalidOperationException($"NameNotFoundException: {packageName}");
            return new PackageInfo
            {
                PackageName = packageName,
                VersionName = (string)m.Attribute(android + "versionName"),
                VersionCode = (int?)m.Attribute(android + "versionCode") ?? 0
            };
        }
    }
}
