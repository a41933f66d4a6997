/*
 * An Android autocomplete text box that hands drawing, touch handling, prefix, suffix, search text
 * and action icons to an embedded BaseEditText, and gets its suggestions from an Adapter it casts
 * to AutocompleteAdapterEx. A selection arrives from an item click or from a DirectBind posted to
 * the UI thread, and lands in SelectedObject. That setter renders the item's text and code, then
 * either writes the value back through InverseBind when binding paths are registered or raises
 * SelectedObjectChanged. Typing runs PerformFiltering, which drops the selection before the
 * adapter filters on the partial text. When the adapter pages, ShowDropDown attaches an endless
 * scroll listener to the popup list. A flag and timer, shared by the dismiss listener and
 * DropDownEvent, keep the popup shut for a moment after it closes.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using MvvmCross.Platforms.Android.Binding.Views;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Kernel;
using Syvatec.Core.Rest.Objects;
using Syvatec.Core.ViewModels;
using Syvatec.Core.Services;
using Syvatec.Droid.Adapter;
using Syvatec.Droid.Fragments;
using Syvatec.Droid.Interfaces;
using Syvatec.Droid.Listeners;

namespace Syvatec.Droid
{
    /// <summary>
    /// The Register name lets layout XML and Java code refer to this managed class by that Java
    /// class name.
    /// </summary>
    [Register("Syvatec.Droid.AutoCompleteTextViewEx")]
    public class AutoCompleteTextViewEx : AutoCompleteTextView, IBaseEditText, IBindable
    {
        /// <summary>
        /// Helper that holds the prefix, suffix, search text, dropdown icon, action icons and busy
        /// state. Most IBaseEditText members only forward to it. It is created in Init and disposed
        /// with this view.
        /// </summary>
        private BaseEditText _text = null;
        /// <summary>
        /// Set by the dismiss listener on the UI thread and cleared by the timer's Elapsed handler
        /// on a timer thread. While it is true, DropDownEvent does nothing.
        /// </summary>
        private bool _dismissing = false;
        private Timer _dismissingTimer;
        /// <summary>
        /// The popup list that currently carries the scroll listener. ShowDropDown compares against
        /// it to detect a newly created list.
        /// </summary>
        private ListView _listView;
        /// <summary>
        /// The base class's popup, read by reflection. It stays null while the adapter has paging
        /// turned off.
        /// </summary>
        private ListPopupWindow _listPopup;

#region dispose
        /// <summary>
        /// Guards the cleanup so it runs once, even when Dispose is called again or the finalizer
        /// runs after an explicit dispose.
        /// </summary>
        private bool disposed = false;

		protected override void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
                    // Only the managed resources are touched when disposing. Finalizer calls only
                    // null the references.
                    _dismissingTimer.Enabled = false;
                    _dismissingTimer.Dispose();
                    // The handler is unsubscribed before the helper is disposed, so the helper
                    // keeps no delegate pointing back at this view.
                    _text.DropDownEvent -= DropDownEvent;
                    _text.Dispose();
                    // The null-conditional covers a list that was never created, which happens
                    // when paging is off or the drop-down never opened.
                    _listView?.SetOnScrollListener(null);
                    SetOnDismissListener(null);
                    this.Adapter?.Dispose();
                    _bind.Clear();
		        }
                _bind = null;
                this.SearchField = null;
                this.SearchMode = null;
                _text = null;
                _dismissingTimer = null;
                _currentDisplayFields = null;
                _selectedObject = null;
                _currentDisplayFields = null;
                _listPopup = null;
                _listView = null;
		        disposed = true;
			}
			// The base Dispose runs on every call, including repeat calls after the fields have
			// already been nulled.
			base.Dispose(disposing);
		}

        ~AutoCompleteTextViewEx()
        {
            // Passing false means only the references are dropped. Timer, helper and adapter
            // cleanup is skipped.
            Dispose(false);
        }
        #endregion

        /// <summary>
        /// Backing field for CurrentDisplayFields. Assigning it through the property also
        /// re-renders the selection.
        /// </summary>
        private string[] _currentDisplayFields = null;
        /// <summary>
        /// Backing field for ReloadItemsSource. DirectBind compares incoming bool values against
        /// it.
        /// </summary>
        private bool _roloadItemsSource = false;
        /// <summary>
        /// Null means nothing is selected. PerformFiltering nulls it directly so that the setter
        /// does not wipe the text being typed.
        /// </summary>
        private object _selectedObject = null;
        /// <summary>
        /// Maps each bound property to its view model path. Once any entry exists, changes go
        /// through InverseBind instead of events. A property missing from a non-empty map therefore
        /// gets neither a write-back nor an event.
        /// </summary>
        private Dictionary<EBindingProperties, string> _bind = new Dictionary<EBindingProperties, string>();

        public AutoCompleteTextViewEx(Context context) : base(context)
        {
            // This constructor assigns no adapter. An AutocompleteAdapterEx must be set before
            // typing, clicking an item or showing the drop-down, because those paths cast Adapter.
            Init();
        }

        /// <summary>
        /// Constructor used for layout inflation. It supplies a fresh AutocompleteAdapterEx.
        /// </summary>
        public AutoCompleteTextViewEx(Context context, IAttributeSet attrs) : this(context, attrs, new AutocompleteAdapterEx(context))
        {
        }

        public AutoCompleteTextViewEx(Context context, IAttributeSet attrs, IMvxAdapter adapter) :base(context, attrs)
        {
            // Init runs before the adapter is assigned. The adapter must be an
            // AutocompleteAdapterEx, because the next line casts it to give the adapter this view
            // as its Owner.
            Init();
            this.Adapter = (IListAdapter)adapter;
            ((AutocompleteAdapterEx)this.Adapter).Owner = this;

        }

        //OnShow, hacemos scrollistener
        public override void ShowDropDown()
        {
            // The base call goes first so that the popup and its list view exist before reflection
            // reads them.
            base.ShowDropDown();
            AutocompleteAdapterEx adapter = (AutocompleteAdapterEx)this.Adapter;
            // A PageSize of -1 means no paging. Otherwise reflection reads the base class's
            // private mPopup to reach the popup's list and attach the scroll listener.
            if (adapter.PageSize != -1)
            {
                // GetDeclaredField only finds fields declared by the named Java class itself. The
                // lookup therefore targets AutoCompleteTextView, not this subclass.
                var mPopup = Java.Lang.Class.FromType(typeof(AutoCompleteTextView)).GetDeclaredField("mPopup");
                if (mPopup != null)
                {
                    mPopup.Accessible = true;
                    var popup = mPopup.Get(this);
                    // The reference check skips the cast when the popup is already the one cached.
                    if (popup != null && _listPopup != popup)
                    {
                        _listPopup = (ListPopupWindow)popup;
                    }
                }
                // The listener is reattached only when the popup has created a new list view, so
                // one list never gets several listeners.
                if (_listView != _listPopup.ListView)
                {
                    _listView = _listPopup.ListView;
                    // The listener pages by the adapter's PageSize. Loading more forwards the
                    // index, page size, item count and completion callback to adapter.LoadMore.
                    // Freeing forwards the index and page size to adapter.FreeMore.
                    _listView.SetOnScrollListener(new EndlessScrollListener(Context as SyvatecActivity, adapter.PageSize) { OnLoadMoreAction = (index, pagesize, totalItemsCount, onEnd) => adapter.LoadMore(index, pagesize, totalItemsCount, onEnd), OnFreeMoreAction = (index, pagesize) => adapter.FreeMore(index, pagesize) });
                }
            }
            
        }
        /// <summary>
        /// Returns null until a paged drop-down has been shown once.
        /// </summary>
        public ListView ListViewPopup
        {
            get
            {
                return _listView;
            }
        }

        private void Init()
        {
            // The helper must exist before DropdownIcon is set on the next line, because that
            // setter forwards to it.
            _text = new BaseEditText(this);
            DropdownIcon = Context.GetString(Resource.String.default_dropdown_icon);
            _text.DropDownEvent += DropDownEvent;
            // A half-second timer, kept disabled until a dismiss starts it.
            _dismissingTimer = new Timer
            {
                Interval = 500,
                Enabled = false
            };

            // After a dismiss, drop-down requests are ignored for 500 ms so the touch that closed
            // the popup does not reopen it at once. The Elapsed handler runs on a timer thread.
            _dismissingTimer.Elapsed +=  delegate
            {
                // Disabling the timer inside its own handler makes each dismiss a single 500 ms
                // delay rather than a repeating tick.
                _dismissingTimer.Enabled = false;
                _dismissing = false;
            };

            SetOnDismissListener(new OnDismissListener
            {
                OnDismissAction = delegate
                {
                    _dismissing = true;
                    _dismissingTimer.Enabled = true;
                }
            });

            // By default the item code is shown as a suffix after the text.
            SuffixFieldFixed = true;
            // A threshold of 0, together with EnoughToFilter always returning true, lets an empty
            // text show the full list.
            Threshold = 0;

            ShowSoftInputOnFocus = true;
            //Fix Bug Wrong Cursor Position
            SetSelectAllOnFocus(true);

            // The clicked raw item is cast to DynamicObject. The SelectedObject setter then
            // renders its text and code and notifies the binding or the listeners.
            ItemClick += delegate (object sender, AdapterView.ItemClickEventArgs itemClickEventArgs)
            {
                DynamicObject dynObject =  ((AutocompleteAdapterEx)this.Adapter).GetRawItem(itemClickEventArgs.Position) as DynamicObject;
                // A clone is stored so later changes to adapter items do not alter the selection,
                // and the adapter is then emptied.
                SelectedObject = (DynamicObject)dynObject.Clone();
                ((AutocompleteAdapterEx)this.Adapter).Clear();
            };
        }

        /// <summary>
        /// The field is nulled directly rather than through SelectedObject. Going through the
        /// setter would reset the text to empty while the user is typing.
        /// </summary>
        protected override void PerformFiltering(Java.Lang.ICharSequence text, int keyCode)
        {
            // Any typing clears the current selection and notifies the binding or listeners before
            // the new text is filtered.
            Search = string.Empty;
            if (_selectedObject != null)
            {
                _selectedObject = null;
                if (_bind.Count != 0)
                    InverseBind(EBindingProperties.SelectedObject, _selectedObject);
                else
                    FireChanged(SelectedObjectChanged);
            }
            ((AutocompleteAdapterEx)Adapter).PartialText = text.ToString();
            // PartialText is set before the base filter runs, so the adapter sees the current text
            // when it filters.
            base.PerformFiltering(text, keyCode);
        }

        /// <summary>
        /// Opens the list filtered by the whole current text, unless a dismiss happened within the
        /// last 500 ms.
        /// </summary>
        private void DropDownEvent(object sender, EventArgs e)
        {
            if (!_dismissing)
            {
                ((AutocompleteAdapterEx)Adapter).PartialText = Text;
                ShowDropDown();
            }
        }

        public override bool EnoughToFilter()
        {
            // Always true, so any text length, including zero, starts a filter.
            return true;
        }

        #region IBaseEditText

        public void InitActions(jsonComponent_Command[] actions)
        {
            // The actions are passed to the helper, which owns and draws them.
            _text.InternalInitActions(actions);
        }

        public LinearLayout SettingsLayout
        {
            get { return _text.SettingsLayout; }
        }

        public void HideSheet()
        {
            _text.HideSheet();
        }

       public override void SetTextSize([GeneratedEnum] ComplexUnitType unit, float size)
        {
            // The base call converts the unit to pixels, and TextSize then reads that pixel value
            // back for the helper. At a scaled density of 2, for example, 14 sp becomes 28 px.
            base.SetTextSize(unit, size);
            _text.TextSize = TextSize;
        }

        protected override void OnDraw(Canvas canvas)
        {
            // The helper receives the base draw as a callback, so it decides when the normal text
            // is drawn relative to its own decorations.
            _text.OnDraw(canvas, () =>
            {
                base.OnDraw(canvas);
            });
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            // When the view is disabled, the base handling runs so the embedded action icons stay
            // inert.
            if (!Enabled)
                return base.OnTouchEvent(e);
            // A touch the helper consumes, such as one on its icons, takes focus and never reaches
            // the base class.
            if (_text.OnTouchEvent(e))
            {
                RequestFocus();
                return true;
            }

            switch (e.Action)
            {
                case MotionEventActions.Up:
                    // On finger up, the current fragment is asked to show the keyboard. The event
                    // then still goes to the base class for normal caret handling.
                    SyvatecActivity.Activity?.CurrentDynamicFragment?.ShowKeyboard(this);
                    break;
            }
            return base.OnTouchEvent(e);
        }

        public bool HasActions
        {
            get { return _text.HasActions; }
        }

        /// <summary>
        /// Prefix, Suffix, Search, DropdownIcon and IsBusy keep no state here and read and write
        /// the helper directly.
        /// </summary>
        public string Prefix
        {
            get { return _text.Prefix; }
            set { _text.Prefix = value; }
        }

        public string Suffix
        {
            get { return _text.Suffix; }
            set { _text.Suffix = value; }
        }

        public string Search
        {
            get { return _text.Search; }
            set { _text.Search = value; }
        }

        public string DropdownIcon
        {
            get { return _text.DropdownIcon; }
            set { _text.DropdownIcon = value; }
        }

        public bool IsBusy
        {
            get { return _text.IsBusy; }
            set { _text.IsBusy = value; }
        }

        public string[] CurrentDisplayFields
        {
            get { return _currentDisplayFields; }
            set
            {
                _currentDisplayFields = value;
                // Changing the display fields re-renders the selected item's text and code, or
                // clears them when nothing is selected.
                if (SelectedObject != null)
                {
                    string displayPrefix;
                  // The adapter returns the display text and, through the out parameter, the item
                  // code that goes in the prefix or suffix.
                  string displayTest = ((AutocompleteAdapterEx)this.Adapter).ConvertToString(SelectedObject as DynamicObject, out displayPrefix);
                  base.SetText(displayTest, false);
                  // The empty second argument clears Search, and the caret lands after the
                  // displayed text.
                  SetMyText(displayTest, string.Empty, displayPrefix);
                }
                else
                {
                    SetMyText(string.Empty, string.Empty, string.Empty);
                }

            }
        }

        /// <summary>
        /// True places the item code in the suffix, false in the prefix. The SelectedObject setter
        /// and SetMyText both read it.
        /// </summary>
        public bool SuffixFieldFixed { get; set; }
        /// <summary>
        /// SearchField and SearchMode are only stored on this view, and are cleared on dispose.
        /// </summary>
        public string SearchField { get; set; }

        public string SearchMode { get; set; }

        public bool ReloadItemsSource
        {
            get { return _roloadItemsSource; }
            set
            {
                // The new value is published before any reload starts, so the bound model sees
                // true while the reload runs.
                _roloadItemsSource = value;
                if (_bind.Count != 0)
                    InverseBind(EBindingProperties.ReloadItemSource, value);
                else
                    FireChanged(this.ReloadItemsSourceChanged);

                if (value)
                {
                    // The reload runs off the UI thread. Setting the property back to false
                    // afterwards always notifies the binding, even if the reload throws.
                    System.Threading.Tasks.Task.Run(() =>
                    {
                        // The inner task is started from a pool thread. The outer task finishes as
                        // soon as it has queued the inner one.
                        System.Threading.Tasks.Task.Run(() =>
                        {
                            try
                            {
                                ((AutocompleteAdapterEx)this.Adapter).ReloadItemsSource();
                            }
                            finally
                            {
                                // This re-enters the setter with false, which notifies again but
                                // starts no reload. It runs on a pool thread, not the UI thread.
                                ReloadItemsSource = false;
                            }
                        });
                    });
                }
            }
        }

        /// <summary>
        /// Applies a value from the view model to the control. Properties not handled by the switch
        /// are ignored without error.
        /// </summary>
        public void DirectBind(EBindingProperties property, object value, bool force)
        {
            // DisableBind suppresses both directions of binding. Each accepted value is posted to
            // the UI thread, and Sync counts the updates still pending until that posted work
            // runs.
            if (DynamicController.DisableBind)
                return;
            switch (property)
            {
                case EBindingProperties.SelectedObject:
                    {
                        //si me llega del set, y es igual al anterior, no hacemos nada
                        if (!force)
                        {
                            // Reference comparison: an equal but distinct object still reapplies
                            // the selection. The force flag skips the check entirely.
                            if (SelectedObject == value)
                                return;
                        }
                        try
                        {
                            DynamicController.Sync++;
                            // Sync is raised before posting and lowered in the posted work's
                            // finally block, so a setter that throws still leaves the count
                            // balanced.
                            Application.SynchronizationContext.Post(_ =>
                            {
                                try
                                {
                                    // If the value differs from the current model item, the setter
                                    // can call InverseBind and write back. When it matches,
                                    // nothing is written.
                                    SelectedObject = value;
                                }
                                catch
                                {
                                    //DO NOTHING
                                }
                                finally
                                {
                                    DynamicController.Sync--;
                                }
                            }, null);
                        }
                        catch { throw; }
                    }
                    return;
                case EBindingProperties.ReloadItemSource:
                    {
                        if (value == null)
                            return;
                        // A null value is ignored, and any non-bool value throws on the cast.
                        if (_roloadItemsSource == (bool)value)
                            return;
                        try
                        {
                            DynamicController.Sync++;
                            Application.SynchronizationContext.Post(_ =>
                            {
                                try
                                {
                                    // The property setter notifies the model and, for true, starts
                                    // the background reload.
                                    ReloadItemsSource = (bool)value;
                                }
                                catch
                                {
                                    //DO NOTHING
                                }
                                finally
                                {
                                    DynamicController.Sync--;
                                }
                            }, null);
                        }
                        catch { throw; }
                    }
                    return;
                case EBindingProperties.Visible:
                    {
                        // Visible maps to Visible or Gone, so a hidden control takes no layout
                        // space.
                        bool v = (bool)value;
                        ViewStates visible = v ? ViewStates.Visible : ViewStates.Gone;
                        if (!force)
                        {
                            // The comparison uses the mapped state, so, for example, false against
                            // an already Gone view is skipped.
                            if (Visibility == visible)
                                return;
                        }
                        try
                        {
                            DynamicController.Sync++;
                            Application.SynchronizationContext.Post(_ =>
                            {
                                try
                                {
                                    Visibility = visible;
                                }
                                catch
                                {
                                    //DO NOTHING
                                }
                                finally
                                {
                                    DynamicController.Sync--;
                                }
                            }, null);
                        }
                        catch { throw; }
                    }
                    return;
                case EBindingProperties.Enabled:
                    {
                        // This cast throws for a null or non-bool value, and the throw happens
                        // before anything is posted.
                        bool v = (bool)value;
                        if (!force)
                        {
                            if (Enabled == v)
                                return;
                        }
                        try
                        {
                            DynamicController.Sync++;
                            Application.SynchronizationContext.Post(_ =>
                            {
                                try
                                {
                                    Enabled = v;
                                }
                                catch
                                {
                                    //DO NOTHING
                                }
                                finally
                                {
                                    DynamicController.Sync--;
                                }
                            }, null);
                        }
                        catch { throw; }
                    }
                    return;
                case EBindingProperties.Error:
                    {
                        if (!force)
                        {
                            // This is a string value comparison, unlike the reference check used
                            // for SelectedObject.
                            if (Error == (string)value)
                                return;
                        }

                        try
                        {
                            DynamicController.Sync++;
                            Application.SynchronizationContext.Post(_ =>
                            {
                                try
                                {
                                    Error = (string)value;
                                }
                                catch
                                {
                                    //DO NOTHING
                                }
                                finally
                                {
                                    DynamicController.Sync--;
                                }
                            }, null);
                        }
                        catch { throw; }
                    }
                    return;
            }
        }

        /// <summary>
        /// After the first call the map is non-empty, so SelectedObjectChanged and
        /// ReloadItemsSourceChanged are no longer raised.
        /// </summary>
        public void SetBind(EBindingProperties property, string bind)
        {
            // Rebinding a property replaces its earlier binding path.
            if (!_bind.ContainsKey(property))  
                _bind.Add(property, bind);
            else
                _bind[property] = bind;
        }


        /// <summary>
        /// Writes the control's state into the current view model item named by the binding path,
        /// and only when it differs, so the direct bind that follows sees no change.
        /// </summary>
        private void InverseBind(EBindingProperties property, object value)
        {
            // DisableBind returns early here too, so no model write happens while binding is
            // disabled.
            if (DynamicController.DisableBind)
                return;
            if (_bind.ContainsKey(property))
            {
                krnlItem item;
                switch (property)
                {
                    case EBindingProperties.SelectedObject:
                        {
                            // The binding path is resolved against the active function's current
                            // view model. A path that finds no item is ignored.
                            item = SyvatecService.Service.ActiveFunction.ViewModel.Current.Value.GetItem(_bind[property]);
                            if (item != null)
                            {
                                // Reference comparison. The model item is written only when it
                                // holds a different object.
                                if (_selectedObject != item.Value)
                                    item.Value = _selectedObject;
                            }
                        }
                        return;
                    case EBindingProperties.ReloadItemSource:
                        {
                            item = SyvatecService.Service.ActiveFunction.ViewModel.Current.Value.GetItem(_bind[property]);
                            if (item != null)
                            {
                                // The model item's value is cast to bool. The write happens only
                                // when it differs from the control's flag.
                                if (_roloadItemsSource != (bool)item.Value)
                                    item.Value = _roloadItemsSource;
                            }
                        }
                        return;
                }
            }
        }

        public event EventHandler SelectedObjectChanged;

        public object SelectedObject
        {
            get
            {
                return _selectedObject;
            }
            set
            {
                // Re-setting the same object only reselects the text. It does not redraw or
                // notify.
                if (_selectedObject == value)
                {
                    if (value != null)
                    {
                        this.SetSelection(0, this.Text.Length);
                    }
                    return;
                }

                if (value != null)
                {
                    string displayPrefix;
                    // A value that is not a DynamicObject reaches ConvertToString as null.
                    string displayTest = ((AutocompleteAdapterEx)this.Adapter).ConvertToString(value as DynamicObject, out displayPrefix);
                    // With a fixed suffix field, the item's code is shown after the text.
                    // Otherwise it is shown before the text.
                    if (!SuffixFieldFixed)
                    {
                        Prefix = displayPrefix;
                        Suffix = string.Empty;
                    }
                    else
                    {
                        Prefix = string.Empty;
                        Suffix = displayPrefix;
                    }
                    Search = string.Empty;
                    // The false argument sets the text without running the filter, so
                    // PerformFiltering does not clear the selection that is being set.
                    base.SetText(displayTest, false);
                    // The whole text is selected, so the next keystroke replaces it and triggers
                    // filtering.
                    this.SetSelection(0, displayTest.Length);
                }
                else
                {
                    Prefix = string.Empty;
                    Suffix = string.Empty;
                    Search = string.Empty;
                    base.SetText(string.Empty, false);
                    // With no selection, the caret sits at the start of the now empty text.
                    this.SetSelection(0);
                }

                // The field is assigned only after rendering, so during rendering it still holds
                // the previous selection.
                _selectedObject = value;
                if (_bind.Count != 0)
                    InverseBind(EBindingProperties.SelectedObject, _selectedObject);
                else
                    FireChanged(SelectedObjectChanged);

            }
        }
        #endregion

        /// <summary>
        /// Only the length of search is used, to place the caret. The value argument becomes the
        /// Search text, and code goes to the prefix or suffix. For example, SetMyText("abc", "",
        /// "X1") with a fixed suffix sets Suffix to "X1", clears Search and puts the caret at 3.
        /// </summary>
        public void SetMyText(string search, string value, string code)
        {
            if (!SuffixFieldFixed)
            {
                Prefix = code;
                Suffix = string.Empty;
            }
            else
            {
                Prefix = string.Empty;
                Suffix = code;
            }
            Search = value;
            // The caret is placed after the search text's length, while the displayed text itself
            // is not changed here.
            this.SetSelection(search.Length, search.Length);
        }

        public event EventHandler ReloadItemsSourceChanged;

        /// <summary>
        /// Raises the event with this view as the sender. With no subscribers, it does nothing.
        /// </summary>
        private void FireChanged(EventHandler eventHandler)
        {
            if (eventHandler != null)
                eventHandler(this, EventArgs.Empty);
        }

        protected override void OnFocusChanged(bool gainFocus, [GeneratedEnum] FocusSearchDirection direction, Rect previouslyFocusedRect)
        {
            base.OnFocusChanged(gainFocus, direction, previouslyFocusedRect);

            // Focus gained while binding is disabled does not scroll the form.
            if (gainFocus && !DynamicController.DisableBind)
            {
                ScrollToView();
            }
        }

        private void ScrollToView()
        {
            // Nothing happens when there is no current activity or dynamic fragment.
            SyvatecActivity.Activity?.CurrentDynamicFragment?.ScrollToView(this, true);
        }
    }
}
