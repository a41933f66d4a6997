using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Widget;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Navigation;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Services;
using Syvatec.Core.ViewModels;
using Syvatec.Droid.Fragments;
using Syvatec.Droid.Utils;

namespace Syvatec.Droid
{
    /// <summary>
    /// The logged-in session. The drawer holds the application list (fragment_content) or the
    /// function list of the chosen application (fragment_frame); the main area shows the form of
    /// the active function, which this activity places itself, and boards slide over it
    /// (content_frame). Only one session activity exists at a time, reachable through Activity.
    /// </summary>
    [MvxActivityPresentation]
    [Activity(Label = "Syvatec")]
    public class SyvatecActivity : MvxAppCompatActivity<SyvatecViewModel>
    {
        private const int REQUEST_PERMISSION = 1;

        public static SyvatecActivity Activity { get; private set; }

        private ISyvatecService _syvatecService;
        private DrawerLayout _drawerLayout;
        private ActionBarDrawerToggleEx _drawerToggle;
        private FrameLayout _drawerMenu;
        private FrameLayout _fragmentContent;
        private FrameLayout _fragmentFrame;
        private FrameLayout _dynamicFrame;
        private FrameLayout _contentFrame;
        private DebugOutput _debugOutput;

        /// <summary>
        /// The form on screen; null while no function shows a form.
        /// </summary>
        public DynamicFragment CurrentDynamicFragment { get; private set; }

        public Drawable IconDrawer => _drawerToggle?.DrawerArrowDrawable;

        public bool HasCamera => PackageManager.HasSystemFeature(PackageManager.FeatureCamera);

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Activity = this;
            SetContentView(Resource.Layout.activity_syvatec);

            SetSupportActionBar(FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar));
            _drawerLayout = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);
            _drawerMenu = FindViewById<FrameLayout>(Resource.Id.left_drawer);
            _fragmentContent = FindViewById<FrameLayout>(Resource.Id.fragment_content);
            _fragmentFrame = FindViewById<FrameLayout>(Resource.Id.fragment_frame);
            _dynamicFrame = FindViewById<FrameLayout>(Resource.Id.dynamic_frame);
            _contentFrame = FindViewById<FrameLayout>(Resource.Id.content_frame);

            _drawerToggle = new ActionBarDrawerToggleEx(this, _drawerLayout, Resource.String.drawer_open, Resource.String.drawer_close);
            _drawerLayout.AddDrawerListener(_drawerToggle);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeAsUpIndicator(IconDrawer);

            _syvatecService = Mvx.Resolve<ISyvatecService>();
            _syvatecService.DisplayDynamic += SyvatecService_DisplayDynamic;
            _syvatecService.ReloadDynamic += SyvatecService_ReloadDynamic;
            _syvatecService.ApplicationsLoaded += SyvatecService_ApplicationsLoaded;
            _syvatecService.FunctionsLoaded += SyvatecService_FunctionsLoaded;
            _syvatecService.SelectedFunction += SyvatecService_SelectedFunction;
            _syvatecService.ExitConnection += SyvatecService_ExitConnection;
        }

        protected override void OnDestroy()
        {
            _syvatecService.DisplayDynamic -= SyvatecService_DisplayDynamic;
            _syvatecService.ReloadDynamic -= SyvatecService_ReloadDynamic;
            _syvatecService.ApplicationsLoaded -= SyvatecService_ApplicationsLoaded;
            _syvatecService.FunctionsLoaded -= SyvatecService_FunctionsLoaded;
            _syvatecService.SelectedFunction -= SyvatecService_SelectedFunction;
            _syvatecService.ExitConnection -= SyvatecService_ExitConnection;
            _drawerLayout.RemoveDrawerListener(_drawerToggle);
            _drawerToggle.Dispose();
            _drawerToggle = null;
            if (Activity == this)
                Activity = null;
            if (Core.App.DebugOutput == _debugOutput)
                Core.App.DebugOutput = null;
            CurrentDynamicFragment = null;
            base.OnDestroy();
        }

        protected override void OnPostCreate(Bundle savedInstanceState)
        {
            base.OnPostCreate(savedInstanceState);
            _drawerToggle.SyncState();
        }

        #region Service events

        /// <summary>
        /// Shows the form of the action, in a new fragment when the action is another function;
        /// with no action, no form is left and the function list comes back. Either way the next
        /// function switch, which waits for the display, is released.
        /// </summary>
        private void SyvatecService_DisplayDynamic(object sender, DynamicArgs e)
        {
            if (e.Action?.ViewModel?.Current == null)
            {
                RemoveDynamicFragment(CurrentDynamicFragment);
                OpenDrawer(true);
                _syvatecService.ActiveFunctionCompleted();
                return;
            }

            if (CurrentDynamicFragment?.ViewModel != e.Action.ViewModel)
            {
                var fragment = new DynamicFragment() { ViewModel = e.Action.ViewModel };
                RemoveDynamicFragment(CurrentDynamicFragment);
                CurrentDynamicFragment = fragment;
                SupportFragmentManager.BeginTransaction().Replace(Resource.Id.dynamic_frame, fragment).CommitAllowingStateLoss();
            }
            CurrentDynamicFragment.Display(e.Name);
        }

        private void SyvatecService_ReloadDynamic(object sender, EventArgs e)
        {
            RunOnUiThread(() => CurrentDynamicFragment?.Display(null));
        }

        private void SyvatecService_ApplicationsLoaded(object sender, EventArgs e)
        {
            RunOnUiThread(() =>
            {
                _fragmentContent.Visibility = ViewStates.Visible;
                _fragmentFrame.Visibility = ViewStates.Gone;
                OpenDrawer(true);
            });
        }

        private void SyvatecService_FunctionsLoaded(object sender, EventArgs e)
        {
            _fragmentContent.Visibility = ViewStates.Gone;
            _fragmentFrame.Visibility = ViewStates.Visible;
        }

        private void SyvatecService_SelectedFunction(object sender, EventArgs e)
        {
            _drawerLayout.CloseDrawer(_drawerMenu);
        }

        /// <summary>
        /// Leaving the session logs out and closes the socket (Clear), then goes back to the
        /// connection list below this activity.
        /// </summary>
        private void SyvatecService_ExitConnection(object sender, EventArgs e)
        {
            _syvatecService.Clear();
            RunOnUiThread(() =>
            {
                RemoveDynamicFragment(CurrentDynamicFragment);
                Mvx.Resolve<IMvxNavigationService>().Close(ViewModel);
            });
        }

        #endregion

        /// <summary>
        /// Takes a form's fragment off the screen; a fragment that is not shown is ignored.
        /// </summary>
        public void RemoveDynamicFragment(DynamicFragment fragment)
        {
            if (fragment == null)
                return;
            if (CurrentDynamicFragment == fragment)
            {
                CurrentDynamicFragment = null;
                Title = string.Empty;
            }
            if (fragment.IsAdded)
                SupportFragmentManager.BeginTransaction().Remove(fragment).CommitAllowingStateLoss();
        }

        public void ShowApplications()
        {
            _syvatecService.ShowApplications();
        }

        /// <summary>
        /// Debug on, the trace of services and statements is collected; off, nothing is traced.
        /// </summary>
        public void SetDebug(bool on)
        {
            ViewModel.IsDebug = on;
            Core.App.DebugOutput = on ? DebugOutput : null;
        }

        /// <summary>
        /// The session's trace, kept while debug is switched off and on again.
        /// </summary>
        public DebugOutput DebugOutput => _debugOutput ?? (_debugOutput = new DebugOutput(this));

        public void OpenDrawer(bool animate)
        {
            _drawerLayout.OpenDrawer(_drawerMenu, animate);
        }

        #region Board panels

        /// <summary>
        /// Phones show boards over the whole screen one pane at a time. Tablets show them beside a
        /// form on the right (landscape) or below it (portrait), or full screen without a form.
        /// The form area gives the board its room.
        /// </summary>
        private BoardFragment.EBoardStatus InitPanel()
        {
            var status = BoardFragment.EBoardStatus.SinglePanel;
            if (Plugin.DeviceInfo.CrossDeviceInfo.Current.Idiom == Plugin.DeviceInfo.Abstractions.Idiom.Tablet)
            {
                var size = new Point();
                WindowManager.DefaultDisplay.GetSize(size);
                status = CurrentDynamicFragment == null ? BoardFragment.EBoardStatus.FullScreen
                    : size.X > size.Y ? BoardFragment.EBoardStatus.RightPanel : BoardFragment.EBoardStatus.BottomPanel;

                int width = (int)Resources.GetDimension(Resource.Dimension.board_list_width);
                var margins = (ViewGroup.MarginLayoutParams)_dynamicFrame.LayoutParameters;
                margins.RightMargin = status == BoardFragment.EBoardStatus.RightPanel ? width : 0;
                margins.BottomMargin = status == BoardFragment.EBoardStatus.BottomPanel ? size.Y * 35 / 100 : 0;
                _dynamicFrame.RequestLayout();
                if (status == BoardFragment.EBoardStatus.RightPanel)
                    _contentFrame.LayoutParameters = new FrameLayout.LayoutParams(width, ViewGroup.LayoutParams.MatchParent) { Gravity = GravityFlags.End };
            }
            return status;
        }

        public void InitChatPanel(BoardFragment fragment)
        {
            fragment.Init(InitPanel());
        }

        public void InitBoardGalleryPanel(BoardGalleryFragment fragment)
        {
            fragment.Init(InitPanel());
        }

        /// <summary>
        /// Gives the form back the room a board panel took.
        /// </summary>
        public void RestoreState()
        {
            var margins = (ViewGroup.MarginLayoutParams)_dynamicFrame.LayoutParameters;
            margins.RightMargin = 0;
            margins.BottomMargin = 0;
            _dynamicFrame.RequestLayout();
            _contentFrame.LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
        }

        #endregion

        #region Permissions and results

        /// <summary>
        /// True when the permission is held; otherwise it is asked for and the caller has to start
        /// again once it is granted.
        /// </summary>
        public bool RequestPermission(string permission)
        {
            if (ContextCompat.CheckSelfPermission(this, permission) == Permission.Granted)
                return true;
            ActivityCompat.RequestPermissions(this, new[] { permission }, REQUEST_PERMISSION);
            return false;
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            if (requestCode == REQUEST_PERMISSION && !PermissionUtil.VerifyPermissions(grantResults))
                Toast.MakeText(this, ViewModel.TextSource.GetText("Permission denied"), ToastLength.Short).Show();
        }

        /// <summary>
        /// Pictures the form asked for come back here and go on to the form.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            CurrentDynamicFragment?.OnActivityResult(requestCode, (int)resultCode, data);
        }

        #endregion

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (_drawerToggle.OnOptionsItemSelected(item))
                return true;
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Back closes the drawer, the board or its gallery first; otherwise it opens the drawer, since leaving
        /// the session goes through its exit command.
        /// </summary>
        public override void OnBackPressed()
        {
            if (_drawerLayout.IsDrawerOpen(_drawerMenu))
                _drawerLayout.CloseDrawer(_drawerMenu);
            else if (BoardFragment.Self != null)
            {
                if (BoardFragment.Self.OnBackClick())
                    BoardFragment.Self.Close();
            }
            else if (SupportFragmentManager.FindFragmentById(Resource.Id.content_frame) is BoardGalleryFragment gallery)
                gallery.Close();
            else
                OpenDrawer(true);
        }
    }
}
