using System;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Views;

namespace Syvatec.Droid
{
    /// <summary>
    /// Drawer side.
    /// </summary>
    public enum Side { RIGHT, LEFT };

    /// <summary>
    /// Delegate to handle ActionBarDrawer open and closed events.
    /// </summary>
    /// <param name="s"></param>
    /// <param name="e"></param>
    public delegate void ActionBarDrawerChangedEventHandler(object s, ActionBarDrawerEventArgs e);
}
