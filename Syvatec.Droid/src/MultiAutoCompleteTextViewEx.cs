/*
 * Extends a platform autocomplete field with a chip helper that draws, handles touches and holds
 * prefix, suffix and search text, while the picked items are kept as an array of dynamic objects.
 * Picking a dropdown row appends a clone unless an item with the same display value exists, then
 * clears the typed text. Selection changes re-arrange the chips and either write the array to a
 * bound view-model item or raise SelectedObjectsChanged. Binding updates are posted to the UI
 * synchronization context, bracketed by a shared sync counter. For half a second after dismissal,
 * dropdown requests are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Syvatec.Core;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Kernel;
using Syvatec.Core.Rest.Objects;
using Syvatec.Core.Services;
using Syvatec.Core.ViewModels;
using Syvatec.Droid.Adapter;
using Syvatec.Droid.Interfaces;
using Syvatec.Droid.Listeners;
using Syvatec.Droid.MaterialDesign;
using Color = Android.Graphics.Color;
using Orientation = Android.Widget.Orientation;
using Item = Syvatec.Core.ViewModels.DynamicObject;

namespace Syvatec.Droid
{
	[Register("Syvatec.Droid.MultiAutoCompleteTextViewEx")]
	public class MultiAutoCompleteTextViewEx : AutoCompleteTextView, IBaseEditText, IRefreshSelectedObjects, IBindable
	{
		/// <summary>
		/// Chip helper that most IBaseEditText members forward to.
		/// </summary>
		private Syvatec.Droid.MaterialDesign.ChipEditText _text;
		/// <summary>
		/// Set for 500 ms after the dropdown is dismissed; DropDownEvent ignores requests while it
		/// is true.
		/// </summary>
		private bool _dismissing;
		/// <summary>
		/// System.Timers.Timer raises Elapsed on a thread-pool thread; the handler only clears the
		/// flag and stops the timer.
		/// </summary>
		private System.Timers.Timer _dismissingTimer;
		/// <summary>
		/// The popup list and its window are read in ShowDropDown and cached, so the scroll
		/// listener is attached once per list.
		/// </summary>
		private ListView _listView;
		private ListPopupWindow _listPopup;
		private bool disposed = false;

		/// <summary>
		/// Sets no adapter, unlike the attribute constructors.
		/// </summary>
		public MultiAutoCompleteTextViewEx(Context context) : base(context)
		{
			Init();
		}

		public MultiAutoCompleteTextViewEx(Context context, IAttributeSet attrs) : this(context, attrs, new MultiAutocompleteAdapterEx(context)) { }

		/// <summary>
		/// Casts the adapter to MultiAutocompleteAdapterEx to register this view as its owner.
		/// </summary>
		public MultiAutoCompleteTextViewEx(Context context, IAttributeSet attrs, MvvmCross.Platforms.Android.Binding.Views.IMvxAdapter adapter) : base(context, attrs)
		{
			Init();
			this.Adapter = adapter;
			(this.Adapter as MultiAutocompleteAdapterEx).Owner = this;
		}

		/// <summary>
		/// After the base popup is shown, and only when the adapter pages its data (PageSize other
		/// than -1), uses Java reflection to read AutoCompleteTextView's private mPopup field and
		/// reach the popup list. An endless scroll listener on that list forwards load-more and
		/// free-more requests with the page size to the adapter. The list reference check keeps a
		/// single listener across repeated shows.
		/// </summary>
		public override void ShowDropDown()
		{
			base.ShowDropDown();
			MultiAutocompleteAdapterEx mAdapter = this.Adapter as MultiAutocompleteAdapterEx;
			if (mAdapter.PageSize != -1)
			{
				Java.Lang.Reflect.Field field = Java.Lang.Class.FromType(typeof(AutoCompleteTextView)).GetDeclaredField("mPopup");
				if (field != null)
				{
					field.Accessible = true;
					var value = field.Get(this);
					if (value != null && this._listPopup != value)
					{
						this._listPopup = (ListPopupWindow)value;
					}
				}
				if (this._listView != this._listPopup.ListView)
				{
					this._listView = this._listPopup.ListView;
					this._listView.SetOnScrollListener(new EndlessScrollListener(SyvatecActivity.Activity, mAdapter.PageSize)
					{
						OnLoadMoreAction = (index, pagesize, totalItemsCount, onEnd) =>
						{
							mAdapter.LoadMore(index, pagesize, totalItemsCount, onEnd);
						},
						OnFreeMoreAction = (index, pagesize) =>
						{
							mAdapter.FreeMore(index, pagesize);
						}
					});
				}
			}
		}
		/// <summary>
		/// Null until a paged ShowDropDown has found the popup list.
		/// </summary>
		public ListView ListViewPopup
		{
			get
			{
				return this._listView;
			}
		}

		/// <summary>
		/// Threshold 0 together with EnoughToFilter returning true lets filtering run on empty
		/// text, so the full list can drop down.
		/// </summary>
		private void Init()
		{
			this._text = new Syvatec.Droid.MaterialDesign.ChipEditText(this);
			this.DropdownIcon = Context.GetString(Resource.String.chevron_down);
			this._text.DropDownEvent += DropDownEvent;
			this._dismissingTimer = new System.Timers.Timer() { Interval = 500, Enabled = false };
			this._dismissingTimer.Elapsed += (s, e) =>
			{
				this._dismissingTimer.Enabled = false;
				this._dismissing = false;
			};
			// Every dismissal sets the flag and starts the timer, which fires once because its
			// handler disables it.
			this.SetOnDismissListener(new OnDismissListener() { OnDismissAction = () => { this._dismissing = true; this._dismissingTimer.Enabled = true; } });
			this.SuffixFieldFixed = true;
			base.Threshold = 0;
			this.ShowSoftInputOnFocus = true;
			this.SetSelectAllOnFocus(true);
			this.ItemClick += (sender, itemClickEventArgs) =>
			{
				// The picked row is the adapter's raw item at the clicked position. The current
				// selection is copied into a list, which requires it to be an Item array.
				Item item = ((this.Adapter as MultiAutocompleteAdapterEx).GetRawItem(itemClickEventArgs.Position) as Item);
				IList<Item> objs = null;
				if (this._selectedObjects == null)
				{
					objs = new List<Item>();
				}
				else
				{
					objs = (this._selectedObjects as Item[]).ToList();
				}
				var display = this.CurrentDisplay;
				var newVal = item[display] as string;
				// Duplicates are detected by comparing the display field as strings, so picking an
				// item whose display value matches an existing one adds nothing.
				if (objs.Where(i => i[display].ToString().Equals(newVal)).Count() == 0)
				{
					objs.Add(item.Clone() as Item);
					// Assigns a new array, so the reference check in the SelectedObjects setter
					// never skips it and the chips and binding update.
					this.SelectedObjects = objs.ToArray();
				}
				// Search and text are cleared even when nothing was added.
				this.Search = string.Empty;
				this.Text = string.Empty;
				objs.Clear();
				objs = null;
			};
		}

		/// <summary>
		/// Gaining focus clears the text without filtering. Losing focus with a non-empty selection
		/// leaves a single space, the same text the SelectedObjects setter writes on the first
		/// selection. The fragment scroll runs only on focus gain and while binding is enabled.
		/// </summary>
		protected override void OnFocusChanged(bool gainFocus, [GeneratedEnum] FocusSearchDirection direction, Rect previouslyFocusedRect)
		{
			base.OnFocusChanged(gainFocus, direction, previouslyFocusedRect);
			if (gainFocus)
			{
				this.SetText(string.Empty, false);
			}
			else if (this._selectedObjects != null && (this._selectedObjects as object[]).Count() > 0)
			{
				this.SetText(" ", false);
			}
			if (gainFocus && !DynamicController.DisableBind)
			{
				ScrollToView();
			}
		}

		/// <summary>
		/// Asks the current dynamic fragment to scroll this field into view; nothing happens when
		/// there is no activity.
		/// </summary>
		private void ScrollToView()
		{

			SyvatecActivity.Activity?.CurrentDynamicFragment.ScrollToView(this, false);
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
			// The chip helper is initialized once, on the first measure pass.
			if (!this._text.HasInitialized) { this._text.Initialize(); }
		}

		/// <summary>
		/// Empty override, so errors set through this overload show no popup or icon.
		/// </summary>
		public override void SetError(Java.Lang.ICharSequence error, Android.Graphics.Drawables.Drawable icon)
		{
		}

		/// <summary>
		/// Gives the item field compared on pick. With one display field it is that field, with two
		/// it is the one equal to SearchField, and with any other count it is empty. With fields
		/// code and name and SearchField name, it returns name.
		/// </summary>
		private string CurrentDisplay
		{
			get
			{
				switch (this.CurrentDisplayFields.Count())
				{
					case 1:
						return this.CurrentDisplayFields.First();
					case 2:
						int idx = System.Array.FindIndex(this.CurrentDisplayFields, i => i == this.SearchField);
						return this.CurrentDisplayFields[idx];
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Resets Search and gives the adapter the typed text before base filtering starts, so the
		/// adapter filters against it.
		/// </summary>
		protected override void PerformFiltering(Java.Lang.ICharSequence text, int keyCode)
		{
			this.Search = string.Empty;
			(this.Adapter as MultiAutocompleteAdapterEx).PartialText = text.ToString();
			base.PerformFiltering(text, keyCode);
		}

		/// <summary>
		/// Raised by the chip helper. During the post-dismiss window it is ignored. Otherwise it
		/// passes the current text to the adapter, starts an incremental search when that text is
		/// empty, and shows the dropdown.
		/// </summary>
		private void DropDownEvent(object sender, EventArgs e)
		{
			if (!this._dismissing)
			{
				(this.Adapter as MultiAutocompleteAdapterEx).PartialText = this.Text;
				if (string.IsNullOrEmpty(this.Text))
				{
					(this.Adapter as MultiAutocompleteAdapterEx).IncrementalSearch(this.Text);
				}
				this.ShowDropDown();
			}
		}
		/// <summary>
		/// On explicit disposal, disposes the timer, the chip helper and the adapter, unsubscribes
		/// from the helper and empties the bindings. References are dropped in both paths, and only
		/// once.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing)
				{
					this._dismissingTimer.Enabled = true;
					this._dismissingTimer.Dispose();
					this.SetOnDismissListener(null);
					this._text.DropDownEvent -= DropDownEvent;
					this._text.Dispose();
					this.Adapter.Dispose();
					this._bind.Clear();
				}
				this._bind = null;
				this.SearchField = null;
				this.SearchMode = null;
				this._text = null;
				this._dismissingTimer = null;
				this._currentDisplayFields = null;
				this._selectedObjects = null;
				this._currentDisplayFields = null;
				this.disposed = true;
			}
			base.Dispose(disposing);
		}

		~MultiAutoCompleteTextViewEx()
		{
			Dispose(false);
		}

		#region IBaseEditText

		/// <summary>
		/// Always true, so text of any length, including none, is enough to filter.
		/// </summary>
		public override bool EnoughToFilter()
		{
			return true;
		}

		public void InitActions(jsonComponent_Command[] actions)
		{
			this._text.InternalInitActions(actions);
		}

		public LinearLayout SettingsLayout
		{
			get
			{
				return this._text.SettingsLayout;
			}
		}

		public void HideSheet()
		{
			this._text.HideSheet();
		}

		/// <summary>
		/// TextSize reads back in pixels, so the helper receives the size after unit conversion.
		/// </summary>
		public override void SetTextSize([GeneratedEnum] ComplexUnitType unit, float size)
		{
			base.SetTextSize(unit, size);
			this._text.TextSize = this.TextSize;
		}

		/// <summary>
		/// The helper receives base drawing as a callback and decides when it runs relative to its
		/// own painting.
		/// </summary>
		protected override void OnDraw(Canvas canvas)
		{
			this._text.OnDraw(canvas, () =>
			{
				base.OnDraw(canvas);
			});
		}

		/// <summary>
		/// A disabled field uses base handling only. A touch the chip helper consumes focuses the
		/// field and ends there; otherwise a finger lift asks the current fragment to show the
		/// keyboard before base handling.
		/// </summary>
		public override bool OnTouchEvent(MotionEvent e)
		{
			if (!this.Enabled) return base.OnTouchEvent(e);
			if (this._text.OnTouchEvent(e))
			{
				this.RequestFocus();
				return true;
			}
			switch (e.Action)
			{
				case MotionEventActions.Up:
					SyvatecActivity.Activity?.CurrentDynamicFragment.ShowKeyboard(this);
					break;
			}
			return base.OnTouchEvent(e);
		}

		public bool HasActions
		{
			get
			{
				return this._text.HasActions;
			}
		}

		public string Prefix
		{
			get
			{
				return this._text.Prefix;
			}
			set
			{
				this._text.Prefix = value;
			}
		}

		public string Suffix
		{
			get
			{
				return this._text.Suffix;
			}
			set
			{
				this._text.Suffix = value;
			}
		}

		public string Search
		{
			get
			{
				return this._text.Search;
			}
			set
			{
				this._text.Search = value;
			}
		}

		public string DropdownIcon
		{
			get
			{
				return this._text.DropdownIcon;
			}
			set
			{
				this._text.DropdownIcon = value;
			}
		}

		public bool IsBusy
		{
			get
			{
				return this._text.IsBusy;
			}
			set
			{
				this._text.IsBusy = value;
			}
		}

		/// <summary>
		/// Read by CurrentDisplay to choose the compared field.
		/// </summary>
		private string[] _currentDisplayFields;
		public string[] CurrentDisplayFields
		{
			get
			{
				return _currentDisplayFields;
			}
			set
			{
				this._currentDisplayFields = value;
			}
		}

		public bool SuffixFieldFixed
		{
			get; set;
		}

		public string SearchField
		{
			get; set;
		}

		public string SearchMode
		{
			get; set;
		}

		#endregion

		#region IBindable
		/// <summary>
		/// Binding paths per property, filled by SetBind. When any exist, selection changes are
		/// written back instead of raising SelectedObjectsChanged.
		/// </summary>
		private Dictionary<EBindingProperties, string> _bind = new Dictionary<EBindingProperties, string>();
		/// <summary>
		/// Applies a value from the binding layer unless binding is disabled. Each case skips a
		/// value equal to the current one unless forced, raises DynamicController.Sync, and posts
		/// the assignment to the application synchronization context. The posted action swallows
		/// setter exceptions, so the matching decrement always runs.
		/// </summary>
		public void DirectBind(EBindingProperties property, object value, bool force)
		{
			if (DynamicController.DisableBind) return;
			switch (property)
			{
				case EBindingProperties.Value:
					// Selection values are compared by reference.
					if (!force && this.SelectedObjects == value) return;
					DynamicController.Sync++;
					Application.SynchronizationContext.Post(_ =>
					{
						try
						{
							this.SelectedObjects = value;
						}
						catch { }
						DynamicController.Sync--;
					}, null);
					break;

				case EBindingProperties.Visible:
					// True shows the field; false sets it Gone, not Invisible.
					ViewStates visible = ((bool)value) ? ViewStates.Visible : ViewStates.Gone;
					if (!force && this.Visibility == visible) return;
					DynamicController.Sync++;
					Application.SynchronizationContext.Post(_ =>
					{
						try
						{
							this.Visibility = visible;
						}
						catch { }
						DynamicController.Sync--;
					}, null);
					break;

				case EBindingProperties.Disabled:
					if (!force && this.Enabled == (bool)value) break;
					DynamicController.Sync++;
					Application.SynchronizationContext.Post(_ =>
					{
						try
						{
							this.Enabled = (bool)value;
						}
						catch { }
						DynamicController.Sync--;
					}, null);
					break;
				case EBindingProperties.Error:
					if (force || this.Error != (string)value)
					{
						DynamicController.Sync++;
						Application.SynchronizationContext.Post(_ =>
						{
							try
							{
								this.Error = (string)value;
							}
							catch { }
							DynamicController.Sync--;
						}, null);
					}
					break;
			}
		}
		/// <summary>
		/// Adds or replaces the binding path for a property.
		/// </summary>
		public void SetBind(EBindingProperties property, string bind)
		{
			if (!this._bind.ContainsKey(property))
				this._bind.Add(property, bind);
			else this._bind[property] = bind;
		}
		/// <summary>
		/// Handles only Value. It looks up the item by its binding path in the active function's
		/// current view model and writes the selection there unless the same reference is already
		/// stored.
		/// </summary>
		private void InverseBind(EBindingProperties property, object value)
		{
			if (DynamicController.DisableBind) return;
			if (this._bind.ContainsKey(property))
			{
				switch (property)
				{
					case EBindingProperties.Value:
						Core.Kernel.krnlItem item = SyvatecService.Service.ActiveFunction.ViewModel.Current.Value.GetItem(this._bind[property]);
						if (item != null && this._selectedObjects != item.Value)
						{
							item.Value = this._selectedObjects;
						}
						break;
				}
			}
		}
		#endregion

		public object SelectedObjects
		{
			get { return this._selectedObjects; }
			set
			{
				// Assigning the same reference does nothing. The first non-empty selection after
				// null sets a single space as text, null clears the helper, and every change
				// re-arranges the chips. With bindings registered, the array goes to the view
				// model; otherwise SelectedObjectsChanged fires only for non-null values.
				if (value == this._selectedObjects) return;
				if (this._selectedObjects == null && value != null && value != null && (value as object[]).Count() > 0)
				{
					this.SetText(" ", false);
				}
				this._selectedObjects = value;
				if (value == null)
				{
					this._text.Clear();
				}
				this._text.ArrangeChips();
				if (this._bind.Count != 0)
				{
					InverseBind(EBindingProperties.Value, this._selectedObjects);
				}
				else
				{
					if (value != null)
						FireChanged(this.SelectedObjectsChanged);
				}
			}
		}

		private object _selectedObjects;

		/// <summary>
		/// Sets Search to value and moves the caret to the length of search; code is not read.
		/// </summary>
		public void SetMyText(string search, string value, string code)
		{
			Search = value;
			this.SetSelection(search.Length, search.Length);
		}

		/// <summary>
		/// Occurs when selected objects value has changed.
		/// </summary>
		public event EventHandler SelectedObjectsChanged;

		/// <summary>
		/// Raises the given handler with empty arguments when it has subscribers.
		/// </summary>
		private void FireChanged(EventHandler eventHandler)
		{
			if (eventHandler != null)
			{
				eventHandler(this, System.EventArgs.Empty);
			}
		}
		#region IRefreshSelectedObjects
		public void RefreshSelectedObjects(bool reload)
		{
		}
		#endregion

	}


}
