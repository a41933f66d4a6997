/*
 * Draws the selected items of a wrapped multi-autocomplete text view as rounded chips, each with a
 * remove icon. The text view is resized so the typed text sits after the chips. ArrangeChips
 * computes the layout: it grows the view's height and top padding, records where typing resumes,
 * and maps each remove-icon rectangle to its item. The CustomDraw handler repeats the same
 * wrapping rules to paint the chips. OnTouchEvent checks taps against those rectangles and removes
 * the matching item, then schedules a new layout. Initialize must run once the view has a non-zero
 * height, or ArrangeChips does nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using MvvmCross;
using MvvmCross.Droid.Support.V7.AppCompat.Widget;
using MvvmCross.Platforms.Android.Binding.Target;
using Syvatec.Core.Interfaces;
using Syvatec.Core.ViewModels;
using Syvatec.Droid.Adapter;
using Syvatec.Droid.Fragments;
using Syvatec.Droid.Utils;
using Java.Lang;

namespace Syvatec.Droid.MaterialDesign
{
    public class ChipEditText : BaseEditText
    {
        /// <summary>
        /// Padding and height captured from the wrapped view, so Clear and ArrangeChips can add
        /// chip space on top of the original values.
        /// </summary>
        private int _paddingTop;
        private int _paddingLeft;
        private int _height;
        private int _line0baseline;
        private int _chipHeight;
        private int _chipPaddingLeft;
        private int _chipPaddingTop;
        private int _chipPaddingRight;
        private int _chipRemoveIcon;
        private Color _chipBGColor;
        private Color _chipFGColor;
        private Color _chipRIColor;
        private MultiAutocompleteAdapterEx _adapter;
        private bool _skipTouch;
        /// <summary>
        /// Maps each chip's remove-icon hit rectangle to its item; rebuilt by every ArrangeChips
        /// call.
        /// </summary>
        private Dictionary<Rect, DynamicObject> _removeIcons = new Dictionary<Rect, DynamicObject>();

        public ChipEditText(EditText text) : base(text)
        {
            _paddingTop = _text.PaddingTop;
            _paddingLeft = _text.PaddingLeft;
            _chipHeight = _text.DipsToPixels(32);
            _chipPaddingLeft = _text.DipsToPixels(12);
            _chipPaddingRight = _text.DipsToPixels(28);
            _chipRemoveIcon = _text.DipsToPixels(24);
            _chipPaddingTop = _text.DipsToPixels(8);
            // The background alpha is (int)(255 * 0.126f) = 32, a faint grey; the label uses alpha
            // 222 and the icon 144.
            _chipBGColor = new Color(0, 0, 0, (int)(255 * 0.126f));
            _chipFGColor = new Color(0, 0, 0, 222);
            _chipRIColor = new Color(0, 0, 0, 144);


            CustomDraw += ChipEditText_CustomDraw;
            _adapter = (_text as MultiAutoCompleteTextViewEx).Adapter as MultiAutocompleteAdapterEx;
            text.FocusChange += Text_FocusChange;
        }

        private void Text_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            // Consumes the Up of the touch that gives focus, so that tap is not treated as a chip
            // removal.
            if(e.HasFocus)
            {
                _skipTouch = true;
            }
            // Re-arranged on both gain and loss of focus, because ArrangeChips only adds the extra
            // typing line while focused.
            ArrangeChips();
        }

        private bool disposed;
        protected override void Dispose(bool disposing)
        {
            if(!disposed)
            {
                if (disposing)
                {
                    foreach(Rect r in _removeIcons.Keys)
                    {
                        r.Dispose();
                    }
                    _removeIcons.Clear();
                }
                _adapter = null;
                _removeIcons = null;
                disposed = true;
            }

            base.Dispose(disposing);
        }

        ~ChipEditText()
        {
            Dispose(false);
        }

        private void ChipEditText_CustomDraw(object sender, System.EventArgs e)
        {
            // Mirrors ArrangeChips: same chip width formula and wrap rule, so the painted icons
            // line up with the stored hit rectangles.
            DynamicObject[] data = (_text as IRefreshSelectedObjects).SelectedObjects as DynamicObject[];
            if (data == null || data.Count() == 0) return;
            Android.Graphics.Canvas c = sender as Android.Graphics.Canvas;
            int width = _text.Width;
            int x = 0; // 初始化相对x、y坐标
            int y = _paddingTop / 2;
            Color paintColor = TextPaint.Color;

            foreach (DynamicObject o in data)
            {
                // A null item or null label ends drawing, so later chips are not painted.
                if (o == null) return;
                string text = null;
                if (_adapter != null)
                {
                    text = _adapter.ConvertToString(o, out string c2);
                }
                else
                {
                    text = o["description"] as string;
                }
                if (text == null) return;
                // Chip width is label width plus one chip height plus the left gap; with a 60px
                // label, 32px chips and a 12px gap that gives 104px.
                int chipWidth = (int)(TextPaint.MeasureText(text)) + _chipHeight + _chipPaddingLeft;
                if ((x + chipWidth) > width) //如果已经超出右边,则换行
                {
                    x = 0;
                    y = y + _chipHeight + _chipPaddingLeft;
                }
                TextPaint.Color = _chipBGColor;
                c.DrawRoundRect(x, y, x + chipWidth, y + _chipHeight, _chipHeight / 2, _chipHeight / 2, TextPaint);
                TextPaint.Color = _chipFGColor;
                // Ascent is negative, so subtracting half of (descent + ascent) from the chip's
                // mid-height centres the text vertically.
                int textY = y + (int)((_chipHeight) / 2 - (TextPaint.Descent() + TextPaint.Ascent()) / 2);
                c.DrawText(text, x + _chipPaddingLeft, textY, TextPaint);
                // The icon starts _chipPaddingRight before the chip's right edge, the same spot
                // ArrangeChips stores for hit testing.
                DrawIcon.FromFont(c, _text.Context.GetString(Droid.Resource.String.material_remove_chip), _chipRemoveIcon, _chipRIColor, x + chipWidth - _chipPaddingRight, y, _chipRemoveIcon, _chipHeight);
                x = x + chipWidth + _chipPaddingLeft;
            }
            TextPaint.Color = paintColor;
        }

        public bool HasInitialized
        {
            get
            {
                return _height != 0;
            }
        }

        public void Initialize()
        {
            if (_height == 0)
            {
                _height = _text.Height;
                // The original height is taken only once, and only a non-zero value counts; before
                // layout, Height is 0, so Initialize can be called again later.
                _line0baseline = _text.GetLineBounds(0, _line0bounds);

                if (_height != 0)
                {
                    ArrangeChips();
                }

            }

        }

        public void Clear()
        {
            foreach (Rect r in _removeIcons.Keys)
            {
                r.Dispose();
            }
            _removeIcons.Clear();
            // Restores the original height and padding, undoing the growth added by ArrangeChips.
            _text.SetHeight(_height);
            _internalPaddingLeft = 0;
            _text.SetPadding(_paddingLeft, _paddingTop, _text.PaddingRight, _text.PaddingBottom);
        }

        public void ArrangeChips()
        {
            if (!HasInitialized) return;
            foreach (Rect r in _removeIcons.Keys)
            {
                r.Dispose();
            }
            _removeIcons.Clear();

            DynamicObject[] data = (_text as IRefreshSelectedObjects).SelectedObjects as DynamicObject[];
            if (data == null) return;
            int width = _text.Width;
            int x = 0; // 初始化相对x、y坐标
            int height = _height;
            int y = _paddingTop / 2;
            foreach (DynamicObject o in data)
            {
                if (o == null) return;
                string text = null;
                if (_adapter != null)
                {
                    text = _adapter.ConvertToString(o, out string c);
                }
                else
                {
                    text = o["description"] as string;
                }
                if (text == null) return;
                // Here x tracks the end of the chip plus its gap. On a wrap the chip starts at 0,
                // so x becomes chipWidth + gap. Example, 300px wide with 104px chips: 0→116→232,
                // then the third wraps to x=116 and height grows by 44.
                int chipWidth = (int)(TextPaint.MeasureText(text)) + _chipHeight + _chipPaddingLeft;
                if ((x + chipWidth) > width) //如果已经超出右边,则换行
                {
                    x = chipWidth + _chipPaddingLeft;
                    height += _chipHeight + _chipPaddingLeft;
                    y += _chipHeight + _chipPaddingLeft;
                }
                else
                {
                    x = x + chipWidth + _chipPaddingLeft;
                }
                // x - gap is the chip's right edge, so the rectangle begins _chipPaddingRight
                // inside it and is _chipRemoveIcon wide and a full chip high.
                _removeIcons.Add(new Rect(x - _chipPaddingLeft - _chipPaddingRight, y, x - _chipPaddingLeft - _chipPaddingRight + _chipRemoveIcon, y + _chipHeight), o);
            }
            // If the last row is more than half full while focused, typing moves to a fresh line
            // below the chips.
            if (x > width / 2 && _text.HasFocus)
            {
                x = 0;
                height += _chipHeight + _chipPaddingLeft;
            }
            _text.SetHeight(height);
            // x is where typing resumes on the last chip row, or 0 after a forced new line.
            _internalPaddingLeft = x;
            // The top padding is the original padding plus all added chip rows, which pushes the
            // text line beneath the chips.
            _text.SetPadding(_paddingLeft, height - _height + _paddingTop, _text.PaddingRight, _text.PaddingBottom);

        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    foreach (Rect r in _removeIcons.Keys)
                    {
                        // The Down must be consumed here, or the Up that performs the removal is
                        // not delivered.
                        if (IsInRemoveIconArea(e, r)) return true; // 消耗down事件，让up可以检测到
                    }
                    break;
                case MotionEventActions.Up:
                    if(_skipTouch)
                    {
                        _skipTouch = false;
                        return true;
                    }
                    foreach (KeyValuePair<Rect, DynamicObject> p in _removeIcons)
                    {
                        if (IsInRemoveIconArea(e, p.Key))
                        {
                            // List.Remove drops only the first item equal to the tapped one.
                            IList<DynamicObject> objs = ((_text as IRefreshSelectedObjects).SelectedObjects as DynamicObject[]).ToList();
                            objs.Remove(p.Value);
                            (_text as IRefreshSelectedObjects).SelectedObjects = objs.ToArray();

                            // Posted so the layout rebuild, which clears _removeIcons, runs after
                            // this touch handling has returned.
                            _text.Post(() => { ArrangeChips(); });
                            return true;
                        }
                    }
                    break;
            }
            return base.OnTouchEvent(e);
        }

        private bool IsInRemoveIconArea(MotionEvent e, Rect rect)
        {
            // Strict comparisons exclude touches exactly on the rectangle's edges.
            if (e.GetX() > rect.Left && e.GetX() < rect.Right && e.GetY() > rect.Top && e.GetY() < rect.Bottom) return true;
            return false;
        }

    }
}
