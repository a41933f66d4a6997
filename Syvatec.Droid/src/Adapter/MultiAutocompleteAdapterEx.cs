/*
 * Drives a text box's incremental autocomplete: each change of the typed text waits 300 ms,
 * cancels the earlier wait, and then either narrows the rows already held or asks the service for
 * new ones through a configured action. Rows are held in one of two shapes: a ConcurrentDictionary
 * keyed by row position when the selector has a page size, filled page by page as the list
 * scrolls, or an ObservableCollection otherwise. After each search the first row is split into the
 * typed part and a suggested remainder and handed back to the owning text box. The nested filter
 * remembers the last applied search and its row count, which decide whether the next search can
 * stay local; Clear resets them. A menu of searchable fields, each in starts-with and contains
 * mode, is built into the owner's settings layout and sets the field and mode that later searches
 * use.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

using MvvmCross;
using MvvmCross.Binding;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Extensions;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Services;
using Syvatec.Core.ViewModels;
using Syvatec.Core.Rest.Objects;
using Syvatec.Droid.Fragments;
using Syvatec.Droid.Utils;

namespace Syvatec.Droid.Adapter
{
	public class MultiAutocompleteAdapterEx : MvxAdapter, IFilterable
	{
		#region Private Fields

		/// <summary>
		/// Selector settings with the searchable fields, page size and action names; null when
		/// built from a plain context, and then searches go through OnNeedData without paging.
		/// </summary>
		private jsonMultiObjectSelector _autocomplete;
		/// <summary>
		/// Source for the pending debounced search; cancelled and replaced on every
		/// IncrementalSearch call.
		/// </summary>
		private CancellationTokenSource _token = null;
		private string _partialText;
		#region IDisposable Support

		private bool disposed;

		#endregion

		#endregion

		#region Public Properties

		public MultiAutoCompleteTextViewEx Owner { get; set; }

		public string PartialText {
			get { return _partialText; }
			set {
				// A change only in letter case, e.g. "Ab" to "ab", or a first value that is null,
				// empty or whitespace, is ignored and starts no search.
				if ((_partialText != null && value != null && _partialText.ToLower() == value.ToLower ())
					|| (_partialText == null &&	(string.IsNullOrEmpty (value) || string.IsNullOrWhiteSpace (value)))) 
				{
					return;
				}
				_partialText = value;
				// Every accepted change starts a new debounced search with the new text.
				IncrementalSearch (_partialText);
			}
		}

		#endregion

		#region Public Methods

		public void IncrementalSearch(string search)
		{
			// Cancelling the earlier source stops its pending delay or search, so only the latest
			// text reaches the filter.
			_token?.Cancel ();
			_token = new CancellationTokenSource ();
			Task.Run(async () => { 
				var _cancellation = _token.Token;
				Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;
				try
				{
					// The delay is cancelled when another call arrives meanwhile, so typing "abc"
					// quickly runs one search for "abc" instead of three.
					await Task.Delay (300, _cancellation);
					
					_cancellation.ThrowIfCancellationRequested ();
					Owner.IsBusy = true;
					// The filter chooses between local narrowing and a service request;
					// exceptions, cancellation included, end in the empty catch below.
					await (this.Filter as MyFilter).IncrementalSearch (search, _cancellation);
					Owner.IsBusy = false;

				}
				catch (Exception)
				{ 
				}
			}, _token.Token);
		}

		/// <summary>
		/// Resets the filter's remembered search and keeps only the selected objects as rows.
		/// </summary>
		public void Clear()
		{
			(this.Filter as MyFilter).Clear ();
		}

		#endregion

		#region Constructors

		public MultiAutocompleteAdapterEx(Context context) 
			: this(context, MvxAndroidBindingContextHelpers.Current())
		{
		}

		/// <summary>
		/// Row source used when no selector settings are given: it receives the search parameters
		/// and returns the matching rows.
		/// </summary>
		public Func<DynamicObject, System.Threading.Tasks.Task<DynamicObject[]>> OnNeedData { get; set; }

		/// <summary>
		/// Row count reported by Count for paged rows; -1 means no known total, which also allows a
		/// narrower search to be filtered locally.
		/// </summary>
		private int TotalRecord { get; set; } = -1;

		public MultiAutocompleteAdapterEx(Context context, IMvxAndroidBindingContext bindingContext)
			: base(context, bindingContext)
		{
			// GetItem then returns each row's search-field text instead of the row object.
			ReturnSingleObjectFromGetItem = true;
			// The adapter's own filter; searches enter it through IncrementalSearch, not through
			// Android filtering.
			Filter = new MyFilter (this);
			ItemsSource = new ObservableCollection<DynamicObject> ();
		}

		public MultiAutocompleteAdapterEx(MultiAutoCompleteTextViewEx textView, IMvxAndroidBindingContext bindingContext, jsonMultiObjectSelector autocomplete) 
			: base(textView.Context, bindingContext)
		{
			this.Owner = textView;
			this._autocomplete = autocomplete;
			this.ReturnSingleObjectFromGetItem = true;
			this.Filter = new MyFilter (this);

			// The field marked default, or else the first one, sets the initial search field,
			// display fields and suffix rule.
			var default_searchable = _autocomplete.searchablefields.Where (i => i.isdefault).FirstOrDefault () ??
				_autocomplete.searchablefields [0];

			DisplayFields = default_searchable.displayprops.Split (',');
			Owner.CurrentDisplayFields = default_searchable.displaytextprops.Split (',');

			Owner.SearchField = default_searchable.name;
			Owner.SuffixFieldFixed = default_searchable.suffixfixed;
			// Searches start in starts-with mode, so only the default field's starts-with row is
			// highlighted below.
			Owner.SearchMode = "sw";

			foreach (var field in _autocomplete.searchablefields)
			{
				// Two menu rows per field: starts-with ("sw") and contains ("lk").
				AddMenuItem (textView.Context, textView.SettingsLayout, field, "sw", ((Owner.SearchMode == "sw") && (Owner.SearchField == field.name)) ? true :  false);
				AddMenuItem (textView.Context, textView.SettingsLayout, field, "lk", ((Owner.SearchMode == "lk") && (Owner.SearchField == field.name)) ? true :  false);
			}
			ItemsSource = new ObservableCollection<DynamicObject> ();
		}

		#endregion

		#region IDisposable Support

		/// <summary>
		/// The filter and token source are disposed only on an explicit call; the references are
		/// cleared on both paths, including the finalizer.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					(this.Filter as MyFilter)?.Dispose();
					_token?.Dispose();
				}

				this.Filter = null;
				this.DisplayFields = null;
				this._autocomplete = null;
				this.Owner = null;
				_selected_cell = null;
				_token = null;

				disposed = true;
			}
			base.Dispose(disposing);
		}

		~MultiAutocompleteAdapterEx()
		{
			Dispose(false);
		}
		#endregion

		public string[] DisplayFields { get; set; }

		/// <summary>
		/// Highlighted menu row; a touch on another row restores its ripple background.
		/// </summary>
		private LinearLayout _selected_cell;

		/// <summary>
		/// Builds one 48-dip menu row with an icon and a "title (starts with|contains)" label, adds
		/// it to the layout, and wires a touch handler that switches searching to this field and
		/// mode.
		/// </summary>
		private LinearLayout AddMenuItem(Context context, LinearLayout layout, jsonSearchableField field, string mode, bool is_current = false)
		{
			var margin_left = (int)context.Resources.GetDimension (Resource.Dimension.abc_list_item_padding_horizontal_material);
			var margin_right = (int)context.Resources.GetDimension (Resource.Dimension.abc_action_bar_content_inset_material);

			var cell = new LinearLayout (context) {
				LayoutParameters = new LinearLayout.LayoutParams (ViewGroup.LayoutParams.MatchParent, this.Owner.DipsToPixels (48)),
				Orientation = Orientation.Horizontal
			};
			if (is_current)
			{
				cell.SetBackgroundColor (new Color (224, 224, 224));
				_selected_cell = cell;
			}
			else
			{
				cell.SetBackgroundResource (Resource.Drawable.RippleLight);
			}
			layout.AddView (cell);

			TextAwesome icon = new TextAwesome (context);
			icon.LayoutParameters = new LinearLayout.LayoutParams ((int)context.Resources.GetDimension (Resource.Dimension.abc_control_inset_material), ViewGroup.LayoutParams.WrapContent) {
				LeftMargin = margin_left,
				RightMargin = margin_right,
				Gravity = GravityFlags.CenterVertical,
			};
			icon.Text = mode == "sw" ? context.GetString (Resource.String.fa_fonticon_370) : context.GetString (Resource.String.fa_fonticon_374);
			icon.SetTextSize (Android.Util.ComplexUnitType.Sp, 24);

			cell.AddView (icon);

			var label_item = new TextView (context) {
				LayoutParameters = new LinearLayout.LayoutParams (0, ViewGroup.LayoutParams.WrapContent) {
					Weight = 1,
					LeftMargin = margin_right,
					RightMargin = margin_left,
					Gravity = GravityFlags.CenterVertical
				},
				Text = string.Format("{0} ({1})",field.title, mode == "sw" ? "starts with" : "contains")
			};

			cell.AddView (label_item);
			cell.Touch += (sender, e) => 
			{
				// Acting only on Up applies the choice once, when the finger lifts.
				if (e.Event.Action == MotionEventActions.Up)
				{
					Owner.SearchField = field.name;
					Owner.SuffixFieldFixed = field.suffixfixed;
					Owner.SearchMode = mode;
					// Display and text fields follow the chosen field, so list rows and
					// ConvertToString use the new set from the next bind.
					DisplayFields = field.displayprops.Split(',');
					Owner.CurrentDisplayFields = field.displaytextprops.Split(',');
					cell.SetBackgroundColor (new Color (238, 238, 238));
					// The previous row gets its ripple back before this one becomes the selected
					// row.
					_selected_cell.SetBackgroundResource (Resource.Drawable.RippleLight);
					_selected_cell = cell;

					Owner.HideSheet ();
				}
			};
			return cell;
		}

		public bool ReturnSingleObjectFromGetItem { get; set; }

		/// <summary>
		/// Returns the text of the search field and puts the other display fields into code. With
		/// two fields the code is the field that is not searched. With more fields the other
		/// non-empty values are joined with ", ". A row whose page is not loaded yet (null) gives
		/// empty texts.
		/// </summary>
		public string ConvertToString(DynamicObject record, out string code)
		{
			if ((object)record == null) {
				code = string.Empty;
				return string.Empty;
			}
			// The number of text fields decides how the row text and code are split.
			int fields_count = this.Owner.CurrentDisplayFields.Count ();
			int search_index;
			switch (fields_count) {
			case 2:
				// Example: text fields ["code","name"] with search field "name" give index 1, so
				// the code comes from field 1 - 1 = 0, "code", and the returned text from "name".
				search_index = Array.FindIndex (this.Owner.CurrentDisplayFields, i => i == this.Owner.SearchField);
				code = record [this.Owner.CurrentDisplayFields [1 - search_index]] as string ?? string.Empty;
				return record [this.Owner.CurrentDisplayFields [search_index]] as string ?? string.Empty;
			case 1:
				code = string.Empty;
				return record [this.Owner.CurrentDisplayFields.First ()] as string ?? string.Empty;
			case 0:
				code = string.Empty;
				return string.Empty;
			default:
				search_index = Array.FindIndex (this.Owner.CurrentDisplayFields, i => i == this.Owner.SearchField);
				// Example: fields ["a","b","c"], search field "b", values "x", "", "z" give code
				// "x, z"; empty values are dropped before joining.
				code = string.Join (", ",this.Owner.CurrentDisplayFields.Where (i => i != this.Owner.SearchField)
					.Select(i => record[i] as string ?? string.Empty).Where(i => !string.IsNullOrEmpty(i)));
				return record [this.Owner.CurrentDisplayFields [search_index]] as string ?? string.Empty;
			}
		}

		public override Java.Lang.Object GetItem(int position)
		{
			// A row whose page is not loaded yet is null from GetRawItem and becomes an empty
			// string here.
			if (ReturnSingleObjectFromGetItem)
			{
				string code;
				return new Java.Lang.String(ConvertToString(GetRawItem(position) as DynamicObject, out code));
			}

			return base.GetItem(position);
		}

		protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
		{
			// Every row uses the built-in one-line layout, whatever template was requested.
			templateId = Android.Resource.Layout.SimpleListItem1;
			var record = dataContext as DynamicObject;
			if ((object)record == null)
				return base.GetBindableView(convertView, string.Empty, parent, templateId);
			// Display field values joined with " - ", skipping nulls; e.g. "42" and "Rome" give
			// "42 - Rome".
			var content = string.Join(" - ", DisplayFields.Select(i => (string)record[i]).Where(i => i != null).ToArray());
			return base.GetBindableView(convertView, content, parent, templateId);
		}

		public int PageSize
		{
			get
			{
				if (_autocomplete != null)
				{
					// Capped at 100, so a page size of 250 gives 100; -1 without selector
					// settings.
					return _autocomplete.pagesize > 100 ? 100 : _autocomplete.pagesize;
				}
				return -1;
			}
		}

		public void LoadMore(int index, int pagesize, int totalItemsCount, Action onEnd) {
			(this.Filter as MyFilter).LoadMore (index, pagesize, totalItemsCount, onEnd);
			// The flag is cleared once the load is started, not when it ends.
			if (_refresh)
			{
				_refresh = false;
			}
		}

		/// <summary>
		/// Drops and disposes rows of a page no longer needed; GetRawItem returns null for them
		/// until they are loaded again.
		/// </summary>
		public void FreeMore(int index, int pagesize) {
			(this.Filter as MyFilter).FreeMore (index, pagesize);
		}
	
		#region ItemSource
		public override IEnumerable ItemsSource {
			get {
				return base.ItemsSource;
			}
			set {
				ConcurrentDictionary<int,DynamicObject> observable;
				// The first page is already in the dictionary, so the total is read from the view
				// model and the next page is requested from key PageSize: with PageSize 50, keys 0
				// to 49 exist and loading starts at 50.
				if ((observable = value as ConcurrentDictionary<int,DynamicObject>) != null)
				{
					base.ItemsSource = observable;

					if (_autocomplete.pagesize != -1)
					{
						TotalRecord = (int)SyvatecService.Service.ActiveFunction.ViewModel.Current.Value["_TotalRecord"];
						(this.Filter as MyFilter).LoadMore(PageSize, PageSize, TotalRecord, () => {});
					}
				}
				else
				{
					base.ItemsSource = value;
				}
			}
		}

		public override int Count 
		{
			get
			{
				// Paged rows are counted by the service total, so the list has positions for pages
				// that are not loaded yet.
				if (base.ItemsSource is ConcurrentDictionary<int,DynamicObject>)
				{
					return TotalRecord;
				}
				return base.Count;
			}
		}

		public override object GetRawItem(int position)
		{
			ConcurrentDictionary<int,DynamicObject> observable;
			if ((observable = base.ItemsSource as ConcurrentDictionary<int,DynamicObject>) != null)
			{
				if (observable.ContainsKey (position))
				{
					return observable [position];
				}
				else
				{
					// A missing row sets both flags so that, once running page loads finish,
					// LoadMore redraws the list.
					_refresh = true;
					(this.Filter as MyFilter)._updateCells = true;
					return null;
				}
			}
			return base.GetRawItem(position);
		}
		#endregion

		public Filter Filter { get; set; }

		private bool _refresh = false;

		/// <summary>
		/// Searches, local narrowing and page loading for the adapter; PerformFiltering and
		/// PublishResults are empty, so the Android filter pipeline is not used.
		/// </summary>
		private class MyFilter : Android.Widget.Filter
		{
			private readonly MultiAutocompleteAdapterEx _owner;
			private readonly ISyvatecService _syvatecService;
			/// <summary>
			/// Set by GetRawItem when a row is asked for before its page arrived; LoadMore reads
			/// and clears it.
			/// </summary>
			public bool _updateCells = false;
			#region IDisposable Support

			private bool disposed;

			#endregion

			public MyFilter(MultiAutocompleteAdapterEx owner)
			{
				_owner = owner;
				_syvatecService = Mvx.Resolve<ISyvatecService> ();
			}
			#region IDisposable Support

			protected override void Dispose(bool disposing)
			{
				if (!disposed)
				{
					if (disposing)
					{
						_param?.Dispose();
					}

					_param = null;

					disposed = true;
				}
				base.Dispose(disposing);
			}

			#endregion
			/// <summary>
			/// Parameters reused by each SearchTask call; LoadMore builds its own.
			/// </summary>
			private DynamicObject _param = new DynamicObject();
			private string old_search = "<簧>";
			/// <summary>
			/// int.MaxValue until a search is applied, so the local-narrowing test old_count &lt;
			/// 20 fails before then; Clear restores both initial values.
			/// </summary>
			private int old_count = int.MaxValue;

			/// <summary>
			/// Empties the rows but keeps selected objects: a dictionary gets the selected array
			/// under keys 0, 1, ..., a collection gets the single selected object; TotalRecord
			/// becomes 1 then, or -1 when nothing is selected.
			/// </summary>
			public void Clear()
			{
				old_search = "<簧>";
				old_count = int.MaxValue;

				ConcurrentDictionary<int,DynamicObject> observable = _owner.ItemsSource as ConcurrentDictionary<int,DynamicObject>;
				if (observable != null)
				{
					observable.Clear();
					if (_owner.Owner.SelectedObjects != null)
					{
						int i = 0;
						foreach(var p in _owner.Owner.SelectedObjects as DynamicObject[])
						{
							observable.TryAdd (i++, p);
						}
						_owner.TotalRecord = 1;
					}
					else
					{
						_owner.TotalRecord = -1;
					}
					_owner.NotifyDataSetInvalidated ();
				}
				else if (_owner.ItemsSource is ObservableCollection<DynamicObject>)
				{
					var os = _owner.ItemsSource as ObservableCollection<DynamicObject>;
					os.Clear();
					if (_owner.Owner.SelectedObjects != null)
					{
						os.Add (_owner.Owner.SelectedObjects as DynamicObject);
						_owner.TotalRecord = 1;
					}
					else
					{
						_owner.TotalRecord = -1;
					}
					_owner.NotifyDataSetInvalidated ();
				}
			}

			/// <summary>
			/// Asks the service for rows matching the search, installs them on the main thread and
			/// then updates the owner's text. With a page size only the first page is requested and
			/// stored by position; otherwise the whole result becomes an ObservableCollection.
			/// </summary>
			private async Task SearchTask(string search, CancellationToken token) 
			{
				token.ThrowIfCancellationRequested ();
				if (_owner._autocomplete != null && _owner._autocomplete.pagesize != -1)
				{
					// DisableEvent is raised only while the parameters are written and is lowered
					// in finally even if a write throws.
					DynamicController.DisableEvent = true;
					try
					{
						// First page: start 0 and at most PageSize rows; the total is read back
						// later from _TotalRecord.
						_param ["ap_start"] = 0;
						_param ["ap_pagesize"] = _owner.PageSize;
						_param ["ap_totalrecord"] = 0;
						_param ["ap_order"] = string.Empty;
						_param ["ap_searchstring"] = search;
						_param ["ap_searchprop"] = _owner.Owner.SearchField;
						_param ["ap_searchmode"] = _owner.Owner.SearchMode;
					}
					finally
					{
						DynamicController.DisableEvent = false;
					}
					// The service's busy display is off for this request and switched back on once
					// it returns.
					SyvatecService.IsBusyVisible = false;
					await _syvatecService.EngageAction (_owner._autocomplete.onneednewpage, _param, function: null);
					SyvatecService.IsBusyVisible = true;

					token.ThrowIfCancellationRequested ();
					// Cancellation is checked again on the main thread, since a newer search may
					// have started during the request.
					await Mvx.Resolve<IMvxMainThreadAsyncDispatcher>().ExecuteOnMainThreadAsync(() => 
					{
						try
						{
							token.ThrowIfCancellationRequested ();

							var c = _syvatecService.ActiveFunction.ViewModel.Current.Value;
							ConcurrentDictionary<int, DynamicObject> observable = new ConcurrentDictionary<int, DynamicObject> ();
							// The page is read from the view model under the temppages reference
							// without its first character, with keys from 0.
							if (c[_owner._autocomplete.temppages.Substring(1)] != null)
							{
								int j = 0;
								foreach(var p in c[_owner._autocomplete.temppages.Substring(1)] as DynamicObject[])
								{
									observable.TryAdd (j++, p);
								}
							}
							_owner.TotalRecord = (int)c["_TotalRecord"];
							// Assigning a dictionary goes through the ItemsSource setter, which
							// starts loading the second page.
							_owner.ItemsSource = observable;

							applyFilter (search, token);
						}
						catch(Exception)
						{
						}
					}, true);
				}
				else
				{
					DynamicController.DisableEvent = true;
					try
					{
						_param["ap_searchstring"] = search;
						_param ["ap_searchprop"] = _owner.Owner.SearchField;
						_param ["ap_searchmode"] = _owner.Owner.SearchMode;
					}
					finally
					{
						DynamicController.DisableEvent = false;
					}
					SyvatecService.IsBusyVisible = false;
					DynamicObject[] result = null;
					// With selector settings the rows are read from the view model after the
					// action; without them OnNeedData returns them directly.
					if (_owner._autocomplete != null)
					{
						await _syvatecService.EngageAction (_owner._autocomplete.onneeddata, _param, function: null);
					}
					else
					{
						result = await _owner.OnNeedData?.Invoke(_param);
					}
					SyvatecService.IsBusyVisible = true;

					token.ThrowIfCancellationRequested ();
					await Mvx.Resolve<IMvxMainThreadAsyncDispatcher>().ExecuteOnMainThreadAsync(() => 
					{
						try
						{
							token.ThrowIfCancellationRequested ();
							if (result == null)
							{
								// Missing or non-array data gives an empty list.
								var data = _syvatecService.ActiveFunction.ViewModel.Current.Value[_owner._autocomplete.itemssourceref.Substring(1)] as DynamicObject[];
								if (data != null)
								{
									_owner.ItemsSource = new ObservableCollection<DynamicObject>(data);
								}
								else
								{
									_owner.ItemsSource = new ObservableCollection<DynamicObject>();
								}
							}
							else
							{
								_owner.ItemsSource = new ObservableCollection<DynamicObject>(result);
							}

							applyFilter (search, token);
						}
						catch(Exception)
						{
						}
					}, true);
				}
			}

			/// <summary>
			/// Narrows held rows with no service call: "sw" keeps rows whose search field starts
			/// with the text, ignoring case, "lk" keeps rows whose lower-cased field contains it,
			/// any other mode keeps none. The result replaces ItemsSource on the main thread before
			/// the owner's text is updated.
			/// </summary>
			private void ApplyFilter(string search, CancellationToken token) 
			{
				token.ThrowIfCancellationRequested ();

				// With no rows nothing can narrow, and the owner's text is left unchanged.
				if (_owner.ItemsSource.Count() == 0)
				{
					return;
				}

				// Only loaded pages are filtered, and the result is a plain collection, so Count
				// no longer uses TotalRecord for it.
				ConcurrentDictionary<int, DynamicObject> observable = _owner.ItemsSource as ConcurrentDictionary<int, DynamicObject>;
				if (observable != null)
				{
					ObservableCollection<DynamicObject> items = new ObservableCollection<DynamicObject> ();
					switch (_owner.Owner.SearchMode)
					{
					case "sw":
						foreach(var i in observable.Values)
						{
							string s = i [_owner.Owner.SearchField] as string ?? string.Empty;
							if (s.StartsWith (search, StringComparison.CurrentCultureIgnoreCase))
							{
								items.Add (i);
							}
						}
						break;
					case "lk":
						var lower_search = search.ToLower ();
						foreach(var i in observable.Values)
						{
							string s = i [_owner.Owner.SearchField] as string ?? string.Empty;
							if (s.ToLower().Contains (lower_search))
							{
								items.Add (i);
							}
						}
						break;
					}
					token.ThrowIfCancellationRequested ();
#pragma warning disable CS4014
					// Not awaited: ApplyFilter returns before the new rows are installed.
					Mvx.Resolve<IMvxMainThreadAsyncDispatcher>().ExecuteOnMainThreadAsync(() => 
					{
						try
						{
							token.ThrowIfCancellationRequested ();
							_owner.ItemsSource = items;
							applyFilter (search, token);
						}
						catch(Exception)
						{
						}
					}, true);
#pragma warning restore
				}
				else
				{
					var items = new ObservableCollection<DynamicObject> ();
					switch (_owner.Owner.SearchMode)
					{
					case "sw":
						foreach(DynamicObject i in _owner.ItemsSource)
						{
							string s = i [_owner.Owner.SearchField] as string ?? string.Empty;
							if (s.StartsWith (search, StringComparison.CurrentCultureIgnoreCase))
							{
								items.Add (i);
							}
						}
						break;
					case "lk":
						var lower_search = search.ToLower ();
						foreach(DynamicObject i in _owner.ItemsSource)
						{
							string s = i [_owner.Owner.SearchField] as string ?? string.Empty;
							if (s.ToLower().Contains (lower_search))
							{
								items.Add (i);
							}
						}
						break;
					}
					token.ThrowIfCancellationRequested ();
#pragma warning disable CS4014
					Mvx.Resolve<IMvxMainThreadAsyncDispatcher>().ExecuteOnMainThreadAsync(() => 
					{
						try
						{
							token.ThrowIfCancellationRequested ();
							_owner.ItemsSource = items;
							applyFilter (search, token);
						}
						catch(Exception)
						{
						}
					}, true);
#pragma warning restore
				}
			}

			/// <summary>
			/// Updates the owner's text from the first row, but only while the search still equals
			/// the typed text ignoring case, so a late result for older text changes nothing.
			/// </summary>
			private void applyFilter (string search, CancellationToken token)
			{
				token.ThrowIfCancellationRequested ();
				if (search != null && _owner.PartialText != null )
				{
					if (search.ToLower () == _owner.PartialText.ToLower ())
					{
						int total_item = _owner.ItemsSource.Count ();
						string item_content = string.Empty;
						string item_code = string.Empty;
						if (total_item > 0)
						{
							var record = _owner.GetRawItem(0) as DynamicObject;
						
							item_content = _owner.ConvertToString (record, out item_code);
							token.ThrowIfCancellationRequested ();
							// Example: search "ro" and row text "Rome" give typed part "Ro",
							// suggested remainder "me" and the row's code.
							if (search != string.Empty && item_content.StartsWith (search, StringComparison.CurrentCultureIgnoreCase))
							{
								_owner.Owner.SetMyText(item_content.Substring(0, search.Length), item_content.Substring(search.Length), item_code);
							}
							else
							{
								// With no prefix match or an empty search, the typed text stays
								// and no suggestion or code is shown.
								_owner.Owner.SetMyText(search, string.Empty, string.Empty);
							}
							// This count and search decide whether the next search may stay local.
							old_count = total_item;
							old_search = search;
						}
						else
						{
							token.ThrowIfCancellationRequested ();
							_owner.Owner.SetMyText(search, string.Empty, string.Empty);
							old_count = total_item;
							old_search = search;
						}
					}
				}
			}

			public async Task IncrementalSearch(string search, CancellationToken token) 
			{
				token.ThrowIfCancellationRequested ();
				// Stays local when the text equals the last applied search, or when there is no
				// paged total, the last result had under 20 rows and the new text extends the old;
				// after "ab" gave 12 rows, "abc" is narrowed locally. Everything else goes to the
				// service.
				if (search == old_search || (_owner.TotalRecord == -1 && old_count < 20 && search.StartsWith(old_search, StringComparison.CurrentCultureIgnoreCase))) {
					ApplyFilter (search, token);
				}
				else
				{
					await SearchTask (search, token);
				}
			}

			protected override FilterResults PerformFiltering(Java.Lang.ICharSequence constraint)
			{
				return null;
			}

			protected override void PublishResults(Java.Lang.ICharSequence constraint, FilterResults results)
			{
			}

			/// <summary>
			/// A wrapped row shows its display fields joined with " - "; anything else uses its own
			/// ToString.
			/// </summary>
			public override Java.Lang.ICharSequence ConvertResultToStringFormatted(Java.Lang.Object resultValue)
			{
				var or_resultValue = resultValue as JavaWrapper<DynamicObject>;
				if (or_resultValue != null)
				{
					var record = or_resultValue.Item;
					return new Java.Lang.String(string.Join(" - ", _owner.DisplayFields.Select(i => (string)(record[i])).ToArray()));
				}
				return new Java.Lang.String(resultValue.ToString());
			}
			/// <summary>
			/// Count of LoadMore calls still running; the list is redrawn only when it drops to
			/// zero.
			/// </summary>
			private int _backgroundLoading;

			/// <summary>
			/// Requests the page at position index and stores its rows under keys index, index+1,
			/// ...; async void, so callers learn of the end only through onEnd.
			/// </summary>
			public async void LoadMore(int index, int pagesize, int totalItemsCount, Action onEnd) 
			{
				System.Threading.Interlocked.Increment(ref _backgroundLoading);
				// Each load sends its own parameters, so a search started meanwhile cannot mix its
				// values into this request.
				var param = new DynamicObject ();
				// Kept to compare after the request, since a new search replaces ItemsSource.
				var source = _owner.ItemsSource;
				DynamicController.DisableEvent = true;
				try
				{
					param ["ap_start"] = index;
					param ["ap_pagesize"] = pagesize;
					param ["ap_totalrecord"] = totalItemsCount;
					param ["ap_order"] = string.Empty;
					param ["ap_searchstring"] = _owner.PartialText;
					param ["ap_searchprop"] = _owner.Owner.SearchField;
					param ["ap_searchmode"] = _owner.Owner.SearchMode;
				}
				finally
				{
					DynamicController.DisableEvent = false;
				}

				try
				{
					SyvatecService.IsBusyVisible = false;
					await _syvatecService.EngageAction (_owner._autocomplete.onneednewpage, param, function: null);
					SyvatecService.IsBusyVisible = true;

					// A page that belongs to an older search is dropped.
					if (ReferenceEquals (source, _owner.ItemsSource))
					{
						// Total and page rows are read back from the view model; with index 50 the
						// rows go to keys 50, 51 and on, and TryAdd leaves a key that already
						// exists untouched.
						var c = _syvatecService.ActiveFunction.ViewModel.Current.Value;
						_owner.TotalRecord = (int)c["_TotalRecord"];
						ConcurrentDictionary<int, DynamicObject> observable = source as ConcurrentDictionary<int, DynamicObject>;
						if (observable != null)
						{
							foreach(var p in c[_owner._autocomplete.temppages.Substring(1)] as DynamicObject[])
							{
								observable.TryAdd (index++, p);
							}
						}
					}
				}
				catch (Exception)
				{
				}
				finally
				{
					SyvatecService.IsBusyVisible = true;
					param.Dispose ();
				}
				// Only the last load to finish redraws, and only if a row was asked for before its
				// page arrived.
				if ((System.Threading.Interlocked.Decrement(ref _backgroundLoading) == 0) && _updateCells)
				{
					_updateCells = false;
					await Mvx.Resolve<IMvxMainThreadAsyncDispatcher>().ExecuteOnMainThreadAsync(() => 
					{
						_owner.Owner.ListViewPopup.InvalidateViews ();
					}, true);
				}
				// Runs also after a failed or dropped page, since exceptions from the request are
				// caught above.
				onEnd.Invoke ();
			}

			/// <summary>
			/// Removes keys index to index+pagesize-1 and disposes each removed row; index 100 and
			/// pagesize 50 free keys 100 to 149, and missing keys are skipped.
			/// </summary>
			public void FreeMore(int index, int pagesize) 
			{
				ConcurrentDictionary<int, DynamicObject> observable = _owner.ItemsSource as ConcurrentDictionary<int, DynamicObject>;
				if (observable != null)
				{
					for(int i = index; i < index + pagesize; i++)
					{
						DynamicObject v;
						observable.TryRemove (i, out v);
						v?.Dispose();
					}
				}
			}
		}
	}
}
