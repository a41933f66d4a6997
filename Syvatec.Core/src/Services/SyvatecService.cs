/*
 * Client-side hub of the app's session with a server: it logs in, loads session data, tracks the
 * current application and active function, runs function controller actions and keeps
 * message-board state. Nearly every server call goes through _restService.MakeRequest with a
 * command string, and its success callback throws when the reply reports failure. Login leads to
 * Logged, which loads user info and then starts the application, view-format, language,
 * translation and system-info loads without awaiting them. Setting ActiveFunction queues behind an
 * AutoResetEvent that EngageAction or a view releases, then either runs the function's "init"
 * action or redisplays its current view. Clear tears all of this down so a later login starts from
 * empty collections.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Plugin.DeviceInfo;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Syvatec.Core.Filters;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Rest.Interfaces;
using Syvatec.Core.Rest.Objects;
using Syvatec.Core.Services.DataStore;
using Syvatec.Core.Services.Messages;
using Syvatec.Core.ViewModels;
using Syvatec.Core.WebSocket.Objects;
using Syvatec.Core.WebSocket.Services;
using static Syvatec.Core.WebSocket.Services.WebSocketService;

namespace Syvatec.Core.Services
{
    /// <summary>
    /// The constructor stores each new instance in the static Service property, so static callers
    /// reach the most recently built service. The base type lets the class dispatch work onto the
    /// UI thread.
    /// </summary>
    public class SyvatecService : MvxMainThreadDispatchingObject, ISyvatecService
    {
        private readonly IRestService _restService;
        private readonly IWebSocketService _webSocketService;
        private readonly IMvxMessenger _messanger;
        /// <summary>
        /// Keeping the subscription token in a field keeps the ExitMessage subscription alive,
        /// because MvvmCross drops a subscription once its token has been collected.
        /// </summary>
        private readonly MvxSubscriptionToken _tokenExit;
        /// <summary>
        /// Backing field for CurrentApplication. Clear disposes it and sets it to null.
        /// </summary>
        private ApplicationItem _currentApplication;
        /// <summary>
        /// Backing field for ActiveFunction. It is written only inside the setter's background task
        /// and in Clear, so the getter still returns the previous function until a queued switch
        /// has run.
        /// </summary>
        private FunctionAction _activeFunction;
        /// <summary>
        /// Static handle to the last constructed service, assigned first thing in the constructor.
        /// </summary>
        public static SyvatecService Service { get; private set; }

        public enum DeviceOrientation
        {
            portrait,
            landscape
        }

        /// <summary>
        /// A pending callback recorded by PushCallback: the controller action to run later, the
        /// view model it runs against, and the jsonFunction whose controller holds that action.
        /// EngageCallback peeks at it, and PopCallback or EngageCallback pops and disposes it.
        /// </summary>
        private class CallbackClass : IDisposable
        {
            private bool disposed;

            public string Action { get; set; }
            public DynamicObject ViewModel { get; set; }
            public jsonFunction Function { get; set; }

            /// <summary>
            /// Both the explicit Dispose and the finalizer reach this method, and the disposing
            /// flag is not consulted. The disposed flag makes repeated calls do nothing after the
            /// first has nulled the three references.
            /// </summary>
            protected void Dispose(bool disposing)
            {
                if (!this.disposed)
                {
                    this.Action = null;
                    this.ViewModel = null;
                    this.Function = null;
                    this.disposed = true;
                }
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            ~CallbackClass()
            {
                Dispose(false);
            }
        }

        /// <summary>
        /// Unread messages from other users, for notification badges. ClearNotifyMessages and
        /// MarkAsRead remove entries from this list only, so NewMessages can still hold them for
        /// MarkAsReadAsync.
        /// </summary>
        public ObservableCollection<jsonWsMessage> NotifyMessages { get; private set; } = new ObservableCollection<jsonWsMessage>();
        /// <summary>
        /// Unread messages that MarkAsReadAsync reports to the server for one board at a time.
        /// Entries are added by MessageListAsync and NewMessageListAsync, and NewMessageListAsync
        /// removes them.
        /// </summary>
        public ObservableCollection<jsonWsMessage> NewMessages { get; private set; } = new ObservableCollection<jsonWsMessage>();
        /// <summary>
        /// Index of every loaded message by its id, across all boards. MessageListAsync uses it to
        /// skip duplicates, and NewMessageListAsync uses it to find an older copy to replace.
        /// </summary>
        public Dictionary<string, jsonWsMessage> MessagesById { get; private set; } = new Dictionary<string, jsonWsMessage>();
        /// <summary>
        /// Messages grouped by board id, each group in the order it was added. The IsFirst flag of
        /// each message is computed against the last entry of its group when it is added.
        /// </summary>
        public Dictionary<string, ObservableCollection<jsonWsMessage>> Messages { get; private set; } = new Dictionary<string, ObservableCollection<jsonWsMessage>>();

        /// <summary>
        /// Boards keyed by id. BoardListAsync and InsertBoardAsync add to this index and to Boards
        /// together, so the two hold the same boards.
        /// </summary>
        public Dictionary<string, jsonWsBoard> BoardsById { get; private set; } = new Dictionary<string, jsonWsBoard>();
        public ObservableCollection<jsonWsBoard> Boards { get; private set; } = new ObservableCollection<jsonWsBoard>();
        /// <summary>
        /// Board types that may be created for the element last passed to AllowedBoardListAsync.
        /// InsertBoardAsync removes a type once it has been used.
        /// </summary>
        public List<jsonWsNewBoardType> AllowedBoards { get; private set; } = new List<jsonWsNewBoardType>();
        /// <summary>
        /// Recipient cache keyed by user code. It is concurrent because BoardRecipientsAsync fills
        /// it from Parallel.ForEach and GetRecipient may run at the same time.
        /// </summary>
        private ConcurrentDictionary<string, jsonWsRecipient> Recipients = new ConcurrentDictionary<string, jsonWsRecipient>();

        /// <summary>
        /// Maps a running function to a second menu item whose Selected flag is kept equal to the
        /// function's own FunctionItem.Selected by the ActiveFunction setter and
        /// CloseFunctionAsync. CloseFunctionAsync removes the entry.
        /// </summary>
        public Dictionary<FunctionAction, FunctionItem> RunningFunctionsItems { get; } = new Dictionary<FunctionAction, FunctionItem>();
        /// <summary>
        /// Holds the five load tasks started by Logged. It is emptied before each refill and by
        /// Clear.
        /// </summary>
        private List<Task> tasks = new List<Task>();
        /// <summary>
        /// Manual-reset gate between DisplayDynamicView and DisplayDynamicViewCompleted. The
        /// waiting task resets it after each pass, so each display waits for its own completion
        /// signal.
        /// </summary>
        private ManualResetEvent complete_loading = new ManualResetEvent(false);
        private AutoResetEvent complete_activeFunction = new AutoResetEvent(true);
        /// <summary>
        /// Nesting depth of EngageAction calls. Only the count matters: the busy indicator is
        /// raised when the first level is pushed and cleared when the last is popped.
        /// </summary>
        private Stack<bool> _isBusy = new Stack<bool>();
        /// <summary>
        /// Pending callbacks, with the most recent on top. EngageAction's cleanup checks the top
        /// entry so it does not dispose a view model that a callback still needs.
        /// </summary>
        private Stack<CallbackClass> CallbackStack = new Stack<CallbackClass>();

        /// <summary>
        /// Dependencies are injected. The ExitMessage subscription forwards to Exit, which raises
        /// ExitConnection for whoever owns the connection UI.
        /// </summary>
        public SyvatecService(IRestService restService, IMvxMessenger messanger, IWebSocketService webSocketService)
        {
            Service = this;
            _restService = restService; _webSocketService = webSocketService;
            _messanger = messanger;
            _tokenExit = _messanger.Subscribe<ExitMessage>(a => {
                this.Exit();
            });
            // ActiveFunctions is created here rather than in an initializer, and Clear only
            // empties it, so the same collection instance lasts for the service's lifetime.
            this.ActiveFunctions = new MvxObservableCollection<FunctionAction>();
        }

        public event EventHandler ExitConnection;
        /// <summary>
        /// Raises ExitConnection on the thread that published the ExitMessage. No dispatch to the
        /// UI thread happens here.
        /// </summary>
        private void Exit()
        {
            this.ExitConnection?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Filled by UserInfoAsync after login. Clear disposes it and sets it to null.
        /// </summary>
        public jsonUserinfo UserInfo { get; private set; }
        /// <summary>
        /// SystemInfoAsync fills this, and EngageAction and ShowActiveFunction index it with "Done"
        /// for alert button text.
        /// </summary>
        public jsonSysteminfo SystemInfo { get; private set; }
        public jsonDictionary Translations { get; private set; }
        public jsonProcessView Languages { get; private set; }

        public jsonViewFormats ViewFormat { get; private set; }

        /// <summary>
        /// Read through from the REST service, so it reflects whatever connection was last passed
        /// to _restService.Init.
        /// </summary>
        public ConnectionItem Connection { get { return _restService.Connection; } }
        /// <summary>
        /// Application items keyed by title. The property is null until ApplicationListAsync
        /// succeeds and again after Clear.
        /// </summary>
        public Dictionary<string, ApplicationItem> Applications { get; private set; }

        /// <summary>
        /// Delegates to the active function. Reads return null and writes are ignored while no
        /// function is active, which EngageCallback relies on when it saves and restores the
        /// collector.
        /// </summary>
        public DynamicCollector NativeCollector
        {
            get
            {
                return this.ActiveFunction?.NativeCollector;
            }
            set
            {
                if (this.ActiveFunction != null)
                    this.ActiveFunction.NativeCollector = value;
            }
        }

        public DynamicCollector CurrentCollector
        {
            get
            {
                return this.ActiveFunction?.CurrentCollector;
            }
        }

        /// <summary>
        /// The field changes at once. Loading the menu, publishing FunctionsLoadedMessage and
        /// raising FunctionsLoaded all happen later on a worker thread, so subscribers should wait
        /// for that event instead of reading the menu right after the setter returns.
        /// </summary>
        public ApplicationItem CurrentApplication
        {
            get
            {
                return _currentApplication;
            }
            set
            {
                // The value is captured in a local so the background task works on the application
                // that was assigned, even if another assignment follows before it runs.
                var t = value; _currentApplication = t;
                Task.Run(async () => {
                    // The menu is fetched only once per application. An application that already
                    // has a Menu goes straight to the notifications.
                    if (t?.Menu == null)
                        await ProcessMenuAsync(t);
                    var message = new FunctionsLoadedMessage(this);
                    _messanger.Publish(message);
                    // The event is raised on the UI thread because its handlers may touch views,
                    // while the messenger publish above happens on the worker thread.
                    await Mvx.Resolve<IMvxMainThreadAsyncDispatcher>().ExecuteOnMainThreadAsync(() =>
                    {
                        this.FunctionsLoaded?.Invoke(this, new EventArgs());
                    });
                });
            }
        }
        /// <summary>
        /// The SelectedFunction event fires on the UI thread before the queued switch runs, so its
        /// handlers still see the previous ActiveFunction. The switch itself runs on a worker
        /// thread and ends by scheduling ShowActiveFunction.
        /// </summary>
        public FunctionAction ActiveFunction
        {
            get
            {
                return _activeFunction;
            }
            set
            {
                // No SelectedFunction event is raised when the active function is being cleared.
                if (value != null)
                {
                    Mvx.Resolve<IMvxMainThreadAsyncDispatcher>().ExecuteOnMainThreadAsync(() =>
                    {
                        this.SelectedFunction?.Invoke(this, new EventArgs());
                    });
                }
                Task.Run(() =>
                {
                    // Serializes activation changes: each switch waits until
                    // ActiveFunctionCompleted signals the previous one, and the signal lets one
                    // switch through, so the next switch waits in turn. The event starts
                    // signalled, so the first switch proceeds at once, and Clear sets it again so
                    // a fresh session is not blocked.
                    complete_activeFunction.WaitOne();
                    // The outgoing function is deselected in both places its selection is shown:
                    // its own item and any running-functions item mapped to it.
                    if (_activeFunction != null && _activeFunction.FunctionItem != null)
                    {
                        _activeFunction.FunctionItem.Selected = false;
                        if (RunningFunctionsItems.ContainsKey(_activeFunction))
                            RunningFunctionsItems[_activeFunction].Selected = false;
                    }
                    // Clearing the active function disposes the old one before the field is
                    // replaced.
                    if (value == null)
                        _activeFunction?.Dispose();
                    _activeFunction = value;
                    // The message is published for every switch, including a switch to null, so
                    // listeners can also react to the active function being cleared.
                    SetFunctionMessage message = new SetFunctionMessage(this, _activeFunction);
                    _messanger.Publish(message);
                    if (_activeFunction != null)
                    {
                        // The incoming function is marked selected in both places. Then
                        // AddFunction, which needs CurrentApplication to be set, registers it with
                        // the current application.
                        _activeFunction.FunctionItem.Selected = true;
                        if (RunningFunctionsItems.ContainsKey(_activeFunction))
                            RunningFunctionsItems[_activeFunction].Selected = true;
                        // The field is passed by ref, so AddFunction can replace the instance held
                        // in _activeFunction.
                        this.CurrentApplication.AddFunction(ref _activeFunction);
                    }
                    // ShowActiveFunction runs about 200 ms after the switch, on a continuation. It
                    // is async void, so this continuation does not wait for it.
                    Task.Delay(200).ContinueWith(e => { this.ShowActiveFunction(); });
                });
            }
        }

        /// <summary>
        /// Releases one queued ActiveFunction switch. EngageAction calls it when an action leaves
        /// no view, and ShowActiveFunction calls it when showing a function fails.
        /// </summary>
        public void ActiveFunctionCompleted()
        {
            this.complete_activeFunction.Set();
        }


        public MvxObservableCollection<FunctionAction> ActiveFunctions { get; private set; }

        /// <summary>
        /// Ends the session and resets this service to its freshly constructed state: it logs out,
        /// closes the socket, disposes functions, applications and session data, empties every
        /// collection and resets both synchronisation events. Callers must not use the session data
        /// afterwards.
        /// </summary>
        public void Clear()
        {
            try
            {
                // LogoutAsync is async void and not awaited, so the logout request is still
                // running while the rest of Clear proceeds. It reads the lock session before its
                // first await, so clearing the connection data later does not change the request.
                this.LogoutAsync();
            }
            catch { }

            try
            {
                this._webSocketService.Close();
            }
            catch { }

            // Each function is disposed inside its own try, so one failing Dispose does not stop
            // the others from being disposed.
            foreach (var a in ActiveFunctions)
            {
                try
                {
                    a.Dispose();
                }
                catch { }
            }
            ActiveFunctions?.Clear();

            RunningFunctionsItems?.Clear();

            // The field is set to null directly here, not through the setter, so no switch is
            // queued and no SetFunctionMessage is published.
            this._activeFunction?.Dispose(); _activeFunction = null;
            this._currentApplication?.Dispose(); _currentApplication = null;

            Messages.Clear();
            MessagesById.Clear();
            Boards.Clear();
            BoardsById.Clear();
            NotifyMessages.Clear();
            NewMessages.Clear();
            AllowedBoards.Clear();

            UserInfo?.Dispose(); UserInfo = null;
            SystemInfo?.Dispose(); SystemInfo = null;
            Translations?.Dispose(); Translations = null;
            Languages?.Dispose(); Languages = null;
            ViewFormat?.Dispose(); ViewFormat = null;

            // Applications is null until the application list has loaded, so this loop is skipped
            // if Clear runs before that.
            if (this.Applications != null)
                foreach (var application in this.Applications.Values)
                    try
                    {
                        application.Dispose();
                    }
                    catch { }

            this.Applications?.Clear();
            this.Applications = null;
            // The application-wide view model also holds session values such as "_locksession"
            // written by UserInfoAsync, so it is emptied too.
            App.ViewModel.Clear();

            tasks?.Clear();
            // Resets the display gate so a DisplayDynamicViewCompleted signal left over from this
            // session cannot release a display in the next one.
            complete_loading.Reset();
            complete_activeFunction.Set();

            // Published last, after every collection has been emptied, so listeners that
            // unsubscribe in response see the service already cleared.
            this._messanger.Publish(new UnsubscribeMessage(this));
        }
        public event DynamicEventHandler DisplayDynamic;
        public event EventHandler ReloadDynamic;
        public event EventHandler ApplicationsLoaded;
        public event EventHandler FunctionsLoaded;

        public event EventHandler SelectedFunction;

        /// <summary>
        /// Does nothing when no view subscribes to DisplayDynamic. Otherwise it raises the event on
        /// the UI thread and, when the active function has a current view, waits on a worker thread
        /// for DisplayDynamicViewCompleted before clearing the busy indicator if asked to.
        /// </summary>
        public void DisplayDynamicView(DynamicArgs args, bool setIsBusy = false)
        {
            if (this.DisplayDynamic == null) return;
            Mvx.Resolve<IMvxMainThreadAsyncDispatcher>().ExecuteOnMainThreadAsync(() =>
            {
                this.DisplayDynamic?.Invoke(this, args);
            });
            Task.Run(() =>
            {
                // When no view is current, nothing is waited for, and the busy indicator is left
                // as it is even when setIsBusy is true.
                if (ActiveFunction?.ViewModel?.Current != null)
                {
                    // WaitOne followed by Reset turns the manual-reset event into a one-shot gate.
                    // A completion signal that arrives before the wait lets this wait through at
                    // once, and the Reset makes the next display wait again.
                    complete_loading.WaitOne(); complete_loading.Reset();
                    if (setIsBusy)
                    {
                        var message = new SetIsBusyMessage(this, false);
                        Mvx.Resolve<IMvxMessenger>().Publish(message);
                    }
                }
            });
        }

        /// <summary>
        /// A view calls this once it has finished rendering, which releases the task waiting in
        /// DisplayDynamicView.
        /// </summary>
        public void DisplayDynamicViewCompleted()
        {
            this.complete_loading.Set();
        }

        // Login

        public async void LogoutAsync()
        {
                try
                {
                    await _restService.MakeRequest<jsonRootobject, jsonEnvironment>($"/execlogout.vcmd locksession({_restService.Connection.LockSession})", null, _ => { }, null);
                }
                catch
                {
                }
        }
        /// <summary>
        /// Initialises the REST service with the connection first, so the requests that follow use
        /// it. A stored AuthToken skips the credential request and goes straight to Logged.
        /// </summary>
        public async Task LoginAsync(ConnectionItem connection, Action success, Action<Exception> error)
        {
            _restService.Init(connection);
            if (!string.IsNullOrEmpty(connection.AuthToken))
            {
                Logged(success, error);
            }
            else
            {
                // In this branch AuthToken is empty, so both conditional entries resolve to the
                // stored username and password. The environment name is sent as stored and may be
                // empty.
                await _restService.MakeRequest<jsonRootobject, jsonEnvironment>("/execlogin.vcmd", new Dictionary<string, string>{
                    { "v_username", string.IsNullOrEmpty(connection.AuthToken) ? connection.UserName : string.Empty },
                    { "v_password", string.IsNullOrEmpty(connection.AuthToken)  ? connection.Password : string.Empty },
                    { "v_keepmeloggedin", "yes" },
                    { "v_environmentname", connection.Environment }
                }, async success_result => {
                    // A rejected login clears the stored token and saves the connection, so the
                    // next attempt does not try the same token again. The error callback then
                    // receives the server's message.
                    if (!success_result.success)
                    {
                        connection.AuthToken = string.Empty;
                        Mvx.Resolve<IConnectionService>().Update(connection);
                        error?.Invoke(new Exception(success_result.error.message));
                    }
                    else
                    {
                        // With no environment stored, the reply's envList decides what happens.
                        // For example, a reply listing exactly one environment stores it on the
                        // connection and calls LoginAsync again, and that second call takes the
                        // else branch below straight to Logged.
                        if (string.IsNullOrEmpty(connection.Environment))
                            // We have to get the environment from data
                            switch((success_result.data as jsonEnvironment).envList.Count())
                        {
                            // No environment is available, so an alert is shown and neither
                            // success nor error is invoked. The caller is left waiting on neither
                            // callback.
                            case 0:
                                    // Translations is only loaded after a successful Logged, so on
                                    // a first login the button falls back to "OK".
                                    var okayStr = Translations?["Done"] as string ?? "OK";
                                    Mvx.Resolve<IDisplayDialog>().DisplayAlert(string.Empty, "No environments available.", okayStr);
                                break;
                            case 1:// Unique answer
                                connection.Environment = (success_result.data as jsonEnvironment).envList.First();
                                    await this.LoginAsync(connection, success, error);
                                break;
                            // With several environments, the user picks from an action sheet when
                            // envName equals the marker string compared here. Otherwise the
                            // server-chosen envName is used. Either way login is retried with that
                            // environment.
                            default:// Select from the list all the environment
                                if ((success_result.data as jsonEnvironment).envName == "***NOTDEFINED***")
                                    connection.Environment = await Mvx.Resolve<IDisplayDialog>().DisplayActionSheet("Choose Environment", "Cancel", (success_result.data as jsonEnvironment).envList);
                                else
                                    connection.Environment = (success_result.data as jsonEnvironment).envName;

                                // Choosing "Cancel" clears the environment and stops without
                                // calling success or error.
                                if (connection.Environment == "Cancel")
                                {
                                    connection.Environment = string.Empty;
                                    return;
                                }

                                await this.LoginAsync(connection, success, error);
                                break;
                            }
                        else
                        {
                            // The environment was already set, so the login reply needs no further
                            // choice and the session setup starts.
                            Logged(success, error);
                        }
                    }
                }, exception =>
                {
                    error?.Invoke(exception);
                });
            }
        }
        /// <summary>
        /// async void, so callers cannot await it: outcomes arrive only through success, error or
        /// navigation. Success is invoked as soon as user info has loaded and before the other five
        /// loads have finished, so Applications, Translations and the rest may still be null inside
        /// the success callback.
        /// </summary>
        private async void Logged(Action success, Action<Exception> error)
        {
            try
            {
                // UserInfoAsync returns true only when its success callback ran to the end. A
                // reply that reports failure throws from the callback instead.
                if (await this.UserInfoAsync(_restService.Connection.LockSession))
                {
                    // The execution time is saved with the connection only after the user info has
                    // been confirmed.
                    this._restService.Connection.LastExecution = DateTime.Now;
                    Mvx.Resolve<IConnectionService>().Update(this._restService.Connection);
                    success();
                    this.tasks.Clear();
                    // The five loads are started together and run concurrently. Failures in them
                    // are not caught by this try, because none of the tasks is awaited here.
                    this.tasks.AddRange(new[] { this.ApplicationListAsync(), this.ViewFormatAsync(), this.LanguagesAsync(), this.TranslationsAsync(), this.SystemInfoAsync() }.ToArray());
                }
            }
            catch (Exception exception)
            {
                // A failure while using a stored token drops the token, clears the busy indicator
                // and sends the user to the login page with the connection. A failure after a
                // credential login goes to the error callback instead.
                if (!string.IsNullOrEmpty(this._restService.Connection.AuthToken))
                {
                    var message = new SetIsBusyMessage(this, false);
                    Mvx.Resolve<IMvxMessenger>().Publish(message);
                    this._restService.Connection.AuthToken = null;
                    await Mvx.Resolve<IMvxNavigationService>().Navigate<LoginViewModel, ConnectionItem>(this._restService.Connection);
                }
                else
                    error?.Invoke(exception);
            }
        }

        /// <summary>
        /// Loads the signed-in user's data while unlocking the given lock session. The server's
        /// reply supplies the lock session used from then on.
        /// </summary>
        private async Task<bool> UserInfoAsync(string locksession)
        {
            bool result = false;

            await this._restService.MakeRequest<jsonRootobject, jsonUserinfo>($"/execservice.vcmd?commands=getuserinfo unlocksession({locksession})", null, success_result =>
            {
                if (!success_result.success)
                {
                    App.DebugOutput?.LogRoutine($"Syvatec Exception: {success_result.error.message}");
                    throw new Exception(success_result.error.message);
                }

                // CorrectFormat runs right after storing, so later readers of UserInfo see the
                // corrected values.
                this.UserInfo = success_result.data as jsonUserinfo;
                this.UserInfo.CorrectFormat();
                // Adopts the lock session returned by the server, so LogoutAsync and later
                // requests use the new value.
                this._restService.Connection.LockSession = this.UserInfo.locksession;
                this._restService.Connection.Update();
                // Exposes the lock session to the application view model as "_locksession", which
                // makes it available to view-model lookups such as those done by Parse.
                App.ViewModel.Add("_locksession", this.UserInfo.locksession, typeof(string));
                result = true;
            }, exception =>
            {
                throw exception;
            });

            return result;
        }

        /// <summary>
        /// Loads system information. Unless the DisableBoard setting is on, it then opens the web
        /// socket after one second, using the UserInfo that Logged loaded before starting this
        /// task.
        /// </summary>
        private async Task<bool> SystemInfoAsync()
        {
            bool result = false;

            await this._restService.MakeRequest<jsonRootobject, jsonSysteminfo>("/execservice.vcmd?commands=getsysteminfo", null, success_result =>
            {
                if (!success_result.success)
                {
                    App.DebugOutput?.LogRoutine($"Syvatec Exception: {success_result.error.message}");
                    throw new Exception(success_result.error.message);
                }

                this.SystemInfo = success_result.data as jsonSysteminfo;
                if (!Mvx.Resolve<ISettingService>().GetValue<bool>("DisableBoard"))
                    Task.Delay(1000).ContinueWith(e =>
                    {
                        this._webSocketService.Connect(this.UserInfo, this.SystemInfo);
                    });
                result = true;
            }, exception =>
            {
                throw exception;
            });

            return result;
        }

        /// <summary>
        /// Loads the translation dictionary used by GetText and by the alert buttons. Until this
        /// completes, Translations is null.
        /// </summary>
        private async Task<bool> TranslationsAsync()
        {
            bool result = false;

            await this._restService.MakeRequest<jsonRootobject, jsonDictionary>("/execservice.vcmd?commands=GetTranslations usedby(SyvaTecUserInterface)", null, success_result =>
            {
                if (!success_result.success)
                {
                    App.DebugOutput?.LogRoutine($"Syvatec Exception: {success_result.error.message}");
                    throw new Exception(success_result.error.message);
                }

                this.Translations = success_result.data as jsonDictionary;
                result = true;
            }, exception =>
            {
                throw exception;
            });

            return result;
        }

        /// <summary>
        /// Builds a device-type name from platform and idiom, then asks the server for the matching
        /// view formats. A Desktop idiom gives "desktop" on every platform, and a tablet or any
        /// other idiom gets a platform suffix. For example, an iOS tablet sends "tabletios" and an
        /// Android phone sends "phoneandroid".
        /// </summary>
        private async Task<bool> ViewFormatAsync()
        {
            bool result = false;
            string deviceType = string.Empty;

            switch (CrossDeviceInfo.Current.Platform)
            {
                case Plugin.DeviceInfo.Abstractions.Platform.Android:
                    switch (CrossDeviceInfo.Current.Idiom)
                    {
                        case Plugin.DeviceInfo.Abstractions.Idiom.Desktop:
                            deviceType = "desktop"; break;
                        case Plugin.DeviceInfo.Abstractions.Idiom.Tablet:
                            deviceType = "tabletandroid"; break;
                        default:
                            deviceType = "phoneandroid"; break;
                    };
                    break;
                case Plugin.DeviceInfo.Abstractions.Platform.iOS:
                    switch (CrossDeviceInfo.Current.Idiom)
                    {
                        case Plugin.DeviceInfo.Abstractions.Idiom.Desktop:
                            deviceType = "desktop"; break;
                        case Plugin.DeviceInfo.Abstractions.Idiom.Tablet:
                            deviceType = "tabletios"; break;
                        default:
                            deviceType = "phoneios"; break;
                    };
                    break;
                // Every listed Windows-family platform shares the "windows" suffix, so a Windows
                // tablet sends "tabletwindows".
                case Plugin.DeviceInfo.Abstractions.Platform.WindowsPhone:
                case Plugin.DeviceInfo.Abstractions.Platform.Windows:
                case Plugin.DeviceInfo.Abstractions.Platform.WindowsTablet:
                case Plugin.DeviceInfo.Abstractions.Platform.SurfaceHub:
                case Plugin.DeviceInfo.Abstractions.Platform.Xbox:
                case Plugin.DeviceInfo.Abstractions.Platform.IoT:
                    switch (CrossDeviceInfo.Current.Idiom)
                    {
                        case Plugin.DeviceInfo.Abstractions.Idiom.Desktop:
                            deviceType = "desktop"; break;
                        case Plugin.DeviceInfo.Abstractions.Idiom.Tablet:
                            deviceType = "tabletwindows"; break;
                        default:
                            deviceType = "phonewindows"; break;
                    };
                    break;
                // Platforms not matched above get the bare names "tablet" or "phone".
                default:
                    switch (CrossDeviceInfo.Current.Idiom)
                    {
                        case Plugin.DeviceInfo.Abstractions.Idiom.Desktop:
                            deviceType = "desktop"; break;
                        case Plugin.DeviceInfo.Abstractions.Idiom.Tablet:
                            deviceType = "tablet"; break;
                        default:
                            deviceType = "phone"; break;
                    };
                    break;
            }

            await this._restService.MakeRequest<jsonRootobject, jsonViewFormats>($"/execservice.vcmd?commands=getviewformat devicetype({deviceType})", null, success_result =>
            {
                if (!success_result.success)
                {
                    App.DebugOutput?.LogRoutine($"Syvatec Exception: {success_result.error.message}");
                    throw new Exception(success_result.error.message);
                }
                var viewFormat = success_result.data as jsonViewFormats;
                this.ViewFormat = viewFormat;
                // InitFormat is called on the stored object before the method reports success, so
                // consumers never see an uninitialised ViewFormat through this path.
                this.ViewFormat.InitFormat();
                result = true;
            }, exception =>
            {
                throw exception;
            });

            return result;
        }

        /// <summary>
        /// Loads the list of available languages as a process-view result.
        /// </summary>
        private async Task<bool> LanguagesAsync()
        {
            bool result = false;

            await this._restService.MakeRequest<jsonRootobject, jsonProcessView>("/execservice.vcmd?commands=getlanguages", null, success_result =>
            {
                if (!success_result.success)
                {
                    App.DebugOutput?.LogRoutine($"Syvatec Exception: {success_result.error.message}");
                    throw new Exception(success_result.error.message);
                }

                this.Languages = success_result.data as jsonProcessView;
                result = true;
            }, exception =>
            {
                throw exception;
            });

            return result;
        }

        /// <summary>
        /// On success the application items are rebuilt from the reply and
        /// ApplicationsLoadedMessage is published. The ApplicationsLoaded event is raised
        /// separately, by ShowApplications.
        /// </summary>
        private async Task<bool> ApplicationListAsync()
        {
            bool result = false;

            await this._restService.MakeRequest<jsonRootobject, jsonApplication[]>("/execservice.vcmd?commands=getapplicationlist", null, success_result =>
            {
                if (!success_result.success)
                {
                    App.DebugOutput?.LogRoutine($"Syvatec Exception: {success_result.error.message}");
                    throw new Exception(success_result.error.message);
                }

                this.InitApplications(success_result.data.ToArray<jsonApplication>());
                result = true;
                var message = new ApplicationsLoadedMessage(this);
                this._messanger.Publish(message);
            }, exception =>
            {
                throw exception;
            });

            return result;
        }

        /// <summary>
        /// The panel is serialized to JSON and sent as the request body stream. The using block
        /// disposes the stream only after the awaited request has finished.
        /// </summary>
        public async Task InsertCustomSearchPanel(jsonCustomSearchPanel searchPanel)
        {
            string json = JsonConvert.SerializeObject(searchPanel);
            using (Stream stream = Utils.ToStream(json))
            {
                await this._restService.MakeRequest<jsonRootobject, jsonRootobject>("/execservice.vcmd?commands=insertcustomsearchpanel", null, success_result =>
                {
                    if (!success_result.success)
                    {
                        App.DebugOutput?.LogRoutine($"Syvatec Exception: {success_result.error.message}");
                        throw new Exception(success_result.error.message);
                    }
                }, exception =>
                {
                    App.DebugOutput?.LogRoutine($"Exception: {exception.Message}");
                    throw exception;
                }, stream);
            }
        }
        /// <summary>
        /// Deletes a saved search panel on the server by its id. Nothing local is changed.
        /// </summary>
        public async Task DeleteCustomSearchPanel(jsonCustomSearchPanel searchPanel)
        {
            await this._restService.MakeRequest<jsonRootobject, jsonRootobject>($"/execservice.vcmd?commands=deletecustomsearchpanel id({searchPanel.id})", null, success_result =>
            {
                if (!success_result.success)
                {
                    App.DebugOutput?.LogRoutine($"Syvatec Exception: {success_result.error.message}");
                    throw new Exception(success_result.error.message);
                }
            }, exception =>
            {
                App.DebugOutput?.LogRoutine($"Exception: {exception.Message}");
                throw exception;
            });
        }

        /// <summary>
        /// Builds a flat map from each filter type's name to its label. For example, a record with
        /// name "date" and lLabel "Date" yields result["date"] = "Date". The envelope can be
        /// disposed here because the map holds only strings copied out of the records.
        /// </summary>
        public async Task<DynamicObject> GetFilterTypeListAsync()
        {
            DynamicObject result = null;

            await this._restService.MakeRequest<jsonRootobject, DynamicObject>("/execservice.vcmd?commands=getfiltertypelist", null, success_result =>
            {
                if (!success_result.success)
                {
                    App.DebugOutput?.LogRoutine($"Syvatec Exception: {success_result.error.message}");
                    throw new Exception(success_result.error.message);
                }

                result = new DynamicObject();
                foreach (var record in (success_result.data as DynamicObject)["records"] as DynamicObject[])
                    result.Add(record["name"].ToString(), record["lLabel"].ToString());
                success_result.Dispose();
            }, exception =>
            {
                throw exception;
            });

            return result;
        }

        /// <summary>
        /// Returns the labels as strings, one per element of the reply data. The result is null if
        /// the success callback never ran.
        /// </summary>
        public async Task<string[]> GetSubPropertiesLabelAsync(string path)
        {
            string[] result = null;

            await this._restService.MakeRequest<jsonRootobject, DynamicObject>($"/execservice.vcmd?commands=getsubpropertieslabel path({path})", null, success_result =>
            {
                if (!success_result.success)
                {
                    App.DebugOutput?.LogRoutine($"Syvatec Exception: {success_result.error.message}");
                    throw new Exception(success_result.error.message);
                }
                result = success_result.data.ToArray<jsonObject>().Select(i => i.ToValue<string>()).ToArray();
                // The data is detached from the envelope before the envelope is disposed. The
                // string array has already been built from it, so the result is unaffected.
                success_result.data = null;
                success_result.Dispose();
            }, exception =>
            {
                throw exception;
            });

            return result;
        }

        /// <summary>
        /// Re-runs the active function's search-panel function on the server and merges the reply
        /// into the active function's definition. The current form is then rebuilt from the merged
        /// view while keeping its previous values. The busy indicator is raised first and cleared
        /// in the finally block, even if the request or the rebuild fails.
        /// </summary>
        public async Task ExecSearchPanelFunctionAsync()
        {
            var message = new SetIsBusyMessage(this, true);
            Mvx.Resolve<IMvxMessenger>().Publish(message);
            try
            {
                await this._restService.MakeRequest<jsonRootobject, jsonFunction>($"/execservice.vcmd?commands=execsearchpanelfunction app({this.ActiveFunction.Functions.App}) name({this.ActiveFunction.Functions.Function})", null, async success_result =>
                {
                    if (!success_result.success)
                    {
                        App.DebugOutput?.LogRoutine($"Syvatec Exception: {success_result.error.message}");
                        throw new Exception(success_result.error.message);
                    }

                    // The form name, its view-model name and the old model value are captured
                    // before the merge, because the merge replaces the view objects they came
                    // from.
                    jsonComponent_Form dynamic = this.ActiveFunction.ViewModel.Current.Dynamic as jsonComponent_Form;
                    string name = dynamic.name;
                    string viewModel = dynamic.ViewModel;
                    jsonFunction function = success_result.data as jsonFunction;
                    success_result.data = null;
                    var oldModel = this.ActiveFunction.ViewModel.Current.Value;

                    // Binding and notification are switched off while the form and its view model
                    // are rebuilt. The finally block turns notifications back on even if Init
                    // throws.
                    DynamicController.DisableBind = true;
                    DynamicController.DisableNotify = true;
                    try
                    {
                        this.ActiveFunction.Functions.Merge(function);
                        // The form is looked up again by name in the merged view, and its
                        // view-model name is restored before Init. Init then receives the old
                        // model so existing input values carry over into the rebuilt form.
                        dynamic = this.ActiveFunction.Functions.view[name] as jsonComponent_Form;
                        this.ActiveFunction.ViewModel.Current.Dynamic = dynamic;

                        dynamic.ViewModel = viewModel;
                        await this.ActiveFunction.Functions.viewmodel[viewModel].Init(oldModel, this);
                        dynamic.InitViewModel(oldModel);
                    }
                    finally
                    {
                        DynamicController.DisableNotify = false;
                    }
                    // Views reload only after notifications are re-enabled, so they pick up the
                    // rebuilt form in one pass.
                    this.ReloadDynamic?.Invoke(this, EventArgs.Empty);
                }, exception =>
                {
                    throw exception;
                });
            } finally
            {
                // The same message instance is reused with IsBusy set to false to clear the
                // indicator.
                message.IsBusy = false;
                Mvx.Resolve<IMvxMessenger>().Publish(message);
            }
        }

        /// <summary>
        /// Fetches the saved search panels for a class and tags the result with that class name.
        /// The data is detached before the envelope is disposed, so the returned object stays
        /// referenced only by the caller.
        /// </summary>
        public async Task<jsonCustomSearchPanels> GetCustomSearchPanelsAsync(string _class)
        {
            jsonCustomSearchPanels result = null;

            await this._restService.MakeRequest<jsonRootobject, jsonCustomSearchPanels>($"/execservice.vcmd?commands=retrievecustomsearchpanel className({_class})", null, success_result =>
            {
                if (!success_result.success)
                {
                    App.DebugOutput?.LogRoutine($"Syvatec Exception: {success_result.error.message}");
                    throw new Exception(success_result.error.message);
                }
                result = success_result.data as jsonCustomSearchPanels;
                result._class = _class;
                success_result.data = null;
                success_result.Dispose();
            }, exception =>
            {
                throw exception;
            }, null);

            return result;
        }
        /// <summary>
        /// Fetches the sub-properties for a class path. As with the search panels, the data is
        /// detached from the envelope before the envelope is disposed.
        /// </summary>
        public async Task<jsonSubProperty> GetSubPropertiesAsync(string _class)
        {
            jsonSubProperty result = null;

            await this._restService.MakeRequest<jsonRootobject, jsonSubProperty>($"/execservice.vcmd?commands=GetSubProperties path({_class})", null, success_result =>
            {
                if (!success_result.success)
                {
                    App.DebugOutput?.LogRoutine($"Syvatec Exception: {success_result.error.message}");
                    throw new Exception(success_result.error.message);
                }
                result = success_result.data as jsonSubProperty;
                success_result.data = null;
                success_result.Dispose();
            }, exception =>
            {
                throw exception;
            }, null);

            return result;
        }


        /// <summary>
        /// An empty id asks the gettrash command for the whole class, and a non-empty id asks
        /// gethistory for that one record. Both send the dates in local time formatted
        /// yyyy-MM-ddTHH:mm:ss.fff, and both wrap the records in a jsonHistory that also carries
        /// the inputs.
        /// </summary>
        public async Task<jsonHistory> GetHistoryListAsync(string _class, string id, string title = null, DateTime? fromdate = null, DateTime? todate = null)
        {
            jsonHistory result = null;

            // With no start date the default range covers the last 14 days through the end of
            // today (23:59:59). A todate passed without a fromdate is overwritten, and a fromdate
            // without a todate runs to the end of today. Example: called on 10 Jan, the range is
            // 27 Dec 00:00:00 to 10 Jan 23:59:59.
            if (fromdate == null)
            {
                fromdate = (DateTime.Now.Date).AddDays(-14);
                todate = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
            }
            else if (todate == null)
                todate = DateTime.Now.Date.AddDays(1).AddSeconds(-1);

            if (string.IsNullOrEmpty(id))
            {
                await this._restService.MakeRequest<jsonRootobject, DynamicObject>($"/execservice.vcmd?commands=gettrash className({_class}) fromdate({fromdate.Value.ToString("yyyy-MM-ddTHH:mm:ss.fff")}) todate({todate.Value.ToString("yyyy-MM-ddTHH:mm:ss.fff")}) retrievedecoding(true)", null, success_result =>
                {
                    if (!success_result.success)
                    {
                        App.DebugOutput?.LogRoutine($"Syvatec Exception: {success_result.error.message}");
                        throw new Exception(success_result.error.message);
                    }

                    result = new jsonHistory(_class, id, title, fromdate, todate, success_result.data.ToArray<DynamicObject>());
                    success_result.Dispose();
                }, exception =>
                {
                    throw exception;
                });
            }
            else
            {
                await this._restService.MakeRequest<jsonRootobject, DynamicObject>($"/execservice.vcmd?commands=gethistory className({_class}) id({id}) fromdate({fromdate.Value.ToString("yyyy-MM-ddTHH:mm:ss.fff")}) todate({todate.Value.ToString("yyyy-MM-ddTHH:mm:ss.fff")}) retrievedecoding(true)", null, success_result =>
                {
                    if (!success_result.success)
                    {
                        App.DebugOutput?.LogRoutine($"Syvatec Exception: {success_result.error.message}");
                        throw new Exception(success_result.error.message);
                    }

                    result = new jsonHistory(_class, id, title, fromdate, todate, success_result.data.ToArray<DynamicObject>());
                    success_result.Dispose();
                }, exception =>
                {
                    throw exception;
                });
            }
            return result;
        }

        /// <summary>
        /// Adds only the boards whose id is not yet known. Boards already loaded keep their
        /// existing objects, so repeated calls append new boards without refreshing old ones.
        /// </summary>
        public async Task<bool> BoardListAsync()
        {
            bool result = false;
            await this._restService.MakeRequest<jsonRootobject, jsonProcessView_Board>("/execservice.vcmd?commands=processview name(vBoard) app(core) forcomposite(true)", null, success_result =>
            {
                if (!success_result.success)
                {
                    App.DebugOutput?.LogRoutine($"Syvatec Exception: {success_result.error.message}");
                    throw new Exception(success_result.error.message);
                }

                foreach (var board in (success_result.data as jsonProcessView_Board).records)
                    if (!this.BoardsById.ContainsKey(board.id))
                    {
                        this.BoardsById.Add(board.id, board);
                        this.Boards.Add(board);
                    }
                result = true;
            }, exception =>
            {
                throw exception;
            });

            return result;
        }

        /// <summary>
        /// Returns the cached recipient for a user code, or looks it up and caches it. Two callers
        /// racing on the same name can both fetch, and TryAdd keeps whichever result is stored
        /// first.
        /// </summary>
        public async Task<jsonWsRecipient> GetRecipient(string name)
        {
            if (this.Recipients.ContainsKey(name))
                return this.Recipients[name];
            else
            {
                var result = await GetRecipientInfo(name);
                if (!this.Recipients.ContainsKey(name))
                    this.Recipients.TryAdd(name, result);
                return result;
            }
        }

        /// <summary>
        /// Looks up one user by code and maps the first record's usr* fields to a recipient. Errors
        /// are logged and swallowed, so the method returns null when the request fails, the data
        /// has another type, or no record matches.
        /// </summary>
        public async Task<jsonWsRecipient> GetRecipientInfo(string name)
        {
            IRestData data = null;
            try
            {
                await this._restService.MakeRequest<jsonRootobject, jsonProcessView>($"/execservice.vcmd?commands=processview name(vUsers) app(core) filter(field(code) eq('{name}'))", null, success_result =>
                {
                    if (!success_result.success)
                    {
                        App.DebugOutput?.LogRoutine($"Syvatec Exception: {success_result.error.message}");
                        throw new Exception(success_result.error.message);
                    }

                    data = success_result.data;
                }, exception =>
                {
                    App.DebugOutput?.LogRoutine($"Exception: {exception.Message}");
                    throw exception;
                });
            }
            catch(Exception e)
            {
                var s = e.Message;
            }

            if (data is jsonProcessView)
            {
                var record = (data as jsonProcessView).records.FirstOrDefault();
                if (record != null)
                {
                    return new jsonWsRecipient()
                    {
                        name = record["usrcode"] as string,
                        description = record["usrdescription"] as string,
                        avatar = record["usravatar"] as string,
                        vbid = record["usrid"] as string
                    };
                }
            }
            return null;
        }

        /// <summary>
        /// Sets board.Recipients to a comma-separated list of the other members, using each
        /// description or, when that is empty, the name. For example, members "me", "bob"
        /// (description "Bob B") and "carl" (no description), seen by user "me", give "Bob B,
        /// carl". Every member, including the current user, is then added to the recipient cache.
        /// </summary>
        public async Task<bool> BoardRecipientsAsync(jsonWsBoard board)
        {
            bool result = false;

            await this._restService.MakeRequest<jsonRootobject, jsonProcessView_Recipient>($"/execservice.vcmd?commands=GetBoardRecipients boardId({board.id})", null, success_result =>
            {
                if (!success_result.success)
                {
                    App.DebugOutput?.LogRoutine($"Syvatec Exception: {success_result.error.message}");
                    throw new Exception(success_result.error.message);
                }
                var boardRecipients = success_result.data as jsonProcessView_Recipient;
                board.Recipients = string.Join(", ", boardRecipients.records.Where(i=>i.name!=this.UserInfo.usercode).Select(i => string.IsNullOrEmpty(i.description) ? i.name : i.description));
                System.Threading.Tasks.Parallel.ForEach(boardRecipients.records, recipient =>
                {
                    if (!this.Recipients.ContainsKey(recipient.name))
                        this.Recipients.TryAdd(recipient.name, recipient);
                });
                result = true;
            }, exception =>
            {
                throw exception;
            });

            return result;
        }

        /// <summary>
        /// Creates a board on the server for the given element and board type, and stores the id
        /// returned by the server on the type object. That type is then moved out of AllowedBoards
        /// into both board indexes. Adding an id already present in BoardsById throws.
        /// </summary>
        public async Task<jsonWsBoard> InsertBoardAsync(jsonWsNewBoardType board)
        {
            jsonWsBoard result = null;
            await this._restService.MakeRequest<jsonRootobject, DynamicObject>($"/execservice.vcmd?commands=CreateMessageBoard ElementClassName({board.ClassName}) elementid({board.element}) BoardType({board.boardtypeid})", null, success_result =>
            {
                if (!success_result.success)
                {
                    App.DebugOutput?.LogRoutine($"Syvatec Exception: {success_result.error.message}");
                    throw new Exception(success_result.error.message);
                }
                board.id = (success_result.data as DynamicObject)["return"].ToString();

                jsonWsBoard __result = new jsonWsBoard(board);
                this.AllowedBoards.Remove(board);
                this.BoardsById.Add(__result.id, __result);
                this.Boards.Add(__result);
                // The recipients load is started without being awaited, so the new board's
                // Recipients text fills in after this method returns.
                this.BoardRecipientsAsync(__result);
                result = __result;
            }, exception =>
            {
                throw exception;
            });

            return result;
        }

        /// <summary>
        /// Replaces AllowedBoards with the board types allowed for one element. Each type is
        /// stamped with the class name and element id that InsertBoardAsync later sends. The old
        /// list is cleared only when the reply succeeds.
        /// </summary>
        public async Task<bool> AllowedBoardListAsync(string className, string id)
        {
            bool result = false;

            await this._restService.MakeRequest<jsonRootobject, jsonProcessView_NewBoardType>($"/execservice.vcmd?commands=GetAllowedNewMessageBoardType ElementClassName({className}) elementid({id})", null, success_result =>
            {
                if (!success_result.success)
                {
                    App.DebugOutput?.LogRoutine($"Syvatec Exception: {success_result.error.message}");
                    throw new Exception(success_result.error.message);
                }
                this.AllowedBoards.Clear();
                foreach (var board in (success_result.data as jsonProcessView_NewBoardType).records)
                {
                    board.ClassName = className;
                    board.element = id;
                    this.AllowedBoards.Add(board);
                }

                result = true;
            }, exception =>
            {
                throw exception;
            });

            return result;
        }

        /// <summary>
        /// Timestamp used as the lower bound for NewMessageListAsync. It is set to the date of the
        /// last record processed: the creation date in MessageListAsync and the modification date
        /// in NewMessageListAsync.
        /// </summary>
        private string last_call;
        /// <summary>
        /// Fetches messages modified after last_call and merges them into the board collections.
        /// Afterwards it publishes a Disconnected web-socket state and a notify message so
        /// listeners refresh.
        /// </summary>
        public async Task<bool> NewMessageListAsync()
        {
            bool result = false;

            await this._restService.MakeRequest<jsonRootobject, jsonProcessView_Message>($"/execservice.vcmd?commands=processview name(vNewBoardMessageItem) app(core) filter(field(lastmodifieddate) gt('{last_call}')) forcomposite(true)", null, success_result =>
            {
                if (!success_result.success)
                {
                    App.DebugOutput?.LogRoutine($"Syvatec Exception: {success_result.error.message}");
                    throw new Exception(success_result.error.message);
                }

                foreach (var message in (success_result.data as jsonProcessView_Message).records)
                {
                    last_call = message.LastModifiedDate.ToString("yyyy-MM-ddTHH:mm:ss.fff");
                    // A known id means an updated message. The old copy leaves both unread lists,
                    // its board and the index, and the new copy is appended at the end of its
                    // board. The new copy counts as unread again only if it has no reader and is
                    // not the user's own.
                    if (this.MessagesById.ContainsKey(message.vbid))
                    {
                        var item = MessagesById[message.vbid];
                        this.NewMessages.Remove(item);
                        this.NotifyMessages.Remove(item);

                        if (message.Reader == null && !message.IsMine)
                        {
                            this.NewMessages.Add(message);
                            this.NotifyMessages.Add(message);
                        }
                        this.MessagesById.Remove(item.vbid);
                        // The old copy is removed from the board it was on before, so a message
                        // whose board changed moves to its new board.
                        this.Messages[item.board_vbid].Remove(item);

                        if (!this.Messages.ContainsKey(message.board_vbid))
                            this.Messages.Add(message.board_vbid, new ObservableCollection<jsonWsMessage>());
                        jsonWsMessage last = this.Messages[message.board_vbid].LastOrDefault();
                        // A message starts a new group when its board is empty, when the previous
                        // message has a different creator, or when the previous message is from
                        // another calendar day. For example, two messages from the same creator on
                        // the same day make only the first one IsFirst.
                        if (last == null || last.creator != message.creator || last.CreatedDate.Date != message.CreatedDate.Date)
                            message.IsFirst = true;
                        this.Messages[message.board_vbid].Add(message);
                        this.MessagesById.Add(message.vbid, message);
                    }
                    else
                    {
                        if (!this.Messages.ContainsKey(message.board_vbid))
                            this.Messages.Add(message.board_vbid, new ObservableCollection<jsonWsMessage>());
                        jsonWsMessage last = this.Messages[message.board_vbid].LastOrDefault();
                        if (last == null || last.creator != message.creator || last.CreatedDate.Date != message.CreatedDate.Date)
                            message.IsFirst = true;
                        this.Messages[message.board_vbid].Add(message);
                        this.MessagesById.Add(message.vbid, message);

                        // A message seen for the first time counts as unread whenever it is not
                        // the user's own. Its Reader field is not checked here.
                        if (!message.IsMine)
                        {
                            this.NewMessages.Add(message);
                            this.NotifyMessages.Add(message);
                        }
                    }
                }

                WebSocketStateMessage state_message = new WebSocketStateMessage(this, ConnectionState.Disconnected);
                this._messanger.Publish(state_message);

                WebSocketNotifyMessage notify_message = new WebSocketNotifyMessage(this);
                this._messanger.Publish(notify_message);

                result = true;
            }, exception =>
            {
                throw exception;
            });

            return result;
        }
        /// <summary>
        /// Clears only the notification list and tells listeners. NewMessages is kept, so
        /// MarkAsReadAsync can still report those messages to the server.
        /// </summary>
        public void ClearNotifyMessages()
        {
            NotifyMessages.Clear();
            WebSocketNotifyMessage notify_message = new WebSocketNotifyMessage(this);
            this._messanger.Publish(notify_message);
        }
        /// <summary>
        /// Removes one message from the notification list only. No server call is made and
        /// NewMessages is left as it is.
        /// </summary>
        public void MarkAsRead(jsonWsMessage message)
        {
            NotifyMessages.Remove(message);
            WebSocketNotifyMessage notify_message = new WebSocketNotifyMessage(this);
            this._messanger.Publish(notify_message);
        }

        /// <summary>
        /// Loads all collaboration messages in ascending creation order. Because of that order,
        /// last_call ends as the newest creation date, which is the starting point for
        /// NewMessageListAsync.
        /// </summary>
        public async Task<bool> MessageListAsync()
        {
            bool result = false;

            await this._restService.MakeRequest<jsonRootobject, jsonProcessView_Message>("/execservice.vcmd?commands=processview name(vCollaboration) order(field(CreatedDate) direction(asc)) app(core) forcomposite(true)", null, success_result =>
            {
                if (!success_result.success)
                {
                    App.DebugOutput?.LogRoutine($"Syvatec Exception: {success_result.error.message}");
                    throw new Exception(success_result.error.message);
                }
                foreach (var message in (success_result.data as jsonProcessView_Message).records)
                {
                    last_call = message.CreatedDate.ToString("yyyy-MM-ddTHH:mm:ss.fff");
                    if (!this.Messages.ContainsKey(message.board_vbid))
                        this.Messages.Add(message.board_vbid, new ObservableCollection<jsonWsMessage>());
                    jsonWsMessage last = this.Messages[message.board_vbid].LastOrDefault();
                    if (last == null || last.creator != message.creator || last.CreatedDate.Date != message.CreatedDate.Date)
                        message.IsFirst = true;
                    // Duplicates by id are not added to a board again, nor counted as unread again.
                    if (!this.MessagesById.ContainsKey(message.vbid))
                    {
                        this.Messages[message.board_vbid].Add(message);
                        this.MessagesById.Add(message.vbid, message);
                        // On this initial load, a message counts as unread whenever it has no
                        // reader, including the user's own messages.
                        if (message.Reader == null)
                        {
                            this.NewMessages.Add(message);
                            this.NotifyMessages.Add(message);
                        }
                    }
                }
                result = true;
            }, exception =>
            {
                throw exception;
            });

            return result;
        }

        /// <summary>
        /// Sends the ids of every unread message on the board, comma-joined. For example, unread
        /// ids "a" and "b" give Messages(a,b). No request is made when the board has none, and the
        /// local unread lists are not changed here.
        /// </summary>
        public async Task MarkAsReadAsync(string board_id)
        {
            if (NewMessages.Count > 0 && NewMessages.Count(i => i.board_vbid == board_id) > 0)
            {
                await this._restService.MakeRequest<jsonRootobject, DynamicObject>($"/execservice.vcmd?commands=MarkBoardMessageRead Messages({string.Join(",", this.NewMessages.Where(i=>i.board_vbid==board_id).Select(i=>i.vbid))})", null, success_result =>
                {
                    if (!success_result.success)
                    {
                        App.DebugOutput?.LogRoutine($"Syvatec Exception: {success_result.error.message}");
                        throw new Exception(success_result.error.message);
                    }
                    success_result.data.Dispose();
                }, exception =>
                {
                    throw exception;
                });
            }
        }

        /// <summary>
        /// Deletes one message-board item on the server by id. The local collections keep the
        /// message.
        /// </summary>
        public async Task DeleteMessageAsync(string message_id)
        {
            await this._restService.MakeRequest<jsonRootobject, DynamicObject>($"/execservice.vcmd?commands=delete class(kMessageBoardItem) id({message_id})", null, success_result=>
            {
                if (!success_result.success)
                {
                    App.DebugOutput?.LogRoutine($"Syvatec Exception: {success_result.error.message}");
                    throw new Exception(success_result.error.message);
                }
                success_result.data.Dispose();
            }, exception =>
            {
                throw exception;
            });
        }

        /// <summary>
        /// Sends the message's string form as the update parameters, wrapped in double quotes
        /// inside the command.
        /// </summary>
        public async Task UpdateMessageAsync(jsonWsMessage message)
        {
            await this._restService.MakeRequest<jsonRootobject, DynamicObject>($"/execservice.vcmd?commands=update class(kMessageBoardItem) id({message.vbid}) parameters(\"{message.ToString()}\")", null, success_result =>
            {
                if (!success_result.success)
                {
                    App.DebugOutput?.LogRoutine($"Syvatec Exception: {success_result.error.message}");
                    throw new Exception(success_result.error.message);
                }
                success_result.data.Dispose();
            }, exception =>
            {
                throw exception;
            });
        }

        /// <summary>
        /// Inserts the message and then copies the id reported by the server onto it, so later
        /// updates and deletes can address it.
        /// </summary>
        public async Task SendMessageAsync(jsonWsMessage message)
        {
            await this._restService.MakeRequest<jsonRootobject, DynamicObject>($"/execservice.vcmd?commands=insert class(kMessageBoardItem) parameters(\"{message.ToString()}\")", null, success_result =>
            {
                if(!success_result.success)
                {
                    App.DebugOutput?.LogRoutine($"Syvatec Exception: {success_result.error.message}");
                    throw new Exception(success_result.error.message);
                }
                message.vbid = (success_result.data as DynamicObject)["response.lastObjectId"].ToString();
                success_result.data.Dispose();
            }, exception =>
            {
                throw exception;
            });
        }

        /// <summary>
        /// Raises ApplicationsLoaded on the calling thread. This is separate from the
        /// ApplicationsLoadedMessage that ApplicationListAsync publishes.
        /// </summary>
        public void ShowApplications()
        {
            this.ApplicationsLoaded?.Invoke(this, new EventArgs());
        }
        /// <summary>
        /// Replaces Applications with a new dictionary keyed by title. The previous items are not
        /// disposed here. Each item's icon comes from the namespace table, with a fixed fallback
        /// for namespaces not listed, and a duplicate title makes Add throw.
        /// </summary>
        private void InitApplications(jsonApplication[] applications)
        {
            this.Applications = new Dictionary<string, ApplicationItem>();
            Dictionary<string, string> _namespaces = new Dictionary<string, string>()
            {
                { "ag", "\uf2ba" },
                { "adm", "\uf2c0" },
                { "conf", "\uf085" },
                { "v1", "\uf1e6" },
                { "wr", "\uf0c0" }
            };
            foreach (var application in applications)
            {
                ApplicationItem item = new ApplicationItem(this, Mvx.Resolve<IMvxMessenger>(), Mvx.Resolve<IMvxNavigationService>())
                {
                    Application = application,
                    Title = application.title,
                    Icon = _namespaces.ContainsKey(application._namespace) ? _namespaces[application._namespace] : "\uf015",
                    Description = "Syvatec application"
                };
                this.Applications.Add(item.Title, item);
            }
            _namespaces.Clear();
        }

        /// <summary>
        /// Fetches an application's menu with processmenu, using its name and menu name, and stores
        /// it on the application. The debug routine brackets the request and its logging.
        /// </summary>
        public async Task<bool> ProcessMenuAsync(ApplicationItem application)
        {
            App.DebugOutput?.StartRoutine(DebugItem.EDebugItemType.Service, "ProcessMenu");
            string cmd = $"processmenu app({application.Application.name}) name({application.Application.menu})";
            App.DebugOutput?.LogRoutine(cmd);
            bool result = false;

            await this._restService.MakeRequest<jsonRootobject, jsonMenu[]>("/execservice.vcmd?commands=" + cmd, null, success_result =>
            {
                if (!success_result.success)
                {
                    App.DebugOutput?.LogRoutine($"Syvatec Exception: {success_result.error.message}");
                    throw new Exception(success_result.error.message);
                }

                application.Menu = success_result.data.ToArray<jsonMenu>();
                result = true;
            }, exception =>
            {
                App.DebugOutput?.LogRoutine($"Exception: {exception.Message}");
                throw exception;
            });
            App.DebugOutput?.EndRoutine();
            return result;
        }
        /// <summary>
        /// Runs a menu entry's command text directly, then reads the app and function names out of
        /// its data. For example, "app(sales) name(orders)" splits on spaces and ')' into
        /// "app(sales", "", "name(orders", "", which gives App "sales" and Function "orders".
        /// </summary>
        public async Task<jsonFunction> ExecFunctionAsync(jsonMenu menu)
        {
            App.DebugOutput?.StartRoutine(DebugItem.EDebugItemType.Service, "ExecFunction");
            App.DebugOutput?.LogRoutine($"{menu.type} {menu.datas}");
            jsonFunction result = null;

            await this._restService.MakeRequest<jsonRootobject, jsonFunction>("/execservice.vcmd?commands=" + $"{menu.type} {menu.datas}", null, success_result =>
            {
                if (!success_result.success)
                {
                    App.DebugOutput?.LogRoutine($"Syvatec Exception: {success_result.error.message}");
                    throw new Exception(success_result.error.message);
                }
                result = success_result.data as jsonFunction;
                var items = menu.datas.Split(' ', ')');
                foreach (var item in items)
                {
                    if (item.StartsWith("app("))
                        result.App = item.Substring(4);
                    if (item.StartsWith("name("))
                        result.Function = item.Substring(5);
                }
            }, exception =>
            {
                App.DebugOutput?.LogRoutine($"Exception: {exception.Message}");
                throw exception;
            });
            App.DebugOutput?.EndRoutine();
            return result;
        }
        /// <summary>
        /// Runs execfunction for the given app and function with extra parameters appended as they
        /// are. The result is tagged with that app and function name.
        /// </summary>
        public async Task<jsonFunction> ExecFunctionAsync(jsonExecfunction function, string parameters)
        {
            App.DebugOutput?.StartRoutine(DebugItem.EDebugItemType.Service, "ExecFunction");
            string cmd = $"app({function.app}) name({function.function}) {parameters}";
            App.DebugOutput?.LogRoutine(cmd);
            jsonFunction result = null;

            await this._restService.MakeRequest<jsonRootobject, jsonFunction>("/execservice.vcmd?commands=execfunction " + cmd, null, success_result =>
            {
                if (!success_result.success)
                {
                    App.DebugOutput?.LogRoutine($"Syvatec Exception: {success_result.error.message}");
                    throw new Exception(success_result.error.message);
                }

                result = success_result.data as jsonFunction;
                result.App = function.app;
                result.Function = function.function;
            }, exception =>
            {
                App.DebugOutput?.LogRoutine($"Exception: {exception.Message}");
                throw exception;
            });
            App.DebugOutput?.EndRoutine();
            return result;
        }


        /// <summary>
        /// Runs an incremental search on a class for the typed query and asks for the first page of
        /// at most 20 rows. For example, dependsonfield "x" produces "class(c) rawresponse(0)
        /// dependsonfilter(x)" before the query string.
        /// </summary>
        public async Task<jsonProcessView> IncrementalSearchAsync(string vb_class, string dependsonfield, string query)
        {
            App.DebugOutput?.StartRoutine(DebugItem.EDebugItemType.Service, "IncrementalSearch");
            jsonProcessView result = null;

            // We add parameter to the depends on filter
            string dependson = string.Empty;
            if (!string.IsNullOrEmpty(dependsonfield))
                dependson = $" dependsonfilter({dependsonfield})";
            string cmd = $"class({vb_class}) rawresponse(0){dependson}";
            App.DebugOutput?.LogRoutine($"{cmd} query({query})");

            await this._restService.MakeRequest<jsonRootobject, jsonProcessView>("/execservice.vcmd?commands=" + $"incrementalsearch {cmd}" + $"&query={query}&page=1&start=0&limit=20", null, success_result =>
            {
                if (!success_result.success)
                {
                    App.DebugOutput?.LogRoutine($"Syvatec Exception: {success_result.error.message}");
                    throw new Exception(success_result.error.message);
                }

                result = success_result.data as jsonProcessView;
            }, exception =>
            {
                App.DebugOutput?.LogRoutine($"Exception: {exception.Message}");
                throw exception;
            });
            App.DebugOutput?.EndRoutine();
            return result;
        }
        public async Task<IRestData> ServiceCallAsync(jsonServicecall call, string parameters)
            => await this.ServiceCallAsync(call.service, parameters);

        /// <summary>
        /// Sends the command in the "commands" form field. When the parameters contain the literal
        /// forgetobject("true"), the reply is read as a plain DynamicObject; otherwise it is read
        /// as a process view. The data is detached before the caller receives it.
        /// </summary>
        public async Task<IRestData> ServiceCallAsync(string call_service, string parameters)
        {
            App.DebugOutput?.StartRoutine(DebugItem.EDebugItemType.Service, "ServiceCall");
            App.DebugOutput?.LogRoutine($"{call_service} {parameters}");
            IRestData result = null;
            if (parameters.Contains("forgetobject(\"true\")"))
            {
                await this._restService.MakeRequest<jsonRootobject, DynamicObject>("/execservice.vcmd", new Dictionary<string, string>{
                    { "commands", $"{call_service} {parameters}"}
                }, success_result =>
                {
                    if (!success_result.success)
                    {
                        App.DebugOutput?.LogRoutine($"Syvatec Exception: {success_result.error.message}");
                        throw new Exception(success_result.error.message);
                    }

                    result = success_result.data;
                    success_result.data = null;
                }, exception =>
                {
                    App.DebugOutput?.LogRoutine($"Exception: {exception.Message}");
                    throw exception;
                });
            }
            else
            {
                await this._restService.MakeRequest<jsonRootobject, jsonProcessView>("/execservice.vcmd", new Dictionary<string, string>{
                    { "commands", $"{call_service} {parameters}"}
                }, success_result =>
                {
                    if (!success_result.success)
                    {
                        App.DebugOutput?.LogRoutine($"Syvatec Exception: {success_result.error.message}");
                        throw new Exception(success_result.error.message);
                    }

                    result = success_result.data;
                    success_result.data = null;
                }, exception =>
                {
                    App.DebugOutput?.LogRoutine($"Exception: {exception.Message}");
                    throw exception;
                });
            }
            App.DebugOutput?.EndRoutine();
            return result;
        }

        /// <summary>
        /// Uploads the stream as the request body. On success it passes the stored file's url to
        /// the action before returning the upload result. Logging reads stream.Length, so the
        /// stream must support Length.
        /// </summary>
        public async Task<jsonUploadFile> UploadFileAsync(string filename, Stream stream, Action<string> action)
        {
            App.DebugOutput?.StartRoutine(DebugItem.EDebugItemType.Service, "UploadFile");
            App.DebugOutput?.LogRoutine($"filename({filename}) size({stream.Length})");
            jsonUploadFile result = null;

            await this._restService.MakeRequest<jsonRootobject, jsonUploadFile>("/execservice.vcmd?commands=" + $"uploadfile filename({filename})", null, success_result =>
            {
                if (!success_result.success)
                {
                    App.DebugOutput?.LogRoutine($"Syvatec Exception: {success_result.error.message}");
                    throw new Exception(success_result.error.message);
                }
                result = success_result.data as jsonUploadFile;
                action?.Invoke(result.url);
            }, exception =>
            {
                App.DebugOutput?.LogRoutine($"Exception: {exception.Message}");
                throw exception;
            }, stream);
            App.DebugOutput?.EndRoutine();
            return result;
        }
        // converting parameters 
        public string Parse(DynamicObject parameters, DynamicObject viewModel)
        {
            StringBuilder result = new StringBuilder();

            foreach (KeyValuePair<string, object> i in parameters)
            {
                if (i.Value is DynamicObject)
                {
                    var val = new SyvatecFilter<string>(JsonConvert.SerializeObject(i.Value, new JsonSerializerSettings()
                    {
                        NullValueHandling = NullValueHandling.Include,
                        Converters = new List<JsonConverter>()
                            {
                                new IsoDateTimeConverter(){
                                    // The quoted Z is literal text in the format, so dates are
                                    // written with a Z suffix whatever their DateTimeKind.
                                    DateTimeFormat ="yyyy'-'MM'-'dd'T'HH':'mm':'ss.fff'Z'"
                                }
                            }
                    }), viewModel).Value;
                    if (val is DynamicObject)
                    {
                        result.Append(i.Key.ToLower()).Append('(').Append(this.Parse(val as DynamicObject, viewModel)).Append(") ");
                    }
                    else
                    {
                        result.Append(i.Key.ToLower()).Append('(').Append(this.Parse(val as string, viewModel)).Append(") ");
                    }
                }
                else
                    result.Append(i.Key.ToLower()).Append('(').Append(this.Parse(JsonConvert.SerializeObject(i.Value, new JsonSerializerSettings()
                    {
                        NullValueHandling = NullValueHandling.Include
                    }), viewModel)).Append(") ");
            }
            return result.ToString();
        }

        /// <summary>
        /// Replaces each view-model reference, written as the marker character \x26 followed by
        /// word characters and dots, with its value from the view model. Strings go in as they are,
        /// dates in the fixed format without quotes, and other values as JSON. For example,
        /// id("\x26x") with x = "ab" becomes id("ab"), and with x = null becomes id("null"), which
        /// the final step turns into id(null).
        /// </summary>
        public string Parse(string parameters, DynamicObject viewModel)
        {
            Regex model_search = new Regex(@"\x26[\w\." + @"]*");

            foreach (Match match in model_search.Matches(parameters))
            {
                object val = viewModel[match.Value.Substring(1)];
                string val_str = string.Empty;
                if (val is string)
                    val_str = (string)val;
                else if (val is DateTime)
                    val_str = JsonConvert.SerializeObject(val, new JsonSerializerSettings()
                    {
                        NullValueHandling = NullValueHandling.Include,
                        Converters = new List<JsonConverter>()
                            {
                                new IsoDateTimeConverter(){
                                    DateTimeFormat ="yyyy'-'MM'-'dd'T'HH':'mm':'ss.fff'Z'"
                                }
                            }
                    }).Trim('"');
                else
                    val_str = JsonConvert.SerializeObject(val, new JsonSerializerSettings()
                    {
                        NullValueHandling = NullValueHandling.Include,
                        Converters = new List<JsonConverter>()
                            {
                                new IsoDateTimeConverter(){
                                    DateTimeFormat ="yyyy'-'MM'-'dd'T'HH':'mm':'ss.fff'Z'"
                                }
                            }
                    });
                // Quotes in the value are backslash-escaped because results are embedded in quoted
                // command parameters. Every occurrence of the whole name is swapped, so "&a" leaves
                // "&ab" alone.
                parameters = Regex.Replace(parameters, Regex.Escape(match.Value) + @"(?![\w\.])", m => val_str.Replace("\"", "\\\""));
            }

            // Turns quoted nulls into bare nulls, so a reference to a missing value reaches the
            // server as null rather than the string "null".
            return parameters.Replace("\"null\"", "null");
        }

        /// <summary>
        /// Returns the translation for a key, or the key itself when no translation exists.
        /// </summary>
        public string GetText(string text)
        {
            if (this.Translations.ContainsKey(text))
                return this.Translations[text] as string;
            return text;
        }

        // Close Function
        public async Task CloseFunctionAsync(FunctionAction action)
        {
            App.DebugOutput?.StartRoutine(DebugItem.EDebugItemType.Service, "CloseFunction");
            if (action!=null)
            {
                action.FunctionItem.Selected = false;
                if (RunningFunctionsItems.ContainsKey(action))
                {
                    RunningFunctionsItems[action].Selected = false;
                    RunningFunctionsItems.Remove(action);
                }
                this.ActiveFunctions.Remove(action);
                await action.Application.CloseFunctionAsync(action);
                action.Dispose();
            }
            RunningFunctionUpdatedMessage message = new RunningFunctionUpdatedMessage(this);
            this._messanger.Publish(message);
            App.DebugOutput?.EndRoutine();
        }
        /// <summary>
        /// Closes the current function and then clears ActiveFunction through its setter. That
        /// queues a switch to null, which waits for the released event and finally displays an
        /// empty view.
        /// </summary>
        public async Task CloseActiveFunctionAsync()
        {
            await CloseFunctionAsync(this.ActiveFunction);
            this.ActiveFunction = null;
        }
        /// <summary>
        /// The three scopes go from broadest to narrowest: the current application's view model,
        /// the active function's view model, and the model of the view currently shown. Each is
        /// null when its owner is missing.
        /// </summary>
        public DynamicObject ApplicationScope
        {
            get
            {
                return this.CurrentApplication?.ViewModel;
            }
        }

        public DynamicObject FunctionScope
        {
            get
            {
                return this.ActiveFunction?.Functions?.ViewModel;
            }
        }

        public DynamicObject ActionScope
        {
            get
            {
                return this.ActiveFunction?.ViewModel?.Current?.Value;
            }
        }

        /// <summary>
        /// Static counter shared by every instance. IsBusyVisible is true only while it is zero.
        /// </summary>
        public static int isBusy = 0;

        public static bool IsBusyVisible
        {
            get
            {
                return isBusy == 0;
            }
            // Setting false increments the counter, and setting true decrements it without going
            // below zero. For example, two false sets followed by one true leave the counter at 1,
            // so IsBusyVisible stays false.
            set
            {
                if (value == false)
                    Interlocked.Increment(ref isBusy);
                else
                if (isBusy > 0)
                    Interlocked.Decrement(ref isBusy);
            }
        }

        /// <summary>
        /// Forwards to the active function. Nothing happens when no function is active.
        /// </summary>
        public void PopCollector()
        {
            this.ActiveFunction?.PopCollector();
        }

        // Execute Action

        public async Task EngageAction(string action, DynamicObject parameters = null, DynamicObject sender = null, jsonFunction function = null)
        {
            // While debugging is paused, no action runs: the user gets an alert and the method
            // returns before any busy state is touched.
            if (App.DebuggingPause)
            {
                var okayStr = Translations["Done"] as string;
                Mvx.Resolve<IDisplayDialog>().DisplayAlert(string.Empty, "Debug in pause.", okayStr);
                return;
            }
            DynamicObject viewModel = null;
            // The busy message is published only at the outermost level and only while the static
            // counter allows it, so nested actions do not publish it again.
            if (IsBusyVisible && _isBusy.Count == 0)
            {
                var message = new SetIsBusyMessage(this, true);
                Mvx.Resolve<IMvxMessenger>().Publish(message);
            }

            _isBusy.Push(true);
            try
            {
                // Without an explicit sender or function, the current view's model and the active
                // function's definition are used. This needs an active function.
                if (sender == null)
                    sender = this.ActiveFunction.ViewModel?.Current?.Value;
                if (function == null)
                    function = this.ActiveFunction.Functions;

                DynamicController.DisableEvent = true;
                try
                {
                    // The new model's owner chain reaches the function's view model and, through
                    // ExecFunction, the application's view model. ParentForm is the sender of the
                    // calling model.
                    viewModel = new DynamicObject()
                    {
                        Owner = function.ViewModel,
                        Sender = sender,// Current model is previous one
                        ParentForm = sender?.Sender
                    };

                    // Parameters are written into the action scope while dynamic events are off,
                    // so seeding them does not fire change handlers. The finally block turns
                    // events back on even if a write fails.
                    if (parameters != null)
                        foreach (KeyValuePair<string, object> child in parameters)
                            viewModel.Set(child.Value, child.Key, jsonSetvar.ESetVarScope.action);
                }
                finally
                {
                    DynamicController.DisableEvent = false;
                }
                string current_view = string.Empty;
                if (this.ActiveFunction.ViewModel.Current != null)
                    current_view = this.ActiveFunction.ViewModel.Current.ViewName;
                // Is this a new window ?
                if (function.controller[action].statements.Where(i => i is jsonShowform && (i as jsonShowform).view != current_view).Count() > 0)
                    this.ActiveFunction.PushCollector();
                // When the action shows a form other than the current view, a new collector is
                // pushed first, so the new window collects into its own collector.
                foreach (IRestStatement statement in function.controller[action].statements)
                    await statement.Engage(this, viewModel, function);
            }
            catch (Exception e)
            {
                // A failing statement shows its message in an alert and unwinds one nested
                // function through PopCallback. The exception is not rethrown.
                var okayStr = Translations["Done"] as string;
                Mvx.Resolve<IDisplayDialog>().DisplayAlert("Exception", e.Message, okayStr);
                PopCallback();
            }
            finally
            {
                // The action model is disposed unless it became the current view's model or
                // belongs to the top pending callback, because both of those are still in use
                // after this action ends.
                if (viewModel != this.ActiveFunction.ViewModel.Current?.Value)
                    if (CallbackStack.Count == 0 || viewModel != CallbackStack.Peek().ViewModel)
                        viewModel?.Dispose();

                // The depth is popped guardedly, and reaching zero clears the busy indicator,
                // whether or not this call raised it.
                if (_isBusy.Count > 0)
                    _isBusy.Pop();

                if (_isBusy.Count == 0)
                {
                    var message = new SetIsBusyMessage(this, false);
                    Mvx.Resolve<IMvxMessenger>().Publish(message);
                }


                // No view has been displayed
                if (this.ActiveFunction.ViewModel.Current != null)
                    App.DebugOutput?.Pause();
                else
                {
                    // With no view left, the queued function switch is released first. That lets
                    // the null assignment made inside CloseActiveFunctionAsync get past the wait
                    // in the ActiveFunction setter.
                    this.ActiveFunctionCompleted();
                    await this.CloseActiveFunctionAsync();
                }
            }
        }

        // Display
        private async void ShowActiveFunction()
        {
            try
            {
                if (this.ActiveFunction != null)
                    if (this.ActiveFunction.ViewModel.Current == null)
                    {
                        this.ActiveFunction.Functions = await ExecFunctionAsync(this.ActiveFunction.Menu);
                        await ExecFunction();
                    }
                    else
                    {
                        DynamicArgs args = new DynamicArgs(this.ActiveFunction);
                        this.DisplayDynamicView(args, true);
                    }
                else
                {
                    DynamicArgs args = new DynamicArgs(null);
                    this.DisplayDynamicView(args, true);
                }
            }
            catch (Exception e)
            {
                var okayStr = Translations["Done"] as string;
                Mvx.Resolve<IDisplayDialog>().DisplayAlert("Exception", e.Message, okayStr);
                // No view has been displayed: as in ExecFunction, the next switch is let through
                // and the function is closed.
                this.ActiveFunctionCompleted();
                await this.CloseActiveFunctionAsync();
            }
        }


        /// <summary>
        /// Pushes a nested function onto the active function's stack and runs ExecFunction, which
        /// initialises whatever ActiveFunction.Functions then returns.
        /// </summary>
        public async Task ShowFunction(jsonFunction function)
        {
            this.ActiveFunction.FunctionsStack.Push(function);
            await this.ExecFunction();
        }

        // App execution 

        // New Function
        private async Task ExecFunction()
        {
            if (this.ActiveFunction.Functions.modelobject != null)
                this.ActiveFunction.Functions.ViewModel = this.ActiveFunction.Functions.modelobject;
            else
                this.ActiveFunction.Functions.ViewModel = new DynamicObject();
            this.ActiveFunction.Functions.ViewModel.Owner = this.ActiveFunction.Application.ViewModel;
            await EngageAction("init");
        }

        // Callbacks
        public void PushCallback(string action, DynamicObject viewModel, jsonFunction function)
        {
            CallbackStack.Push(new CallbackClass() { Action = action, ViewModel = viewModel, Function = function });

        }
        /// <summary>
        /// Unwinds the innermost nested function: it pops the view models that belong to it,
        /// disposes it and drops one pending callback. Nothing happens when no nested function is
        /// on the stack, and in that case no callback is popped either.
        /// </summary>
        public void PopCallback()
        {
            if (this.ActiveFunction.FunctionsStack.Count > 0)
            {
                var function = this.ActiveFunction.FunctionsStack.Pop();
                // Every view model whose Functions is the popped function is removed, so the
                // display returns to the caller's screens.
                while (this.ActiveFunction.ViewModel.Current.Functions == function)
                    this.ActiveFunction.ViewModel.PopViewModel();
                function.Dispose();
                function = null;
                if (CallbackStack.Count > 0)
                    CallbackStack.Pop().Dispose();
            }
        }

        /// <summary>
        /// async void, so callers cannot await it. The value reaches the action as "_callbackvalue"
        /// in its action scope, and a null value passes no parameter.
        /// </summary>
        public async void EngageCallback(object value)
        {
            // The callback stays on the stack while it runs, so EngageAction's cleanup sees it as
            // the top entry and does not dispose its view model.
            // Only the callback pushed by the caller now active (execfunction with a callback) runs.
            if (CallbackStack.Count == 0 || CallbackStack.Peek().Function != ActiveFunction?.Functions)
                return;
            CallbackClass callback = CallbackStack.Peek();
            // We get the native collect from the current
            this.NativeCollector = callback.ViewModel.NativeCollector;
            try
            {
                DynamicObject param = null;
                if (value != null)
                {
                    param = new DynamicObject() { { "_callbackvalue", value } };
                }
                await this.EngageAction(callback.Action, param, callback.ViewModel, callback.Function);
            }
            finally
            {
                // The collector is cleared afterwards so the one borrowed from the callback's
                // model does not stay on the active function.
                this.NativeCollector = null;
                // Run once: the entry goes when its action has finished.
                if (CallbackStack.Count > 0 && CallbackStack.Peek() == callback)
                    CallbackStack.Pop().Dispose();
            }
        }
    }
}
