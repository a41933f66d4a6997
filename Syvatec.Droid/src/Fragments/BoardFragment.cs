/*
 * Shows a list of boards and a chat panel for the selected board in one fragment, and arranges
 * them in one of four layouts picked through Init. OnCreateView finds the views and subscribes to
 * the view model's events for opening a chat, showing a message or document, and attaching files.
 * It then hands itself to the activity, which calls Init with a mode; Init swaps the toolbar
 * navigation handlers and sizes each pane. Files picked from the document chooser, gallery or
 * camera come back through OnActivityResult, which uploads them and sends a chat message that
 * references the upload. Busy messages on the messenger bracket each upload, and the static Self
 * points at the live instance from OnCreateView until OnDestroyView or Close.
 */
using System;
using Android.Accounts;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using MvvmCross;
using MvvmCross.Binding.Binders;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Plugin.CurrentActivity;
using Square.Picasso;
using static Syvatec.Core.App;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Services.Messages;
using Syvatec.Core.ViewModels;
using Syvatec.Core.WebSocket.Objects;
using Android.Preference;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android;
using MvvmCross.Platforms.Android.Views.Base;
using Syvatec.Droid.Adapter;

namespace Syvatec.Droid.Fragments
{
    
    /// <summary>
    /// The presenter places this fragment in the content_frame container of the view shown for
    /// SyvatecViewModel.
    /// </summary>
    [MvxFragmentPresentation(typeof(SyvatecViewModel), Resource.Id.content_frame)]
    [Register("BoardFragment")]
    public class BoardFragment : MvxFragment<BoardViewModel>
    {
        /// <summary>
        /// Set in OnCreateView and cleared in OnDestroyView and Close, so code that reaches the
        /// fragment through this field gets null once its views are gone.
        /// </summary>
        public static BoardFragment Self;

        /// <summary>
        /// The layout modes Init can apply. Unknown is the starting value, and OnCreateView resets
        /// to it so that the next Init lays out again; no case in Init handles Unknown itself.
        /// </summary>
        public enum EBoardStatus
        {
            Unknown,
            FullScreen,
            SinglePanel,
            RightPanel,
            BottomPanel
        };

        /// <summary>
        /// The mode Init last applied. Init compares against it to skip repeated layout, and
        /// OnBackClick and _vm_ShowChat read it.
        /// </summary>
        EBoardStatus _status = EBoardStatus.Unknown;
        public EBoardStatus Status {  get { return _status; } }

        /// <summary>
        /// Returns at once when the mode is unchanged. Otherwise it hides the root, removes every
        /// navigation handler, sets the view model's Story, sizes and shows each pane for the mode,
        /// and then shows the root again. It needs the views and the chat adapter from
        /// OnCreateView, because each case sets IsCompact on that adapter.
        /// </summary>
        public void Init(EBoardStatus status)
        {
            if (_status != status)
            {
                _status = status;
                // The root stays hidden while its children's layout parameters are swapped, and it
                // is shown again after the switch.
                _boardRoot.Visibility = ViewStates.Gone;

                // Each case attaches only the handlers it needs, so all three are removed first.
                // Without this, a handler would stack up each time the mode changes; removing a
                // handler that is not attached has no effect.
                _toolbar.NavigationClick -= _toolbar_NavigationClick;
                _toolbarChat.NavigationClick -= _toolbarChat_NavigationClick;
                _toolbar.NavigationClick -= _toolbar_OpenDrawerClick;

                switch (status)
                {
                    // The board list has a fixed width of board_list_width, and the chat takes the
                    // width that is left, with both panes visible.
                    case EBoardStatus.FullScreen:
                        {
                            ViewModel.Story = BoardViewModel.EBoardStory.Unknown;

                            _boardRoot.LayoutParameters = new FrameLayout.LayoutParams(FrameLayout.LayoutParams.MatchParent, FrameLayout.LayoutParams.MatchParent);
                            _boardLayout.LayoutParameters = new LinearLayout.LayoutParams((int)Resources.GetDimension(Resource.Dimension.board_list_width), LinearLayout.LayoutParams.MatchParent);
                            _boardLayout.Visibility = ViewStates.Visible;

                            Android.Graphics.Point size = new Android.Graphics.Point();

                            MainApplication.GetSize(size);

                            // A width greater than the height counts as landscape. At 1920x1080
                            // with board_list_width of 300 px, the chat gets 1920 - 300 * 2 = 1320
                            // px with full rows and no toolbar icon. At 1080x1920 the chat gets
                            // 1080 - 300 = 780 px with compact rows, and the icon opens the
                            // drawer.
                            if (size.X > size.Y)
                            {
                                _chatLayout.LayoutParameters = new LinearLayout.LayoutParams(size.X - (int)Resources.GetDimension(Resource.Dimension.board_list_width) * 2, LinearLayout.LayoutParams.MatchParent);
                                ((_listViewChat.Adapter as GroupedChatListAdapter)).IsCompact = false;
                                _toolbar.NavigationIcon = null;
                            }
                            else
                            {
                                _chatLayout.LayoutParameters = new LinearLayout.LayoutParams(size.X - (int)Resources.GetDimension(Resource.Dimension.board_list_width), LinearLayout.LayoutParams.MatchParent);
                                ((_listViewChat.Adapter as GroupedChatListAdapter)).IsCompact = true;
                                _toolbar.NavigationIcon = SyvatecActivity.Activity?.IconDrawer;
                                _toolbar.NavigationClick += _toolbar_OpenDrawerClick;
                            }

                            _toolbarChat.NavigationIcon = null;
                            _chatLayout.Visibility = ViewStates.Visible;
                            _leftBorder.Visibility = ViewStates.Gone;
                            _internalBorder.Visibility = ViewStates.Visible;
                            // The camera button shows only while the view model reports IsEmpty.
                            _sendCamera.Visibility = ViewModel.IsEmpty ? ViewStates.Visible : ViewStates.Gone;

                        }
                        break;
                    // The whole fragment becomes a strip board_list_width wide that shows only the
                    // chat at first. The left arrow on the board toolbar closes the fragment, and
                    // the right arrow on the chat toolbar switches back to the board list.
                    case EBoardStatus.RightPanel:
                        {
                            ViewModel.Story = BoardViewModel.EBoardStory.Chat;

                            _boardRoot.LayoutParameters = new FrameLayout.LayoutParams((int)Resources.GetDimension(Resource.Dimension.board_list_width), LinearLayout.LayoutParams.MatchParent);
                            _boardLayout.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent);
                            _chatLayout.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent);

                            _toolbar.SetNavigationIcon(Resource.Drawable.arrow_left);
                            _toolbarChat.SetNavigationIcon(Resource.Drawable.arrow_right);

                            _boardLayout.Visibility = ViewStates.Gone;
                            _leftBorder.Visibility = ViewStates.Visible;
                            _internalBorder.Visibility = ViewStates.Gone;
                            _sendCamera.Visibility = ViewStates.Gone;
                            _chatLayout.Visibility = ViewStates.Visible;
                            _toolbar.NavigationClick += _toolbar_NavigationClick;
                            _toolbarChat.NavigationClick += _toolbarChat_NavigationClick;
                            ((_listViewChat.Adapter as GroupedChatListAdapter)).IsCompact = true;
                        }
                        break;
                    // Same panes and handlers as RightPanel, but the root fills its parent, and
                    // the camera button follows IsEmpty.
                    case EBoardStatus.SinglePanel:
                        {
                            ViewModel.Story = BoardViewModel.EBoardStory.Chat;


                            _boardRoot.LayoutParameters = new FrameLayout.LayoutParams(FrameLayout.LayoutParams.MatchParent, FrameLayout.LayoutParams.MatchParent);
                            _boardLayout.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent);
                            _chatLayout.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent);

                            _toolbar.SetNavigationIcon(Resource.Drawable.arrow_left);
                            _toolbarChat.SetNavigationIcon(Resource.Drawable.arrow_right);

                            _boardLayout.Visibility = ViewStates.Gone;
                            _leftBorder.Visibility = ViewStates.Visible;
                            _internalBorder.Visibility = ViewStates.Gone;
                            _sendCamera.Visibility = ViewModel.IsEmpty ? ViewStates.Visible : ViewStates.Gone; ;
                            _chatLayout.Visibility = ViewStates.Visible;
                            _toolbar.NavigationClick += _toolbar_NavigationClick;
                            _toolbarChat.NavigationClick += _toolbarChat_NavigationClick;
                            ((_listViewChat.Adapter as GroupedChatListAdapter)).IsCompact = true;
                        }
                        break;
                    // Both panes sit side by side in a strip anchored to the bottom of the screen.
                    // Only the board toolbar gets a back arrow, and it closes the fragment.
                    case EBoardStatus.BottomPanel:
                        {

                            ViewModel.Story = BoardViewModel.EBoardStory.Unknown;

                            Android.Graphics.Point size = new Android.Graphics.Point();

                            MainApplication.GetSize(size);

                            // Multiplying before dividing keeps the integer result exact enough: a
                            // screen 1920 px tall gives 1920 * 35 / 100 = 672 px.
                            int height = size.Y * 35 / 100;
                            _boardRoot.LayoutParameters = new FrameLayout.LayoutParams(FrameLayout.LayoutParams.MatchParent, height) { Gravity = GravityFlags.Bottom };
                            _boardLayout.LayoutParameters = new LinearLayout.LayoutParams((int)Resources.GetDimension(Resource.Dimension.board_list_width), LinearLayout.LayoutParams.MatchParent);
                            _boardLayout.Visibility = ViewStates.Visible;


                            // The chat takes the width left beside the list: 1080 - 300 = 780 px
                            // on a 1080 px wide screen with a 300 px list.
                            _chatLayout.LayoutParameters = new LinearLayout.LayoutParams(size.X - (int)Resources.GetDimension(Resource.Dimension.board_list_width), LinearLayout.LayoutParams.MatchParent);
                            ((_listViewChat.Adapter as GroupedChatListAdapter)).IsCompact = true;
                            _toolbar.SetNavigationIcon(Resource.Drawable.arrow_left);
                            _toolbar.NavigationClick += _toolbar_NavigationClick;

                            _toolbarChat.NavigationIcon = null;
                            _chatLayout.Visibility = ViewStates.Visible;
                            _leftBorder.Visibility = ViewStates.Gone;
                            _internalBorder.Visibility = ViewStates.Visible;
                            _sendCamera.Visibility = ViewModel.IsEmpty ? ViewStates.Visible : ViewStates.Gone; ;
                        }
                        break;
                }

                _boardRoot.Visibility = ViewStates.Visible;
            }
        }


        /// <summary>
        /// Returns true when the caller should go on with its own back handling, and false when the
        /// fragment used the press. In the two narrow modes, a visible chat is swapped back to the
        /// board list, the same as tapping the chat toolbar arrow. Unknown reaches the final
        /// return.
        /// </summary>
        public bool OnBackClick()
        {
            switch(_status)
            {
                case EBoardStatus.FullScreen:
                    return true;
                case EBoardStatus.RightPanel:
                    if (_chatLayout.Visibility == ViewStates.Visible)
                    {
                        // The handler ignores its sender and arguments, so passing nulls is
                        // enough.
                        _toolbarChat_NavigationClick(null, null);
                        return false;
                    }
                    return true;
                case EBoardStatus.SinglePanel:
                    if (_chatLayout.Visibility == ViewStates.Visible)
                    {
                        _toolbarChat_NavigationClick(null, null);
                        return false;
                    }
                    return true;
                case EBoardStatus.BottomPanel:
                    return true;
            }

            return true;
        }

        public override View OnCreateView(LayoutInflater inflater,
            ViewGroup container,
            Bundle savedInstanceState)
        {
            // Self is set before the activity is told about this fragment in InitChatPanel below.
            Self = this;
            // Pan mode moves the window to keep the focused input visible instead of resizing the
            // layout when the soft keyboard opens.
            Activity.Window.SetSoftInputMode(SoftInput.AdjustPan);

            base.OnCreateView(inflater, container, savedInstanceState);
            // Inflating through the binding context attaches the layout's bindings to the view
            // model. The view from the base call is not used.
            _view = this.BindingInflate(Resource.Layout.fragment_board, null);

            _toolbar = _view.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            _toolbar.InflateMenu(Resource.Menu.board_menu);

            // The filter menu item's action view is a SearchView. JavaCast turns the plain View
            // wrapper into that type so that its query events can be handled, and each text change
            // is written to Filter.
            var o = _toolbar.Menu.FindItem(Resource.Id.menu_filter);
            View v = o.ActionView;

            _searchView = v.JavaCast<Android.Support.V7.Widget.SearchView>();
            _searchView.QueryTextChange += (s, e) =>
            {
                this.ViewModel.Filter = e.NewText;

            };

            _toolbarChat = _view.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar_chat);

            _leftBorder = _view.FindViewById(Resource.Id.layout_board_border) as LinearLayout;
            _internalBorder = _view.FindViewById(Resource.Id.layout_board_internalBorder) as LinearLayout;
            _boardRoot = _view.FindViewById<LinearLayout>(Resource.Id.layout_board);
            _boardLayout = _view.FindViewById(Resource.Id.listLayout) as LinearLayout;
            _chatLayout = _view.FindViewById(Resource.Id.layout_chat) as LinearLayout;
            _chatListLayout = _view.FindViewById(Resource.Id.list_chat) as LinearLayout;



            _spinner = _view.FindViewById<Spinner>(Resource.Id.board_spinner);

            // Index 0 is the localized "Recent" and index 1 is "Available". The selected position
            // is written to AvailableFilter as that number.
            ArrayAdapter<string> adapter = new ArrayAdapter<string>(SyvatecActivity.Activity?.SupportActionBar.ThemedContext, Resource.Layout.template_spinner_item, new string[] { ViewModel.TextSource.GetText("Recent"), ViewModel.TextSource.GetText("Available") });
            adapter.SetDropDownViewResource(Resource.Layout.template_spinner_item_dropdown);

            _spinner.Adapter = adapter;

            _spinner.ItemSelected += (s, e) =>
            {
                this.ViewModel.AvailableFilter = e.Position;
            };

            //Init colors4 converter
            if (Colors4Converter.Count == 0)
            {
                var normalColor = this.Context.GetColorFromAttribute(Android.Resource.Attribute.ColorForeground);
                // Alpha 138 of 255 makes the foreground color about 54% opaque.
                normalColor.A = 138;

                Colors4Converter.Add("normal", normalColor);
                Colors4Converter.Add("accent", this.Context.GetColorFromAttribute(Android.Resource.Attribute.ColorAccent));
            }

            _listView = _view.FindViewById<MvxListView>(Resource.Id.layout_board_listView);


            // The adapter gets the fragment's binding context so its item templates bind to the
            // list items.
            var adapterGroup = new GroupedBoardListAdapter(this.Context, this.BindingContext as IMvxAndroidBindingContext, null);

            _listView.Adapter = adapterGroup;


            // These subscriptions are removed in OnDestroyView, so each view lifetime holds one
            // subscription per event.
            ViewModel.ShowChat += _vm_ShowChat;
            ViewModel.ShowMessage += _vm_ShowMessage;
            ViewModel.ShowDocument += _vm_ShowDocument;
            ViewModel.SendAttachment += _vm_SendAttachment;
            ViewModel.SendCamera += _vm_SendCamera;

            _messageEdit = _view.FindViewById(Resource.Id.layout_chat_message_text) as EditText;
            _sendCamera = _view.FindViewById(Resource.Id.layout_chat_camera) as TextAwesome;
         
            _listViewChat = _view.FindViewById<MvxListView>(Resource.Id.layout_chat_listView);

            // Init sets IsCompact on this adapter, so it must be in place before the activity is
            // given the fragment further down.
            var adapterCommentGroup = new GroupedChatListAdapter(_listViewChat, this.BindingContext as IMvxAndroidBindingContext, null);

            _listViewChat.Adapter = adapterCommentGroup;


            // The activity gets the fragment only after every view field is set, because it may
            // call Init right away. The new views are laid out even when the mode stays the same.
            _status = EBoardStatus.Unknown;
            SyvatecActivity.Activity?.InitChatPanel(this);

            // Both lists are registered, but OnCreateContextMenu adds items only for the chat
            // list.
            RegisterForContextMenu(_listView);
            RegisterForContextMenu(_listViewChat);

            return _view;
        }

        /// <summary>
        /// A long press on one's own chat message offers to edit it (the text goes back into the
        /// message box and the next send updates it) or to delete it.
        /// </summary>
        public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
        {
            // A long press on the board list, or on someone else's message, adds no items. Item
            // ids 1 (Edit) and 2 (Delete) are the ones OnContextItemSelected tells apart.
            if (v == _listViewChat && _listViewChat.Adapter.GetRawItem(((AdapterView.AdapterContextMenuInfo)menuInfo).Position) is jsonWsMessage m && m.IsMine)
            {
                menu.Add(0, 1, 0, ViewModel.TextSource.GetText("Edit"));
                menu.Add(0, 2, 1, ViewModel.TextSource.GetText("Delete"));
            }
        }

        /// <summary>
        /// Returns false when the pressed row is not a chat message, which leaves the selection to
        /// other handlers. Id 1 starts an edit, and any other id deletes the message by its vbid.
        /// </summary>
        public override bool OnContextItemSelected(IMenuItem item)
        {
            if (!(_listViewChat?.Adapter.GetRawItem(((AdapterView.AdapterContextMenuInfo)item.MenuInfo).Position) is jsonWsMessage m))
                return false;
            if (item.ItemId == 1)
                ViewModel.Updating(m);
            else
                SyvatecService.DeleteMessageAsync(m.vbid);
            return true;
        }

        /// <summary>
        /// Raised by the view model's camera button, and it goes straight to the camera capture.
        /// </summary>
        private void _vm_SendCamera(object sender, EventArgs e)
        {
            TakePicture();
        }

        /// <summary>
        /// Shows an action sheet with three localized choices and compares the chosen label with
        /// each one. Cancel, or any other answer, matches none of them and does nothing.
        /// </summary>
        private async void _vm_SendAttachment(object sender, EventArgs e)
        {
            var cancel = ViewModel.TextSource.GetText("Cancel");
            string[] menus = new string[] { ViewModel.TextSource.GetText("Document"), ViewModel.TextSource.GetText("Camera"), ViewModel.TextSource.GetText("Gallery") };

            var action =  await Mvx.Resolve<IDisplayDialog>().DisplayActionSheet(string.Empty, cancel, menus);

            if (action == menus[0])
            {
                ChooseFile();
            }
            else if (action == menus[1])
            {
                TakePicture();
            }
            else if (action == menus[2])
            {
                ChoosePictureFromLibrary();
            }
        }

        /// <summary>
        /// Opens the attachment of the message the view model currently holds.
        /// </summary>
        private void _vm_ShowDocument(object sender, EventArgs e)
        {
            ShowFile(ViewModel.CurrentMessage.AttachmentURL);
        }

        /// <summary>
        /// Shows the current message's HTML text in a dialog fragment tagged "dialog". Any earlier
        /// dialog with that tag is removed in the same transaction, and the back-stack entry lets
        /// Back dismiss the dialog.
        /// </summary>
        private void _vm_ShowMessage(object sender, EventArgs e)
        {

            var transaction = SyvatecActivity.Activity?.FragmentManager.BeginTransaction();
            var prev = SyvatecActivity.Activity?.FragmentManager.FindFragmentByTag("dialog");
            if (prev != null)
            {
                transaction.Remove(prev);
            }
            transaction.AddToBackStack(null);
            var dialog = new WebMessageDialogFragment
            {
                Html = this.ViewModel.CurrentMessage.text
            };


            dialog.Show(transaction, "dialog");
        }

        /// <summary>
        /// The board toolbar's back arrow in the panel modes closes the whole board.
        /// </summary>
        private void _toolbar_NavigationClick(object sender, Android.Support.V7.Widget.Toolbar.NavigationClickEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Attached only in FullScreen portrait, where the board toolbar shows the drawer icon.
        /// </summary>
        private void _toolbar_OpenDrawerClick(object sender, Android.Support.V7.Widget.Toolbar.NavigationClickEventArgs e)
        {
            SyvatecActivity.Activity?.OpenDrawer(false);
        }

        /// <summary>
        /// Returns from the chat to the board list: it sets the story to Board, unselects the
        /// current board, and swaps which pane is visible.
        /// </summary>
        private void _toolbarChat_NavigationClick(object sender, Android.Support.V7.Widget.Toolbar.NavigationClickEventArgs e)
        {
            ViewModel.Story = BoardViewModel.EBoardStory.Board;
            ViewModel.CurrentBoard.Selected = false;
            _chatLayout.Visibility = ViewStates.Gone;
            _boardLayout.Visibility = ViewStates.Visible;

        }

        /// <summary>
        /// In the narrow modes the board list is hidden so the chat takes its place. In FullScreen
        /// and BottomPanel both panes stay visible.
        /// </summary>
        private void _vm_ShowChat(object sender, EventArgs e)
        {
            switch(_status)
            {
                case EBoardStatus.RightPanel:
                case EBoardStatus.SinglePanel:
                    _boardLayout.Visibility = ViewStates.Gone;
                    break;
            }

            _chatLayout.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Detaches the toolbar and view model handlers and drops every view reference along with
        /// Self, before the base class destroys the view.
        /// </summary>
        public override void OnDestroyView()
        {
            _toolbar.NavigationClick -= _toolbar_NavigationClick;
            _toolbarChat.NavigationClick -= _toolbarChat_NavigationClick;

            ViewModel.ShowChat -= _vm_ShowChat;
            ViewModel.ShowMessage -= _vm_ShowMessage;
            ViewModel.ShowDocument -= _vm_ShowDocument;
            ViewModel.SendAttachment -= _vm_SendAttachment;
            ViewModel.SendCamera -= _vm_SendCamera;
            _searchView = null;
            _listView = null;
            _spinner = null;
            _toolbar = null;
            _toolbarChat = null;
            _leftBorder = null;
            _internalBorder = null;
            _listViewChat = null;
            _chatListLayout = null;
            _boardLayout = null;
            _chatLayout = null;
            _boardRoot = null;
            _messageEdit = null;
            _sendCamera = null;
            Self = null;

            base.OnDestroyView();
        }

        public override void OnCreate(Bundle savedState)
        {
            try
            {
                base.OnCreate(savedState);
            }
            catch (Exception e)
            {
                var s = e.Message;
            }
        }


        /// <summary>
        /// Detaches the toolbar handlers, asks the activity to restore its earlier state, clears
        /// Self and closes the view model.
        /// </summary>
        public void Close()
        {
            _toolbar.NavigationClick -= _toolbar_NavigationClick;
            _toolbarChat.NavigationClick -= _toolbarChat_NavigationClick;
            SyvatecActivity.Activity?.RestoreState();
            Self = null;
            ViewModel.Close();
        }

        /// <summary>
        /// Request code for the document chooser. OnActivityResult handles it in the same branch as
        /// gallery picks.
        /// </summary>
        private const int FILE_SELECT_CODE = 0;

        private ISyvatecService _syvatecService;
        private View _view;
        private Android.Support.V7.Widget.SearchView _searchView;
        private MvxListView _listView;
        private Spinner _spinner;
        private Android.Support.V7.Widget.Toolbar _toolbar;
        private Android.Support.V7.Widget.Toolbar _toolbarChat;
        private LinearLayout _leftBorder;
        private LinearLayout _internalBorder;
        private MvxListView _listViewChat;
        private LinearLayout _chatListLayout;
        private LinearLayout _boardLayout;
        private LinearLayout _chatLayout;
        private LinearLayout _boardRoot;
        private EditText _messageEdit;
        private TextAwesome _sendCamera;

        /// <summary>
        /// Resolved from the MvvmCross container on first use and cached in the field for later
        /// calls.
        /// </summary>
        ISyvatecService SyvatecService { get { _syvatecService = _syvatecService ?? Mvx.Resolve<ISyvatecService>(); return _syvatecService; } }

        /// <summary>
        /// Opens a chooser for any openable file. It clears the cached camera URI because only the
        /// camera result reads it, and if the chooser cannot start it shows a localized toast.
        /// </summary>
        public void ChooseFile()
        {
            // Implicitly allow the user to select a particular kind of data
            Intent intent = new Intent(Intent.ActionGetContent);
            //temp uri
            _cachedUriLocation = null;
            // The MIME data type filter
            intent.SetType("*/*");
            // Only return URIs that can be opened with ContentResolver
            intent.AddCategory(Intent.CategoryOpenable);

            try
            {
                StartActivityForResult(
                            Intent.CreateChooser(intent, this.ViewModel.TextSource.GetText("Select a File to Upload")),
                            FILE_SELECT_CODE);
            }
            catch (Exception)
            {
                Toast.MakeText(this.Context, ViewModel.TextSource.GetText("Please install a File Manager."), ToastLength.Short).Show();
            }
        }

        /// <summary>
        /// Picks one image with the PickFromFile request code, so the result is handled like a
        /// document pick.
        /// </summary>
        public void ChoosePictureFromLibrary()
        {
            var intent = new Intent(Intent.ActionGetContent);
            //temp uri
            _cachedUriLocation = null;
            intent.SetType("image/*");

            try
            {
                this.ChoosePictureCommon(MvxIntentRequestCode.PickFromFile, intent);
            }
            catch (System.Exception)
            {
                Toast.MakeText(this.Context, ViewModel.TextSource.GetText("Write External Storage permission allows us to do store images. Please allow this permission in App Settings."), ToastLength.Short).Show();
            }



        }

        /// <summary>
        /// On Android 6 and later it stops when the activity's permission request returns false.
        /// Otherwise it creates a media store entry for the photo and starts the camera with the
        /// PickFromCamera request code.
        /// </summary>
        public void TakePicture()
        {

            var intent = new Intent(MediaStore.ActionImageCapture);


            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.M)
            {
                if (!SyvatecActivity.Activity.RequestPermission(Android.Manifest.Permission.Camera))
                    return;
            }

            try
            {

                // The camera branch of OnActivityResult reads this field rather than the returned
                // intent, so it must be set before the camera starts.
                _cachedUriLocation = GetNewImageUri();
                intent.PutExtra(MediaStore.ExtraOutput, _cachedUriLocation);
                intent.PutExtra("outputFormat", Bitmap.CompressFormat.Jpeg.ToString());
                intent.PutExtra("return-data", true);

                this.ChoosePictureCommon(MvxIntentRequestCode.PickFromCamera, intent);
            }
            catch (System.Exception)
            {

                Toast.MakeText(this.Context, ViewModel.TextSource.GetText("Camera permission is needed to show the camera. Please allow this permission in App Settings."), ToastLength.Short).Show();
            }

        }

        /// <summary>
        /// Inserts an empty row into the external images collection. The content URI that comes
        /// back is where the camera app writes the photo.
        /// </summary>
        private Android.Net.Uri GetNewImageUri()
        {
            var values = new ContentValues();
            return Mvx.Resolve<IMvxAndroidGlobals>().ApplicationContext.ContentResolver.Insert(MediaStore.Images.Media.ExternalContentUri, values);
        }

        /// <summary>
        /// Launches the intent with the given request code cast to an int, so OnActivityResult can
        /// pick its branch.
        /// </summary>
        public void ChoosePictureCommon(MvxIntentRequestCode pickId, Intent intent)
        {
            this.StartActivityForResult(intent, (int)pickId);
        }

        public string GetFileName(Android.Net.Uri uri)
        {
            string result = null;

            if (uri.Scheme.Equals("content"))
            {
                var cursor = this.Activity.ContentResolver.Query(uri, null, null, null, null);
                try
                {
                    if (cursor != null && cursor.MoveToFirst())
                    {
                        result = cursor.GetString(cursor.GetColumnIndex(OpenableColumns.DisplayName));
                    }
                }
                finally
                {
                    cursor?.Close();
                }
            }

            if (result == null)
            {
                result = uri.Path;
                int cut = result.LastIndexOf('/');

                if (cut != -1)
                {
                    result = result.Substring(cut + 1);
                }
            }

            return result;
        }

        /// <summary>
        /// The output URI of the last camera capture, cleared by the document and gallery pickers.
        /// </summary>
        Android.Net.Uri _cachedUriLocation;

        /// <summary>
        /// Both pick branches and the camera branch upload the chosen stream under its file name.
        /// When the upload finishes, each sends a message to the current board that carries the
        /// upload result as its attachment.
        /// </summary>
        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            switch (requestCode)
            {
                case FILE_SELECT_CODE:
                case (int)MvxIntentRequestCode.PickFromFile:
                    {
                        // A cancelled pick, or one with no data, does nothing and never raises the
                        // busy state.
                        if (resultCode == (int)Result.Ok && data != null)
                        {
                            // Busy is turned on here and turned off either in the upload
                            // callback's finally or in the outer catch when starting the upload
                            // throws.
                            SetIsBusyMessage message = new SetIsBusyMessage(this, true);
                            var messenger = Mvx.Resolve<IMvxMessenger>();
                            messenger.Publish(message);
                            try
                            {
                                var uri = data.Data;

                                // The upload is not awaited; its result reaches the callback,
                                // which builds and sends the message.
                                SyvatecService.UploadFileAsync(GetFileName(uri), this.Activity.ContentResolver.OpenInputStream(uri), async (result) =>
                                {

                                    // The same vbid names the message and is set as the
                                    // attachment's vbparentid, which ties the one attachment to
                                    // its message.
                                    string vbid = Guid.NewGuid().ToString();

                                    try
                                    {
                                        await SyvatecService.SendMessageAsync(new jsonWsMessage()
                                        {
                                            vbid = vbid,
                                            attachments = result,
                                            detailconcatattachments = new jsonWsAttachment[]
                                           {
                                                     new jsonWsAttachment()
                                                     {
                                                              id =  Guid.NewGuid().ToString(),
                                                                Document = result,
                                                                vbparentid = vbid

                                                     }
                                           },
                                            board_vbid = ViewModel.CurrentBoard.id
                                        });
                                    }
                                    catch (Exception e)
                                    {
                                        Mvx.Resolve<IDisplayDialog>().DisplayAlert("Exception", e.Message, "OK");
                                    }
                                    finally
                                    {
                                        message = new SetIsBusyMessage(this, false);
                                        messenger.Publish(message);
                                    }

                                });
                            }
                            catch (Exception e)
                            {
                                message = new SetIsBusyMessage(this, false);
                                messenger.Publish(message);

                                Mvx.Resolve<IDisplayDialog>().DisplayAlert("Exception", e.Message, "OK");
                            }

                        }
                    }
                    break;

                // The returned data is not checked, because with an output URI the camera writes
                // the photo to _cachedUriLocation.
                case (int)MvxIntentRequestCode.PickFromCamera:
                    {
                        if (resultCode == (int)Result.Ok)
                        {
                            SetIsBusyMessage message = new SetIsBusyMessage(this, true);
                            var messenger = Mvx.Resolve<IMvxMessenger>();
                            messenger.Publish(message);

                            try
                            {
                                var uri = _cachedUriLocation;

                                // Same upload and message flow as the file branch. The file name
                                // comes from the media store's display name, or from the last path
                                // segment.
                                SyvatecService.UploadFileAsync(GetFileName(uri), this.Activity.ContentResolver.OpenInputStream(uri), async (result) =>
                                {

                                    string vbid = Guid.NewGuid().ToString();

                                    try
                                    {
                                        await SyvatecService.SendMessageAsync(new jsonWsMessage()
                                        {
                                            vbid = vbid,
                                            attachments = result,
                                            detailconcatattachments = new jsonWsAttachment[]
                                           {
                                                     new jsonWsAttachment()
                                                     {
                                                              id =  Guid.NewGuid().ToString(),
                                                                Document = result,
                                                                vbparentid = vbid

                                                     }
                                           },
                                            board_vbid = ViewModel.CurrentBoard.id
                                        });
                                    }
                                    catch (Exception e)
                                    {
                                        Mvx.Resolve<IDisplayDialog>().DisplayAlert("Exception", e.Message, "OK");
                                    }
                                    finally
                                    {
                                        message = new SetIsBusyMessage(this, false);
                                        messenger.Publish(message);
                                    }
                                });
                            }
                            catch (Exception e)
                            {
                                message = new SetIsBusyMessage(this, false);
                                messenger.Publish(message);

                                Mvx.Resolve<IDisplayDialog>().DisplayAlert("Exception", e.Message, "OK");
                            }
                        }
                    }
                    break;

            }
        }

        /// <summary>
        /// Opens a URL in an outside viewer. On Android 6 and later it first asks for storage read
        /// permission and stops if that is refused. The MIME type is guessed from the URL's
        /// extension: .../report.pdf gives pdf and then application/pdf.
        /// </summary>
        public void ShowFile(string url)
        {
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.M)
            {
                if (!SyvatecActivity.Activity.RequestPermission(Android.Manifest.Permission.ReadExternalStorage))
                    return;
            }

            try
            {
                string mimeType;
                // A null or empty type from this lookup makes the intent below carry only the URI,
                // leaving the type unset.
                string extension = MimeTypeMap.GetFileExtensionFromUrl(url);
                if (extension != null)
                    mimeType = MimeTypeMap.Singleton.GetMimeTypeFromExtension(extension);
                else
                    mimeType = string.Empty;

                var uri = Android.Net.Uri.Parse(url);

                var intent = new Intent(Intent.ActionView);
                // The NewTask flag starts the viewer as a new task.
                intent.AddFlags(ActivityFlags.NewTask);
                if (!string.IsNullOrEmpty(mimeType))
                {
                    intent.SetDataAndType(uri, mimeType);
                }
                else
                {
                    intent.SetData(uri);
                }
                // If no app can handle the intent, a localized toast is shown instead.
                try
                {
                    StartActivityForResult(
                                intent,
                                FILE_SELECT_CODE);
                }
                catch (Exception)
                {

                    Toast.MakeText(this.Context, ViewModel.TextSource.GetText("Read External Storage permission allows us to read images. Please allow this permission in App Settings."), ToastLength.Short).Show();
                }
            }
            catch (Exception)
            {

                throw;
            }

        }
    }
}
