/*
 * Hosts the main screen: a toolbar, a navigation drawer list whose taps switch the shown page
 * through the view model, and a spinner that sets the view model's recent filter. OnCreate may
 * raise the display density on large tablets, wires up the drawer and spinner, and then either
 * restores the page index from the retained non-configuration instance or shows page 0. When the
 * layout contains AdaptDrawerMenu, OnResume locks the drawer open; otherwise the drawer toggles
 * and publishes a refresh message each time it closes. The page index _current is set by
 * ShowFragmentAt and handed to the recreated activity by OnRetainCustomNonConfigurationInstance.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Widget;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Syvatec.Core;
using Android.Support.V4.Widget;
using MvvmCross.Base;
using Android.Views;
using MvvmCross.ViewModels;
using System;
using Android.Content.Res;
using System.Net;
using Android.Graphics.Drawables;
using Android.Graphics;
using MvvmCross;
using MvvmCross.Droid.Support.V7.AppCompat;
using Android.Support.V4.Content;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Syvatec.Droid.Utils;
using Syvatec.Core.Services.Messages;

namespace Syvatec.Droid
{
	// The attribute below allows the view to be opening within the main container
	// https://mvvmcross.com/documentation/fundamentals/presenters?scroll=4253
	[MvxActivityPresentation]
	[Activity (Label = "Syvatec", MainLauncher = true)]
	public class MainActivity : MvxAppCompatActivity<MainViewModel>
	{
		private ActionBarDrawerToggleEx _drawerToggle;
		private ListView _drawerListView;
		private LinearLayout _drawerMenu;
		private RelativeLayout _drawerMenuLayout;
		private DrawerLayout _drawerLayout;
		private Spinner _spinner;
		private Drawable _upIndicator;
		/// <summary>
		/// Index of the shown navigation page. It picks the toolbar mode and is carried across
		/// configuration changes.
		/// </summary>
		private int _current;
		private MainViewModel _vm { get { return ViewModel; } }
		/// <summary>
		/// Set in OnCreate from whether AdaptDrawerMenu exists. OnResume uses it to choose
		/// locked-open or toggling drawer behaviour.
		/// </summary>
		public bool IsDrawerLocked { get; private set; }


		//background stuff
		#region backround
		public static void ConvertSizeClip(Bitmap src, Bitmap dest)
		{
			// Scales src to cover dest, keeping its aspect ratio and centre and cropping any
			// overflow. fromMatrix fits dest's rectangle inside src's, and its inverse maps src
			// over dest. For a 200x100 src and a 100x100 dest, fromMatrix has scale 1 and x offset
			// 50, so src is drawn at x = -50 and only its middle 100x100 shows.
			Canvas canvas = new Canvas(dest);
			RectF srcR = new RectF(0, 0, src.Width, src.Height);
			RectF dstR = new RectF(0, 0, dest.Width, dest.Height);
			Matrix fromMatrix = new Matrix();
			fromMatrix.SetRectToRect(dstR, srcR, Matrix.ScaleToFit.Center);
			Matrix toMatrix = new Matrix();
			fromMatrix.Invert(toMatrix);
			Paint p = new Paint(PaintFlags.Dither);
			canvas.DrawBitmap(src, toMatrix, p);
			p.Dispose(); p = null;
			srcR.Dispose(); srcR = null;
			dstR.Dispose(); dstR = null;
			fromMatrix.Dispose(); toMatrix.Dispose(); toMatrix = null;
			canvas.Dispose(); canvas = null;
		}

		#endregion
		public static void CreateBackground(Android.Views.IWindowManager WindowManager, Android.Content.Res.Resources Resources, Android.Views.Window Window, Android.Widget.RelativeLayout LayoutDrawer)
		{
			// Does nothing when LayoutDrawer is null.
			if(LayoutDrawer != null) LayoutDrawer.SetBackgroundColor(Color.White);
		}

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SetContentView(Resource.Layout.activity_main);

			// Tablets with a diagonal of at least 7 inches may get a higher display density, so
			// layouts scale up with the screen.
			if (Plugin.DeviceInfo.CrossDeviceInfo.Current.Idiom == Plugin.DeviceInfo.Abstractions.Idiom.Tablet)
			{ //is it realy a tablet? xdpi, ydpi
				Android.Content.Res.Configuration configuration = Resources.Configuration;
				if (configuration != null)
				{
					DisplayMetrics metrics = new DisplayMetrics();
					WindowManager.DefaultDisplay.GetMetrics(metrics);
					// Diagonal in inches from pixel counts and physical DPI. For 1920x1200 at 240
					// dpi the sides are 8 and 5 inches, so sqrt(64+25) ≈ 9.4.
					double x = Java.Lang.Math.Pow(metrics.WidthPixels / metrics.Xdpi, 2);
					double y = Java.Lang.Math.Pow(metrics.HeightPixels / metrics.Ydpi, 2);
					double screenInches = Java.Lang.Math.Sqrt(x + y);
					if (screenInches >= 7.0)
					{ //it's a real tablet
						// The target DPI is the longer pixel side divided by 8, and targetScale is
						// the current density times target DPI over current DPI. For 1920x1200
						// with density 1.5 at 240 dpi, targetDensity = 240 and targetScale = 1.5,
						// so the block below runs.
						int targetDensity = (int)(Java.Lang.Math.Max((float)metrics.WidthPixels, (float)metrics.HeightPixels) / 8);
						float targetScale = (float)(metrics.Density * targetDensity / (float)configuration.DensityDpi); 
						if (targetScale > 1)
						{
							metrics.Density = targetScale;
							metrics.ScaledDensity = targetScale;
							// SetTo copies the adjusted density values into the activity's
							// resource metrics.
							Resources.DisplayMetrics.SetTo(metrics);
							configuration.DensityDpi = targetDensity;
							configuration.ScreenWidthDp = (int)(metrics.WidthPixels / targetScale);
							configuration.ScreenHeightDp = (int)(metrics.HeightPixels / targetScale);
							// Uses the longer side times 100 over the target DPI, e.g.
							// 1920*100/240 = 800.
							configuration.SmallestScreenWidthDp = Java.Lang.Math.Max(metrics.WidthPixels, metrics.HeightPixels) * 100 / targetDensity;
						}
					}
				}
			}

			// Lets static helpers such as MainApplication.GetSize reach this activity.
			MainApplication.CurrentActivity = this;
			// Turns off the Expect: 100-continue handshake for HTTP requests made through
			// ServicePointManager in this process.
			ServicePointManager.Expect100Continue = false;
			Window.SetStatusBarColor( new Android.Graphics.Color( ContextCompat.GetColor( this, Resource.Color.colorPrimary ) ) );
			_drawerMenu = base.FindViewById<LinearLayout> (Resource.Id.menu_drawer);
			_drawerMenuLayout = base.FindViewById<RelativeLayout> (Resource.Id.drawer_menu_layout);

			var toolbar = base.FindViewById<Android.Support.V7.Widget.Toolbar> (Resource.Id.toolbar);
			SetSupportActionBar (toolbar);

			_drawerListView = base.FindViewById<ListView> (Resource.Id.right_drawer);
			_drawerListView.ItemClick += (s, e) => ShowFragmentAt (e.Position);


			_drawerLayout = base.FindViewById<DrawerLayout> (Resource.Id.drawer_layout);
			_drawerLayout.FocusableInTouchMode = false;

			_drawerToggle = new ActionBarDrawerToggleEx(this
								,_drawerLayout
								,Resource.String.drawer_open
								,Resource.String.drawer_close
				);
			// Registered as drawer listener so the toggle follows open/close state for its arrow
			// drawable and raises the DrawerClosed event hooked in OnResume.
			_drawerLayout.AddDrawerListener (_drawerToggle);

			var AdaptMenu = base.FindViewById<LinearLayout> (Resource.Id.AdaptDrawerMenu);
			// When the layout includes AdaptDrawerMenu, its left margin is set to the drawer
			// width, so content sits beside a drawer that OnResume locks open.
			if (AdaptMenu != null)
			{
				IsDrawerLocked = true;
				(AdaptMenu.LayoutParameters as ViewGroup.MarginLayoutParams).LeftMargin = (int)Resources.GetDimension(Resource.Dimension.navDrawerSize);
			}
			else 
			{
				IsDrawerLocked = false;
			}
			// Kept so OnResume can set the arrow as the home/up indicator.
			_upIndicator = _drawerToggle.DrawerArrowDrawable;


			_spinner = base.FindViewById<Spinner> (Resource.Id.spinner);
			// Both spinner entries are localized through the view model's text source. The
			// selected text becomes RecentFilter.
			var adapterSpinner = new ArrayAdapter<string>(SupportActionBar.ThemedContext,
				Resource.Layout.support_simple_spinner_dropdown_item, 
				new string[] { _vm.TextSource.GetText ("Recent"), _vm.TextSource.GetText ("Favorites") });
			adapterSpinner.SetDropDownViewResource (Resource.Layout.support_simple_spinner_dropdown_item_right);
			_spinner.Adapter = adapterSpinner;
			_spinner.ItemSelected += Spinner_ItemSelected;
		
			// After a configuration change the retained wrapper supplies the page index, and only
			// the toolbar is reset, without navigating again. On a fresh start page 0 is shown.
			if (LastCustomNonConfigurationInstance is Utils.JavaWrapper<MainActivityAdapterWrapper> wrapper)
			{
				var mainActAdapWrap = wrapper.Item;
				_current = mainActAdapWrap.Current;
				SetToolbar (_current);
			} else {
				ShowFragmentAt (0);
			}
		}

		protected override void OnResume()
		{
			base.OnResume();
			if (IsDrawerLocked)
			{
				// Locked-open mode uses a transparent scrim so content beside the drawer is not
				// dimmed, and it hides the home/up button.
				_drawerLayout.SetScrimColor((int)Android.Graphics.Color.Transparent);
				_drawerLayout.SetDrawerLockMode(DrawerLayout.LockModeLockedOpen);
				SupportActionBar.SetDisplayHomeAsUpEnabled(false);
			}
			else
			{
				// Removing the handler before adding it keeps exactly one DrawerClosed handler no
				// matter how often OnResume runs.
				_drawerToggle.DrawerClosed -= _drawerToggle_DrawerClosed;
				_drawerToggle.DrawerClosed += _drawerToggle_DrawerClosed;
				_drawerLayout.SetDrawerLockMode(DrawerLayout.LockModeUnlocked);
				SupportActionBar.SetDisplayHomeAsUpEnabled(true);
				SupportActionBar.SetHomeAsUpIndicator(_upIndicator);
				// In unlocked mode the drawer is closed on every resume.
				_drawerLayout.CloseDrawer(_drawerMenu);
			}
			MainApplication.CurrentActivity = this;
		}

		protected override void OnDestroy()
		{
			_drawerMenuLayout = null;
			_drawerToggle.DrawerClosed -= _drawerToggle_DrawerClosed;
			_drawerToggle?.Dispose();
			_upIndicator?.Dispose();
			_drawerToggle = null;
			_drawerListView = null;
			_drawerMenu = null;
			_drawerLayout = null;
			_upIndicator = null;
			_spinner.ItemSelected -= Spinner_ItemSelected;
			_spinner = null;
			base.OnDestroy();
		}

		public class MainActivityAdapterWrapper
		{
			public int Current {get; set;}
		}
		public override Java.Lang.Object OnRetainCustomNonConfigurationInstance ()
		{
			// The base result is discarded. Only the current page index is handed to the recreated
			// activity, where OnCreate reads it back.
			base.OnRetainCustomNonConfigurationInstance ();
			return new Utils.JavaWrapper<MainActivityAdapterWrapper> (new MainActivityAdapterWrapper () { Current = _current });
		}


		private void _drawerToggle_DrawerClosed (object s, ActionBarDrawerEventArgs e)
		{
			// Each drawer close broadcasts a RefreshListMessage through the MvvmCross messenger to
			// its subscribers.
			RefreshListMessage msg = new RefreshListMessage (this);
			Mvx.Resolve<IMvxMessenger> ().Publish (msg);
		}

		private void Spinner_ItemSelected (object sender, AdapterView.ItemSelectedEventArgs e)
		{
			// The filter is the displayed, localized text of the selected entry, not its index.
			_vm.RecentFilter = _spinner.GetItemAtPosition(e.Position).ToString();
		}

		private void SetToolbar (int position)
		{
			// Page 0 shows the Recent/Favorites spinner in place of the title. Other pages show
			// the title and make the spinner invisible while it keeps its space.
			if (position == 0) {
				SupportActionBar.SetDisplayShowTitleEnabled (false);
				_spinner.Visibility = ViewStates.Visible;
			} else {
				SupportActionBar.SetDisplayShowTitleEnabled (true);
				_spinner.Visibility = ViewStates.Invisible;
			}
			// MenuItems must be a Collection<NavMenuItemViewModel> that holds an item at this
			// position.
			Title = (ViewModel.MenuItems as System.Collections.ObjectModel.Collection<Syvatec.Core.ViewModels.NavMenuItemViewModel>) [position].Label;
		}

		private void ShowFragmentAt(int position)
		{
			// Records the index, has the view model navigate, updates the toolbar, and closes the
			// drawer unless it is locked open.
			_current = position;
			ViewModel.NavigateTo (position);
			SetToolbar (position);
			if (!IsDrawerLocked) {
				_drawerLayout.CloseDrawer (_drawerMenu);
			}
		}

		protected override void OnPostCreate(Bundle savedInstanceState)
		{
			base.OnPostCreate(savedInstanceState);
		}

		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			// The drawer toggle handles the home button to open or close the drawer. Other items
			// fall through to the base handler.
			if (_drawerToggle.OnOptionsItemSelected (item)) {
				return true;
			}
			return base.OnOptionsItemSelected (item);
		}
			
		protected override void OnActivityResult (int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult (requestCode, resultCode, data);
		}
	}
}
