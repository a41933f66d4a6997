/*
 * Activity bound to AddViewModel that shows the connection form layout with a toolbar. The
 * toolbar's title and the save item's label come from the view model's TextSource. The up button
 * triggers back navigation and the save item runs SaveCommand, and any options item first hides
 * the soft keyboard.
 */
using Android.App;
using Android.Views;
using Android.Views.InputMethods;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Syvatec.Droid.Interfaces;

using MvvmCross.Droid.Support.V7.AppCompat;
using Syvatec.Core.ViewModels;
using Syvatec.Core.Interfaces;
using Syvatec.Core;

namespace Syvatec.Droid.Views
{
    [Activity()]
    public  class AddView : MvxAppCompatActivity<AddViewModel>
    {
        public AddViewModel vm
        {
            get
            {
                return base.ViewModel;
            }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Must come before FindViewById below, or the toolbar lookup finds no view.
            SetContentView(Resource.Layout.ActivityFormConnection);

            // Registers this activity as the one in which AlertDisplayer hides the keyboard.
            MainApplication.CurrentActivity = this;

            Window.SetStatusBarColor( new Android.Graphics.Color(Android.Support.V4.Content.ContextCompat.GetColor(this, Resource.Color.main_theme_color_dark)));

            var toolbar = base.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            var actionBar = SupportActionBar;
            if (actionBar != null)
            {
                actionBar.Title = vm.TextSource.GetText("AddConnection");
                actionBar.SetDisplayHomeAsUpEnabled(true);
            }
        }

        public override bool OnCreateOptionsMenu(Android.Views.IMenu menu)
        {
            base.MenuInflater.Inflate(Resource.Menu.FormConnection, menu);
            // The save item comes from the FormConnection menu, and its label is replaced by
            // localized text.
            menu.FindItem(Resource.Id.action_save).SetTitle(vm.TextSource.GetText("Save"));

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Runs for every item, including those passed on to the base class.
            InputMethodManager inputManager = GetSystemService(Context.InputMethodService) as InputMethodManager;
            if (inputManager != null && Window.CurrentFocus != null)
                inputManager.HideSoftInputFromWindow(Window.CurrentFocus.WindowToken, HideSoftInputFlags.None);

            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    this.OnBackPressed();
                    return true;

                case Resource.Id.action_save:
                    ViewModel.SaveCommand.Execute();
                    return true;

                default:
                    return base.OnOptionsItemSelected(item);
            }
        }
    }
}
