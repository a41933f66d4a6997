/*
 * Shows a gallery grid inside a board panel whose size and column count follow a screen mode, and
 * opens message attachments in another app. OnCreateView inflates the bound layout, finds the
 * root, gallery and grid views, clears _laidOut and passes the fragment to the activity's
 * InitBoardGalleryPanel. Init then sizes those views for one of four modes and must not run before
 * they are found. The view model's ShowDocument event leads to ShowFile with the current message's
 * attachment URL. The toolbar's navigation button closes the panel through the view model.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Preferences;
using Android.Runtime;
using Android.Webkit;
using Android.Widget;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using System;
using Syvatec.Core;
using Syvatec.Core.ViewModels;
using Android.Views;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace Syvatec.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(SyvatecViewModel), Resource.Id.content_frame, false)]
    [Register("BoardGalleryFragment")]
    public class BoardGalleryFragment : MvxFragment<BoardGalleryViewModel>
    {
        private Android.Support.V7.Widget.Toolbar _toolbar;
        private LinearLayout _boardRoot = null;
        private LinearLayout _galleryLayout = null;
        private MvvmCross.Platforms.Android.Binding.Views.MvxGridView _gridview = null;

        /// <summary>
        /// _status is the mode last applied by Init, and _laidOut is false until Init has laid out
        /// the views from the latest OnCreateView.
        /// </summary>
        BoardFragment.EBoardStatus _status;
        private bool _laidOut = false;
        public BoardFragment.EBoardStatus Status { get { return _status; } }
        /// <summary>
        /// Lays the panel out for a screen mode. A call with the current mode does nothing once the
        /// current views are laid out. It uses views found in OnCreateView, so it must run after
        /// that.
        /// </summary>
        public void Init(BoardFragment.EBoardStatus status)
        {
            // Without the _laidOut test, a fragment whose view was recreated would keep unsized
            // views when Init is called again with the same mode.
            if (_status != status || !_laidOut)
            {
                _status = status;
                _laidOut = true;
                // The root stays hidden while its layout parameters change and is shown again once
                // the mode's case has run.
                _boardRoot.Visibility = ViewStates.Gone;
                Point point = new Point();
                // The code reads point.X as the screen width and point.Y as the height, so X > Y
                // below means landscape.
                MainApplication.GetSize(point);
                switch (status)
                {
                    // A layout size of -1 is MATCH_PARENT, so in full screen the root fills its
                    // FrameLayout parent and the grid shows three columns.
                    case BoardFragment.EBoardStatus.FullScreen:
                        _boardRoot.LayoutParameters = new FrameLayout.LayoutParams(-1, -1);
                        // In landscape the gallery leaves room for a board, for example 1920 − 400
                        // = 1520 px when prefered_board_width is 400 px. In portrait it takes the
                        // whole width.
                        if (point.X > point.Y)
                            _galleryLayout.LayoutParameters = new LinearLayout.LayoutParams(point.X - (int)Resources.GetDimension(Resource.Dimension.prefered_board_width), -1);
                        else
                            _galleryLayout.LayoutParameters = new LinearLayout.LayoutParams(point.X, -1);
                        _gridview.NumColumns = 3;
                        break;
                    case BoardFragment.EBoardStatus.RightPanel:
                        // As a right panel the root is fixed at the preferred board width, the
                        // gallery fills it and the grid shows a single column.
                        _boardRoot.LayoutParameters = new FrameLayout.LayoutParams((int)Resources.GetDimension(Resource.Dimension.prefered_board_width), -1);
                        _galleryLayout.LayoutParameters = new LinearLayout.LayoutParams(-1, -1);
                        _gridview.NumColumns = 1;
                        break;
                    case BoardFragment.EBoardStatus.SinglePanel:
                        _boardRoot.LayoutParameters = new FrameLayout.LayoutParams(-1, -1);
                        _galleryLayout.LayoutParameters = new LinearLayout.LayoutParams(-1, -1);
                        // A single panel uses two columns in landscape and one in portrait.
                        if (point.X > point.Y)
                            _gridview.NumColumns = 2;
                        else
                            _gridview.NumColumns = 1;
                        break;
                    case BoardFragment.EBoardStatus.BottomPanel:
                        // The multiplication comes before the division, so integer math keeps
                        // precision: a height of 1080 gives 37800 / 100 = 378 px for the bottom
                        // panel.
                        int height = point.Y * 35 / 100;
                        _boardRoot.LayoutParameters = new FrameLayout.LayoutParams(-1, height) { Gravity = GravityFlags.Bottom };
                        _galleryLayout.LayoutParameters = new LinearLayout.LayoutParams(point.X, -1);
                        _gridview.NumColumns = 2;
                        break;
                }
                _boardRoot.Visibility = ViewStates.Visible;
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // BindingInflate connects the layout to the view model's bindings. The null root means
            // the view is not attached to the container here.
            var view = this.BindingInflate(Resource.Layout.BoardGalleryFragment, null);

            _toolbar = view.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            _toolbar.SetNavigationIcon(Resource.Drawable.arrow);
            _toolbar.NavigationClick += _toolbar_NavigationClick;
            _boardRoot = view.FindViewById<LinearLayout>(Resource.Id.boardRoot);
            _galleryLayout = view.FindViewById<LinearLayout>(Resource.Id.galleryLayout);
            _gridview = view.FindViewById<MvvmCross.Platforms.Android.Binding.Views.MvxGridView>(Resource.Id.image_gallery_grid);
            // This reset makes the next Init lay out these new views even if the mode has not
            // changed.
            _laidOut = false;
            // When no activity instance exists, nothing lays the panel out until someone calls
            // Init.
            SyvatecActivity.Activity?.InitBoardGalleryPanel(this);

            // The handler is added on every OnCreateView, and nothing in this fragment removes it.
            ViewModel.ShowDocument += ViewModel_ShowDocument;
            return view;
        }

        private void ViewModel_ShowDocument(object sender, EventArgs e)
        {
            ShowFile(ViewModel.CurrentMessage.AttachmentURL);
        }

        private void _toolbar_NavigationClick(object sender, Android.Support.V7.Widget.Toolbar.NavigationClickEventArgs e)
        {
            Close();
        }

        public void Close()
        {
            ViewModel.Close();
        }

        /// <summary>
        /// On API 23 and later, ShowFile asks the activity for read access to external storage and
        /// returns without opening anything when RequestPermission returns false.
        /// </summary>
        public void ShowFile(string url)
        {
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.M)
                if (!SyvatecActivity.Activity.RequestPermission(Android.Manifest.Permission.ReadExternalStorage))
                    return;

            try
            {
                string type;
                // The extension comes from the URL's last path segment, for example "pdf" from
                // ".../plan.pdf", and the MIME map turns it into "application/pdf".
                var extension = MimeTypeMap.GetFileExtensionFromUrl(url);
                if (extension != null)
                {
                    type = MimeTypeMap.Singleton.GetMimeTypeFromExtension(extension);
                }
                else
                {
                    type = "";
                }

                var uri = Android.Net.Uri.Parse(url);
                var intent = new Intent(Intent.ActionView);
                // When no type is known, the intent carries only the URI and the system picks a
                // viewer from that alone.
                if (!string.IsNullOrEmpty(type))
                    intent.SetDataAndType(uri, type);
                else
                    intent.SetData(uri);
                try
                {
                    // Any exception from starting the viewer is caught here and shown as a short
                    // toast with the localized text below, so it does not propagate.
                    StartActivityForResult(intent, 0);
                }
                catch (Exception ex)
                {
                    Android.Widget.Toast.MakeText(this.Context, ViewModel.TextSource.GetText("Read External Storage permission allows us to read images. Please allow this permission in App Settings."), Android.Widget.ToastLength.Short).Show();
                }
            }
            catch (Exception ex)
            {
                // The outer catch rethrows with the original stack, so any other failure still
                // reaches the caller.
                throw;
            }
        }
    }
}
