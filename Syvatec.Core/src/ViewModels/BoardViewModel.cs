using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Services.Collections;
using Syvatec.Core.Services.Messages;
using Syvatec.Core.WebSocket.Objects;
using Syvatec.Core.WebSocket.Services;

namespace Syvatec.Core.ViewModels
{
    /// <summary>
    /// Drives the board list and the chat of the current board. Messages that were unread when a
    /// board was opened stay in unread_messageList and are shown below a separator until the list
    /// is cleared.
    /// </summary>
    public class BoardViewModel : BaseViewModel<jsonWsBoard>
    {
        private readonly ISyvatecService _syvatecService;
        private readonly IMvxMessenger _messanger;
        private readonly MvxSubscriptionToken _tokenWebSocketNotify;
        private readonly MvxSubscriptionToken _tokenUnsubscribe;
        private readonly MvxSubscriptionToken _tokenWebSocketStatus;

        // The fragment's names for the panel modes: Unknown (both panes) is All, Chat (one pane) is Message.
        public enum EBoardStory { All, Board, Message, Unknown = All, Chat = Message };
        public EBoardStory Story { get; set; }

        public event AsyncEventHandler CloseContextMenu;
        public event EventHandler ShowChat;
        public event EventHandler ShowMessage;
        public event EventHandler ShowDocument;
        public event EventHandler SendAttachment;
        public event EventHandler SendCamera;

        public BoardViewModel(ISyvatecService syvatecService, IMvxMessenger messanger, IMvxNavigationService navigationService)
            : base(navigationService)
        {
            _syvatecService = syvatecService;
            _messanger = messanger;
            // MvvmCross messenger subscriptions are weak by default, so these tokens must stay
            // referenced or the handlers stop firing; UnsubscribeAll releases them.
            _tokenWebSocketNotify = _messanger.Subscribe<WebSocketNotifyMessage>(OnWebSocketNotify);
            _tokenWebSocketStatus = _messanger.Subscribe<WebSocketStateMessage>(OnWebSocketStatusChange);
            _tokenUnsubscribe = _messanger.Subscribe<UnsubscribeMessage>(a => { UnsubscribeAll(); });
        }

        /// <summary>
        /// Any UnsubscribeMessage triggers this. Items is cleared through the field, so bound views
        /// get no change notification.
        /// </summary>
        public void UnsubscribeAll()
        {
            _messanger.Unsubscribe<WebSocketNotifyMessage>(_tokenWebSocketNotify);
            _messanger.Unsubscribe<WebSocketStateMessage>(_tokenWebSocketStatus);
            _messanger.Unsubscribe<UnsubscribeMessage>(_tokenUnsubscribe);
            _items = null;
        }

        private void OnWebSocketStatusChange(WebSocketStateMessage obj)
        {
            WebSocketState = obj.Status;
        }

        private WebSocketService.ConnectionState _webSocketState;
        public WebSocketService.ConnectionState WebSocketState
        {
            get { return _webSocketState; }
            set { SetProperty(ref _webSocketState, value); }
        }


        /// <summary>
        /// Refreshes the panes that the current Story shows. When the socket is disconnected, it
        /// then treats the listed unread messages as read locally.
        /// </summary>
        private void OnWebSocketNotify(MvxMessage obj)
        {
            switch (this.Story)
            {
                case EBoardStory.All:
                case EBoardStory.Message:
                    Refresh();
                    RefreshChat(CurrentBoard?.id ?? string.Empty);
                    break;
                case EBoardStory.Board:
                    Refresh();
                    break;
            }

            if (_webSocketState == WebSocketService.ConnectionState.Disconnected)
            {
                var check = false;
                // Iterates a copy because entries are removed from unread_messageList inside the
                // loop.
                foreach (var message in unread_messageList.ToList())
                {
                    _syvatecService.NewMessages.Remove(_syvatecService.NewMessages.FirstOrDefault(i => i.vbid == message.vbid));
                    _syvatecService.NotifyMessages.Remove(_syvatecService.NotifyMessages.FirstOrDefault(i => i.vbid == message.vbid));
                    message.Reader = _syvatecService.UserInfo.usercode;
                    unread_messageList.Remove(message);
                    check = true;
                }

                // Republishing reaches this handler again. On that pass the list is empty and
                // check stays false, so the recursion stops after one round.
                if (check)
                {
                    var m = new WebSocketNotifyMessage(this);
                    _messanger.Publish(m);
                }
            }
        }

        private string _filterElement;

        /// <summary>
        /// A null parameter opens the first board of the first group. A jsonWsNewBoardType switches
        /// the list to allowed boards, and that setter already refreshes.
        /// </summary>
        public override void Prepare(jsonWsBoard parameter)
        {
            // Refresh treats only string.Empty as "no element filter", so this must not be left
            // null.
            _filterElement = parameter?.FilterAll == true ? parameter.element : string.Empty;

            foreach (var board in _syvatecService.Boards)
            {
                board.Selected = false;
            }

            if (parameter is jsonWsNewBoardType)
            {
                AvailableFilter = 1;
            }
            else {
                Refresh();
            }

            // CurrentBoard clears and refills the unread list again; clearing here only matters
            // when CurrentBoard stays null.
            unread_messages = 0;
            unread_messageList.Clear();

            if (parameter != null)
            {
                CurrentBoard = parameter;
            }
            else
            {
                CurrentBoard = Items?.FirstOrDefault()?.FirstOrDefault();
            }

            RefreshChat(CurrentBoard?.id ?? string.Empty);

            
        }

        private int _availableFilter;
        /// <summary>
        /// 0 lists boards, optionally limited to _filterElement. 1 lists AllowedBoards. The setter
        /// refreshes even when the value is unchanged.
        /// </summary>
        public int AvailableFilter {
            get { return _availableFilter; }
            set {
                SetProperty(ref _availableFilter, value);
                Refresh();
            }
        }

        private string _filter;
        /// <summary>
        /// An empty filter restores the grouped list. Any other text runs a prefix search on a
        /// worker thread.
        /// </summary>
        public string Filter
        {
            get { return _filter; }
            set
            {
                SetProperty(ref _filter, value);
                if (string.IsNullOrEmpty(_filter))
                {
                    Refresh();
                }
                else
                {
                    Search(_filter);
                }
            }
        }

        /// <summary>
        /// Sorting happens before GroupBy. LINQ keeps first-seen key order and element order within
        /// groups, so groups follow the newest message. Other _availableFilter values leave Items
        /// unchanged.
        /// </summary>
        public void Refresh()
        {
            switch (_availableFilter)
            {
                case 0:
                    if (_filterElement != string.Empty)
                    {
                        // A null CreatedDate sorts below any date, so boards without messages come
                        // last and then by description.
                        var query = _syvatecService.Boards.Where(board => _filterElement.Equals(board.element))
                            .OrderByDescending(board => board.Message?.CreatedDate)
                            .ThenBy(board => board.description)
                            .GroupBy(board => TextSource.GetText(board.Recent));
                        Items = new ObservableCollection<IGrouping<string, jsonWsBoard>>(query);
                    }
                    else
                    {
                        var query = _syvatecService.Boards
                            .OrderByDescending(board => board.Message?.CreatedDate)
                            .ThenBy(board => board.description)
                            .GroupBy(board => TextSource.GetText(board.Recent));
                        Items = new ObservableCollection<IGrouping<string, jsonWsBoard>>(query);
                    }

                    break;
                case 1:
                    var query2 = _syvatecService.AllowedBoards
                        .OrderBy(board => board.description)
                        .GroupBy(board => TextSource.GetText(board.Recent));
                    Items = new ObservableCollection<IGrouping<string, jsonWsBoard>>(query2);
                    break;
            }
            // Every board is notified, not only the listed ones, so badges outside the current
            // filter update too.
            foreach (var board in _syvatecService.Boards)
            {
                board.NotifyMessageChange();
            }
        }

        /// <summary>
        /// Runs on a thread pool thread. The same busy message is republished with IsBusy false in
        /// finally, so the indicator drops even when building the list throws. An id with no entry
        /// in Messages sets ItemsChat to null.
        /// </summary>
        public void RefreshChat(string id)
        {
            Task.Run(() =>
            {
                var m = new SetIsBusyMessage(this, true);
                Mvx.Resolve<IMvxMessenger>().Publish(m);

                try
                {
                    // Unread messages changed or deleted since are shown as they are now.
                    if (unread_messageList.Any(i => !_syvatecService.MessagesById.TryGetValue(i.vbid, out var now) || now != i))
                    {
                        // Keeps only messages still present and swaps each for its current
                        // instance, so later Contains and Except checks compare the same objects.
                        var still = unread_messageList.Where(i => _syvatecService.MessagesById.ContainsKey(i.vbid)).Select(i => _syvatecService.MessagesById[i.vbid]).ToList();
                        unread_messageList.Clear();
                        unread_messageList.AddRange(still);
                    }
                    if (_syvatecService.Messages.ContainsKey(id))
                    {
                        // Order of the result: read messages, then a header group with no elements
                        // holding the unread count, then the unread messages grouped by Recent.
                        // The same Recent text can therefore appear as two sections.
                        if (unread_messageList.Count > 0)
                        {
                            // Newly arrived messages for this board join the unread section. The
                            // read mark is requested without waiting for it.
                            var current = _syvatecService.NewMessages.Where(i => i.board_vbid == id).Except(unread_messageList).ToList();
                            if (current.Count != 0)
                            {
                                unread_messageList.AddRange(current);
                                _syvatecService.MarkAsReadAsync(id);
                            }
                            var query = _syvatecService.Messages[id].Where(i => !unread_messageList.Contains(i))
                            .OrderBy(chat => chat.CreatedDate)
                            .GroupBy(chat => TextSource.GetText(chat.Recent));

                            // Overwritten in both switch branches.
                            var last = query;
                            switch (unread_messageList.Count)
                            {
                                case int i when i == 1:
                                    // Singular text only for exactly one unread message; this
                                    // branch is reached with a count of at least 1, so default
                                    // means 2 or more.
                                    query = query.Union(new[] { new Grouping<string, jsonWsMessage >(string.Format(TextSource.GetText("{0} unread message"), unread_messageList.Count), null) });
                                    last = unread_messageList.OrderBy(chat => chat.CreatedDate)
                                                         .GroupBy(chat => TextSource.GetText(chat.Recent));
                                    break;
                                default:
                                    query = query.Union(new[] { new Grouping<string, jsonWsMessage>(string.Format(TextSource.GetText("{0} unread messages"), unread_messageList.Count), null) });
                                    last = unread_messageList.OrderBy(chat => chat.CreatedDate)
                                                         .GroupBy(chat => TextSource.GetText(chat.Recent));
                                    break;
                            }
                            // Union on fresh group objects removes nothing, so it only
                            // concatenates in order.
                            query = query.Union(last);
                            ItemsChat = new ObservableCollection<IGrouping<string, jsonWsMessage>>(query);
                        }
                        else
                        {
                            // No unread section: all messages are shown by date, and a read mark
                            // is sent only if the service holds new messages for this board.
                            if (_syvatecService.NewMessages.Where(i => i.board_vbid == id).ToList().Count != 0)
                            {
                                _syvatecService.MarkAsReadAsync(id);
                            }

                            var query = _syvatecService.Messages[id]
                           .OrderBy(chat => chat.CreatedDate)
                           .GroupBy(chat => TextSource.GetText(chat.Recent));
                            ItemsChat = new ObservableCollection<IGrouping<string, jsonWsMessage>>(query);
                        }
                    }
                    else
                    {
                        ItemsChat = null;
                    }

                    if (_syvatecService.BoardsById.ContainsKey(id))
                    {
                        _syvatecService.BoardsById[id].NotifyMessageChange();
                    }
                }
                finally
                {
                    m.IsBusy = false;
                    Mvx.Resolve<IMvxMessenger>().Publish(m);
                }
            });
        }

        /// <summary>
        /// Case-insensitive prefix match on description in the current culture. All hits go into
        /// one "Search" group. No hits gives a placeholder group with no elements, so the view
        /// shows a header instead of nothing.
        /// </summary>
        public void Search(string search)
        {
            Task.Run(() =>
            {
                switch (_availableFilter)
                {
                    case 0:
                        var query = _syvatecService.Boards
                            .Where(board => board.description.StartsWith(search, StringComparison.CurrentCultureIgnoreCase))
                            .OrderBy(board => board.description)
                            .GroupBy(board => TextSource.GetText("Search"));

                        // Count() runs the query once, and the collection constructor runs it
                        // again.
                        if (query.Count() == 0)
                        {
                            query = query.Union(new[] { new Grouping<string, jsonWsBoard>(TextSource.GetText("No results found"), null) });
                        }
                        Items = new ObservableCollection<IGrouping<string, jsonWsBoard>>(query);
                        break;
                    case 1:
                        IEnumerable<IGrouping<string, jsonWsBoard>> query2 = _syvatecService.AllowedBoards
                            .Where(board => board.description.StartsWith(search, StringComparison.CurrentCultureIgnoreCase))
                            .OrderBy(board => board.description)
                            .GroupBy(board => TextSource.GetText("Search"));
                        if (query2.Count() == 0)
                        {
                            query2 = query2.Union(new[] { new Grouping<string, jsonWsBoard>(TextSource.GetText("No results found"), null) });
                        }
                        Items = new ObservableCollection<IGrouping<string, jsonWsBoard>>(query2);
                        break;
                }
            });
        }

        private ObservableCollection<IGrouping<string, jsonWsBoard>> _items;
        public ObservableCollection<IGrouping<string, jsonWsBoard>> Items
        {
            get { return _items; }
            set { SetProperty(ref _items, value); }
        }

        private ObservableCollection<IGrouping<string, jsonWsMessage>> _itemsChat;
        public ObservableCollection<IGrouping<string, jsonWsMessage>> ItemsChat
        {
            get
            {
                return _itemsChat;
            }
            set
            {
                SetProperty(ref _itemsChat, value);
            }
        }

        private MvxCommand<jsonWsBoard> _showChatCommand;
        public MvxCommand<jsonWsBoard> ShowChatCommand
        {
            get
            {
                _showChatCommand = _showChatCommand ?? new MvxCommand<jsonWsBoard>(DoShowChat);
                return _showChatCommand;
            }
        }

        /// <summary>
        /// A Board-only view switches to Message so the chat pane opens. In All mode both panes
        /// stay. CurrentBoard is set before RefreshChat because the setter fills the unread list
        /// that RefreshChat reads.
        /// </summary>
        private void DoShowChat(jsonWsBoard item)
        {
            if (Story == EBoardStory.Board)
            {
                Story = EBoardStory.Message;
            }
            CurrentBoard = item;
            CloseContextMenu?.Invoke(this, new EventArgs());
            ShowChat?.Invoke(this, new EventArgs());
            RefreshChat(item.id ?? string.Empty);
        }

        private int unread_messages;
        private List<jsonWsMessage> unread_messageList = new List<jsonWsMessage>();
        private jsonWsBoard _currentBoard;
        /// <summary>
        /// Assigning runs every step even for the same board. The steps: clear the text box (which
        /// also ends edit mode), drop the previous unread list, deselect the old board, select the
        /// new one only when both panes show, snapshot its new messages as unread, then request the
        /// read mark.
        /// </summary>
        public jsonWsBoard CurrentBoard
        {
            get { return _currentBoard; }
            set
            {
                MessageText = string.Empty;
                unread_messages = 0;
                unread_messageList.Clear();
                if (_currentBoard != null)
                {
                    _currentBoard.Selected = false;
                }
                SetProperty(ref _currentBoard, value);
                if (_currentBoard != null)
                {
                    if (Story == EBoardStory.All)
                    {
                        _currentBoard.Selected = true;
                    }
                    // A board type not created yet (no id) gets its recipients once created (InsertBoardAsync).
                    if (string.IsNullOrEmpty(_currentBoard.Recipients) && _currentBoard.id != null)
                    {
                        _syvatecService.BoardRecipientsAsync(_currentBoard);
                    }
                    // The snapshot is taken before MarkAsReadAsync, so these messages stay listed
                    // as unread after being marked.
                    unread_messages = _syvatecService.NewMessages.Count == 0 ? 0 : _syvatecService.NewMessages.Count(i => i.board_vbid == _currentBoard.id);
                    if (unread_messages != 0) 
                    {
                        unread_messageList.AddRange(_syvatecService.NewMessages.Where(i => i.board_vbid == _currentBoard.id));
                    }
                    // Not awaited. It is also called when the board has no new messages.
                    _syvatecService.MarkAsReadAsync(_currentBoard.id);
                }
            }
        }

        public jsonWsMessage CurrentMessage { get; set; }

        private MvxCommand<jsonWsMessage> _showMessageCommand;
        public MvxCommand<jsonWsMessage> ShowMessageCommand
        {
            get
            {
                _showMessageCommand = _showMessageCommand ?? new MvxCommand<jsonWsMessage>(DoShowMessage);
                return _showMessageCommand;
            }
        }

        /// <summary>
        /// CurrentMessage is set before raising the event so handlers can read it. Messages that
        /// are neither HTML, document nor picture do nothing.
        /// </summary>
        private void DoShowMessage(jsonWsMessage item)
        {
            if (item.IsHtml)
            {
                CurrentMessage = item;
                ShowMessage?.Invoke(this, new EventArgs());
            }
            else if (item.IsDocument || item.IsPicture)
            {
                CurrentMessage = item;
                ShowDocument?.Invoke(this, new EventArgs());
            }
        }

        private string _messageText;
        /// <summary>
        /// An empty or null text ends edit mode, so the next send creates a new message.
        /// </summary>
        public string MessageText
        {
            get { return _messageText; }
            set
            {
                SetProperty(ref _messageText, value);
                RaisePropertyChanged(() => IsEmpty);
                if (string.IsNullOrEmpty(value))
                {
                    _isUpdating = false;
                }
            }
        }

        public bool IsEmpty
        {
            get { return string.IsNullOrEmpty(_messageText); }
        }

        private bool _isUpdating { get; set; }
        private jsonWsMessage _updateMessage { get; set; }

        /// <summary>
        /// The flag is set before MessageText on purpose. An item with empty text then clears the
        /// flag again through the setter, and the next send creates instead of updates.
        /// </summary>
        public void Updating(jsonWsMessage item)
        {
            _updateMessage = item;
            _isUpdating = true;
            MessageText = item.text;
        }

        private MvxCommand sendMessageCommand;
        public MvxCommand SendMessageCommand
        {
            get
            {
                sendMessageCommand = sendMessageCommand ?? new MvxCommand(DoSendMessage);
                return sendMessageCommand;
            }
        }

        /// <summary>
        /// A new board type is created on the server first. The message then goes to the created
        /// board.
        /// </summary>
        private async void DoSendMessage()
        {
            if (CurrentBoard is jsonWsNewBoardType)
            {
                // Setting CurrentBoard empties the message box; the text typed is sent to the new board.
                var text = _messageText;
                CurrentBoard = await _syvatecService.InsertBoardAsync(CurrentBoard as jsonWsNewBoardType);
                // Written to the field, not the property: the box stays cleared on screen, and
                // _isUpdating keeps the false value the CurrentBoard setter left.
                _messageText = text;
                Refresh();
                RefreshChat(CurrentBoard.id);
            }
            // After sending, the chat shows no unread separator.
            unread_messages = 0;
            unread_messageList.Clear();

            if (!string.IsNullOrEmpty(_messageText))
            {
                if (_isUpdating)
                {
                    _updateMessage.text = _messageText;
                    await _syvatecService.UpdateMessageAsync(_updateMessage);
                }
                else
                {
                    var chat = new jsonWsMessage()
                    {
                        text = _messageText,
                        board_vbid = CurrentBoard.id
                    };
                    await _syvatecService.SendMessageAsync(chat);
                }
                // Cleared only after the send completes. If it throws, the text stays in the box.
                MessageText = null;
            }
        }

        public string HintText
        {
            get { return TextSource.GetText("Type a message"); }
        }


        private MvxCommand sendAttachmentCommand;
        public MvxCommand SendAttachmentCommand
        {
            get
            {
                sendAttachmentCommand = sendAttachmentCommand ?? new MvxCommand(DoSendAttachment);
                return sendAttachmentCommand;
            }
        }

        /// <summary>
        /// Clears the unread section before the view picks the attachment.
        /// </summary>
        private void DoSendAttachment()
        {
            unread_messages = 0;
            unread_messageList.Clear();
            SendAttachment?.Invoke(this, new EventArgs());
        }

        private MvxCommand sendCameraCommand;
        public MvxCommand SendCameraCommand
        {
            get
            {
                sendCameraCommand = sendCameraCommand ?? new MvxCommand(DoSendCamera);
                return sendCameraCommand;
            }
        }

        /// <summary>
        /// Clears the unread section before the view opens the camera.
        /// </summary>
        private void DoSendCamera()
        {
            unread_messages = 0;
            unread_messageList.Clear();
            SendCamera?.Invoke(this, new EventArgs());
        }

        private MvxCommand showGalleryCommand;
        public MvxCommand ShowGalleryCommand
        {
            get
            {
                showGalleryCommand = showGalleryCommand ?? new MvxCommand(DoShowGallery);
                return showGalleryCommand;
            }
        }

        /// <summary>
        /// Only with a current board. The busy indicator is raised before navigating to the
        /// gallery.
        /// </summary>
        private async void DoShowGallery()
        {
            if (CurrentBoard != null)
            {
                unread_messages = 0;
                unread_messageList.Clear();
                var m = new SetIsBusyMessage(this, true);
                Mvx.Resolve<IMvxMessenger>().Publish(m);
                await _navigationService.Navigate<BoardGalleryViewModel, jsonWsBoard>(CurrentBoard);
            }
        }

        public void Close()
        {
            // The element filter applies only to this visit; the next Prepare sets it again.
            _filterElement = string.Empty;
            _navigationService.Close(this); 
        }
    }
}
