// Stand-in for the Android platform, written for this project: Android.Widget. Widgets keep their state (text, hint,
// checked, selection, adapters) and raise the events the device raises; list views ask their adapter for the rows of
// a visible window and keep them as child views; popups, spinners' drop-downs and toasts register with ActivityHost.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Database;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Java.Lang;

namespace Android.Widget
{
    public enum Orientation { Horizontal = 0, Vertical = 1 }
    /// <summary>
    /// Only the short length exists here, unlike Android, which also defines a long length with the
    /// value 1.
    /// </summary>
    public enum ToastLength { Short = 0 }
    /// <summary>
    /// There is no fling state here, unlike Android, which also defines a fling state with the
    /// value 2.
    /// </summary>
    public enum ScrollState { Idle = 0, TouchScroll = 1 }
    public enum ChoiceMode { None = 0, Single = 1, Multiple = 2, MultipleModal = 3 }

    public enum ListPopupWindowInputMethodMode { Needed = 1 }
    public enum LayoutRules { LeftOf = 0, RightOf = 1, Above = 2, Below = 3, AlignBaseline = 4, AlignLeft = 5, AlignTop = 6, AlignRight = 7, AlignBottom = 8, AlignParentLeft = 9, AlignParentTop = 10, AlignParentRight = 11, AlignParentBottom = 12, CenterInParent = 13, CenterHorizontal = 14, CenterVertical = 15, StartOf = 16, EndOf = 17, AlignStart = 18, AlignEnd = 19, AlignParentStart = 20, AlignParentEnd = 21 }

    internal static class A
    {
        public static string Get(IAttributeSet a, string name) => XmlAttributeSet.Text(a?.GetAttributeValue(XmlAttributeSet.AndroidNs, name));
        public static GravityFlags Gravity(string s) => s == null ? GravityFlags.NoGravity : s.Split('|').Aggregate(GravityFlags.NoGravity, (g, p) =>
        {
            switch (p.Trim())
            {
                case "center": return g | GravityFlags.Center; case "center_vertical": return g | GravityFlags.CenterVertical; case "center_horizontal": return g | GravityFlags.CenterHorizontal;
                case "left": return g | GravityFlags.Left; case "right": return g | GravityFlags.Right; case "start": return g | GravityFlags.Start; case "end": return g | GravityFlags.End;
                case "top": return g | GravityFlags.Top; case "bottom": return g | GravityFlags.Bottom; case "fill": return g | GravityFlags.Fill; default: return g;
            }
        });
    }

    // ---------------------------------------------------------------- layouts
    public class FrameLayout : ViewGroup
    {
        public new class LayoutParams : MarginLayoutParams
        {
            public GravityFlags Gravity = (GravityFlags)(-1);
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { if (source is LayoutParams f) Gravity = f.Gravity; }
            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs) { var g = A.Get(attrs, "layout_gravity"); if (g != null) Gravity = A.Gravity(g); }
        }
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected FrameLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(Context, attrs);
        protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) => new LayoutParams(p);
        protected override bool CheckLayoutParams(ViewGroup.LayoutParams p) => p is LayoutParams;
    }

    public class LinearLayout : ViewGroup
    {
        public new class LayoutParams : MarginLayoutParams
        {
            public float Weight; public GravityFlags Gravity = (GravityFlags)(-1);
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, float weight) : base(width, height) { Weight = weight; }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { if (source is LayoutParams l) { Weight = l.Weight; Gravity = l.Gravity; } }
            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs)
            {
                float.TryParse(A.Get(attrs, "layout_weight"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out Weight);
                var g = A.Get(attrs, "layout_gravity"); if (g != null) Gravity = A.Gravity(g);
            }
        }
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Init(attrs); }
        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { Init(attrs); }
        protected LinearLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        void Init(IAttributeSet a)
        {
            // If weightSum is absent, WeightSum stays 0 in this stub. Android instead reports -1,
            // meaning the sum is taken from the children's weights.
            if (A.Get(a, "orientation") == "vertical") Orientation = Orientation.Vertical;
            Gravity = A.Gravity(A.Get(a, "gravity"));
            float.TryParse(A.Get(a, "weightSum"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var ws); WeightSum = ws;
        }
        /// <summary>Vertically with no height limit: its padding and its shown children's heights.</summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
            // Children are measured only for a vertical layout with an unspecified height, and
            // then only their heights are summed. Unlike Android, no weights, margins or
            // horizontal arrangement are applied, so other modes keep the base measurement.
            if (Orientation != Orientation.Vertical || MeasureSpec.GetMode(heightMeasureSpec) != MeasureSpecMode.Unspecified) return;
            int h = PaddingTop + PaddingBottom;
            for (int i = 0; i < ChildCount; i++)
            {
                var c = GetChildAt(i);
                if (c.Visibility == ViewStates.Gone) continue;
                c.Measure(widthMeasureSpec, heightMeasureSpec);
                h += c.MeasuredHeight;
            }
            SetMeasuredDimension(MeasuredWidth, System.Math.Max(MeasuredHeight, h));
        }
        public Orientation Orientation { get; set; }
        public float WeightSum { get; set; }
        public GravityFlags Gravity { get; set; }
        public void SetGravity(GravityFlags gravity) => Gravity = gravity;
        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => Orientation == Orientation.Horizontal ? new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent) : new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(Context, attrs);
        protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) => new LayoutParams(p);
        protected override bool CheckLayoutParams(ViewGroup.LayoutParams p) => p is LayoutParams;
    }

    public class RelativeLayout : ViewGroup
    {
        public const int True = -1;
        public new class LayoutParams : MarginLayoutParams
        {
            readonly int[] _rules = new int[22];
            public bool AlignWithParent;
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { if (source is LayoutParams r) Array.Copy(r._rules, _rules, 22); }
            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs)
            {
                foreach (LayoutRules rule in Enum.GetValues(typeof(LayoutRules)))
                {
                    var n = "layout_" + char.ToLowerInvariant(rule.ToString()[0]) + rule.ToString().Substring(1);
                    if (rule == LayoutRules.LeftOf) n = "layout_toLeftOf"; else if (rule == LayoutRules.RightOf) n = "layout_toRightOf"; else if (rule == LayoutRules.StartOf) n = "layout_toStartOf"; else if (rule == LayoutRules.EndOf) n = "layout_toEndOf";
                    var v = attrs?.GetAttributeValue(XmlAttributeSet.AndroidNs, n);
                    if (v == "true") _rules[(int)rule] = True; else if (v != null && v.StartsWith("@")) _rules[(int)rule] = ResourceIdManager.Resolve(v);
                }
            }
            public void AddRule(LayoutRules verb) => _rules[(int)verb] = True;
            public void RemoveRule(LayoutRules verb) => _rules[(int)verb] = 0;
        }
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { Gravity = A.Gravity(A.Get(attrs, "gravity")); }
        public GravityFlags Gravity { get; set; }
        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(Context, attrs);
        protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) => new LayoutParams(p);
        protected override bool CheckLayoutParams(ViewGroup.LayoutParams p) => p is LayoutParams;
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { FillViewport = A.Get(attrs, "fillViewport") == "true"; }
        public bool FillViewport { get; set; }
        /// <summary>
        /// This jumps straight to the target offset. Android animates the scroll.
        /// </summary>
        public void SmoothScrollTo(int x, int y) => ScrollTo(x, y);
        /// <summary>
        /// This reports scrollable in either direction whenever there is a child. Android checks
        /// the direction against the current offset and the scroll range.
        /// </summary>
        public override bool CanScrollVertically(int direction) => ChildCount > 0;
    }
    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context) : base(context) { }
        public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected HorizontalScrollView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public bool FullScroll(FocusSearchDirection direction) { ScrollTo(direction == FocusSearchDirection.Left ? 0 : System.Math.Max(0, (GetChildAt(0)?.Width ?? 0) - Width), 0); return true; }
        /// <summary>
        /// This reports scrollable in either direction whenever there is a child. Android checks
        /// the direction against the current offset and the scroll range.
        /// </summary>
        public override bool CanScrollHorizontally(int direction) => ChildCount > 0;
    }

    // ---------------------------------------------------------------- text
    public class TextView : View
    {
        public interface IOnEditorActionListener : IJavaObject { bool OnEditorAction(TextView v, [GeneratedEnum] ImeAction actionId, KeyEvent e); }
        public enum BufferType { Normal = 0 }
        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, ImeAction actionId, KeyEvent e) { Handled = handled; ActionId = actionId; Event = e; }
            public bool Handled { get; set; } public ImeAction ActionId { get; } public KeyEvent Event { get; }
        }
        string _text = "", _hint, _error;
        readonly List<ITextWatcher> _watchers = new List<ITextWatcher>();
        IOnEditorActionListener _editorListener;
        ColorStateList _textColors = ColorStateList.ValueOf(new Color(unchecked((int)0xDE000000))), _hintColors = ColorStateList.ValueOf(new Color(unchecked((int)0x61000000)));
        TextViewEditable _editable;
        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Init(attrs); }
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { Init(attrs); }
        protected TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        void Init(IAttributeSet a)
        {
            if (a == null) return;
            _text = A.Get(a, "text") ?? ""; _hint = A.Get(a, "hint");
            Gravity = A.Gravity(A.Get(a, "gravity"));
            var c = A.Get(a, "textColor"); if (c != null && c.StartsWith("#")) _textColors = ColorStateList.ValueOf(Color.ParseColor(c));
            var s = A.Get(a, "textSize"); if (s != null) TextSizePx = ResourceIdManager.ParseDimension(s, Resources.DisplayMetrics.Density, Resources.DisplayMetrics.ScaledDensity);
            if (int.TryParse(A.Get(a, "maxLines"), out var ml)) MaxLines = ml;
            if (A.Get(a, "singleLine") == "true") { MaxLines = 1; }
            var it = A.Get(a, "inputType"); if (it != null) InputType = InputTypesParser.Parse(it);
            var ime = A.Get(a, "imeOptions"); if (ime != null && System.Enum.TryParse<ImeAction>("action" == ime.Substring(0, System.Math.Min(6, ime.Length)) ? ime.Substring(6) : ime, true, out var ia)) ImeOptions = ia;
            var ts = A.Get(a, "textStyle"); if (ts != null) Typeface = Typeface.DefaultFromStyle(ts.Contains("bold") && ts.Contains("italic") ? TypefaceStyle.BoldItalic : ts.Contains("bold") ? TypefaceStyle.Bold : ts.Contains("italic") ? TypefaceStyle.Italic : TypefaceStyle.Normal);
        }
        /// <summary>The text; setting it tells the text watchers (before, on, after) like the device.</summary>
        public virtual string Text { get => _text; set => SetText(value, BufferType.Normal); }
        public Java.Lang.ICharSequence TextFormatted { get => _editable ?? (ICharSequence)new Java.Lang.String(_text); set => SetText(value?.ToString(), BufferType.Normal); }
        public void SetText(string text) => SetText(text, BufferType.Normal);
        public void SetText(int resid) => SetText(Context.GetString(resid), BufferType.Normal);
        public void SetText(Java.Lang.ICharSequence text, BufferType type) => SetText(text?.ToString(), type);
        public void SetText(char[] text, int start, int len) => SetText(new string(text, start, len), BufferType.Normal);
        public virtual void SetText(string text, BufferType type) => ReplaceText(0, _text.Length, text ?? "");
        public void Append(string text) => ReplaceText(_text.Length, _text.Length, text ?? "");
        internal void ReplaceText(int start, int end, string insert)
        {
            var old = _text; var before = end - start;
            foreach (var w in _watchers.ToList()) w.BeforeTextChanged(new Java.Lang.String(old), start, before, insert.Length);
            _text = old.Substring(0, start) + insert + old.Substring(end);
            SelectionStart = SelectionEnd = start + insert.Length;
            var cs = TextFormatted;
            foreach (var w in _watchers.ToList()) w.OnTextChanged(cs, start, before, insert.Length);
            OnTextChanged(cs, start, before, insert.Length);
            foreach (var w in _watchers.ToList()) w.AfterTextChanged(EditableText);
            RequestLayout();
        }
        protected virtual void OnTextChanged(Java.Lang.ICharSequence text, int start, int lengthBefore, int lengthAfter) { }
        public IEditable EditableText => _editable ?? (_editable = new TextViewEditable(this));
        internal string RawText => _text;
        public int SelectionStart { get; private set; }
        public int SelectionEnd { get; private set; }
        internal void Select(int start, int end) { SelectionStart = System.Math.Max(0, System.Math.Min(start, _text.Length)); SelectionEnd = System.Math.Max(0, System.Math.Min(end, _text.Length)); }
        public virtual string Hint { get => _hint; set { _hint = value; RequestLayout(); } }
        public Java.Lang.ICharSequence HintFormatted { get => _hint == null ? null : new Java.Lang.String(_hint); set => Hint = value?.ToString(); }
        public void AddTextChangedListener(ITextWatcher watcher) { if (watcher != null) _watchers.Add(watcher); }
        public void RemoveTextChangedListener(ITextWatcher watcher) => _watchers.Remove(watcher);
        public event EventHandler<TextChangedEventArgs> BeforeTextChanged { add => _watchers.Add(new WatcherRelay(this, before: value)); remove => _watchers.RemoveAll(w => w is WatcherRelay r && r.Before == value); }
        public event EventHandler<TextChangedEventArgs> TextChanged { add => _watchers.Add(new WatcherRelay(this, on: value)); remove => _watchers.RemoveAll(w => w is WatcherRelay r && r.On == value); }
        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged { add => _watchers.Add(new WatcherRelay(this, after: value)); remove => _watchers.RemoveAll(w => w is WatcherRelay r && r.After == value); }
        sealed class WatcherRelay : Java.Lang.Object, ITextWatcher
        {
            readonly TextView _v; public readonly EventHandler<TextChangedEventArgs> Before, On; public readonly EventHandler<AfterTextChangedEventArgs> After;
            public WatcherRelay(TextView v, EventHandler<TextChangedEventArgs> before = null, EventHandler<TextChangedEventArgs> on = null, EventHandler<AfterTextChangedEventArgs> after = null) { _v = v; Before = before; On = on; After = after; }
            public void BeforeTextChanged(ICharSequence s, int start, int count, int after) => Before?.Invoke(_v, new TextChangedEventArgs(s, start, count, after));
            public void OnTextChanged(ICharSequence s, int start, int before, int count) => On?.Invoke(_v, new TextChangedEventArgs(s, start, before, count));
            public void AfterTextChanged(IEditable s) => After?.Invoke(_v, new AfterTextChangedEventArgs(s));
        }
        public event EventHandler<EditorActionEventArgs> EditorAction;
        public void SetOnEditorActionListener(IOnEditorActionListener l) => _editorListener = l;
        /// <summary>The keyboard's action key (Done, Go, Search, Next…), as the IME sends it.</summary>
        public virtual void OnEditorAction([GeneratedEnum] ImeAction actionCode)
        {
            if (_editorListener != null && _editorListener.OnEditorAction(this, actionCode, null)) return;
            if (EditorAction != null) { var a = new EditorActionEventArgs(true, actionCode, null); EditorAction(this, a); if (a.Handled) return; }
            if (actionCode == ImeAction.Next) FocusSearch(FocusSearchDirection.Forward)?.RequestFocus();
            else if (actionCode == ImeAction.Done) InputMethodManager.Instance.HideSoftInputFromWindow(WindowToken, HideSoftInputFlags.None);
        }
        public InputTypes InputType { get; set; } = InputTypes.ClassText;
        public ImeAction ImeOptions { get; set; }
        public IKeyListener KeyListener { get; set; }
        IInputFilter[] _filters = new IInputFilter[0];
        public void SetFilters(IInputFilter[] filters) => _filters = filters ?? new IInputFilter[0];
        public IInputFilter[] GetFilters() => _filters;
        public string Error { get => _error; set => SetError(value); }
        public void SetError(string error) => SetError(error == null ? null : new Java.Lang.String(error), null);
        /// <summary>
        /// The icon is ignored and no error popup is drawn. Android shows the message in a popup
        /// beside the field while it has focus.
        /// </summary>
        public virtual void SetError(Java.Lang.ICharSequence error, Drawable icon) { _error = error?.ToString(); if (_error != null) RequestFocus(); }
        public void SetTextColor(Color color) => _textColors = ColorStateList.ValueOf(color);
        public void SetTextColor(ColorStateList colors) => _textColors = colors ?? throw new NullPointerException();
        public ColorStateList TextColors => _textColors;
        public int CurrentTextColor => _textColors.DefaultColor;
        public int CurrentHintTextColor => _hintColors.DefaultColor;
        internal float TextSizePx = 14;
        /// <summary>With no height limit: one line of text and the padding.</summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
            // The height counts a single line of 1.2 × the text size, whatever the text, wrapping
            // or MaxLines. Android measures every laid-out line of the text.
            if (MeasureSpec.GetMode(heightMeasureSpec) == MeasureSpecMode.Unspecified) SetMeasuredDimension(MeasuredWidth, System.Math.Max(MeasuredHeight, PaddingTop + PaddingBottom + (int)System.Math.Ceiling(TextSizePx * 1.2f)));
        }
        /// <summary>Text size in pixels (set in sp, like the device).</summary>
        public float TextSize { get => TextSizePx; set => SetTextSize(ComplexUnitType.Sp, value); }
        public virtual void SetTextSize(ComplexUnitType unit, float size) { TextSizePx = TypedValue.ApplyDimension(unit, size, Resources.DisplayMetrics); Paint.TextSize = TextSizePx; RequestLayout(); }
        TextPaint _paint;
        public TextPaint Paint => _paint ?? (_paint = new TextPaint { TextSize = TextSizePx });
        public Typeface Typeface { get; set; } = Typeface.Default;
        public void SetTypeface(Typeface tf, TypefaceStyle style) => Typeface = Typeface.Create(tf, style);
        public GravityFlags Gravity { get; set; }
        public int MaxLines { get; set; } = int.MaxValue;
        public void SetMaxLines(int maxLines) => MaxLines = maxLines;
        public void SetSingleLine() => SetSingleLine(true);
        public void SetSingleLine(bool singleLine) { if (singleLine) MaxLines = 1; else if (MaxLines == 1) MaxLines = int.MaxValue; }
        /// <summary>
        /// The requested height is ignored. Android fixes the view's height to the given pixels.
        /// </summary>
        public void SetHeight(int px) { }
        /// <summary>
        /// The flag is ignored. Android uses it to add or drop the font's extra top and bottom
        /// padding.
        /// </summary>
        public void SetIncludeFontPadding(bool includepad) { }
        /// <summary>
        /// This does nothing. Android shows or hides the cursor of an editable field.
        /// </summary>
        public void SetCursorVisible(bool visible) { }
        public void SetSelectAllOnFocus(bool selectAllOnFocus) => SelectAllOnFocus = selectAllOnFocus;
        internal bool SelectAllOnFocus;
        public bool ShowSoftInputOnFocus { get; set; } = true;
        public TextUtils.TruncateAt Ellipsize { get; set; }
        public int CompoundPaddingRight => PaddingRight;
        /// <summary>
        /// This does nothing. Android removes the input method's composing span from the text.
        /// </summary>
        public void ClearComposingText() { }
        /// <summary>
        /// The line height is taken as 1.2 × the text size. Android derives it from the font
        /// metrics and line spacing.
        /// </summary>
        public int LineHeight => (int)(TextSizePx * 1.2f);
        public int GetLineBounds(int line, Rect bounds) { bounds?.Set(PaddingLeft, PaddingTop + line * LineHeight, Width - PaddingRight, PaddingTop + (line + 1) * LineHeight); return PaddingTop + (line + 1) * LineHeight - (int)Paint.Descent(); }
        public override bool OnCheckIsTextEditor() => false;
        protected override void OnFocusChanged(bool gainFocus, [GeneratedEnum] FocusSearchDirection direction, Rect previouslyFocusedRect)
        {
            if (gainFocus && SelectAllOnFocus) Select(0, _text.Length);
            base.OnFocusChanged(gainFocus, direction, previouslyFocusedRect);
        }
        public override string ToString() => base.ToString() + " \"" + _text + "\"";
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(ICharSequence text, int start, int beforeCount, int afterCount) { Text = text; Start = start; BeforeCount = beforeCount; AfterCount = afterCount; }
        public IEnumerable<char> Text { get; } public int Start { get; } public int BeforeCount { get; } public int AfterCount { get; }
    }
    public class AfterTextChangedEventArgs : EventArgs { public AfterTextChangedEventArgs(IEditable e) { Editable = e; } public IEditable Editable { get; } }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { Init(); }
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { Init(); }
        public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Init(); }
        protected EditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { Init(); }
        void Init() { FocusableInTouchMode = true; Clickable = true; LongClickable = true; }
        public void SetSelection(int index) => Select(index, index);
        public void SetSelection(int start, int stop) => Select(start, stop);
        public override bool OnCheckIsTextEditor() => true;
        protected override void OnFocusChanged(bool gainFocus, [GeneratedEnum] FocusSearchDirection direction, Rect previouslyFocusedRect)
        {
            base.OnFocusChanged(gainFocus, direction, previouslyFocusedRect);
            if (gainFocus && ShowSoftInputOnFocus) InputMethodManager.Instance.ShowSoftInput(this, ShowFlags.Implicit);
        }
        /// <summary>Host helper: typing replaces the text through the input filters (a keyboard types into the focused field).</summary>
        public void TypeText(string text)
        {
            if (!Enabled) return;
            RequestFocus();
            ICharSequence cs = new Java.Lang.String(text ?? "");
            foreach (var f in GetFilters()) cs = f.Filter(cs, 0, cs.Length(), new SpannedString(""), 0, 0) ?? cs;
            Text = cs.ToString();
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { Clickable = true; Focusable = true; }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { Clickable = true; Focusable = true; }
        public Button(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Clickable = true; Focusable = true; }
        protected Button(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { Clickable = true; }
    }

    public interface ICheckable : IJavaObject { bool Checked { get; set; } }

    public abstract class CompoundButton : Button, ICheckable
    {
        public interface IOnCheckedChangeListener : IJavaObject { void OnCheckedChanged(CompoundButton buttonView, bool isChecked); }
        public class CheckedChangeEventArgs : EventArgs { public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; } public bool IsChecked { get; } }
        bool _checked, _broadcasting; IOnCheckedChangeListener _listener;
        protected CompoundButton(Context context) : base(context) { }
        protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { _checked = A.Get(attrs, "checked") == "true"; }
        protected CompoundButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { _checked = A.Get(attrs, "checked") == "true"; }
        protected CompoundButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        /// <summary>Checked state; a change tells the listener and the CheckedChange handlers.</summary>
        public virtual bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value) return;
                _checked = value; RefreshDrawableState();
                if (_broadcasting) return;
                _broadcasting = true;
                try { _listener?.OnCheckedChanged(this, value); CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value)); }
                finally { _broadcasting = false; }
            }
        }
        public virtual void Toggle() => Checked = !Checked;
        public override bool PerformClick() { Toggle(); return base.PerformClick(); }
        public void SetOnCheckedChangeListener(IOnCheckedChangeListener listener) => _listener = listener;
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;
        public Drawable ButtonDrawable { get; private set; }
        public void SetButtonDrawable(int resId) => ButtonDrawable = resId == 0 ? null : Resources.GetDrawable(resId);
    }
    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public CheckBox(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected CheckBox(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context) { }
        public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public override void Toggle() { if (!Checked) base.Toggle(); }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context) { }
        public Switch(Context context, IAttributeSet attrs) : base(context, attrs) { TextOn = A.Get(attrs, "textOn"); TextOff = A.Get(attrs, "textOff"); }
        protected Switch(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public string TextOn { get; set; } public string TextOff { get; set; }
    }
    public class RadioGroup : LinearLayout
    {
        public class CheckedChangeEventArgs : EventArgs { public CheckedChangeEventArgs(int id) { CheckedId = id; } public int CheckedId { get; } }
        public RadioGroup(Context context) : base(context) { Orientation = Orientation.Vertical; }
        public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public int CheckedRadioButtonId { get; private set; } = -1;
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;
        public override void AddView(View child, int index, ViewGroup.LayoutParams @params)
        {
            base.AddView(child, index, @params);
            if (child is RadioButton rb) { if (rb.Id == -1) rb.Id = GenerateViewId(); rb.CheckedChange += (s, e) => { if (e.IsChecked) Check(rb.Id); }; if (rb.Checked) Check(rb.Id); }
        }
        public void Check(int id)
        {
            if (id == CheckedRadioButtonId) return;
            CheckedRadioButtonId = id;
            for (int i = 0; i < ChildCount; i++) if (GetChildAt(i) is RadioButton r) r.Checked = r.Id == id;
            CheckedChange?.Invoke(this, new CheckedChangeEventArgs(id));
        }
    }
    public class CheckedTextView : TextView, ICheckable
    {
        public CheckedTextView(Context context) : base(context) { }
        public CheckedTextView(Context context, IAttributeSet attrs) : base(context, attrs) { Checked = A.Get(attrs, "checked") == "true"; }
        public virtual bool Checked { get; set; }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { var s = attrs?.GetAttributeValue(XmlAttributeSet.AndroidNs, "src") ?? attrs?.GetAttributeValue(null, "srcCompat"); if (s != null) Drawable = s.StartsWith("#") ? new ColorDrawable(Color.ParseColor(s)) : new BitmapDrawable { Name = s }; }
        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs) { }
        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context, attrs) { }
        protected ImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public Drawable Drawable { get; private set; }
        public virtual void SetImageDrawable(Drawable drawable) { Drawable = drawable; Invalidate(); }
        public virtual void SetImageResource(int resId) => SetImageDrawable(resId == 0 ? null : Resources.GetDrawable(resId));
    }
    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { Clickable = true; Focusable = true; }
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { Clickable = true; Focusable = true; }
        protected ImageButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { Clickable = true; }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        int _progress;
        public virtual int Progress { get => _progress; set { var v = System.Math.Max(0, System.Math.Min(Max, value)); if (v == _progress) return; _progress = v; OnProgressChanged(); } }
        internal virtual void OnProgressChanged() { }
        /// <summary>
        /// Lowering Max does not pull the current progress down to the new maximum. Android clamps
        /// the progress when the maximum is set below it.
        /// </summary>
        public int Max { get; set; } = 100;
    }
    public class SeekBar : ProgressBar
    {
        public class ProgressChangedEventArgs : EventArgs { public ProgressChangedEventArgs(SeekBar s, int p, bool u) { SeekBar = s; Progress = p; FromUser = u; } public SeekBar SeekBar { get; } public int Progress { get; } public bool FromUser { get; } }
        public SeekBar(Context context) : base(context) { }
        public SeekBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
        internal override void OnProgressChanged() { ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, Progress, false)); }
    }
    public class RatingBar : ProgressBar
    {
        public class RatingBarChangeEventArgs : EventArgs { public RatingBarChangeEventArgs(RatingBar b, float r, bool u) { RatingBar = b; Rating = r; FromUser = u; } public RatingBar RatingBar { get; } public float Rating { get; } public bool FromUser { get; } }
        public RatingBar(Context context) : base(context) { }
        public RatingBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        float _rating;
        public float Rating { get => _rating; set { _rating = value; RatingBarChange?.Invoke(this, new RatingBarChangeEventArgs(this, value, false)); } }
        public event EventHandler<RatingBarChangeEventArgs> RatingBarChange;
    }

    // ---------------------------------------------------------------- adapters
    public interface IAdapter : IJavaObject
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        int GetItemViewType(int position);
        View GetView(int position, View convertView, ViewGroup parent);
        bool HasStableIds { get; }
        bool IsEmpty { get; }
        int ViewTypeCount { get; }
        void RegisterDataSetObserver(DataSetObserver observer);
        void UnregisterDataSetObserver(DataSetObserver observer);
    }
    public interface IListAdapter : IAdapter { bool AreAllItemsEnabled(); bool IsEnabled(int position); }
    public interface ISpinnerAdapter : IAdapter { View GetDropDownView(int position, View convertView, ViewGroup parent); }
    public interface IFilterable : IJavaObject { Filter Filter { get; } }
    public interface ISectionIndexer : IJavaObject { int GetPositionForSection(int sectionIndex); int GetSectionForPosition(int position); Java.Lang.Object[] GetSections(); }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        readonly List<DataSetObserver> _observers = new List<DataSetObserver>();
        protected BaseAdapter() { }
        protected BaseAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public virtual View GetDropDownView(int position, View convertView, ViewGroup parent) => GetView(position, convertView, parent);
        public virtual int GetItemViewType(int position) => 0;
        public virtual int ViewTypeCount => 1;
        public virtual bool HasStableIds => false;
        public virtual bool IsEmpty => Count == 0;
        public virtual bool AreAllItemsEnabled() => true;
        public virtual bool IsEnabled(int position) => true;
        public virtual void RegisterDataSetObserver(DataSetObserver observer) { if (observer != null && !_observers.Contains(observer)) _observers.Add(observer); }
        public virtual void UnregisterDataSetObserver(DataSetObserver observer) => _observers.Remove(observer);
        public virtual void NotifyDataSetChanged() { foreach (var o in _observers.ToList()) o.OnChanged(); }
        public virtual void NotifyDataSetInvalidated() { foreach (var o in _observers.ToList()) o.OnInvalidated(); }
    }
    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
        public override Java.Lang.Object GetItem(int position) => JavaConvert.ToJavaObject(this[position]);
    }

    public class ArrayAdapter : BaseAdapter, IFilterable
    {
        protected readonly List<object> Items;
        readonly int _resource, _textViewId; int _dropDownResource;
        bool _notifyOnChange = true;
        public ArrayAdapter(Context context, int resource, System.Collections.IList objects) : this(context, resource, 0, objects) { }
        public ArrayAdapter(Context context, int resource, int textViewResourceId, System.Collections.IList objects)
        { Context = context; _resource = _dropDownResource = resource; _textViewId = textViewResourceId; Items = objects.Cast<object>().ToList(); }
        protected ArrayAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { Items = new List<object>(); }
        public Context Context { get; }
        public override int Count => Items.Count;
        public override Java.Lang.Object GetItem(int position) => JavaConvert.ToJavaObject(Items[position]);
        public override long GetItemId(int position) => position;
        public void SetDropDownViewResource(int resource) => _dropDownResource = resource;
        protected void Changed() { if (_notifyOnChange) NotifyDataSetChanged(); }
        public virtual void Clear() { Items.Clear(); Changed(); }
        public override View GetView(int position, View convertView, ViewGroup parent) => CreateView(position, convertView, parent, _resource);
        public override View GetDropDownView(int position, View convertView, ViewGroup parent) => CreateView(position, convertView, parent, _dropDownResource);
        View CreateView(int position, View convertView, ViewGroup parent, int resource)
        {
            var view = convertView ?? LayoutInflater.From(Context).Inflate(resource, parent, false);
            var text = _textViewId == 0 ? view as TextView ?? view.FindViewById<TextView>(Android.Resource.Id.Text1) : view.FindViewById<TextView>(_textViewId);
            if (text == null) throw new IllegalStateException("ArrayAdapter requires the resource ID to be a TextView");
            text.Text = Items[position]?.ToString();
            return view;
        }
        Filter _filter;
        public virtual Filter Filter => _filter ?? (_filter = new ArrayFilter(this));
        sealed class ArrayFilter : Filter
        {
            readonly ArrayAdapter _a; List<object> _all;
            public ArrayFilter(ArrayAdapter a) { _a = a; }
            protected override FilterResults PerformFiltering(ICharSequence constraint)
            {
                _all = _all ?? _a.Items.ToList();
                var c = constraint?.ToString().ToLowerInvariant();
                var list = string.IsNullOrEmpty(c) ? _all.ToList() : _all.Where(i => (i?.ToString() ?? "").ToLowerInvariant().Split(' ').Any(w => w.StartsWith(c)) || (i?.ToString() ?? "").ToLowerInvariant().StartsWith(c)).ToList();
                return new FilterResults { Values = new JavaObjectBox(list), Count = list.Count };
            }
            protected override void PublishResults(ICharSequence constraint, FilterResults results)
            {
                _a.Items.Clear(); _a.Items.AddRange((List<object>)((JavaObjectBox)results.Values).Value);
                if (results.Count > 0) _a.NotifyDataSetChanged(); else _a.NotifyDataSetInvalidated();
            }
        }
    }
    public class ArrayAdapter<T> : ArrayAdapter
    {
        public ArrayAdapter(Context context, int resource, IList<T> objects) : base(context, resource, objects.ToList()) { }
        public ArrayAdapter(Context context, int resource, T[] objects) : base(context, resource, objects.ToList()) { }
        protected ArrayAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public new T GetItem(int position) => (T)Items[position];
        public virtual void Add(T item) { Items.Add(item); Changed(); }
    }

    public abstract class Filter : Java.Lang.Object
    {
        public interface IFilterListener : IJavaObject { void OnFilterComplete(int count); }
        protected Filter() { }
        protected Filter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        protected abstract FilterResults PerformFiltering(ICharSequence constraint);
        protected abstract void PublishResults(ICharSequence constraint, FilterResults results);
        public virtual ICharSequence ConvertResultToStringFormatted(Java.Lang.Object resultValue) => resultValue == null ? new Java.Lang.String("") : new Java.Lang.String(resultValue.ToString());
        int _generation;
        /// <summary>Filters off the UI thread and publishes on it; a newer request supersedes an older one (as on the device).</summary>
        public void InvokeFilter(ICharSequence constraint, IFilterListener listener)
        {
            var gen = System.Threading.Interlocked.Increment(ref _generation);
            Task.Run(() =>
            {
                FilterResults r;
                try { r = PerformFiltering(constraint); }
                catch (System.Exception e) { Log.Warn("Filter", "An exception occured during performFiltering()! " + e); r = null; }
                Looper.MainLooper.Post(() =>
                {
                    if (gen != _generation) return;
                    var results = r ?? new FilterResults();
                    PublishResults(constraint, results);
                    listener?.OnFilterComplete(results.Count);
                });
            });
        }
        public void InvokeFilter(ICharSequence constraint) => InvokeFilter(constraint, null);
    }
    public class FilterResults : Java.Lang.Object { public int Count; public Java.Lang.Object Values; public FilterResults() { } }

    // ---------------------------------------------------------------- adapter views
    public abstract class AdapterView : ViewGroup
    {
        public const int InvalidPosition = -1;
        public const long InvalidRowId = long.MinValue;
        public interface IOnItemClickListener : IJavaObject { void OnItemClick(AdapterView parent, View view, int position, long id); }
        public interface IOnItemLongClickListener : IJavaObject { bool OnItemLongClick(AdapterView parent, View view, int position, long id); }
        public interface IOnItemSelectedListener : IJavaObject { void OnItemSelected(AdapterView parent, View view, int position, long id); void OnNothingSelected(AdapterView parent); }
        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; } public View View { get; } public int Position { get; } public long Id { get; }
        }
        public class ItemLongClickEventArgs : ItemClickEventArgs { public ItemLongClickEventArgs(bool handled, AdapterView p, View v, int pos, long id) : base(p, v, pos, id) { Handled = handled; } public bool Handled { get; set; } }
        public class ItemSelectedEventArgs : ItemClickEventArgs { public ItemSelectedEventArgs(AdapterView p, View v, int pos, long id) : base(p, v, pos, id) { } }
        public class NothingSelectedEventArgs : EventArgs { public NothingSelectedEventArgs(AdapterView p) { Parent = p; } public AdapterView Parent { get; } }
        protected AdapterView(Context context) : base(context) { }
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected AdapterView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        internal abstract IAdapter RawAdapter { get; }
        public IOnItemClickListener OnItemClickListener { get; set; }
        public IOnItemLongClickListener OnItemLongClickListener { get; set; }
        public IOnItemSelectedListener OnItemSelectedListener { get; set; }
        public void SetOnItemClickListener(IOnItemClickListener l) => OnItemClickListener = l;
        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;
        public event EventHandler<NothingSelectedEventArgs> NothingSelected;
        public int Count => RawAdapter?.Count ?? 0;
        public View EmptyView { get; set; }
        public Java.Lang.Object GetItemAtPosition(int position) => position < 0 || RawAdapter == null || position >= RawAdapter.Count ? null : RawAdapter.GetItem(position);
        public long GetItemIdAtPosition(int position) => position < 0 || RawAdapter == null || position >= RawAdapter.Count ? InvalidRowId : RawAdapter.GetItemId(position);
        public virtual int FirstVisiblePosition { get; protected set; }
        public virtual int LastVisiblePosition => FirstVisiblePosition + ChildCount - 1;
        public int GetPositionForView(View view) { for (var v = view; v != null; v = v.Parent as View) if (v.Parent == this) { var i = IndexOfChild(v); return i < 0 ? InvalidPosition : FirstVisiblePosition + i; } return InvalidPosition; }
        int _selected = InvalidPosition;
        public virtual int SelectedItemPosition => _selected;
        public View SelectedView => _selected < FirstVisiblePosition ? null : GetChildAt(_selected - FirstVisiblePosition);
        public abstract void SetSelection(int position);
        internal void SetSelectedPosition(int position, bool notify)
        {
            if (position == _selected) return;
            _selected = position;
            if (!notify) return;
            if (position >= 0) { var v = SelectedView; OnItemSelectedListener?.OnItemSelected(this, v, position, GetItemIdAtPosition(position)); ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, v, position, GetItemIdAtPosition(position))); }
            else { OnItemSelectedListener?.OnNothingSelected(this); NothingSelected?.Invoke(this, new NothingSelectedEventArgs(this)); }
        }
        /// <summary>A tap on a row: the item-click listener and handlers (the host picks rows through this).</summary>
        public virtual bool PerformItemClick(View view, int position, long id)
        {
            bool handled = false;
            if (OnItemClickListener != null) { OnItemClickListener.OnItemClick(this, view, position, id); handled = true; }
            if (ItemClick != null) { ItemClick(this, new ItemClickEventArgs(this, view, position, id)); handled = true; }
            return handled;
        }
        /// <summary>What a context menu shown for a row is about.</summary>
        public class AdapterContextMenuInfo : Java.Lang.Object, IContextMenuContextMenuInfo
        {
            public AdapterContextMenuInfo(View targetView, int position, long id) { TargetView = targetView; Position = position; Id = id; }
            public View TargetView { get; }
            public int Position { get; }
            public long Id { get; }
        }
        /// <summary>A long press on a row.</summary>
        public virtual bool PerformItemLongClick(View view, int position, long id)
        {
            bool handled = OnItemLongClickListener?.OnItemLongClick(this, view, position, id) == true;
            if (!handled && ItemLongClick != null) { var a = new ItemLongClickEventArgs(true, this, view, position, id); ItemLongClick(this, a); handled = a.Handled; }
            return handled || ContextMenuOwner?.Invoke(this, new AdapterContextMenuInfo(view, position, id)) == true;
        }
        /// <summary>Host helper: taps the row at an adapter position (scrolled into view first).</summary>
        public bool PerformItemClick(int position) { var v = ShowPosition(position); return PerformItemClick(v, position, GetItemIdAtPosition(position)); }
        public bool PerformItemLongClick(int position) { var v = ShowPosition(position); return PerformItemLongClick(v, position, GetItemIdAtPosition(position)); }
        internal virtual View ShowPosition(int position) => GetChildAt(position - FirstVisiblePosition);
    }

    public abstract class AdapterView<T> : AdapterView where T : class, IAdapter
    {
        protected AdapterView(Context context) : base(context) { }
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected AdapterView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public abstract T Adapter { get; set; }
        internal override IAdapter RawAdapter => Adapter;
    }

    /// <summary>Keeps rows [FirstVisiblePosition, FirstVisiblePosition + VisibleRows) as child views, asking the adapter for them
    /// again when its data changes or the list scrolls; convert views are recycled per view type as on the device.</summary>
    public abstract class AbsListView : AdapterView<IListAdapter>, IFilterable
    {
        /// <summary>The adapter position of the row under a point (rows are stacked by their heights), or InvalidPosition.</summary>
        public int PointToPosition(int x, int y) { for (int i = 0; i < ChildCount; i++) { var c = GetChildAt(i); if (y >= c.Top && y < c.Bottom && x >= c.Left && x < c.Right) return FirstVisiblePosition + i; } return InvalidPosition; }
        public interface IOnScrollListener : IJavaObject { void OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount); void OnScrollStateChanged(AbsListView view, [GeneratedEnum] ScrollState scrollState); }
        public class ScrollEventArgs : EventArgs { public ScrollEventArgs(AbsListView v, int f, int vc, int t) { View = v; FirstVisibleItem = f; VisibleItemCount = vc; TotalItemCount = t; } public AbsListView View { get; } public int FirstVisibleItem { get; } public int VisibleItemCount { get; } public int TotalItemCount { get; } }
        public class ScrollStateChangedEventArgs : EventArgs { public ScrollStateChangedEventArgs(AbsListView v, ScrollState s) { View = v; ScrollState = s; } public AbsListView View { get; } public ScrollState ScrollState { get; } }
        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int w, int h) : base(w, h) { }
            public LayoutParams(Context c, IAttributeSet a) : base(c, a) { }
        }
        /// <summary>How many rows a list keeps as child views (the "screen" height in rows).</summary>
        public static int VisibleRows { get; set; } = 20;
        IListAdapter _adapter; readonly Observer _observer; IOnScrollListener _scroll;
        readonly Dictionary<int, Stack<View>> _scrap = new Dictionary<int, Stack<View>>();
        readonly Dictionary<View, int> _types = new Dictionary<View, int>();
        bool _layoutPosted; int _lastFirst = -1, _lastVisible = -1, _lastTotal = -1;
        protected AbsListView(Context context) : base(context) { _observer = new Observer(this); }
        protected AbsListView(Context context, IAttributeSet attrs) : base(context, attrs) { _observer = new Observer(this); Init(attrs); }
        protected AbsListView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { _observer = new Observer(this); }
        void Init(IAttributeSet a) { switch (A.Get(a, "choiceMode")) { case "singleChoice": ChoiceMode = ChoiceMode.Single; break; case "multipleChoice": ChoiceMode = ChoiceMode.Multiple; break; } }
        sealed class Observer : DataSetObserver
        {
            readonly AbsListView _l; public Observer(AbsListView l) { _l = l; }
            public override void OnChanged() => _l.DataChanged();
            public override void OnInvalidated() => _l.DataChanged();
        }
        public override IListAdapter Adapter
        {
            get => _adapter;
            set
            {
                _adapter?.UnregisterDataSetObserver(_observer);
                _adapter = value;
                _adapter?.RegisterDataSetObserver(_observer);
                _scrap.Clear(); RemoveAllRows(); FirstVisiblePosition = 0; CheckedPositions.Clear();
                DataChanged();
            }
        }
        public ChoiceMode ChoiceMode { get; set; }
        internal readonly SortedSet<int> CheckedPositions = new SortedSet<int>();
        public bool IsItemChecked(int position) => CheckedPositions.Contains(position);
        public void SetItemChecked(int position, bool value)
        {
            if (ChoiceMode == ChoiceMode.None) return;
            if (value && ChoiceMode == ChoiceMode.Single) CheckedPositions.Clear();
            if (value) CheckedPositions.Add(position); else CheckedPositions.Remove(position);
            UpdateChecked();
        }
        void UpdateChecked() { for (int i = 0; i < ChildCount; i++) if (GetChildAt(i) is ICheckable c) c.Checked = CheckedPositions.Contains(FirstVisiblePosition + i); }
        public override bool PerformItemClick(View view, int position, long id)
        {
            if (_adapter != null && !_adapter.IsEnabled(position)) return false; // a touch on a disabled row does nothing
            if (ChoiceMode == ChoiceMode.Single) SetItemChecked(position, true);
            else if (ChoiceMode == ChoiceMode.Multiple || ChoiceMode == ChoiceMode.MultipleModal) SetItemChecked(position, !IsItemChecked(position));
            return base.PerformItemClick(view, position, id);
        }
        public Filter Filter => (_adapter as IFilterable)?.Filter;
        public void SetOnScrollListener(IOnScrollListener l) { _scroll = l; _lastFirst = -1; ScheduleLayout(); }
        public event EventHandler<ScrollEventArgs> Scroll;
        public event EventHandler<ScrollStateChangedEventArgs> ScrollStateChanged;
        public override int LastVisiblePosition => FirstVisiblePosition + RowCount - 1;
        int RowCount => System.Math.Max(0, System.Math.Min(VisibleRows, (_adapter?.Count ?? 0) - FirstVisiblePosition));
        public override void SetSelection(int position) { SetSelectedPosition(position, false); ScrollToRow(position); }
        /// <summary>
        /// The y offset is ignored and the row is only brought into the window of rows. Android
        /// places the row y pixels from the list's top.
        /// </summary>
        public void SetSelectionFromTop(int position, int y) => ScrollToRow(position);
        /// <summary>Host helper: scrolls so that the row is in the visible window (telling the scroll listeners).</summary>
        public void ScrollToRow(int position)
        {
            var count = _adapter?.Count ?? 0;
            if (position < FirstVisiblePosition) FirstVisiblePosition = System.Math.Max(0, position);
            else if (position >= FirstVisiblePosition + VisibleRows) FirstVisiblePosition = System.Math.Max(0, System.Math.Min(position - VisibleRows + 1, count - 1));
            else return;
            _scroll?.OnScrollStateChanged(this, ScrollState.TouchScroll); ScrollStateChanged?.Invoke(this, new ScrollStateChangedEventArgs(this, ScrollState.TouchScroll));
            LayoutRows();
            _scroll?.OnScrollStateChanged(this, ScrollState.Idle); ScrollStateChanged?.Invoke(this, new ScrollStateChangedEventArgs(this, ScrollState.Idle));
        }
        internal override View ShowPosition(int position) { ScrollToRow(position); LayoutRows(); return GetChildAt(position - FirstVisiblePosition); }
        public void InvalidateViews() => LayoutRows();
        void DataChanged()
        {
            var count = _adapter?.Count ?? 0;
            if (FirstVisiblePosition >= count) FirstVisiblePosition = System.Math.Max(0, count - VisibleRows);
            if (SelectedItemPosition >= count) SetSelectedPosition(count > 0 ? count - 1 : InvalidPosition, true);
            CheckedPositions.RemoveWhere(p => p >= count);
            // A change told while the rows are being laid out (an adapter's own callback) lays them out again afterwards.
            if (Looper.MainLooper.IsCurrentThread && !_laying) LayoutRows(); else ScheduleLayout();
        }
        void ScheduleLayout() { if (_layoutPosted) return; _layoutPosted = true; Looper.MainLooper.Post(() => { _layoutPosted = false; LayoutRows(); }); }
        protected override void OnAttachedToWindow() { base.OnAttachedToWindow(); ScheduleLayout(); }
        void RemoveAllRows()
        {
            for (int i = ChildCount - 1; i >= 0; i--)
            {
                var v = GetChildAt(i);
                if (_types.TryGetValue(v, out var t)) { _types.Remove(v); if (!_scrap.TryGetValue(t, out var s)) _scrap[t] = s = new Stack<View>(); s.Push(v); }
                RemoveViewAt(i);
            }
        }
        /// <summary>Asks the adapter again for the visible rows and tells the scroll listener (as a layout pass does).</summary>
        bool _laying;
        public void LayoutRows()
        {
            _laying = true;
            try { LayoutRowsNow(); } finally { _laying = false; }
        }
        void LayoutRowsNow()
        {
            RemoveAllRows();
            var a = _adapter;
            if (a != null)
            {
                for (int p = FirstVisiblePosition; p < FirstVisiblePosition + RowCount; p++)
                {
                    var type = a.GetItemViewType(p);
                    View convert = type >= 0 && _scrap.TryGetValue(type, out var s) && s.Count > 0 ? s.Pop() : null;
                    var row = a.GetView(p, convert, this) ?? throw new NullPointerException("Adapter " + a + " returned a null view for position " + p);
                    if (row.Parent is ViewGroup old) old.RemoveView(row);
                    AddView(row, -1, row.LayoutParameters ?? new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent));
                    if (type >= 0) _types[row] = type;
                    if (ChoiceMode != ChoiceMode.None && row is ICheckable c) c.Checked = CheckedPositions.Contains(p);
                }
            }
            if (EmptyView != null) EmptyView.Visibility = (a?.Count ?? 0) == 0 ? ViewStates.Visible : ViewStates.Gone;
            int first = FirstVisiblePosition, visible = RowCount, total = a?.Count ?? 0;
            if (first != _lastFirst || visible != _lastVisible || total != _lastTotal)
            {
                _lastFirst = first; _lastVisible = visible; _lastTotal = total;
                _scroll?.OnScroll(this, first, visible, total);
                Scroll?.Invoke(this, new ScrollEventArgs(this, first, visible, total));
            }
        }
    }

    public class ListView : AbsListView
    {
        public ListView(Context context) : base(context) { }
        public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected ListView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
    public class GridView : AbsListView
    {
        public const int AutoFit = -1;
        public GridView(Context context) : base(context) { }
        public GridView(Context context, IAttributeSet attrs) : base(context, attrs) { if (int.TryParse(A.Get(attrs, "numColumns"), out var n)) NumColumns = n; }
        protected GridView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        /// <summary>
        /// NumColumns is only stored, and rows are kept as a single list as in ListView. Android
        /// arranges the rows into this many columns.
        /// </summary>
        public int NumColumns { get; set; } = AutoFit;
    }

    /// <summary>The selected item's row is the spinner's child; PerformClick opens the drop-down (a popup the host can pick from).</summary>
    public abstract class AbsSpinner : AdapterView<ISpinnerAdapter>
    {
        ISpinnerAdapter _adapter; readonly Observer _observer;
        protected AbsSpinner(Context context) : base(context) { _observer = new Observer(this); }
        protected AbsSpinner(Context context, IAttributeSet attrs) : base(context, attrs) { _observer = new Observer(this); }
        protected AbsSpinner(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { _observer = new Observer(this); }
        sealed class Observer : DataSetObserver { readonly AbsSpinner _s; public Observer(AbsSpinner s) { _s = s; } public override void OnChanged() => _s.Changed(); public override void OnInvalidated() => _s.Changed(); }
        public override ISpinnerAdapter Adapter
        {
            get => _adapter;
            set
            {
                _adapter?.UnregisterDataSetObserver(_observer);
                _adapter = value;
                _adapter?.RegisterDataSetObserver(_observer);
                SetSelectedPosition(InvalidPosition, false);
                Changed();
            }
        }
        void Changed()
        {
            var count = _adapter?.Count ?? 0;
            if (count == 0) { if (SelectedItemPosition != InvalidPosition) { SetSelectedPosition(InvalidPosition, false); Looper.MainLooper.Post(() => SetSelectedPosition(InvalidPosition, true)); } }
            else if (SelectedItemPosition < 0 || SelectedItemPosition >= count)
            {
                var p = System.Math.Min(System.Math.Max(0, SelectedItemPosition), count - 1);
                SetSelectedPosition(InvalidPosition, false);
                Looper.MainLooper.Post(() => { if (SelectedItemPosition == InvalidPosition && (_adapter?.Count ?? 0) > p) Select(p); });
            }
            ShowSelected();
        }
        void Select(int position) { SetSelectedPosition(position, false); ShowSelected(); var v = SelectedView; SetSelectedPosition(InvalidPosition, false); SetSelectedPosition(position, true); }
        void ShowSelected()
        {
            var old = ChildCount > 0 ? GetChildAt(0) : null;
            RemoveAllViews();
            var p = SelectedItemPosition;
            if (_adapter != null && p >= 0 && p < _adapter.Count) { var v = _adapter.GetView(p, old, this); if (v.Parent is ViewGroup g) g.RemoveView(v); AddView(v); }
        }
        public override int FirstVisiblePosition { get => System.Math.Max(0, SelectedItemPosition); protected set { } }
        public override void SetSelection(int position) => SetSelection(position, false);
        public void SetSelection(int position, bool animate)
        {
            if (_adapter == null || position < 0 || position >= _adapter.Count) return;
            if (position == SelectedItemPosition) return;
            SetSelectedPosition(position, false); ShowSelected(); SetSelectedPosition(InvalidPosition, false); SetSelectedPosition(position, true);
        }
    }
    public class Spinner : AbsSpinner, IDialogInterfaceOnClickListener
    {
        ListPopupWindow _dropDown;
        public Spinner(Context context) : base(context) { Clickable = true; }
        public Spinner(Context context, IAttributeSet attrs) : base(context, attrs) { Clickable = true; Prompt = A.Get(attrs, "prompt"); }
        protected Spinner(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { Clickable = true; }
        /// <summary>
        /// Prompt is only stored, and the spinner always opens a drop-down list. Android shows a
        /// dialog titled with the prompt when the spinner is in dialog mode.
        /// </summary>
        public string Prompt { get; set; }
        /// <summary>Opens the drop-down list (a ListPopupWindow registered with ActivityHost); picking a row selects it.</summary>
        public override bool PerformClick()
        {
            base.PerformClick();
            if (Adapter == null || !Enabled) return false;
            _dropDown = new ListPopupWindow(Context) { AnchorView = this, Modal = true };
            _dropDown.SetAdapter(new DropDownAdapter(Adapter));
            _dropDown.ItemClick += (s, e) => { SetSelection(e.Position); _dropDown.Dismiss(); };
            _dropDown.Show();
            return true;
        }
        sealed class DropDownAdapter : BaseAdapter
        {
            readonly ISpinnerAdapter _a; public DropDownAdapter(ISpinnerAdapter a) { _a = a; }
            public override int Count => _a.Count; public override Java.Lang.Object GetItem(int p) => _a.GetItem(p); public override long GetItemId(int p) => _a.GetItemId(p);
            public override View GetView(int p, View c, ViewGroup parent) => _a.GetDropDownView(p, c, parent);
            public override int GetItemViewType(int p) => _a.GetItemViewType(p); public override int ViewTypeCount => _a.ViewTypeCount;
        }
    }

    // ---------------------------------------------------------------- popups
    public class PopupWindow : Java.Lang.Object
    {
        public interface IOnDismissListener : IJavaObject { void OnDismiss(); }
        IOnDismissListener _dismiss; readonly FrameLayout _decor;
        public PopupWindow(Context context, IAttributeSet attrs, int defStyleAttr) { _decor = new FrameLayout(context ?? Application.Context); }
        View _content;
        public View ContentView { get => _content; set { _decor.RemoveAllViews(); _content = value; if (value != null) { (value.Parent as ViewGroup)?.RemoveView(value); _decor.AddView(value); } } }
        public int Width { get; set; }
        public int Height { get; set; }
        public float Elevation { get; set; }
        public int InputMethodMode { get; set; }
        public SoftInput SoftInputMode { get; set; }
        public bool IsShowing { get; private set; }
        public bool IsAboveAnchor { get; private set; }
        public View AnchorView { get; private set; }
        public Drawable Background { get; private set; }
        public void SetBackgroundDrawable(Drawable d) => Background = d;
        public void SetOnDismissListener(IOnDismissListener l) => _dismiss = l;
        public event EventHandler DismissEvent;
        /// <summary>
        /// The offsets are ignored, and IsAboveAnchor stays false. Android positions the popup by
        /// the offsets and may flip it above the anchor when there is no room below.
        /// </summary>
        public virtual void ShowAsDropDown(View anchor, int xoff, int yoff) => Show(anchor);
        void Show(View anchor)
        {
            if (IsShowing) return;
            if (ContentView == null) throw new IllegalStateException("PopupWindow has no content view");
            AnchorView = anchor; IsShowing = true;
            _decor.DispatchAttached(true);
            ActivityHost.AddPopup(this);
        }
        public virtual void Dismiss()
        {
            if (!IsShowing) return;
            IsShowing = false;
            _decor.DispatchAttached(false);
            ActivityHost.RemovePopup(this);
            _dismiss?.OnDismiss(); DismissEvent?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ListPopupWindow : Java.Lang.Object
    {
        public const int WrapContent = -2, PositionPromptBelow = 1;
        // Java field name: the app reaches the inner popup through Java reflection (GetDeclaredField("mPopup")).
        PopupWindow mPopup;
        IListAdapter _adapter; ListView _list; readonly Context _context;
        AdapterView.IOnItemClickListener _click;
        public ListPopupWindow(Context context) : this(context, null, 0) { }
        public ListPopupWindow(Context context, IAttributeSet attrs, int defStyleAttr) { _context = context; mPopup = new PopupWindow(context, attrs, defStyleAttr); }
        protected ListPopupWindow(IntPtr javaReference, JniHandleOwnership transfer) : this(Application.Context) { }
        internal PopupWindow Popup => mPopup;
        public IListAdapter Adapter => _adapter;
        public void SetAdapter(IListAdapter adapter) { _adapter = adapter; if (_list != null) _list.Adapter = adapter; }
        public View AnchorView { get; set; }
        public int Width { get; set; } = WrapContent;
        public int Height { get; set; } = WrapContent;
        public int HorizontalOffset { get; set; }
        public int VerticalOffset { get; set; }
        public bool Modal { get; set; }
        public int PromptPosition { get; set; }
        public ListPopupWindowInputMethodMode InputMethodMode { get => (ListPopupWindowInputMethodMode)mPopup.InputMethodMode; set => mPopup.InputMethodMode = (int)value; }
        public SoftInput SoftInputMode { get => mPopup.SoftInputMode; set => mPopup.SoftInputMode = value; }
        public void SetBackgroundDrawable(Drawable d) => mPopup.SetBackgroundDrawable(d);
        public bool IsShowing => mPopup.IsShowing;
        public ListView ListView => _list;
        public int SelectedItemPosition => _list?.SelectedItemPosition ?? AdapterView.InvalidPosition;
        public void SetSelection(int position) => _list?.SetSelection(position);
        /// <summary>
        /// This does nothing. Android clears the highlighted row of the shown list.
        /// </summary>
        public void ClearListSelection() { }
        public void SetOnItemClickListener(AdapterView.IOnItemClickListener l) { _click = l; if (_list != null) _list.OnItemClickListener = l; }
        public event EventHandler<AdapterView.ItemClickEventArgs> ItemClick;
        public void SetOnDismissListener(PopupWindow.IOnDismissListener l) => mPopup.SetOnDismissListener(l);
        /// <summary>Shows the list (its rows come from the adapter); the popup registers with ActivityHost.</summary>
        public virtual void Show()
        {
            if (_list == null)
            {
                _list = new ListView(_context) { Adapter = _adapter, OnItemClickListener = _click };
                _list.ItemClick += (s, e) => ItemClick?.Invoke(this, e);
                mPopup.ContentView = _list;
            }
            mPopup.Width = Width; mPopup.Height = Height;
            if (!mPopup.IsShowing) mPopup.ShowAsDropDown(AnchorView, HorizontalOffset, VerticalOffset);
            _list.LayoutRows();
            ActivityHost.RemovePopup(mPopup); ActivityHost.AddPopup(this);
        }
        public void Dismiss() { ActivityHost.RemovePopup(this); mPopup.Dismiss(); _list = null; }
        public bool PerformItemClick(int position) => _list != null && _list.PerformItemClick(position);
    }

    /// <summary>
    /// Only dismissal is modelled, with no menu, no constructor and no way to show it. Android's
    /// PopupMenu builds and shows a menu anchored to a view.
    /// </summary>
    public class PopupMenu : Java.Lang.Object
    {
        public class DismissEventArgs : EventArgs { public DismissEventArgs(PopupMenu m) { Menu = m; } public PopupMenu Menu { get; } }
        public event EventHandler<DismissEventArgs> DismissEvent;
        public bool IsShowing { get; private set; }
        public void Dismiss() { if (!IsShowing) return; IsShowing = false; ActivityHost.RemovePopup(this); DismissEvent?.Invoke(this, new DismissEventArgs(this)); }
    }

    /// <summary>Toasts are recorded (ActivityHost.Toasts) for the host to print.</summary>
    public class Toast : Java.Lang.Object
    {
        public Toast(Context context) { Context = context; }
        public Context Context { get; }
        public string Text { get; private set; }
        public ToastLength Duration { get; set; }
        public View View { get; set; }
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(context) { Text = text, Duration = duration };
        public void Show() => ActivityHost.AddToast(Text ?? (View as TextView)?.Text ?? "");
    }

    // ---------------------------------------------------------------- auto-complete
    public class AutoCompleteTextView : EditText, Filter.IFilterListener
    {
        public interface IOnDismissListener : IJavaObject { void OnDismiss(); }
        // Java field name: the app reaches the drop-down through Java reflection (GetDeclaredField("mPopup")).
        ListPopupWindow mPopup;
        IListAdapter _adapter; Filter _filter; bool _blockCompletion, _popupCanBeUpdated = true;
        IOnDismissListener _dismiss; PopupObserver _observer;
        public AutoCompleteTextView(Context context) : base(context) { Init(); }
        public AutoCompleteTextView(Context context, IAttributeSet attrs) : base(context, attrs) { Init(); if (int.TryParse(A.Get(attrs, "completionThreshold"), out var t)) Threshold = t; }
        protected AutoCompleteTextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { Init(); }
        void Init()
        {
            mPopup = new ListPopupWindow(Context) { AnchorView = this, InputMethodMode = ListPopupWindowInputMethodMode.Needed };
            mPopup.ItemClick += (s, e) => PerformCompletion(e.View, e.Position, e.Id);
            mPopup.Popup.SetOnDismissListener(new DismissRelay(this));
            AddTextChangedListener(new Watcher(this));
        }
        sealed class DismissRelay : Java.Lang.Object, PopupWindow.IOnDismissListener { readonly AutoCompleteTextView _v; public DismissRelay(AutoCompleteTextView v) { _v = v; } public void OnDismiss() { _v._dismiss?.OnDismiss(); _v.DismissEvent?.Invoke(_v, EventArgs.Empty); } }
        sealed class Watcher : Java.Lang.Object, ITextWatcher
        {
            readonly AutoCompleteTextView _v; public Watcher(AutoCompleteTextView v) { _v = v; }
            public void BeforeTextChanged(ICharSequence s, int start, int count, int after) { }
            public void OnTextChanged(ICharSequence s, int start, int before, int count) { }
            public void AfterTextChanged(IEditable s) { if (!_v._blockCompletion) _v.DoAfterTextChanged(); }
        }
        /// <summary>A change of the adapter's data updates the drop-down with the adapter's count (results filtered elsewhere).</summary>
        sealed class PopupObserver : DataSetObserver
        {
            readonly AutoCompleteTextView _v; public PopupObserver(AutoCompleteTextView v) { _v = v; }
            public override void OnChanged() => _v.Post(() => { if (_v._adapter != null) _v.UpdateDropDownForFilter(_v._adapter.Count); });
        }
        void DoAfterTextChanged()
        {
            if (!HasFocus && !IsFocused) return;
            if (EnoughToFilter()) { if (_filter != null) { _popupCanBeUpdated = true; PerformFiltering(TextFormatted, 0); } }
            else { if (!DropDownAlwaysVisible) DismissDropDown(); _filter?.InvokeFilter((ICharSequence)null); }
        }
        public IListAdapter Adapter
        {
            get => _adapter;
            set
            {
                _adapter?.UnregisterDataSetObserver(_observer);
                _adapter = value; _filter = (value as IFilterable)?.Filter; mPopup.SetAdapter(value);
                value?.RegisterDataSetObserver(_observer ?? (_observer = new PopupObserver(this)));
            }
        }
        public void SetAdapter<T>(T adapter) where T : IListAdapter, IFilterable => Adapter = adapter;
        public int Threshold { get; set; } = 2;
        public bool DropDownAlwaysVisible { get; set; }
        public bool IsPopupShowing => mPopup.IsShowing;
        public void SetOnDismissListener(IOnDismissListener l) => _dismiss = l;
        public event EventHandler<AdapterView.ItemClickEventArgs> ItemClick;
        public event EventHandler DismissEvent;
        public virtual bool EnoughToFilter() => Text.Length >= Threshold;
        protected virtual void PerformFiltering(ICharSequence text, int keyCode) => _filter.InvokeFilter(text, this);
        public virtual void OnFilterComplete(int count) => UpdateDropDownForFilter(count);
        void UpdateDropDownForFilter(int count)
        {
            if ((count > 0 || DropDownAlwaysVisible) && EnoughToFilter()) { if (HasFocus && IsAttachedToWindow && _popupCanBeUpdated) ShowDropDown(); }
            else if (!DropDownAlwaysVisible && IsPopupShowing) { DismissDropDown(); _popupCanBeUpdated = true; }
        }
        public virtual void ShowDropDown() { mPopup.Show(); }
        public virtual void DismissDropDown() { mPopup.Dismiss(); _popupCanBeUpdated = false; }
        protected virtual ICharSequence ConvertSelectionToStringFormatted(Java.Lang.Object selectedItem) => _filter?.ConvertResultToStringFormatted(selectedItem) ?? new Java.Lang.String(selectedItem?.ToString() ?? "");
        protected virtual void ReplaceText(ICharSequence text) { _blockCompletion = true; try { Text = text?.ToString(); SetSelection(Text.Length); } finally { _blockCompletion = false; } }
        public void SetText(ICharSequence text, bool filter) { if (filter) Text = text?.ToString(); else ReplaceText(text); }
        public void SetText(string text, bool filter) => SetText(new Java.Lang.String(text ?? ""), filter);
        void PerformCompletion(View selectedView, int position, long id)
        {
            if (_adapter == null || position < 0 || position >= _adapter.Count) return;
            var item = _adapter.GetItem(position);
            ReplaceText(ConvertSelectionToStringFormatted(item));
            var list = mPopup.ListView;
            ItemClick?.Invoke(this, new AdapterView.ItemClickEventArgs(list, selectedView, position, id));
            if (!DropDownAlwaysVisible) DismissDropDown();
        }
        /// <summary>Host helper: picks a row of the shown drop-down.</summary>
        public bool PickDropDownItem(int position) => mPopup.PerformItemClick(position);
        protected override void OnFocusChanged(bool gainFocus, [GeneratedEnum] FocusSearchDirection direction, Rect previouslyFocusedRect)
        {
            base.OnFocusChanged(gainFocus, direction, previouslyFocusedRect);
            if (!gainFocus && !DropDownAlwaysVisible) DismissDropDown();
        }
        protected override void OnDetachedFromWindow() { DismissDropDown(); base.OnDetachedFromWindow(); }
    }

    // ---------------------------------------------------------------- pickers
    public class DatePicker : FrameLayout
    {
        public class DateChangedEventArgs : EventArgs { public DateChangedEventArgs(int y, int m, int d) { Year = y; MonthOfYear = m; DayOfMonth = d; } public int Year { get; } public int MonthOfYear { get; } public int DayOfMonth { get; } }
        DateTime _d = DateTime.Today;
        public DatePicker(Context context) : base(context) { }
        public DatePicker(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public int Year => _d.Year;
        /// <summary>Month 0–11, as on the device.</summary>
        public int Month => _d.Month - 1;
        public int DayOfMonth => _d.Day;
        public event EventHandler<DateChangedEventArgs> DateChanged;
        public void UpdateDate(int year, int month, int dayOfMonth)
        {
            var d = new DateTime(year, 1, 1).AddMonths(month).AddDays(dayOfMonth - 1);
            if (d == _d) return;
            _d = d; DateChanged?.Invoke(this, new DateChangedEventArgs(Year, Month, DayOfMonth));
        }
    }
    public class TimePicker : FrameLayout
    {
        public class TimeChangedEventArgs : EventArgs { public TimeChangedEventArgs(int h, int m) { HourOfDay = h; Minute = m; } public int HourOfDay { get; } public int Minute { get; } }
        int _h, _m;
        public TimePicker(Context context) : base(context) { }
        public TimePicker(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public int Hour { get => _h; set { _h = value; Changed(); } }
        public int Minute { get => _m; set { _m = value; Changed(); } }
        public bool Is24HourView { get; private set; }
        public void SetIs24HourView(Java.Lang.Boolean is24) => Is24HourView = is24?.BooleanValue() == true;
        public event EventHandler<TimeChangedEventArgs> TimeChanged;
        void Changed() { TimeChanged?.Invoke(this, new TimeChangedEventArgs(_h, _m)); }
    }

}

namespace Android.Database
{
    public abstract class DataSetObserver : Java.Lang.Object
    {
        public virtual void OnChanged() { }
        public virtual void OnInvalidated() { }
    }
}
