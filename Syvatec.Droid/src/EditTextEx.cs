/*
 * Provides an Android text field that hands drawing, touch handling, prefix, suffix, search text,
 * dropdown icon and busy state to a BaseEditText helper. It also keeps text, prefix, suffix,
 * visibility and enabled state in step with named view-model items. Binding runs both ways.
 * DirectBind pushes model values into the view by posting to the application's synchronization
 * context, counting each pending post in DynamicController.Sync. User edits flow back through the
 * TextChanged handler into InverseBind, which writes to the item whose name was registered with
 * SetBind. Both directions do nothing while DynamicController.DisableBind is set.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Kernel;
using Syvatec.Core.Rest.Objects;
using Syvatec.Core.Services;
using Syvatec.Core.ViewModels;
using Syvatec.Droid.Interfaces;

namespace Syvatec.Droid
{
    public class EditTextEx : EditText, IBaseEditText, IBindable
    {
        /// <summary>
        /// Created in Init and set to null in Dispose, so the members that call through it expect
        /// Init to have run and Dispose not to have run yet.
        /// </summary>
        private BaseEditText _text;
        public BaseEditText BaseEditText => _text;

        /// <summary>
        /// Maps a bound property to the view-model item name that InverseBind looks up. SetBind
        /// adds or replaces an entry, so each property holds at most one name.
        /// </summary>
        private Dictionary<EBindingProperties, string> _bind = new Dictionary<EBindingProperties, string>();

        /// <summary>
        /// Every constructor ends in Init, so the helper and the TextChanged subscription exist
        /// whether the view is created in code or inflated from layout XML.
        /// </summary>
        public EditTextEx(Context context) : base(context) => Init();
        public EditTextEx(Context context, IAttributeSet attrs) : base(context, attrs) => Init();
        public EditTextEx(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) => Init();
        public EditTextEx(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr) => Init();

        /// <summary>
        /// DropDownEvent is virtual, so subclasses that override it react to the helper's dropdown
        /// event without subscribing themselves.
        /// </summary>
        void Init()
        {
            _text = new BaseEditText(this);
            _text.DropDownEvent += DropDownEvent;
            TextChanged += EditTextEx_TextChanged;
        }

        /// <summary>
        /// Only properties that have a registered name are written back. For example, a field bound
        /// as INTEGER reaches only the INTEGER branch. InverseBind reads the control's Text itself
        /// when it compares and writes.
        /// </summary>
        private void EditTextEx_TextChanged(object sender, TextChangedEventArgs e)
        {
            string txt = e.Text.ToString();

            if (_bind.ContainsKey(EBindingProperties.TEXT))
                InverseBind(EBindingProperties.TEXT, txt);

            if (_bind.ContainsKey(EBindingProperties.INTEGER))
                InverseBind(EBindingProperties.INTEGER, txt);

            if (_bind.ContainsKey(EBindingProperties.DECIMAL))
                InverseBind(EBindingProperties.DECIMAL, txt);
        }

        /// <summary>
        /// Empty hook that subclasses override to handle the helper's dropdown event.
        /// </summary>
        public virtual void DropDownEvent(object sender, EventArgs e) { }

        private bool disposed = false;
        /// <summary>
        /// The disposed flag makes the cleanup run once even if Dispose is called again.
        /// Unsubscribing and disposing the helper happen only when disposing is true. The finalizer
        /// path clears the fields and nothing more. base.Dispose is reached on every call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    TextChanged -= EditTextEx_TextChanged;
                    _text.DropDownEvent -= DropDownEvent;
                    if (_text != null)
                        _text.Dispose();
                    _bind.Clear();
                }
                _bind = null;
                _text = null;
                disposed = true;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The finalizer takes the path that touches no other managed objects.
        /// </summary>
        ~EditTextEx()
        {
            Dispose(false);
        }

        public LinearLayout SettingsLayout => _text.SettingsLayout;

        public void HideSheet()
        {
            _text.HideSheet();
        }

        public void InitActions(jsonComponent_Command[] actions)
        {
            _text.InitActions(actions);
        }

        public override void SetTextSize([GeneratedEnum] ComplexUnitType unit, float size)
        {
            base.SetTextSize(unit, size);
            // After base.SetTextSize converts the unit, TextSize returns the size in pixels. That
            // value is copied into the helper so its own drawing matches the text.
            _text.TextSize = TextSize;
        }

        /// <summary>
        /// The base drawing is passed in as a callback, which leaves the helper to order it against
        /// its own painting.
        /// </summary>
        protected override void OnDraw(Canvas canvas) => _text.OnDraw(canvas, () => base.OnDraw(canvas));

        /// <summary>
        /// A disabled field skips the helper entirely. When the helper consumes the touch, the
        /// field takes focus and the event stops there. Otherwise, lifting the finger asks for the
        /// keyboard before the normal EditText handling runs.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            if (!Enabled) return base.OnTouchEvent(e);

            if (_text.OnTouchEvent(e))
            {
                RequestFocus();
                return true;
            }

            if (e.Action == MotionEventActions.Up) ShowSoftInput();
            return base.OnTouchEvent(e);
        }

        /// <summary>
        /// Does nothing when there is no current activity or dynamic fragment. It is virtual, so
        /// subclasses can change or suppress the keyboard request.
        /// </summary>
        public virtual void ShowSoftInput()
        {
            SyvatecActivity.Activity?.CurrentDynamicFragment?.ShowKeyboard(this);
        }

        public bool HasActions => _text.HasActions;

        /// <summary>
        /// In each case, unless force is set, the new value is compared with the current one and an
        /// equal value returns early. Sync is raised before the post and lowered inside the posted
        /// callback after the update, so it counts updates that are queued but not yet applied.
        /// </summary>
        public void DirectBind(EBindingProperties property, object value, bool force)
        {
            if (DynamicController.DisableBind) return;

            switch (property)
            {
                case EBindingProperties.PREFIX:
                    if (!force && Prefix == (string)value)
                        return;
                    DynamicController.Sync++;
                    Application.SynchronizationContext.Post(_ =>
                    {
                        try
                        {
                            // Assigning goes through the Prefix setter, which calls InverseBind
                            // when the value changes. The catch keeps the Sync decrement reachable
                            // if the setter throws.
                            Prefix = (string)value;
                        }
                        catch
                        {

                        }
                        DynamicController.Sync--;
                    }, null);
                    return;
                case EBindingProperties.SUFFIX:
                    if (!force && Suffix == (string)value)
                        return;
                    DynamicController.Sync++;
                    Application.SynchronizationContext.Post(_ =>
                    {
                        try
                        {
                            Suffix = (string)value;
                        }
                        catch
                        {

                        }
                        DynamicController.Sync--;
                    }, null);
                    return;
                case EBindingProperties.TEXT:
                    {
                        // A null value is treated as empty only for the comparison: a null value
                        // on an empty field is skipped, but the posted callback still assigns the
                        // raw value.
                        var content = (string)value ?? string.Empty;
                        if (!force && Text == content)
                            return;
                        DynamicController.Sync++;
                        Application.SynchronizationContext.Post(_ =>
                        {
                            // Setting Text raises TextChanged, which reaches InverseBind. There, a
                            // model item that already matches the text is not written again.
                            Text = (string)value;
                            // Moves the cursor to the end of the new text. The null check on Text
                            // keeps the position at 0 if Text is null.
                            SetSelection(Text?.Length ?? 0);
                            DynamicController.Sync--;
                        }, null);
                    }
                    return;
                case EBindingProperties.INTEGER:
                    {
                        // Unboxing accepts a boxed int or null. For example, 42 becomes the text
                        // "42", and null clears the field.
                        var content = (int?)value;
                        if (!content.HasValue)
                        {
                            if (!force && string.IsNullOrEmpty(Text))
                                return;
                            DynamicController.Sync++;
                            Application.SynchronizationContext.Post(_ =>
                            {
                                Text = null;
                                SetSelection(Text?.Length ?? 0);
                                DynamicController.Sync--;
                            }, null);
                        }
                        else
                        {
                            var valStr = content.ToString();
                            // Besides equal text, the update is also skipped when
                            // krnlHelper.IsNullOrEmpty returns true for the current text and the
                            // new string.
                            if (!force && (krnlHelper.IsNullOrEmpty(Text, valStr) || Text == valStr))
                                return;
                            DynamicController.Sync++;
                            Application.SynchronizationContext.Post(_ =>
                            {
                                Text = valStr;
                                SetSelection(Text?.Length ?? 0);
                                DynamicController.Sync--;
                            }, null);
                        }
                    }
                    return;
                case EBindingProperties.DECIMAL:
                    // A boxed int cannot be unboxed straight to decimal?, so it is converted
                    // first. For example, 5 becomes 5m and is shown as "5".
                    if (value != null && value is int)
                        value = Convert.ToDecimal(value);

                    var valueDec = (decimal?)value;
                    if (!valueDec.HasValue)
                    {
                        if (!force && string.IsNullOrEmpty(Text))
                            return;
                        DynamicController.Sync++;
                        Application.SynchronizationContext.Post(_ =>
                        {
                            Text = null;
                            SetSelection(Text?.Length ?? 0);
                            DynamicController.Sync--;
                        }, null);
                    }
                    else
                    {
                        // Decimal formatting keeps the scale and follows the current culture, so
                        // 5.50m is shown as "5.50" when the culture uses a point separator.
                        var valStr = valueDec.ToString();
                        if (!force && (krnlHelper.IsNullOrEmpty(Text, valStr) || Text == valStr))
                            return;
                        DynamicController.Sync++;
                        Application.SynchronizationContext.Post(_ =>
                        {
                            Text = valStr;
                            SetSelection(Text?.Length ?? 0);
                            DynamicController.Sync--;
                        }, null);
                    }
                    return;
                case EBindingProperties.VISIBLE:
                    // False maps to Gone rather than Invisible, so a hidden field takes no room in
                    // the layout.
                    var visible = (bool)value ? ViewStates.Visible : ViewStates.Gone;
                    if (!force && Visibility == visible)
                        return;
                    DynamicController.Sync++;
                    Application.SynchronizationContext.Post(_ =>
                    {
                        try
                        {
                            Visibility = visible;
                        }
                        catch
                        {

                        }
                        DynamicController.Sync--;
                    }, null);
                    return;
                case EBindingProperties.ENABLED:
                    // Uses the same Sync counting as the other cases, written as a positive
                    // condition instead of an early return.
                    if (force || Enabled != (bool)value)
                    {
                        DynamicController.Sync++;
                        Application.SynchronizationContext.Post(_ =>
                        {
                            try
                            {
                                Enabled = (bool)value;
                            }
                            catch
                            {

                            }
                            DynamicController.Sync--;
                        }, null);
                    }
                    return;
            }
        }

        /// <summary>
        /// Registering a property again replaces its item name.
        /// </summary>
        public void SetBind(EBindingProperties property, string bind)
        {
            if (!_bind.ContainsKey(property))
                _bind.Add(property, bind);
            else
                _bind[property] = bind;
        }

        /// <summary>
        /// Looks up the named item in the active function's current view model and writes only when
        /// the control's value differs from the item's. For numeric items, the comparison uses the
        /// item's string form. For example, text "12" against an item holding 12 is skipped, while
        /// text "13" writes krnlHelper.ToInt("13").
        /// </summary>
        void InverseBind(EBindingProperties property, object value)
        {
            if (DynamicController.DisableBind) return;

            if (_bind.ContainsKey(property))
            {
                switch (property)
                {
                    case EBindingProperties.INTEGER:
                        var item = SyvatecService.Service.ActiveFunction.ViewModel.Current.Value.GetItem(_bind[property]);
                        if (item != null && Text != item.Value?.ToString())
                            item.Value = krnlHelper.ToInt(Text);
                        return;
                    case EBindingProperties.DECIMAL:
                        item = SyvatecService.Service.ActiveFunction.ViewModel.Current.Value.GetItem(_bind[property]);
                        if (item != null && Text != item.Value?.ToString())
                            item.Value = krnlHelper.ToDecimal(Text);
                        return;
                    case EBindingProperties.TEXT:
                        item = SyvatecService.Service.ActiveFunction.ViewModel.Current.Value.GetItem(_bind[property]);
                        // Text, prefix and suffix items are compared by casting the item value to
                        // string, not by calling ToString as the numeric cases do.
                        if (item != null && Text != (string)item.Value)
                            item.Value = Text;
                        return;
                    case EBindingProperties.PREFIX:
                        item = SyvatecService.Service.ActiveFunction.ViewModel.Current.Value.GetItem(_bind[property]);
                        if (item != null && Prefix != (string)item.Value)
                            item.Value = Prefix;
                        return;
                    case EBindingProperties.SUFFIX:
                        item = SyvatecService.Service.ActiveFunction.ViewModel.Current.Value.GetItem(_bind[property]);
                        if (item != null && Suffix != (string)item.Value)
                            item.Value = Suffix;
                        return;
                }
            }
        }

        /// <summary>
        /// The setter writes back to the model only when the value actually changes, so assigning
        /// the same prefix causes no model update.
        /// </summary>
        public string Prefix
        {
            get => _text.Prefix;
            set
            {
                if (_text.Prefix != value)
                {
                    _text.Prefix = value;
                    InverseBind(EBindingProperties.PREFIX, value);
                }
            }
        }

        public string Suffix
        {
            get => _text.Suffix;
            set
            {
                if (_text.Suffix != value)
                {
                    _text.Suffix = value;
                    InverseBind(EBindingProperties.SUFFIX, value);
                }
            }
        }

        /// <summary>
        /// Search, DropdownIcon and IsBusy pass straight through to the helper and take no part in
        /// binding.
        /// </summary>
        public string Search
        {
            get => _text.Search;
            set => _text.Search = value;
        }

        public string DropdownIcon
        {
            get => _text.DropdownIcon;
            set => _text.DropdownIcon = value;
        }

        public bool IsBusy
        {
            get => _text.IsBusy;
            set => _text.IsBusy = value;
        }

        /// <summary>
        /// Removing the KeyListener blocks typing, and hiding the cursor and the focus-triggered
        /// keyboard makes the field look read-only. Focus is kept, so the field can still be
        /// focused and touched.
        /// </summary>
        public void SetReadOnly()
        {
            InputType = InputTypes.TextFlagNoSuggestions;
            KeyListener = null;
            SetCursorVisible(false);
            ShowSoftInputOnFocus = false;
            Focusable = true;
            FocusableInTouchMode = true;
        }

        /// <summary>
        /// Walks up the parent chain. It returns false as soon as a view is not Visible or sits
        /// directly inside a collapsed ExpansionPanelView. It returns true on reaching a parent
        /// that is not a View, as at the top of the hierarchy.
        /// </summary>
        public bool IsVisible(View view)
        {
            if (view.Visibility != ViewStates.Visible)
                return false;
            if (view.Parent is Droid.MaterialDesign.ExpansionPanel.ExpansionPanelView p && !p.IsExpanded)
                return false;
            if (view.Parent is View pv)
                return IsVisible(pv);
            return true;
        }

        protected override void OnFocusChanged(bool gainFocus, [GeneratedEnum] FocusSearchDirection direction, Rect previouslyFocusedRect)
        {
            base.OnFocusChanged(gainFocus, direction, previouslyFocusedRect);

            // Scrolling is skipped while binding is disabled. The keyboard opens only when the
            // field and all its ancestors are shown.
            if (gainFocus)
            {
                if (!DynamicController.DisableBind)
                    ScrollToView();
                if (IsVisible(this))
                    ShowSoftInput();
            }
        }

        /// <summary>
        /// Does nothing when there is no current activity or fragment.
        /// </summary>
        private void ScrollToView()
        {
            SyvatecActivity.Activity?.CurrentDynamicFragment?.ScrollToView(this, false);
        }
    }
}
