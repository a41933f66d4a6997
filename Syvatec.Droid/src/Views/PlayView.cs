/*
 * Screen for starting a connection: it shows the play layout, registers itself as the current
 * activity, colours the status bar and sets the toolbar as the action bar with a localized title
 * and an up arrow. Selecting an options item first hides the soft keyboard; Home then goes back,
 * the login item runs the view model's StartCommand, and any other item goes to the base class.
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
    public  class PlayView : MvxAppCompatActivity<PlayViewModel>
    {
        /// <summary>
        /// Typed shortcut over base.ViewModel.
        /// </summary>
        public PlayViewModel vm
        {
            get
            {
                return base.ViewModel;
            }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.ActivityPlayView);

            // Registers this screen as the current activity for AlertDisplayer.
            MainApplication.CurrentActivity = this;

            // The colour is read from a resource as an int and wrapped in a Color, and
            // SetStatusBarColor exists only from API 21.
            Window.SetStatusBarColor( new Android.Graphics.Color(Android.Support.V4.Content.ContextCompat.GetColor(this, Resource.Color.main_theme_color_dark)));

            var toolbar = base.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            // This must run before SupportActionBar is read below, or the action bar would be
            // null.
            SetSupportActionBar(toolbar);

            var actionBar = SupportActionBar;
            // With no action bar, the title and up arrow are simply skipped.
            if (actionBar != null)
            {
                actionBar.Title = vm.TextSource.GetText("StartConnection");
                actionBar.SetDisplayHomeAsUpEnabled(true);
            }
        }

        public override bool OnCreateOptionsMenu(Android.Views.IMenu menu)
        {
            base.MenuInflater.Inflate(Resource.Menu.options_menu_connect, menu);
            // The login item's title is localized at runtime.
            menu.FindItem(Resource.Id.action_login).SetTitle(vm.TextSource.GetText("Login"));

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Hides the keyboard before StartCommand runs, so it does not cover the session
            // screen.
            InputMethodManager inputManager = GetSystemService(Context.InputMethodService) as InputMethodManager;
            // With no focused view there is no window token to pass, so the keyboard is left as it
            // is.
            if (inputManager != null && Window.CurrentFocus != null)
                inputManager.HideSoftInputFromWindow(Window.CurrentFocus.WindowToken, HideSoftInputFlags.None);

            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    // Up acts like the hardware back button, not parent navigation.
                    this.OnBackPressed();
                    return true;

                // The login item starts the session through StartCommand.
                case Resource.Id.action_login:
                    ViewModel.StartCommand.Execute();
                    return true;

                default:
                    return base.OnOptionsItemSelected(item);
            }
        }
    }
}
