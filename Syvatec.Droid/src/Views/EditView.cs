/*
 * Activity bound to EditViewModel that shows the same connection form layout and FormConnection
 * menu as AddView, titled from the "EditConnection" text. The up button goes back and the save
 * item runs SaveCommand, and any options item first hides the soft keyboard.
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
    public  class EditView : MvxAppCompatActivity<EditViewModel>
    {
        public EditViewModel vm
        {
            get
            {
                return base.ViewModel;
            }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Set before FindViewById below, which would otherwise find no toolbar.
            SetContentView(Resource.Layout.ActivityFormConnection);

            // AlertDisplayer's keyboard hiding uses this reference, so each activity sets it when
            // created.
            MainApplication.CurrentActivity = this;

            Window.SetStatusBarColor( new Android.Graphics.Color(Android.Support.V4.Content.ContextCompat.GetColor(this, Resource.Color.main_theme_color_dark)));

            var toolbar = base.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            // The check skips the title and up button if no action bar is available.
            var actionBar = SupportActionBar;
            if (actionBar != null)
            {
                actionBar.Title = vm.TextSource.GetText("EditConnection");
                actionBar.SetDisplayHomeAsUpEnabled(true);
            }
        }

        public override bool OnCreateOptionsMenu(Android.Views.IMenu menu)
        {
            base.MenuInflater.Inflate(Resource.Menu.FormConnection, menu);
            // Replaces the save item's label with localized text from the view model.
            menu.FindItem(Resource.Id.action_save).SetTitle(vm.TextSource.GetText("Save"));

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            InputMethodManager inputManager = GetSystemService(Context.InputMethodService) as InputMethodManager;
            // Both the manager and a focused view are needed to get a window token.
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
