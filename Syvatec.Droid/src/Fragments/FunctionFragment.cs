/*
 * Hosts the function list for FunctionViewModel next to an optional developer panel and switches
 * between them with a tab strip. OnCreateView inflates the bound layout, caches its child views in
 * fields, wires handlers and builds the All and Running tabs, plus a Dev tab when the "DebugMode"
 * setting is true. OnDestroyView detaches the named handlers and nulls the fields, and OnDestroy
 * walks the retained root view to release its drawables. The dev panel is driven by a
 * DynamicObjectAdapter stored as the devlist adapter, which is published to App.DevAdapter while
 * the Dev tab is selected. The search box and the back button both act on whichever list is
 * currently visible.
 */
using System;
using System.ComponentModel;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Syvatec.Core;
using Syvatec.Core.Services.DataStore;
using Syvatec.Core.ViewModels;
using Syvatec.Droid.Adapter;

namespace Syvatec.Droid.Fragments
{
    /// <summary>
    /// Cached fragment inside the SyvatecViewModel frame, so its view can be torn down and rebuilt
    /// while the fragment instance survives; OnDestroyView and OnDestroy split the cleanup
    /// accordingly.
    /// </summary>
    [MvxFragmentPresentation(
        typeof(SyvatecViewModel),
        Resource.Id.fragment_frame,
        false,
        isCacheableFragment: true
    )]
    [Register("FunctionFragment")]
    public class FunctionFragment : MvxFragment<FunctionViewModel>
    {
        private Android.Support.V7.Widget.SearchView _searchView;
        private Android.Support.V7.Widget.Toolbar _toolbar;
        private TabLayout _tablayout;
        private ListView _listView;
        private ListView _devList;
        private LinearLayout _devListLayout;
        private BottomNavigationView _devBottomNavigation;
        private FloatingActionButton _fab_back;
        private ImageButton _debug;
        private Switch _switchDebug;
        private View _view;

        /// <summary>
        /// Public static handles to the debug switch, tab and panel, set in OnCreateView and nulled
        /// in OnDestroyView, so other code sees null whenever no view exists; DebugTab also stays
        /// null when the Dev tab was not added.
        /// </summary>
        public static Switch DebugSwitch;
        public static TabLayout.Tab DebugTab;
        public static LinearLayout DebugPanel;

        /// <summary>
        /// Read back from the dev list rather than stored, so it turns null once OnDestroyView
        /// clears _devList; its callers do not null-check, so they must only run while the view
        /// exists.
        /// </summary>
        private DynamicObjectAdapter _adapter
        {
            get
            {
                return (DynamicObjectAdapter)_devList?.Adapter;
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // The root is kept in a field because OnDestroy, which runs after OnDestroyView, still
            // needs it to unbind drawables.
            _view = this.BindingInflate(Resource.Layout.FunctionFragment, null);

            _view.FindViewById<AppBarLayout>(Resource.Id.appbar).SetBackgroundResource(Resource.Color.accentColor);
            _toolbar = _view.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            _listView = _view.FindViewById<MvxListView>(Resource.Id.list);
            _devList = _view.FindViewById<ListView>(Resource.Id.devlist);
            _devListLayout = _view.FindViewById<LinearLayout>(Resource.Id.devlistlayout);
            _devBottomNavigation = _view.FindViewById<BottomNavigationView>(Resource.Id.devbottomnavigation);
            _debug = _view.FindViewById<ImageButton>(Resource.Id.btn_debug);
            _switchDebug = _view.FindViewById<Switch>(Resource.Id.switch_debug);
            _fab_back = _view.FindViewById<FloatingActionButton>(Resource.Id.fab_back);
            _tablayout = _view.FindViewById<TabLayout>(Resource.Id.tablayout);

            _toolbar.SetBackgroundResource(Resource.Color.accentColor);
            _toolbar.InflateMenu(Resource.Menu.appbar);
            _toolbar.Title = ViewModel.Title;

            DebugPanel = _devListLayout;
            DebugSwitch = _switchDebug;
            _switchDebug.CheckedChange += (s, e) =>
            {
                SyvatecActivity.Activity?.SetDebug(e.IsChecked);
            };
            _debug.Click += (s, e) => SyvatecActivity.Activity?.DebugOutput.Show();

            _fab_back.Click += Fab_back_Click;

            this.RegisterForContextMenu(_listView);

            // The adapter receives the back button and this fragment; it must exist before the
            // next steps, which read and set DebugNavigationId on it.
            _devList.Adapter = new DynamicObjectAdapter(this.Context, _devList, ViewModel, _fab_back, this);
            _devList.ItemClick += (sender, e) =>
            {
                // Only rows whose TextAwesome icon is visible respond to a click by drilling down;
                // rows with a hidden icon ignore it.
                bool result = e.View.FindViewById<TextAwesome>(Resource.Id.image).Visibility == ViewStates.Visible;
                if (result)
                {
                    _adapter.DrillDown(e.Position);
                }
            };

            _devBottomNavigation.NavigationItemSelected += _devBottomNavigation_NavigationItemSelected;
            // Restores the section last chosen in the adapter into the bottom navigation.
            _devBottomNavigation.SelectedItemId = _adapter.DebugNavigationId;

            _adapter.NotifyDataSetInvalidated();

            // The margins are given in dp (64 left, 8 right) and converted to pixels for the
            // current screen density.
            _tablayout.SetBackgroundResource(Resource.Color.accentColor);

            (_tablayout.LayoutParameters as ViewGroup.MarginLayoutParams)
                .SetMargins(
                    _view.DipsToPixels(64f), 0,
                    _view.DipsToPixels(8f), 0
                );

            // Tab order matters: ShowAllMenu true maps to index 0 (All) and false to index 1
            // (Running), both here and in ViewModel_PropertyChanged; a Dev tab can only be index
            // 2.
            _tablayout.AddTab(
                    _tablayout.NewTab().SetText(ViewModel.TextSource.GetText("All"))
                );

            _tablayout.AddTab(
                    _tablayout.NewTab().SetText(ViewModel.TextSource.GetText("Running"))
                );

            // The setting is read once per view creation; the Dev label is not localized because
            // _tablayout_TabSelected compares tab text against the literal "Dev".
            if (Mvx.Resolve<Syvatec.Core.Interfaces.ISettingService>().GetValue<bool>("DebugMode"))
            {
                _tablayout.AddTab(
                    _tablayout.NewTab().SetText("Dev")
                );
                DebugTab = _tablayout.GetTabAt(2);
            }

            // Selecting before subscribing TabSelected keeps the initial selection from running
            // the handler, which would clear the dev adapter and refresh the view model.
            _tablayout.GetTabAt(ViewModel.ShowAllMenu ? 0 : 1).Select();
            _tablayout.TabSelected += _tablayout_TabSelected;

            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            return _view;
        }

        private void _devBottomNavigation_NavigationItemSelected(object sender, BottomNavigationView.NavigationItemSelectedEventArgs e)
        {
            // Stores the chosen section on the adapter, then refreshes App.DevAdapter, which the
            // tab handler points at this adapter only for the Dev tab.
            _adapter.DebugNavigationId = e.Item.ItemId;
            App.DevAdapter?.Refresh();
        }

        /// <summary>
        /// Mirrors OnCreateView: bindings are cleared, named handlers detached, the dev adapter
        /// disposed and every view field and static handle nulled; _view is deliberately left for
        /// OnDestroy.
        /// </summary>
        public override void OnDestroyView()
        {
            BindingContext?.ClearAllBindings();

            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            ViewModel.Items = null;
            _tablayout.TabSelected -= _tablayout_TabSelected;
            _devBottomNavigation.NavigationItemSelected -= _devBottomNavigation_NavigationItemSelected;
            _fab_back.Click -= Fab_back_Click;

            _devList.Adapter?.Dispose();
            _devList.Adapter = null;
            DebugSwitch = null;
            DebugTab = null;
            DebugPanel = null;
            _fab_back = null;
            _tablayout = null;
            _searchView = null;
            _toolbar = null;
            _listView = null;
            _devList = null;
            _devListLayout = null;
            _debug = null;
            _switchDebug = null;

            base.OnDestroyView();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // _view is null when no view was ever created, so there is nothing to unbind.
            if (_view != null)
            {
                UnbindDrawables(_view, true, true);
            }
            _view = null;
        }

        /// <summary>
        /// Depth-first walk: each view drops the callback of its background and, for an ImageView,
        /// of its drawable; a ViewGroup recurses into its children before removing them, then the
        /// managed wrapper is disposed when requested.
        /// </summary>
        private static void UnbindDrawables(View view, bool dispose = true, bool removeViews = true)
        {
            if (view.Background != null)
            {
                view.Background.SetCallback(null);
            }

            if (view is ImageView imgView && imgView.Drawable != null)
            {
                imgView.Drawable.SetCallback(null);
            }

            if (view is ViewGroup vg)
            {
                // Children must be visited before RemoveAllViews, because after removal ChildCount
                // is zero and the subtree would be skipped.
                for (int i = 0; i < vg.ChildCount; i++)
                {
                    UnbindDrawables(vg.GetChildAt(i), dispose, removeViews);
                }

                if (removeViews)
                {
                    // Any exception from RemoveAllViews is swallowed so that disposal of the group
                    // still runs.
                    try
                    {
                        vg.RemoveAllViews();
                    }
                    catch { }
                }

                if (dispose)
                {
                    vg.Dispose();
                }
            }
            else
            {
                if (dispose)
                {
                    view.Dispose();
                }
            }
        }

        private void _tablayout_TabSelected(object sender, TabLayout.TabSelectedEventArgs e)
        {
            // Cleared first so that, whichever tab is chosen, only the Dev branch republishes the
            // adapter for outside refreshes.
            App.DevAdapter = null;

            if (e.Tab.Text == "Dev")
            {
                _debug.Visibility = ViewStates.Visible;
                _switchDebug.Visibility = ViewStates.Visible;
                _listView.Visibility = ViewStates.Gone;
                _devListLayout.Visibility = ViewStates.Visible;

                App.DevAdapter = _adapter;
                App.DevAdapter?.Refresh();

                // Returning early leaves ShowAllMenu unchanged while the Dev tab is shown.
                return;
            }

            _debug.Visibility = ViewStates.Gone;
            _switchDebug.Visibility = ViewStates.Gone;

            // Leaving the dev panel empties the adapter and reloads the view model's list.
            _adapter.Clear();
            ViewModel.Refresh();

            // Resets the back button to the search icon for the list view.
            _fab_back.SetImageDrawable(Activity?.GetDrawable(Resource.Drawable.function_search));
            _listView.Visibility = ViewStates.Visible;
            _devListLayout.Visibility = ViewStates.Gone;
            // ShowAllMenu becomes true only when the tab text equals the localized "All", so
            // selecting Running sets it to false.
            ViewModel.ShowAllMenu = e.Tab.Text == ViewModel.TextSource.GetText("All");
        }

        public override void OnCreate(Bundle savedState)
        {
            base.OnCreate(savedState);

            // Needed so that OnCreateOptionsMenu is called, which is where the search view gets
            // wired.
            HasOptionsMenu = true;
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Title":
                    {
                        if (_toolbar != null)
                        {
                            _toolbar.Title = ViewModel.Title;
                        }

                        // A title change also collapses an expanded search action view.
                        _toolbar?.Menu.FindItem(Resource.Id.menu_search).CollapseActionView();

                        break;
                    }
                case "ShowAllMenu":
                    {
                        // Keeps the tab strip in step with ShowAllMenu when the view model changes
                        // it: true selects index 0, false selects index 1.
                        _tablayout?.GetTabAt(ViewModel.ShowAllMenu ? 0 : 1).Select();
                        break;
                    }
            }
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater menuInflater)
        {
            // Uses the toolbar's own menu, inflated in OnCreateView, not the menu passed in; if
            // the toolbar or its search item is absent, search stays unwired.
            var item = _toolbar?.Menu.FindItem(Resource.Id.menu_search);

            if (item != null)
            {
                View view = item.ActionView;
                _searchView = view.JavaCast<Android.Support.V7.Widget.SearchView>();
                _searchView.QueryTextChange += (s, e) =>
                {
                    // Query text filters the dev adapter while the dev panel is visible, otherwise
                    // the view model's list.
                    if (_devListLayout.Visibility == ViewStates.Visible)
                    {
                        _adapter.Filter = e.NewText;
                    }
                    else
                    {
                        ViewModel.Filter = e.NewText;
                    }
                };
            }

            base.OnCreateOptionsMenu(menu, menuInflater);
        }

        /// <summary>
        /// A long press on a row of the Running tab offers to close that running function.
        /// </summary>
        public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
        {
            // Close is offered only while ShowAllMenu is false, that is, on the Running tab.
            if (!ViewModel.ShowAllMenu)
                menu.Add(0, Resource.Id.menu_close, 0, ViewModel.TextSource.GetText("Close"));
        }

        public override bool OnContextItemSelected(IMenuItem item)
        {
            if (item.ItemId != Resource.Id.menu_close)
                return false;
            // The context-menu position indexes ViewModel.Items directly, so the list rows must
            // stay in the same order as Items; the matching item's action view model then runs
            // RemoveCommand.
            ViewModel.Items[((AdapterView.AdapterContextMenuInfo)item.MenuInfo).Position].Action.ViewModel.RemoveCommand.Execute();
            return true;
        }

        private void Fab_back_Click(object sender, EventArgs e)
        {
            // Inside the dev panel the button goes up one level, undoing a row click's DrillDown;
            // elsewhere it asks the activity to show the applications.
            if (_devListLayout.Visibility == ViewStates.Visible)
            {
                _adapter.DrillUp();
            }
            else
            {
                SyvatecActivity.Activity?.ShowApplications();
            }
        }
    }
}
