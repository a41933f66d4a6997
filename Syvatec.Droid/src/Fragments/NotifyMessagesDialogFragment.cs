/*
 * Shows the notification messages bound to NotifyMessageViewModel in a list, and closes when the
 * view model raises CloseDialog. The close handler detaches, disposes and clears the view model,
 * then dismisses even after state has been saved. 200 ms after the view is created, it estimates
 * whether the list needs scrolling.
 */
using System;
using Android.OS;
using Android.Runtime;
using Android.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Android.Util;
using MvvmCross.Platforms.Android.Views;
using Android.Widget;
using Syvatec.Core.ViewModels;

namespace Syvatec.Droid.Fragments
{
    [MvxDialogFragmentPresentation]
    [Register("NotifyMessagesDialogFragment")]
    class NotifyMessagesDialogFragment : MvxDialogFragment<NotifyMessageViewModel>
    {
        MvxListView _listView;

        public NotifyMessagesDialogFragment()
        {
        }

        protected NotifyMessagesDialogFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
      
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            View view = this.BindingInflate(Resource.Layout.notifymessagelistview, null);
            _listView = view.FindViewById<MvxListView>(Resource.Id.idNotifyMessageList);            
            // 72 dp per row in pixels. Dividing the list height by it counts the whole rows that
            // fit, so a 720 px list with 144 px rows fits 5 and is scrollable only with 6 or more
            // messages.
            int cellHeight = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 72, Resources.DisplayMetrics);

            _listView.PostDelayed(() => {
                // The view model is null if the dialog was closed before the delay ended.
                if (ViewModel == null)
                    return;
                ViewModel.IsScrollable = (_listView.Height / cellHeight) < ViewModel.Items.Count;
            },200);

            ViewModel.CloseDialog += ViewModel_CloseDialog;

            return view;
        }

        void ViewModel_CloseDialog(object sender, EventArgs e)
        {
            // unregister events
            ViewModel.CloseDialog -= ViewModel_CloseDialog;
            ViewModel.Dispose();
            ViewModel = null;

            Dialog.SetOnDismissListener(null);
            Dialog.SetDismissMessage(null);

            DismissAllowingStateLoss();
        }
    }
}
