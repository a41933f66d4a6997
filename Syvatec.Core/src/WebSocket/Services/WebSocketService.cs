/*
 * Loads boards and messages, then opens the notification socket named in the system info and
 * registers the user once it opens. Each incoming notification is turned into edits on the Syvatec
 * service's collections: NewMessages, NotifyMessages, MessagesById and the per-board Messages
 * lists. State changes and applied notifications are published through the MvvmCross messenger as
 * WebSocketStateMessage and WebSocketNotifyMessage. If the URL is empty or connecting does not
 * succeed, a Disconnected state is published and the poll timer is started. Close detaches the
 * handlers before disposing the wrapper, and Dispose runs Close.
 */
using MvvmCross;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Rest.Objects;
using Syvatec.Core.Services.Messages;
using Syvatec.Core.WebSocket.Objects;
using MvvmCross.Plugin.Messenger;
using System.Timers;

namespace Syvatec.Core.WebSocket.Services
{
    /// <summary>
    /// Keeps the live connection to the notification server and applies its notifications to the
    /// lists held by the Syvatec service. When connecting fails, it polls for new messages every
    /// five seconds instead.
    /// </summary>
    public class WebSocketService : IWebSocketService, IDisposable
    {
        /// <summary>
        /// Every state and notify message this service sends goes through this messenger.
        /// </summary>
        private readonly IMvxMessenger _messanger;

        /// <summary>
        /// Filled lazily by the SyvatecService property; read it through that property.
        /// </summary>
        private ISyvatecService _syvatecService;

        /// <summary>
        /// Values reported by State and carried in WebSocketStateMessage.
        /// </summary>
        public enum ConnectionState
        {
            Connecting,
            Connected,
            Reconnecting,
            Disconnected
        }

        /// <summary>
        /// Set by Connect only when a websocket URL is given, and cleared by Close.
        /// </summary>
        private WebSocketWrapper _client;
        private jsonUserinfo _userInfo;
        /// <summary>
        /// Built disabled; only a failed Connect sets Enabled, and AutoReset keeps it firing at
        /// each interval after that.
        /// </summary>
        private Timer _timer;

        public WebSocketService(IMvxMessenger messanger)
        {
            _messanger = messanger;
            _timer = new Timer()
            {
                Enabled = false,
                AutoReset = true,
                Interval = 5000


            };
            _timer.Elapsed += _timer_Elapsed;
        }

        /// <summary>
        /// Each tick runs on a thread-pool thread and asks the Syvatec service for new messages.
        /// </summary>
        private async void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            await SyvatecService.NewMessageListAsync();
        }

        /// <summary>
        /// Resolves ISyvatecService from the MvvmCross container on first use, then reuses the
        /// cached instance.
        /// </summary>
        private ISyvatecService SyvatecService
        {
            get
            {
                _syvatecService = _syvatecService ?? Mvx.Resolve<ISyvatecService>();
                return _syvatecService;
            }
        }


        /// <summary>
        /// Returns true only when the wrapper reports a successful connect; an empty URL or any
        /// exception leaves it false.
        /// </summary>
        public async Task<bool> Connect(Syvatec.Core.Rest.Objects.jsonUserinfo userInfo, Syvatec.Core.Rest.Objects.jsonSysteminfo systemInfo)
        {
            // Kept for _client_Opened, which sends usercode and environmentname in the register
            // request.
            _userInfo = userInfo;

            bool result = false;
            // Blocks until both the board list and message list loads finish, before any socket
            // work starts.
            Task.WaitAll( new Task[]
            {
                SyvatecService.BoardListAsync(),
                SyvatecService.MessageListAsync()
            });
        
         
            if (!string.IsNullOrEmpty(systemInfo.websocketurl))
            {
                try
                {
                    // Handlers are attached before Connect so events raised while connecting, such
                    // as Opened, reach them.
                    _client = WebSocketWrapper.Create();
                    _client.ChangeState += _client_ChangeState;
                    _client.Closed += _client_Closed;
                    _client.Error += _client_Error;
                    _client.MessageReceived += _client_MessageReceived;
                    _client.Opened += _client_Opened;

                   result =await _client.Connect(systemInfo.websocketurl, null, null);

                    

                    // On success the wrapper's current state is published, followed by a notify
                    // message.
                    if (result)
                    {
                        var stateMessage = new WebSocketStateMessage(this, this.State);
                        _messanger.Publish(stateMessage);

                        var notifyMessage = new WebSocketNotifyMessage(this);
                        _messanger.Publish(notifyMessage);
                    }

                    
                }
                catch (Exception e)
                {
                    string message = e.Message;                    
                }
     
            }

            // Reached when the URL is empty, Connect returned false or it threw.
            if (!result)
            {
                var stateMessage = new WebSocketStateMessage(this, WebSocketService.ConnectionState.Disconnected);
                _messanger.Publish(stateMessage);
                _timer.Enabled = true;
            }           


            return result;
        }

        private async void _client_Opened(WebSocketWrapper obj)
        {
            // Doubled braces are literal braces in string.Format; for usercode u1 and
            // environmentname env1 this yields
            // {"method":"register","data":{"clientId":"u1","container":"env1"}}.
            string nMessage = string.Format("{{\"method\":\"register\",\"data\":{{\"clientId\":\"{0}\",\"container\":\"{1}\"}}}}", _userInfo.usercode, _userInfo.environmentname);

            

            await _client.SendMessage(nMessage);
            
        }

        /// <summary>
        /// arg1 is the raw JSON text; only messages of type notification change anything, and each
        /// of them, whatever its inner type, ends with a WebSocketNotifyMessage.
        /// </summary>
        private void _client_MessageReceived(string arg1, WebSocketWrapper arg2)
        {
            try
            {
                var wsMessage = JsonConvert.DeserializeObject<jsonWsMessageNotification>(arg1);
                if (wsMessage.type ==  jsonWsMessageNotification.EMessageType.notification)
                {
                    switch(wsMessage.message.type)
                    {
                        case jsonWsMessage.EWSMessageType.newboardmessage:
                            {
                                // Messages from other users go into the new and notify lists; the
                                // user's own posts are only filed.
                                if (wsMessage.message.creator != SyvatecService.UserInfo.usercode)
                                {
                                    SyvatecService.NewMessages.Add(wsMessage.message);
                                    SyvatecService.NotifyMessages.Add(wsMessage.message);
                                    
                                }
                                // The last message already on that board, read before the new one
                                // is appended.
                                var beforLast = SyvatecService.Messages.ContainsKey(wsMessage.message.board_vbid) ? SyvatecService.Messages[wsMessage.message.board_vbid].LastOrDefault() : null;
                                // IsFirst starts a new group when the board has no messages, the
                                // previous creator differs, or the previous message was on another
                                // calendar day. Example: A posts at 10:00 and 10:05 on one day, so
                                // only the first is IsFirst; a post by B, or by A the next day, is
                                // IsFirst again.
                                if (beforLast == null || beforLast.creator != wsMessage.message.creator || beforLast.CreatedDate.Date != wsMessage.message.CreatedDate.Date) wsMessage.message.IsFirst = true;

                                // Dictionary.Add throws on a vbid already present; the catch below
                                // then skips the rest of this case and the notify message.
                                SyvatecService.MessagesById.Add(wsMessage.message.vbid, wsMessage.message);

                                // Creates the board's list on its first message.
                                if (!SyvatecService.Messages.ContainsKey(wsMessage.message.board_vbid)) SyvatecService.Messages.Add(wsMessage.message.board_vbid, new System.Collections.ObjectModel.ObservableCollection<jsonWsMessage>());

                                SyvatecService.Messages[wsMessage.message.board_vbid].Add(wsMessage.message);
                             
                                break;
                            }
                        case jsonWsMessage.EWSMessageType.boardmessageread:
                            {
                                // boardmessage names the message that was read; unknown ids are
                                // ignored.
                                if (SyvatecService.MessagesById.ContainsKey(wsMessage.message.boardmessage))
                                {
                                    var nMessage = SyvatecService.MessagesById[wsMessage.message.boardmessage];
                                    // Marks it read by the current user and drops it from both
                                    // unread lists.
                                    nMessage.Reader = _userInfo.usercode;
                                    SyvatecService.NewMessages.Remove(nMessage);
                                    SyvatecService.NotifyMessages.Remove(nMessage);
                                }          
                                break;
                            }
                        case jsonWsMessage.EWSMessageType.updateboardmessage:
                            {
                                
                                // The updated object replaces the stored one by reference in the
                                // id index and board lists, and in the unread lists when it is not
                                // IsMine; unknown ids are ignored.
                                if (SyvatecService.MessagesById.ContainsKey(wsMessage.message.vbid))
                                {
                                    var nMessage = SyvatecService.MessagesById[wsMessage.message.vbid];
                                    if (!wsMessage.message.IsMine)
                                    {
                                        SyvatecService.NewMessages.Remove(nMessage);
                                        SyvatecService.NewMessages.Add(wsMessage.message);

                                        SyvatecService.NotifyMessages.Remove(nMessage);
                                        SyvatecService.NotifyMessages.Add(wsMessage.message);
                                    }
                                    SyvatecService.MessagesById.Remove(nMessage.vbid);
                                    SyvatecService.MessagesById.Add(wsMessage.message.vbid, wsMessage.message);

                                    // Removal uses the old message's board and the add uses the
                                    // new one's, so a message whose board_vbid changed moves
                                    // between lists.
                                    SyvatecService.Messages[nMessage.board_vbid].Remove(nMessage);
                                    if (!SyvatecService.Messages.ContainsKey(wsMessage.message.board_vbid)) SyvatecService.Messages.Add(wsMessage.message.board_vbid, new System.Collections.ObjectModel.ObservableCollection<jsonWsMessage>());
                                    SyvatecService.Messages[wsMessage.message.board_vbid].Add(wsMessage.message);
                                    
                                }
                                break;
                            }
                        case jsonWsMessage.EWSMessageType.deleteboardmessage:
                            {
                                // Removes the message from both unread lists, the id index and its
                                // board list; unknown ids are ignored.
                                if (SyvatecService.MessagesById.ContainsKey(wsMessage.message.vbid))
                                {
                                    var nMessage = SyvatecService.MessagesById[wsMessage.message.vbid];
                                    SyvatecService.NewMessages.Remove(nMessage);
                                    SyvatecService.NotifyMessages.Remove(nMessage);
                                    SyvatecService.MessagesById.Remove(nMessage.vbid);
                                    SyvatecService.Messages[nMessage.board_vbid].Remove(nMessage);
                                }
                                break;
                            }
                    }
                    
                    var notifyMessage = new WebSocketNotifyMessage(this);
                    _messanger.Publish(notifyMessage);

                    
                }
            }
            catch(Exception e)
            {
                string message = e.Message;
            }
        }

        private void _client_Error(Exception obj)
        {
            string message = obj.Message;
            
        }

        private void _client_Closed(WebSocketWrapper obj)
        {
            
        }

        public ConnectionState State
        {
            get
            {
                // _client is set only between Connect and Close; without one nothing is connected.
                return _client?.State ?? ConnectionState.Disconnected;
            }
        }

        /// <summary>
        /// Publishes the new state, arg2, to the messenger.
        /// </summary>
        private bool _client_ChangeState(ConnectionState arg1, ConnectionState arg2)
        {
            var stateMessage = new WebSocketStateMessage(this, arg2);
            _messanger.Publish(stateMessage);
           
            return true;
        }


        /// <summary>
        /// Disconnects first, then detaches the handlers Connect attached and disposes the wrapper;
        /// with no client it only leaves _client null, so a second call does nothing more.
        /// </summary>
        public async Task Close()
        {
           

            if (_client != null)
            {
                await
                _client.Disconnect();
                _client.ChangeState -= _client_ChangeState;
                _client.Closed -= _client_Closed;
                _client.Error -= _client_Error;
                _client.MessageReceived -= _client_MessageReceived;
                _client.Opened -= _client_Opened;
                _client.Dispose();
            }

          _client = null;

        }


        private bool disposed = false;

        /// <summary>
        /// With disposing true and a client present, runs Close; from the finalizer the client
        /// reference is only dropped, not disconnected.
        /// </summary>
        protected async void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing && _client != null)
                {
                    await Close();
                }



                _client = null;

                disposed = true;
            }


        }

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        ~WebSocketService()
        {
            this.Dispose(false);
        }
    }
}
