/*
 * Launcher activity shown first, in portrait, with the splash theme; NoHistory keeps it off the
 * back stack once it is left. After creation, it fills the version text view, if the layout has
 * one, from the application's version value.
 */
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using MvvmCross.Droid.Support.V7.AppCompat;
using Plugin.CurrentActivity;

namespace Syvatec.Droid
{
    [Android.App.Activity(
        MainLauncher = true,
        NoHistory = true,
        Theme = "@style/MyTheme.Splash",
        ScreenOrientation = ScreenOrientation.Portrait)]
    public class SplashScreen : MvxSplashScreenAppCompatActivity
    {
        public SplashScreen() : base(Resource.Layout.SplashScreen)
        {
        }

        protected override void OnPostCreate(Bundle savedInstanceState)
        {
            base.OnPostCreate(savedInstanceState);
            var version = FindViewById<TextView>(Resource.Id.version);
            if (version != null)
                version.Text = "version " + MainApplication.AppVersion;
        }
    }
}
