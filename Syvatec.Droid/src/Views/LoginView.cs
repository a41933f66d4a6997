/*
 * Activity bound to LoginViewModel that shows the login layout with a toolbar titled from the
 * "Login" text and an up button that navigates back. It inflates no menu of its own, so only the
 * up button is handled here, after the soft keyboard is hidden.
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
    [Activity ()]
    public  class LoginView : MvxAppCompatActivity<LoginViewModel>
    {
        public LoginViewModel vm
        {
            get
            {
                return base.ViewModel;
            }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Must come before the toolbar lookup, which searches this layout.
            SetContentView(Resource.Layout.ActivityLogin);

            // Makes this the activity that AlertDisplayer's keyboard hiding targets.
            MainApplication.CurrentActivity = this;

            Window.SetStatusBarColor( new Android.Graphics.Color(Android.Support.V4.Content.ContextCompat.GetColor(this, Resource.Color.main_theme_color_dark)));

            var toolbar = base.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            var actionBar = SupportActionBar;
            if (actionBar != null)
            {
                actionBar.Title = vm.TextSource.GetText("Login");
                // The up arrow shown here arrives as Home in OnOptionsItemSelected.
                actionBar.SetDisplayHomeAsUpEnabled(true);
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Hides the keyboard for any selected item before dispatching it.
            InputMethodManager inputManager = GetSystemService(Context.InputMethodService) as InputMethodManager;
            if (inputManager != null && Window.CurrentFocus != null)
                inputManager.HideSoftInputFromWindow(Window.CurrentFocus.WindowToken, HideSoftInputFlags.None);

            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    this.OnBackPressed();
                    return true;

                default:
                    return base.OnOptionsItemSelected(item);
            }
        }
    }
}
