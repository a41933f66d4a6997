/*
 * Shows the list of custom search panels bound to CustomSearchPanelsViewModel, with
 * swipe-to-delete on each row. OnCreateView inflates the layout, attaches the swipe adapter and
 * touch listener, subscribes to the close and refresh events, and posts the first refresh. Each
 * refresh sizes the list to hold all its rows and reports whether the list needs scrolling.
 * Cleanup runs through the view model's CloseDialog event or through OnDestroyView, and after
 * destruction the activity's current dynamic fragment shows its menu again.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views;
using Plugin.DeviceInfo;
using Plugin.DeviceInfo.Abstractions;
using System.Threading.Tasks;
using Syvatec.Core.ViewModels;
using Syvatec.Core.Rest.Objects;
using Syvatec.Core.Services.Messages;
using Syvatec.Droid.Adapter;
using Syvatec.Droid.Listeners;

namespace Syvatec.Droid.Fragments
{
    [MvxDialogFragmentPresentation]
    [Register("CustomSearchPanelsDialogFragment")]
    class CustomSearchPanelsDialogFragment : MvxDialogFragment<CustomSearchPanelsViewModel>
    {
        MvxListView _listView;
        SwipeDismissListViewTouchListener _touchListener;

        int _cellHeight;

        public CustomSearchPanelsDialogFragment()
        {
        }

        protected CustomSearchPanelsDialogFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // 56 dp per row, for example 112 px at a density of 2.0; used both to size the list
            // and to count how many rows fit.
            _cellHeight = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 56, Resources.DisplayMetrics);
            if (CrossDeviceInfo.Current.Idiom == Idiom.Phone)
            {
                Dialog.RequestWindowFeature((int)WindowFeatures.NoTitle);
            }


            View view = this.BindingInflate(Resource.Layout.custom_searchpanels_selectview, null);
            _listView = view.FindViewById<MvxListView>(Resource.Id.cs_list);
            // A row's swipe delete asks the view model to delete its panel.
            _listView.Adapter = new SwipeDeleteAdapter<jsonCustomSearchPanel>(Activity, (IMvxAndroidBindingContext)BindingContext, p => new DeleteCustomSearchPanelMessage(this, p));
            // Tracks swipes on the list; ViewModel_CloseContextMenu uses it to close an open
            // swipe, and OnDestroyView disposes it.
            _touchListener = new SwipeDismissListViewTouchListener(_listView, null);

            // register events
            ViewModel.CloseDialog += ViewModel_CloseDialog;
            ViewModel.RefreshListView += ViewModel_RefreshListView;
            // Posted so the first refresh runs only after the view has been attached.
            _listView.Post(() =>
            {
                ViewModel.Refresh();
            });

            return view;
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

        public override void OnDestroyView()
        {
            // Skipped when ViewModel_CloseDialog has already disposed and cleared the view model.
            // Clearing Items here is why the delayed check in ViewModel_RefreshListView tests
            // Items for null.
            if (ViewModel != null)
            {
                // unregister events
                ViewModel.Closing();
                ViewModel.Items = null;     // must be closed, estetic
                ViewModel.CloseDialog -= ViewModel_CloseDialog;
                ViewModel.RefreshListView -= ViewModel_RefreshListView;
            }
            _touchListener?.Dispose();
            _touchListener = null;
            _listView = null;

            base.OnDestroyView();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Once the dialog is destroyed, the activity's current dynamic fragment shows its menu
            // again; if the activity or that fragment is absent, nothing happens.
            SyvatecActivity.Activity?.CurrentDynamicFragment?.ShowMenu();            
        }

        /// <summary>
        /// Sets the list height to Items.Count rows, then on the main thread invalidates the
        /// adapter's data. 50 ms later it compares the whole rows that fit in the list's height
        /// with the item count. A 560 px list with 112 px rows fits 5, so 6 items make it
        /// scrollable and 5 do not.
        /// </summary>
        void ViewModel_RefreshListView(object sender, EventArgs e)
        {
            _listView.LayoutParameters.Height = ViewModel.Items.Count * _cellHeight;
            Android.App.Application.SynchronizationContext.Post((_) =>
            {
                if (_listView == null)
                    return;
                (_listView.Adapter as MvxAdapter).NotifyDataSetInvalidated();
                // fix height issue
                _listView.PostDelayed(() => {
                    if (_listView == null || ViewModel?.Items == null)
                        return;
                    ViewModel.IsScrollable = (_listView.Height / _cellHeight) < ViewModel.Items.Count;
                },50);
            }, null);
        }

        async Task ViewModel_CloseContextMenu(object sender, EventArgs e)
        {
            // tiny delay if swo is open
            await Task.Run(() => _listView.Post(() => _touchListener.CloseSwipe()));
        }

        /// <summary>
        /// The view model's close path removes both handlers, then disposes and clears the view
        /// model so OnDestroyView skips it. It then clears the dismiss listener and message and
        /// dismisses even after state has been saved.
        /// </summary>
        void ViewModel_CloseDialog(object sender, EventArgs e)
        {
            // unregister events
            ViewModel.CloseDialog -= ViewModel_CloseDialog;
            ViewModel.RefreshListView -= ViewModel_RefreshListView;

            ViewModel.Dispose();
            ViewModel = null;

            Dialog.SetOnDismissListener(null);
            Dialog.SetDismissMessage(null);


            DismissAllowingStateLoss();
        }
    }
}
