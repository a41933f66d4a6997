/*
 * Builds an Android list component from a JSON list description. Init chooses where the list goes:
 * a plain parent, the contents group of an IContents wrapper, a viewport entry from a format
 * dictionary, or an expansion panel. It stacks a RelativeLayout, a CoordinatorLayout and a
 * vertical LinearLayout, then places a ListViewEx inside, optionally wrapped in a swipe-to-refresh
 * layout and, on non-phone devices, under a data-table header row. InitHeader turns the
 * description's items into adapter columns through AddColumn and header cells through
 * CreateHeaderCell, binding titles and visibility to the current record when they are filters or
 * references. Actions become either header buttons (InitAlternativeHeaders) for inset single lists
 * or a floating button or sheet menu (InitFab) for non-inset lists. The static fields hold the
 * fragment from the latest Init call, and every handler that reaches the view model reads them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Support.Design.Widget;
using Android.Support.V4.Content;
using Android.Support.V4.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Object = Java.Lang.Object;
using Plugin.DeviceInfo;
using Plugin.DeviceInfo.Abstractions;
using Syvatec.Core;
using Syvatec.Core.Filters;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Rest.Objects;
using Syvatec.Core.ViewModels;
using Syvatec.Droid.Adapter;
using Syvatec.Droid.Fragments;
using Syvatec.Droid.Interfaces;
using Syvatec.Droid.Listeners;
using Syvatec.Droid.MaterialDesign;
using Syvatec.Droid.MaterialDesign.ExpansionPanel;
using Syvatec.Droid.Utils;


namespace Syvatec.Droid.Components
{
    /// <summary>
    /// Static helper with no instance state: everything a call needs is passed in or read from the
    /// static fields, which each Init call overwrites.
    /// </summary>
    public class InternalListView
    {
        /// <summary>
        /// Set by each Init call. Click, refresh and sheet lambdas read this static field when they
        /// fire rather than when they are created, so after a second Init even handlers built for
        /// an earlier list act on the newest fragment.
        /// </summary>
        private static DynamicFragment _dynamicView;
        private static ISyvatecService _syvatecService;

        /// <summary>
        /// Visible height of the fragment minus 88 dp, converted with the scroll view's density.
        /// For example, a visible height of 1200 px on a density-2 screen gives 1200 - 176 = 1024
        /// px. Init must run first, because _dynamicView is null until then.
        /// </summary>
        public static int Height => 
            _dynamicView.GetVisibleHeight() - _dynamicView._scrollview.DipsToPixels(88);

        /// <summary>
        /// Builds the view tree for one list and returns the ListViewEx through listView and the
        /// vertical column it sits in through root. The order matters: the adapter must exist
        /// before InitHeader adds columns to it, and the list must exist before it is put in the
        /// refresh layout, data table or root.
        /// </summary>
        public static void Init(jsonObjectList.EObjectSelectorType type, jsonObjectList listview, DynamicFragment dynamicView, object parent, object format, Activity activity, ISyvatecService syvatecService, out View listView, out LinearLayout root)
        {
            // Stays null when parent is not a ViewGroup. It is only used when no format viewport
            // is supplied.
            var parentViewGroup = parent as ViewGroup;
            var isInset = false;

            // An IContents parent redirects children into its Contents group, and the list then
            // counts as inset. The inset flag later decides between header buttons and a floating
            // button.
            var inset = parent as IContents;
            if (inset != null)
            {
                isInset = true;
                parentViewGroup = inset.Contents;
            }

            // When format is a dictionary, the container is added to the view of the entry keyed
            // by listview.formatref instead of to the parent. A missing key throws
            // KeyNotFoundException.
            var formatVieport = format as Dictionary<string, jsonViewformatdevice.ObjectLayout>;
            _dynamicView = dynamicView;
            _syvatecService = syvatecService;

            ExpansionPanelView panelView = null;
            // Multiple lists always count as inset. Their panel is looked for as the fourth
            // ancestor of parent: three Parent hops, a cast to ViewGroup, then one more Parent
            // that must be an ExpansionPanel, otherwise panelView stays null.
            if (type == jsonObjectList.EObjectSelectorType.Multiple)
            {
                panelView = (((ViewGroup)((ViewGroup)parent).Parent.Parent.Parent).Parent as ExpansionPanel)?.View;
                isInset = true;
            }
            else
            {
                if (isInset)
                {
                    // For Single and Dialog lists inside an inset, the parent itself may be the
                    // panel view. Both it and its parent panel are then allowed to go full screen.
                    panelView = parent as ExpansionPanelView;
                    if (panelView != null)
                    {
                        if (panelView.ParentPanel != null)
                        {
                            ((panelView.ParentPanel as ExpansionPanelView)).AllowFullScreen = true;
                        }
                        panelView.AllowFullScreen = true;
                    }
                }
            }
            // The container fills whatever host was chosen. The CoordinatorLayout inside it later
            // also receives the floating button layer from InitFab for single-action lists.
            var container = new RelativeLayout(SyvatecActivity.Activity)
            {
                LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
            };

            if (formatVieport == null)
            {
                parentViewGroup.AddView(container);
            }
            else
            {
                (formatVieport[listview.formatref].View as ViewGroup).AddView(container);
            }

            var layout = new CoordinatorLayout(SyvatecActivity.Activity)
            {
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent),
            };
            container.AddView(layout);
            root = new LinearLayout(SyvatecActivity.Activity)
            {
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent),
                Orientation = Orientation.Vertical,
            };
            layout.AddView(root);

            // Regular actions exclude both floating-button sources. An action is kept when it has
            // no visible setting, or when its visible filter, evaluated against the current
            // record, yields true. An action whose filter evaluates to false or null is dropped.
            var list = listview.actions.OfType<jsonComponent_Command>().Where(i => i.source != jsonComponent_Command.EActionLinkSource.DYNAMIC_FAB && i.source != jsonComponent_Command.EActionLinkSource.DYNAMIC_CARDFAB && (i.visible == null || (bool?) new SyvatecFilter<bool>(i.visible.ToString(), syvatecService.ActiveFunction.ViewModel.Current.Value)?.Value == true)).ToList();
            // Card actions use the same visibility rule. Having at least one of them turns on
            // multi-selection for the list.
            var cardFab = listview.actions.OfType<jsonComponent_Command>().Where(i => i.source == jsonComponent_Command.EActionLinkSource.DYNAMIC_CARDFAB && (i.visible == null || (bool?) new SyvatecFilter<bool>(i.visible.ToString(), syvatecService.ActiveFunction.ViewModel.Current.Value)?.Value == true)).ToList();

            var cardFabEnabled = cardFab.Count > 0;

            // The button bar is only for inset Single lists, and only when enabled is unset, a
            // filter, a reference or literally true, so a literal false suppresses it.
            if (type == jsonObjectList.EObjectSelectorType.Single && isInset)
            {
                if (listview.enabled == null || listview.enabled.IsFilter || listview.enabled.IsReference || listview.enabled.IsTrue)
                    InitAlternativeHeaders(root, list);
            }

            LinearLayout datatable = null;
            LinearLayout datatableheader = null;

            // Every idiom other than phone gets the tabular layout with a header row. On phones
            // datatable and datatableheader stay null, and InitHeader then builds columns without
            // header cells.
            bool isDataTable = CrossDeviceInfo.Current.Idiom != Idiom.Phone;

            if (isDataTable)
            {
                // Tabular layout inside root: a 56 dp header row, a 1 px divider in black at alpha
                // 96, then a body of height 0 with weight 1 that takes the remaining height.
                datatableheader = new LinearLayout(SyvatecActivity.Activity)
                {
                    LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, root.DipsToPixels(56))
                };
                root.AddView(datatableheader);
                var view = new View(SyvatecActivity.Activity)
                {
                    LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, 1),
                };
                view.SetBackgroundColor(new Color(0, 0, 0, 96));
                root.AddView(view);
                datatable = new LinearLayout(SyvatecActivity.Activity)
                {
                    LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, 0, 1)
                };
                root.AddView(datatable);
            }

            // The first action with the refresh icon enables pull-to-refresh. It stays in list, so
            // it can still appear as a header button or floating action.
            var action = list.FirstOrDefault(i => i.icontype == jsonComponent_Command.EActionLinkIconType.migrated_refresh);

            SwipeRefreshLayout refresh = null;
            if (action != null)
            {
                // The refresh layout goes into the data-table body when there is one, otherwise
                // straight into root. The list is added to it further down.
                refresh = new SwipeRefreshLayout(SyvatecActivity.Activity)
                {
                    LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
                };
                refresh.SetColorSchemeResources(Android.Resource.Color.HoloBlueBright, Android.Resource.Color.HoloGreenLight, Android.Resource.Color.HoloOrangeLight, Android.Resource.Color.HoloRedLight);
                if (datatable != null)
                {
                    datatable.AddView(refresh);
                }
                else
                {
                    root.AddView(refresh);
                }
            }

            // Draggable needs a writable fragment (read through ComponentBase._dynamicView) and
            // either a Multiple list or an inset Single list. Checkable covers Dialog and
            // Multiple. Only Multiple lists take their items from outside. Warnings are allowed
            // only for inset Single lists.
            var listViewEx = new ListViewEx(SyvatecActivity.Activity, listview)
            {
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent),
                Draggable = !ComponentBase._dynamicView.IsReadOnly && (type == jsonObjectList.EObjectSelectorType.Multiple || (isInset && type == jsonObjectList.EObjectSelectorType.Single)),
                Checkable = type == jsonObjectList.EObjectSelectorType.Dialog || type == jsonObjectList.EObjectSelectorType.Multiple,
                ExternalItemsSource = type == jsonObjectList.EObjectSelectorType.Multiple,
                AvatarText = listview.avatartext,
                AvatarImage = listview.avatarimage,
                IsDataTable = isDataTable,
                AllowWarning = isInset && type == jsonObjectList.EObjectSelectorType.Single,
                AllowMultiSelection = cardFabEnabled,
                ListType = type
            };
            // The adapter must be set before InitHeader, which casts Adapter to ListAdapterEx and
            // adds columns to it.
            listViewEx.Adapter = new ListAdapterEx(type, listViewEx, _dynamicView, ComponentBase._bindingContext);
            // Item clicks run the adapter's default action through the view model's ActionCommand.
            // Without a default action no ItemClick command is set. The lambda re-reads Adapter
            // when it is clicked, so it uses whatever adapter is set at that time.
            if (listViewEx.Adapter as ListAdapterEx != null && ((ListAdapterEx)listViewEx.Adapter).DefaultAction != null)
            {
                listViewEx.ItemClick = new InlineCommand(() => _dynamicView.ViewModel.ActionCommand.Execute(((ListAdapterEx) listViewEx.Adapter).DefaultAction));
            }
            // Card actions become the actions offered while several items are selected.
            if (cardFab.Count > 0)
                listViewEx.MultiSelectionActions = cardFab.ToArray();
            // Runs after Checkable and AllowMultiSelection are set, because InitHeader reads both
            // to decide between a check-all box and a plain spacer.
            InitHeader(type, listview, listViewEx, datatableheader);
            // List and panel reference each other. Secondary text and the enabled state are passed
            // as callbacks, so the panel evaluates them whenever it asks rather than once here.
            if (panelView != null)
            {
                listViewEx.Panel = panelView;
                panelView.List = listViewEx;
                panelView.SetAutoSize();
                panelView.SetSecondaryText = ()=> listViewEx.SecondaryText;
                panelView.SetSecondaryEnabled = () => listview.enabled == null || (listview.enabled.IsFilter || listview.enabled.IsReference || listview.enabled.IsTrue);
            }

            listView = listViewEx;
            // Created even without a refresh layout, in which case refresh is null. InitFab
            // registers floating buttons with it so they can be hidden during a refresh.
            var touchListener = new SwipeDismissListViewTouchListener(listView as ListViewEx, refresh);
            // Guard captured by the refresh callback to ignore refresh gestures that come within
            // about 200 ms of the previous one.
            bool click_action = false;

            if (refresh != null)
            {
                // With pull-to-refresh the list lives inside the refresh layout. Otherwise it goes
                // into the data-table body, or into root on phones.
                refresh.AddView(listView);
                refresh.SetOnRefreshListener(new OnRefreshListener()
                {
                    OnRefreshListenerAction = () =>
                    {
                        // The floating buttons are hidden as soon as a refresh starts, even when
                        // the guard then returns early. They are shown again in the posted block
                        // below.
                        touchListener.SetFloatingActionButtonVisibility(ViewStates.Invisible);
                        // Example: a refresh at 0 ms sets the flag, and a second one at 100 ms
                        // returns here. The delayed task clears the flag at about 200 ms on the
                        // thread pool, so a gesture after that runs the action again.
                        if (click_action) return;
                        click_action = true;
                        Task.Run(()=>Task
                            .Delay(200)
                            .ContinueWith(e => click_action = false));
                        try
                        {
                            // The refresh action runs synchronously inside the callback. The
                            // finally block runs whether it completes or throws, so the spinner
                            // always stops.
                            _dynamicView.DoAction(action);
                        }
                        catch (System.Exception)
                        {
                        }
                        finally
                        {
                            // Post queues the reset on the refresh view's UI thread, which turns
                            // off the spinner and shows the floating buttons again.
                            refresh.Post(()=>
                            {
                                refresh.Refreshing = false;
                                touchListener.SetFloatingActionButtonVisibility(ViewStates.Visible);
                            });
                        }
                    }
                });
            }
            else if (datatable != null)
            {
                datatable.AddView(listView);
            }
            else
            {
                root.AddView(listView);
            }
            // Only non-inset lists get a floating button or sheet menu. Multiple lists are always
            // inset, so they never get one here.
            if (!isInset)
                InitFab(layout, touchListener, list);
        }
        
        /// <summary>
        /// Builds adapter columns from the description's items and, when header is not null, the
        /// header row. The row is laid out left to right: a check-all box or spacer, a warning
        /// spacer, fixed cells, a horizontal scroller holding the other cells, a floating-action
        /// spacer, and a drag or trailing spacer.
        /// </summary>
        private static void InitHeader(jsonObjectList.EObjectSelectorType type, jsonObjectList listview, ListViewEx listViewEx, LinearLayout header)
        {
            var adapter = listViewEx.Adapter as ListAdapterEx;
            // The adapter keeps the header even when it is null, which is the phone layout.
            adapter.Header = header;
            jsonViewlistitem sequence = null;
            // An item bound to "sequence" is held back and only becomes a column when nothing else
            // was added. For example, [sequence, name] gives just name, while [sequence] alone, or
            // [sequence, a hidden item], gives the sequence column.
            if (listview.viewlistitems != null)
            {
                foreach (var item in listview.viewlistitems)
                {
                    //sequence
                    if (item.BindingSource == "sequence")
                    {
                        sequence = item;
                        continue;
                    }
                    AddColumn(listview, listViewEx, adapter, item);
                }
            }

            if (adapter.Columns.Count == 0 && sequence!=null)
                AddColumn(listview, listViewEx, adapter, sequence);

            // When the description names no avatar image, the first avatar-type column's mapping
            // name is used. It stays null if there is no such column.
            if (string.IsNullOrEmpty(listViewEx.AvatarImage))
                listViewEx.AvatarImage = adapter.Columns.Where(i=>i.Type == jsonViewlistitem.EViewLIstItemType.avatar).FirstOrDefault()?.MappingName;
            
            if (header == null) 
                return;

            // A tri-state check-all box is created for checkable lists and for multi-selection
            // lists. For multi-selection it starts Gone. It is enabled unless the list's enabled
            // setting is a literal false.
            if (listViewEx.Checkable || listViewEx.AllowMultiSelection)
            {
                listViewEx.HeaderCheckAll = new CheckBoxTriStates(SyvatecActivity.Activity)
                {
                    LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent)
                    {
                        LeftMargin = header.DipsToPixels(24),
                        RightMargin = header.DipsToPixels(20)
                    },
                    Gravity = GravityFlags.CenterVertical,
                    Checked = false,
                    Enabled = listViewEx.ObjectList.enabled == null || (listViewEx.ObjectList.enabled.IsFilter || listViewEx.ObjectList.enabled.IsReference || !listViewEx.ObjectList.enabled.IsFalse),
                    Alpha = 0.54f,
                    Visibility = listViewEx.AllowMultiSelection ? ViewStates.Gone : ViewStates.Visible
                };
                listViewEx.HeaderCheckAll.Click += (sender, e) =>
                {
                    // DisableEvent is raised while every item's _ischecked flag is set in
                    // parallel, and lowered in finally even if a cast or item write throws. The
                    // selection is then refreshed once. ItemsSource must be an
                    // IList<DynamicObject> for the cast to succeed.
                    DynamicController.DisableEvent = true;
                    try
                    {
                        if (listViewEx.HeaderCheckAll.Checked)
                        {
                            Parallel.ForEach((IList<DynamicObject>)listViewEx.ItemsSource, (item) => {
                                item["_ischecked"] = true;
                            });
                        }
                        if (!listViewEx.HeaderCheckAll.Checked)
                        {
                            Parallel.ForEach((IList<DynamicObject>)listViewEx.ItemsSource, (item) => {
                                item["_ischecked"] = false;
                            });
                        }
                    }
                    finally
                    {
                        DynamicController.DisableEvent = false;
                    }
                    listViewEx.RefreshSelectedObjects(true);
                };
                header.AddView(listViewEx.HeaderCheckAll);
            }
            else
            {
                // Without a check box, a 20 dp spacer takes its place at the start of the header
                // row.
                var space = new LinearLayout(SyvatecActivity.Activity)
                    {
                        LayoutParameters = new LinearLayout.LayoutParams(
                            header.DipsToPixels(20),
                            ViewGroup.LayoutParams.MatchParent)
                    };
                header.AddView(space);
            }

            // Lists that allow warnings reserve an 18 dp slot with 4 dp and 20 dp margins in the
            // header.
            if (listViewEx.AllowWarning)
            {
                var avatarHeder = new LinearLayout(SyvatecActivity.Activity)
                {
                    LayoutParameters = new LinearLayout.LayoutParams(
                        header.DipsToPixels(18),
                        ViewGroup.LayoutParams.MatchParent)
                    {
                        LeftMargin = header.DipsToPixels(4),
                        RightMargin = header.DipsToPixels(20)
                    }
                };
                header.AddView(avatarHeder);
            }

            // Last throws InvalidOperationException when no column was added, for example when
            // every item is hidden by a literal false.
            var first = adapter.Columns.First();
            var last = adapter.Columns.Last();
            
            // Locked columns are added straight to the header, outside the horizontal scroller, so
            // they stay in place while the other headers scroll.
            foreach (var column in adapter.Columns.Where(i => i.Fixed))
            {
                CreateHeaderCell(column, listViewEx, header, column == last);
            }

            // The scroller takes the remaining width through weight 1. It is registered first in
            // adapter.Scrolls. On API 23 and later, its scroll position is copied to every
            // scroller registered after it, which keeps those in line with the header.
            var pad_scroll = new HorizontalScrollView(SyvatecActivity.Activity)
            {
                LayoutParameters = new LinearLayout.LayoutParams(0, ViewGroup.LayoutParams.MatchParent, 1),
                VerticalScrollBarEnabled = false,
                HorizontalScrollBarEnabled = false
            };
            pad_scroll.Touch += (sender, e) =>
                                {
                                };
            adapter.Scrolls.Add(pad_scroll);
            #region Version
            // SetOnScrollChangeListener exists only from API 23. On older versions no syncing is
            // set up here.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                pad_scroll.SetOnScrollChangeListener(new ViewOnScrollChangeListener()
                                                         {
                        OnScrollChangeAction = (v, scrollX, scrollY, oldScrollX, oldScrollY) =>
                        { foreach (var view in adapter.Scrolls.Skip(1)) { view.ScrollX = scrollX; } }
                    });
            }
            #endregion
            header.AddView(pad_scroll);

            var holderHeader = new LinearLayout(SyvatecActivity.Activity)
            {
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent)
            };
            pad_scroll.AddView(holderHeader);

            // Non-locked columns go into the wrap-content holder inside the scroller, so they can
            // extend past the screen width.
            foreach (var column in adapter.Columns.Where(i => !i.Fixed))
            {
                CreateHeaderCell(column, listViewEx, holderHeader, column == last);
            }

            // Floating-action and card actions only decide how wide a spacer to reserve in the
            // header. When the list is literally disabled, only actions with the information icon
            // count.
            var actions = listview.actions.OfType<jsonComponent_Command>().Where(i => i.source == jsonComponent_Command.EActionLinkSource.DYNAMIC_FAB || i.source == jsonComponent_Command.EActionLinkSource.DYNAMIC_CARDFAB).ToList();
            if (listview.enabled != null && !listview.enabled.IsFilter && !listview.enabled.IsReference && listview.enabled.IsFalse)
            {
                actions = actions.Where(i => i.icontype == jsonComponent_Command.EActionLinkIconType.migrated_information).ToList();
            }

            #region Add FAB Menu Space in Header
            // 42 dp per action, capped at three. For example, five actions reserve 126 dp and one
            // action reserves 42 dp.
            if (actions.Count > 0)
            {
                var header_fab = new LinearLayout(SyvatecActivity.Activity)
                {
                    LayoutParameters = new LinearLayout.LayoutParams(header.DipsToPixels(42*System.Math.Min(3, actions.Count)), ViewGroup.LayoutParams.MatchParent)
                };
                header.AddView(header_fab);
            }
            #endregion

            // A draggable, not literally disabled list reserves 66 dp at the end and returns. In
            // every other case the block below adds a 24 dp trailing spacer instead.
            if (listViewEx.Draggable)
            {
                if (listViewEx.ObjectList.enabled == null || listViewEx.ObjectList.enabled.IsFilter || listViewEx.ObjectList.enabled.IsReference || !listViewEx.ObjectList.enabled.IsFalse)
                {
                    var drag_holder = new LinearLayout(SyvatecActivity.Activity)
                    {
                        LayoutParameters = new LinearLayout.LayoutParams(header.DipsToPixels(66), ViewGroup.LayoutParams.MatchParent)
                    };
                    header.AddView(drag_holder);
                    return;
                }
            }
            {
                var space = new LinearLayout(SyvatecActivity.Activity)
                {
                    LayoutParameters = new LinearLayout.LayoutParams(header.DipsToPixels(24), ViewGroup.LayoutParams.MatchParent)
                };
                header.AddView(space);
            }
        }

        /// <summary>
        /// Adds one adapter column for an item unless its visibility is a literal false. It then
        /// sets up the column's header text and visibility, each either as a fixed value or bound
        /// to a value on the current record.
        /// </summary>
        private static void AddColumn(jsonObjectList listview, ListViewEx listViewEx, ListAdapterEx adapter, jsonViewlistitem item)
        {
            // A literal false leaves the item out of the adapter entirely. A filter or reference
            // visibility still adds the column and binds its Visible property further down.
            if (item.visible == null || item.visible.IsEmpty || !item.visible.IsFalse)
            {
                var width = 0;
                // An empty width or "0" means auto-size. Any other value must parse as an integer,
                // otherwise Convert.ToInt32 throws FormatException.
                if (!string.IsNullOrEmpty(item.width) && item.width != @"0")
                {
                    width = Convert.ToInt32(item.width);
                }
                // Every occurrence of "childid." is removed, so "childid.name" maps to "name".
                var mapping = item.BindingSource.Replace("childid.", string.Empty);

                string unique_mapping = mapping;
                // Makes the key unique within the adapter by adding a counter. Three items bound
                // to "price" get "price", "price:1" and "price:2", because the loop keeps counting
                // until the candidate is unused.
                var i = 0;
                while (adapter.Columns.Where(i2=>i2.UniqueMapping == unique_mapping).Count() > 0)
                    unique_mapping = $"{mapping}:{++i}";

                // Style and Function are cloned against the current record only when they are
                // filters, otherwise they are null. Header alignment, a 12 sp header size and
                // left-aligned cells are the same for every column.
                var column = new ListViewExColumn
                {
                    UniqueMapping = unique_mapping,
                    TextAlignment = LayoutRules.AlignParentLeft,
                    HeaderTextAlignment = GravityFlags.CenterVertical,
                    HeaderCellTextSize = 12,
                    MappingName = mapping,
                    AutoSize = width == 0,
                    Width = width,
                    Sortable = item.sortable,
                    Fixed = item.locked,
                    Style = item.style != null && item.style.IsFilter ? SyvatecFilter<string>.Clone(item.style, _dynamicView.ViewModel.Current.Value) : null,
                    Function = item.function != null && item.function.IsFilter ? SyvatecFilter<string>.Clone(item.function, _dynamicView.ViewModel.Current.Value) : null,
                    Type = item.type,
                    IsDataTable = listViewEx.IsDataTable
                };
                adapter.AddColumn(column);
                // A missing or empty title falls back to the item's name.
                if (item.title != null && !item.title.IsEmpty)
                {
                    switch (item.title.Type)
                    {
                        // A filter-type title is cloned into the record under "<list>_<item>_text"
                        // and bound to it, so the header follows later changes to that value.
                        case SyvatecFilter.ESyvatecFilterType.filter:
                            var title = string.Format("{0}_{1}_text", listview.BindingSource, item.BindingSource);
                            _dynamicView.ViewModel.Current.Value[title] = SyvatecFilter<string>.Clone(item.title, _dynamicView.ViewModel.Current.Value);
                            _dynamicView.ViewModel.Current.AddBind(title, column, EBindingProperties.HeaderText);
                            column.DirectBind(EBindingProperties.HeaderText, _dynamicView.ViewModel.Current.Value[title]);
                            break;
                        // A reference-type title is stored with a one-character prefix. The prefix
                        // is dropped to get the record key the header binds to.
                        case SyvatecFilter.ESyvatecFilterType.reference:
                            var title2 = item.title.Value.ToString().Substring(1);
                            _dynamicView.ViewModel.Current.AddBind(title2, column, EBindingProperties.HeaderText);
                            column.DirectBind(EBindingProperties.HeaderText, _dynamicView.ViewModel.Current.Value[title2]);
                            break;
                        default:
                            // A literal title is cast to string, which throws InvalidCastException
                            // if the value holds another type.
                            column.HeaderText = (string)item.title.Value;
                            break;
                    }
                }
                else
                {
                    column.HeaderText = item.name;
                }

                // Visibility is handled like the title. For example, list "orders" and item
                // "total" store a filter clone under "orders_total_visible" and bind Visible to
                // it, while a reference drops its first character to get the key.
                if (item.visible != null && !item.visible.IsEmpty)
                {
                    switch (item.visible.Type)
                    {
                        case SyvatecFilter.ESyvatecFilterType.filter:
                            var visible = string.Format("{0}_{1}_visible", listview.BindingSource, item.BindingSource);
                            _dynamicView.ViewModel.Current.Value[visible] = SyvatecFilter<bool>.Clone(item.visible, _dynamicView.ViewModel.Current.Value);
                            _dynamicView.ViewModel.Current.AddBind(visible, column, EBindingProperties.Visible);
                            column.DirectBind(EBindingProperties.Visible, _dynamicView.ViewModel.Current.Value[visible]);
                            break;
                        case SyvatecFilter.ESyvatecFilterType.reference:
                            var visible2 = item.visible.Value.ToString().Substring(1);
                            _dynamicView.ViewModel.Current.AddBind(visible2, column, EBindingProperties.Visible);
                            column.DirectBind(EBindingProperties.Visible, _dynamicView.ViewModel.Current.Value[visible2]);
                            break;
                        default:
                            // A literal visibility that got past the IsFalse check above is
                            // converted with Convert.ToBoolean.
                            column.Visible = Convert.ToBoolean(item.visible.Value);
                            break;
                    }
                }
                else
                {
                    // Columns without a visibility setting are always shown.
                    column.Visible = true;
                }
            }
        }

        /// <summary>
        /// Adds one header cell for a column to the given row: a clickable horizontal box holding
        /// optional sort arrows and a single-line label. The box has a fixed width, or starts at 0
        /// and is sized by SetWidth for auto-size columns. A padding spacer follows unless the
        /// column is the last one.
        /// </summary>
        private static void CreateHeaderCell(ListViewExColumn column, ListViewEx listViewEx, LinearLayout cell_layout, bool isLast)
        {
            var t = column.HeaderText;
            var innerCell = new LinearLayout(SyvatecActivity.Activity)
            {
                LayoutParameters = new LinearLayout.LayoutParams(!column.AutoSize ? (int)column.Width : 0, ViewGroup.LayoutParams.MatchParent) { Gravity = GravityFlags.Left | GravityFlags.CenterVertical },
                Orientation = Orientation.Horizontal,
                Clickable = true
            };
            cell_layout.AddView(innerCell);
            // The column keeps its header box so it can resize or restyle it later.
            column.HeaderLayout = innerCell;
            
            // 16 dp in pixels sets the arrow icon size, and a quarter of it is the gap after each
            // arrow. For example, density 2 gives 32 px icons with an 8 px gap.
            var textSize = cell_layout.DipsToPixels(16);

            ImageView headerSortButtonUp = null;
            ImageView headerSortButtonDown = null;
            if (column.Sortable)
            {
                var headerButtonUp = new ImageView(SyvatecActivity.Activity);
                LinearLayout.LayoutParams params1 = new LinearLayout.LayoutParams(textSize, textSize)
                {
                    RightMargin = textSize / 4,
                    Gravity = GravityFlags.CenterVertical
                };
                headerButtonUp.LayoutParameters = (params1);
                headerButtonUp.FocusableInTouchMode = (false);
                headerButtonUp.Focusable = (false);
                headerButtonUp.Clickable = (false);
                headerSortButtonUp = headerButtonUp;
                headerSortButtonUp.SetImageResource(Resource.Drawable.sort_up);
                // Both arrows start hidden. They are passed to the HeaderView registered below
                // when the column is sortable.
                headerSortButtonUp.Visibility = (ViewStates.Gone);
                innerCell.AddView(headerSortButtonUp);
                
                var headerButtonDown = new ImageView(SyvatecActivity.Activity);
                LinearLayout.LayoutParams params2 = new LinearLayout.LayoutParams(textSize, textSize)
                {
                    RightMargin = textSize / 4,
                    Gravity = GravityFlags.CenterVertical
                };
                headerButtonDown.LayoutParameters = (params2);
                headerButtonDown.FocusableInTouchMode = (false);
                headerButtonDown.Focusable = (false);
                headerButtonDown.Clickable = (false);
                headerSortButtonDown = headerButtonDown;
                headerSortButtonDown.SetImageResource(Resource.Drawable.sort_down);
                headerSortButtonDown.Visibility = (ViewStates.Gone);
                innerCell.AddView(headerSortButtonDown);
            }

            var headerTextView = new TextView(SyvatecActivity.Activity);


            LinearLayout.LayoutParams params0 = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
            {
                LeftMargin = cell_layout.DipsToPixels(4),
                RightMargin = cell_layout.DipsToPixels(4),
                Gravity = GravityFlags.CenterVertical
            };
            headerTextView.LayoutParameters = (params0);
            headerTextView.Text = t;
            headerTextView.FocusableInTouchMode = (false);
            headerTextView.Focusable = (false);
            headerTextView.Clickable = (false);
            // The label is 12 sp, black at alpha 138, on one line with an ellipsis at the end when
            // it does not fit.
            headerTextView.SetTextSize(Android.Util.ComplexUnitType.Sp, 12);
            headerTextView.SetTextColor(new Android.Graphics.Color(0, 0, 0, 138));
            headerTextView.SetSingleLine();
            headerTextView.Ellipsize = Android.Text.TextUtils.TruncateAt.End;
            innerCell.AddView(headerTextView);
            column.HeaderTextView = headerTextView;

            if (column.Sortable)
            {
                // Sorting is keyed by UniqueMapping, so two columns bound to the same field sort
                // separately. Headers.Add would throw on a repeated key, which the counter in
                // AddColumn prevents within one adapter.
                innerCell.Click += (sender, e) => { listViewEx.Sort(column.UniqueMapping); };
                listViewEx.Headers.Add(column.UniqueMapping, new ListViewEx.HeaderView(listViewEx, headerTextView, headerSortButtonUp, headerSortButtonDown));
            }
            // Auto-size columns wrap themselves in the label's Tag, list the header box among
            // their content cells, and get a width computed from the title text, allowing room for
            // arrows when the column is sortable.
            if (column.AutoSize)
            {
                headerTextView.Tag = new JavaWrapper<ListViewExColumn>(column);
                column.CellsContent.Add(innerCell);
                column.SetWidth(headerTextView, t, column.Sortable);
            }

            // isLast compares against the last column overall. Because fixed and scrolling columns
            // are placed in separate rows, the last fixed column still gets a spacer unless it is
            // also the overall last column.
            if (!isLast)
            {
                var padding = new LinearLayout(SyvatecActivity.Activity)
                {
                    LayoutParameters = new LinearLayout.LayoutParams(cell_layout.DipsToPixels(column.Padding),
                                                                     ViewGroup.LayoutParams.MatchParent)
                };
                cell_layout.AddView(padding);
                column.RightPadding = padding;
            }
        }

        /// <summary>
        /// For inset single lists, adds a 64 dp bar of borderless accent-coloured buttons above the
        /// list, followed by a 1 px divider. Nothing is added when there are no actions.
        /// </summary>
        private static void InitAlternativeHeaders(LinearLayout root, List<jsonComponent_Command> list)
        {
            if (list.Count > 0)
            {
                var alternative_header = new LinearLayout(SyvatecActivity.Activity)
                {
                    LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, root.DipsToPixels(64))
                };
                root.AddView(alternative_header);
                var view = new View(SyvatecActivity.Activity)
                {
                    LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, 1),
                };
                view.SetBackgroundColor(new Color(0, 0, 0, 96));
                root.AddView(view);

                var view_header = new LinearLayout(SyvatecActivity.Activity)
                {
                    LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
                    {
                        Gravity = GravityFlags.CenterVertical
                    },
                    Orientation = Orientation.Horizontal
                };
                alternative_header.AddView(view_header);

                // A lone action gets one button with its title, whatever its icon type.
                if (list.Count == 1)
                {
                    var action = new Button(SyvatecActivity.Activity, null, Android.Resource.Attribute.BorderlessButtonStyle)
                    {
                        LayoutParameters = new LinearLayout.LayoutParams(
                            ViewGroup.LayoutParams.WrapContent, 
                            ViewGroup.LayoutParams.MatchParent)
                        {
                            Gravity = GravityFlags.CenterVertical
                        },
                        Text = list.First().title.ToString(),
                    };
                    action.SetTextColor(new Color(ContextCompat
                        .GetColor(SyvatecActivity.Activity, Resource.Color.colorAccent)));
                    action.Click += (sender, e) =>
                    {
                        _dynamicView.DoAction(list.First());
                    };
                    view_header.AddView(action);
                }
                else
                {
                    // The plus-components action is removed from the list Init passed in and is
                    // given the first button. Init's later search of that list looks for the
                    // refresh icon, which is a different icon type.
                    var new_command = list.Where(i => i.icontype == jsonComponent_Command.EActionLinkIconType.migrated_plus_components).FirstOrDefault();
                    if (new_command != null)
                    {
                        list.Remove(new_command);
                    }

                    if (new_command != null)
                    {
                        var action = new Button(SyvatecActivity.Activity, null, Android.Resource.Attribute.BorderlessButtonStyle)
                        {
                            LayoutParameters = new LinearLayout.LayoutParams(
                                ViewGroup.LayoutParams.WrapContent,
                                ViewGroup.LayoutParams.MatchParent)
                            {
                                Gravity = GravityFlags.CenterVertical
                            },
                            Text = new_command.title.ToString(),
                        };
                        action.SetTextColor(new Color(ContextCompat
                            .GetColor(SyvatecActivity.Activity, Resource.Color.colorAccent)));
                        action.Click += (sender, e) =>
                        {
                            _dynamicView.DoAction(new_command);
                        };
                        view_header.AddView(action);
                    }


                    foreach (var item in list)
                    {
                        if (new_command != null)
                        {
                            var action = new Button(SyvatecActivity.Activity, null, Android.Resource.Attribute.BorderlessButtonStyle)
                            {
                                LayoutParameters = new LinearLayout.LayoutParams(
                                    ViewGroup.LayoutParams.WrapContent,
                                    ViewGroup.LayoutParams.MatchParent)
                                {
                                    Gravity = GravityFlags.CenterVertical
                                },
                                Text = item.title.ToString(),
                            };
                            action.SetTextColor(new Color(ContextCompat
                                .GetColor(SyvatecActivity.Activity, Resource.Color.colorAccent)));
                            action.Click += (sender, e) =>
                            {
                                _dynamicView.DoAction(item);
                            };
                            view_header.AddView(action);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gives non-inset lists their actions. A single action becomes a plain floating button
        /// with a plus icon. Several actions become a button that opens a card sheet of rows, with
        /// the plus-components action moved to the end and drawn in the accent colour. Nothing is
        /// added for an empty list.
        /// </summary>
        private static void InitFab(CoordinatorLayout layout, SwipeDismissListViewTouchListener touchListener,List<jsonComponent_Command> list)
        {
            if (list.Count > 0)
            {
                if (list.Count == 1)
                {
                    // A full-size relative layer inside the CoordinatorLayout lets the button sit
                    // bottom-right (and bottom-end) with the shared edge margins.
                    var root = new RelativeLayout(SyvatecActivity.Activity)
                    {
                        LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
                    };
                    layout.AddView(root);

                    // Width and height both come from the medium spacing dimension, and elevation
                    // from the extra-small one.
                    var fab = new FloatingActionButton(SyvatecActivity.Activity) {
                        LayoutParameters = new RelativeLayout.LayoutParams(Convert.ToInt32(_dynamicView.Context.Resources.GetDimension(Resource.Dimension.material_design_spacing_medium)), Convert.ToInt32(_dynamicView.Context.Resources.GetDimension(Resource.Dimension.material_design_spacing_medium)))
                        {
                            AlignWithParent = true,
                            RightMargin = ComponentBase._edgeMargin,
                            BottomMargin = ComponentBase._edgeMargin
                        },
                        Elevation = _dynamicView.Context.Resources.GetDimension(Resource.Dimension.material_design_spacing_xsmall),
                    };
                    (fab.LayoutParameters as RelativeLayout.LayoutParams).AddRule(LayoutRules.AlignParentBottom);
                    (fab.LayoutParameters as RelativeLayout.LayoutParams).AddRule(LayoutRules.AlignParentRight);
                    (fab.LayoutParameters as RelativeLayout.LayoutParams).AddRule(LayoutRules.AlignParentEnd);
                    fab.SetImageResource(Resource.Drawable.plus);
                    root.AddView(fab);

                    // The button always shows a plus icon but runs the single action, whatever
                    // that action's own icon is.
                    fab.Click += (sender, e) => { _dynamicView.DoAction(list.First()); };
                    // Registering the button lets the touch listener hide and show it, as the
                    // refresh handler does during a refresh.
                    if (touchListener != null)
                        touchListener.FloatingActionButtons.Add(fab);
                }
                else
                {
                    var root = new RelativeLayout(SyvatecActivity.Activity)
                    {
                        LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
                    };
                    // This layer is not added to the CoordinatorLayout here. It is only recorded
                    // in ComponentBase._fabMenus.
                    ComponentBase._fabMenus.Add(root);

                    var fab = new FloatingActionButtonEx((SyvatecActivity.Activity))
                    {
                        LayoutParameters = new RelativeLayout.LayoutParams(Convert.ToInt32(_dynamicView.Context.Resources.GetDimension(Resource.Dimension.material_design_spacing_medium)), Convert.ToInt32(_dynamicView.Context.Resources.GetDimension(Resource.Dimension.material_design_spacing_medium)))
                        {
                            AlignWithParent = true,
                            RightMargin = ComponentBase._edgeMargin,
                            BottomMargin = ComponentBase._edgeMargin
                        },
                        Elevation = _dynamicView.Context.Resources.GetDimension(Resource.Dimension.material_design_spacing_xsmall),
                    };
                    (fab.LayoutParameters as RelativeLayout.LayoutParams).AddRule(LayoutRules.AlignParentBottom);
                    (fab.LayoutParameters as RelativeLayout.LayoutParams).AddRule(LayoutRules.AlignParentRight);
                    (fab.LayoutParameters as RelativeLayout.LayoutParams).AddRule(LayoutRules.AlignParentEnd);
                    fab.SetImageResource(Resource.Drawable.plus);
                    root.AddView(fab);

                    // The overlay dims the screen behind the sheet. The reveal layout anchors the
                    // card to the bottom-end corner.
                    var overlay = new DimOverlayFrameLayout((SyvatecActivity.Activity))
                    {
                        LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
                    };
                    root.AddView(overlay);

                    var reveal = new RevealLinearLayout((SyvatecActivity.Activity))
                    {
                        LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
                        {
                            Gravity = GravityFlags.End | GravityFlags.Bottom
                        },
                        Orientation = Orientation.Vertical,
                    };
                    root.AddView(reveal);

                    var sheet = new Android.Support.V7.Widget.CardView(SyvatecActivity.Activity)
                    {
                        LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
                    };
                    reveal.AddView(sheet);

                    // The sheet's rows are stacked in a 240 dp wide column.
                    var items = new LinearLayout(SyvatecActivity.Activity)
                    {
                        LayoutParameters = new ViewGroup.LayoutParams(root.DipsToPixels(240), ViewGroup.LayoutParams.WrapContent),
                        Orientation = Orientation.Vertical
                    };
                    sheet.AddView(items);

                    // Removing the plus-components action changes Init's list. The action is
                    // re-added below as the last, accent-coloured row.
                    var new_command = list.Where(i => i.icontype == jsonComponent_Command.EActionLinkIconType.migrated_plus_components).FirstOrDefault();
                    if (new_command != null)
                    {
                        list.Remove(new_command);
                    }

                    var fabColor = ContextCompat.GetColor(SyvatecActivity.Activity, Resource.Color.white);
                    var sheetColor = ContextCompat.GetColor(SyvatecActivity.Activity, Resource.Color.colorAccent);

                    // MaterialSheetFab links the button, sheet and overlay. White is the button
                    // colour and the accent colour is the sheet colour.
                    var materialSheetFab = new MaterialSheetFab(fab, sheet, overlay, fabColor, sheetColor);

                    foreach (var item in list)
                    {
                        // A row runs its action only on touch up, and only after the sheet has
                        // finished hiding, because the action is passed as the HideSheet callback.
                        AddCardItem(items, item).Touch += (sender, e) =>
                        {
                            if (e.Event.Action == MotionEventActions.Up)
                            {
                                materialSheetFab.HideSheet(()=>
                                {
                                    _dynamicView.DoAction(item);
                                });
                            }
                        };
                    }
                    if (new_command != null)
                    {
                        AddCardItem(items, new_command, true).Touch += (sender, e) =>
                        {
                            if (e.Event.Action == MotionEventActions.Up)
                            {
                                materialSheetFab.HideSheet(()=>
                                {
                                    _dynamicView.DoAction(new_command);
                                });
                            }
                        };
                    }
                    // The captured colour starts as the out_of resource. Showing the sheet
                    // replaces it with the window's current status bar colour and hiding restores
                    // that colour, so a hide without an earlier show applies out_of.
                    var statusBarColor = ContextCompat.GetColor(SyvatecActivity.Activity, Resource.Color.out_of);
                    materialSheetFab.SetEventListener(new MaterialSheetFabEventListener()
                    {
                        OnShowSheetAction = () => { statusBarColor = SyvatecActivity.Activity.Window.StatusBarColor; },
                        OnHideSheetAction = () => { SyvatecActivity.Activity.Window.SetStatusBarColor(new Color(statusBarColor)); }
                    });

                    // Shows the button once the sheet and its listener are in place.
                    materialSheetFab.ShowFab();
                    if (touchListener != null)
                        touchListener.FloatingActionButtons.Add(fab);
                }
            }
        }

        /// <summary>
        /// Wraps an Action as an ICommand so it can be used as a list's ItemClick. CanExecute is
        /// always true, the parameter is ignored, and CanExecuteChanged is never raised.
        /// </summary>
        internal class InlineCommand : ICommand
        {
            private Action action;
            public InlineCommand(Action action)
            {
                this.action = action;
            }

            public event EventHandler CanExecuteChanged;

            public bool CanExecute(object parameter)
            {
                return true;
            }

            public void Execute(object parameter)
            {
                this.action();
            }
        }

        /// <summary>
        /// Adds one 48 dp sheet row with an icon glyph for the action's icon type at 24 sp and the
        /// title, which takes the remaining width through weight 1. The new-item row gets an accent
        /// background with white text. The row is returned so the caller can attach its touch
        /// handler.
        /// </summary>
        private static LinearLayout AddCardItem(LinearLayout layout, jsonComponent_Command action, bool is_new = false)
        {
            var edgeMargin = ComponentBase._edgeMargin;
            var internalEdge = ComponentBase._internalEdge;
            LinearLayout linearLayout = new LinearLayout(SyvatecActivity.Activity)
            {
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, layout.DipsToPixels(48)),
                Orientation = Orientation.Horizontal
            };
            if (is_new)
                linearLayout.SetBackgroundResource(Resource.Color.colorAccent);
            else
                linearLayout.SetBackgroundResource(Resource.Color.white);

            layout.AddView(linearLayout);

            // The icon slot is icon_sizeM wide, with the outer edge margin on its left and the
            // inner edge margin between it and the text.
            var ico_layoutParams = new LinearLayout.LayoutParams( (int)SyvatecActivity.Activity.Resources.GetDimension(Resource.Dimension.icon_sizeM), ViewGroup.LayoutParams.WrapContent);
            ico_layoutParams.LeftMargin = edgeMargin;
            ico_layoutParams.RightMargin = internalEdge;
            ico_layoutParams.Gravity = GravityFlags.CenterVertical;
            var imageView = new TextAwesome((SyvatecActivity.Activity));
            imageView.LayoutParameters = ico_layoutParams;
            imageView.SetTextSize(Android.Util.ComplexUnitType.Sp, 24);
            imageView.Text = DrawIcon.Text4IconType(action.icontype, SyvatecActivity.Activity);
            if (is_new)
                imageView.SetTextColor(Color.White);

            linearLayout.AddView(imageView);
            
            var txt_layoutParams = new LinearLayout.LayoutParams(0, ViewGroup.LayoutParams.WrapContent);
            txt_layoutParams.LeftMargin = internalEdge;
            txt_layoutParams.RightMargin = edgeMargin;
            txt_layoutParams.Weight = 1;
            txt_layoutParams.Gravity = GravityFlags.CenterVertical;
            var textView = new TextView(SyvatecActivity.Activity);
            textView.LayoutParameters = txt_layoutParams;
            textView.Text = action.title.ToString();
            if (is_new)
                textView.SetTextColor(Color.White);

            linearLayout.AddView(textView);
            return linearLayout;
        }

    }
}
