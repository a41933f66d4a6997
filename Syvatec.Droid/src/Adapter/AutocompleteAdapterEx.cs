/*
 * Backs an autocomplete text box with a list that is searched on the server and then narrowed
 * locally as the user types. Setting PartialText waits 300 ms on a background task, cancelling any
 * earlier search, and passes the text to the nested filter. The filter either queries again
 * through the Syvatec service or filters the current list, then writes the first match back into
 * the text box as a typed prefix plus a suggested suffix. Complete results are held in an
 * ObservableCollection; paged results are held in a ConcurrentDictionary keyed by row position,
 * whose Count reports the server total and whose pages are fetched and freed on demand. The
 * selector constructor also builds a settings sheet with a "starts with" row and a "contains" row
 * for each searchable field.
 */
using Android;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Binding;
using MvvmCross.Binding.Extensions;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.ViewModels;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Rest.Objects;
using Syvatec.Core.Services;
using Syvatec.Core.ViewModels;
using Syvatec.Droid.Fragments;
using Syvatec.Droid.Utils;
using static Android.Views.ViewGroup;
using static Android.Widget.LinearLayout;

namespace Syvatec.Droid.Adapter
{
    /// <summary>
    /// Searches and filters read SearchField, SearchMode and SelectedObject from Owner, so Owner
    /// must be set before any text is typed. The selector constructor sets it; the context-only
    /// constructors leave that to the caller.
    /// </summary>
    public class AutocompleteAdapterEx : MvxAdapter, IFilterable, IDisposable
    {
        /// <summary>
        /// Holds the action names, the page size and the references to the result properties. It is
        /// null after the context-only constructors, and searches then go through OnNeedData
        /// instead.
        /// </summary>
        jsonObjectSelector _autocomplete;
        /// <summary>
        /// Token source of the newest search. Cancelling it makes an older search stop at its next
        /// cancellation check.
        /// </summary>
        CancellationTokenSource _token = null;
        string _partialText;

        public AutoCompleteTextViewEx Owner { get; set; } = null;

        public string PartialText
        {
            get
            {
                return _partialText;
            }

            set
            {
                // A change of case alone starts no new search. Null on either side always falls
                // through and triggers one.
                if (_partialText != null && value != null && _partialText.ToLower() == value.ToLower())
                    return;

                _partialText = value;

                IncrementalSearch(_partialText);
            }
        }

        public void IncrementalSearch(string search)
        {
            // Cancelling the previous source ends a search still waiting in its delay. As a
            // result, only text left unchanged for 300 ms reaches the server.
            _token?.Cancel();
            _token = new CancellationTokenSource();

            var _thread = Task
                .Run(async () => {
                    var _cancellation = _token.Token;
                    // The search runs at reduced priority so that typing and drawing on the UI
                    // thread keep precedence.
                    Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;

                    try
                    {
                        // The delay throws when cancelled, and the empty catch absorbs that. This
                        // is how a superseded search ends without error.
                        await Task.Delay(300, _cancellation);
                        _cancellation.ThrowIfCancellationRequested();

                        Owner.IsBusy = true;
                        // Filter always holds a MyFilter here, because every constructor assigns
                        // one.
                        await (Filter as MyFilter).IncrementalSearch(search, _cancellation);
                        Owner.IsBusy = false;
                    }
                    catch (Exception)
                    {
                    }
                }, _token.Token);
        }

        public void Clear()
        {
            (Filter as MyFilter).Clear();
        }

        private class MyFilter : Filter
        {
            readonly AutocompleteAdapterEx _owner;
            readonly ISyvatecService _syvatecService;
            /// <summary>
            /// Set by GetRawItem when a row is drawn before its page has arrived. LoadMore then
            /// redraws the popup once every running load has finished.
            /// </summary>
            public bool _updateCells = false;
            /// <summary>
            /// Number of LoadMore calls in flight. It changes through Interlocked because several
            /// pages can load at the same time.
            /// </summary>
            int _backgroundLoading;

            public ISyvatecService Service
            {
                get
                {
                    return _syvatecService;
                }
            }

            /// <summary>
            /// Parameter object shared by searches and reloads. Each call overwrites the keys it
            /// needs before it engages the action, so stale keys from another mode may remain.
            /// </summary>
            DynamicObject _param = new DynamicObject();

            public MyFilter(AutocompleteAdapterEx owner)
            {
                _owner = owner;
                // The service is resolved once, when the filter is built, and used for every later
                // request.
                _syvatecService = Mvx.Resolve<ISyvatecService>();
            }

            bool disposed = false;

            /// <summary>
            /// Disposes the shared parameter object only on explicit disposal. The reference is
            /// cleared in both cases so the finalizer path does not touch it again.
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
            /// Last search text whose result was shown, paired with old_count. The start values
            /// force the first search to the server: the marker character is not expected to match
            /// typed text, and MaxValue fails the under-20 test in IncrementalSearch.
            /// </summary>
            string old_search = "❤";
            int old_count = Int32.MaxValue;

            /// <summary>
            /// Resetting old_search and old_count makes the next search go to the server. The list
            /// is emptied except for the selected object, which stays as its only row.
            /// </summary>
            public void Clear()
            {
                old_search = "❤";
                old_count = Int32.MaxValue;

                if (_owner.ItemsSource is ConcurrentDictionary<int, DynamicObject> IncrementalItems)
                {
                    IncrementalItems.Clear();

                    if (_owner.Owner.SelectedObject != null)
                    {
                        IncrementalItems.TryAdd(0, (_owner.Owner.SelectedObject as DynamicObject));
                        // A count of 1 makes Count report just the kept selection while the
                        // dictionary shape is active.
                        _owner.TotalRecord = 1;
                    }
                    else
                    {
                        // -1 marks that no paged total is known, which lets IncrementalSearch
                        // filter locally again.
                        _owner.TotalRecord = -1;
                    }
                    NotifyDataSetInvalidated();
                    return;
                }

                if (_owner.ItemsSource is ObservableCollection<DynamicObject> SimpleItems)
                {
                    SimpleItems.Clear();

                    if (_owner.Owner.SelectedObject != null)
                    {
                        SimpleItems.Add(_owner.Owner.SelectedObject as DynamicObject);
                        _owner.TotalRecord = 1;
                    }
                    else
                    {
                        _owner.TotalRecord = -1;
                    }
                    NotifyDataSetInvalidated();
                    return;
                }
            }

            void NotifyDataSetInvalidated()
            {
                _owner.NotifyDataSetInvalidated();
            }

            /// <summary>
            /// Checks that the selected object still exists by searching for its id with mode "eq".
            /// A missing, non-string or empty id, a non-DynamicObject selection, or a result
            /// without exactly one match clears the selection. If the action yields no array, the
            /// selection is kept.
            /// </summary>
            public async Task ReloadItemsSource()
            {
                if (_owner.Owner.SelectedObject is DynamicObject)
                {
                    var selected = _owner.Owner.SelectedObject as DynamicObject;

                    if (selected.ContainsKey("id"))
                    {
                        var id = selected["id"] as string;

                        if (!String.IsNullOrEmpty(id))
                        {
                            // The flag is raised while the parameters are written and lowered in
                            // finally, so an assignment that throws cannot leave it set.
                            DynamicController.DisableEvent = true;
                            try
                            {
                                _param["ap_searchstring"] = id;
                                _param["ap_searchprop"] = "id";
                                _param["ap_searchmode"] = "eq";
                            }
                            finally
                            {
                                DynamicController.DisableEvent = false;
                            }

                            // The shared busy indicator is hidden during this request and shown
                            // again afterwards. The text box shows its own busy state instead.
                            SyvatecService.IsBusyVisible = false;
                            await _syvatecService.EngageAction(_owner._autocomplete.onneeddata, _param);
                            SyvatecService.IsBusyVisible = true;

                            DynamicObject[] items;

                            // The reference's first character is dropped to get the key under
                            // which the action stored its results in the view model's current
                            // values.
                            if ((items = _syvatecService.ActiveFunction.ViewModel.Current.Value[_owner._autocomplete.itemssourceref.Substring(1)] as DynamicObject[]) != null)
                            {
                                // Exactly one matching row confirms the selection. Zero rows, or a
                                // duplicate id, both clear it.
                                if (items.Where(i => id.Equals(i["id"])).Count() != 1)
                                {
                                    _owner.Owner.SelectedObject = null;
                                }
                            }
                        }
                        else
                        {
                            _owner.Owner.SelectedObject = null;
                        }
                    }
                    else
                    {
                        _owner.Owner.SelectedObject = null;
                    }
                }
                else
                {
                    _owner.Owner.SelectedObject = null;
                }
            }

            /// <summary>
            /// Queries the server for the text. With a page size configured, it fetches the first
            /// page into a position-keyed dictionary; otherwise it fetches the whole result into an
            /// ObservableCollection. In both cases it updates the list and the text box on the main
            /// thread.
            /// </summary>
            async Task SearchTask(string search, CancellationToken token)
            {
                token.ThrowIfCancellationRequested();

                // Paged mode needs a selector whose pagesize is not -1.
                if (_owner._autocomplete != null && _owner._autocomplete.pagesize != -1)
                {
                    DynamicController.DisableEvent = true;

                    try
                    {
                        // Every new search restarts at row 0 with no known total, and requests
                        // PageSize rows (at most 100).
                        _param["ap_start"] = 0;
                        _param["ap_pagesize"] = _owner.PageSize;
                        _param["ap_totalrecord"] = 0;
                        _param["ap_order"] = string.Empty;

                        _param["ap_searchstring"] = search ?? string.Empty;

                        _param["ap_searchprop"] = _owner.Owner.SearchField;
                        _param["ap_searchmode"] = _owner.Owner.SearchMode;
                    }
                    finally
                    {
                        DynamicController.DisableEvent = false;
                    }

                    SyvatecService.IsBusyVisible = false;
                    await _syvatecService.EngageAction(_owner._autocomplete.onneednewpage, _param);
                    SyvatecService.IsBusyVisible = true;

                    // A search superseded during the server call stops here, before it replaces
                    // the list.
                    token.ThrowIfCancellationRequested();

                    // ItemsSource and the text box are changed only on the main thread. The token
                    // is checked again inside, because newer text may have arrived while the call
                    // was queued.
                    await Mvx.Resolve<IMvxMainThreadAsyncDispatcher>().ExecuteOnMainThreadAsync(() => {
                        try
                        {
                            token.ThrowIfCancellationRequested();

                            var res = _syvatecService.ActiveFunction.ViewModel.Current.Value;

                            ConcurrentDictionary<int, DynamicObject> items = new ConcurrentDictionary<int, DynamicObject>();

                            if (res[_owner._autocomplete.temppages.Substring(1)] != null)
                            {
                                int i = 0;
                                // Rows are keyed 0, 1, 2 and so on, matching the row positions
                                // used later by LoadMore and GetRawItem.
                                foreach (DynamicObject value in res[_owner._autocomplete.temppages.Substring(1)] as DynamicObject[])
                                {
                                    items.TryAdd(i++, value);
                                }
                            }

                            // The total must be set before ItemsSource, because setting a
                            // dictionary starts loading the next page with this total.
                            _owner.TotalRecord = (int)res["_TotalRecord"];
                            // The ItemsSource setter starts the second page in the background. For
                            // PageSize 50 it requests rows from start 50.
                            _owner.ItemsSource = items;

                            applyFilter(search, token);
                        }
                        catch (Exception)
                        {
                        }
                    }, true);
                }
                else
                {
                    // Non-paged mode sends only the search keys and expects the full matching list
                    // back.
                    DynamicController.DisableEvent = true;
                    try
                    {
                        _param["ap_searchstring"] = search ?? string.Empty;

                        _param["ap_searchprop"] = _owner.Owner.SearchField;
                        _param["ap_searchmode"] = _owner.Owner.SearchMode;
                    }
                    finally
                    {
                        DynamicController.DisableEvent = false;
                    }

                    SyvatecService.IsBusyVisible = false;

                    DynamicObject[] result = null;

                    if (_owner._autocomplete != null)
                    {
                        await _syvatecService.EngageAction(_owner._autocomplete.onneeddata, _param);
                    }
                    else
                    {
                        // Without a selector, the caller's OnNeedData supplies the rows directly
                        // instead of leaving them in the view model.
                        result = await _owner.OnNeedData?.Invoke(_param);
                    }

                    SyvatecService.IsBusyVisible = true;

                    token.ThrowIfCancellationRequested();

                    await Mvx.Resolve<IMvxMainThreadAsyncDispatcher>().ExecuteOnMainThreadAsync(() => {
                        try
                        {
                            token.ThrowIfCancellationRequested();

                            // A null result means the rows were left in the view model under
                            // itemssourceref. A missing array there gives an empty list.
                            if (result == null)
                            {
                                DynamicObject[] items;

                                if ((items = _syvatecService.ActiveFunction.ViewModel.Current.Value[_owner._autocomplete.itemssourceref.Substring(1)] as DynamicObject[]) != null)
                                {
                                    _owner.ItemsSource = new ObservableCollection<DynamicObject>(items);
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

                            applyFilter(search, token);
                        }
                        catch (Exception)
                        {
                        }
                    }, true);
                }
            }

            /// <summary>
            /// Narrows the current rows on the client without a server call. A dictionary is
            /// flattened into an ObservableCollection of the loaded rows only, so the list leaves
            /// paged mode. A search mode other than "sw" or "lk" yields an empty list.
            /// </summary>
            void ApplyFilter(string search, CancellationToken token)
            {
                token.ThrowIfCancellationRequested();

                // An empty list is left as it is, and the text box suggestion is not updated.
                if (_owner.ItemsSource.Count() == 0)
                {
                    return;
                }

                if (_owner.ItemsSource is ConcurrentDictionary<int, DynamicObject> IncrementalItems)
                {
                    ObservableCollection<DynamicObject> items = new ObservableCollection<DynamicObject>();

                    switch (_owner.Owner.SearchMode)
                    {
                        case "sw":
                            foreach (var value in IncrementalItems.Values)
                            {
                                // "sw" keeps rows whose search field starts with the text,
                                // ignoring case. A missing or non-string value counts as empty.
                                if ((value[_owner.Owner.SearchField] as string ?? string.Empty).StartsWith(search, StringComparison.OrdinalIgnoreCase))
                                {
                                    items.Add(value);
                                }
                            }
                            break;

                        case "lk":
                            // "lk" keeps rows whose search field contains the text, comparing both
                            // lowercased. For "ab", "Cabin" matches.
                            string lower = search.ToLower();
                            foreach (var value in IncrementalItems.Values)
                            {
                                if ((value[_owner.Owner.SearchField] as string ?? string.Empty).ToLower().Contains(lower))
                                {
                                    items.Add(value);
                                }
                            }
                            break;
                    }

                    token.ThrowIfCancellationRequested();

                    // The narrowed list replaces ItemsSource, so the next local filter starts from
                    // these rows. This is why IncrementalSearch filters locally only when the new
                    // text extends the old one.
                    Mvx.Resolve<IMvxMainThreadAsyncDispatcher>().ExecuteOnMainThreadAsync(() => {
                        try
                        {
                            token.ThrowIfCancellationRequested();

                            _owner.ItemsSource = items;

                            applyFilter(search, token);
                        }
                        catch (Exception)
                        {
                        }
                    }, true);

                    return;
                }

                {
                    // Same filtering for an ObservableCollection source.
                    ObservableCollection<DynamicObject> items = new ObservableCollection<DynamicObject>();

                    switch (_owner.Owner.SearchMode)
                    {
                        case "sw":
                            foreach (DynamicObject value in _owner.ItemsSource)
                            {
                                if ((value[_owner.Owner.SearchField] as string ?? string.Empty).StartsWith(search, StringComparison.OrdinalIgnoreCase))
                                {
                                    items.Add(value);
                                }
                            }
                            break;

                        case "lk":
                            string lower = search.ToLower();
                            foreach (DynamicObject value in _owner.ItemsSource)
                            {
                                if ((value[_owner.Owner.SearchField] as string ?? string.Empty).ToLower().Contains(lower))
                                {
                                    items.Add(value);
                                }
                            }
                            break;
                    }

                    token.ThrowIfCancellationRequested();

                    Mvx.Resolve<IMvxMainThreadAsyncDispatcher>().ExecuteOnMainThreadAsync(() => {
                        try
                        {
                            token.ThrowIfCancellationRequested();

                            _owner.ItemsSource = items;

                            applyFilter(search, token);
                        }
                        catch (Exception)
                        {
                        }
                    }, true);
                }
            }

            /// <summary>
            /// Updates the text box only if the search still equals the current PartialText,
            /// ignoring case. This way a late result never overwrites newer typing. A null search
            /// leaves the text and old_search unchanged.
            /// </summary>
            void applyFilter(string search, CancellationToken token)
            {
                token.ThrowIfCancellationRequested();

                if (search != null && _owner.PartialText != null && search.ToLower() == _owner.PartialText.ToLower())
                {
                    int count = _owner.ItemsSource.Count();
                    string t = string.Empty, c = string.Empty;

                    if (count > 0)
                    {
                        // The first row drives the suggestion. An unloaded paged row is null,
                        // which gives empty text and falls to the plain branch.
                        var record = _owner.GetRawItem(0) as DynamicObject;

                        // The code part from ConvertToString is passed on as the third argument of
                        // SetMyText.
                        string text = _owner.ConvertToString(record, out c);

                        token.ThrowIfCancellationRequested();

                        if (search != string.Empty && text.StartsWith(search, StringComparison.OrdinalIgnoreCase))
                        {
                            // Keeps the characters the user typed and proposes the rest of the
                            // first record's text as a suffix. With "Ab" and "Abcde", the prefix
                            // is "Ab" and the suffix is "cde". This applies only when the record
                            // text starts with the search.
                            _owner.Owner.SetMyText(text.Substring(0, search.Length), text.Substring(search.Length), c);
                        }
                        else
                        {
                            // When the first row does not extend the typed text, or the text is
                            // empty, the typed text is shown alone with no suffix or code.
                            _owner.Owner.SetMyText(search, string.Empty, string.Empty);
                        }

                        // Records what was shown, so IncrementalSearch can tell whether the next
                        // text can be served from these rows.
                        old_count = count;
                        old_search = search;
                    }
                    else
                    {
                        token.ThrowIfCancellationRequested();

                        _owner.Owner.SetMyText(search, string.Empty, string.Empty);
                        old_count = count;
                        old_search = search;
                    }
                }
            }

            /// <summary>
            /// Picks local filtering or a server query. Local filtering is used when the text
            /// equals the last shown search, or when no paged total is set, the last result had
            /// fewer than 20 rows, and the new text starts with the old one. For example, "ab"
            /// showed 12 rows and "abc" is now typed: the rows are filtered locally.
            /// </summary>
            public async Task IncrementalSearch(string search, CancellationToken token)
            {
                token.ThrowIfCancellationRequested();

                if (search == old_search || _owner.TotalRecord == -1 && old_count < 20 && search.StartsWith(old_search, StringComparison.OrdinalIgnoreCase))
                {
                    ApplyFilter(search, token);
                }
                else
                {
                    await SearchTask(search, token);
                }
            }

            /// <summary>
            /// Android's own filter pass yields nothing and publishes nothing. Results come only
            /// through IncrementalSearch.
            /// </summary>
            protected override FilterResults PerformFiltering(Java.Lang.ICharSequence constraint)
            {
                return null;
            }

            protected override void PublishResults(Java.Lang.ICharSequence constraint, FilterResults results)
            {
            }

            /// <summary>
            /// For a wrapped record, the display fields are joined with " - ". Any other value
            /// falls back to its ToString text.
            /// </summary>
            public override Java.Lang.ICharSequence ConvertResultToStringFormatted(Java.Lang.Object resultValue)
            {
                if (resultValue is JavaWrapper<DynamicObject>)
                {
                    var record = (resultValue as JavaWrapper<DynamicObject>).Item;

                    return new Java.Lang.String(string.Join(" - ", _owner.DisplayFields.Select(i => (string)record[i]).ToArray()));
                }

                return new Java.Lang.String(resultValue.ToString());
            }

            /// <summary>
            /// Fetches one page into the position-keyed list, using a fresh parameter object. It
            /// does not await the caller, so several pages may load at once. onEnd runs after the
            /// page is handled, whether or not the request failed.
            /// </summary>
            public async void LoadMore(int index, int pagesize, int totalItemsCount, Action onEnd)
            {
                Interlocked.Increment(ref _backgroundLoading);

                // Each load sends its own parameters, so a search started meanwhile cannot mix
                // its values into this request.
                var param = new DynamicObject();
                try
                {
                    // Captures the list this page is meant for, so the check after the request can
                    // tell whether a new search replaced it.
                    var source = _owner.ItemsSource;

                    DynamicController.DisableEvent = true;
                    try
                    {
                        param["ap_start"] = index;
                        param["ap_pagesize"] = pagesize;
                        param["ap_totalrecord"] = totalItemsCount;
                        param["ap_order"] = string.Empty;

                        param["ap_searchstring"] = _owner.PartialText;

                        param["ap_searchprop"] = _owner.Owner.SearchField;
                        param["ap_searchmode"] = _owner.Owner.SearchMode;
                    }
                    finally
                    {
                        DynamicController.DisableEvent = false;
                    }

                    SyvatecService.IsBusyVisible = false;
                    await _syvatecService.EngageAction(_owner._autocomplete.onneednewpage, param);
                    SyvatecService.IsBusyVisible = true;

                    // A page that belongs to an older search is dropped.
                    if (ReferenceEquals(source, _owner.ItemsSource))
                    {
                        var res = _syvatecService.ActiveFunction.ViewModel.Current.Value;

                        // The server total may change between pages, and Count follows it.
                        _owner.TotalRecord = (int)res["_TotalRecord"];

                        if (source is ConcurrentDictionary<int, DynamicObject> IncrementalItems)
                        {
                            // Rows are keyed from the requested start onward. TryAdd keeps any row
                            // already present at a key.
                            foreach (var value in res[_owner._autocomplete.temppages.Substring(1)] as DynamicObject[])
                            {
                                IncrementalItems.TryAdd(index++, value);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // A failed request still restores the shared busy indicator before counting
                    // the load as finished.
                    SyvatecService.IsBusyVisible = true;
                }
                finally
                {
                    param.Dispose();
                }

                // Only the last running load redraws the popup, and only if some row was drawn
                // empty while loading. The redraw runs on the main thread.
                if (Interlocked.Decrement(ref _backgroundLoading) == 0 && _updateCells)
                {
                    _updateCells = false;

                    await Mvx.Resolve<IMvxMainThreadAsyncDispatcher>().ExecuteOnMainThreadAsync(() => {
                        _owner.Owner.ListViewPopup.InvalidateViews();
                    }, true);
                }

                onEnd();
            }

            /// <summary>
            /// Drops and disposes one page of loaded rows to limit memory. For index 100 and
            /// pagesize 50, keys 100 to 149 are removed. Absent keys are skipped, and later reads
            /// of these positions return null until the page is loaded again.
            /// </summary>
            public void FreeMore(int index, int pagesize)
            {
                if (_owner.ItemsSource is ConcurrentDictionary<int, DynamicObject> IncrementalItems)
                {
                    for (int i = index; i < index + pagesize; i++)
                    {
                        IncrementalItems.TryRemove(i, out var value);
                        value?.Dispose();
                    }
                }
            }
        }
        /// <summary>
        /// Builds the adapter on the current binding context with no selector, so searches use
        /// OnNeedData.
        /// </summary>
        public AutocompleteAdapterEx(Context context)
            : this(context, MvxAndroidBindingContextHelpers.Current())
        {
        }
        /// <summary>
        /// Supplier for the rows when no selector is set. It receives the search parameters and
        /// returns the matching rows.
        /// </summary>
        public Func<DynamicObject, Task<DynamicObject[]>> OnNeedData { get; set; }

        /// <summary>
        /// -1 means no paged total is known. While the dictionary shape is active, this value is
        /// what Count returns.
        /// </summary>
        int TotalRecord { get; set; } = -1;
        public AutocompleteAdapterEx(Context context, IMvxAndroidBindingContext bindingContext) : base(context, bindingContext)
        {
            // Makes GetItem return the row's display text rather than the row itself.
            ReturnSingleObjectFromGetItem = true;

            Filter = new MyFilter(this);
            ItemsSource = new ObservableCollection<DynamicObject>();
        }

        /// <summary>
        /// Builds an adapter driven by a selector. The first searchable field marked as default (or
        /// else the first field) sets the display fields and the search field, and searching starts
        /// in "starts with" mode. At least one searchable field is required, because the fallback
        /// indexes the first entry.
        /// </summary>
        public AutocompleteAdapterEx(AutoCompleteTextViewEx textView, IMvxAndroidBindingContext bindingContext, jsonObjectSelector autocomplete) : base(textView.Context, bindingContext)
        {
            Owner = textView;

            _autocomplete = autocomplete;

            ReturnSingleObjectFromGetItem = true;

            Filter = new MyFilter(this);

            var searchablefield = _autocomplete.searchablefields.Where(i => i.isdefault).FirstOrDefault() ?? _autocomplete.searchablefields[0];

            // The display properties arrive as a comma-separated list of field names.
            DisplayFields = searchablefield.displayprops.Split(',');
            Owner.CurrentDisplayFields = searchablefield.displaytextprops.Split(',');
            Owner.SearchField = searchablefield.name;
            Owner.SuffixFieldFixed = searchablefield.suffixfixed;
            Owner.SearchMode = "sw";

            foreach (var item in _autocomplete.searchablefields)
            {
                // Each field gets a "starts with" row and a "contains" row. Only the row that
                // matches the start field and mode is highlighted as current.
                AddMenuItem(textView.Context, textView.SettingsLayout, item, "sw", Owner.SearchMode == "sw" && Owner.SearchField == item.name);
                AddMenuItem(textView.Context, textView.SettingsLayout, item, "lk", Owner.SearchMode == "lk" && Owner.SearchField == item.name);
            }

            ItemsSource = new ObservableCollection<DynamicObject>();
        }

        /// <summary>
        /// The finalizer releases only references and leaves the filter and token source untouched.
        /// </summary>
        ~AutocompleteAdapterEx()
        {
            Dispose(false);
        }

        /// <summary>
        /// An explicit dispose also disposes the filter, with its shared parameters, and the token
        /// source. References are cleared in both paths, and the disposed flag keeps repeated calls
        /// harmless.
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
                _autocomplete = null;
                Owner = null;
                _selected_cell = null;
                _token = null;

                disposed = true;
            }

            base.Dispose(disposing);
        }

        public string[] DisplayFields { get; set; }

        bool disposed = false;
        LinearLayout _selected_cell = null;

        /// <summary>
        /// Builds one 48 dp row in the settings sheet: an icon for the mode and the field title
        /// with "starts with" or "contains". Touching the row makes it the active search field and
        /// mode. The row marked as current becomes _selected_cell and gets the grey background.
        /// </summary>
        LinearLayout AddMenuItem(Context context, LinearLayout layout, jsonSearchableField field, string mode, bool is_current = false)
        {
            // Dimension resources are read in pixels and truncated to whole pixels for the
            // margins.
            double px_24 = context.Resources.GetDimension(Resource.Dimension.dp_24);
            double px_16 = context.Resources.GetDimension(Resource.Dimension.dp_16);
            int px24 = (int)px_24;
            int px16 = (int)px_16;

            LinearLayout cell = new LinearLayout(context)
            {
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, LayoutHelperExtensions.DipsToPixels(Owner, 48f)),
                Orientation = Orientation.Horizontal
            };

            if (is_current)
            {
                cell.SetBackgroundColor(Color.Argb(255, 224, 224, 224));
                _selected_cell = cell;
            }
            else
            {
                cell.SetBackgroundResource(Resource.Color.touch_color);
            }

            layout.AddView(cell);

            TextAwesome label = new TextAwesome(context)
            {
                LayoutParameters = new LinearLayout.LayoutParams((int)context.Resources.GetDimension(Resource.Dimension.dp_48), LinearLayout.LayoutParams.WrapContent)
                {
                    LeftMargin = px24,
                    RightMargin = px16,
                    Gravity = GravityFlags.CenterVertical
                },
                Text = mode == "sw" ? context.GetString(Resource.String.fa_sw) : context.GetString(Resource.String.fa_lk)
            };

            label.SetTextSize(Android.Util.ComplexUnitType.Sp, 24);
            cell.AddView(label);

            TextView textView = new TextView(context)
            {
                LayoutParameters = new LinearLayout.LayoutParams(0, LinearLayout.LayoutParams.WrapContent)
                {
                    Weight = 1,
                    LeftMargin = px16,
                    RightMargin = px24,
                    Gravity = GravityFlags.CenterVertical
                }
            };

            textView.Text = $"{field.title} ({(mode == "sw" ? "starts with" : "contains")})";

            cell.AddView(textView);

            // Only the finger-up event applies the choice, so a touch that starts on a row does
            // not select it until it is released.
            cell.Touch += (sender, e) => {
                if (e.Event.Action == MotionEventActions.Up)
                {
                    // Changing the field or mode here starts no search by itself. The new settings
                    // apply from the next typed text.
                    Owner.SearchField = field.name;
                    Owner.SuffixFieldFixed = field.suffixfixed;
                    Owner.SearchMode = mode;

                    DisplayFields = field.displayprops.Split(',');
                    Owner.CurrentDisplayFields = field.displaytextprops.Split(',');

                    // The previously current row gets the touch background back, and this row
                    // takes the highlight.
                    _selected_cell.SetBackgroundResource(Resource.Color.touch_color);
                    cell.SetBackgroundColor(Color.Argb(255, 238, 238, 238));
                    _selected_cell = cell;

                    Owner.HideSheet();
                }
            };

            return cell;
        }

        public bool ReturnSingleObjectFromGetItem { get; set; }

        /// <summary>
        /// Splits a record into the text shown in the box and a code shown beside it. The text is
        /// the value of the search field. The code comes from the other display fields. A null
        /// record gives empty text and code.
        /// </summary>
        public string ConvertToString(DynamicObject record, out string code)
        {
            if ((object)record == null)
            {
                code = string.Empty;
                return string.Empty;
            }

            var count = Owner.CurrentDisplayFields.Count();

            switch (count)
            {
                // With two fields, the code is the field that is not the search field. For fields
                // ["name", "code"] with SearchField "code", j is 1, so the code comes from "name"
                // and the text from "code".
                case 2:
                    int j = System.Array.FindIndex(Owner.CurrentDisplayFields, i => i == Owner.SearchField);

                    code = (record[Owner.CurrentDisplayFields[1 - j]] as string) ?? string.Empty;

                    return (record[Owner.CurrentDisplayFields[j]] as string) ?? string.Empty;

                // With a single field, its value is the text and there is no code.
                case 1:
                    code = string.Empty;
                    return (record[Owner.CurrentDisplayFields.First()] as string) ?? string.Empty;
                case 0:
                    code = string.Empty;
                    return string.Empty;
                default:
                    // With three or more fields, the non-empty values of the other fields are
                    // joined with ", " as the code. For ["name", "city", "zip"] searched by name,
                    // the code is "Lyon, 69001".
                    j = System.Array.FindIndex(Owner.CurrentDisplayFields, i => i == Owner.SearchField);

                    code = string.Join(", ", Owner.CurrentDisplayFields
                        .Where(i => i != Owner.SearchField)
                        .Select(i => (record[i] as string) ?? string.Empty)
                        .Where(i => !string.IsNullOrEmpty(i)));

                    return (record[Owner.CurrentDisplayFields[j]] as string) ?? string.Empty;
            }
        }

        /// <summary>
        /// With ReturnSingleObjectFromGetItem set, the row yields the text written into the box
        /// when it is picked, not the record itself.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            if (ReturnSingleObjectFromGetItem)
            {
                return new Java.Lang.String(ConvertToString(GetRawItem(position) as DynamicObject, out var _));
            }
            return base.GetItem(position);
        }

        protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
        {
            // Every row uses the single-text list item layout, regardless of the template
            // requested.
            templateId = Android.Resource.Layout.SimpleListItem1;

            var record = dataContext as DynamicObject;

            // An unloaded paged row is bound as empty text until its page arrives.
            if ((object)record == null)
                return base.GetBindableView(convertView, string.Empty, parent, templateId);

            // The row shows the display fields joined with " - ", with missing values left out.
            return base.GetBindableView(convertView, string.Join(" - ", DisplayFields.Select(i => (string)record[i]).Where(i => i != null).ToArray()), parent, templateId);
        }

        /// <summary>
        /// Runs on the text view's message queue. If the selection no longer exists on the server,
        /// the list is reset and a search for null text starts, which always goes to the server
        /// after Clear.
        /// </summary>
        public void ReloadItemsSource()
        {
            Owner.Post(async () => {
                await (Filter as MyFilter).ReloadItemsSource();

                if (Owner.SelectedObject == null)
                {
                    Clear();
                    IncrementalSearch(null);
                }
            });
        }

        /// <summary>
        /// Set when GetRawItem meets a position not yet loaded; cleared once LoadMore hands work to
        /// the filter.
        /// </summary>
        bool _refresh = false;

        /// <summary>
        /// Page size from the selector, capped at 100: 250 gives 100 and 20 gives 20. Without a
        /// selector it is -1.
        /// </summary>
        public int PageSize
        {
            get
            {
                if (_autocomplete != null)
                {
                    if (_autocomplete.pagesize <= 100)
                        return _autocomplete.pagesize;
                    return 100;
                }
                else
                    return -1;
            }
        }

        /// <summary>
        /// Starts the page load in the background. It returns before the page arrives; onEnd
        /// reports completion.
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
        /// Assigning a position-keyed dictionary in paged mode also reads the server total and
        /// starts loading the second page, which sits right after the first page already in the
        /// dictionary. Any other collection is stored as given.
        /// </summary>
        public override IEnumerable ItemsSource
        {
            get
            {
                return base.ItemsSource;
            }
            set
            {
                if (value is ConcurrentDictionary<int, DynamicObject> incrementalItems)
                {
                    base.ItemsSource = incrementalItems;

                    // The dictionary shape only arises from a paged search, which needs a
                    // selector, so _autocomplete is set here.
                    if (_autocomplete.pagesize != -1)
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
        /// For the paged dictionary, the count is the server total, so the list can scroll over
        /// rows not yet loaded. Otherwise it is the number of loaded items.
        /// </summary>
        public override int Count
        {
            get
            {
                if (base.ItemsSource is ConcurrentDictionary<int, DynamicObject>)
                {
                    return TotalRecord;
                }
                else
                {
                    return base.Count;
                }
            }
        }

        /// <summary>
        /// Returns the row at a position. For the paged dictionary, a missing position returns null
        /// and flags a redraw once the running loads finish.
        /// </summary>
        public override object GetRawItem(int position)
        {
            if (base.ItemsSource is ConcurrentDictionary<int, DynamicObject> incrementalItems)
            {
                if (incrementalItems.ContainsKey(position))
                {
                    return incrementalItems[position];
                }

                _refresh = true;
                (Filter as MyFilter)._updateCells = true;
                return null;
            }
            return base.GetRawItem(position);
        }

        /// <summary>
        /// Holds the MyFilter built in the constructor. Most methods cast it back to reach the
        /// search and paging methods.
        /// </summary>
        public Filter Filter { get; set; }
    }
}
