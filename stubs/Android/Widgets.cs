// Plain stand-in of the Android platform for running the app here: the widgets (text fields,
// buttons, check boxes, radio groups, images, spinners, lists), their adapters and toasts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
    /// <summary>
    /// Imitates the Android widget classes. Layout attributes reach each widget through its Inflate
    /// override. Setters raise the same events the real widgets raise. A RadioButton reports to the
    /// nearest RadioGroup above it, and adapters turn item lists into TextView rows.
    /// </summary>
    public enum Orientation { Horizontal = 0, Vertical = 1 }
    public enum ToastLength { Short = 0, Long = 1 }

    public class FrameLayout : ViewGroup { public FrameLayout(Context context) : base(context) { } }
    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
    }
    public class HorizontalScrollView : FrameLayout { public HorizontalScrollView(Context context) : base(context) { } }
    public class Space : View { public Space(Context context) : base(context) { } }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public Orientation Orientation { get; set; }

        internal override void Inflate(Func<string, string> attr)
        {
            base.Inflate(attr);
            Orientation = attr("orientation") == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public float Weight { get; set; }
        }
    }

    public class TextView : View
    {
        string text = "";

        public TextView(Context context) : base(context) { }

        public enum BufferType { Normal }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, ImeAction actionId, KeyEvent e) { Handled = handled; ActionId = actionId; Event = e; }
            public bool Handled { get; set; }
            public ImeAction ActionId { get; }
            public KeyEvent Event { get; }
        }

        public virtual string Text
        {
            get => text;
            set
            {
                var before = text.Length;
                text = value ?? "";
                TextChanged?.Invoke(this, new TextChangedEventArgs(text, 0, before, text.Length));
                AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs());
            }
        }
        public Java.Lang.ICharSequence TextFormatted { get => new SpannableString(text); set => Text = value?.ToString(); }
        public string Hint { get; set; }
        public string Error { get; set; }
        public InputTypes InputType { get; set; }
        public ImeAction ImeOptions { get; set; }
        public TextUtils.TruncateAt Ellipsize { get; set; }
        public PaintFlags PaintFlags { get; set; }

        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;

        public void SetText(int resid) => Text = Context.GetString(resid);
        public void SetText(Java.Lang.ICharSequence text, BufferType type) => Text = text?.ToString();
        /// <summary>
        /// Does nothing here; on Android it changes the colour of the text.
        /// </summary>
        public void SetTextColor(Color color) { }
        /// <summary>
        /// Does nothing here; on Android it places the given drawables around the text.
        /// </summary>
        public void SetCompoundDrawablesWithIntrinsicBounds(int left, int top, int right, int bottom) { }

        // The keyboard's action key (search, done, ...) pressed in this field.
        public void OnEditorAction(ImeAction actionCode)
        {
            EditorAction?.Invoke(this, new EditorActionEventArgs(true, actionCode, null));
        }

        internal override void Inflate(Func<string, string> attr)
        {
            base.Inflate(attr);
            text = attr("text") ?? "";
            Hint = attr("hint");
            if (attr("inputType") is string type)
                InputType = type.Split('|').Aggregate(InputTypes.Null, (t, part) => t | part switch
                {
                    "text" => InputTypes.ClassText,
                    "textPassword" => InputTypes.ClassText | InputTypes.TextVariationPassword,
                    "textVisiblePassword" => InputTypes.ClassText | InputTypes.TextVariationVisiblePassword,
                    "textEmailAddress" => InputTypes.ClassText | InputTypes.TextVariationEmailAddress,
                    "textMultiLine" => InputTypes.ClassText | InputTypes.TextFlagMultiLine,
                    "textCapSentences" => InputTypes.ClassText | InputTypes.TextFlagCapSentences,
                    "number" => InputTypes.ClassNumber,
                    "numberDecimal" => InputTypes.ClassNumber | InputTypes.NumberFlagDecimal,
                    "numberPassword" => InputTypes.ClassNumber | InputTypes.NumberVariationPassword,
                    "phone" => InputTypes.ClassPhone,
                    "date" or "datetime" => InputTypes.ClassDatetime,
                    _ => InputTypes.Null
                });
            ImeOptions = attr("imeOptions") switch
            {
                "actionSearch" => ImeAction.Search, "actionDone" => ImeAction.Done, "actionGo" => ImeAction.Go,
                "actionSend" => ImeAction.Send, "actionNext" => ImeAction.Next, _ => ImeAction.Unspecified
            };
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { InputType = InputTypes.ClassText; }
        internal override bool DefaultClickable => true;
        internal override bool FocusableInTouchMode => true;

        public override bool OnTouchEvent(MotionEvent e)
        {
            if (e.Action == MotionEventActions.Down && Enabled && InputType != InputTypes.Null) InputMethodManager.Instance.Shown();
            return base.OnTouchEvent(e);
        }

        internal override void Inflate(Func<string, string> attr)
        {
            base.Inflate(attr);
            if (attr("inputType") == null) InputType = InputTypes.ClassText;
        }
    }

    public class AutoCompleteTextView : EditText
    {
        IListAdapter adapter;

        public AutoCompleteTextView(Context context) : base(context) { }

        public IListAdapter Adapter { get => adapter; set => adapter = value; }
        public event EventHandler<AdapterView.ItemClickEventArgs> ItemClick;

        /// <summary>
        /// The filter flag is ignored here; on Android, true would also filter the drop-down to the
        /// new text.
        /// </summary>
        public void SetText(string text, bool filter) => Text = text;

        // The person picks the item at this position in the drop-down.
        public void PerformItemClick(int position)
        {
            Text = adapter.GetItem(position)?.ToString();
            ItemClick?.Invoke(this, new AdapterView.ItemClickEventArgs(null, null, position, adapter.GetItemId(position)));
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
        internal override bool DefaultClickable => true;
    }

    public class CompoundButton : Button
    {
        bool isChecked;

        public CompoundButton(Context context) : base(context) { }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public virtual bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public virtual void Toggle() => Checked = !Checked;

        public override bool PerformClick()
        {
            // Always returns true here, unlike Android, whose CompoundButton returns whether a
            // click listener handled the click.
            Toggle();
            base.PerformClick();
            return true;
        }

        internal override void Inflate(Func<string, string> attr)
        {
            base.Inflate(attr);
            isChecked = attr("checked") == "true";
        }
    }

    public class CheckBox : CompoundButton { public CheckBox(Context context) : base(context) { } }

    public class ToggleButton : CompoundButton
    {
        public ToggleButton(Context context) : base(context) { }
        public string TextOn { get; set; }
        public string TextOff { get; set; }

        internal override void Inflate(Func<string, string> attr)
        {
            base.Inflate(attr);
            TextOn = attr("textOn");
            TextOff = attr("textOff");
        }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context) { }

        public override bool Checked
        {
            get => base.Checked;
            set
            {
                if (base.Checked == value) return;
                base.Checked = value;
                if (value) Group?.ChildChecked(this);
            }
        }

        RadioGroup Group { get { for (var p = Parent; p != null; p = p.Parent) if (p is RadioGroup g) return g; return null; } }

        public override void Toggle() { if (!Checked) Checked = true; }
    }

    public class RadioGroup : LinearLayout
    {
        int pending;

        public RadioGroup(Context context) : base(context) { }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(int checkedId) { CheckedId = checkedId; }
            public int CheckedId { get; }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;
        public int CheckedRadioButtonId { get; private set; } = -1;

        IEnumerable<RadioButton> Radios(ViewGroup g) => Enumerable.Range(0, g.ChildCount).Select(g.GetChildAt)
            .SelectMany(c => c is RadioButton r ? new[] { r } : c is ViewGroup inner && !(c is RadioGroup) ? Radios(inner) : Enumerable.Empty<RadioButton>());

        public void Check(int id)
        {
            if (id == CheckedRadioButtonId) return;
            if (id == -1) { ClearCheck(); return; }
            var radio = Radios(this).FirstOrDefault(r => r.Id == id);
            if (radio != null) radio.Checked = true;
        }

        public void ClearCheck()
        {
            foreach (var r in Radios(this)) r.Checked = false;
            CheckedRadioButtonId = -1;
            CheckedChange?.Invoke(this, new CheckedChangeEventArgs(-1));
        }

        internal void ChildChecked(RadioButton radio)
        {
            foreach (var r in Radios(this).Where(r => r != radio)) r.Checked = false;
            CheckedRadioButtonId = radio.Id;
            CheckedChange?.Invoke(this, new CheckedChangeEventArgs(radio.Id));
        }

        internal override void Inflate(Func<string, string> attr)
        {
            base.Inflate(attr);
            pending = LayoutInflater.IdOf(attr("checkedButton"));
        }

        internal override void FinishInflate()
        {
            CheckedRadioButtonId = Radios(this).FirstOrDefault(r => r.Checked)?.Id ?? -1;
            if (pending != 0) Check(pending);
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }

        // What the image shows: a drawable (@drawable/name), a URL or a file.
        public string ImageSource { get; set; }

        public void SetImageResource(int resId) => ImageSource = "@drawable/" + ResourceTable.NameOf(resId);

        internal override void Inflate(Func<string, string> attr)
        {
            base.Inflate(attr);
            ImageSource = attr("src") ?? attr("srcCompat");
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { }
        internal override bool DefaultClickable => true;
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
        public int Progress { get; set; }
        public int Max { get; set; } = 100;
        public bool Indeterminate { get; set; } = true;

        internal override void Inflate(Func<string, string> attr)
        {
            base.Inflate(attr);
            Progress = int.TryParse(attr("progress"), out var p) ? p : 0;
            Max = int.TryParse(attr("max"), out var m) ? m : 100;
            Indeterminate = attr("indeterminate") == "true" || attr("progress") == null;
        }
    }

    public interface IAdapter
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public interface IListAdapter : IAdapter { }
    public interface ISpinnerAdapter : IAdapter { }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public virtual View GetDropDownView(int position, View convertView, ViewGroup parent) => GetView(position, convertView, parent);
    }

    public class ArrayAdapter : BaseAdapter
    {
        internal readonly List<object> Items;
        readonly int resource;

        public ArrayAdapter(Context context, int resource, IEnumerable objects)
        {
            Context = context;
            this.resource = resource;
            Items = objects?.Cast<object>().ToList() ?? new List<object>();
        }

        public Context Context { get; }
        public override int Count => Items.Count;
        public override Java.Lang.Object GetItem(int position) => Java.Lang.Object.Wrap(Items[position]);
        public override long GetItemId(int position) => position;

        public static ArrayAdapter CreateFromResource(Context context, int textArrayResId, int textViewResId) =>
            new ArrayAdapter(context, textViewResId, context.Resources.GetStringArray(textArrayResId));

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView ?? LayoutInflater.From(Context).Inflate(resource, parent, false);
            var text = view as TextView
                       ?? throw new InvalidOperationException("ArrayAdapter requires the resource ID to be a TextView");
            text.Text = Items[position]?.ToString();
            return view;
        }
    }

    public class ArrayAdapter<T> : ArrayAdapter
    {
        public ArrayAdapter(Context context, int resource, IList<T> objects) : base(context, resource, objects) { }
        public ArrayAdapter(Context context, int resource, T[] objects) : base(context, resource, objects) { }

        public new T GetItem(int position) => (T)Items[position];
    }

    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context) : base(context) { }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        // The adapter whatever its kind (Spinner's and ListView's typed Adapter).
        public abstract IAdapter RawAdapter { get; }
        public int Count => RawAdapter?.Count ?? 0;
        public int SelectedItemPosition { get; private set; } = -1;

        public void SetSelection(int position)
        {
            if (position == SelectedItemPosition) return;
            SelectedItemPosition = position;
            if (position >= 0 && position < Count)
                ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, null, position, RawAdapter.GetItemId(position)));
        }

        public bool PerformItemClick(View view, int position, long id)
        {
            if (ItemClick == null) return false;
            ItemClick(this, new ItemClickEventArgs(this, view, position, id));
            return true;
        }

        internal virtual void DataChanged()
        {
            if (SelectedItemPosition >= Count) SelectedItemPosition = -1;
            if (SelectedItemPosition < 0 && Count > 0) ActivityThread.Post(() => { if (SelectedItemPosition < 0 && Count > 0) SetSelection(0); });
        }
    }

    public class Spinner : AdapterView
    {
        ISpinnerAdapter adapter;

        public Spinner(Context context) : base(context) { }

        public ISpinnerAdapter Adapter { get => adapter; set { adapter = value; DataChanged(); } }
        public override IAdapter RawAdapter => adapter;

        internal override void Inflate(Func<string, string> attr)
        {
            base.Inflate(attr);
            if (attr("entries") is string entries)
                Adapter = ArrayAdapter.CreateFromResource(Context, ResourceTable.IdOf("array", entries.Substring("@array/".Length)), Android.Resource.Layout.SimpleSpinnerItem);
        }
    }

    public class ListView : AdapterView
    {
        IListAdapter adapter;

        public ListView(Context context) : base(context) { }

        public IListAdapter Adapter { get => adapter; set { adapter = value; DataChanged(); } }
        public override IAdapter RawAdapter => adapter;

        internal override void DataChanged()
        {
            RemoveAllViews();
            // Every row is built at once, with no view to reuse, each time the adapter is set.
            // Android's ListView creates only the rows on screen and recycles them.
            for (int i = 0; i < Count; i++) AddView(adapter.GetView(i, null, this));
        }
    }

    public class Toast : Java.Lang.Object
    {
        readonly string text;
        Toast(string text) { this.text = text; }

        /// <summary>
        /// The duration is ignored in this stub.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
        public static Toast MakeText(Context context, int resId, ToastLength duration) => new Toast(context.GetString(resId));
        /// <summary>
        /// Nothing appears on screen, unlike Android; the text is only passed to
        /// ActivityThread.Record.
        /// </summary>
        public void Show() => ActivityThread.Record("toast", text);
    }
}
