// Plain stand-in of the Android platform for running the app here: graphics, text, OS and net
// helpers (colours, spans, HTML text, bundles, build version, storage folders, URIs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;
        public Color(int argb) { this.argb = argb; }
        public int ToArgb() => argb;
        public override string ToString() => $"#{argb:X8}";

        /// <summary>
        /// Short forms are widened digit by digit, so "#F0A" becomes FF00AA with full alpha.
        /// Android rejects 3- and 4-digit forms and accepts colour names, which make Convert throw
        /// here.
        /// </summary>
        public static Color ParseColor(string text)
        {
            var hex = text.TrimStart('#');
            if (hex.Length <= 4) hex = string.Concat(hex.Select(c => $"{c}{c}"));
            var v = Convert.ToUInt32(hex, 16);
            return new Color((int)(hex.Length == 6 ? v | 0xFF000000 : v));
        }

        public static Color LimeGreen => new Color(unchecked((int)0xFF32CD32));
    }

    [Flags] public enum PaintFlags { StrikeThruText = 16 }
    public enum TypefaceStyle { Bold = 1 }

    public class Bitmap : Java.Lang.Object
    {
        public int Width { get; internal set; }
        public int Height { get; internal set; }
    }

    // Reads the size of a PNG, JPEG or GIF; anything else is no image (null), as on a device.
    public static class BitmapFactory
    {
        public static Bitmap DecodeFile(string path)
        {
            var data = File.Exists(path) ? File.ReadAllBytes(path) : null;
            return data == null ? null : DecodeByteArray(data, 0, data.Length);
        }

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            var b = new ArraySegment<byte>(data, offset, length);
            int Be(int at, int n) { int v = 0; for (int k = 0; k < n; k++) v = (v << 8) | b[at + k]; return v; }
            if (b.Count > 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
                return new Bitmap { Width = Be(16, 4), Height = Be(20, 4) };
            if (b.Count > 10 && b[0] == 'G' && b[1] == 'I' && b[2] == 'F')
                return new Bitmap { Width = b[6] | b[7] << 8, Height = b[8] | b[9] << 8 };
            if (b.Count > 4 && b[0] == 0xFF && b[1] == 0xD8)
                for (int i = 2; i + 9 < b.Count && b[i] == 0xFF; i += 2 + Be(i + 2, 2))
                    if (b[i + 1] >= 0xC0 && b[i + 1] <= 0xC3) return new Bitmap { Height = Be(i + 5, 2), Width = Be(i + 7, 2) };
            return null;
        }
    }
}

namespace Android.Graphics.Drawables { public class Placeholder { } }

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        Null = 0, ClassText = 1, ClassNumber = 2, ClassPhone = 3, ClassDatetime = 4,
        TextVariationEmailAddress = 0x20, TextVariationPassword = 0x80, TextVariationVisiblePassword = 0x90,
        NumberVariationPassword = 0x10, NumberFlagDecimal = 0x2000, TextFlagCapSentences = 0x4000, TextFlagMultiLine = 0x20000
    }

    public enum SpanTypes { }
    public enum FromHtmlOptions { ModeLegacy = 0 }

    public interface ISpanned : Java.Lang.ICharSequence { }

    public class SpannableString : Java.Lang.Object, ISpanned
    {
        readonly string text;
        public SpannableString(string text) { this.text = text ?? ""; }
        /// <summary>
        /// Spans are discarded, so the text keeps no styling, unlike Android, which attaches the
        /// span from start to end.
        /// </summary>
        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags) { }
        public override string ToString() => text;
    }

    public static class Html
    {
        public static ISpanned FromHtml(string source) => FromHtml(source, FromHtmlOptions.ModeLegacy);
        /// <summary>
        /// The flags are ignored and all tags are stripped, with br and closing p turned into
        /// newlines, whereas Android builds styled spans from the markup.
        /// </summary>
        public static ISpanned FromHtml(string source, FromHtmlOptions flags)
        {
            var text = Regex.Replace(source ?? "", @"<br\s*/?>|</p>\s*", "\n", RegexOptions.IgnoreCase);
            return new SpannableString(WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]+>", "")).Trim('\n'));
        }
    }

    public static class TextUtils
    {
        public sealed class TruncateAt : Java.Lang.Object
        {
            public static readonly TruncateAt Start = new(), End = new();
        }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int beforeCount, int afterCount)
        { Text = text; Start = start; BeforeCount = beforeCount; AfterCount = afterCount; }
        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }

    public class AfterTextChangedEventArgs : EventArgs { }
}

namespace Android.Text.Style
{
    public class StyleSpan : Java.Lang.Object { public StyleSpan(Android.Graphics.TypefaceStyle style) { } }
    public class RelativeSizeSpan : Java.Lang.Object { public RelativeSizeSpan(float proportion) { } }
    public class UnderlineSpan : Java.Lang.Object { }
    public class ForegroundColorSpan : Java.Lang.Object { public ForegroundColorSpan(Android.Graphics.Color color) { } }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Map = new();

        public Bundle() { }
        public Bundle(Bundle other) { if (other != null) foreach (var p in other.Map) Map[p.Key] = p.Value; }

        T Get<T>(string key, T defaultValue) => Map.TryGetValue(key, out var v) && v is T t ? t : defaultValue;

        public bool IsEmpty => Map.Count == 0;
        public bool ContainsKey(string key) => Map.ContainsKey(key);
        public void Remove(string key) => Map.Remove(key);
        public void PutString(string key, string value) => Map[key] = value;
        public string GetString(string key) => Get<string>(key, null);
        public int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        /// <summary>
        /// An int stored under the key is widened and returned here, whereas Android's Bundle
        /// returns the default when the value is not a long.
        /// </summary>
        public long GetLong(string key, long defaultValue = 0) => Map.TryGetValue(key, out var v) && v is int i ? i : Get(key, defaultValue);
        public bool GetBoolean(string key, bool defaultValue = false) => Get(key, defaultValue);
        public string[] GetStringArray(string key) => Get<string[]>(key, null);
    }

    public enum BuildVersionCodes
    {
        N = 24, P = 28, Tiramisu = 33
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Always reports 33, whereas Android reports the running device's level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }

    // The device's shared storage: a folder "android/sdcard" in the user's local data folder.
    public static class Environment
    {
        public const string DirectoryDownloads = "Download";
        public const string DirectoryPictures = "Pictures";

        internal static string Storage(string type = null)
        {
            var root = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "android", "sdcard");
            var dir = type == null ? root : Path.Combine(root, type);
            Directory.CreateDirectory(dir);
            return dir;
        }
    }

    public interface IBinder { }

    public class ParcelFileDescriptor : Java.Lang.Object
    {
        internal ParcelFileDescriptor(string path) { FileDescriptor = new Java.IO.FileDescriptor(path); }
        public Java.IO.FileDescriptor FileDescriptor { get; }
        /// <summary>
        /// Does nothing, unlike Android, which closes the descriptor.
        /// </summary>
        public void Close() { }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;
        Uri(string text) { this.text = text; }

        public static Uri Parse(string uriString) => new Uri(uriString);

        System.Uri Net => System.Uri.TryCreate(text, UriKind.Absolute, out var u) ? u : null;
        public string Scheme => Net?.Scheme;
        public string Host => Net?.Host;
        public string Path => Net != null ? System.Uri.UnescapeDataString(Net.AbsolutePath) : text;
        public string LastPathSegment => Path?.Split('/').LastOrDefault(s => s.Length > 0);
        public override string ToString() => text;
    }
}
