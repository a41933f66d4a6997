/*
 * A read-only text field that works as a dropdown: tapping it opens a ListPopupWindowEx listing
 * the adapter's key/value items, and picking one converts the key according to Primitive and
 * stores it as SelectedObject. Each new selection is handed to the SpinnerAdapterEx by its string
 * form. It is then written to the bound view-model item when a path was registered through
 * SetBind, or announced through SelectedObjectChanged otherwise. Model changes come in through
 * DirectBind, which posts each property update to the main thread and counts pending posts in
 * DynamicController.Sync. Init must run before Adapter is assigned, since the Adapter setter
 * passes the adapter to the popup that Init creates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Views.InputMethods;
using Android.Widget;
using MvvmCross.Platforms.Android.Binding.Views;
using Syvatec.Core;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Kernel;
using static Syvatec.Core.Rest.Objects.jsonModelviewProp;
using Syvatec.Core.Services;
using Syvatec.Core.ViewModels;
using Syvatec.Droid.Adapter;
using Syvatec.Droid.Listeners;
using View = Android.Views.View;

namespace Syvatec.Droid
{
    public class SpinnerView : EditTextEx, IBindable
    {
        #region IItemConverter

        public interface IItemConverter
        {
            string ConvertItemToString(Java.Lang.Object selectedItem);
        }

        #endregion

        #region IOnShowListener

        public interface IOnShowListener
        {
            void OnShow();
        }

        #endregion

        /// <summary>
        /// Milliseconds after a popup dismissal during which a touch-down dismisses rather than
        /// reopens the dropdown; compared with SystemClock.ElapsedRealtime in OnTouchEvent.
        /// </summary>
        static int TIMEOUT_POPUP_DISMISS = 200;

        ListPopupWindowEx _popup;
        IListAdapter _adapter;
        PopupWindow.IOnDismissListener _onDismissListener;
        IOnShowListener _onShowListener;
        AdapterView.IOnItemClickListener _itemClickListener;
        bool _dropDownDismissedOnCompletion = true;
        IItemConverter _itemConverter;
        /// <summary>
        /// Set by the popup's dismiss listener to SystemClock.ElapsedRealtime, narrowed to int; it
        /// is zero until the first dismissal, so a first tap passes the timeout check.
        /// </summary>
        int _lastDismissTime = 0;
        bool disposed;

        /// <summary>
        /// Chooses how PerformCompletion converts a picked key: decimal and int keys go through
        /// Convert.ToInt32, string keys are kept as they are, and for any other value a pick leaves
        /// SelectedObject unchanged.
        /// </summary>
        public EModelviewPropPrimitive Primitive { get; set; }

        private object _selectedObject;

        public object SelectedObject
        {
            get { return _selectedObject; }
            set
            {
                // An object whose ToString is empty counts as no selection, so an empty-string
                // value and null are both stored as null.
                if (value != null && value.ToString() == string.Empty)
                    value = null;

                // The reference test covers null-to-null and same-instance assignments, and Equals
                // covers boxed equal values such as two separate boxed 5s; only a real change
                // reaches the adapter and the notifications.
                if (_selectedObject != value && (_selectedObject == null || !_selectedObject.Equals(value)))
                {
                    _selectedObject = value;
                    (Adapter as SpinnerAdapterEx)?.Select(_selectedObject?.ToString());
                    // With any binding registered, the change goes only to the view model through
                    // InverseBind and SelectedObjectChanged is not raised; without bindings, the
                    // event is the only notification.
                    if (_bind.Count > 0)
                        InverseBind(EBindingProperties.SelectedObject, _selectedObject);
                    else
                        FireChanged(SelectedObjectChanged);
                }
            }
        }

        public event EventHandler SelectedObjectChanged;

        private void FireChanged(EventHandler eventHandler)
        {
            if (eventHandler != null)
                eventHandler(this, EventArgs.Empty);
        }

        private bool? _isMandatory = null;

        public bool? IsMandatory
        {
            get { return _isMandatory; }
            set
            {
                // The early return keeps the adapter from being told twice; setting false again
                // through the Adapter setter therefore calls SetMandatory only on the first
                // change.
                if (_isMandatory == value)
                    return;

                _isMandatory = value;
                // A null value is stored but not passed on, so the adapter keeps its previous
                // mandatory state.
                if (value.HasValue)
                    (Adapter as SpinnerAdapterEx).SetMandatory((bool)value);
            }
        }

        /// <summary>
        /// After the list is replaced, the stored selection and mandatory flag are handed to the
        /// adapter again, so it matches the view's current values for the new items.
        /// </summary>
        public IEnumerable ItemsSource
        {
            get { return (Adapter as SpinnerAdapterEx).ItemsSource; }
            set
            {
                (Adapter as SpinnerAdapterEx).ItemsSource = value;
                if (_selectedObject != null)
                    (Adapter as SpinnerAdapterEx).Select(_selectedObject?.ToString());

                if (_isMandatory.HasValue)
                    (Adapter as SpinnerAdapterEx).SetMandatory((bool)_isMandatory);
            }
        }

        public int DropDownWidth
        {
            get { return _popup.Width; }
            set { _popup.Width = value; }
        }

        public int DropDownHeight
        {
            get { return _popup.Height; }
            set { _popup.Height = value; }
        }

        public bool IsDropDownDismissedOnCompletion => _dropDownDismissedOnCompletion;

        public void SetDropDownDismissedOnCompletion(bool dropDownDismissedOnCompletion)
        {
            _dropDownDismissedOnCompletion = dropDownDismissedOnCompletion;
        }

        public void ClearListSelection()
        {
            _popup.ClearListSelection();
        }

        public int ListSelection
        {
            get { return _popup.SelectedItemPosition; }
            set { _popup.SetSelection(value); }
        }

        public bool IsPopupShowing
        {
            get { return _popup.IsShowing; }
        }

        public override void ShowSoftInput()
        {
            RequestFocus();
            ShowDropDown();
        }

        public void ShowDropDown()
        {
            // The popup is anchored to the grandparent view rather than the field itself; the
            // vertical offset below is measured from that view's height.
            _popup.AnchorView = Parent.Parent as View;

            // you can't have it just show; a text field has to have focus, I've enforced it here
            if (!IsPopupShowing)
                _popup.InputMethodMode = ListPopupWindowInputMethodMode.Needed;

            RequestFocus();

            // When the popup opens below its anchor, it is shifted up by the anchor's height so it
            // covers the anchor. Off Lollipop it is lowered by DipsToPixels(this, 8); for example,
            // a 120px anchor with a 16px result gives an offset of -120 + 16 = -104.
            if (!_popup.IsAboveAnchor)
            {
                var version = Build.VERSION.SdkInt;
                if (version == BuildVersionCodes.Lollipop)
                    _popup.VerticalOffset = -_popup.AnchorView.Height;
                else
                    _popup.VerticalOffset = -_popup.AnchorView.Height + Fragments.LayoutHelperExtensions.DipsToPixels(this, 8);
            }
                
            _popup.Show();
            _popup.ListView.OverScrollMode = OverScrollMode.Always;
            
            _onShowListener?.OnShow();
        }

        public void DismissDropDown()
        {
            _popup.Dismiss();
        }

        /// <summary>
        /// Assigning an adapter also gives it to the popup, when one exists, and resets IsMandatory
        /// to false; the first change from null calls SetMandatory on the adapter as a
        /// SpinnerAdapterEx.
        /// </summary>
        public IListAdapter Adapter
        {
            get { return _adapter; }
            set
            {
                _adapter = value;
                _popup?.SetAdapter(_adapter);
                IsMandatory = false;
            }
        }

        public void SetOnDismissListener(PopupWindow.IOnDismissListener dismissListener)
        {
            _onDismissListener = dismissListener;
        }

        public void SetOnShowListener(IOnShowListener showListener)
        {
            _onShowListener = showListener;
        }

        public void SetOnItemClickListener(AdapterView.IOnItemClickListener l)
        {
            _itemClickListener = l;
        }

        public void SetItemConverter(IItemConverter itemConverter)
        {
            _itemConverter = itemConverter;
        }

        /// <summary>
        /// Completion without a clicked row: the view is null and both position and id are -1.
        /// </summary>
        protected void PerformCompletion()
        {
            PerformCompletion(null, -1, -1);
        }

        /// <summary>
        /// Runs when a popup row is clicked and reads the row at position as a
        /// KeyValuePair&lt;string, object&gt;. A null Value or an empty Key clears the selection;
        /// otherwise the key is converted by Primitive, so key "42" with Primitive int stores the
        /// int 42. When the popup isn't showing, nothing is selected. In either case the dropdown
        /// is dismissed if _dropDownDismissedOnCompletion is set.
        /// </summary>
        protected void PerformCompletion(View selectedView, int position, long id)
        {
            if (IsPopupShowing)
            {
                var item = (KeyValuePair<string, object>)((SpinnerAdapterEx)Adapter).GetRawItem(position);
                if (item.Value != null)
                {
                    if (item.Key == string.Empty)
                        SelectedObject = null;
                    else
                        switch (Primitive)
                        {
                            case EModelviewPropPrimitive.@decimal:
                            case EModelviewPropPrimitive.@int:
                                SelectedObject = Convert.ToInt32(item.Key);
                                break;
                            case EModelviewPropPrimitive.@string:
                                SelectedObject = item.Key;
                                break;
                        }                        
                }
                else
                    SelectedObject = null;
            }

            if (_dropDownDismissedOnCompletion)
                DismissDropDown();
        }

        public void ReplaceText(string text)
        {
            // Clears any in-progress IME composing region before the text is replaced; the cursor
            // then goes after the last character.
            ClearComposingText();
            Text = text;
            SetSelection(Text.Length);
        }

        protected override void OnDisplayHint(int hint)
        {
            base.OnDisplayHint(hint);
            // The dropdown is dismissed when the window reports the view as invisible.
            if (hint == (int)ViewStates.Invisible)
            {
                DismissDropDown();
            }
        }

        protected override void OnFocusChanged(bool gainFocus, [GeneratedEnum] FocusSearchDirection direction, Rect previouslyFocusedRect)
        {
            base.OnFocusChanged(gainFocus, direction, previouslyFocusedRect);
            // Losing focus closes the dropdown unless binding is globally disabled; the current
            // fragment's keyboard is hidden on focus gain as well as on loss.
            if (!gainFocus && !DynamicController.DisableBind)
                DismissDropDown();
            SyvatecActivity.Activity?.CurrentDynamicFragment?.HideKeyboard();
        }

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
        }

        /// <summary>
        /// Touch flow: a disabled view gets default handling; a touch consumed by BaseEditText
        /// takes focus and stops there; an unfocused view gets default handling; on a focused view,
        /// a touch-down opens or dismisses the popup depending on the dismiss timeout.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            if (!Enabled)
                return base.OnTouchEvent(e);

            if (BaseEditText.OnTouchEvent(e))
            {
                RequestFocus();
                return true;
            }
            if (!HasFocus)
                return base.OnTouchEvent(e);
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    // Reopens only when more than 200 ms have passed since the last dismissal.
                    // Dismissed at 10,000 ms and pressed at 10,150 ms gives 150, so the dropdown
                    // is dismissed instead; pressed at 10,300 ms, it opens. Focus is cleared
                    // before showing, and ShowDropDown requests it again.
                    if (SystemClock.ElapsedRealtime() - _lastDismissTime > TIMEOUT_POPUP_DISMISS)
                    {
                        ClearFocus();
                        ShowDropDown();
                        return true;
                    }
                    DismissDropDown();
                    break;
            }
            return base.OnTouchEvent(e);
        }

        /// <summary>
        /// Applies a model value to the view. Each case skips a value equal to the current one
        /// unless force is set, increments DynamicController.Sync, and posts the assignment to the
        /// main thread. Sync is decremented after the assignment runs, even if it throws, so it
        /// counts updates not yet applied.
        /// </summary>
        public void DirectBind(EBindingProperties property, object value, bool force)
        {
            if (DynamicController.DisableBind)
                return;
            switch (property)
            {
                case EBindingProperties.SelectedObject:
                    // This is a reference comparison, so a boxed value equal to the current one is
                    // still posted; the SelectedObject setter's Equals check then drops it.
                    if (!force && SelectedObject == value)
                        return;
                    DynamicController.Sync++;
                    Android.App.Application.SynchronizationContext.Post(_ =>
                    {
                        try
                        {
                            SelectedObject = value;
                        }
                        catch { }
                        DynamicController.Sync--;
                    }, null);
                    break;
                case EBindingProperties.Visibility:
                    // The value must be a bool; false maps to Gone, not Invisible, so the hidden
                    // field takes no layout space.
                    ViewStates visible = (bool)value ? ViewStates.Visible : ViewStates.Gone;
                    if (!force && Visibility == visible)
                        return;
                    DynamicController.Sync++;
                    Android.App.Application.SynchronizationContext.Post(_ =>
                    {
                        try
                        {
                            Visibility = visible;
                        }
                        catch { }
                        DynamicController.Sync--;
                    }, null);
                    break;
                case EBindingProperties.IsEnabled:
                    if (!force && Enabled == (bool)value)
                        return;
                    DynamicController.Sync++;
                    Android.App.Application.SynchronizationContext.Post(_ =>
                    {
                        try
                        {
                            Enabled = (bool)value;
                        }
                        catch { }
                        DynamicController.Sync--;
                    }, null);
                    break;
                case EBindingProperties.IsMandatory:
                    // Comparing the nullable IsMandatory with a bool gives false while it is null,
                    // so the first mandatory value is always posted.
                    if (!force && IsMandatory == (bool)value)
                        return;
                    DynamicController.Sync++;
                    Android.App.Application.SynchronizationContext.Post(_ =>
                    {
                        try
                        {
                            IsMandatory = (bool)value;
                        }
                        catch { }
                        DynamicController.Sync--;
                    }, null);
                    break;
            }
        }

        /// <summary>
        /// Records the model path bound to a property, replacing any earlier one; a registered
        /// SelectedObject path routes selection changes to InverseBind instead of the event.
        /// </summary>
        public void SetBind(EBindingProperties property, string bind)
        {
            if (!_bind.ContainsKey(property))
            {
                _bind.Add(property, bind);
            }
            else
                _bind[property] = bind;
        }

        private Dictionary<EBindingProperties, string> _bind = new Dictionary<EBindingProperties, string>();

        /// <summary>
        /// Writes the view's value back into the active function's current view-model item at the
        /// bound path; nothing happens when binding is disabled, when the property has no path, or
        /// when no item is found.
        /// </summary>
        void InverseBind(EBindingProperties property, object value)
        {
            if (DynamicController.DisableBind)
                return;

            if (_bind.ContainsKey(property))
            {
                krnlItem oldValue;
                switch (property)
                {
                    case EBindingProperties.SelectedObject:
                        oldValue = SyvatecService.Service.ActiveFunction.ViewModel.Current.Value.GetItem(_bind[property]);
                        // The comparison is by reference, so a boxed value equal to the stored one
                        // is still written.
                        if (oldValue != null && _selectedObject != oldValue.Value)
                        {
                            oldValue.Value = _selectedObject;
                        }
                        break;
                    case EBindingProperties.IsMandatory:
                        oldValue = SyvatecService.Service.ActiveFunction.ViewModel.Current.Value.GetItem(_bind[property]);
                        // The stored value is cast to bool, so the bound item must hold a bool.
                        if (oldValue != null && _isMandatory != (bool)oldValue.Value)
                        {
                            oldValue.Value = _isMandatory;
                        }
                        break;                        
                }
            }
        }
        
        /// <summary>
        /// When disposing is true, the popup's listeners are detached before the popup itself is
        /// disposed, and the listener and adapter objects are disposed; on the finalizer path only
        /// the references are dropped. The disposed flag makes later calls go straight to the base.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {

                    _popup?.SetOnItemClickListener(null);
                    _popup?.SetOnDismissListener(null);
                    _popup?.Dispose();
                    _onDismissListener?.Dispose();
                    _itemClickListener?.Dispose();
                    _adapter?.Dispose();
                    _bind.Clear();
                }
                // The idea is to set to null so that GC reclaims the null pointers
                _bind = null;
                _popup = null;
                _adapter = null;
                _onDismissListener = null;
                _onShowListener = null;
                _itemClickListener = null;
                _itemConverter = null;
                _selectedObject = null;
                disposed = true;
            }
            base.Dispose(disposing);
        }

        ~SpinnerView()
        {
            Dispose(false);
        }

        /// <summary>
        /// An open popup is dismissed and a closed one is shown.
        /// </summary>
        public override void DropDownEvent(object sender, EventArgs e)
        {
            if (IsPopupShowing)
                DismissDropDown();
            else
                ShowDropDown();
        }

        public SpinnerView(Context context) : base(context)
        {
            Init();
        }

        public SpinnerView(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        public SpinnerView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
            : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        /// <summary>
        /// Creates a fresh SpinnerAdapterEx and chains to the adapter constructor, so a view
        /// inflated from layout gets an adapter; the other constructors leave Adapter null.
        /// </summary>
        public SpinnerView(Context context, IAttributeSet attrs)
            : this(context, attrs, new SpinnerAdapterEx(context))
        {
        }

        /// <summary>
        /// Init must come first, because it creates the popup that the Adapter setter hands the
        /// adapter to; the adapter must be a SpinnerAdapterEx, and its Owner is set to this view.
        /// </summary>
        public SpinnerView(Context context, IAttributeSet attrs, IMvxAdapter adapter)
           : base(context, attrs)
        {
            Init();
            Adapter = adapter;
            (Adapter as SpinnerAdapterEx).Owner = this;
        }

        void Init()
        {
            DropdownIcon = Context.GetString(Resource.String.font_dropdown);
            SaveEnabled = true;
            SaveFromParentEnabled = true;
            var height = Context.Resources.GetDimension(Resource.Dimension.spinnerMinWidth);
            

            // Popup settings come from the theme's spinnerStyle attribute; with null attrs, no
            // layout attributes apply, only theme and style values.
            TypedArray a = Context.ObtainStyledAttributes(null, Resource.Styleable.Spinner, Resource.Attribute.spinnerStyle, 0);

            _popup = new ListPopupWindowEx(Context)
            {
                SoftInputMode = Android.Views.SoftInput.AdjustResize,
                PromptPosition = ListPopupWindow.PositionPromptBelow
            };

            var popupBackground = a.GetDrawable(Resource.Styleable.Spinner_popupBackground);
            if (popupBackground != null)
                _popup.SetBackgroundDrawable(popupBackground);
            // The width falls back to wrap-content when the style gives no dropDownWidth; the
            // height is always wrap-content.
            _popup.Width = a.GetLayoutDimension(Resource.Styleable.Spinner_dropDownWidth, ViewGroup.LayoutParams.WrapContent);
            _popup.Height = ViewGroup.LayoutParams.WrapContent;
            // A picked row goes through PerformCompletion, which converts and stores the
            // selection.
            _popup.SetOnItemClickListener(new DropDownItemClickListener 
            {
                OnItemClickAction = (parent, view, position, id) =>
                {
                    PerformCompletion(view, position, id);
                }
            });
            _popup.SetOnDismissListener(new OnDismissListener
            {
                OnDismissAction = () =>
                {
                    // The dismissal time feeds the touch-down timeout in OnTouchEvent; after it is
                    // recorded, the external dismiss listener, if any, is notified.
                    _lastDismissTime = (int)SystemClock.ElapsedRealtime();
                    if (_onDismissListener != null)
                        _onDismissListener.OnDismiss();
                }
            });

            _popup?.SetAdapter(Adapter);
            // The styled attributes are recycled only after every value has been read from them.
            a.Recycle();

            SetReadOnly();
       }        
    }
}
