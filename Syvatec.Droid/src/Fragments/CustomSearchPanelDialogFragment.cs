/*
 * Hosts the dialog for editing one custom search panel, bound to CustomSearchPanelViewModel, with
 * a panel list area and a property area, each inside its own scroll view. OnCreateView inflates
 * the bound layout and connects the user, group and property autocomplete fields to server
 * lookups. It also loads the search mode choices, subscribes to the view model's events and posts
 * the first refresh. Each refresh event sets a list's height to fit all its rows, scrolls its area
 * to the top and reports back whether the content overflows. The dialog closes either through
 * CloseDialog, which detaches and disposes the view model, or through OnDestroyView, which
 * detaches the handlers and drops the view references.
 */
using System;
using Android.OS;
using Android.Runtime;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Droid.Support.V4;
using Android.Views;
using Android.Widget;
using Android.Util;
using Syvatec.Core.Rest.Objects;
using MvvmCross.Binding.Bindings;
using Syvatec.Core.ViewModels;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using Plugin.DeviceInfo;
using Plugin.DeviceInfo.Abstractions;
using System.Threading.Tasks;
using Syvatec.Droid.Listeners;
using Syvatec.Droid.Adapter;
using Syvatec.Core.Services.Messages;
using Syvatec.Core.Services;

namespace Syvatec.Droid.Fragments
{
	[MvxDialogFragmentPresentation]
	[Register("CustomSearchPanelDialogFragment")]
	class CustomSearchPanelDialogFragment : MvxDialogFragment<CustomSearchPanelViewModel>
    {
        /// <summary>
        /// Views found in OnCreateView. All are set back to null in OnDestroyView, and the posted
        /// callbacks below test them for null so they do nothing once the view is gone.
        /// </summary>
        ScrollView _scrollPanel;
        MvxListView _listView;
        SwipeDismissListViewTouchListener _touchListener;
        ScrollView _scrollProperty;
        BreadcrumbView _breadcrumbView;
        MvxListView _propertyListView;
        EditText _description;
        EditText _propertyDescription;

        /// <summary>
        /// Pixel height of one row in the panel list and in the property list. It is multiplied by
        /// the item count to give each list its full height, so the surrounding scroll view does
        /// the scrolling instead of the list.
        /// </summary>
        int _cellHeight;
        int _propertyCellHeight;

        public CustomSearchPanelDialogFragment()
        {
        }

        protected CustomSearchPanelDialogFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Called for its binding setup; its returned view is replaced by the bound layout
            // inflated below.
            base.OnCreateView(inflater, container, savedInstanceState);

            // The title bar can only be removed before the dialog's content is set, so this runs
            // before any layout is inflated; idioms other than phone keep their title.
            if (CrossDeviceInfo.Current.Idiom == Idiom.Phone)
            {
                Dialog.RequestWindowFeature((int)WindowFeatures.NoTitle);
            }

            Dialog.SetCanceledOnTouchOutside(false);
            // ApplyDimension multiplies by the screen density, so 72 dp becomes 144 px and 56 dp
            // becomes 112 px at a density of 2.0.
            _cellHeight = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 72, Resources.DisplayMetrics);
            _propertyCellHeight = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 56, Resources.DisplayMetrics);
            
            // Inflated through the binding context so the layout's bindings attach to the view
            // model.
            View view = this.BindingInflate(Resource.Layout.custom_searchpanels_editview, null);
            _scrollPanel = view.FindViewById<ScrollView>(Resource.Id.svPanel);

            _description = view.FindViewById<EditText>(Resource.Id.cs_description);

            // User lookup: the field shows and searches the description, while the dropdown lists
            // code and description. Each request passes the user-class template and the adapter's
            // parameters to Parse and sends the result to the incrementalsearch service call.
            var user = view.FindViewById<MultiAutoCompleteTextViewEx>(Resource.Id.cs_user);          
            user.CurrentDisplayFields = new[] { "description" };
            user.SearchField = "description";
            user.SuffixFieldFixed = false;
            user.SearchMode = "sw";
            var adapter = user.Adapter as Adapter.MultiAutocompleteAdapterEx;
            adapter.DisplayFields = new[] { "code", "description" };
            adapter.OnNeedData = async (parameters) => {
                var processText = SyvatecService.Service.Parse("recordcount(0) class(kUser) additionaldisplayfields(description,id,code) searchmode(&ap_searchmode) searchproperty(&ap_searchprop) query(&ap_searchstring) app(crud)", parameters);
                // incrementalsearch
                using (var restData = await SyvatecService.Service.ServiceCallAsync("incrementalsearch", processText))
                {
                    // The records are lifted out and the response's field cleared before the using
                    // block disposes the response, so the response no longer holds the returned
                    // list; any other response type yields null.
                    if (restData is jsonProcessView process)
                    {
                        var records = process.records;
                        process.records = null;
                        return records;
                    }
                }

                return null;
            };
            // Group lookup, set up the same way as the user field but for the user-group class;
            // the adapter variable is reused for this field's adapter.
            var group = view.FindViewById<MultiAutoCompleteTextViewEx>(Resource.Id.cs_group);
            group.CurrentDisplayFields = new[] { "description" };
            group.SearchField = "description";
            group.SuffixFieldFixed = false;
            group.SearchMode = "sw";
            adapter = group.Adapter as Adapter.MultiAutocompleteAdapterEx;
            adapter.DisplayFields = new[] { "code", "description" };
            adapter.OnNeedData = async (parameters) => {
                var processText = SyvatecService.Service.Parse("recordcount(0) class(kUserGroup) additionaldisplayfields(description,id,code) searchmode(&ap_searchmode) searchproperty(&ap_searchprop) query(&ap_searchstring) app(crud)", parameters);
                // incrementalsearch
                using (var restData = await SyvatecService.Service.ServiceCallAsync("incrementalsearch", processText))
                {
                    if (restData is jsonProcessView process)
                    {
                        var records = process.records;
                        process.records = null;
                        return records;
                    }
                }

                return null;
            };

            _listView = view.FindViewById<MvxListView>(Resource.Id.panel_list);
            // A row's swipe delete asks the view model to delete its property.
            _listView.Adapter = new SwipeDeleteAdapter<jsonSearchPanelProperty>(Activity, (IMvxAndroidBindingContext)BindingContext, p => new DeleteSearchPanelMessage(this, p));
            // Tracks swipes on the panel list; ViewModel_CloseContextMenu uses it to close an open
            // swipe, and OnDestroyView disposes it.
            _touchListener = new SwipeDismissListViewTouchListener(_listView, null);
            _scrollProperty = view.FindViewById<ScrollView>(Resource.Id.svProperty);
            _propertyDescription = view.FindViewById<EditText>(Resource.Id.pt_description);

            HorizontalScrollView scrollView = view.FindViewById<HorizontalScrollView>(Resource.Id.scrollView1);
            // The breadcrumb sits in a horizontal scroll view, with light gray labels and black
            // text at alpha 138 of 255. It starts hidden with the view model's current path, and
            // ViewModel_RefreshPropertyListView replaces the path after each property refresh.
            _breadcrumbView = view.FindViewById<BreadcrumbView>(Resource.Id.breadcrumbView1);
            _breadcrumbView.LabelColor = new Android.Graphics.Color(230, 230, 230);
            _breadcrumbView.TextColor = new Android.Graphics.Color(0, 0, 0, 138);
            _breadcrumbView.Scroll = scrollView;
            _breadcrumbView.Visibility = ViewStates.Gone;
            _breadcrumbView.Path = ViewModel.BreadCrumb;          
            _propertyListView = view.FindViewById<MvxListView>(Resource.Id.prop_list);

            // Both property name fields, pt_text2 and pt_text, get the same setup. They search by
            // name, list name and lLabel, and fetch matches from getKbasictypelist with a contains
            // query built from the adapter's parameters.
            var propText = view.FindViewById<AutoCompleteTextViewEx>(Resource.Id.pt_text2);
            propText.CurrentDisplayFields = new[] { "name" };
            propText.SearchField = "name";
            propText.SuffixFieldFixed = false;
            propText.SearchMode = "sw";
            var propAdapter = propText.Adapter as Adapter.AutocompleteAdapterEx;
            propAdapter.DisplayFields = new[] { "name", "lLabel" };
            propAdapter.OnNeedData = async (parameters) => {
                var processText = SyvatecService.Service.Parse($"contains(&ap_searchstring)", parameters);
                using (var restData = await SyvatecService.Service.ServiceCallAsync("getKbasictypelist", processText))
                {
                    if (restData is jsonProcessView process)
                    {
                        var records = process.records;
                        process.records = null;
                        return records;
                    }
                }

                return null;
            };

            // The variables are reused for the second property field, whose adapter is configured
            // exactly like the first.
            propText = view.FindViewById<AutoCompleteTextViewEx>(Resource.Id.pt_text);
            propText.CurrentDisplayFields = new[] { "name" };
            propText.SearchField = "name";
            propText.SuffixFieldFixed = false;
            propText.SearchMode = "sw";
            propAdapter = propText.Adapter as Adapter.AutocompleteAdapterEx;
            propAdapter.DisplayFields = new[] { "name", "lLabel" };
            propAdapter.OnNeedData = async (parameters) => {
                var processText = SyvatecService.Service.Parse($"contains(&ap_searchstring)", parameters);
                using (var restData = await SyvatecService.Service.ServiceCallAsync("getKbasictypelist", processText))
                {
                    if (restData is jsonProcessView process)
                    {
                        var records = process.records;
                        process.records = null;
                        return records;
                    }
                }

                return null;
            };

            // load search mode
            var searchMode = view.FindViewById<SpinnerView>(Resource.Id.cs_search_mode);
            // The filter type list is fetched off the calling thread. The spinner gets int as its
            // primitive, requires a choice, and receives the items once the call returns.
            Task.Run(async () => {
                var items = await SyvatecService.Service.GetFilterTypeListAsync();
                searchMode.Primitive = jsonModelviewProp.EModelviewPropPrimitive.@int;
                searchMode.ItemsSource = items;
                searchMode.IsMandatory = true;
            });

            // register events
            ViewModel.CloseContextMenu += ViewModel_CloseContextMenu;
            // Each handler added here is removed either in OnDestroyView or in
            // ViewModel_CloseDialog, whichever runs while the view model is still set.
            ViewModel.CloseDialog += ViewModel_CloseDialog;
            ViewModel.RefreshListView += ViewModel_RefreshListView;
            ViewModel.RefreshPropertyListView += ViewModel_RefreshPropertyListView;

            // Refresh after layout
            _listView.Post(() =>
            {
                // EditProperty selects whether the property area or the panel list is reloaded.
                if (ViewModel.EditProperty)
                    ViewModel.RefreshProperty();
                else
                    ViewModel.Refresh();
            });

            return view;
        }

        public override void OnDestroyView()
        {
            // ViewModel is null here when ViewModel_CloseDialog has already unsubscribed, disposed
            // and cleared it. Otherwise Closing is called first, then the handlers are removed.
            if (ViewModel != null)
            {
                // unregister events
                ViewModel.Closing();
                ViewModel.CloseContextMenu -= ViewModel_CloseContextMenu;
                ViewModel.CloseDialog -= ViewModel_CloseDialog;
                ViewModel.RefreshListView -= ViewModel_RefreshListView;
                ViewModel.RefreshPropertyListView -= ViewModel_RefreshPropertyListView;
            }

            _scrollPanel = null;
            _description = null;
            _listView = null;
            _touchListener?.Dispose();
            _touchListener = null;
            _scrollProperty = null;
            _propertyDescription = null;
            _breadcrumbView = null;
            _propertyListView = null;

            base.OnDestroyView();
        }

        public override void OnStart()
        {
            base.OnStart();
            if (CrossDeviceInfo.Current.Idiom == Idiom.Phone)
            {
                // set width to fill screen
                Dialog.Window.SetLayout(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            }
        }

        /// <summary>
        /// Sets the property list to the height of all its rows; for example, 4 items at 112 px
        /// give 448 px. Then, on the main thread, it scrolls the property area to the top and
        /// focuses the property description. 50 ms later it marks the view model scrollable when
        /// the area's content is taller than the area. A second post updates the breadcrumb path.
        /// </summary>
        void ViewModel_RefreshPropertyListView(object sender, EventArgs e)
        {
            _propertyListView.LayoutParameters.Height = ViewModel.Property_Items.Count * _propertyCellHeight;

            Android.App.Application.SynchronizationContext.Post((_) =>
            {
                if (_scrollProperty == null)
                    return;
                _scrollProperty.ScrollY = 0;
                _propertyDescription.RequestFocus();

                // fix height issue
                _propertyListView.PostDelayed(() =>
                {
                    if (_scrollProperty == null || ViewModel == null)
                        return;
                    // Run after a delay so the new list height has been laid out; the compared
                    // content is the scroll view's single child.
                    ViewModel.IsScrollable = _scrollProperty.GetChildAt(0).Height > _scrollProperty.Height;
                },50);
            }, null);

            // refresh breadcrump path
            Android.App.Application.SynchronizationContext.Post((_) =>
            {
                if (_breadcrumbView == null || ViewModel == null)
                    return;
                _breadcrumbView.Path = ViewModel.BreadCrumb;
            }, null);
        }

        /// <summary>
        /// Same steps as the property refresh, applied to the panel list. The height is Items.Count
        /// times the 72 dp row, followed by a scroll to the top, focus on the panel description and
        /// the delayed overflow check; the breadcrumb is not touched.
        /// </summary>
        void ViewModel_RefreshListView(object sender, EventArgs e)
        {
            _listView.LayoutParameters.Height = ViewModel.Items.Count * _cellHeight;
            Android.App.Application.SynchronizationContext.Post((_) =>
            {
                if (_scrollPanel == null)
                    return;
                _scrollPanel.ScrollY = 0;
                _description.RequestFocus();
                // fix height issue
                _listView.PostDelayed(() =>
                {
                    if (_scrollPanel == null || ViewModel == null)
                        return;
                    ViewModel.IsScrollable = _scrollPanel.GetChildAt(0).Height > _scrollPanel.Height;
                }, 50);
            }, null);
        }

        /// <summary>
        /// Task.Run only queues the Post, which returns at once, so the awaited task completes
        /// before CloseSwipe actually runs on the list's UI thread.
        /// </summary>
        async Task ViewModel_CloseContextMenu(object sender, EventArgs e)
        {
            // tiny delay if swo is open
            await Task.Run(() => _listView.Post(() => _touchListener.CloseSwipe()));
        }

        /// <summary>
        /// Close path started by the view model. The handlers are removed, and the view model is
        /// disposed and set to null, so OnDestroyView skips its own cleanup. The dismiss listener
        /// and message are cleared, and DismissAllowingStateLoss closes the dialog even after the
        /// activity state is saved.
        /// </summary>
        void ViewModel_CloseDialog(object sender, EventArgs e)
        {
            // unregister events
            ViewModel.CloseContextMenu -= ViewModel_CloseContextMenu;
            ViewModel.CloseDialog -= ViewModel_CloseDialog;
            ViewModel.RefreshListView -= ViewModel_RefreshListView;
            ViewModel.RefreshPropertyListView -= ViewModel_RefreshPropertyListView;

            ViewModel.Dispose();
            ViewModel = null;

            Dialog.SetOnDismissListener(null);
            Dialog.SetDismissMessage(null);


            DismissAllowingStateLoss();
        }
    }
}
