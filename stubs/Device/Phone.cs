// The device (host's part of the Android stand-in): boots the app's launcher activity, shows the
// screen as text and does what a person does on it. The console program and the tests drive it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using Google.Android.Material.TextField;

namespace Device
{
    public class DeviceException : Exception { public DeviceException(string message) : base(message) { } }

    public class Phone
    {
        readonly Assembly app;
        int seen;

        public Phone(Assembly app) { this.app = app; }

        public Type Launcher => app.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
            ?? throw new DeviceException($"{app.GetName().Name} has no [Activity(MainLauncher = true)]");

        public Activity Activity => ActivityThread.Top;
        public Dialog Dialog => ActivityThread.Invoke(() => Activity?.Dialogs.LastOrDefault());

        // Starts the app anew on its launcher activity.
        public void Boot()
        {
            ActivityThread.Start(app);
            ActivityThread.Reset();
            seen = 0;
            Application.Context.StartActivity(new Intent(Application.Context, Launcher));
            ActivityThread.Drain();
        }

        // One command line: click ID [N], type ID TEXT, select ID N, ok, cancel, back, wait.
        // Gives what happened (toasts, links, ...) and the screen after it.
        public string Run(string line)
        {
            var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            string note = null;
            int Number(int at) => int.TryParse(words.ElementAtOrDefault(at), out var n) && n > 0 ? n : throw new DeviceException($"'{line}': N must be a number from 1");
            try
            {
                switch (words.FirstOrDefault())
                {
                    case "click" when words.Length >= 2: if (!Click(words[1], words.Length > 2 ? Number(2) : 0)) note = "(nothing happened)"; break;
                    case "type" when words.Length >= 2: Type(words[1], words.Length > 2 ? words[2] : ""); break;
                    case "select" when words.Length == 3: Select(words[1], Number(2)); break;
                    case "ok": Ok(); break;
                    case "cancel": Cancel(); break;
                    case "back": Back(); break;
                    case "wait": if (!Wait()) note = "(the app is still busy)"; break;
                    default: throw new DeviceException($"unknown command '{line}' (click ID [N], type ID TEXT, select ID N, ok, cancel, back, wait, quit)");
                }
            }
            catch (DeviceException e) { note = "error: " + e.Message; }
            catch (Exception e) { ActivityThread.Record("crash", $"{e.GetType().Name}: {e.Message}"); Console.WriteLine(e); }
            var sb = new StringBuilder(Events());
            if (note != null) sb.AppendLine(note);
            return sb.Append(Screen()).ToString();
        }

        // What the device recorded since the last call: toasts, opened links, downloads, clipboard, crashes.
        public string Events()
        {
            var all = ActivityThread.Events;
            var sb = new StringBuilder();
            foreach (var (kind, text) in all.Skip(seen)) sb.AppendLine($"{kind}: {text?.Replace("\n", "\\n")}");
            seen = all.Count;
            return sb.ToString();
        }

        public bool Wait() => ActivityThread.WaitIdle();

        // Taps the view (item N of a list, or the view inside item N), or the action-bar menu item.
        public bool Click(string id, int item = 0) => Do(() =>
        {
            // A visible menu item that is not shown as a view is chosen by calling
            // OnOptionsItemSelected directly, without first opening the overflow menu as a person
            // on Android must.
            var menu = Dialog == null ? Activity?.OptionsMenu?.FindItem(ResourceTable.IdOf("id", id)) : null;
            if (menu != null && menu.IsVisible && !Visible(Root).Any(v => v.Id == menu.ItemId))
                return Activity.OnOptionsItemSelected(menu);
            var view = Find(id, item);
            if (!view.Enabled) throw new DeviceException($"{id} is disabled");
            return Tap(view);
        });

        // Taps the field, sets its text and presses the keyboard's action key if it has one (search, done, go, send).
        public void Type(string id, string text) => Do(() =>
        {
            var field = Find(id) as EditText ?? throw new DeviceException($"{id} is not a text field");
            if (!field.Enabled || field.InputType == InputTypes.Null) throw new DeviceException($"{id} takes no typing");
            Tap(field);
            // The whole text replaces the field's text in one assignment after the tap, unlike a
            // keyboard on Android, which enters text through the input method one edit at a time.
            field.Text = text;
            if (field.ImeOptions is Android.Views.InputMethods.ImeAction.Search or Android.Views.InputMethods.ImeAction.Done
                or Android.Views.InputMethods.ImeAction.Go or Android.Views.InputMethods.ImeAction.Send)
                field.OnEditorAction(field.ImeOptions);
            return true;
        });

        // Picks item N (from 1) of a spinner, a drop-down field or a list.
        public void Select(string id, int item) => Do(() =>
        {
            var view = Find(id);
            int count = view switch { AdapterView a => a.Count, AutoCompleteTextView a => a.Adapter?.Count ?? 0, _ => throw new DeviceException($"{id} has no items to select") };
            if (item < 1 || item > count) throw new DeviceException($"{id} has {count} items");
            Tap(view);
            switch (view)
            {
                case AutoCompleteTextView a: a.PerformItemClick(item - 1); break;
                // A spinner's choice is set with SetSelection without opening its drop-down, which
                // a person on Android would first have to tap open.
                case Spinner s: s.SetSelection(item - 1); break;
                case AdapterView list: list.PerformItemClick(list.GetChildAt(item - 1), item - 1, item - 1); break;
            }
            return true;
        });

        public void Ok() => Do(() => Tap(DialogButton(Android.Resource.Id.Button1) ?? throw new DeviceException("the dialog has no OK button")));

        public void Cancel() => Do(() =>
        {
            if (DialogButton(Android.Resource.Id.Button2) is View cancel) return Tap(cancel);
            Dialog.OnBackPressed();
            return true;
        });

        public void Back() => Do(() =>
        {
            if (Dialog != null) Dialog.OnBackPressed();
            else Activity.OnBackPressed();
            return true;
        });

        View DialogButton(int id) =>
            (Dialog ?? throw new DeviceException("no dialog is open")).FindViewById(id) is View b && b.IsShown ? b : null;

        bool Do(Func<bool> action)
        {
            if (Activity == null) throw new DeviceException("the app is closed");
            var result = ActivityThread.Invoke(action);
            ActivityThread.Drain();
            return result;
        }

        View Root => Dialog?.Window.DecorView ?? Activity.Window.DecorView;

        bool Tap(View view)
        {
            bool Send(MotionEventActions action)
            {
                var e = new MotionEvent(action, view);
                return Dialog?.DispatchTouchEvent(e) ?? Activity.DispatchTouchEvent(e);
            }
            return Send(MotionEventActions.Down) | Send(MotionEventActions.Up);
        }

        static IEnumerable<View> Visible(View v)
        {
            if (v.Visibility != ViewStates.Visible) yield break;
            yield return v;
            if (v is ViewGroup g)
                for (int i = 0; i < g.ChildCount; i++)
                    foreach (var d in Visible(g.GetChildAt(i))) yield return d;
        }

        // The shown view with this id name on the top window; with N, item N of a list or the one in item N.
        public View Find(string id, int item = 0) => ActivityThread.Invoke(() =>
        {
            if (Activity == null) throw new DeviceException("the app is closed");
            var number = ResourceTable.IdOf("id", id);
            var found = number == 0 ? new List<View>() : Visible(Root).Where(v => v.Id == number).ToList();
            if (found.Count == 0) throw new DeviceException($"no {id} on this screen");
            if (item == 0) return found[0];
            if (found[0] is RecyclerView or AdapterView)
            {
                var list = (ViewGroup)found[0];
                return item <= list.ChildCount ? list.GetChildAt(item - 1) : throw new DeviceException($"{id} has {list.ChildCount} items");
            }
            return found.FirstOrDefault(v => ItemOf(v) == item - 1)
                   ?? (found.All(v => ItemOf(v) < 0) && item <= found.Count ? found[item - 1] : throw new DeviceException($"no {id} in item {item}"));
        });

        static int ItemOf(View v)
        {
            for (; v?.Parent is View parent; v = parent)
                if (parent is RecyclerView or AdapterView) return ((ViewGroup)parent).IndexOfChild(v);
            return -1;
        }

        // The top activity, its menu, then its dialogs: one shown view a line, id name, type, what it shows.
        public string Screen() => ActivityThread.Invoke(() =>
        {
            var activity = Activity;
            if (activity == null) return "(the app is closed)\n";
            var name = activity.GetType().Name;
            var sb = new StringBuilder($"== {name}{(activity.Title == name ? "" : ": " + activity.Title)}\n");
            Tree(sb, activity.Window.DecorView);
            var menu = activity.OptionsMenu;
            var items = Enumerable.Range(0, menu?.Size() ?? 0).Select(menu.GetItem).Where(i => i.IsVisible).ToList();
            if (items.Count > 0) sb.AppendLine("menu: " + string.Join(" | ", items.Select(i => $"{ResourceTable.NameOf(i.ItemId)} {Quote(i.TitleFormatted)}")));
            foreach (var dialog in activity.Dialogs)
            {
                sb.AppendLine("-- dialog");
                Tree(sb, dialog.Window.DecorView);
            }
            return sb.ToString();
        });

        static void Tree(StringBuilder sb, View v)
        {
            if (v.Visibility != ViewStates.Visible) return;
            var shows = Shows(v);
            if (v.Id != 0 || shows != "") sb.AppendLine($"{Name(v) ?? "-"} {TypeName(v)}{(shows == "" ? "" : " " + shows)}");
            if (v is RecyclerView or ListView)
            {
                var list = (ViewGroup)v;
                for (int i = 0; i < list.ChildCount; i++) sb.AppendLine($"  {i + 1}: {Summary(list.GetChildAt(i))}");
            }
            else if (v is ViewGroup g)
                for (int i = 0; i < g.ChildCount; i++) Tree(sb, g.GetChildAt(i));
        }

        static string TypeName(View v)
        {
            var type = v.GetType();
            while (!type.IsPublic && !type.IsNestedPublic) type = type.BaseType;
            return type.Name;
        }

        static string Name(View v) => v.Id == 0 ? null : ResourceTable.NameOf(v.Id) ?? $"0x{v.Id:x}";

        static string Quote(string s) => "\"" + (s ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n") + "\"";

        // What a person sees of one view (nothing for plain containers).
        static string Shows(View v)
        {
            var parts = new List<string>();
            switch (v)
            {
                case CompoundButton c:
                    parts.Add(c.Checked ? "[x]" : "[ ]");
                    if (c.Text != "") parts.Add(Quote(c.Text));
                    break;
                case TextView t:
                    var cls = t.InputType & (InputTypes)0xF;
                    var variation = (int)t.InputType & 0xFF0;
                    var secret = cls == InputTypes.ClassText && variation is 0x80 or 0xE0 || cls == InputTypes.ClassNumber && variation == 0x10;
                    if (t.Text != "" || t is EditText) parts.Add(Quote(secret ? new string('•', t.Text.Length) : t.Text));
                    if (t.Text == "" && t.Hint != null) parts.Add("hint " + Quote(t.Hint));
                    if (t.Error != null) parts.Add("error " + Quote(t.Error));
                    if (t is AutoCompleteTextView a && a.Adapter?.Count > 0) parts.Add("options " + Options(a.Adapter));
                    break;
                case ImageView i when i.ImageSource != null: parts.Add("image " + i.ImageSource); break;
                case ProgressBar p: parts.Add(p.Indeterminate ? "busy" : $"{p.Progress}/{p.Max}"); break;
                case Spinner s:
                    parts.Add(s.SelectedItemPosition >= 0 ? Quote(Text(s.Adapter.GetView(s.SelectedItemPosition, null, null))) : "(none)");
                    if (s.Count > 0) parts.Add("options " + Options(s.Adapter));
                    break;
                case TextInputLayout l:
                    if (l.Hint != null) parts.Add("hint " + Quote(l.Hint));
                    if (l.Error != null) parts.Add("error " + Quote(l.Error));
                    break;
                case SwipeRefreshLayout r when r.Refreshing: parts.Add("refreshing"); break;
                case RecyclerView or ListView: parts.Add($"{((ViewGroup)v).ChildCount} items"); break;
            }
            if (parts.Count == 0 && v.ContentDescription != null && v.Clickable) parts.Add(Quote(v.ContentDescription));
            if (!v.Enabled) parts.Add("disabled");
            return string.Join(" ", parts);
        }

        static string Options(IAdapter adapter) =>
            string.Join(" | ", Enumerable.Range(0, adapter.Count).Select(i => $"{i + 1} {Quote(Text(adapter.GetView(i, null, null)))}"));

        // The texts shown in a small view tree (an adapter's row).
        static string Text(View v) => string.Join(" / ", Visible(v).OfType<TextView>().Select(t => t.Text).Where(s => s != ""));

        // One list item on a line: its shown views, with their id names.
        static string Summary(View item) =>
            string.Join("; ", Visible(item).Select(v => (Name: Name(v), Shows: v is RecyclerView or ListView ? "" : Shows(v)))
                .Where(p => p.Shows != "").Select(p => p.Name == null ? p.Shows : $"{p.Name} {p.Shows}"));
    }
}
