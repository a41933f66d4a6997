/*
 * Binds DynamicObject rows to an Android ListViewEx, either as a plain list of swipeable cards or
 * as a data table with fixed and horizontally scrolling columns. Rows come either from an
 * in-memory array or collection or, when TotalRecord is not -1, from a ConcurrentDictionary keyed
 * by absolute row position and filled page by page through a server action. In that second mode
 * GetRawItem blocks on a ManualResetEvent until LoadFromPosition and LoadMore signal that a page
 * has arrived. The constructor sorts the list's commands into three button slots and an overflow
 * map, and GetView turns them into clickable icons. GetView stores every bindable child view in a
 * dictionary on the row's Tag, so a recycled row is refreshed by rebinding those views instead of
 * rebuilding them.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Graphics;
using Android.Runtime;
using Android.Support.V4.Graphics.Drawable;
using Android.Views;
using Android.Widget;
using Java.Util;
using MvvmCross;
using MvvmCross.Binding.Extensions;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using Syvatec.Core.Filters;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Rest.Objects;
using static Syvatec.Core.Rest.Objects.jsonObjectList;
using static Syvatec.Core.Rest.Objects.jsonViewformatdevice;
using Syvatec.Core.Services;
using Syvatec.Core.ViewModels;
using Syvatec.Droid.Components;
using Syvatec.Droid.Fragments;
using Syvatec.Droid.Utils;
using static Android.Views.ViewGroup.LayoutParams;

namespace Syvatec.Droid.Adapter
{
    public class ListAdapterEx : MvxAdapter
    {
        #region Fields
        /// <summary>
        /// -1 selects non-virtualized mode, in which Count, GetRawItem, GetLastItem and Sort use
        /// base ItemsSource directly. Any other value is the server-reported row total, and
        /// LoadMore overwrites it from "_TotalRecord" after every page request.
        /// </summary>
        public int TotalRecord { get; set; } = -1;

        /// <summary>
        /// Starts unsignalled. GetRawItem and InvalidateBuffer reset it, start a page load on a
        /// thread-pool task and block on WaitOne. LoadFromPosition's onEnd callback sets it, and so
        /// does the catch around that task, so the waiting thread resumes whether or not the load
        /// succeeded.
        /// </summary>
        ManualResetEvent loading = new ManualResetEvent(initialState: false);

        ListViewEx _listviewex;
        DynamicFragment _fragment;
        /// <summary>
        /// Only the MultiSelect value has an effect, and only in the constructor, where it makes
        /// the adapter pick a default action.
        /// </summary>
        jsonObjectList.EObjectSelectorType _type;
        jsonComponent_Command _defaultAction;
        ISyvatecService _syvatecService;

        public LinearLayout Header { get; set; }
        public ComboListAdapter ExternalAdapter { get; set; }

        /// <summary>
        /// Three fixed slots for the row's inline or swipe buttons, and GetView skips null slots.
        /// When there are three or fewer actions, the slots are filled in order. When there are
        /// more, slot 0 is the synthetic overflow trigger, slot 1 holds delete and slot 2 holds ok
        /// or, failing that, cancel.
        /// </summary>
        MenuItemEx[] _contextMenu = new MenuItemEx[3];
        /// <summary>
        /// Overflow commands keyed by their title text. The "ShowOtherMenu" button offers these
        /// keys in an action sheet and executes the command stored under the chosen key.
        /// </summary>
        Dictionary<string, jsonComponent_Command> _contextOtherMenu = new Dictionary<string, jsonComponent_Command>();

        /// <summary>
        /// Column descriptors in display order, filled through AddColumn. The data table path of
        /// GetView reads the first and last entries, so it needs at least one column before any row
        /// is drawn.
        /// </summary>
        public List<ListViewExColumn> Columns = new List<ListViewExColumn>();
        /// <summary>
        /// Collects every horizontal scroller created for data table rows. A recycled row copies
        /// the ScrollX of the first entry, so all rows show the same horizontal offset.
        /// </summary>
        public List<HorizontalScrollView> Scrolls = new List<HorizontalScrollView>();

        public jsonComponent_Command DefaultAction { get { return _defaultAction; } }

        /// <summary>
        /// Returns the object list's page size capped at 100, or -1 when there is no object list.
        /// For example, pagesize 250 gives 100 and pagesize 40 gives 40. LoadFromPosition asks for
        /// twice this many rows per request.
        /// </summary>
        public int PageSize
        {
            get
            {
                if (_listviewex.ObjectList != null)
                {
                    // When pagesize is exactly 100 or less, it passes through unchanged. Only
                    // larger values are clamped.
                    return _listviewex.ObjectList.pagesize <= 100 ? _listviewex.ObjectList.pagesize : 100;
                }
                return -1;
            }
        }

        /// <summary>
        /// A single parameter bag reused for every page request. LoadMore rewrites all four of its
        /// ap_* keys before each call, so values from earlier requests are never sent again.
        /// </summary>
        private DynamicObject _param = new DynamicObject();
        #endregion

        #region ctor
        /// <summary>
        /// Resolves the service through the MvvmCross Mvx container. When the list has an object
        /// list, it decides which commands become row buttons, which become overflow entries and
        /// which becomes the default action.
        /// </summary>
        public ListAdapterEx(jsonObjectList.EObjectSelectorType type, ListViewEx listviewex, DynamicFragment fragment, IMvxAndroidBindingContext bindingContext)
                : base(listviewex.Context, bindingContext)
        {
            _type = type;
            _listviewex = listviewex;
            _fragment = fragment;
            _syvatecService = Mvx.Resolve<ISyvatecService>();

            if (_listviewex.ObjectList != null)
            {
                // Keeps list and table action commands whose visible expression is absent or
                // evaluates to true against the active view model's current value. A filter that
                // yields null counts as not visible. A missing actions array gives an empty list,
                // so the later steps need no null checks.
                var actions = _listviewex.ObjectList.actions
                    ?.OfType<jsonComponent_Command>()
                    .Where(i => (i.source == jsonComponent_Command.EActionLinkSource.UI_List_Action || i.source == jsonComponent_Command.EActionLinkSource.UI_Table_Action)
                            && (i.visible == null || ((bool?)(new SyvatecFilter<bool>(i.visible.ToString(), _syvatecService.ActiveFunction.ViewModel.Current.Value))?.Value) == true)
                    ).ToList() ?? new List<jsonComponent_Command>();

                // For multi-select lists, the default action is the first remaining command whose
                // _default is set, not empty and not false. Otherwise _defaultAction stays null.
                if (type == jsonObjectList.EObjectSelectorType.MultiSelect)
                {
                    _defaultAction = actions.Where(i => i._default != null && !i._default.IsEmpty && !i._default.IsFalse)
                            .FirstOrDefault();
                }

                // This applies only when enabled is a literal false rather than a filter or
                // reference expression. Every command except LockMinusOutline ones is then
                // dropped. For multi-select lists the default action is replaced too, and it
                // becomes null if no such command exists.
                if (_listviewex.ObjectList.enabled != null &&
                    !_listviewex.ObjectList.enabled.IsFilter &&
                    !_listviewex.ObjectList.enabled.IsReference &&
                    _listviewex.ObjectList.enabled.IsFalse)
                {
                    actions = actions.Where(i => i.icontype == jsonComponent_Command.EActionLinkIconType.LockMinusOutline).ToList();
                    if (type == jsonObjectList.EObjectSelectorType.MultiSelect)
                    {
                        _defaultAction = actions.FirstOrDefault();
                    }
                }

                // Up to three actions fit directly into the three slots. Delete, and then ok or
                // (only when there is no ok) cancel, are taken out of the list so they can be
                // appended after the ordinary actions. For example, [Delete, Edit, Ok] becomes the
                // slots Edit, Delete, Ok.
                if (actions.Count <= 3) //para poder hacer swipeview
                {
                    var deleteAction = actions.Where(i => i.icontype == jsonComponent_Command.EActionLinkIconType.DeleteOutline)?.FirstOrDefault();
                    if (deleteAction != null)
                    {
                        actions.Remove(deleteAction);
                    }

                    jsonComponent_Command lockAction = null;
                    // Only the first ok command is taken. When one exists, cancel commands stay
                    // among the ordinary actions.
                    var okAction = actions.Where(i => i.icontype == jsonComponent_Command.EActionLinkIconType.OkOutOfCircle)?.FirstOrDefault();
                    if (okAction != null)
                    {
                        actions.Remove(okAction);
                    }
                    else
                    {
                        lockAction = actions.Where(i => i.icontype == jsonComponent_Command.EActionLinkIconType.CancelOutOfCircle)?.FirstOrDefault();
                        if (lockAction != null)
                        {
                            actions.Remove(lockAction);
                        }
                    }

                    // Ordinary actions take slots from 0 upward. The list held at most three
                    // entries before the removals, so the index cannot pass 2 even after delete
                    // and ok or cancel are appended.
                    int contextMenuIndex = 0;
                    foreach (var action in actions)
                    {
                        // The visible filter is kept as an object, not a value, so it can be
                        // evaluated again later. A null filter means the button is always visible.
                        _contextMenu[contextMenuIndex++] = new MenuItemEx()
                        {
                            Action = action,
                            Visible = action.visible != null ? (new SyvatecFilter<bool>(action.visible.ToString(), _syvatecService.ActiveFunction.ViewModel.Current.Value)) : null
                        };
                    }

                    // Delete goes after the ordinary actions and before the ok or cancel action,
                    // keeping the confirming action in the last used slot.
                    if (deleteAction != null)
                    {
                        _contextOtherMenu.Remove(deleteAction.title.ToString());
                        _contextMenu[contextMenuIndex++] = new MenuItemEx()
                        {
                            Action = deleteAction,
                            Visible = deleteAction.visible != null ? (new SyvatecFilter<bool>(deleteAction.visible.ToString(), _syvatecService.ActiveFunction.ViewModel.Current.Value)) : null
                        };
                    }

                    // Ok takes priority over cancel, mirroring the choice made when the commands
                    // were removed from the list above.
                    if (okAction != null)
                    {
                        _contextOtherMenu.Remove(okAction.title.ToString());
                        _contextMenu[contextMenuIndex++] = new MenuItemEx()
                        {
                            Action = okAction,
                            Visible = okAction.visible != null ? (new SyvatecFilter<bool>(okAction.visible.ToString(), _syvatecService.ActiveFunction.ViewModel.Current.Value)) : null
                        };
                    }
                    else if (lockAction != null)
                    {
                        _contextOtherMenu.Remove(lockAction.title.ToString());
                        _contextMenu[contextMenuIndex++] = new MenuItemEx()
                        {
                            Action = lockAction,
                            Visible = lockAction.visible != null ? (new SyvatecFilter<bool>(lockAction.visible.ToString(), _syvatecService.ActiveFunction.ViewModel.Current.Value)) : null
                        };
                    }
                }
                else
                {
                    // With more than three actions, every action first goes into the overflow map.
                    // Delete and ok or cancel are then moved out of it into slots 1 and 2.
                    // Dictionary.Add throws on a duplicate key, so action titles must be distinct
                    // here.
                    foreach (var action in actions)
                    {
                        _contextOtherMenu.Add(action.title.ToString(), action);
                    }

                    // The synthetic command has only an icon and an action string, with no title
                    // and no visibility filter. The click handlers in GetView recognise it solely
                    // by the action string "ShowOtherMenu".
                    _contextMenu[0] = new MenuItemEx()
                    {
                        Action = new jsonComponent_Command()
                        {
                            icontype = jsonComponent_Command.EActionLinkIconType.DotsVertical,
                            action = "ShowOtherMenu"
                        }
                    };

                    // Removing delete from the overflow map keeps it from being offered twice,
                    // once as a button and once in the action sheet.
                    var deleteAction = actions.Where(i => i.icontype == jsonComponent_Command.EActionLinkIconType.DeleteOutline)?.FirstOrDefault();
                    if (deleteAction != null)
                    {
                        _contextOtherMenu.Remove(deleteAction.title.ToString());
                        _contextMenu[1] = new MenuItemEx()
                        {
                            Action = deleteAction,
                            Visible = deleteAction.visible != null ? (new SyvatecFilter<bool>(deleteAction.visible.ToString(), _syvatecService.ActiveFunction.ViewModel.Current.Value)) : null
                        };
                    }

                    // Ok or cancel fills slot 2. If neither exists, slot 2 stays null and GetView
                    // draws only two buttons.
                    var okAction = actions.Where(i => i.icontype == jsonComponent_Command.EActionLinkIconType.OkOutOfCircle)?.FirstOrDefault();
                    if (okAction != null)
                    {
                        _contextOtherMenu.Remove(okAction.title.ToString());
                        _contextMenu[2] = new MenuItemEx()
                        {
                            Action = okAction,
                            Visible = okAction.visible != null ? (new SyvatecFilter<bool>(okAction.visible.ToString(), _syvatecService.ActiveFunction.ViewModel.Current.Value)) : null
                        };
                    }
                    else
                    {
                        var lockAction = actions.Where(i => i.icontype == jsonComponent_Command.EActionLinkIconType.CancelOutOfCircle)?.FirstOrDefault();
                        if (lockAction != null)
                        {
                            _contextOtherMenu.Remove(lockAction.title.ToString());
                            _contextMenu[2] = new MenuItemEx()
                            {
                                Action = lockAction,
                                Visible = lockAction.visible != null ? (new SyvatecFilter<bool>(lockAction.visible.ToString(), _syvatecService.ActiveFunction.ViewModel.Current.Value)) : null
                            };
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Disposes each column and the external adapter, then drops every collection and reference
        /// before the MvxAdapter cleanup. Most members dereference these fields, so the adapter
        /// cannot be used after disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (Columns != null) { foreach (var column in Columns) { column.Dispose(); } }
            Columns?.Clear();
            Columns = null;
            _contextMenu = null;
            _contextOtherMenu?.Clear();
            _contextOtherMenu = null;
            _defaultAction = null;
            _listviewex = null;
            Header = null;
            _fragment = null;
            _syvatecService = null;
            ExternalAdapter?.Dispose();
            ExternalAdapter = null;
            Scrolls?.Clear();
            Scrolls = null;

            base.Dispose(disposing);
        }

        #region ID
        /// <summary>
        /// Custom ids apply only to draggable lists. The id is the hash of the row's ID widened to
        /// long, the same formula GetView uses to hide the row matching MobileItemId. Positions
        /// outside the source, or items that are not DynamicObject, give -1.
        /// </summary>
        public override long GetItemId(int position)
        {
            if (!_listviewex.Draggable) { return base.GetItemId(position); }

            // ItemsSource.Count() enumerates the source to count it. In virtualized mode the
            // source is the buffer dictionary, so only loaded positions are counted.
            if (position < 0 || position >= ItemsSource.Count()) { return -1; }

            var item = GetRawItem(position) as DynamicObject;
            if (item == null) { return -1; }
            return Convert.ToInt64(item.ID.GetHashCode());
        }
        #endregion

        #region Virtualización NOgenérica
        /// <summary>
        /// In virtualized mode the list reports the full server total although only some positions
        /// are buffered. Asking for any missing position makes GetRawItem fetch the page that
        /// contains it.
        /// </summary>
        public override int Count => TotalRecord == -1 ? base.Count : TotalRecord;

        /// <summary>
        /// Returns the row at Count-1. In virtualized mode it returns that row only if it is
        /// already buffered, and otherwise returns null without starting a load.
        /// </summary>
        public object GetLastItem()
        {
            if (TotalRecord == -1)
            {
                return base.GetRawItem(Count - 1);
            }

            if ((base.ItemsSource as ConcurrentDictionary<int, DynamicObject>)?.ContainsKey(Count - 1) == true)
            {
                return (base.ItemsSource as ConcurrentDictionary<int, DynamicObject>)[Count - 1];
            }
            return null;
        }

        /// <summary>
        /// A buffered position is returned at once. On a miss, the method resets the event, runs
        /// LoadFromPosition on a pool thread and blocks the caller until the page arrives or the
        /// load fails, then checks again. If the fetched window still lacks the position, it
        /// returns null, and GetView then hands back convertView unchanged.
        /// </summary>
        public override object GetRawItem(int position)
        {
            if (TotalRecord == -1)
            {
                return base.GetRawItem(position);
            }
            else
            {
                if ((base.ItemsSource as ConcurrentDictionary<int, DynamicObject>)?.ContainsKey(position) == true)
                {
                    return (base.ItemsSource as ConcurrentDictionary<int, DynamicObject>)[position];
                }
                loading.Reset();
                // The catch sets the event, so an exception from the request or from parsing its
                // result releases WaitOne instead of leaving the caller waiting.
                System.Threading.Tasks.Task.Run(async () => { try { await LoadFromPosition(position); } catch (Exception) { loading.Set(); } });
                loading.WaitOne();
                if ((base.ItemsSource as ConcurrentDictionary<int, DynamicObject>)?.ContainsKey(position) == true)
                {
                    return (base.ItemsSource as ConcurrentDictionary<int, DynamicObject>)[position];
                }
            }

            return null;
        }

        /// <summary>
        /// Llamar estando en el hilo UI
        /// </summary>
        public void InvalidateBuffer()
        {
            // Clears the existing buffer, or installs a new one when ItemsSource is not a
            // dictionary, which switches the adapter to dictionary storage. It then reloads the
            // window around the first visible position synchronously and tells the list to
            // rebuild. The summary above requires calling it from the UI thread.
            if ((base.ItemsSource as ConcurrentDictionary<int, DynamicObject>) is ConcurrentDictionary<int, DynamicObject> dic)
            {
                dic.Clear();
            }
            else
            {
                base.ItemsSource = new ConcurrentDictionary<int, DynamicObject>();
            }
            loading.Reset();
            System.Threading.Tasks.Task.Run(async () => { try { await LoadFromPosition(_listviewex.FirstVisiblePosition); } catch (Exception) { loading.Set(); } });
            loading.WaitOne();
            this.NotifyDataSetInvalidated();
        }

        /// <summary>
        /// Requests two pages starting one page before the given position, clamped to 0, so rows on
        /// both sides of the position are buffered. With PageSize 50, position 120 loads 100 rows
        /// from 70 (70 to 169), and position 20 loads 100 rows from 0.
        /// </summary>
        public async System.Threading.Tasks.Task LoadFromPosition(int position)
        {
            var posib = position - PageSize;
            if (posib < 0) { posib = 0; }

            await LoadMore(posib, PageSize + PageSize, TotalRecord, () => { loading.Set(); });
        }

        /// <summary>
        /// Writes the start, page size, total and sort order into _param, runs the object list's
        /// onneednewpage action, and then reads the new total and the page array from the active
        /// view model. Returned rows are buffered at index, index+1, and so on. TryAdd leaves an
        /// already buffered position untouched. onEnd runs only if nothing before it throws.
        /// </summary>
        public async System.Threading.Tasks.Task LoadMore(int index, int pagesize, int totalItemsCount, Action onEnd)
        {
            try
            {
                // DynamicController events are suppressed while the parameters are written. The
                // finally block turns them back on even if a write throws.
                DynamicController.DisableEvent = true;
                _param["ap_start"] = index;
                _param["ap_pagesize"] = pagesize;
                _param["ap_totalrecord"] = totalItemsCount;
                if (_listviewex.CurrentSort != null)
                {
                    // Produces text such as "field(name) direction(desc)" from the list's current
                    // sort. LoadMore always reads CurrentSort itself, so callers cannot pass a
                    // different order.
                    _param["ap_order"] = string.Format("field({0}) direction({1})",
                        _listviewex.CurrentSort.ColumnName,
                        (_listviewex.CurrentSort.SortDirection == ListViewSortColumnDescriptions.EListSortDirection.Ascending ? "asc" : "desc")
                    );
                }
                else
                {
                    _param["ap_order"] = string.Empty;
                }

            }
            finally
            {
                DynamicController.DisableEvent = false;
            }

            // The global busy indicator is turned off for the duration of the page request and
            // back on afterwards, so background paging shows no busy state.
            SyvatecService.IsBusyVisible = false;
            await _syvatecService.EngageAction(_listviewex.ObjectList.onneednewpage, _param);
            SyvatecService.IsBusyVisible = true;

            var ap = _syvatecService.ActiveFunction.ViewModel.Current.Value;
            // The action must leave "_TotalRecord" in the current value. A missing or non-integer
            // value makes the cast throw, which the Task.Run wrappers in GetRawItem and
            // InvalidateBuffer catch before setting the event.
            TotalRecord = (int)ap["_TotalRecord"];

            if ((base.ItemsSource as ConcurrentDictionary<int, DynamicObject>) is ConcurrentDictionary<int, DynamicObject> dic)
            {
                // temppages names the view-model key after its first character is dropped by
                // Substring(1). The page passes through ListViewEx.RefreshItemsSource before
                // buffering. When ItemsSource is not a dictionary, nothing is stored but onEnd
                // still runs.
                foreach (var item in _listviewex.RefreshItemsSource((ap[_listviewex.ObjectList.temppages.Substring(1)] as DynamicObject[])).ToList()) { dic.TryAdd(index++, item); }
            }
            onEnd();
        }

        /// <summary>
        /// Removes and disposes buffered rows in the range from index up to but not including index
        /// + pagesize. Unbuffered positions are skipped, because TryRemove then leaves obj null.
        /// </summary>
        public void FreeMore(int index, int pagesize)
        {
            if ((base.ItemsSource as ConcurrentDictionary<int, DynamicObject>) is ConcurrentDictionary<int, DynamicObject> dic)
            {
                for (int i = index; i < index + pagesize; i++)
                {
                    dic.TryRemove(i, out var obj);
                    obj?.Dispose();
                }
            }
        }

        /// <summary>
        /// Applies only to multi-object selectors and runs their onneeddata action with the busy
        /// indicator hidden. Because the method is async void, callers cannot await it or see when
        /// the data has arrived. New rows reach the adapter through whatever the action updates.
        /// </summary>
        public async void ReloadItemsSource()
        {
            if (_listviewex.ObjectList is jsonMultiObjectSelector multi)
            {
                SyvatecService.IsBusyVisible = false;
                await _syvatecService.EngageAction(multi.onneeddata);
                SyvatecService.IsBusyVisible = true;
            }
        }
        #endregion

        #region ItemsSource
        public override IEnumerable ItemsSource
        {
            get { return base.ItemsSource; }
            // In external mode the value goes to ExternalAdapter and this adapter's own items stay
            // as they were. A DynamicObject array is stored as in-memory data, and draggable lists
            // also renumber its sequence. Every path ends with NotifyDataSetInvalidated.
            set
            {
                if (!_listviewex.ExternalItemsSource)
                {
                    if (value is DynamicObject[] rg)
                    {
                        base.ItemsSource = value;
                        if (_listviewex.Draggable)
                        {
                            ListViewEx.RefreshSequence(rg.ToList());
                        }
                    }
                    else
                    {
                        // Any other non-null value, when the object list pages (pagesize is not
                        // -1), is treated as the virtualized buffer. A null value or a non-paged
                        // list is stored as given.
                        if (value != null && _listviewex.ObjectList.pagesize != -1)
                        {
                            //Virtualization NOgenérica
                            base.ItemsSource = value;
                            // With no buffer GUID and more rows than one page, the second page is
                            // fetched right away. For example, PageSize 50 and TotalRecord 300
                            // load rows 50 to 99.
                            if (string.IsNullOrEmpty(_listviewex.ProcessView.BufferGUID) && TotalRecord > PageSize)
                            {
                                // The task is not awaited and onEnd does nothing, so the setter
                                // returns immediately. The fetched rows show up when the list next
                                // asks for those positions.
                                LoadMore(PageSize, PageSize, TotalRecord, () => { });
                            }
                        }
                        else
                        {
                            base.ItemsSource = value;
                        }
                    }
                }
                else
                {
                    ExternalAdapter?.SetInvariantItemsSource(value);
                }
                this.NotifyDataSetInvalidated();
            }
        }

        /// <summary>
        /// Replaces the items with an observable copy refreshed by ListViewEx, or with an empty
        /// collection when values is null. It then re-indexes them in ExternalAdapter, which must
        /// already be set.
        /// </summary>
        public void SetItemsSource4External(DynamicObject[] values)
        {
            if (values != null)
                base.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<DynamicObject>(_listviewex.RefreshItemsSource(values.ToList()));
            else
                base.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<DynamicObject>();

            ExternalAdapter.IndexItems(base.ItemsSource);
        }

        /// <summary>
        /// Does nothing unless the list uses an external source. An item whose id is already
        /// indexed has its _ischecked flag flipped. Any other item is appended as a checked copy,
        /// with the current count as its sequence, and the index is rebuilt. The list then
        /// recomputes its selected objects.
        /// </summary>
        public void AddOrRemoveExternalItem(DynamicObject item)
        {
            if (!_listviewex.ExternalItemsSource) { return; }

            try
            {
                // Events are suppressed while the flag or collection changes, and the finally
                // block always turns them back on.
                DynamicController.DisableEvent = true;

                if (ExternalAdapter.ExternalIndex.ContainsKey(item["id"] as string))
                {
                    var _item = ExternalAdapter.ExternalIndex[item["id"] as string];
                    // Toggling rather than removing keeps the indexed object in the collection, so
                    // a second call for the same id unchecks it again. The stored value must be a
                    // bool for the unboxing cast.
                    _item["_ischecked"] = !(bool)_item["_ischecked"];
                }
                else
                {
                    System.Collections.ObjectModel.ObservableCollection<DynamicObject> values;
                    if ((base.ItemsSource as System.Collections.ObjectModel.ObservableCollection<DynamicObject>) != null)
                    {
                        values = base.ItemsSource as System.Collections.ObjectModel.ObservableCollection<DynamicObject>;
                    }
                    else
                    {
                        // When the current items are not an observable collection, they are
                        // replaced by a new empty one before the item is appended.
                        base.ItemsSource = values = new System.Collections.ObjectModel.ObservableCollection<DynamicObject>();
                    }
                    values.Add(ListViewEx.CheckedItem(item, values.Count));
                    ExternalAdapter.IndexItems(base.ItemsSource);
                }
            }
            finally
            {
                DynamicController.DisableEvent = false;
            }

            _listviewex.RefreshSelectedObjects();
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return base.GetItem(position);
        }
        #endregion

        #region HasStableIds
        public override bool HasStableIds
        {
            get
            {
                // Draggable lists report stable ids because GetItemId then derives them from each
                // row's ID instead of its position.
                return _listviewex.Draggable || base.HasStableIds;
            }
        }
        #endregion

        #region "GetView" & members
        /// <summary>
        /// Turns a server-relative path into an absolute URL on the connection host, with the
        /// scheme chosen by IsSecure and the auth token appended as an Authorization query
        /// parameter. A null or empty path gives null.
        /// </summary>
        private string Url(string value)
        {
            if (string.IsNullOrEmpty(value)) { return null; }
            if (!_syvatecService.Connection.IsSecure)
            {
                return string.Format("http://{0}{1}?Authorization={2}",
                    _syvatecService.Connection.SyvatecHost,
                    value,
                    _syvatecService.Connection.AuthToken
                    );
            }
            else
            {
                return string.Format("https://{0}{1}?Authorization={2}",
                    _syvatecService.Connection.SyvatecHost,
                    value,
                    _syvatecService.Connection.AuthToken
                    );
            }
        }

        /// <summary>
        /// These are black at alpha 69, 138 and 96, plus opaque light grey. The colours are used
        /// for disabled buttons, data table action text, the drag handle and the selected row's
        /// background.
        /// </summary>
        private static Color _black_X45 = new Color(0, 0, 0, 69);
        private static Color _black_X8A = new Color(0, 0, 0, 138);
        private static Color _black_X60 = new Color(0, 0, 0, 96);
        private static Color _selected = new Color(245, 245, 245);

        /// <summary>
        /// Set once any recycled data table cell's SetWidth reports a change. The |= assignments
        /// here never clear it.
        /// </summary>
        public bool Refresh { get; set; }
        /// <summary>
        /// When convertView is null, it builds a new row: a 72dp card for plain lists or a 48dp row
        /// for data tables, followed by the action buttons, an optional default-action icon and an
        /// optional drag handle. Each bindable child is stored in a dictionary under its field
        /// name, column mapping or button text, with "_source" holding the bound item. A recycled
        /// row is refreshed from that dictionary instead. A null or disposed item returns
        /// convertView as is, which may be null.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            int left_right_padding = (int)parent.Resources.GetDimension(Resource.Dimension.abc_list_item_padding_horizontal_material);
            int top_bottom_padding = (int)parent.Resources.GetDimension(Resource.Dimension.sub_list_item_padding_vertical_material);
            // In virtualized mode this call may wait for a page to load before the row can be
            // built.
            var item = (DynamicObject)GetRawItem(position);
            if (item == null || item.IsDisposed) { return convertView; }

            if (convertView == null)
            {
                #region Create UI Elements

                var tags = new RowState() { adapter = this };
                Dictionary<string, object> generatedViewResources = new Dictionary<string, object>();
                LinearLayout main;

                if (!_listviewex.IsDataTable)
                {
                    #region GET ELEMENTS ****
                    // The FrameLayout stacks the "front" content under the "back" layout that is
                    // added later for swipe actions. The frontview and backview ids identify the
                    // two layers.
                    convertView = new FrameLayout(this.Context) { LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, parent.DipsToPixels(72f)) };

                    var front = new LinearLayout(this.Context)
                    {
                        Id = Syvatec.Droid.Resource.Id.frontview,
                        LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
                    };
                    front.SetPadding(left_right_padding, top_bottom_padding, left_right_padding, top_bottom_padding);
                    (convertView as FrameLayout).AddView(front);

                    var base_layout_inner = new LinearLayout(this.Context)
                    {
                        LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent),
                        Orientation = Orientation.Horizontal
                    };
                    front.AddView(base_layout_inner);
                    main = base_layout_inner;

                    #region checked
                    // The checkbox mirrors _ischecked and is disabled only when enabled is a
                    // literal false. Its Tag carries the item, so the handler always acts on the
                    // row currently bound. Recycling replaces that Tag.
                    if (_listviewex.Checkable || _listviewex.MultiSelection)
                    {
                        var ckb = new CheckBox(this.Context)
                        {
                            LayoutParameters = new LinearLayout.LayoutParams(WrapContent, MatchParent) { RightMargin = left_right_padding },
                            Clickable = true,
                            Gravity = GravityFlags.CenterVertical,
                            FocusableInTouchMode = false,
                            Focusable = false,
                            Checked = item["_ischecked"] != null ? (bool)item["_ischecked"] : false,
                            Tag = new JavaWrapper<DynamicObject>(item),
                            Enabled = _listviewex.ObjectList.enabled == null ||
                                              (_listviewex.ObjectList.enabled.IsFilter) ||
                                              (_listviewex.ObjectList.enabled.IsReference) ||
                                              (!_listviewex.ObjectList.enabled.IsFalse),
                        };
                        // Read-only views get no click handler, so tapping toggles the box
                        // visually but never writes _ischecked.
                        if (!ComponentBase._dynamicView.IsReadOnly)
                        {
                            // Writes the new state with DynamicController events suppressed, then
                            // passes the item to AddSelectedObjects.
                            ckb.Click += (sender, e) =>
                            {
                                var obj = ((sender as CheckBox).Tag as JavaWrapper<DynamicObject>).Item;

                                try
                                {
                                    DynamicController.DisableEvent = true;
                                    obj["_ischecked"] = (sender as CheckBox).Checked;
                                }
                                finally
                                {
                                    DynamicController.DisableEvent = false;
                                }

                                _listviewex.AddSelectedObjects(obj);
                            };
                        }
                        base_layout_inner.AddView(ckb);
                        generatedViewResources.Add("_ischecked", ckb);
                    }
                    #endregion

                    #region IsWarning
                    // The warning icon shows only when _isvalid is explicitly false, and null or
                    // true hides it. Invisible, unlike Gone, keeps its width, so the content does
                    // not shift between rows.
                    if (_listviewex.AllowWarning)
                    {
                        var txt = new TextAwesome(this.Context)
                        {
                            LayoutParameters = new LinearLayout.LayoutParams(parent.DipsToPixels(18f), ViewGroup.LayoutParams.MatchParent) { RightMargin = left_right_padding },
                            Gravity = GravityFlags.CenterVertical,
                            FocusableInTouchMode = false,
                            Focusable = false,
                            Text = Context.GetString(Resource.String.abc_warning_outline),
                            TextSize = 18,
                            TextAlignment = TextAlignment.TextStart,
                        };
                        txt.SetTextColor(Color.Red);
                        base_layout_inner.AddView(txt);
                        if (item["_isvalid"] == null || (bool)item["_isvalid"]) { txt.Visibility = ViewStates.Invisible; }
                        else { txt.Visibility = ViewStates.Visible; }

                        generatedViewResources.Add("_isvalid", txt);
                    }
                    #endregion

                    // A weight of 1 with zero width lets the content area take whatever width the
                    // checkbox and warning icon leave.
                    var style_layout_inner = new LinearLayout(this.Context)
                    {
                        Orientation = Orientation.Horizontal,
                        LayoutParameters = new LinearLayout.LayoutParams(0, MatchParent, 1)
                        {
                            Gravity = GravityFlags.CenterVertical | GravityFlags.Left
                        },
                    };
                    base_layout_inner.AddView(style_layout_inner);

                    #region Formating Devices
                    // With a format string, ViewFormat.LayoutFormat fills style_layout_inner,
                    // returns its elements keyed by name and reports the line count through
                    // viewLines. Without a format, a single TextView shows item["code"] and is
                    // registered under "code", so recycling reads the same field again.
                    if (_listviewex.ObjectList != null && !string.IsNullOrEmpty(_listviewex.ObjectList.format))
                    {
                        int viewLines = 0;
                        var viewElementDictionary = _syvatecService.ViewFormat?.LayoutFormat(_listviewex.ObjectList.format,
                                style_layout_inner,
                                _fragment,
                                _fragment.DeviceOrientation.ToString(),
                                out viewLines,
                                (_listviewex.Checkable || _listviewex.MultiSelection));

                        if (viewElementDictionary != null)
                        {
                            #region avatar
                            // An avatar element chains its views through Tags: the LinearLayout's
                            // Tag wraps a RelativeLayout, whose Tag wraps a TextView, whose Tag
                            // wraps an ImageViewEx. SetAvatar and the RelativeLayout case in
                            // recycling walk the same chain. The avatar is used only when an
                            // avatar image or text field is configured.
                            if (viewElementDictionary.ContainsKey("avatar"))
                            {
                                var avatar = viewElementDictionary["avatar"];
                                if (avatar.View != null && (!string.IsNullOrEmpty(_listviewex.AvatarImage) || !string.IsNullOrEmpty(_listviewex.AvatarText)))
                                {
                                    var RLT = ((avatar.View as LinearLayout).Tag as JavaWrapper<RelativeLayout>)?.Item;
                                    if (RLT != null)
                                    {
                                        var TXT = (RLT.Tag as JavaWrapper<TextView>)?.Item;
                                        var IMG = (TXT.Tag as JavaWrapper<ImageViewEx>)?.Item;
                                        SetAvatar(item, TXT, IMG);
                                        generatedViewResources.Add("avatar", RLT);
                                    }
                                }
                            }
                            #endregion

                            var _columns = _listviewex.ObjectList.viewlistitems.Where(i => !string.IsNullOrEmpty(i.formatref));

                            // A row with more than two lines is sized from a 56dp base plus 22dp
                            // per extra line, so four lines give 100dp. Rows of one or two lines
                            // keep the 72dp height.
                            if (viewLines > 2)
                            {
                                convertView.LayoutParameters.Height = parent.DipsToPixels(56 + ((viewLines - 2) * 22));
                            }

                            // Each view list item with a formatref is placed into the format
                            // element of that name. Its binding source, with "childid." removed,
                            // picks the column by mapping name, so "childid.name" selects the
                            // column mapped to "name".
                            foreach (var item_i in _columns)
                            {
                                if (viewElementDictionary.ContainsKey(item_i.formatref))
                                {
                                    var cell = viewElementDictionary[item_i.formatref];

                                    string mapping = item_i.BindingSource.Replace("childid.", string.Empty);
                                    var column = Columns.FirstOrDefault(i => i.MappingName == mapping);
                                    if (cell.Style != null)
                                    {
                                        // Estilo del control de FORMAT tiene prioridad sobre el del componente
                                        column.RefStyle = cell.Style;
                                    }

                                    // isLast is true here, so format cells never get a trailing
                                    // spacer. The format layout controls their spacing.
                                    CreateColumnCell(item, column, generatedViewResources,
                                                     cell.View as LinearLayout, // se asume que TODAS los formatos tienen un linear layout como contenedor
                                                     true,
                                                     convertView);
                                }
                            }
                        }
                    }
                    else
                    {
                        //fallback
                        var txt = new TextView(this.Context)
                        {
                            LayoutParameters = new LinearLayout.LayoutParams(WrapContent, WrapContent) { Gravity = GravityFlags.CenterVertical | GravityFlags.Left },
                            Text = string.Format("{0}", item["code"])
                        };
                        txt.SetTextSize(Android.Util.ComplexUnitType.Sp, 16);
                        style_layout_inner.AddView(txt);
                        generatedViewResources.Add("code", txt);
                    }
                    #endregion
                    #endregion
                }
                else
                {
                    #region GET ELEMENTS ****
                    // A data table row is 48dp high. Blocking descendant focus keeps row taps
                    // going to the list rather than to child views.
                    convertView = new FrameLayout(this.Context) { LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, parent.DipsToPixels(48f)) };

                    main = new LinearLayout(this.Context)
                    {
                        LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
                        {
                            Gravity = GravityFlags.CenterVertical | GravityFlags.Left
                        },
                        Orientation = Orientation.Horizontal
                    };
                    main.DescendantFocusability = DescendantFocusability.BlockDescendants;
                    (convertView as FrameLayout).AddView(main);

                    #region checked
                    // Same checkbox behaviour as in plain lists, with fixed 20dp and 16dp side
                    // margins in place of the list padding.
                    if (_listviewex.Checkable || _listviewex.MultiSelection)
                    {
                        var ckb = new CheckBox(this.Context)
                        {
                            LayoutParameters = new LinearLayout.LayoutParams(WrapContent, MatchParent)
                            {
                                LeftMargin = main.DipsToPixels(20),
                                RightMargin = main.DipsToPixels(16)
                            },
                            Clickable = true,
                            Gravity = GravityFlags.CenterVertical,
                            FocusableInTouchMode = false,
                            Focusable = false,
                            Checked = item["_ischecked"] != null ? (bool)item["_ischecked"] : false,
                            Tag = new JavaWrapper<DynamicObject>(item),
                            Enabled = _listviewex.ObjectList.enabled == null ||
                                              (_listviewex.ObjectList.enabled.IsFilter) ||
                                              (_listviewex.ObjectList.enabled.IsReference) ||
                                              (!_listviewex.ObjectList.enabled.IsFalse),
                        };
                        ckb.SetPadding(0, 0, 0, 0); // ajuste porque los checkbox tienen acolch
                        if (!ComponentBase._dynamicView.IsReadOnly)
                        {
                            ckb.Click += (sender, e) =>
                            {
                                var obj = ((sender as CheckBox).Tag as JavaWrapper<DynamicObject>).Item;
                                try
                                {
                                    DynamicController.DisableEvent = true;
                                    obj["_ischecked"] = (sender as CheckBox).Checked;
                                }
                                finally
                                {
                                    DynamicController.DisableEvent = false;
                                }

                                _listviewex.AddSelectedObjects(obj);
                            };
                        }
                        main.AddView(ckb);
                        generatedViewResources.Add("_ischecked", ckb);
                    }
                    else
                    {
                        // Without a checkbox, a 20dp spacer keeps the same left inset.
                        var spacer = new LinearLayout(this.Context)
                        {
                            LayoutParameters = new LinearLayout.LayoutParams(main.DipsToPixels(20), MatchParent),
                        };
                        main.AddView(spacer);
                    }
                    #endregion

                    #region IsWarning
                    // The warning icon sits between a 4dp and a 20dp spacer, and only when
                    // warnings are allowed. Its visibility follows the same _isvalid rule as in
                    // plain lists.
                    if (_listviewex.AllowWarning)
                    {
                        var indicatorspacer = new LinearLayout(this.Context)
                        {
                            LayoutParameters = new LinearLayout.LayoutParams(main.DipsToPixels(4), MatchParent),
                        };
                        main.AddView(indicatorspacer);

                        var txt = new TextAwesome(this.Context)
                        {
                            LayoutParameters = new LinearLayout.LayoutParams(parent.DipsToPixels(18f), MatchParent),
                            Gravity = GravityFlags.CenterVertical,
                            FocusableInTouchMode = false,
                            Focusable = false,
                            Text = Context.GetString(Resource.String.abc_warning_outline),
                            TextSize = 18,
                            TextAlignment = TextAlignment.TextStart,
                        };
                        txt.SetTextColor(Color.Red);
                        main.AddView(txt);

                        var spacer = new LinearLayout(this.Context)
                        {
                            LayoutParameters = new LinearLayout.LayoutParams(main.DipsToPixels(20), MatchParent),
                        };
                        main.AddView(spacer);

                        if (item["_isvalid"] == null || (bool)item["_isvalid"]) { txt.Visibility = ViewStates.Invisible; }
                        else { txt.Visibility = ViewStates.Visible; }
                        generatedViewResources.Add("_isvalid", txt);
                    }
                    #endregion

                    // First() throws when no columns exist, so data tables need AddColumn before
                    // the first row is drawn. The last column gets no trailing spacer, whether it
                    // is fixed or not.
                    var firstcolumn = Columns.First();
                    var lastcolumn = Columns.Last();

                    #region Fixed columns
                    // Fixed columns sit outside the scroll view, so they stay in place while the
                    // other columns scroll sideways.
                    foreach (var fc in Columns.Where(i => i.Fixed))
                    {
                        CreateColumnCell(item, fc, generatedViewResources, main, fc == lastcolumn, convertView);
                    }
                    #endregion

                    #region Unfixed columns
                    // Each row's scroller is recorded in Scrolls and under "<horizontal_scroll>",
                    // so a recycled row can copy the first scroller's position. Weight 1 gives it
                    // all remaining width.
                    var horizontalview = new HorizontalScrollViewEx(this.Context)
                    {
                        LayoutParameters = new LinearLayout.LayoutParams(0, MatchParent, 1),
                        VerticalScrollBarEnabled = false,
                        HorizontalScrollBarEnabled = false
                    };
                    Scrolls.Add(horizontalview);
                    main.AddView(horizontalview);
                    generatedViewResources.Add("<horizontal_scroll>", horizontalview);
                    var inner = new LinearLayout(this.Context)
                    {
                        LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, MatchParent),
                    };
                    horizontalview.AddView(inner);
                    foreach (var unfixedColumn in Columns.Where(i => !i.Fixed))
                    {
                        CreateColumnCell(item, unfixedColumn, generatedViewResources, inner, unfixedColumn == lastcolumn, convertView);
                    }
                    #endregion
                    #endregion
                }

                #region ACTION & DDMM
                // True means an action block has just been drawn along with its spacers. The
                // default-action and drag-handle sections then skip their own leading spacer, and
                // the final data table spacer shrinks from 24dp to 12dp.
                bool needHeaderMargin = false;
                // The lowercase "application.function." prefix, joined with a lowercase action
                // name and wrapped in commas, forms a button's TagString. For example, "app.fn."
                // and "Edit" give ",app.fn.edit,". It is matched against the comma-wrapped,
                // lowercased vb_disabledactions text, so a name cannot match just part of another
                // entry.
                tags.prefix = string.Format("{0}.{1}.", _syvatecService.ActiveFunction.Application.Application.name, _syvatecService.ActiveFunction.Functions.name).ToLower();

                if (!_listviewex.IsDataTable)
                {
                    // The ok action is not drawn among the swipe buttons. The loop below records
                    // it here, and it is later drawn as a default-action icon in the front row.
                    tags.select = null;
                    #region GET ELEMENTS ( other )
                    // antes de añadir el layout "back" hay que renombrar el "front" y añadirle un id

                    var back = new LinearLayout(this.Context)
                    {
                        Id = Syvatec.Droid.Resource.Id.backview,
                        LayoutParameters = new LinearLayout.LayoutParams(0, MatchParent),
                        Orientation = Orientation.Horizontal,
                    };
                    (convertView as FrameLayout).AddView(back);
                    #endregion

                    #region SET FUNCTIONS: LEFT
                    {
                        // Only drawn buttons advance actionPos. Delete uses the accent colour and
                        // cancel uses red. Other icon types are silver, except that the second
                        // drawn button takes the accent colour and the third takes red. For
                        // example, [Edit, Share] gives Edit silver and Share accent.
                        int actionPos = 0;
                        var genActions = _contextMenu.ToArray().Where(i => i != null);
                        foreach (var genAction in genActions)
                        {
                            ActionState state = new ActionState()
                            {
                                row = tags,
                                menu = genAction,
                            };

                            // An empty glyph means the icon type has no icon text. The button then
                            // shows the action title at 13sp over up to three lines instead of a
                            // 24sp icon.
                            var icon = DrawIcon.Text4IconType(state.menu.Action.icontype, Context);
                            var color = Color.Silver;
                            switch (state.menu.Action.icontype)
                            {
                                case jsonComponent_Command.EActionLinkIconType.DeleteOutline:
                                    color = Context.GetColorFromAttribute(Android.Resource.Attribute.ColorAccent);
                                    break;
                                case jsonComponent_Command.EActionLinkIconType.CancelOutOfCircle:
                                    color = Color.Red;
                                    break;
                                case jsonComponent_Command.EActionLinkIconType.OkOutOfCircle:
                                    // Saving the ok action and skipping with continue keeps it out
                                    // of the back layout, and actionPos does not advance for it.
                                    state.row.select = state.menu;
                                    continue;
                                default:
                                    switch (actionPos)
                                    {
                                        case 1: color = Context.GetColorFromAttribute(Android.Resource.Attribute.ColorAccent); break;
                                        case 2: color = Color.Red; break;
                                    }
                                    break;
                            }
                            actionPos++;

                            bool iscontenticon = icon != string.Empty;
                            string description = iscontenticon ? icon : state.menu.Action.title.ToString();

                            // Back buttons share the width equally through weight 1. Tag carries
                            // the item for the click handler, and TagString is the key checked
                            // against disabled actions.
                            var txt = new TextAwesome(this.Context)
                            {
                                LayoutParameters = new LinearLayout.LayoutParams(0, MatchParent, 1),
                                Tag = new JavaWrapper<DynamicObject>(item),
                                TagString = string.Format(",{0}{1},", state.row.prefix, state.menu.Action.action.ToLower())
                            };

                            if (iscontenticon)
                            {
                                txt.SetPadding(txt.DipsToPixels(24), 0, 0, 0);
                                txt.SetTextSize(Android.Util.ComplexUnitType.Sp, 24);
                            }
                            else
                            {
                                txt.SetTextSize(Android.Util.ComplexUnitType.Sp, 13);
                                txt.SetSingleLine(false);
                                txt.SetMaxLines(3);
                                txt.Ellipsize = Android.Text.TextUtils.TruncateAt.End;
                            }

                            txt.Text = description;
                            txt.SetBackgroundColor(color);
                            txt.SetTextColor(Context.GetColorFromAttribute(Android.Resource.Attribute.ColorForegroundInverse));

                            #region Disabled Action 
                            // A button is disabled and greyed when its comma-wrapped key occurs in
                            // the item's vb_disabledactions list.
                            if (item.ContainsKey("vb_disabledactions") && string.Format(",{0},", item["vb_disabledactions"] as string).ToLower().Contains(txt.TagString))
                            {
                                txt.Enabled = false;
                                txt.SetTextColor(_black_X45);
                            }
                            #endregion

                            // click stuff
                            state.click_action = false;
                            // Ignored during multi-selection. click_action swallows further taps
                            // until a pool-thread task clears it after 200ms. The handler closes
                            // the swipe and selects the tapped item. It then either lists the
                            // overflow titles not disabled for that item and runs the chosen one,
                            // or runs this button's own command through the fragment's
                            // ActionCommand.
                            txt.Click += async (sender, e) =>
                            {
                                if (_listviewex.MultiSelection) return;
                                if (state.click_action) return;
                                state.click_action = true;

                                System.Threading.Tasks.Task.Run(async () => { await System.Threading.Tasks.Task.Delay(200).ContinueWith(_ => { return state.click_action = false; }); });

                                state.row.adapter._listviewex.TouchListener.CloseSwipe();

                                var dyn = ((sender as TextAwesome).Tag as JavaWrapper<DynamicObject>).Item;

                                state.row.adapter._listviewex.SelectedObject = dyn;

                                if (state.menu.Action.action == "ShowOtherMenu")
                                {
                                    var otherActions = state.row.adapter._contextOtherMenu.Keys.ToArray();
                                    string disabledactions = null;

                                    if (dyn.ContainsKey("vb_disabledactions"))
                                    {
                                        disabledactions = string.Format(",{0},", dyn["vb_disabledactions"] as string).ToLower();
                                        // Overflow keys are titles, so the disabled test builds
                                        // ",prefix+title," from the title itself rather than from
                                        // the action name.
                                        otherActions = state.row.adapter._contextOtherMenu.Keys.Where(i => !disabledactions.Contains(string.Format(",{0}{1},", state.row.prefix, i))).ToArray();
                                    }

                                    if (otherActions.Length > 0)
                                    {
                                        // "Cancel" serves as the sheet's cancel label and as the
                                        // result that means nothing was chosen. Any other result
                                        // is a title key in _contextOtherMenu.
                                        var otherselected = await Mvx.Resolve<IDisplayDialog>().DisplayActionSheet(string.Empty, "Cancel", otherActions);
                                        if (otherselected != "Cancel")
                                        {
                                            state.row.adapter._fragment.ViewModel.ActionCommand.Execute(state.row.adapter._contextOtherMenu[otherselected]);
                                        }
                                    }
                                }
                                else
                                {
                                    state.row.adapter._fragment.ViewModel.ActionCommand.Execute(state.menu.Action);
                                }
                            };
                            back.AddView(txt);
                            // Keys are button texts, meaning the glyph or the title.
                            // Dictionary.Add throws on a duplicate, so texts within one row must
                            // differ. Recycling finds buttons by their type, whatever the key.
                            generatedViewResources.Add(txt.Text, txt);
                        }
                    }
                    #endregion
                }
                else
                {
                    // Data tables draw every filled slot inline, ok included, so tags.select stays
                    // null and no separate default-action icon appears. Icons are 42dp wide and
                    // titles wrap their content, each padded 12dp, with 12dp spacers before and
                    // after the block.
                    var actions = _contextMenu.ToArray().Where(i => i != null);
                    needHeaderMargin = actions.Count() > 0;

                    #region Margin - header
                    if (needHeaderMargin)
                    {
                        var actionsheaderspacer = new LinearLayout(this.Context)
                        {
                            LayoutParameters = new LinearLayout.LayoutParams(main.DipsToPixels(12), MatchParent),
                        };
                        main.AddView(actionsheaderspacer);
                    }
                    #endregion

                    #region SET FUNCTIONS: LEFT
                    foreach (var action in actions)
                    {
                        ActionState state = new ActionState()
                        {
                            row = tags,
                            menu = action,
                        };
                        var icon = DrawIcon.Text4IconType(state.menu.Action.icontype, Context);
                        bool iscontenticon = icon != string.Empty;
                        // The title comes from MenuItemEx.Title here, while the plain-list path
                        // reads Action.title.
                        string description = iscontenticon ? icon : state.menu.Title;

                        var txt = new TextAwesome(this.Context)
                        {
                            LayoutParameters = new LinearLayout.LayoutParams(iscontenticon ? main.DipsToPixels(42) : ViewGroup.LayoutParams.WrapContent, MatchParent),
                            Text = description,
                            Tag = new JavaWrapper<DynamicObject>(item),
                            FocusableInTouchMode = true,
                            Focusable = true,
                            Clickable = true,
                            TagString = string.Format(",{0}{1},", state.row.prefix, state.menu.Action.action.ToLower())
                        };
                        txt.SetPadding(txt.DipsToPixels(12), 0, txt.DipsToPixels(12), 0);

                        if (iscontenticon)
                        {
                            txt.SetTextSize(Android.Util.ComplexUnitType.Sp, 18);
                        }
                        else
                        {
                            txt.SetTextSize(Android.Util.ComplexUnitType.Sp, 13);
                        }
                        txt.SetTextColor(_black_X8A);

                        #region Disabled Action 
                        if (item.ContainsKey("vb_disabledactions") && string.Format(",{0},", item["vb_disabledactions"] as string).ToLower().Contains(txt.TagString))
                        {
                            txt.Enabled = false;
                            txt.SetTextColor(_black_X45);
                        }
                        #endregion

                        // click stuff
                        state.click_action = false;
                        // Same debounce, selection and overflow behaviour as the swipe buttons,
                        // with the buttons drawn inline in the table row.
                        txt.Click += async (sender, e) =>
                        {
                            if (_listviewex.MultiSelection) return;
                            if (state.click_action) return;
                            state.click_action = true;

                            System.Threading.Tasks.Task.Run(async () => { await System.Threading.Tasks.Task.Delay(200).ContinueWith(_ => { return state.click_action = false; }); });

                            state.row.adapter._listviewex.TouchListener.CloseSwipe();

                            var dyn = ((sender as TextAwesome).Tag as JavaWrapper<DynamicObject>).Item;

                            state.row.adapter._listviewex.SelectedObject = dyn;

                            if (state.menu.Action.action == "ShowOtherMenu")
                            {
                                var otherActions = state.row.adapter._contextOtherMenu.Keys.ToArray();
                                string disabledactions = null;

                                if (dyn.ContainsKey("vb_disabledactions"))
                                {
                                    disabledactions = string.Format(",{0},", dyn["vb_disabledactions"] as string).ToLower();
                                    otherActions = state.row.adapter._contextOtherMenu.Keys.Where(i => !disabledactions.Contains(string.Format(",{0}{1},", state.row.prefix, i))).ToArray();
                                }

                                if (otherActions.Length > 0)
                                {
                                    var otherselected = await Mvx.Resolve<IDisplayDialog>().DisplayActionSheet(string.Empty, "Cancel", otherActions);

                                    if (otherselected != "Cancel")
                                    {
                                        state.row.adapter._fragment.ViewModel.ActionCommand.Execute(state.row.adapter._contextOtherMenu[otherselected]);
                                    }
                                }
                            }
                            else
                            {
                                state.row.adapter._fragment.ViewModel.ActionCommand.Execute(state.menu.Action);
                            }
                        };
                        main.AddView(txt);
                        generatedViewResources.Add(txt.Text, txt);
                    }
                    #endregion

                    #region Margin - footer
                    if (needHeaderMargin)
                    {
                        var actionsfooterspacer = new LinearLayout(this.Context)
                        {
                            LayoutParameters = new LinearLayout.LayoutParams(main.DipsToPixels(12), MatchParent),
                        };
                        main.AddView(actionsfooterspacer);
                    }
                    #endregion
                }

                if (tags.select != null)
                {
                    // The default-action icon repeats the ok command in the front row. Unlike the
                    // swipe buttons, its click is not blocked during multi-selection. It debounces
                    // for 200ms, selects the row item and runs the saved command.
                    var side = new SelectState()
                    {
                        row = tags,
                    };
                    // The leading spacer is 24dp in data tables and 16dp otherwise, and is added
                    // only when no action block already provides one.
                    if (!needHeaderMargin)
                    {
                        var actionsheaderspacer = new LinearLayout(this.Context)
                        {
                            LayoutParameters = new LinearLayout.LayoutParams(main.DipsToPixels(_listviewex.IsDataTable ? 24 : 16), MatchParent),
                        };
                        main.AddView(actionsheaderspacer);
                    }

                    var defaultaction = new TextAwesome(this.Context)
                    {
                        LayoutParameters = new LinearLayout.LayoutParams(main.DipsToPixels(18f), MatchParent),
                        Gravity = GravityFlags.CenterVertical,
                        FocusableInTouchMode = false,
                        Focusable = false,
                        Text = DrawIcon.Text4IconType(side.row.select.Action.icontype, Context),
                        TextSize = 18,
                        TextAlignment = TextAlignment.TextStart,
                        Tag = new JavaWrapper<DynamicObject>(item),
                        TagString = string.Format(",{0}{1},", side.row.prefix, side.row.select.Action.action.ToLower()),
                    };
                    defaultaction.SetTextColor(new Color(0, 0, 0, 96));
                    main.AddView(defaultaction);
                    generatedViewResources.Add(defaultaction.Text, defaultaction);

                    // click stuff
                    side.click_action = false;
                    defaultaction.Click += (sender, e) =>
                    {
                        if (side.click_action) return;
                        side.click_action = true;

                        System.Threading.Tasks.Task.Run(async () => { await System.Threading.Tasks.Task.Delay(200).ContinueWith(_ => { return side.click_action = false; }); });

                        side.row.adapter._listviewex.TouchListener.CloseSwipe();

                        var dyn = ((sender as TextAwesome).Tag as JavaWrapper<DynamicObject>).Item;

                        side.row.adapter._listviewex.SelectedObject = dyn;

                        side.row.adapter._fragment.ViewModel.ActionCommand.Execute(side.row.select.Action);
                    };

                    // Cleared so that a drag handle after this icon gets its own leading spacer.
                    needHeaderMargin = false;
                }
                #endregion

                #region ORDERED SECTORS
                // A drag handle appears only for draggable lists that are not literally disabled.
                // It is not registered in the dictionary, so recycling leaves it unchanged.
                if (_listviewex.Draggable)
                {
                    #region ORDERED SECTOR
                    if (_listviewex.ObjectList.enabled == null ||
                         _listviewex.ObjectList.enabled.IsFilter ||
                         _listviewex.ObjectList.enabled.IsReference ||
                         !_listviewex.ObjectList.enabled.IsFalse)
                    {
                        if (!needHeaderMargin)
                        {
                            var actionsheaderspacer = new LinearLayout(this.Context)
                            {
                                LayoutParameters = new LinearLayout.LayoutParams(main.DipsToPixels(_listviewex.IsDataTable ? 24 : 16), MatchParent),
                            };
                            main.AddView(actionsheaderspacer);
                        }

                        var txt = new TextAwesome(this.Context)
                        {
                            LayoutParameters = new LinearLayout.LayoutParams(main.DipsToPixels(18f), MatchParent),
                            Gravity = GravityFlags.CenterVertical,
                            FocusableInTouchMode = false,
                            Focusable = false,
                            Text = Context.GetString(Resource.String.mdi_drag_horizontal),
                            TextSize = 18,
                            TextAlignment = TextAlignment.TextStart,
                        };
                        txt.SetTextColor(_black_X60);
                        main.AddView(txt);

                        needHeaderMargin = false;
                    }
                    #endregion
                }
                #endregion

                #region Datatable Vertical layout hack
                // The trailing spacer for data tables is 12dp after an action block and 24dp
                // otherwise.
                if (_listviewex.IsDataTable)
                {
                    var lastspacer = new LinearLayout(this.Context)
                    {
                        LayoutParameters = new LinearLayout.LayoutParams(main.DipsToPixels(needHeaderMargin ? 12 : 24), MatchParent),
                    };
                    main.AddView(lastspacer);
                }
                #endregion

                #endregion

                // "_source" stores the bound item so that recycling can tell when the same item
                // returns and skip rebinding.
                generatedViewResources.Add("_source", item);
                convertView.Tag = new JavaWrapper<Dictionary<string, object>>(generatedViewResources);

                return convertView;
            }
            else // override de info recicle
            {
                try
                {
                    // The loop runs over a copy made by ToDictionary, because the "_source" entry
                    // is replaced inside it. Any exception while rebinding is swallowed by the
                    // empty catch, and the row is returned as it is.
                    var target = ((convertView.Tag as JavaWrapper<Dictionary<string, object>>).Item);

                    foreach (var generated in target.ToDictionary(i => i.Key, i => i.Value))
                    {
                        switch (generated.Key)
                        {
                            case "_source": // Data
                                {
                                    // Same item as before: the method returns at once, leaving the
                                    // other entries, the row visibility and the background as they
                                    // were.
                                    if (generated.Value == item)
                                    {
                                        return convertView;
                                    }

                                    target.Remove("_source");
                                    target.Add("_source", item);
                                    break;
                                }
                            case "_isvalid":
                                {
                                    // Same visibility rule as when the row was created: only an
                                    // explicit false shows the icon.
                                    if (item[generated.Key] == null || (bool)item[generated.Key])
                                    {
                                        (generated.Value as TextAwesome).Visibility = ViewStates.Invisible;
                                    }
                                    else
                                    {
                                        (generated.Value as TextAwesome).Visibility = ViewStates.Visible;
                                    }
                                    break;
                                }
                            case "_ischecked":
                                {
                                    var ckb = generated.Value as CheckBox;
                                    // The checkbox is set from _ischecked, treating null as false.
                                    // The old Tag wrapper is disposed before the new item is
                                    // attached.
                                    ckb.Checked = item["_ischecked"] != null ? (bool)item["_ischecked"] : false;
                                    ((ckb.Tag as JavaWrapper<DynamicObject>)).Dispose();
                                    ckb.Tag = new JavaWrapper<DynamicObject>(item);
                                    break;
                                }
                            case "<horizontal_scroll>":
                                {
                                    (generated.Value as HorizontalScrollView).ScrollX = Scrolls.First().ScrollX;
                                    break;
                                }
                            default:
                                {
                                    // For buttons, the item wrapper is replaced and the disabled
                                    // state is evaluated again. The colour is reset to the path's
                                    // normal one when the button is re-enabled. An item without
                                    // vb_disabledactions just enables the button.
                                    if (generated.Value is TextAwesome)
                                    {
                                        var button = generated.Value as TextAwesome;
                                        ((button.Tag as JavaWrapper<DynamicObject>)).Dispose();
                                        button.Tag = new JavaWrapper<DynamicObject>(item);

                                        #region Disabled Action
                                        if (item.ContainsKey("vb_disabledactions"))
                                        {
                                            if (string.Format(",{0},", item["vb_disabledactions"] as string).ToLower().Contains(button.TagString))
                                            {
                                                button.Enabled = false;
                                                button.SetTextColor(_black_X45);
                                            }
                                            else
                                            {
                                                button.Enabled = true;
                                                if (!_listviewex.IsDataTable) { button.SetTextColor(Context.GetColorFromAttribute(Android.Resource.Attribute.ColorForegroundInverse)); }
                                                else { button.SetTextColor(_black_X8A); }
                                            }
                                        }
                                        else { button.Enabled = true; }
                                        #endregion
                                    }
                                    else if (generated.Value is TextView)
                                    {
                                        // A text view whose Tag wraps a column recomputes its
                                        // value through the column's function or mapping, then
                                        // applies Style and after that RefStyle, so RefStyle wins.
                                        // In data tables a hidden column is hidden, and a visible
                                        // one may change width, which sets Refresh.
                                        var txt = generated.Value as TextView;
                                        if (txt.Tag != null)
                                        {
                                            var column = ((txt.Tag as JavaWrapper<ListViewExColumn>)).Item;
                                            string str = string.Empty;
                                            if (column.Function != null)
                                            {
                                                column.Function.Init(item);
                                                str = column.GetFormattedValue(column.Function.Value);
                                            }
                                            else
                                            {
                                                var obj = item[column.MappingName];
                                                str = column.GetFormattedValue(obj);
                                            }
                                            txt.Text = str;

                                            if (column.Style != null)
                                            {
                                                column.Style.Init(item);
                                                txt.ApplyStyle(column.Style);
                                            }
                                            if (column.RefStyle != null)
                                            {
                                                txt.ApplyStyle(column.RefStyle);
                                            }

                                            if (_listviewex.IsDataTable)
                                            {
                                                if (!(column.Visible))
                                                {
                                                    column.Hide();
                                                }
                                                else
                                                {
                                                    Refresh |= column.SetWidth(txt, str, false);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Views without a column Tag, such as the fallback
                                            // "code" label, read the item field named by their
                                            // dictionary key and show an empty string for null.
                                            txt.Text = string.Format("{0}", item[generated.Key] ?? string.Empty);
                                        }
                                    }
                                    else if (generated.Value is ImageViewEx)
                                    {
                                        // Images get the same value computation as text, with the
                                        // result turned into an absolute URL by Url. An empty
                                        // value gives a null URL.
                                        var img = generated.Value as ImageViewEx;
                                        if (img.Tag != null)
                                        {
                                            var column = ((img.Tag as JavaWrapper<ListViewExColumn>)).Item;
                                            string str = string.Empty;
                                            if (column.Function != null)
                                            {
                                                column.Function.Init(item);
                                                str = column.GetFormattedValue(column.Function.Value);
                                            }
                                            else
                                            {
                                                var obj = item[column.MappingName];
                                                str = column.GetFormattedValue(obj);
                                            }
                                            img.ImageUrl = Url(str);
                                            if (column.Style != null)
                                            {
                                                column.Style.Init(item);
                                                img.ApplyStyle(column.Style);
                                            }
                                            if (column.RefStyle != null)
                                            {
                                                img.ApplyStyle(column.RefStyle);
                                            }

                                            if (_listviewex.IsDataTable)
                                            {
                                                Refresh |= column.SetWidth(img);
                                            }
                                        }
                                        else
                                        {
                                            img.ImageUrl = Url(string.Format("{0}", item[generated.Key] ?? string.Empty));
                                        }
                                    }
                                    else if (generated.Value is RelativeLayout)
                                    {
                                        // Only avatars are registered as RelativeLayout. The Tag
                                        // chain leads to the text and image views that SetAvatar
                                        // refreshes.
                                        var RLT = (generated.Value as RelativeLayout);
                                        var TXT = ((RLT.Tag as JavaWrapper<TextView>)?.Item);
                                        var IMG = ((TXT.Tag as JavaWrapper<ImageViewEx>)?.Item);
                                        SetAvatar(item, TXT, IMG);
                                    }
                                    break;
                                }
                        }
                    }

                    // SET BOTTOM
                    if (_listviewex.MobileItemId == Convert.ToInt64(item.ID.GetHashCode()))
                    {
                        // The row whose ID hash matches MobileItemId, computed the same way as in
                        // GetItemId, is hidden. Every other row is made visible again, since a
                        // recycled view may have been hidden before.
                        convertView.Visibility = ViewStates.Invisible;
                    }
                    else
                    {
                        convertView.Visibility = ViewStates.Visible;
                    }

                    // The selected item is highlighted by reference equality, and other rows are
                    // reset to transparent.
                    if ((_listviewex.SelectedObject as DynamicObject) == item)
                    {
                        convertView.SetBackgroundColor(_selected);
                    }
                    else
                    {
                        convertView.SetBackgroundColor(Color.Transparent);
                    }
                }
                catch (Exception)
                {
                }

                return convertView;
            }
        }
        #endregion

        #region Auxiliary Adapter Methods

        #region Auxiliars funcs

        #region CreateColumnCell
        /// <summary>
        /// Computes the display string from the column's function or mapped field and wraps the
        /// view in a RelativeLayout cell. It registers the view under UniqueMapping with the column
        /// in its Tag, which is how recycling rebinds it. Unless the cell is last, a spacer of
        /// column.Padding dp follows.
        /// </summary>
        void CreateColumnCell(DynamicObject source, ListViewExColumn column, Dictionary<string, object> tag, LinearLayout cell_layout, bool isLast, View convertView)
        {
            string str = string.Empty;
            if (column.Function != null)
            {
                column.Function.Init(source);
                str = column.GetFormattedValue(column.Function.Value);
            }
            else
            {
                var value = source[column.MappingName];
                str = column.GetFormattedValue(value);
            }

            int padding = cell_layout.DipsToPixels(4);
            // Plain lists fill the width. Data tables use the column width plus 8dp, matching the
            // two 4dp margins, or zero for autosize columns, which SetWidth then enlarges.
            var cell = new RelativeLayout(this.Context) { LayoutParameters = new LinearLayout.LayoutParams(!_listviewex.IsDataTable ? MatchParent : (!column.AutoSize ? (int)column.Width + cell_layout.DipsToPixels(8) : 0), MatchParent) };
            cell_layout.AddView(cell);

            if (column.Type == jsonViewlistitem.EViewLIstItemType.image)
            {
                var img = new ImageViewEx(this.Context)
                {
                    LayoutParameters = new Android.Widget.RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, MatchParent) { LeftMargin = padding, RightMargin = padding },
                    ImageUrl = Url(str),
                };
                (img.LayoutParameters as Android.Widget.RelativeLayout.LayoutParams).AddRule(LayoutRules.CenterVertical);
                (img.LayoutParameters as Android.Widget.RelativeLayout.LayoutParams).AddRule(column.TextAlignment);
                cell.AddView(img);

                if (column.Style != null)
                {
                    column.Style.Init(source);
                    img.ApplyStyle(column.Style);
                }
                if (column.RefStyle != null)
                {
                    img.ApplyStyle(column.RefStyle);
                }

                // Autosize cells are collected in CellsContent and measured now, so a column can
                // size its cells to fit their content.
                if (_listviewex.IsDataTable && column.AutoSize)
                {
                    column.CellsContent.Add(cell);
                    column.SetWidth(img);
                }

                img.Tag = new JavaWrapper<ListViewExColumn>(column);
                tag.Add(column.UniqueMapping, img);
            }
            else
            {
                var txt = new TextView(this.Context)
                {
                    LayoutParameters = new Android.Widget.RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent) { LeftMargin = padding, RightMargin = padding },
                    Text = str,
                };
                (txt.LayoutParameters as Android.Widget.RelativeLayout.LayoutParams).AddRule(LayoutRules.CenterVertical);
                (txt.LayoutParameters as Android.Widget.RelativeLayout.LayoutParams).AddRule(column.TextAlignment);
                txt.SetTextSize(Android.Util.ComplexUnitType.Sp, 13);
                // Text is black at alpha 222 and single-line with an end ellipsis, so long values
                // never change the row height.
                txt.SetTextColor(new Color(0, 0, 0, 222));
                txt.SetSingleLine();
                txt.Ellipsize = Android.Text.TextUtils.TruncateAt.End;
                cell.AddView(txt);

                if (column.Style != null)
                {
                    column.Style.Init(source);
                    txt.ApplyStyle(column.Style);
                }
                if (column.RefStyle != null)
                {
                    txt.ApplyStyle(column.RefStyle);
                }

                if (_listviewex.IsDataTable && column.AutoSize)
                {
                    column.CellsContent.Add(cell);
                    // The final false argument is passed to SetWidth in the same way as when
                    // recycled rows are rebound.
                    column.SetWidth(txt, str, false);
                }

                txt.Tag = new JavaWrapper<ListViewExColumn>(column);
                tag.Add(column.UniqueMapping, txt);
            }

            if (!isLast)
            {
                var spacer = new LinearLayout(this.Context)
                {
                    LayoutParameters = new LinearLayout.LayoutParams(cell_layout.DipsToPixels(column.Padding), MatchParent),
                };
                cell_layout.AddView(spacer);
            }
        }

        /// <summary>
        /// A non-empty image field shows the image and hides the text. Otherwise the initials come
        /// from the text field, uppercased and sized by length: 18sp for one character, 15sp for
        /// two and 12sp for three. Longer text is cut to three characters, so "abcd" shows "ABC".
        /// With neither field set, both views are hidden.
        /// </summary>
        void SetAvatar(DynamicObject source, TextView text, ImageViewEx image)
        {
            string _image = null;
            string _text = null;

            // imagen
            if (!string.IsNullOrEmpty(_listviewex.AvatarImage))
            {
                _image = source[_listviewex.AvatarImage] as string;
            }

            if (string.IsNullOrEmpty(_image))
            {
                // iniciales
                if (!string.IsNullOrEmpty(_listviewex.AvatarText))
                {
                    _text = source[_listviewex.AvatarText]?.ToString();
                }

                if (string.IsNullOrEmpty(_text))
                {
                    if (text != null) { text.Visibility = ViewStates.Invisible; }
                    if (image != null) { image.Visibility = ViewStates.Invisible; }
                }
                else
                {
                    if (image != null) { image.Visibility = ViewStates.Invisible; }

                    if (text != null)
                    {
                        text.Visibility = ViewStates.Visible;
                        switch (_text.Length)
                        {
                            case 1:
                                text.SetTextSize(Android.Util.ComplexUnitType.Sp, 18);
                                break;
                            case 2:
                                text.SetTextSize(Android.Util.ComplexUnitType.Sp, 15);
                                break;
                            case 3:
                                text.SetTextSize(Android.Util.ComplexUnitType.Sp, 12);
                                break;
                            default:
                                {
                                    _text = _text.Substring(0, 3);
                                    text.SetTextSize(Android.Util.ComplexUnitType.Sp, 12);
                                    break;
                                }
                        }
                        text.Text = _text.ToUpper();
                    }
                }
            }
            else
            {
                // imagen
                if (text != null) { text.Visibility = ViewStates.Invisible; }

                if (image != null)
                {
                    image.Visibility = ViewStates.Visible;
                    image.ImageUrl = Url(_image);
                }
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// The order of these calls sets the column order, the first and last columns, and which
        /// cell gets no spacer.
        /// </summary>
        public void AddColumn(ListViewExColumn column)
        {
            Columns.Add(column);
        }

        /// <summary>
        /// The column's primitive picks the comparison type, defaulting to string. In-memory data
        /// is reordered and passed back through the ItemsSource setter. In virtualized mode the
        /// buffer is cleared and the first two pages are fetched again. LoadMore reads CurrentSort
        /// itself, so the order sent to the server comes from the list, not from the sort argument.
        /// </summary>
        public void Sort(ListViewSortColumnDescriptions sort, DynamicObject[] source = null)
        {
            //datatype porque la propiedad que contiene el dato puede llegar a tener nombre duplicado
            var datatype = jsonModelviewProp.EModelviewPropPrimitive.@string;
            var header = Columns.Find(i => i.MappingName == sort.ColumnName);
            if (header != null)
            {
                datatype = header.Primitive;
            }

            if (TotalRecord == -1)
            {
                #region In Memory Ordering
                if (source == null) { source = base.ItemsSource as DynamicObject[]; }
                if (sort.SortDirection == ListViewSortColumnDescriptions.EListSortDirection.Ascending)
                {
                    // Only decimal columns are converted, so they sort numerically. Other values
                    // are compared as they are stored. A null source sets ItemsSource to null.
                    this.ItemsSource = source?.OrderBy(i => ChangeType(i[sort.ColumnName], datatype)).ToArray();
                }
                else
                {
                    this.ItemsSource = source?.OrderByDescending(i => ChangeType(i[sort.ColumnName], datatype)).ToArray();
                }
                #endregion
            }
            else
            {
                #region Server ordering
                if ((base.ItemsSource as ConcurrentDictionary<int, DynamicObject>) is ConcurrentDictionary<int, DynamicObject> dic)
                {
                    // The reload runs only when the buffer holds a number of rows other than 100
                    // and the total is larger than one page. Otherwise nothing is fetched.
                    if (dic.Count != 100 && TotalRecord > PageSize)
                    {
                        // The old rows are kept until the reload finishes. They are disposed only
                        // after the list has scrolled to the top and been invalidated, so nothing
                        // being displayed is disposed early.
                        var items = dic.Values.ToArray();
                        dic.Clear();
                        // The task is not awaited, so Sort returns before the new order arrives.
                        LoadMore(0, PageSize + PageSize, TotalRecord, () =>
                        {
                            this._listviewex.ScrollTo(0, 0);
                            this.NotifyDataSetInvalidated();
                            foreach (var item in items) { item.Dispose(); }
                        });
                    }
                }
                #endregion
            }
        }

        public object ChangeType(object value, jsonModelviewProp.EModelviewPropPrimitive primitive)
        {
            if (primitive == jsonModelviewProp.EModelviewPropPrimitive.@decimal)
            {
                // Convert.ToDecimal turns null into 0 and throws for text it cannot parse.
                return Convert.ToDecimal(value);
            }
            return value;
        }

        #endregion

        #region Row state
        /// <summary>
        /// Shared by all buttons of one row. It holds the disabled-action prefix, the ok command
        /// saved for the default-action icon, and the adapter used by click handlers.
        /// </summary>
        private class RowState
        {
            public string prefix;
            public MenuItemEx select;
            public ListAdapterEx adapter;
        }

        private class ActionState
        {
            /// <summary>
            /// The debounce flag for one button. It is set on a tap and cleared by a delayed
            /// pool-thread task 200ms later.
            /// </summary>
            public bool click_action;
            public MenuItemEx menu;
            public RowState row;
        }

        private class SelectState
        {
            /// <summary>
            /// The debounce flag for the default-action icon, working like the one in ActionState.
            /// </summary>
            public bool click_action;
            public RowState row;
        }
        #endregion
    }
}
