/*
 * Shows a history record as a list of entries, newest first, and lets the user filter by
 * operation, search, drill into entries and change the date range. Prepare stores the root history
 * and calls Refresh. DoShow, DoShowHistory and SetDateRange push onto or replace the top of the
 * navigation stack _nav, and BackCommand pops it. The visibility properties are computed from that
 * stack's depth and top item. CurrentHistory is the history whose items are shown: it starts as
 * the root, is swapped for a fetched history when drilling in, and is reset to the root on back.
 * Each list this class shows goes through SetItems.
 */
using System;
using MvvmCross.Navigation;
using System.Linq;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Rest.Objects;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Plugin.DeviceInfo;
using MvvmCross.Commands;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using MvvmCross.Plugin.Messenger;

namespace Syvatec.Core.ViewModels
{
    public class HistoryViewModel
      : BaseViewModel<jsonHistory>, IDisposable
    {
        /// <summary>
        /// Fetches history lists for drill-down and date-range changes, and supplies the user's
        /// date format string.
        /// </summary>
        private readonly ISyvatecService _syvatecService = null;
        private readonly IMvxMessenger _messenger;
        /// <summary>
        /// Makes Dispose(bool) run its cleanup once; later calls do nothing.
        /// </summary>
        private bool disposed;
        public HistoryViewModel(ISyvatecService syvatecService, IMvxMessenger messanger, IMvxNavigationService navigationService) : base(navigationService)
        {
            _syvatecService = syvatecService;
            _messenger = messanger;

            // Starts on the localized "all" text, so the first Refresh shows every item
            // unfiltered.
            _filter = TextSource.GetText("all");
        }

        #region IDisposable
        /// <summary>
        /// The disposing flag is not consulted, so the finalizer path runs the same cleanup.
        /// Commands are nulled, so their getters would build fresh ones if read afterwards.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (_items != null)
                {
                    foreach (var i in _items)
                        i.Dispose();
                    _items.Clear();
                    _items = null;
                }
                if (_nav != null)
                {
                    // Pops until empty so each stacked entry that implements IDisposable is
                    // disposed; other entries are simply dropped.
                    while (_nav.Count > 0)
                        (_nav.Pop() as IDisposable)?.Dispose();
                    _nav = null;
                }

                _history?.Dispose();
                _history = null;
                // CurrentHistory may be a fetched history already disposed from the stack above,
                // so it is only cleared here.
                CurrentHistory = null;

                _filter = null;
                _title = null;
                _subTitle = null;

                _showCommand = null;
                _cancelCommand = null;
                _dateRangeCommand = null;
                _backCommand = null;

                disposed = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
            // The finalizer is suppressed so it does not repeat this cleanup.
            GC.SuppressFinalize(this);
        }
        ~HistoryViewModel()
        {
            Dispose(false);
        }
        #endregion IDisposable

        /// <summary>
        /// Raised with null event args by Close, which CancelCommand calls.
        /// </summary>
        public event EventHandler CloseDialog;
        public void Close()
        {
            CloseDialog?.Invoke(this, null);
        }

        public override void Prepare(jsonHistory history)
        {
            _history = history;
            CurrentHistory = _history;
            // A static member, so it refers to whichever view model was prepared most recently.
            jsonHistory.ViewModel = this;
            Title = TextSource.GetText(history.Type);

            Refresh();
        }

        /// <summary>
        /// Root history from Prepare, or the one fetched by SetDateRange at top level; DoBack
        /// restores CurrentHistory to it after popping a fetched history.
        /// </summary>
        private jsonHistory _history;
        private ObservableCollection<jsonHistoryBaseClass> _items;
        public ObservableCollection<jsonHistoryBaseClass> Items
        {
            get => _items;
            set => SetProperty(ref _items, value);
        }
        /// <summary>
        /// OrderByDescending is stable, so entries with equal times keep their input order. A new
        /// collection replaces Items rather than editing it in place, giving one property-change
        /// notification.
        /// </summary>
        private void SetItems(IEnumerable<jsonHistoryBaseClass> list)
        {
            var items = new ObservableCollection<jsonHistoryBaseClass>(list.OrderByDescending(i => i.when));
            Items = items;
        }

        private string _filter;
        public string Filter
        {
            get => _filter;
            set
            {
                // Only a changed value triggers Refresh; assigning the same text does not reload.
                if (value != _filter)
                {
                    SetProperty(ref _filter, value);

                    Refresh();
                }
            }
        }
        private jsonHistory CurrentHistory { get; set; }
        /// <summary>
        /// False for Trash histories and whenever the stack top is a drilled entry rather than a
        /// jsonHistory. For example, after DoShow pushes an entry it is false; after DoShowHistory
        /// pushes a fetched history it is true again.
        /// </summary>
        public bool FilterVisible => (CurrentHistory.Type != "Trash") && (_nav.Count == 0 || _nav.Peek() is jsonHistory);

        private string _title;
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }
        private string _subTitle;
        public string SubTitle
        {
            get => _subTitle;
            set => SetProperty(ref _subTitle, value);
        }

        /// <summary>
        /// Chooses between DateRangeVisible and BottomDateRangeVisible.
        /// </summary>
        public bool IsPhone => CrossDeviceInfo.Current.Idiom == Plugin.DeviceInfo.Abstractions.Idiom.Phone;

        public string FromDate_String
        {
            // Requires FromDate to have a value, as does ToDate_String for ToDate.
            get => CurrentHistory.FromDate.Value.ToString(_syvatecService.UserInfo.dateformat);
        }
        public string ToDate_String
        {
            get => CurrentHistory.ToDate.Value.ToString(_syvatecService.UserInfo.dateformat);
        }
        public DateTime? FromDate => CurrentHistory.FromDate;
        public DateTime? ToDate => CurrentHistory.ToDate;

        /// <summary>
        /// Any filter other than "all" is mapped to an operation by comparing case-insensitively
        /// with the localized "inserted" and "deleted" texts. Any other text falls back to update,
        /// so a filter of "Deleted" selects delete and "Changed" selects update. Title is only
        /// reset in the unfiltered branch.
        /// </summary>
        public void Refresh()
        {
            IEnumerable<jsonHistoryBaseClass> list;
            if (_filter != TextSource.GetText("all"))
            {
                var op = jsonHistoryBaseClass.EHistoryOperation.update;
                if (_filter.ToLower() == TextSource.GetText("inserted").ToLower())
                    op = jsonHistoryBaseClass.EHistoryOperation.insert;
                else
                if (_filter.ToLower() == TextSource.GetText("deleted").ToLower())
                    op = jsonHistoryBaseClass.EHistoryOperation.delete;

                // A lazy query, evaluated once by Count and again inside SetItems.
                list = CurrentHistory.Items.Where(i => i.operation == op);
                SubTitle = TextSource.GetText(CurrentHistory.Type) + (!string.IsNullOrEmpty(CurrentHistory.title) ? " - " + CurrentHistory.title : string.Empty);
            }
            else
            {
                // A copy, so clearing it afterwards leaves CurrentHistory.Items untouched.
                list = new List<jsonHistoryBaseClass>(CurrentHistory.Items);
                Title = TextSource.GetText(CurrentHistory.Type);
                // With the filter shown, the subtitle is the type text plus " - title" when a
                // title exists; otherwise, as for Trash, only the title.
                if (FilterVisible)
                    SubTitle = Title + (!string.IsNullOrEmpty(CurrentHistory.title) ? " - " + CurrentHistory.title : string.Empty);
                else
                    SubTitle = CurrentHistory.title ?? string.Empty;
            }

            // Replaces whichever subtitle was set above when nothing matches.
            if (list.Count() == 0)
                SubTitle = TextSource.GetText("No results found");

            SetItems(list);

            (list as List<jsonHistoryBaseClass>)?.Clear();
            list = null;
        }

        /// <summary>
        /// Expects search already lower-cased; the when text is compared without lowering. Objects
        /// match on name, class or username. Properties also match on their new or old value. Other
        /// subclasses are ignored. Results go into a ConcurrentBag because Search calls this from
        /// parallel threads.
        /// </summary>
        public void search(string search, jsonHistoryBaseClass history, ConcurrentBag<jsonHistoryBaseClass> result)
        {
            if (history is jsonHistoryObject h)
            {
                if ((history.name?.ToLower().Contains(search) ?? false) ||
                    (history._class?.ToLower().Contains(search) ?? false) ||
                    (history.username?.ToLower().Contains(search) ?? false) ||
                    (history.when.ToString()?.Contains(search) ?? false))
                {
                    result.Add(history);
                }

                // Properties are searched even when their object matched, so an object and its
                // properties can both be listed.
                foreach (var i in h.properties)
                    this.search(search, i, result);
            }
            else
                if (history is jsonHistoryProperty p)
            {
                if ((history.name?.ToLower().Contains(search) ?? false) ||
                    (history._class?.ToLower().Contains(search) ?? false) ||
                    (history.username?.ToLower().Contains(search) ?? false) ||
                    (history.when.ToString()?.Contains(search) ?? false) ||
                    (p.newValue?.ToLower().Contains(search) ?? false) ||
                    (p.oldValue?.ToLower().Contains(search) ?? false)
                    )
                {
                    result.Add(p);
                }
            }
        }

        /// <summary>
        /// Each top-level item is searched on the thread pool; the bag's arbitrary order does not
        /// matter because SetItems re-sorts by time. The "Search" subtitle is what VisibleHistory
        /// checks to hide itself while results are shown.
        /// </summary>
        public void Search(string search)
        {
            search = search.ToLower();
            var sorted = new ConcurrentBag<jsonHistoryBaseClass>();
            Parallel.ForEach(CurrentHistory.Items, (obj) =>
            {
                this.search(search, obj, sorted);
            });

            if (sorted.Count() == 0)
                SubTitle = TextSource.GetText("No results found");
            else
                SubTitle = TextSource.GetText("Search");

            // Distinct drops repeated references using the entries' equality.
            SetItems(sorted.Distinct());
            // Drains the bag after SetItems has copied the distinct entries into the new
            // collection.
            while (sorted.Count > 0)
                sorted.TryTake(out var result);

            sorted = null;
        }

        private MvxCommand<jsonHistoryBaseClass> _showCommand;
        public MvxCommand<jsonHistoryBaseClass> ShowCommand
        {
            get
            {
                _showCommand = _showCommand ?? new MvxCommand<jsonHistoryBaseClass>(DoShow);
                return _showCommand;
            }
        }
        /// <summary>
        /// Only entries with an empty name are drilled into; named entries do nothing. The entry is
        /// pushed so DoBack can return to it, and its properties become the list.
        /// </summary>
        private void DoShow(jsonHistoryBaseClass item)
        {
            if (string.IsNullOrEmpty(item.name))
            {
                Title = item._class;
                SubTitle = TextSource.GetText(CurrentHistory.Type) + (!string.IsNullOrEmpty(CurrentHistory.title) ? " - " + CurrentHistory.title : string.Empty);
                _nav.Push(item);

                // These flags are computed from _nav, so bindings must be told the stack changed.
                RaisePropertyChanged(() => FilterVisible);
                RaisePropertyChanged(() => CloseVisible);
                RaisePropertyChanged(() => BackVisible);
                RaisePropertyChanged(() => DateRangeVisible);
                RaisePropertyChanged(() => BottomDateRangeVisible);

                SetItems(item.properties);
            }
        }

        private MvxCommand _cancelCommand;
        public MvxCommand CancelCommand
        {
            get
            {
                _cancelCommand = _cancelCommand ?? new MvxCommand(DoCancel);
                return _cancelCommand;
            }
        }
        private void DoCancel()
        {
            Close();
        }

        private MvxCommand _dateRangeCommand;
        public MvxCommand DateRangeCommand
        {
            get
            {
                _dateRangeCommand = _dateRangeCommand ?? new MvxCommand(DoChangeRange);
                return _dateRangeCommand;
            }
        }
        public event EventHandler ChangeDateRange;
        private void DoChangeRange()
        {
            ChangeDateRange?.Invoke(this, null);
        }

        /// <summary>
        /// Refetches the current class, id and title for the new range. At top level the old root
        /// is disposed and replaced, and Refresh reapplies the filter. Below the top level, a
        /// fetched history on top is swapped for the new one and disposed. DateRangeVisible only
        /// shows the command when the stack is empty or has a fetched history on top.
        /// </summary>
        public async void SetDateRange(DateTime? fromdate, DateTime? todate)
        {
            var history = await _syvatecService.GetHistoryListAsync(CurrentHistory._class, CurrentHistory.id, CurrentHistory.title, fromdate, todate);

            if (_nav.Count == 0)
            {
                _history.Dispose();
                _history = history;
                CurrentHistory = _history;

                Refresh();
                RaisePropertyChanged(() => FromDate_String);
                RaisePropertyChanged(() => ToDate_String);
            }
            else
            {
                CurrentHistory = history;
                if (_nav.Pop() is jsonHistory prop)
                {
                    _nav.Push(CurrentHistory);
                    Title = prop._class;
                    SubTitle = TextSource.GetText(CurrentHistory.Type) + (!string.IsNullOrEmpty(CurrentHistory.title) ? " - " + CurrentHistory.title : string.Empty);
                    SetItems(CurrentHistory.Items);

                    RaisePropertyChanged(() => FromDate_String);
                    RaisePropertyChanged(() => ToDate_String);

                    prop.Dispose();
                }
            }
            // Applies after either branch, overriding the subtitle set above.
            if (Items.Count == 0)
                SubTitle = TextSource.GetText("No results found");

        }

        private MvxCommand _backCommand;

        public MvxCommand BackCommand
        {
            get
            {
                _backCommand = _backCommand ?? new MvxCommand(DoBack);
                return _backCommand;
            }
        }

        /// <summary>
        /// Popping a fetched history restores CurrentHistory to the root, while popping a drilled
        /// entry keeps it. For example, with stack [fetched A, entry E], back pops E and shows A's
        /// items. With stack [A], back pops A and Refresh rebuilds the filtered root list.
        /// </summary>
        private void DoBack()
        {
            if (_nav.Pop() is jsonHistory)
                CurrentHistory = _history;

            if (_nav.Count == 0)
                Refresh();
            else
            {
                var item = _nav.Peek();
                if (item is jsonHistoryBaseClass h)
                    SetItems(h.properties);
                else
                    SetItems((item as jsonHistory).Items);
            }
            RaisePropertyChanged(() => FilterVisible);
            RaisePropertyChanged(() => CloseVisible);
            RaisePropertyChanged(() => BackVisible);
            RaisePropertyChanged(() => FromDate_String);
            RaisePropertyChanged(() => ToDate_String);
            RaisePropertyChanged(() => DateRangeVisible);
            RaisePropertyChanged(() => BottomDateRangeVisible);
        }

        /// <summary>
        /// Holds drilled entries and fetched jsonHistory objects; an empty stack means the root
        /// list is shown.
        /// </summary>
        private Stack<object> _nav = new Stack<object>();
        /// <summary>
        /// Close and Back are mutually exclusive: exactly one is visible for any stack depth.
        /// </summary>
        public bool CloseVisible => _nav.Count == 0;
        public bool BackVisible => _nav.Count != 0;

        /// <summary>
        /// True only at top level of a Trash history while search results are not shown.
        /// </summary>
        public bool VisibleHistory => _nav.Count == 0 && _history.Type == "Trash" && SubTitle != TextSource.GetText("Search");

        /// <summary>
        /// The side control is used off phones, and BottomDateRangeVisible on phones; both need the
        /// root or a fetched history on top.
        /// </summary>
        public bool DateRangeVisible => !IsPhone && (_nav.Count == 0 || _nav.Peek() is jsonHistory);

        public bool BottomDateRangeVisible => IsPhone && (_nav.Count == 0 || _nav.Peek() is jsonHistory);
        /// <summary>
        /// Entries without an id do nothing. Otherwise it fetches the entry's own history, keeping
        /// the current title and date range, pushes it, and shows its items.
        /// </summary>
        public async void DoShowHistory(jsonHistoryBaseClass item)
        {
            if (!string.IsNullOrEmpty(item.id))
            {
                CurrentHistory = await _syvatecService.GetHistoryListAsync(item._class, item.id, CurrentHistory.title, CurrentHistory.FromDate, CurrentHistory.ToDate);
                _nav.Push(CurrentHistory);
                Title = item._class;
                SubTitle = TextSource.GetText(CurrentHistory.Type) + (!string.IsNullOrEmpty(CurrentHistory.title) ? " - " + CurrentHistory.title : string.Empty);
                SetItems(CurrentHistory.Items);

                RaisePropertyChanged(() => FilterVisible);
                RaisePropertyChanged(() => CloseVisible);
                RaisePropertyChanged(() => BackVisible);
                RaisePropertyChanged(() => DateRangeVisible);
                RaisePropertyChanged(() => BottomDateRangeVisible);
                if (Items.Count == 0)
                    SubTitle = TextSource.GetText("No results found");
            }
        }
    }
}
