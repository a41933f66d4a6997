/*
 * Backs an autocomplete combo box with a searchable drop-down list whose rows come from server
 * actions run through ISyvatecService. Text typed into the ComboListFilter goes to PartialText,
 * which debounces it and hands it to the nested filter's IncrementalSearch. That method either
 * refilters the rows already held or runs the combo's data action and reads the reply from the
 * active view model. Paged combos keep rows in a ConcurrentDictionary keyed by position, report
 * TotalRecord as the row count, and fill or free pages through LoadMore and FreeMore while
 * unloaded rows draw empty. After each result the edit box is completed with the first match, and
 * a settings sheet lets the user switch the search field and choose starts-with or contains
 * matching.
 */
namespace Syvatec.Droid
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections;
    using System.Linq;
    using System.Threading.Tasks;
    using Android.Widget;
    using MvvmCross.Binding.Extensions;
    using MvvmCross.Platforms.Android.Binding.BindingContext;
    using MvvmCross.Platforms.Android.Binding.Views;
    using Syvatec.Core.Rest.Objects;
    using Syvatec.Core.Services;
    using Syvatec.Core.ViewModels;
    using Syvatec.Droid.Fragments;
    using Syvatec.Droid.MaterialDesign;
    using Syvatec.Droid.Utils;
    using static Android.Views.View;
using System.Threading;
using Android.Views;
using Android.Content;
using Android.Graphics;

/// <summary>
/// Adapter for the combo's drop-down list. It holds the combo definition, the edit box it serves
/// and the cancellation source of the pending search. It overrides Count, GetRawItem and GetView so
/// the list can show rows that are not loaded yet.
/// </summary>
public class ComboListAdapter : MvxAdapter, IFilterable
    {
        /// <summary>
        /// Holds the search state: the last search text and its result count, the reusable request
        /// parameters, and the number of page loads in flight. Its Android filtering hooks stay
        /// empty; results come from IncrementalSearch and are posted to the adapter on the main
        /// thread.
        /// </summary>
        private class MyFilter : Android.Widget.Filter
        {
            private readonly ComboListAdapter _owner;
            private readonly Syvatec.Core.Interfaces.ISyvatecService _syvatecService;
            /// <summary>
            /// Set by the adapter's GetRawItem when a row is asked for before its page arrives. The
            /// last LoadMore to finish clears it and redraws the list.
            /// </summary>
            public bool _updateCells = false;

            /// <summary>
            /// Parameter object reused by every SearchTask request; LoadMore builds its own
            /// instead.
            /// </summary>
            private DynamicObject _param = new DynamicObject();
            private bool disposed = false;
            /// <summary>
            /// Becomes true once SetInvariantItemsSource accepts a list, and from then on later
            /// lists are ignored.
            /// </summary>
            private bool invariant_itemsSource;
            private IEnumerable last_items;
            /// <summary>
            /// Number of LoadMore calls still running. It is changed only through Interlocked, so
            /// overlapping loads count correctly.
            /// </summary>
            private int _backgroundLoading = 0;
            /// <summary>
            /// Text of the last search whose result reached applyFilter. IncrementalSearch compares
            /// new text against it to decide whether a server round trip is needed.
            /// </summary>
            private string old_search = "<簧>";
            /// <summary>
            /// Row count of that search. Its starting value of int.MaxValue keeps the under-20
            /// prefix shortcut in IncrementalSearch off until a real count is recorded.
            /// </summary>
            private int old_count = int.MaxValue;
            /// <summary>
            /// Collection the filter owns for the fixed list; it is cleared and refilled rather
            /// than replaced.
            /// </summary>
            private ObservableCollection<DynamicObject> itemsSource = new ObservableCollection<DynamicObject>();
            public MyFilter(ComboListAdapter owner)
            {
                _owner = owner;
                _syvatecService = MvvmCross.Mvx.Resolve<Syvatec.Core.Interfaces.ISyvatecService>();
            }

            /// <summary>
            /// Disposes the shared parameter object only on explicit disposal; the flag makes
            /// repeated calls harmless.
            /// </summary>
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

            /// <summary>
            /// Restores the starting search markers so the next IncrementalSearch does not reuse
            /// the previous result. With old_count back at int.MaxValue, the under-20 prefix case
            /// cannot apply.
            /// </summary>
            public void Clear()
            {
                old_search = "<簧>";
                old_count = Int32.MaxValue;
            }
            /// <summary>
            /// Installs a fixed list as the adapter's rows. A null list, or the same instance as
            /// last time, is ignored, and once one list has been accepted no later list replaces
            /// it.
            /// </summary>
            public void SetInvariantItemsSource(IEnumerable items)
            {
                if (items == null)
                {
                    return;
                }

                if (last_items == items)
                {
                    return;
                }

                if (invariant_itemsSource == false)
                {
                    last_items = items;
                    itemsSource.Clear();
                    foreach (var i in items)
                    {
                        // Items that are not DynamicObject are added as null entries.
                        itemsSource.Add(i as DynamicObject);
                    }

                    _owner.ItemsSource = itemsSource;
                    _owner.NotifyDataSetInvalidated();
                    // Records the full list as the result of an empty search, so a later
                    // IncrementalSearch with empty text filters these rows locally instead of
                    // calling the server. With fewer than 20 rows and no paged reply, prefix
                    // searches stay local as well.
                    old_search = string.Empty;
                    old_count = itemsSource.Count();
                    invariant_itemsSource = true;
                }
            }

            /// <summary>
            /// Runs the combo's server action for the search text and installs its reply as the
            /// adapter's rows. Paged combos call onneednewpage from row 0; the others call
            /// onneeddata and get the whole matching set. The token is checked before and after the
            /// request and again on the main thread, so a search replaced by newer text stops
            /// without touching the list.
            /// </summary>
            private async Task SearchTask(string search, CancellationToken token)
            {
                token.ThrowIfCancellationRequested();
                // A combo counts as paged when its pagesize is anything but -1.
                if (_owner._combolist != null && _owner._combolist.pagesize != -1)
                {
                    try
                    {
                        // DisableEvent is held true while the parameters are written and is reset
                        // in finally, so it is cleared even if a write throws.
                        DynamicController.DisableEvent = true;
                        // Restarts paging: start at 0, one page of PageSize rows (at most 100),
                        // total still unknown, and no ordering.
                        _param["ap_start"] = 0;
                        _param["ap_pagesize"] = _owner.PageSize;
                        _param["ap_totalrecord"] = 0;
                        _param["ap_order"] = string.Empty;
                        _param["ap_searchstring"] = search;
                        _param["ap_searchprop"] = _owner._textView.SearchField;
                        _param["ap_searchmode"] = _owner._textView.SearchMode;
                    }
                    finally
                    {
                        DynamicController.DisableEvent = false;
                    }

                    SyvatecService.IsBusyVisible = false;
                    await _syvatecService.EngageAction(
                        _owner._combolist.onneednewpage, _param);
                    SyvatecService.IsBusyVisible = true;
                    token.ThrowIfCancellationRequested();
                    // The reply is read from the active function's current view-model record, on
                    // the main thread.
                    await MvvmCross.Mvx.Resolve<MvvmCross.Base.IMvxMainThreadAsyncDispatcher>().ExecuteOnMainThreadAsync(
                        () =>
                        {
                            try
                            {
                                token.ThrowIfCancellationRequested();
                                var current = _syvatecService.ActiveFunction.ViewModel.Current.Value;
                                // The first page goes into a position-keyed dictionary. The array
                                // named by temppages, with its first character removed, supplies
                                // keys 0, 1, 2 and so on. A missing array leaves the dictionary
                                // empty.
                                var items = new ConcurrentDictionary<int, DynamicObject>();
                                if (current[_owner._combolist.temppages.Substring(1)] != null)
                                {
                                    int i = 0;
                                    foreach (var f in current[_owner._combolist.temppages.Substring(1)] as DynamicObject[])
                                    {
                                        items.TryAdd(i++, f);
                                    }
                                }

                                // TotalRecord is set before ItemsSource because Count reports it
                                // for dictionary sources.
                                _owner.TotalRecord = (int)current["_TotalRecord"];
                                // Assigning a dictionary goes through the ItemsSource setter,
                                // which also starts loading the next page. With PageSize 50, the
                                // first page fills keys 0..49 and LoadMore requests rows from 50.
                                _owner.ItemsSource = items;
                                applyFilter(search, token);
                            }
                            catch (Exception)
                            {
                            }
                        },
                        true);
                }
                else
                {
                    // Non-paged combos send only the search text, search field and search mode.
                    try
                    {
                        DynamicController.DisableEvent = true;
                        _param["ap_searchstring"] = search;
                        _param["ap_searchprop"] = _owner._textView.SearchField;
                        _param["ap_searchmode"] = _owner._textView.SearchMode;
                    }
                    finally
                    {
                        DynamicController.DisableEvent = false;
                    }

                    SyvatecService.IsBusyVisible = false;
                    await _syvatecService.EngageAction(_owner._combolist.onneeddata, _param);
                    SyvatecService.IsBusyVisible = true;
                    token.ThrowIfCancellationRequested();
                    await MvvmCross.Mvx.Resolve<MvvmCross.Base.IMvxMainThreadAsyncDispatcher>().ExecuteOnMainThreadAsync(
                        () =>
                        {
                            try
                            {
                                token.ThrowIfCancellationRequested();
                                // itemssourceref names the array in the current record once its
                                // first character is removed. A missing or non-array value gives
                                // an empty list.
                                if (_syvatecService.ActiveFunction.ViewModel.Current.Value[_owner._combolist.itemssourceref.Substring(1)] is DynamicObject[] source)
                                {
                                    _owner.ItemsSource = new ObservableCollection<DynamicObject>(source);
                                }
                                else
                                {
                                    _owner.ItemsSource = new ObservableCollection<DynamicObject>();
                                }

                                _owner.NotifyDataSetInvalidated();
                                applyFilter(search, token);
                            }
                            catch (Exception)
                            {
                            }
                        },
                        true);
                }
            }
            /// <summary>
            /// Refilters the rows the adapter already holds without a server call, then posts the
            /// new list to the adapter on the main thread and completes the edit box. A dictionary
            /// source is searched only through its loaded rows. Assigning the filtered collection
            /// leaves paged mode, so Count then returns the filtered row count.
            /// </summary>
            private void ApplyFilter(string search, CancellationToken token)
            {
                token.ThrowIfCancellationRequested();
                if (_owner.ItemsSource is ConcurrentDictionary<int, DynamicObject> dic)
                {
                    var items = new ObservableCollection<DynamicObject>();
                    // Only the modes "sw" (starts with, culture-aware and ignoring case) and "lk"
                    // (contains, after lower-casing both sides) select rows; any other mode gives
                    // an empty list. A record whose search field is missing or not a string
                    // matches as an empty string, and an empty search keeps every row. For
                    // example, "ro" matches "Rome" in both modes but matches "Paros" only in "lk".
                    switch (_owner._textView.SearchMode)
                    {
                        case "sw":
                            {
                                foreach (var i in dic.Values)
                                {
                                    if (((i[_owner._textView.SearchField] as string) ?? string.Empty).StartsWith(
                                        search,
                                        StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        items.Add(i);
                                    }
                                }
                            }

                            break;
                        case "lk":
                            {
                                // The search text is lower-cased once, outside the loop.
                                string search_lower = search.ToLower();
                                foreach (var i in dic.Values)
                                {
                                    if (((i[_owner._textView.SearchField] as string) ?? string.Empty)
                                        .ToLower()
                                        .Contains(search_lower))
                                    {
                                        items.Add(i);
                                    }
                                }
                            }

                            break;
                    }

                    // Cancellation is checked after the scan so a superseded search never reaches
                    // the list.
                    token.ThrowIfCancellationRequested();
                    MvvmCross.Mvx.Resolve<MvvmCross.Base.IMvxMainThreadAsyncDispatcher>().ExecuteOnMainThreadAsync(
                        () =>
                        {
                            try
                            {
                                token.ThrowIfCancellationRequested();
                                _owner.ItemsSource = items;
                                applyFilter(search, token);
                            }
                            catch (Exception)
                            {
                            }
                        },
                        true);
                }
                else
                {
                    // Same selection as above over a plain collection source; here the adapter is
                    // also told that its data changed.
                    var items = new ObservableCollection<DynamicObject>();
                    switch (_owner._textView.SearchMode)
                    {
                        case "sw":
                            {
                                foreach (DynamicObject i in _owner.ItemsSource)
                                {
                                    if (((i[_owner._textView.SearchField] as string) ?? string.Empty).StartsWith(
                                            search,
                                            StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        items.Add(i);
                                    }
                                }
                            }

                            break;
                        case "lk":
                            {
                                string search_lower = search.ToLower();
                                foreach (DynamicObject i in _owner.ItemsSource)
                                {
                                    if (((i[_owner._textView.SearchField] as string) ?? string.Empty)
                                        .ToLower()
                                        .Contains(search_lower))
                                    {
                                        items.Add(i);
                                    }
                                }
                            }

                            break;
                    }

                    token.ThrowIfCancellationRequested();
                    MvvmCross.Mvx.Resolve<MvvmCross.Base.IMvxMainThreadAsyncDispatcher>().ExecuteOnMainThreadAsync(
                        () =>
                        {
                            try
                            {
                                token.ThrowIfCancellationRequested();
                                _owner.ItemsSource = items;
                                _owner.NotifyDataSetInvalidated();
                                applyFilter(search, token);
                            }
                            catch (Exception)
                            {
                            }
                        },
                        true);
                }
            }

            /// <summary>
            /// This runs only while the searched text still equals the current PartialText, so
            /// results for text the user has since changed never drive the edit box. When the first
            /// match starts with the typed text, the box shows it split into the typed part and its
            /// completion. For example, search "ro" against "Rome" gives "Ro" plus "me", with the
            /// code passed alongside.
            /// </summary>
            private void applyFilter(string search, CancellationToken token)
            {
                token.ThrowIfCancellationRequested();
                if (search != null && _owner.PartialText != null && search.ToLower() == _owner.PartialText.ToLower())
                {
                    // For a dictionary source this counts its loaded entries, not TotalRecord.
                    var count = _owner.ItemsSource.Count();
                    string target = string.Empty;
                    string code = string.Empty;
                    if (count > 0)
                    {
                        // Position 0 holds the first match. If a dictionary lacks key 0,
                        // GetRawItem gives null, ConvertToString returns empty, and the box shows
                        // only the typed text.
                        var first = _owner.GetRawItem(0) as DynamicObject;
                        target = _owner.ConvertToString(first, out code);
                        token.ThrowIfCancellationRequested();
                        // An empty search never completes text. The typed part is taken from the
                        // match's own prefix of the same length.
                        if (search != string.Empty && target.StartsWith(search, StringComparison.CurrentCultureIgnoreCase))
                        {
                            this._owner._textView.SetMyText(
                            target.Substring(0, search.Length), target.Substring(search.Length), code);
                        }
                        else
                        {
                            this._owner._textView.SetMyText(
                            search, string.Empty, string.Empty);
                        }

                        // old_search and old_count change only here, when the result matched the
                        // current text. This is what lets IncrementalSearch reuse the result.
                        this.old_count = count;
                        this.old_search = search;
                    }
                    else
                    {
                        token.ThrowIfCancellationRequested();
                        this._owner._textView.SetMyText(
                            search, string.Empty, string.Empty);
                        this.old_count = count;
                        this.old_search = search;
                    }
                }
            }

            /// <summary>
            /// Chooses between local refiltering and a server search. The search stays local when
            /// the text equals the last completed search. It also stays local when TotalRecord is
            /// still -1, that search returned fewer than 20 rows, and the new text extends it. For
            /// example, after "ro" gave 5 rows, "rom" filters locally; after "ro" gave 30 rows,
            /// "rom" goes to the server.
            /// </summary>
            public async Task IncrementalSearch(string search, CancellationToken token)
            {
                token.ThrowIfCancellationRequested();
                if (search == old_search ||
                    (_owner.TotalRecord == -1 && old_count < 20 && search.StartsWith(old_search, StringComparison.CurrentCultureIgnoreCase)))
                {
                    ApplyFilter(search, token);
                }
                else
                {
                    await SearchTask(search, token);
                }
            }

            /// <summary>
            /// The Android filter pipeline produces no results here; searching runs through
            /// IncrementalSearch.
            /// </summary>
            protected override FilterResults PerformFiltering(Java.Lang.ICharSequence constraint)
            {
                return null;
            }

            protected override void PublishResults(Java.Lang.ICharSequence constraint, FilterResults results)
            {
            }

            /// <summary>
            /// Turns a wrapped record into its display-field values joined with " - "; any other
            /// value falls back to its ToString.
            /// </summary>
            public override Java.Lang.ICharSequence ConvertResultToStringFormatted(Java.Lang.Object resultValue)
            {
                if (resultValue is JavaWrapper<DynamicObject>)
                {
                    var record = (resultValue as JavaWrapper<DynamicObject>)!.Item;
                    return new Java.Lang.String(
                        string.Join(
                            " - ",
                            _owner.DisplayFields.Select(i => (string)record[i]).ToArray()));
                }

                return new Java.Lang.String((resultValue as Java.Lang.Object)!.ToString()!);
            }

            /// <summary>
            /// Requests one page starting at index and adds its rows to the dictionary source under
            /// consecutive keys. The source is captured before the request, so the reply is applied
            /// only if the adapter still shows the same collection. onEnd runs after every attempt,
            /// including failed or dropped ones, so the caller's loading state is released.
            /// </summary>
            public async void LoadMore(int index, int pagesize, int totalItemsCount, Action onEnd)
            {
                // Counted before the await so the last of several overlapping loads can tell that
                // it is last.
                System.Threading.Interlocked.Increment(ref _backgroundLoading);
                // Each load sends its own parameters, so a search started meanwhile cannot mix
                // its values into this request.
                var param = new DynamicObject();
                var source = _owner.ItemsSource;
                try
                {
                    DynamicController.DisableEvent = true;

                    param["ap_start"] = index;
                    param["ap_pagesize"] = pagesize;
                    param["ap_totalrecord"] = totalItemsCount;
                    param["ap_order"] = string.Empty;
                    param["ap_searchstring"] = _owner.PartialText;
                    param["ap_searchprop"] = _owner._textView.SearchField;
                    param["ap_searchmode"] = _owner._textView.SearchMode;
                }
                finally
                {
                    DynamicController.DisableEvent = false;
                }

                try
                {
                    SyvatecService.IsBusyVisible = false;
                    await _syvatecService.EngageAction(
                        _owner._combolist.onneednewpage, param);
                    SyvatecService.IsBusyVisible = true;

                    // A page that belongs to an older search is dropped.
                    if (ReferenceEquals(source, _owner.ItemsSource))
                    {
                        var current = _syvatecService.ActiveFunction.ViewModel.Current.Value;
                        _owner.TotalRecord = (int)current["_TotalRecord"];
                        if (source is ConcurrentDictionary<int, DynamicObject> dic)
                        {
                            foreach (var i in current[_owner._combolist.temppages.Substring(1)] as DynamicObject[])
                            {
                                // TryAdd leaves existing keys unchanged; with index 50 and a
                                // 50-row page, keys 50..99 are filled.
                                dic.TryAdd(index++, i);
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
                    param.Dispose();
                }

                // When the last running load ends and some row was asked for while missing, the
                // list views are redrawn once on the main thread so empty rows show their data.
                if (System.Threading.Interlocked.Decrement(ref _backgroundLoading) == 0 && _updateCells)
                {
                    _updateCells = false;
                    await MvvmCross.Mvx.Resolve<MvvmCross.Base.IMvxMainThreadAsyncDispatcher>().ExecuteOnMainThreadAsync(
                    () =>
                    {
                        (_owner._textView.FilterResult as ScrollableListView)!.InvalidateViews();
                    },
                    true);
                }

                onEnd.Invoke();
            }

            /// <summary>
            /// Drops the loaded rows from index through index + pagesize - 1 and disposes them, so
            /// they draw empty again until reloaded. For example, index 100 and pagesize 50 free
            /// keys 100..149. Absent keys are skipped, and a non-dictionary source is left alone.
            /// </summary>
            public void FreeMore(int index, int pagesize)
            {
                if (_owner.ItemsSource is ConcurrentDictionary<int, DynamicObject> dic)
                {
                    for (int i = index; i < index + pagesize; i++)
                    {
                        dic.TryRemove(i, out var item);
                        item?.Dispose();
                    }
                }
            }
        }
        /// <summary>
        /// Combo definition: searchable fields, page size, action names and the record names that
        /// hold replies.
        /// </summary>
        private jsonMultiObjectSelector _combolist;
        private ComboListFilter _textView;
        /// <summary>
        /// Cancellation source of the pending debounced search; each IncrementalSearch call
        /// replaces it.
        /// </summary>
        private CancellationTokenSource _token;
        private string _partialText;

        /// <summary>
        /// Takes the initial search field from the searchable field marked isdefault, or the first
        /// one if none is marked; the definition must list at least one searchable field. It then
        /// builds the settings sheet with two entries per field, one for starts-with and one for
        /// contains, and starts with an empty list.
        /// </summary>
        public ComboListAdapter(ComboListFilter textView, IMvxAndroidBindingContext bindingContext, jsonMultiObjectSelector combolist)
            : base(textView.Context, bindingContext)
        {
            _textView = textView;
            _combolist = combolist;
            ReturnSingleObjectFromGetItem = true;
            Filter = new MyFilter(this);
            var first = _combolist.searchablefields.Where(i => i.isdefault).FirstOrDefault() ?? _combolist.searchablefields[0];
            DisplayFields = first.displayprops.Split(',');
            _textView.CurrentDisplayFields = first.displaytextprops.Split(',');
            _textView.SearchField = first.name;
            _textView.SuffixFieldFixed = first.suffixfixed;
            // Starts-with is the initial mode, so only the default field's starts-with entry is
            // highlighted.
            _textView.SearchMode = "sw";
            foreach (var i in _combolist.searchablefields)
            {
                AddMenuItem(textView.Context, _textView.SettingsLayout, i, "sw", _textView.SearchMode == "sw" && _textView.SearchField == i.name);
                AddMenuItem(textView.Context, _textView.SettingsLayout, i, "lk", _textView.SearchMode == "lk" && _textView.SearchField == i.name);
            }

            ItemsSource = new ObservableCollection<DynamicObject>();
        }

        /// <summary>
        /// Text typed by the user. A change in letter case only is ignored; any other change starts
        /// a debounced search.
        /// </summary>
        public string PartialText
        {
            get => _partialText;
            set
            {
                // The case-only check needs both values non-null, so a change to or from null
                // always searches.
                if (_partialText != null && value != null && _partialText.ToLower() == value.ToLower())
                {
                    return;
                }

                _partialText = value;
                this.IncrementalSearch(_partialText);
            }
        }

        public void InvalidateViews()
        {
            (_textView.FilterResult as ScrollableListView)!.InvalidateViews();
        }

        /// <summary>
        /// Cancels the pending search and schedules a new one on a pool thread at below-normal
        /// priority. The next call cancels the 300 ms delay, so quickly typing "r", "ro", "rom"
        /// runs only the search for "rom". Cancellation and other exceptions end the task silently.
        /// </summary>
        public void IncrementalSearch(string search)
        {
            _token?.Cancel();
            _token = new CancellationTokenSource();
            Task.Run(async () =>
            {
                var _cancellation = _token.Token;
                System.Threading.Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;
                try
                {
                    // Results reach the list through the main-thread dispatcher, not through this
                    // continuation.
                    await Task.Delay(300, _cancellation).ConfigureAwait(false);
                    _cancellation.ThrowIfCancellationRequested();
                    _textView.IsBusy = true;
                    await (Filter as MyFilter).IncrementalSearch(search, _cancellation);
                    _textView.IsBusy = false;
                }
                catch (Exception)
                {
                }
            }, _token.Token);
        }

        /// <summary>
        /// Resets the filter's last-search markers and the edit box.
        /// </summary>
        public void Clear()
        {
            (Filter as MyFilter).Clear();
            _textView.Clear();
        }

        /// <summary>
        /// Records known outside the list, keyed by their "id" string. GetView shows a row as
        /// checked when its record here has _ischecked true.
        /// </summary>
        public Dictionary<string, DynamicObject> ExternalIndex { get; } = new Dictionary<string, DynamicObject>();

        /// <summary>
        /// Stays -1 until a paged reply supplies _TotalRecord; for a dictionary source it is the
        /// row count the list reports.
        /// </summary>
        private int TotalRecord { get; set; } = -1;

        private bool disposed = false;
        private LinearLayout _selected_cell;

        /// <summary>
        /// Releases the filter and the cancellation source only on explicit disposal, then drops
        /// references in both cases; the finalizer calls this with false.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    (Filter as MyFilter)?.Dispose();
                    _token?.Dispose();
                }

                Filter = null;
                DisplayFields = null;
                _combolist = null;
                _textView = null;
                _selected_cell = null;
                _token = null;
                disposed = true;
            }

            base.Dispose(disposing);
        }

        ~ComboListAdapter()
        {
            Dispose(false);
        }

        /// <summary>
        /// Fields joined with " - " to form a row's list text; they are replaced when the user
        /// picks another search field.
        /// </summary>
        private string[] DisplayFields { get; set; }

        /// <summary>
        /// Adds one 48 dp settings row with an icon and "title (starts with)" or "title
        /// (contains)". Touching it selects its field and mode, updates the display fields, moves
        /// the highlight to this row and hides the sheet. The choice does not start a search
        /// itself; the next PartialText change uses it.
        /// </summary>
        private LinearLayout AddMenuItem(Context context, LinearLayout layout, jsonSearchableField field, string mode, bool is_current = false)
        {
            var mr = (int)context.Resources.GetDimension(Resource.Dimension.abc_list_item_padding_horizontal_material);
            var ml = (int)context.Resources.GetDimension(Resource.Dimension.abc_action_bar_subtitle_top_margin_material);
            var cell = new LinearLayout(context)
            {
                LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, _textView.DipsToPixels(48)),
                Orientation = Orientation.Horizontal,
            };
            // The current entry is kept in _selected_cell so a later touch can reset its
            // background.
            if (is_current)
            {
                cell.SetBackgroundColor(new Color(224, 224, 224));
                _selected_cell = cell;
            }
            else
            {
                cell.SetBackgroundResource(Resource.Drawable.preference_item_background);
            }

            layout.AddView(cell);
            var sym = new TextAwesome(context)
            {
                LayoutParameters = new LinearLayout.LayoutParams((int)context.Resources.GetDimension(Resource.Dimension.default_icon_size), ViewGroup.LayoutParams.WrapContent)
                {
                    LeftMargin = mr,
                    RightMargin = ml,
                    Gravity = GravityFlags.CenterVertical,
                },
                Text = mode == "sw" ? context.GetString(Resource.String.fa_i_cursor) : context.GetString(Resource.String.fa_search),
            };
            sym.SetTextSize(Android.Util.ComplexUnitType.Dip, 24);
            cell.AddView(sym);

            var text = new TextView(context)
            {
                LayoutParameters = new LinearLayout.LayoutParams(0, ViewGroup.LayoutParams.WrapContent, 1)
                {
                    LeftMargin = ml,
                    RightMargin = mr,
                    Gravity = GravityFlags.CenterVertical,
                },
                Text = string.Format("{0} ({1})", field.title, mode == "sw" ? "starts with" : "contains"),
            };
            cell.AddView(text);
            cell.Touch += (object sender, TouchEventArgs e) =>
            {
                if (e.Event.Action == MotionEventActions.Up)
                {
                    _textView.SearchField = field.name;
                    _textView.SuffixFieldFixed = field.suffixfixed;
                    _textView.SearchMode = mode;
                    DisplayFields = field.displayprops.Split(',');
                    _textView.CurrentDisplayFields = field.displaytextprops.Split(',');
                    // A touched row is drawn in RGB 238 gray, lighter than the 224 used for the
                    // initial selection, and the previous row goes back to the normal item
                    // background.
                    cell.SetBackgroundColor(new Color(238, 238, 238));
                    _selected_cell.SetBackgroundResource(Resource.Drawable.preference_item_background);
                    _selected_cell = cell;
                    _textView.HideSheet();
                }
            };
            return cell;
        }

        public bool ReturnSingleObjectFromGetItem { get; set; }

        /// <summary>
        /// Gives the edit-box text from CurrentDisplayFields and puts the remaining fields in code.
        /// The value of the field equal to SearchField becomes the text.
        /// </summary>
        public string ConvertToString(DynamicObject record, out string code)
        {
            code = string.Empty;
            // A row whose page is not loaded yet (null) gives empty texts.
            if ((object)record == null)
                return string.Empty;
            switch (_textView.CurrentDisplayFields.Count())
            {
                // With fields ["name", "code"] and SearchField "name", the name is returned and
                // the code goes out through code.
                case 2:
                    {
                        var other = Array.FindIndex(_textView.CurrentDisplayFields, i => i == _textView.SearchField);
                        code = (record[_textView.CurrentDisplayFields[1 - other]] as string) ?? string.Empty;
                        return (record[_textView.CurrentDisplayFields[other]] as string) ?? string.Empty;
                    }

                case 1:
                    // A single field gives text only, and code stays empty.
                    return (record[_textView.CurrentDisplayFields[0]] as string) ?? string.Empty;
                case 0:
                    code = string.Empty;
                    return string.Empty;
                // With three or more fields, code joins the non-empty values of the other fields
                // with ", ", for example "C1, Paris" when name is the search field of ["name",
                // "code", "city"].
                default:
                    {
                        var other = Array.FindIndex(_textView.CurrentDisplayFields, i => i == _textView.SearchField);
                        code = string.Join(", ", _textView.CurrentDisplayFields.Where(i => i != _textView.SearchField).Select(i => (record[i] as string) ?? string.Empty).Where(i => !string.IsNullOrEmpty(i)));
                        return (record[_textView.CurrentDisplayFields[other]] as string) ?? string.Empty;
                    }
            }
        }

        /// <summary>
        /// Returns the display text rather than the record while ReturnSingleObjectFromGetItem is
        /// set, which the constructor does.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            // The filter might not display a valid string in the edit box. So we display our own string.
            if (this.ReturnSingleObjectFromGetItem)
            {
                return new Java.Lang.String(this.ConvertToString(GetRawItem(position) as DynamicObject, out var _));
            }

            return base.GetItem(position);
        }

        /// <summary>
        /// Builds or reuses a row made of a text and a checkbox icon. A new row keeps its two child
        /// views in a dictionary on its Tag, so a recycled row only updates their texts. A null
        /// record, as an unloaded page gives, shows empty text and an unchecked box.
        /// </summary>
        public override Android.Views.View GetView(int position, Android.Views.View convertView, Android.Views.ViewGroup parent)
        {
            var source = (DynamicObject)GetRawItem(position)!;
            var ml = (int)parent.Resources.GetDimension(Resource.Dimension.abc_action_bar_subtitle_top_margin_material);
            if (convertView == null)
            {
                var views = new Dictionary<string, Android.Views.View>();
                convertView = new LinearLayout(this.Context)
                {
                    LayoutParameters = new LinearLayout.LayoutParams(-1, parent.DipsToPixels(48)),
                    Orientation = Orientation.Horizontal,
                };

                var text = new TextView(this.Context)
                {
                    LayoutParameters = new LinearLayout.LayoutParams(0, -1, 1)
                    {
                        LeftMargin = ml,
                    },
                    Gravity = GravityFlags.CenterVertical,
                    Text = source == null ? string.Empty : string.Join(" - ", DisplayFields.Select(i => (string)source[i]).Where(i => i != null).ToArray()),
                };
                text.SetTextSize(Android.Util.ComplexUnitType.Dip, 16);

                (convertView as ViewGroup)!.AddView(text);
                views.Add("text", text);
                var ss = this.Context.GetString(Resource.String.fa_square_o);
                if (source != null && ExternalIndex.ContainsKey(source["id"] as string) && (bool)ExternalIndex[source["id"] as string]["_ischecked"])
                {
                    ss = this.Context.GetString(Resource.String.fa_check_square_o);
                }

                var action = new TextAwesome(this.Context)
                {
                    LayoutParameters = new LinearLayout.LayoutParams(convertView.DipsToPixels(48), -1),
                    Text = ss,
                };
                action.SetTextSize(Android.Util.ComplexUnitType.Dip, 16);
                // Black at 38% opacity: alpha is 255 * 0.38 = 96.9, cut to 96.
                action.SetTextColor(new Color(0, 0, 0, (int)(255 * 0.38)));
                (convertView as ViewGroup)!.AddView(action);
                views.Add("action", action);

                convertView.Tag = new JavaWrapper<Dictionary<string, Android.Views.View>>(views);
            }
            else
            {
                var views = (convertView.Tag as JavaWrapper<Dictionary<string, Android.Views.View>>)!.Item;
                (views["text"] as TextView)!.Text = source == null ? string.Empty : string.Join(" - ", DisplayFields.Select(i => (string)source[i]).Where(i => i != null).ToArray());
                var ss = this.Context.GetString(Resource.String.fa_square_o);
                if (source != null && ExternalIndex.ContainsKey(source["id"] as string) && (bool)ExternalIndex[source["id"] as string]["_ischecked"])
                {
                    ss = this.Context.GetString(Resource.String.fa_check_square_o);
                }

                (views["action"] as TextAwesome)!.Text = ss;
            }

            return convertView;
        }

        /// <summary>
        /// Rebuilds ExternalIndex from the given records keyed by "id". Anything other than an
        /// ObservableCollection of DynamicObject leaves it empty, and a repeated id makes
        /// Dictionary.Add throw.
        /// </summary>
        public void IndexItems(IEnumerable Items)
        {
            var items = Items as ObservableCollection<DynamicObject>;
            ExternalIndex.Clear();
            if (items != null)
            {
                foreach (var i in items)
                {
                    ExternalIndex.Add(i["id"] as string, i);
                }
            }
        }

        public void SetInvariantItemsSource(IEnumerable items)
        {
            (Filter as MyFilter).SetInvariantItemsSource(items);
        }

        /// <summary>
        /// Page size sent to the server, capped at 100. A combo pagesize of 250 gives 100, 20 gives
        /// 20, and -1 (not paged) stays -1; the result is also -1 when no combo is set.
        /// </summary>
        public int PageSize
        {
            get
            {
                if (_combolist != null)
                {
                    return _combolist.pagesize > 100 ? 100 : _combolist.pagesize;
                }

                return -1;
            }
        }
        /// <summary>
        /// Set by GetRawItem when a missing row is asked for, and cleared after each LoadMore call.
        /// </summary>
        bool _refresh;
        /// <summary>
        /// Starts a page load through the filter; the call may return before the load completes.
        /// </summary>
        public void LoadMore(int index, int pagesize, int totalItemsCount, Action onEnd)
        {
            (Filter as MyFilter).LoadMore(index, pagesize, totalItemsCount, onEnd);
            if (_refresh)
            {
                _refresh = false;
            }
        }

        public void FreeMore(int index, int pagesize)
        {
            (Filter as MyFilter).FreeMore(index, pagesize);
        }

        /// <summary>
        /// Assigning a dictionary switches the adapter to paged mode. When the combo is paged,
        /// TotalRecord is read from the active record and the page after the first is requested at
        /// once, starting at PageSize. Any other value is stored unchanged.
        /// </summary>
        public override IEnumerable ItemsSource
        {
            get => base.ItemsSource;
            set
            {
                if (value is ConcurrentDictionary<int, DynamicObject> collection)
                {
                    base.ItemsSource = collection;
                    if (_combolist.pagesize != -1)
                    {
                        TotalRecord = (int)SyvatecService.Service.ActiveFunction.ViewModel.Current.Value["_TotalRecord"];
                        (Filter as MyFilter).LoadMore(PageSize, PageSize, TotalRecord, () => { });
                    }
                }
                else
                {
                    base.ItemsSource = value;
                }
            }
        }

        /// <summary>
        /// For a dictionary source the list reports TotalRecord rows, so it can scroll over pages
        /// not yet loaded. For example, 500 records with keys 0..99 loaded still give 500 rows.
        /// </summary>
        public override int Count
        {
            get
            {
                if (!(base.ItemsSource is ConcurrentDictionary<int, DynamicObject>))
                {
                    return base.Count;
                }

                return this.TotalRecord;
            }
        }

        /// <summary>
        /// A position missing from the dictionary returns null and flags the filter, so the row
        /// draws empty now and is redrawn when the running loads finish.
        /// </summary>
        public override object GetRawItem(int position)
        {
            if (base.ItemsSource is ConcurrentDictionary<int, DynamicObject> collection)
            {
                if (collection.ContainsKey(position))
                {
                    return collection[position]!;
                }
                else
                {
                    _refresh = true;
                    (Filter as MyFilter)._updateCells = true;
                    return null!;
                }
            }

            return base.GetRawItem(position);
        }

        /// <summary>
        /// Holds the MyFilter created in the constructor; the adapter reaches it by casting.
        /// </summary>
        public global::Android.Widget.Filter Filter { get; set; }
    }
}
