/*
 * Shows the application list of the current Syvatec session, together with the user's info,
 * avatar, a websocket state colour and a notification badge. The constructor subscribes to
 * messenger messages. Loaded applications fill Items and clear busy, loaded functions clear busy,
 * and socket state changes recolour the indicator. Notify messages refresh the badge, a refresh
 * message reloads Items, and an unsubscribe message drops every subscription. Selecting an
 * application marks the view busy and sets it as the service's current application. Exit asks for
 * confirmation and then publishes a busy message and an exit message.
 */
using System.Collections.Generic;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.UI;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Services.DataStore;
using Syvatec.Core.Services.Messages;
using static Syvatec.Core.WebSocket.Services.WebSocketService;

namespace Syvatec.Core.ViewModels
{
    public class ApplicationViewModel : BaseViewModel
    {
        private readonly ISyvatecService _syvatecService;
        private readonly IMvxMessenger _messanger;
        /// <summary>
        /// The messenger keeps a subscription only while its token is referenced, so each token is
        /// held here and later passed to UnsubscribeAll.
        /// </summary>
        private readonly MvxSubscriptionToken _tokenApplicationsLoaded;
        private readonly MvxSubscriptionToken _tokenFunctionsLoaded;
        private readonly MvxSubscriptionToken _tokenUnsubscribe;
        private readonly MvxSubscriptionToken _tokenWebSocketStatus;
        private readonly MvxSubscriptionToken _tokenWebSocketNotify;
        private readonly MvxSubscriptionToken _tokenRefresh;

        public ApplicationViewModel(ISyvatecService syvatecService, IMvxMessenger messanger, IMvxNavigationService navigationService) : base(navigationService)
        {
            this._syvatecService = syvatecService;
            this._messanger = messanger;

            this._tokenApplicationsLoaded = this._messanger.Subscribe<ApplicationsLoadedMessage>(OnApplicationsLoaded);
            this._tokenFunctionsLoaded = this._messanger.Subscribe<FunctionsLoadedMessage>(OnFunctionsLoaded);
            this._tokenWebSocketStatus = this._messanger.Subscribe<WebSocketStateMessage>(OnWebSocketStatusChange);
            this._tokenWebSocketNotify = this._messanger.Subscribe<WebSocketNotifyMessage>(OnWebSocketNotify);
            this._tokenRefresh = this._messanger.Subscribe<RefreshMenuMessage>((a) => Refresh());
            this._tokenUnsubscribe = this._messanger.Subscribe<UnsubscribeMessage>((a) => UnsubscribeAll());

            // Applications is null until loading finishes. In that case the view stays busy until
            // an ApplicationsLoadedMessage fills Items.
            if (this._syvatecService.Applications != null)
            {
                this.Items = this._syvatecService.Applications.Values;
            }
            else
            {
                this.IsBusy = true;
            }

            // White is never set by the WebSocketState setter, so DoShowNewMessage reads a white
            // colour as "no socket state seen yet".
            this.WebSocketStateColor = MvxColors.White;
            // A socket opened before this view model existed does not publish its state again.
            var socket = Mvx.Resolve<IWebSocketService>();
            // Disconnected is skipped, so the indicator stays white rather than turning red.
            if (socket.State != ConnectionState.Disconnected)
                this.WebSocketState = socket.State;
        }

        /// <summary>
        /// If Applications is still null, the current Items are left unchanged.
        /// </summary>
        public void Refresh()
        {
            if (this._syvatecService.Applications != null)
            {
                this.Items = this._syvatecService.Applications.Values;
            }
        }

        public void UnsubscribeAll()
        {
            this._messanger.Unsubscribe<ApplicationsLoadedMessage>(this._tokenApplicationsLoaded);
            this._messanger.Unsubscribe<FunctionsLoadedMessage>(this._tokenFunctionsLoaded);
            this._messanger.Unsubscribe<WebSocketStateMessage>(this._tokenWebSocketStatus);
            this._messanger.Unsubscribe<WebSocketNotifyMessage>(this._tokenWebSocketNotify);


            this._messanger?.Unsubscribe<RefreshMenuMessage>(this._tokenRefresh);
            this._messanger.Unsubscribe<UnsubscribeMessage>(this._tokenUnsubscribe);

            // The backing fields are cleared directly, so no property change is raised and bound
            // views are not notified.
            _items = null;
            _selectCommand = null;
        }

        private void OnWebSocketStatusChange(WebSocketStateMessage obj)
        {
            this.WebSocketState = obj.Status;
        }

        /// <summary>
        /// Badge is computed from the service's notify list, so raising a change makes the view
        /// read the new count.
        /// </summary>
        private void OnWebSocketNotify(MvxMessage obj)
        {
            this.RaisePropertyChanged(() => this.Badge);
        }

        private ConnectionState _webSocketState;
        public ConnectionState WebSocketState
        {
            get => _webSocketState;
            set
            {
                // The colour is recomputed on every set, even when the state is unchanged.
                // Connected gives green (0,192,0), Connecting and Reconnecting give yellow
                // (192,192,0), and Disconnected or any other value gives red (192,0,0). All three
                // are fully opaque.
                SetProperty(ref _webSocketState, value);
                switch (value)
                {
                    case ConnectionState.Connected:
                        this.WebSocketStateColor = new MvxColor(0, 192, 0, 255);
                        break;

                    case ConnectionState.Connecting:
                    case ConnectionState.Reconnecting:
                        this.WebSocketStateColor = new MvxColor(192, 192, 0, 255);
                        break;


                    case ConnectionState.Disconnected:
                    default:
                        this.WebSocketStateColor = new MvxColor(192, 0, 0, 255);
                        break;
                }
            }
        }

        private MvxColor _webSocketStateColor;
        public MvxColor WebSocketStateColor
        {
            get => _webSocketStateColor;
            set => SetProperty(ref _webSocketStateColor, value);
        }

        /// <summary>
        /// Applications is read without a null check, so this handler relies on the service having
        /// filled it before publishing the message.
        /// </summary>
        private void OnApplicationsLoaded(MvxMessage obj)
        {
            this.IsBusy = false;
            this.Items = this._syvatecService.Applications.Values;
        }

        private void OnFunctionsLoaded(MvxMessage obj)
        {
            this.IsBusy = false;
        }

        public override void Start()
        {
            base.Start();

            // The notifications run on a pool task, so Start returns at once. The bound views then
            // re-read these computed properties from the service.
            System.Threading.Tasks.Task.Run(() =>
            {
                this.RaisePropertyChanged(() => this.IsBusy);
                this.RaisePropertyChanged(() => this.Info);
                this.RaisePropertyChanged(() => this.UserName);
                this.RaisePropertyChanged(() => this.Avatar);
                this.RaisePropertyChanged(() => this.HasAvatar);
            });
        }

        /// <summary>
        /// An environment "Test" on host "srv" gives "Test @ srv".
        /// </summary>
        public string Info => this._syvatecService.UserInfo.environmentname + " @ " + this._syvatecService.Connection.SyvatecHost;

        public string UserName => this._syvatecService.UserInfo.username;

        public string Avatar
        {
            get
            {
                var avatar = this._syvatecService.UserInfo.Avatar;
                if (string.IsNullOrEmpty(avatar))
                    return null;

                if (!this._syvatecService.Connection.IsSecure)
                    return $"http://{this._syvatecService.Connection.SyvatecHost}{avatar}?Authorization={this._syvatecService.Connection.AuthToken}";
                else
                    return $"https://{this._syvatecService.Connection.SyvatecHost}{avatar}?Authorization={this._syvatecService.Connection.AuthToken}";
            }
        }

        public bool HasAvatar => this._syvatecService.UserInfo.HasAvatar;

        private IEnumerable<ApplicationItem> _items;

        public IEnumerable<ApplicationItem> Items
        {
            get => _items;
            set => SetProperty(ref _items, value);
        }

        private MvxCommand<ApplicationItem> _selectCommand;

        public MvxCommand<ApplicationItem> SelectCommand
        {
            get
            {
                this._selectCommand = this._selectCommand ?? new MvxCommand<ApplicationItem>(DoSelect);
                return this._selectCommand;
            }
        }

        /// <summary>
        /// IsBusy stays set until a FunctionsLoadedMessage or ApplicationsLoadedMessage clears it.
        /// </summary>
        private void DoSelect(ApplicationItem application)
        {
            this.IsBusy = true;
            this._syvatecService.CurrentApplication = application;
        }

        private MvxCommand _showNewMessages;

        public MvxCommand ShowNewMessages
        {
            get
            {
                this._showNewMessages = this._showNewMessages ?? new MvxCommand(DoShowNewMessage);
                return this._showNewMessages;
            }
        }

        /// <summary>
        /// Does nothing while the indicator is still white. If notify messages are pending, it
        /// opens their list; otherwise it opens the board view with a null board.
        /// </summary>
        private async void DoShowNewMessage()
        {
            if (this.WebSocketStateColor == MvxColors.White)
                return;
            
            // show message
            if (this._syvatecService.NotifyMessages.Count > 0)
            {
                await this._navigationService.Navigate<NotifyMessageViewModel>();
            }
            else
            {
                await this._navigationService.Navigate<BoardViewModel, WebSocket.Objects.jsonWsBoard>(null);
            }
        }

        public int Badge => this._syvatecService.NotifyMessages.Count;

        private MvxCommand _exitCommand;

        public MvxCommand ExitCommand
        {
            get
            {
                _exitCommand = _exitCommand ?? new MvxCommand(DoExit);
                return _exitCommand;
            }
        }

        /// <summary>
        /// Returns on "No". On "Yes", the busy message is published before the exit message, so the
        /// busy state shows while the exit is handled. Texts are looked up through this view
        /// model's own TextSource section.
        /// </summary>
        private async void DoExit()
        {
            var dialogService = Mvx.Resolve<IDisplayDialog>();
            var answer = await dialogService.DisplayAlert(string.Empty, this.TextSource.GetText("Are you sure you want to quit?"),
                this.TextSource.GetText("Yes"), this.TextSource.GetText("No"));

            if (!answer)
                return;
            
            var setIsBusy = new SetIsBusyMessage(this, true);
            Mvx.Resolve<IMvxMessenger>().Publish(setIsBusy);

            var exit = new ExitMessage(this);
            Mvx.Resolve<IMvxMessenger>().Publish(exit);
        }
    }
}
