/*
 * Lists the messages of one board that carry attachments, oldest first, for a gallery view.
 * Prepare stores the board and builds the list, and every websocket notify rebuilds it. Selecting
 * an item stores it as CurrentMessage and raises ShowDocument so the view can display it. Close
 * marks the app busy, navigates to the board view for the same board and then closes the gallery.
 * An unsubscribe message drops both subscriptions and clears the board and items.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Services.Messages;
using Syvatec.Core.WebSocket.Objects;

namespace Syvatec.Core.ViewModels
{
    public class BoardGalleryViewModel : BaseViewModel<jsonWsBoard>
    {
        /// <summary>
        /// Raised with empty arguments; handlers read the chosen message from CurrentMessage.
        /// </summary>
        public event EventHandler ShowDocument;

        private readonly ISyvatecService _syvatecService;
        private readonly IMvxMessenger _messanger;
        private readonly MvxSubscriptionToken _tokenWebSocketNotify;
        private readonly MvxSubscriptionToken _tokenUnsubscribe;

        public BoardGalleryViewModel(ISyvatecService syvatecService, IMvxMessenger messanger, IMvxNavigationService navigationService) : base(
            navigationService)
        {
            this._syvatecService = syvatecService;
            this._messanger = messanger;
            this._tokenWebSocketNotify = this._messanger.Subscribe<WebSocketNotifyMessage>(OnWebSocketNotify);
            this._tokenUnsubscribe = this._messanger.Subscribe<UnsubscribeMessage>((a) => UnsubscribeAll());
        }

        public void UnsubscribeAll()
        {
            this._messanger.Unsubscribe<WebSocketNotifyMessage>(this._tokenWebSocketNotify);
            this._messanger.Unsubscribe<UnsubscribeMessage>(this._tokenUnsubscribe);
            this._items = null;
            // Refresh reads CurrentBoard.id, so it only works between Prepare and this call. The
            // notify subscription that triggers Refresh is removed above.
            this.CurrentBoard = null;
        }

        private void OnWebSocketNotify(MvxMessage obj)
        {
            this.Refresh();
        }

        public override void Prepare(jsonWsBoard parameter)
        {
            this.CurrentBoard = parameter;
            this.Refresh();
        }

        public override void Start()
        {
            base.Start();

            // Publishing false here clears a busy state that was set before navigating to this
            // view.
            var message = new SetIsBusyMessage(this, false);
            Mvx.Resolve<IMvxMessenger>().Publish(message);
        }

        public void Refresh()
        {
            // Keeps only the board's messages with a non-empty attachments string and sorts them
            // by CreatedDate, oldest first. For example, messages at 8:00 (with attachment), 9:00
            // (without) and 10:00 (with) give 8:00 then 10:00.
            var orderedAttachments = this._syvatecService.Messages[this.CurrentBoard.id]
                                         .Where(chat => !string.IsNullOrEmpty(chat.attachments))
                                         .OrderBy(chat => chat.CreatedDate);

            // A new collection is built each time, so SetProperty sees a new reference and the
            // view rebinds.
            this.Items =
                new ObservableCollection<jsonWsMessage>(orderedAttachments);
        }

        public jsonWsBoard CurrentBoard { get; set; }

        public jsonWsMessage CurrentMessage { get; set; }

        public async void Close()
        {
            var setIsBusy = new SetIsBusyMessage(this, true);
            Mvx.Resolve<IMvxMessenger>().Publish(setIsBusy);
            // The board view is opened before the gallery closes. It receives the same board, so
            // it returns to where the gallery was opened.
            await this._navigationService.Navigate<BoardViewModel, jsonWsBoard>(CurrentBoard);
            await this._navigationService.Close(this);
        }

        private ObservableCollection<jsonWsMessage> _items;

        public ObservableCollection<jsonWsMessage> Items
        {
            get => _items;
            set => SetProperty(ref _items, value);
        }

        private MvxCommand<jsonWsMessage> _selectCommand;

        public MvxCommand<jsonWsMessage> SelectCommand
        {
            get
            {
                this._selectCommand = this._selectCommand ?? new MvxCommand<jsonWsMessage>(DoSelectCommand);
                return this._selectCommand;
            }
        }

        private void DoSelectCommand(jsonWsMessage item)
        {
            this.CurrentMessage = item;
            this.ShowDocument?.Invoke(this, new EventArgs());
        }
    }
}
