/*
 * Turns a form list field's bound data into the rows of an MvvmCross list and writes user changes
 * back into the current record. Model values arrive through DirectBind, which posts each change to
 * the UI thread; SetRows, MarkChecked and the other handlers then pass the rows through
 * RefreshItemsSource. That step sets each row's check flag from _checkedIds and numbers the rows.
 * User actions (toggling checks, long presses, dragging, sorting) update the row flags and call
 * InverseBind, which writes only properties mapped earlier through SetBind. Every flag write is
 * wrapped in DynamicController.DisableEvent, and DynamicController.Sync counts posts that are
 * still pending.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using MvvmCross;
using MvvmCross.Platforms.Android.Binding.Views;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Rest.Objects;
using Syvatec.Core.Services;
using Syvatec.Core.ViewModels;
using Syvatec.Droid.Adapter;
using Syvatec.Droid.Components;
using Syvatec.Droid.Interfaces;
using Syvatec.Droid.Listeners;
using Syvatec.Droid.MaterialDesign;
using Syvatec.Droid.MaterialDesign.ExpansionPanel;
using AA = Android.App.Application;

namespace Syvatec.Droid
{
    /// <summary>
    /// List or data table of a form list field. It binds the rows, the checked rows and the
    /// selected row to the form's record, sorts by header, reorders rows by dragging (a long press
    /// on a draggable list) and, when the list has bulk commands, enters multi-selection on a long
    /// press; a second long press offers the bulk commands for the checked rows.
    /// </summary>
    public class ListViewEx : MvxListView, IBindable, ISavedState, IRefreshSelectedObjects
    {
        /// <summary>
        /// The sort arrows of one sortable column header.
        /// </summary>
        public class HeaderView
        {
            /// <summary>
            /// The two arrow views of the header; ShowDirection toggles only their visibility.
            /// </summary>
            private View _sortUp, _sortDown;

            /// <summary>
            /// The header cell itself is clicked to sort (InternalListView); only its arrows change.
            /// </summary>
            public HeaderView(ListViewEx owner, TextView header, View sortUp, View sortDown)
            {
                _sortUp = sortUp;
                _sortDown = sortDown;
            }

            /// <summary>
            /// Null hides both arrows.
            /// </summary>
            public void ShowDirection(ListViewSortColumnDescriptions.EListSortDirection? direction)
            {
                // A null direction equals neither value, so both arrows become Gone.
                _sortUp.Visibility = direction == ListViewSortColumnDescriptions.EListSortDirection.Ascending ? ViewStates.Visible : ViewStates.Gone;
                _sortDown.Visibility = direction == ListViewSortColumnDescriptions.EListSortDirection.Descending ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        /// <summary>
        /// Maps each bindable property to the key of the record field it writes to; InverseBind
        /// skips any property that has no entry here.
        /// </summary>
        private Dictionary<EBindingProperties, string> _bind = new Dictionary<EBindingProperties, string>();
        /// <summary>
        /// Keys (see Key) of the checked rows; kept across reloads so RefreshItemsSource can
        /// restore checks on freshly loaded rows.
        /// </summary>
        private HashSet<string> _checkedIds = new HashSet<string>();
        private object _selectedObject;
        /// <summary>
        /// UniqueMapping of the last sorted column, used to decide whether Sort flips the
        /// direction.
        /// </summary>
        private string _sortKey;
        private string _error;
        private bool _multiSelection;
        /// <summary>
        /// Adapter position of the row being dragged, or -1 when no drag is in progress; it follows
        /// the row as it moves.
        /// </summary>
        private int _dragPosition = -1;

        /// <summary>
        /// Passes a null attribute set to MvxListView; the item template and adapter are supplied
        /// from outside.
        /// </summary>
        public ListViewEx(Context context, jsonObjectList objectList) : base(context, null)
        {
            ObjectList = objectList;
            // The list event itself: MvxListView's ItemLongClick is a command.
            ((ListView)this).ItemLongClick += ListViewEx_ItemLongClick;
        }

        #region Properties

        public jsonObjectList ObjectList { get; private set; }
        public bool Draggable { get; set; }
        public bool Checkable { get; set; }
        public bool ExternalItemsSource { get; set; }
        public bool IsDataTable { get; set; }
        public bool AllowWarning { get; set; }
        public bool AllowMultiSelection { get; set; }
        public string AvatarText { get; set; }
        public string AvatarImage { get; set; }
        public jsonObjectList.EObjectSelectorType ListType { get; set; }
        public jsonComponent_Command[] MultiSelectionActions { get; set; }
        public CheckBoxTriStates HeaderCheckAll { get; set; }
        public ExpansionPanelView Panel { get; set; }
        public SwipeDismissListViewTouchListener TouchListener { get; set; }
        public SwipeDismissListViewTouchListener SwipeDismissListViewTouchListener { get; set; }
        public Dictionary<string, HeaderView> Headers { get; } = new Dictionary<string, HeaderView>();
        public ListViewSortColumnDescriptions CurrentSort { get; private set; }
        public jsonProcessView ProcessView { get; private set; }

        /// <summary>
        /// True while bulk selection is on.
        /// </summary>
        public bool MultiSelection => _multiSelection;

        /// <summary>
        /// True while a row is being dragged to a new place.
        /// </summary>
        public bool DraggingCell => _dragPosition >= 0;

        /// <summary>
        /// Id hash of the dragged row, which the adapter leaves invisible; -1 when none.
        /// </summary>
        public long MobileItemId { get; private set; } = -1;

        /// <summary>
        /// Null when no adapter is set or the adapter is another type; every caller guards against
        /// this.
        /// </summary>
        private ListAdapterEx ListAdapter => Adapter as ListAdapterEx;

        /// <summary>
        /// Covers both source shapes: a plain array or collection, or the paged buffer dictionary,
        /// whose Values hold only loaded rows and enumerate in the dictionary's own order, not by
        /// position.
        /// </summary>
        private IEnumerable<DynamicObject> Rows => (ListAdapter?.ItemsSource as IEnumerable<DynamicObject>)
            ?? (ListAdapter?.ItemsSource as ConcurrentDictionary<int, DynamicObject>)?.Values
            ?? Enumerable.Empty<DynamicObject>();

        /// <summary>
        /// The row count, and the checked count on checkable lists, shown in the panel header.
        /// </summary>
        public string SecondaryText
        {
            get
            {
                // For example, 3 checked rows out of 10 gives "3/10"; on a plain list the result
                // is just "10".
                int count = ListAdapter?.Count ?? 0;
                if (Checkable || ExternalItemsSource)
                    return $"{Rows.Count(IsChecked)}/{count}";
                return count.ToString();
            }
        }

        public string Error
        {
            get { return _error; }
            set
            {
                _error = value;
                // Mirrors the error into the expansion panel header when the list sits in one.
                if (Panel != null)
                    Panel.Error = value;
            }
        }

        /// <summary>
        /// The row the last row action ran on; it is written back to the bound selection and the
        /// row is highlighted.
        /// </summary>
        public object SelectedObject
        {
            get { return _selectedObject; }
            set
            {
                // Reference comparison, so setting the same row again neither writes back nor
                // redraws.
                if (_selectedObject == value)
                    return;
                _selectedObject = value;
                InverseBind(EBindingProperties.SelectedObject, value);
                InvalidateViews();
            }
        }

        public object SelectedObjects
        {
            get { return Rows.Where(IsChecked).ToArray(); }
            set { MarkChecked(value); }
        }

        #endregion

        #region Rows

        /// <summary>
        /// Prefers the row's "id" field when it is a string, otherwise the object ID; the result
        /// can be null, so callers filter nulls out.
        /// </summary>
        private static string Key(DynamicObject item) => (item["id"] as string) ?? item.ID;

        /// <summary>
        /// Only a boxed true counts; null, false or a non-bool value means unchecked.
        /// </summary>
        private static bool IsChecked(DynamicObject item) => item["_ischecked"] is bool b && b;

        /// <summary>
        /// A copy of an external record as a checked row at the given place.
        /// </summary>
        public static DynamicObject CheckedItem(DynamicObject item, int index)
        {
            // The clone receives the source ID explicitly, so Key and the drag hash match the
            // original record.
            var row = (DynamicObject)item.Clone();
            row.ID = item.ID;
            row["_ischecked"] = true;
            row["sequence"] = index;
            return row;
        }

        /// <summary>
        /// Numbers the rows in their current order, starting at 0.
        /// </summary>
        public static void RefreshSequence(List<DynamicObject> items)
        {
            for (int i = 0; i < items.Count; i++)
                items[i]["sequence"] = i;
        }

        /// <summary>
        /// Gives every row of a checkable list its check flag, taken from the bound checked values,
        /// and numbers the rows of a draggable list.
        /// </summary>
        public IEnumerable<DynamicObject> RefreshItemsSource(IEnumerable<DynamicObject> items)
        {
            // The rows are materialized first so the flags are set on the same instances that are
            // returned; null input gives an empty list.
            var list = items?.ToList() ?? new List<DynamicObject>();
            // The flag writes run with DynamicController.DisableEvent on; finally clears it even
            // if a write throws.
            DynamicController.DisableEvent = true;
            try
            {
                if (Checkable || AllowMultiSelection)
                    foreach (var item in list)
                        if (item["_ischecked"] == null || _checkedIds.Contains(Key(item)))
                            item["_ischecked"] = _checkedIds.Contains(Key(item));
                if (Draggable)
                    RefreshSequence(list);
            }
            finally
            {
                DynamicController.DisableEvent = false;
            }
            return list;
        }

        private void MarkChecked(object value)
        {
            // The bound value replaces the set; a value that is not a sequence of rows gives an
            // empty set, which unchecks every row.
            _checkedIds = new HashSet<string>((value as IEnumerable<DynamicObject>)?.Where(i => i != null).Select(Key).Where(k => k != null) ?? Enumerable.Empty<string>());
            // With an external source the adapter rows are checked copies supplied elsewhere, so
            // their flags are left alone.
            if (!ExternalItemsSource)
            {
                DynamicController.DisableEvent = true;
                try
                {
                    foreach (var item in Rows)
                        item["_ischecked"] = _checkedIds.Contains(Key(item));
                }
                finally
                {
                    DynamicController.DisableEvent = false;
                }
            }
            UpdateHeaderCheckAll();
            InvalidateViews();
        }

        /// <summary>
        /// A row's check box was toggled.
        /// </summary>
        public void AddSelectedObjects(DynamicObject item)
        {
            // Rows without a key are not tracked in the set, but RefreshSelectedObjects still sees
            // them through their flags.
            var key = Key(item);
            if (key != null)
            {
                if (IsChecked(item)) _checkedIds.Add(key);
                else _checkedIds.Remove(key);
            }
            RefreshSelectedObjects();
        }

        /// <summary>
        /// Writes the checked rows back to the bound checked value. With all set, every row was
        /// changed at once, so the rows are redrawn too.
        /// </summary>
        public void RefreshSelectedObjects(bool all = false)
        {
            var rows = Rows.ToList();
            // With an external source every adapter row is a chosen record, so all rows count as
            // checked.
            var checkedRows = (ExternalItemsSource ? rows : rows.Where(IsChecked)).ToArray();
            if (!ExternalItemsSource)
                _checkedIds = new HashSet<string>(checkedRows.Select(Key).Where(k => k != null));
            InverseBind(EBindingProperties.Checked, ExternalItemsSource ? rows.ToArray() : checkedRows);
            InverseBind(EBindingProperties.CheckedObject, checkedRows);
            UpdateHeaderCheckAll();
            if (all)
                InvalidateViews();
            Panel?.UpdateSecondaryText();
        }

        private void UpdateHeaderCheckAll()
        {
            if (HeaderCheckAll == null)
                return;
            var rows = Rows.ToList();
            int count = rows.Count(IsChecked);
            // 0 unchecked, 1 checked, -1 some of the rows.
            HeaderCheckAll.State = count == 0 ? 0 : count == rows.Count ? 1 : -1;
        }

        /// <summary>
        /// Without an adapter the value is dropped; a later forced bind can deliver it again.
        /// </summary>
        private void SetRows(object value)
        {
            var adapter = ListAdapter;
            if (adapter == null)
                return;
            if (value is jsonProcessView view)
            {
                ProcessView = view;
                // A totalrecord of -1 means every record is already in records, so the adapter
                // gets a plain array.
                if (view.totalrecord == -1)
                {
                    adapter.TotalRecord = -1;
                    adapter.ItemsSource = RefreshItemsSource(view.records).ToArray();
                }
                else
                {
                    // Paged on the server: the adapter reads the rows by position from a buffer and
                    // asks for missing pages itself. An invalidated view reloads the buffer.
                    adapter.TotalRecord = view.totalrecord;
                    // A recordcount of -2 marks the server view as invalidated; the buffer is
                    // reloaded instead of replaced.
                    if (view.recordcount == -2)
                        adapter.InvalidateBuffer();
                    else
                        adapter.ItemsSource = new ConcurrentDictionary<int, DynamicObject>(RefreshItemsSource(view.records).Select((r, i) => new KeyValuePair<int, DynamicObject>(i, r)));
                }
            }
            else if (ExternalItemsSource)
                adapter.ItemsSource = value as IEnumerable<DynamicObject>;
            else
                adapter.ItemsSource = value == null ? null : RefreshItemsSource(value as IEnumerable<DynamicObject>).ToArray();
            UpdateHeaderCheckAll();
            Panel?.UpdateSecondaryText();
        }

        #endregion

        #region Sort

        /// <summary>
        /// Sorts by the column; sorting the same column again turns the direction round.
        /// </summary>
        public void Sort(string uniqueMapping)
        {
            // An unknown mapping is ignored, leaving both the sort and the arrows unchanged.
            var column = ListAdapter?.Columns.FirstOrDefault(i => i.UniqueMapping == uniqueMapping);
            if (column == null)
                return;

            // For example, the first press on a column sorts Ascending, the second Descending and
            // the third Ascending again. A different column always starts Ascending.
            var direction = _sortKey == uniqueMapping && CurrentSort?.SortDirection == ListViewSortColumnDescriptions.EListSortDirection.Ascending
                ? ListViewSortColumnDescriptions.EListSortDirection.Descending
                : ListViewSortColumnDescriptions.EListSortDirection.Ascending;
            _sortKey = uniqueMapping;
            // The descriptor stores MappingName, while Headers is keyed by UniqueMapping;
            // OnRestoreInstanceState maps one to the other.
            CurrentSort = new ListViewSortColumnDescriptions() { ColumnName = column.MappingName, SortDirection = direction };

            foreach (var header in Headers)
                header.Value.ShowDirection(header.Key == uniqueMapping ? direction : (ListViewSortColumnDescriptions.EListSortDirection?)null);

            // ListAdapter is not null here, because the column was found through it.
            ListAdapter.Sort(CurrentSort);
        }

        #endregion

        #region Long press: multi-selection and dragging

        private void ListViewEx_ItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
        {
            // Marked handled first so every early return consumes the press; it is reset only when
            // no branch applies, letting the list handle it as usual.
            e.Handled = true;
            // A read-only dynamic view allows neither multi-selection nor dragging.
            if (ComponentBase._dynamicView?.IsReadOnly == true)
                return;

            if (AllowMultiSelection)
            {
                if (!_multiSelection)
                    SetMultiSelection(true, ListAdapter?.GetRawItem(e.Position) as DynamicObject);
                else
                    ShowMultiSelectionActions();
            }
            else if (Draggable && (ExternalItemsSource || ListAdapter?.TotalRecord == -1) && ListAdapter?.GetRawItem(e.Position) is DynamicObject item)
            {
                _dragPosition = e.Position;
                // The hash of the row ID, widened to long, identifies the hidden row independently
                // of its position.
                MobileItemId = Convert.ToInt64(item.ID.GetHashCode());
                InvalidateViews();
            }
            else
                e.Handled = false;
        }

        /// <summary>
        /// Turns bulk selection on or off. Rows are rebuilt, because check boxes are created with
        /// the row views.
        /// </summary>
        private void SetMultiSelection(bool on, DynamicObject first = null)
        {
            // Turning on checks only the pressed row; turning off clears every flag.
            _multiSelection = on;
            DynamicController.DisableEvent = true;
            try
            {
                foreach (var row in Rows)
                    row["_ischecked"] = on && row == first;
            }
            finally
            {
                DynamicController.DisableEvent = false;
            }
            if (HeaderCheckAll != null)
                HeaderCheckAll.Visibility = on ? ViewStates.Visible : ViewStates.Gone;
            // The floating action button is hidden while bulk selection is on and shown again
            // afterwards.
            TouchListener?.SetFloatingActionButtonVisibility(on ? ViewStates.Invisible : ViewStates.Visible);

            var adapter = Adapter;
            // Clearing and resetting the adapter forces every row view to be recreated, with or
            // without check boxes.
            Adapter = null;
            Adapter = adapter;
            // Writes out the new checked set: the one pressed row, or none.
            RefreshSelectedObjects();
        }

        private async void ShowMultiSelectionActions()
        {
            // With no commands the sheet offers only Cancel.
            var actions = MultiSelectionActions ?? new jsonComponent_Command[0];
            var chosen = await Mvx.Resolve<IDisplayDialog>().DisplayActionSheet(string.Empty, "Cancel", actions.Select(i => i.title.ToString()).ToArray());
            // The command is matched by title; Cancel or any unmatched text gives null, and with
            // duplicate titles the first one wins.
            var action = actions.FirstOrDefault(i => i.title.ToString() == chosen);

            // The checked rows are written back before the command runs so it acts on them.
            // Leaving multi-selection afterwards clears the checks and writes an empty set back.
            RefreshSelectedObjects();
            if (action != null)
                ComponentBase._dynamicView?.DoAction(action);
            SetMultiSelection(false);
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            // Outside a drag, touches go to the normal list handling, including swipe and click.
            if (!DraggingCell)
                return base.OnTouchEvent(e);

            switch (e.Action)
            {
                case MotionEventActions.Move:
                    // The row under the finger; when it differs from the dragged position, the row
                    // moves there.
                    int position = PointToPosition((int)e.GetX(), (int)e.GetY());
                    if (position != InvalidPosition && position != _dragPosition)
                    {
                        // The row moves step by step as the finger crosses rows, and _dragPosition
                        // follows it.
                        MoveRow(_dragPosition, position);
                        _dragPosition = position;
                    }
                    break;
                case MotionEventActions.Up:
                case MotionEventActions.Cancel:
                    _dragPosition = -1;
                    MobileItemId = -1;
                    var rows = Rows.ToList();
                    // The rows are renumbered 0, 1, 2... in their new order. An external list
                    // publishes the change through the checked values, any other list through
                    // ItemsSource.
                    RefreshSequence(rows);
                    if (ExternalItemsSource)
                        RefreshSelectedObjects();
                    else
                        InverseBind(EBindingProperties.ItemsSource, rows.ToArray());
                    InvalidateViews();
                    break;
            }
            // During a drag every event is consumed, so the list neither scrolls nor clicks.
            return true;
        }

        private void MoveRow(int from, int to)
        {
            var adapter = ListAdapter;
            // An ObservableCollection is moved in place, and an array is replaced by a reordered
            // copy. Any other source is left unchanged.
            if (adapter.ItemsSource is ObservableCollection<DynamicObject> collection)
            {
                collection.Move(from, to);
            }
            else if (adapter.ItemsSource is DynamicObject[] array)
            {
                var list = array.ToList();
                var item = list[from];
                list.RemoveAt(from);
                list.Insert(to, item);
                adapter.ItemsSource = list.ToArray();
            }
            InvalidateViews();
        }

        #endregion

        #region IBindable

        /// <summary>
        /// Model-to-view updates, posted to the UI thread; Sync counts the pending posts.
        /// </summary>
        public void DirectBind(EBindingProperties property, object value, bool force = false)
        {
            // While DisableBind is set, incoming values are ignored entirely rather than queued.
            if (DynamicController.DisableBind)
                return;

            Action action = null;
            if (property == EBindingProperties.Target || property == EBindingProperties.List)
            {
                // The same process view is not reapplied unless forced or marked invalidated (-2).
                if (force || value != ProcessView || (value as jsonProcessView)?.recordcount == -2)
                    action = () => SetRows(value);
            }
            else if (property == EBindingProperties.ItemsSource || property == EBindingProperties.DynamicCount)
            {
                if (force || value != ListAdapter?.ItemsSource)
                    action = () => SetRows(value);
            }
            else if (property == EBindingProperties.CheckedObject || property == EBindingProperties.Checked)
            {
                // With an external source the checked records themselves become the rows.
                if (ExternalItemsSource)
                    action = () =>
                    {
                        ListAdapter?.SetItemsSource4External(value as DynamicObject[]);
                        Panel?.UpdateSecondaryText();
                    };
                else
                    action = () => MarkChecked(value);
            }
            else if (property == EBindingProperties.SelectedObject || property == EBindingProperties.Selected)
            {
                // Assigns the field, not the property, so a value coming from the model is not
                // written straight back.
                if (force || value != _selectedObject)
                    action = () => { _selectedObject = value; InvalidateViews(); };
            }
            else if (property == EBindingProperties.Validators || property == EBindingProperties.ItemsError)
            {
                action = () => Error = value as string;
            }
            else if (property == EBindingProperties.Refresh)
            {
                // Only a true value triggers a reload; false is ignored.
                if (value is bool refresh && refresh)
                    action = () => ListAdapter?.ReloadItemsSource();
            }

            if (action == null)
                return;
            // Sync is raised before posting and lowered after the action; errors are caught and
            // dropped, so the count is still lowered.
            DynamicController.Sync++;
            AA.SynchronizationContext.Post(_ =>
            {
                try
                {
                    action();
                }
                catch { }
                DynamicController.Sync--;
            }, null);
        }

        public void SetBind(EBindingProperties property, string bind)
        {
            _bind[property] = bind;
        }

        /// <summary>
        /// View-to-model: writes the value into the bound key of the current record when it
        /// differs.
        /// </summary>
        private void InverseBind(EBindingProperties property, object value)
        {
            // The comparison uses references, so a newly built array is always written even when
            // its contents are unchanged.
            if (DynamicController.DisableBind || !_bind.ContainsKey(property))
                return;
            // The target is the active function's current record; with none, nothing is written.
            var record = SyvatecService.Service.ActiveFunction?.ViewModel?.Current?.Value;
            if (record != null && record[_bind[property]] != value)
                record[_bind[property]] = value;
        }

        #endregion

        #region ISavedState

        public IParcelable Save()
        {
            // Gives ISavedState callers the same state Android would save.
            return OnSaveInstanceState();
        }

        public void Restore(IParcelable state)
        {
            OnRestoreInstanceState(state);
        }

        protected override IParcelable OnSaveInstanceState()
        {
            // Along with the paging data and sort, the scroll position is saved as the first
            // visible row plus the pixel offset of its top.
            return new ListViewSavedState(base.OnSaveInstanceState())
            {
                TotalRecord = ListAdapter?.TotalRecord ?? -1,
                BufferGUID = ProcessView?.BufferGUID,
                FirstVisiblePosition = FirstVisiblePosition,
                Top = GetChildAt(0)?.Top ?? 0,
                CurrentSort = CurrentSort
            };
        }

        /// <summary>
        /// Brings back the sort and the scroll position of a list shown again.
        /// </summary>
        protected override void OnRestoreInstanceState(IParcelable state)
        {
            // State not created by this class goes straight to the base class.
            if (!(state is ListViewSavedState saved))
            {
                base.OnRestoreInstanceState(state);
                return;
            }
            base.OnRestoreInstanceState(saved.SuperState);
            // Only the descriptor is restored, not _sortKey, so the first Sort after a restore
            // always starts Ascending.
            CurrentSort = saved.CurrentSort;
            if (CurrentSort != null)
                foreach (var header in Headers)
                    header.Value.ShowDirection(ListAdapter?.Columns.FirstOrDefault(i => i.UniqueMapping == header.Key)?.MappingName == CurrentSort.ColumnName ? CurrentSort.SortDirection : (ListViewSortColumnDescriptions.EListSortDirection?)null);
            // Scrolls back to the saved row and pixel offset.
            SetSelectionFromTop(saved.FirstVisiblePosition, saved.Top);
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            // The event is unsubscribed only on explicit disposal; the references below are
            // cleared in both cases.
            if (disposing)
            {
                ((ListView)this).ItemLongClick -= ListViewEx_ItemLongClick;
                Headers.Clear();
                _bind?.Clear();
            }
            Panel = null;
            HeaderCheckAll = null;
            TouchListener = null;
            SwipeDismissListViewTouchListener = null;
            ProcessView = null;
            _selectedObject = null;
            base.Dispose(disposing);
        }
    }
}
