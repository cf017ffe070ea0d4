// Plain stand-in of the Android platform for running the app here: the app's resources. Ids come
// from the app's generated Resource class, values, layouts and menus from its embedded res/ files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.Graphics;

namespace Android.Content.Res
{
    public static class ResourceTable
    {
        static readonly object gate = new object();
        static Assembly app;
        static Dictionary<int, (string Type, string Name)> names = new();
        static Dictionary<(string, string), int> ids = new();
        static Dictionary<(string, string), XElement> values = new();
        static readonly Dictionary<string, XDocument> files = new();

        public static Assembly App { get { Load(null); return app; } }

        // Loads the tables of the given app assembly, or of the loaded one that embeds AndroidManifest.xml.
        public static void Load(Assembly assembly)
        {
            lock (gate)
            {
                if (app != null && (assembly == null || assembly == app)) return;
                assembly ??= AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => !a.IsDynamic && a.GetManifestResourceNames().Contains("AndroidManifest.xml"))
                    ?? throw new InvalidOperationException("No app assembly with an embedded AndroidManifest.xml is loaded.");
                var n = new Dictionary<int, (string, string)>();
                var i = new Dictionary<(string, string), int>();
                foreach (var (type, name, id) in Android.Resource.Framework)
                { n[id] = (type, name); i[(type, name)] = id; }
                var resource = assembly.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.DeclaringType == null && t.GetNestedTypes().Length > 0);
                foreach (var kind in resource?.GetNestedTypes() ?? Type.EmptyTypes)
                    foreach (var f in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                    {
                        var key = (ResType(kind.Name), f.Name);
                        var id = (int)f.GetValue(null);
                        n[id] = key;
                        i[key] = id;
                    }
                var v = new Dictionary<(string, string), XElement>();
                foreach (var res in assembly.GetManifestResourceNames().Where(r => r.StartsWith("res/values/")))
                    foreach (var e in Read(assembly, res).Root.Elements())
                    {
                        var type = e.Name.LocalName switch
                        {
                            "string-array" or "integer-array" => "array",
                            "item" => (string)e.Attribute("type"),
                            var other => other
                        };
                        var name = (string)e.Attribute("name");
                        if (type != null && name != null) v[(type, name)] = e;
                    }
                app = assembly; names = n; ids = i; values = v;
                files.Clear();
            }
        }

        // Xamarin's names of the nested Resource classes, by aapt's resource type.
        internal static readonly Dictionary<string, string> ClassNames = new()
        {
            ["attr"] = "Attribute", ["dimen"] = "Dimension", ["bool"] = "Boolean", ["anim"] = "Animation"
        };

        static string ResType(string className) =>
            ClassNames.FirstOrDefault(p => p.Value == className).Key ?? className.ToLowerInvariant();

        static XDocument Read(Assembly assembly, string name)
        {
            using var s = assembly.GetManifestResourceStream(name);
            return s == null ? null : XDocument.Load(s);
        }

        public static string NameOf(int id) { Load(null); return names.TryGetValue(id, out var n) ? n.Name : null; }
        public static int IdOf(string type, string name) { Load(null); return ids.TryGetValue((type, name), out var id) ? id : 0; }

        // The file res/<folder>/<name of id>.xml, e.g. a layout or a menu.
        public static XDocument File(string folder, int id)
        {
            Load(null);
            if (!names.TryGetValue(id, out var n) || n.Type != folder)
                throw new Resources.NotFoundException($"Resource ID #0x{id:x} is no {folder}");
            lock (gate)
            {
                var key = $"res/{folder}/{n.Name}.xml";
                if (!files.TryGetValue(key, out var doc))
                    files[key] = doc = Read(app, key) ?? throw new Resources.NotFoundException($"{key} is not embedded in the app");
                return doc;
            }
        }

        public static XDocument Manifest { get { Load(null); return Read(app, "AndroidManifest.xml"); } }

        internal static XElement Value(int id, string type)
        {
            Load(null);
            if (names.TryGetValue(id, out var n) && n.Type == type && values.TryGetValue(n, out var e)) return e;
            throw new Resources.NotFoundException($"{type} resource ID #0x{id:x}");
        }

        // A resource reference (@string/x, @color/x) or a literal, as text.
        public static string Resolve(string raw)
        {
            var m = raw == null ? null : Regex.Match(raw, @"^@\+?(?:android:)?(\w+)/(\w+)$");
            if (m == null || !m.Success) return raw;
            var id = IdOf(m.Groups[1].Value, m.Groups[2].Value);
            return m.Groups[1].Value switch
            {
                "string" when id != 0 => Text(Value(id, "string")),
                "color" when id != 0 => $"#{Color(id):X8}",
                _ => raw
            };
        }

        // The text of a string element as aapt compiles it: quotes kept whole, whitespace collapsed, escapes read.
        internal static string Text(XElement e)
        {
            var raw = e.Value;
            if (raw.StartsWith("@")) return Resolve(raw.Trim());
            var sb = new StringBuilder();
            bool quoted = false, space = false;
            for (int k = 0; k < raw.Length; k++)
            {
                var c = raw[k];
                if (c == '"') { quoted = !quoted; continue; }
                if (char.IsWhiteSpace(c) && !quoted) { space = true; continue; }
                if (space && sb.Length > 0) sb.Append(' ');
                space = false;
                if (c == '\\' && k + 1 < raw.Length)
                {
                    c = raw[++k];
                    sb.Append(c == 'n' ? '\n' : c == 't' ? '\t' : c);
                }
                else sb.Append(c);
            }
            return sb.ToString();
        }

        public static string String(int id) => Text(Value(id, "string"));

        /// <summary>
        /// In this stub only "one" is chosen, for a quantity of 1, and "other" for every other
        /// number; Android applies the current locale's plural rules, so it may also pick zero,
        /// two, few or many.
        /// </summary>
        public static string Quantity(int id, int quantity)
        {
            var items = Value(id, "plurals").Elements("item").ToList();
            var category = quantity == 1 ? "one" : "other";
            var item = items.FirstOrDefault(i => (string)i.Attribute("quantity") == category)
                       ?? items.FirstOrDefault(i => (string)i.Attribute("quantity") == "other");
            return item == null ? "" : Text(item);
        }

        public static string[] StringArray(int id) => Value(id, "array").Elements("item").Select(Text).ToArray();

        public static int Color(int id) => ParseColor(Value(id, "color").Value.Trim());

        internal static int ParseColor(string text)
        {
            if (text.StartsWith("@"))
            {
                var m = Regex.Match(text, @"^@(android:)?color/(\w+)$");
                // In this stub an @android:color reference is looked up among .NET's named colours
                // rather than Android's framework colours, so a framework name that .NET doesn't
                // know reads as 0.
                if (m.Groups[1].Success) return System.Drawing.Color.FromName(m.Groups[2].Value).ToArgb();
                return Color(IdOf("color", m.Groups[2].Value));
            }
            return Android.Graphics.Color.ParseColor(text).ToArgb();
        }
    }

    // Java's String.format, for the app's string resources (%d, %1$s, %.2f, %%, %n).
    static class JavaFormat
    {
        /// <summary>
        /// This differs from Java's String.format: a missing argument gives 0 for %d, %f and %x,
        /// false for %b and null for the rest, where Java throws MissingFormatArgumentException;
        /// the +, space, ( and # flags are matched but have no effect, where Java adds a sign,
        /// parentheses or a prefix.
        /// </summary>
        public static string Format(string format, object[] args)
        {
            int next = 0;
            return Regex.Replace(format, @"%(\d+\$)?([-#+ 0,(]*)(\d+)?(\.\d+)?([a-zA-Z%])", m =>
            {
                var conv = m.Groups[5].Value;
                if (conv == "%") return "%";
                if (conv == "n") return "\n";
                int index = m.Groups[1].Success ? int.Parse(m.Groups[1].Value.TrimEnd('$')) - 1 : next++;
                var arg = index < args.Length ? args[index] : null;
                var flags = m.Groups[2].Value;
                var culture = CultureInfo.CurrentCulture;
                string s = conv.ToLowerInvariant() switch
                {
                    "d" => Convert.ToInt64(arg).ToString(flags.Contains(',') ? "N0" : "D", culture),
                    "f" => Convert.ToDouble(arg).ToString((flags.Contains(',') ? "N" : "F") + (m.Groups[4].Success ? m.Groups[4].Value.Substring(1) : "6"), culture),
                    "x" => Convert.ToInt64(arg).ToString("x"),
                    "b" => arg is bool b ? (b ? "true" : "false") : (arg != null ? "true" : "false"),
                    _ => arg == null ? "null" : Convert.ToString(arg, culture)
                };
                if (char.IsUpper(conv[0])) s = s.ToUpperInvariant();
                if (m.Groups[3].Success)
                {
                    int width = int.Parse(m.Groups[3].Value);
                    s = flags.Contains('-') ? s.PadRight(width) : s.PadLeft(width, flags.Contains('0') ? '0' : ' ');
                }
                return s;
            });
        }

        /// <summary>
        /// With no arguments this stub returns the text as written, so %% and %n stay as they are;
        /// Android's GetString with format arguments always runs String.format.
        /// </summary>
        public static string Format(string format, Java.Lang.Object[] args) =>
            args == null || args.Length == 0 ? format : Format(format, args.Select(Java.Lang.Object.Unwrap).ToArray());
    }

    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();

        public class NotFoundException : Exception { public NotFoundException(string message) : base(message) { } }

        public string GetString(int id) => ResourceTable.String(id);
        public string GetString(int id, params Java.Lang.Object[] formatArgs) => JavaFormat.Format(ResourceTable.String(id), formatArgs);
        public string GetQuantityString(int id, int quantity, params Java.Lang.Object[] formatArgs) =>
            JavaFormat.Format(ResourceTable.Quantity(id, quantity), formatArgs);
        public string[] GetStringArray(int id) => ResourceTable.StringArray(id);
    }

    // Attributes of a theme: this device's theme defines none, so every read gives the default.
    public class TypedArray : Java.Lang.Object
    {
        public Color GetColor(int index, int defValue) => new Color(defValue);
    }
}

namespace Android
{
    // The framework's own resources the app and the stand-in use.
    public static class Resource
    {
        public static class Attribute { public const int TextColorPrimary = 0x01010036; }
        public static class Id
        {
            public const int Text1 = 0x01020014, List = 0x0102000a, Message = 0x0102000b, Title = 0x01020016,
                Button1 = 0x01020019, Button2 = 0x0102001a, Button3 = 0x0102001b;
        }
        public static class Layout
        {
            public const int SimpleListItem1 = 0x01090003, SimpleSpinnerItem = 0x01090008,
                SimpleSpinnerDropDownItem = 0x01090009, SimpleDropDownItem1Line = 0x0109000a;
        }

        // Names the Device shows for them; the framework layouts are a single text view.
        internal static readonly (string Type, string Name, int Id)[] Framework =
        {
            ("id", "text1", Id.Text1), ("id", "items", Id.List), ("id", "message", Id.Message), ("id", "title", Id.Title),
            ("id", "positive", Id.Button1), ("id", "negative", Id.Button2), ("id", "neutral", Id.Button3),
            ("layout", "simple_list_item_1", Layout.SimpleListItem1), ("layout", "simple_spinner_item", Layout.SimpleSpinnerItem),
            ("layout", "simple_spinner_dropdown_item", Layout.SimpleSpinnerDropDownItem),
            ("layout", "simple_dropdown_item_1line", Layout.SimpleDropDownItem1Line),
        };
    }

    public static class Manifest
    {
        public static class Permission
        {
            public const string Camera = "android.permission.CAMERA";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}
