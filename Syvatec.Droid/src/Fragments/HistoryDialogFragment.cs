/*
 * Shows a change history bound to HistoryViewModel, filtered by a spinner of change kinds, a
 * toolbar search field and a date range. The spinner hands its localized label to the view model's
 * Filter. Typing in the search field runs a search, and clearing it triggers a refresh. When the
 * view model raises ChangeDateRange, two date pickers open in turn, one for the start and one for
 * the end, and only the second pick applies the range. The range array carries the state between
 * the two OnDateSet calls.
 */
using System;
using Android.App;
using Android.OS;
using Android.Runtime;
using MvvmCross.Droid.Support.V4;
using Android.Views;
using Android.Widget;
using Android.Content;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Syvatec.Core.ViewModels;
using Plugin.DeviceInfo;
using Plugin.DeviceInfo.Abstractions;

namespace Syvatec.Droid.Fragments
{
    [MvxDialogFragmentPresentation]
    [Register("HistoryDialogFragment")]
    class HistoryDialogFragment : MvxDialogFragment<HistoryViewModel>, DatePickerDialog.IOnDateSetListener
    {
        Spinner _spinner;
        Android.Support.V7.Widget.Toolbar _toolbar;
        Android.Support.V7.Widget.SearchView _searchView;
        ArrayAdapter<string> _adapter;
        /// <summary>
        /// Start and end of the range being picked; a null end marks that the next OnDateSet call
        /// is the first of the pair.
        /// </summary>
        DateTime?[] range = new DateTime?[2];

        public HistoryDialogFragment()
        {
        }

        protected HistoryDialogFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            if (CrossDeviceInfo.Current.Idiom == Idiom.Phone)
            {
                Dialog.RequestWindowFeature((int)WindowFeatures.NoTitle);
            }

            View view = this.BindingInflate(Resource.Layout.historyview, null);
            _toolbar = view.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            // The menu is inflated into the dialog's own toolbar, so OnCreateOptionsMenu looks up
            // the search item there rather than in the menu it is given.
            _toolbar.InflateMenu(Resource.Menu.datasource_search);

            _spinner = view.FindViewById<Spinner>(Resource.Id.spinner);
            // The four labels are localized through the view model's text source in the order all,
            // deleted, inserted, updated.
            _adapter = new ArrayAdapter<string>(
                SyvatecActivity.Activity?.SupportActionBar.ThemedContext,
                Resource.Layout.support_simple_spinner_dropdown_item,
                new[] { ViewModel.TextSource.GetText("all"), ViewModel.TextSource.GetText("deleted"), ViewModel.TextSource.GetText("inserted"), ViewModel.TextSource.GetText("updated") });
            _adapter.SetDropDownViewResource(Resource.Layout.support_simple_spinner_dropdown_item2);
            _spinner.Adapter = _adapter;
            _spinner.ItemSelected += Spinner_ItemSelected;


            // Both handlers are removed again in ViewModel_CloseDialog or in OnDestroyView.
            ViewModel.ChangeDateRange += ViewModel_ChangeDateRange;
            ViewModel.CloseDialog += ViewModel_CloseDialog;
            return view;
        }

        private void ViewModel_CloseDialog(object sender, System.EventArgs e)
        {
            // unregister events
            ViewModel.CloseDialog -= ViewModel_CloseDialog;
            ViewModel.ChangeDateRange -= ViewModel_ChangeDateRange;

            ViewModel.Dispose();
            ViewModel = null;

            Dialog.SetOnDismissListener(null);
            Dialog.SetDismissMessage(null);

            
            DismissAllowingStateLoss();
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
            if (ViewModel != null)
            {
                // unregister events
                ViewModel.CloseDialog -= ViewModel_CloseDialog;
                ViewModel.ChangeDateRange -= ViewModel_ChangeDateRange;
            }

            _toolbar = null;
            _spinner = null;
            _adapter = null;

            base.OnDestroyView();
        }

        private void ViewModel_ChangeDateRange(object sender, System.EventArgs e)
        {
            // Resets the end to null so the next OnDateSet call is treated as the start pick. The
            // first picker opens at FromDate, or at the current time when FromDate is unset.
            range = new DateTime?[2] { ViewModel.FromDate ?? DateTime.Now, null };
            new DatePickerView.DatePickerDialogFragment(Context,range[0].Value,this).Show(SyvatecActivity.Activity?.FragmentManager, null);            
        }


        public void OnDateSet(DatePicker view, int year, int monthOfYear, int dayOfMonth)
        {
            // First pick: store the start date and open a second picker for the end date. Second
            // pick: apply both dates at once, the end date up to its last second (as the default range).
            if (!range[1].HasValue)
            {
                // The picker's month is zero-based, so 1 is added to build the date.
                range[0] = new DateTime(year, monthOfYear + 1, dayOfMonth);
                // This is only the initial value for the end picker; the second pick replaces it.
                range[1] = ViewModel.ToDate ?? DateTime.Now;
                new DatePickerView.DatePickerDialogFragment(Context, range[1].Value, this).Show(SyvatecActivity.Activity?.FragmentManager, null);            
            }
            else
            {
                // A pick of day 14 becomes 23:59:59 on day 14: AddDays(1) reaches the next
                // midnight and AddSeconds(-1) steps back one second.
                range[1] = new DateTime(year, monthOfYear + 1, dayOfMonth).AddDays(1).AddSeconds(-1);
                ViewModel.SetDateRange(range[0], range[1]);
            }
        }

        private void Spinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            // Filter receives the displayed text, so the view model sees the localized label, not
            // the position.
            ViewModel.Filter = _spinner.GetItemAtPosition(e.Position).ToString();
        }

        public override void OnCreate(Bundle savedState)
        {
            base.OnCreate(savedState);

            // Without this flag the fragment does not receive OnCreateOptionsMenu, which is where
            // the search handler is attached.
            HasOptionsMenu = true;
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater menuInflater)
        {
            // _toolbar is null until OnCreateView has run, and in that case no search handler is
            // attached.
            var item = _toolbar?.Menu.FindItem(Resource.Id.action_search);
            if (item != null)
            {

                var menuItem = item.ActionView;
                // JavaCast turns the Java action view into the support SearchView so its query
                // events can be used.
                _searchView = menuItem.JavaCast<Android.Support.V7.Widget.SearchView>();
                // delegate new text event handler
                _searchView.QueryTextChange += (s, e) => {
                    // A non-empty query runs Search with the text; an emptied field calls Refresh
                    // instead.
                    if (!string.IsNullOrEmpty(e.NewText))
                        ViewModel.Search(e.NewText);
                    else
                        ViewModel.Refresh();
                };
            }

            base.OnCreateOptionsMenu(menu, menuInflater);
        }
    }
}
