/*
 * Extends the support-library drawer toggle so that subscribers to DrawerClosed get the closed
 * drawer view.
 */
using Android.App;
using Android.Support.V4.Widget;
using Android.Views;

namespace Syvatec.Droid
{
    /// <summary>
    /// Drawer toggle that reports the drawer closing as an event.
    /// </summary>
    public class ActionBarDrawerToggleEx : Android.Support.V7.App.ActionBarDrawerToggle
    {
        public event ActionBarDrawerChangedEventHandler DrawerClosed;

        public ActionBarDrawerToggleEx(Activity activity, DrawerLayout drawerLayout, int openDrawerContentDescRes, int closeDrawerContentDescRes)
            : base(activity, drawerLayout, openDrawerContentDescRes, closeDrawerContentDescRes)
        {
        }

        public override void OnDrawerClosed(View drawerView)
        {
            base.OnDrawerClosed(drawerView);
            // Raised after the base handling has run; with no subscribers nothing is sent.
            DrawerClosed?.Invoke(this, new ActionBarDrawerEventArgs { DrawerView = drawerView });
        }
    }
}
