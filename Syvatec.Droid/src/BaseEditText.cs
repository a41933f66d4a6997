/*
 * Wraps an Android EditText and adds drawn extras: a prefix and suffix label, a greyed search
 * completion after the typed text, a dropdown icon and a menu icon at the right edge, and a
 * loading spinner. The property setters reserve space by widening the right padding with
 * SetPadding. OnDraw writes View's private padding fields by reflection around the view's own draw
 * callback and then puts them back. Touches in the right-hand icon area either raise DropDownEvent
 * or open a floating action button sheet built by InitActions, whose rows send commands to the
 * resolved service. Init runs in the constructor, and a menu tap needs InitActions to have built
 * the button and sheet.
 */
using System;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.Content;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;
using MvvmCross.Base;
using MvvmCross;
using Java.Lang.Reflect;
using Syvatec.Core.Rest.Objects;
using Syvatec.Droid.Utils;
using Syvatec.Droid.Listeners;
using Syvatec.Droid.Components;
using Syvatec.Droid.Fragments;

namespace Syvatec.Droid
{
    /// <summary>
    /// Holds the EditText instead of subclassing it, so every measuring and drawing call goes
    /// through _text, which must stay non-null until Dispose.
    /// </summary>
    public class BaseEditText : IDisposable
    {
        /// <summary>
        /// Starts with the EditText's hint colour and text size, is used to measure the prefix,
        /// suffix and search widths and to draw them, and has its colour reset on each OnDraw.
        /// </summary>
        TextPaint _textPaint;
        /// <summary>
        /// Reused on every draw; GetLineBounds(0) fills it so no Rect is allocated per frame.
        /// </summary>
        protected Rect _line0bounds;
        /// <summary>
        /// The EditText padding as it was at Init; it is the base for the prefix and suffix widths
        /// and the left padding put back after drawing.
        /// </summary>
        Rect _padding;

        /// <summary>
        /// Pixel widths. Prefix and suffix include twice the original side padding, while the
        /// search width is only the measured text.
        /// </summary>
        int _prefixWidth, _suffixWidth, _searchWidth;
        /// <summary>
        /// Space kept at the right edge. _iconWidth becomes nonzero once DropdownIcon is set and
        /// _menuWidth once MenuIcon is set; _rightPaddingWidth is twice hori_padding.
        /// </summary>
        protected int _iconWidth, _menuWidth, _rightPaddingWidth;
        /// <summary>
        /// Never assigned here, so it stays 0 unless a subclass sets it. When it is nonzero and
        /// there is no prefix, OnDraw uses it as the left padding during the base draw.
        /// </summary>
        protected int _internalPaddingLeft;

        /// <summary>
        /// Created lazily on the first OnDraw and added to the EditText's parent.
        /// </summary>
        ProgressBar _loadingIndicator;
        FloatingActionButtonEx _fab;
        MaterialSheetFab _materialSheetFab;
        LinearLayout _card_view_layout;

        public TextPaint TextPaint
        {
            get { return _textPaint; }
        }
        /// <summary>
        /// Raised on a touch release inside the dropdown part of the icon area.
        /// </summary>
        public event EventHandler DropDownEvent;

        public BaseEditText(EditText text)
        {
            _text = text;
            Init();
        }

        protected EditText _text;
        Color _defaultColor;
        Color _disabledColor;

        /// <summary>
        /// Reflected handles to View's own padding fields, so OnDraw can change padding by writing
        /// the fields directly instead of calling SetPadding.
        /// </summary>
        Field _paddingLeft;
        Field _paddingRight;

        /// <summary>
        /// Reads and writes mPaddingLeft on _text through reflection; it needs the Field found in
        /// Init.
        /// </summary>
        int InternalPaddingLeft
        {
            get
            {
                return (int)_paddingLeft.Get(_text);
            }
            set
            {
                _paddingLeft.Set(_text, value);
            }
        }
        int InternalPaddingRight
        {
            get
            {
                return (int)_paddingRight.Get(_text);
            }
            set
            {
                _paddingRight.Set(_text, value);
            }
        }

        /// <summary>
        /// Must run before any setter or OnDraw, because they all use _textPaint and _padding. The
        /// colours are read once here, so later changes to the EditText's text colour are not
        /// picked up.
        /// </summary>
        public void Init()
        {
            // The fields are looked up on View itself because GetDeclaredField only finds fields
            // declared on that exact class, not inherited ones.
            Java.Lang.Class _viewClass = Java.Lang.Class.FromType(typeof(Android.Views.View));
            {
                _paddingLeft = _viewClass.GetDeclaredField("mPaddingLeft");
                if (_paddingLeft != null)
                {
                    _paddingLeft.Accessible = true;
                }
                _paddingRight = _viewClass.GetDeclaredField("mPaddingRight");
                if (_paddingRight != null)
                {
                    _paddingRight.Accessible = true;
                }
            }

            // The hint colour set here only holds until the first OnDraw, which sets the enabled
            // or disabled colour.
            _textPaint = new TextPaint()
            {
                Color = new Color(_text.CurrentHintTextColor),
                TextSize = _text.TextSize,
                TextAlign = Paint.Align.Left,
                AntiAlias = true
            };

            _line0bounds = new Rect();
            // Snapshot of the original padding, taken before any setter changes the right padding.
            _padding = new Rect(_text.PaddingLeft, _text.PaddingTop, _text.PaddingRight, _text.PaddingBottom);

            _disabledColor = new Color(ContextCompat.GetColor(_text.Context, Resource.Color.text_light_primary_disabled));
            _defaultColor = new Color(_text.CurrentTextColor);
        }




        /// <summary>
        /// Empty means "not shown": OnDraw tests each of these with IsNullOrEmpty.
        /// </summary>
        private string _prefix = string.Empty;
        private string _suffix = string.Empty;
        private string _search = string.Empty;
        private string _dropDownIcon = string.Empty;
        private string _menuIcon = string.Empty;

        #region IDisposable Support
        // To detect redundant calls
        bool disposed = false;

        // This code added to correctly implement the disposable pattern.
        protected virtual void Dispose(bool disposing)
        {
            // Guards against running cleanup twice.
            if (!disposed)
            {
                // The Java-backed objects are disposed only on the explicit Dispose path; the
                // finalizer path only drops references.
                if (disposing)
                {
                    _textPaint.Dispose();
                    _line0bounds.Dispose();
                    _padding.Dispose();
                    // The listener is detached first so sheet callbacks can no longer reach
                    // lambdas that use this instance.
                    _materialSheetFab?.SetEventListener(null);
                    _materialSheetFab?.Dispose();
                }
                _textPaint = null;
                _line0bounds = null;
                _padding = null;

                _prefix = null;
                _suffix = null;
                _search = null;
                _dropDownIcon = null;

                _loadingIndicator = null;
                _fab = null;
                _materialSheetFab = null;
                _card_view_layout = null;

                _text = null;
                _paddingLeft = null;
                _paddingRight = null;

                disposed = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~BaseEditText()
        {
            Dispose(false);
        }
        #endregion

        /// <summary>
        /// True once InitActions has built the floating button, i.e. when it got at least one
        /// action.
        /// </summary>
        public bool HasActions
        {
            get { return _fab != null; }
        }

        public LinearLayout SettingsLayout
        {
            get { return _card_view_layout; }
        }

        /// <summary>
        /// Requires InitActions to have run with a non-empty array; otherwise _materialSheetFab is
        /// null.
        /// </summary>
        public void HideSheet()
        {
            _materialSheetFab.HideSheet();
        }

        /// <summary>
        /// An empty array leaves no menu icon, button or sheet. A null array is not checked and
        /// throws on Length.
        /// </summary>
        public void InitActions(jsonComponent_Command[] actions)
        {
            if (actions.Length == 0)
                return;

            InternalInitActions(actions);
        }

        /// <summary>
        /// Builds the tree root RelativeLayout holding the button, the dim overlay and the sheet
        /// layout; the sheet holds a CardView and that holds _card_view_layout, which gets one row
        /// per action.
        /// </summary>
        public void InternalInitActions(jsonComponent_Command[] actions)
        {
            int mini = (int)_text.Context.Resources.GetDimension(Resource.Dimension.bottomsheet_icon);
            // Setting MenuIcon reserves the menu slot. Assigning DropdownIcon its own value
            // recomputes _iconWidth even when that value is empty, so the dropdown slot is
            // reserved too.
            MenuIcon = _text.Context.GetString(Resource.String.cmd_ellipsis_v);
            DropdownIcon = _dropDownIcon;

            RelativeLayout layoutMain = new RelativeLayout(_text.Context)
            {
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
            };
            // Registers the root layout in ComponentBase's shared list.
            ComponentBase._fabMenus.Add(layoutMain);

            int main_bg_color = ContextCompat.GetColor(_text.Context, Resource.Color.maincolor);
            // The window background colour from the theme attribute; it is used as the button's
            // icon colour and passed to the sheet.
            int black = (int)_text.Context.GetColorFromAttribute(Android.Resource.Attribute.WindowBackground);

            // A small button sized to the bottomsheet_icon dimension and tinted with the paint's
            // current colour, with elevation removed.
            _fab = new FloatingActionButtonEx(_text.Context)
            {
                LayoutParameters = new LinearLayout.LayoutParams(mini, mini),
                BackgroundTintList = ColorStateList.ValueOf(_textPaint.Color),
                CompatElevation = 0,
                Elevation = 0,
                Icon = _text.Context.GetString(Resource.String.cmd_ellipsis_v),
                IconColor = new Color(black)
            };
            layoutMain.AddView(_fab);

            DimOverlayFrameLayout dimOverlay = new DimOverlayFrameLayout(_text.Context)
            {
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
            };
            layoutMain.AddView(dimOverlay);

            RevealLinearLayout layoutSheet = new RevealLinearLayout(_text.Context)
            {
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
                {
                    Gravity = GravityFlags.Bottom | GravityFlags.End
                },
                Orientation = Orientation.Vertical,
            };
            layoutMain.AddView(layoutSheet);

            CardView _card_view = new CardView(_text.Context)
            {
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
            };
            layoutSheet.AddView(_card_view);

            _card_view_layout = new LinearLayout(_text.Context)
            {
                LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent),
                Orientation = Orientation.Vertical
            };
            _card_view.AddView(_card_view_layout);

            var statusBarColor = ContextCompat.GetColor(_text.Context, Resource.Color.material_colorPrimaryDark);

            // The sheet morphs from the button into the card, with the overlay dimming everything
            // behind it.
            _materialSheetFab = new MaterialSheetFab(_fab, _card_view, dimOverlay, main_bg_color, black);
            _materialSheetFab.HideAll = true;
            // Both lambdas share the captured statusBarColor. Show saves the current window
            // colour, and hide restores it and hides the button again. If hide runs before any
            // show, the primary dark colour read above is restored.
            _materialSheetFab.SetEventListener(new MaterialSheetFabEventListener()
            {
                OnShowSheetAction = () =>
                {
                    statusBarColor = SyvatecActivity.Activity.Window.StatusBarColor;
                },
                OnHideSheetAction = () =>
                {
                    SyvatecActivity.Activity.Window.SetStatusBarColor(new Android.Graphics.Color(statusBarColor));
                    _fab.Visibility = ViewStates.Invisible;
                }
            });
            // The button is shown for the sheet's setup and then made invisible at once;
            // OnTouchEvent makes it visible, placed over the menu icon, only when the menu icon is
            // tapped.
            _materialSheetFab.ShowFab();
            _fab.Visibility = ViewStates.Invisible;

           
            // Rows appear in the same order as the actions array.
            foreach (jsonComponent_Command item in actions)
            {
                AddMenuItem(_text.Context, _card_view_layout, item);
            }

        }

        /// <summary>
        /// Builds one 48dp row with an icon and a title that takes the remaining width through its
        /// weight, and adds it to the given layout.
        /// </summary>
        LinearLayout AddMenuItem(Android.Content.Context context, LinearLayout layout, jsonComponent_Command action)
        {
            int _hori_padding = (int)context.Resources.GetDimension(Resource.Dimension.hori_padding);
            int _icon_padding = (int)context.Resources.GetDimension(Resource.Dimension.icon_padding);

            LinearLayout itemLayout = new LinearLayout(context)
            {
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, _text.DipsToPixels(48)),
                Orientation = Orientation.Horizontal,
            };
            itemLayout.SetBackgroundResource(Resource.Color.maincolor);
            layout.AddView(itemLayout);

            TextAwesome icon = new TextAwesome(context)
            {
                LayoutParameters = new LinearLayout.LayoutParams((int)context.Resources.GetDimension(Resource.Dimension.bottomsheet_icon), ViewGroup.LayoutParams.WrapContent)
                {
                    LeftMargin = _hori_padding,
                    RightMargin = _icon_padding,
                    Gravity = GravityFlags.CenterVertical
                }
            };
            icon.SetTextSize(ComplexUnitType.Sp, 24);
            // The glyph comes from the action's icon type, so the icon is drawn as font text.
            icon.Text = DrawIcon.Text4IconType(action.icontype, context);
            itemLayout.AddView(icon);

            TextView text = new TextView(context)
            {
                LayoutParameters = new LinearLayout.LayoutParams(0, ViewGroup.LayoutParams.WrapContent)
                {
                    Weight = 1,
                    LeftMargin = _icon_padding,
                    RightMargin = _hori_padding,
                    Gravity = GravityFlags.CenterVertical
                },
                Text = action.title.ToString(),
            };
            itemLayout.AddView(text);

            // Acts only on release. The sheet is hidden first, and the command is sent in the hide
            // callback with the action's action value and a null argument.
            itemLayout.Touch += (sender, e) =>
            {
                if (e.Event.Action == MotionEventActions.Up)
                {
                    _materialSheetFab.HideSheet(() =>
                    {
                        var service = Mvx.Resolve<Syvatec.Core.Interfaces.ISyvatecService>();
                        service.EngageAction(action.action, null);
                    });
                }
            };
            return itemLayout;
        }

        /// <summary>
        /// Changes only the paint used for the extras, not the EditText's own text size.
        /// </summary>
        public float TextSize { get { return _textPaint.TextSize; } set { _textPaint.TextSize = value; } }

        /// <summary>
        /// Width is the measured prefix plus twice the original left padding; for example, 40px
        /// text with 16px padding gives 72. The right padding becomes the sum of every reserved
        /// width, prefix included. Left padding is left as is, and OnDraw shifts it instead.
        /// </summary>
        public string Prefix
        {
            get
            {
                return _prefix;
            }
            set
            {
                _prefix = value;
                _prefixWidth = (int)_textPaint.MeasureText(_prefix) + _padding.Left + _padding.Left;
                _text.SetPadding(_text.PaddingLeft, _text.PaddingTop, _prefixWidth + _suffixWidth + _iconWidth + _menuWidth + _rightPaddingWidth, _text.PaddingBottom);

            }
        }
        /// <summary>
        /// Same as Prefix but uses the original right padding; a 30px suffix with 16px padding
        /// reserves 62px.
        /// </summary>
        public string Suffix
        {
            get
            {
                return _suffix;
            }
            set
            {
                _suffix = value;
                _suffixWidth = (int)_textPaint.MeasureText(_suffix) + _padding.Right + _padding.Right;
                _text.SetPadding(_text.PaddingLeft, _text.PaddingTop, _prefixWidth + _suffixWidth + _iconWidth + _menuWidth + _rightPaddingWidth, _text.PaddingBottom);
            }
        }
        /// <summary>
        /// Changes no padding; it only stores the width and redraws, because the completion is
        /// painted over the area after the typed text.
        /// </summary>
        public string Search
        {
            get
            {
                return _search;
            }
            set
            {
                _search = value;
                _searchWidth = (int)_textPaint.MeasureText(_search);
                _text.Invalidate();
            }
        }

        /// <summary>
        /// Icon and right-edge widths come from dimensions, not from the glyph value, and the right
        /// padding is rebuilt from the same sum as the other setters.
        /// </summary>
        public string DropdownIcon
        {
            get
            {
                return _dropDownIcon;
            }
            set
            {
                _dropDownIcon = value;
                _iconWidth = (int)_text.Resources.GetDimension(Resource.Dimension.bottomsheet_icon);
                _rightPaddingWidth = (int)_text.Resources.GetDimension(Resource.Dimension.hori_padding) * 2;
                _text.SetPadding(_text.PaddingLeft, _text.PaddingTop, _prefixWidth + _suffixWidth + _iconWidth + _menuWidth + _rightPaddingWidth, _text.PaddingBottom);

            }
        }

        /// <summary>
        /// Reserves the menu slot to the right of the dropdown slot using the same dimension.
        /// </summary>
        public string MenuIcon
        {
            get
            {
                return _menuIcon;
            }
            set
            {
                _menuIcon = value;
                _menuWidth = (int)_text.Resources.GetDimension(Resource.Dimension.bottomsheet_icon);
                _rightPaddingWidth = (int)_text.Resources.GetDimension(Resource.Dimension.hori_padding) * 2;
                _text.SetPadding(_text.PaddingLeft, _text.PaddingTop, _prefixWidth + _suffixWidth + _iconWidth + _menuWidth + _rightPaddingWidth, _text.PaddingBottom);

            }
        }

        /// <summary>
        /// Invoked after the base draw, with the canvas passed as the sender.
        /// </summary>
        public event EventHandler CustomDraw;

        /// <summary>
        /// Clamps prefix and suffix to half the view width; for example, width 600 and prefix 350
        /// gives 300. The clamp stays in the field. The padding fields are swapped before draw() so
        /// the typed text starts after the prefix, and restored afterwards.
        /// </summary>
        public virtual void OnDraw(Canvas canvas, Action draw)
        {
            if (_prefixWidth > _text.Width / 2)
            {
                _prefixWidth = _text.Width / 2;
            }
            if (_suffixWidth > _text.Width / 2)
            {
                _suffixWidth = _text.Width / 2;
            }

            int baseline = _text.GetLineBounds(0, _line0bounds);
            if (!_text.Enabled)
            {
                _textPaint.Color = _disabledColor;
            }
            else
            {
                _textPaint.Color = _defaultColor;
            }

            // Creation needs the EditText's parent to be a ViewGroup. X is set once from the first
            // draw's width, while Y is recomputed on every draw.
            if (_loadingIndicator == null)
            {
                int mini = (int)_text.Context.Resources.GetDimension(Resource.Dimension.bottomsheet_icon);
                _loadingIndicator = new ProgressBar(_text.Context)
                {
                    LayoutParameters = new FrameLayout.LayoutParams(mini, mini),
                    Visibility = ViewStates.Invisible,
                };
                (_text.Parent as ViewGroup).AddView(_loadingIndicator);
                // Adding the canvas clip bounds offsets keeps drawn items at the same spot in the
                // visible area when the canvas is scrolled.
                _loadingIndicator.SetX(_text.Width - mini - _rightPaddingWidth + canvas.ClipBounds.Left);
            }
            _loadingIndicator.SetY(_text.PaddingTop - _text.DipsToPixels(1) + canvas.ClipBounds.Top);
            _loadingIndicator.RequestLayout();

            if (!string.IsNullOrEmpty(_prefix))
            {
                // During the base draw the right padding leaves out the prefix width that the
                // setters included, so the text area is not narrowed twice.
                InternalPaddingLeft = _internalPaddingLeft + _prefixWidth;
                InternalPaddingRight = _suffixWidth + _iconWidth + _menuWidth + _rightPaddingWidth;
            }
            else if (_internalPaddingLeft != 0)
            {
                InternalPaddingLeft = _internalPaddingLeft;
            }

            // The view's own drawing runs here, with the padding changed.
            draw();

            CustomDraw?.Invoke(canvas, EventArgs.Empty);

            // Prefix and suffix appear only when there is text or focus, so an empty, unfocused
            // field shows only its hint. Ellipsize cuts the prefix to its clamped width.
            if (!string.IsNullOrEmpty(_prefix))
            {
                if (!string.IsNullOrEmpty(_text.Text) || _text.HasFocus)
                {
                    int x = _padding.Left + canvas.ClipBounds.Left;
                    var prefix = (Android.Text.TextUtils.Ellipsize(_prefix, _textPaint, Convert.ToSingle(_prefixWidth), Android.Text.TextUtils.TruncateAt.End));
                    canvas.DrawText(prefix ?? _prefix, x, baseline + canvas.ClipBounds.Top, _textPaint);
                }
            }
            if (!string.IsNullOrEmpty(_search))
            {
                if (_text.HasFocus)
                {
                    int x = 0;
                    if (!string.IsNullOrEmpty(_prefix))
                    {
                        // Completion starts right after the typed text; for example, prefix width
                        // 72, text 100 and clip left 0 give x = 172.
                        x = canvas.ClipBounds.Left + _prefixWidth + (int)_textPaint.MeasureText(_text.Text);
                    }
                    else if (_internalPaddingLeft != 0)
                    {
                        x = canvas.ClipBounds.Left + _internalPaddingLeft + (int)_textPaint.MeasureText(_text.Text);
                    }
                    else
                    {
                        x = canvas.ClipBounds.Left + _padding.Left + (int)_textPaint.MeasureText(_text.Text);
                    }
                    var search = (Android.Text.TextUtils.Ellipsize(_search, _textPaint, Convert.ToSingle(_searchWidth), Android.Text.TextUtils.TruncateAt.End));
                    // The completion is drawn in the disabled colour and the default colour is set
                    // back afterwards.
                    _textPaint.Color = _disabledColor;
                    canvas.DrawText(search ?? _search, x, baseline + canvas.ClipBounds.Top, _textPaint);
                    _textPaint.Color = _defaultColor;
                }
            }

            if (!string.IsNullOrEmpty(_dropDownIcon))
            {
                // The dropdown slot sits left of the menu slot. The position is stored in icon_x
                // and icon_y for OnTouchEvent.
                icon_x = _text.Width - _iconWidth - _menuWidth - _rightPaddingWidth + canvas.ClipBounds.Left;
                icon_y = baseline + canvas.ClipBounds.Top;
                canvas.FromFont(_dropDownIcon, Convert.ToInt32(_textPaint.TextSize), _textPaint.Color, icon_x, icon_y, _iconWidth);
            }

            if (!string.IsNullOrEmpty(_menuIcon))
            {
                // Drawn after the dropdown, so icon_x and icon_y end on the menu icon when both
                // are set.
                icon_x = _text.Width - _menuWidth - _rightPaddingWidth + canvas.ClipBounds.Left;
                icon_y = baseline + canvas.ClipBounds.Top;
                canvas.FromFont(_menuIcon, Convert.ToInt32(_textPaint.TextSize), _textPaint.Color, icon_x, icon_y, _menuWidth);
            }

            if (!string.IsNullOrEmpty(_suffix))
            {
                if (!string.IsNullOrEmpty(_text.Text) || _text.HasFocus)
                {
                    // The suffix sits just left of the icon slots and right padding.
                    int x = _text.Width - _suffixWidth - _iconWidth - _menuWidth - _rightPaddingWidth + canvas.ClipBounds.Left;
                    var suffix = (Android.Text.TextUtils.Ellipsize(_suffix, _textPaint, Convert.ToSingle(_suffixWidth), Android.Text.TextUtils.TruncateAt.End));
                    canvas.DrawText(suffix ?? _suffix, x, baseline + canvas.ClipBounds.Top, _textPaint);
                }
            }

            if (!string.IsNullOrEmpty(_prefix))
            {
                // Restores the padding the setters gave: the original left padding, and a right
                // padding that again includes every reserved width.
                InternalPaddingLeft = _padding.Left;
                InternalPaddingRight = _prefixWidth + _suffixWidth + _iconWidth + _menuWidth + _rightPaddingWidth;
            }
            else if (_internalPaddingLeft != 0)
            {
                InternalPaddingLeft = _padding.Left;
            }
        }

        /// <summary>
        /// Last icon position in canvas coordinates; the floating button is placed from it.
        /// </summary>
        float icon_x, icon_y;
        public virtual bool OnTouchEvent(MotionEvent e)
        {
            // With no sheet and no dropdown width there is nothing to hit, so the event is left to
            // the EditText.
            if (!HasActions && _iconWidth == 0)
                return false;

            bool isDropDown;

            switch (e.Action)
            {
                case MotionEventActions.Down:
                    // Returning true on press claims the gesture so the matching release reaches
                    // this handler.
                    if (IsInDropDownClickArea(e, out isDropDown))
                    {
                        return true;
                    }
                    break;

                case MotionEventActions.Up:
                    if (IsInDropDownClickArea(e, out isDropDown))
                    {
                        if (isDropDown)
                        {
                            DropDownEvent?.Invoke(this, new EventArgs());
                        }
                        else
                        {
                            int[] buttonLocation = new int[2];
                            _text.GetLocationInWindow(buttonLocation);
                            // Converts the icon position to window coordinates by adding the
                            // EditText's window location, so the button appears over the menu
                            // icon.
                            _fab.SetX(buttonLocation[0] + icon_x);
                            _fab.SetY(buttonLocation[1] - _text.Height + _text.PaddingTop - _padding.Top + icon_y);

                            _fab.Visibility = ViewStates.Visible;
                            _materialSheetFab.ShowSheet();
                        }
                        return true;
                    }
                    break;
            }

            return false;
        }

        /// <summary>
        /// The hit box runs from the start of the reserved right area to the view's right edge,
        /// between the top and bottom padding, with strict bounds. Example: width 500 and
        /// _menuWidth 48, so a hit left of 452 counts as dropdown when _iconWidth is nonzero, and
        /// as menu otherwise.
        /// </summary>
        bool IsInDropDownClickArea(MotionEvent e, out bool isDropDown)
        {
            int x1 = _text.Width - _text.CompoundPaddingRight - _iconWidth - _menuWidth - _rightPaddingWidth;
            int x2 = _text.Width;
            int y1 = _text.PaddingTop;
            int y2 = _text.Height - _text.PaddingBottom;

            isDropDown = false;

            if (e.GetX() > x1 && e.GetX() < x2 && e.GetY() > y1 && e.GetY() < y2)
            {
                if (_iconWidth != 0 && e.GetX() < x2 - _menuWidth)
                {
                    isDropDown = true;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// False until the first OnDraw creates the indicator. The setter posts to the main thread
        /// and does nothing if the indicator does not exist yet, so a value set before the first
        /// draw is not kept.
        /// </summary>
        public bool IsBusy
        {
            get { return _loadingIndicator != null && _loadingIndicator.Visibility == ViewStates.Visible; }
            set
            {
                var dispatcher = Mvx.Resolve<IMvxMainThreadAsyncDispatcher>();
                dispatcher.ExecuteOnMainThreadAsync(() =>
                {
                    if (_loadingIndicator != null)
                    {
                        if (value == true)
                        {
                            _loadingIndicator.Visibility = ViewStates.Visible;
                        }
                        else
                        {
                            _loadingIndicator.Visibility = ViewStates.Invisible;
                        }
                    }

                }, true);

            }
        }


    }
}
