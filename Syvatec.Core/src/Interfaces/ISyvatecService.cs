/*
 * Declares the central client service that REST statements and view models share. It covers login
 * on a connection, application and function state, dynamic view display, scoped DynamicObject
 * data, messaging boards and search panel calls. Events let subscribers follow display, reload,
 * loading, function selection and connection exit. Running functions are held both as an
 * observable collection and as a dictionary from each FunctionAction to its FunctionItem, with a
 * single settable ActiveFunction. Messages and boards are likewise exposed as observable
 * collections and as id-keyed dictionaries, beside async calls that list, send, update and delete
 * them.
 */
using System;
using System.Threading.Tasks;
using System.IO;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using MvvmCross.ViewModels;
using Syvatec.Core.Services;
using Syvatec.Core.Services.DataStore;
using Syvatec.Core.Rest.Objects;
using Syvatec.Core.Rest.Interfaces;
using Syvatec.Core.ViewModels;
using Syvatec.Core.WebSocket.Objects;


namespace Syvatec.Core.Interfaces
{
    public interface ISyvatecService
    {
        /// <summary>
        /// DisplayDynamic uses its own handler type. The other events use plain EventHandler with
        /// EventArgs.
        /// </summary>
        event DynamicEventHandler DisplayDynamic;
        event EventHandler ReloadDynamic;
        event EventHandler ApplicationsLoaded;
        event EventHandler FunctionsLoaded;
        event EventHandler SelectedFunction;
        event EventHandler ExitConnection;

        /// <summary>
        /// setIsBusy defaults to false, so callers opt in by passing true.
        /// </summary>
        void DisplayDynamicView(DynamicArgs args, bool setIsBusy = false);
        void DisplayDynamicViewCompleted();
        Dictionary<string, ApplicationItem> Applications { get; }
        ApplicationItem CurrentApplication { get; set; }
        FunctionAction ActiveFunction { get; set; }
        /// <summary>
        /// Running functions appear twice: MvxObservableCollection suits UI binding, and the
        /// dictionary maps each FunctionAction to its FunctionItem.
        /// </summary>
        Dictionary<FunctionAction, FunctionItem> RunningFunctionsItems { get; }
        MvxObservableCollection<FunctionAction> ActiveFunctions { get; }
        /// <summary>
        /// Closing is asynchronous and targets either a given function or the one now active.
        /// </summary>
        Task CloseFunctionAsync(FunctionAction item);
        Task CloseActiveFunctionAsync();
        jsonUserinfo UserInfo { get; }
        jsonDictionary Translations { get; }
        jsonViewFormats ViewFormat { get; }
        ConnectionItem Connection { get; }
        string GetText(string text);
        /// <summary>
        /// LoginAsync reports its outcome through successAction and errorAction as well as through
        /// the returned Task.
        /// </summary>
        Task LoginAsync(ConnectionItem connection, Action successAction, Action<Exception> errorAction);
        void ShowApplications();
        /// <summary>
        /// parameters, sender and function are optional and default to null.
        /// </summary>
        Task EngageAction(string action, DynamicObject parameters = null, DynamicObject sender = null, jsonFunction function = null);
        void Clear();
        /// <summary>
        /// Incremental search takes a class name, the field it depends on and the query text.
        /// </summary>
        Task<jsonProcessView> IncrementalSearchAsync(string vb_class, string dependsonfield, string query);
        /// <summary>
        /// The upload takes a file name and a stream, plus an Action&lt;string&gt; callback, and
        /// returns jsonUploadFile.
        /// </summary>
        Task<jsonUploadFile> UploadFileAsync(string filename, Stream stream, Action<string> action);
        Task<IRestData> ServiceCallAsync(jsonServicecall call, string parameters);
        void ActiveFunctionCompleted();
        /// <summary>
        /// Three DynamicObject scopes are exposed, at application, function and action level.
        /// </summary>
        DynamicObject ApplicationScope { get; }
        DynamicObject FunctionScope { get; }
        DynamicObject ActionScope { get; }
        void PopCallback();

        /// <summary>
        /// Messages appear as observable new and notify lists, a dictionary by id, and observable
        /// lists grouped under a string key.
        /// </summary>
        ObservableCollection<jsonWsMessage> NewMessages { get; }
        ObservableCollection<jsonWsMessage> NotifyMessages { get; }
        Dictionary<string, jsonWsMessage> MessagesById { get; }
        Dictionary<string, ObservableCollection<jsonWsMessage>> Messages { get; }

        /// <summary>
        /// Boards come both as an observable collection and by id. AllowedBoards holds items of the
        /// same type that InsertBoardAsync takes.
        /// </summary>
        Dictionary<string, jsonWsBoard> BoardsById { get; }
        ObservableCollection<jsonWsBoard> Boards { get; }
        List<jsonWsNewBoardType> AllowedBoards { get; }

        /// <summary>
        /// Each list call returns a bool. AllowedBoardListAsync is scoped by a class name and an
        /// id.
        /// </summary>
        Task<bool> BoardListAsync();
        Task<bool> BoardRecipientsAsync(jsonWsBoard board);
        Task<bool> AllowedBoardListAsync(string className, string id);
        Task<jsonWsBoard> InsertBoardAsync(jsonWsNewBoardType board);

        Task<bool> MessageListAsync();
        Task<bool> NewMessageListAsync();
        /// <summary>
        /// ClearNotifyMessages and MarkAsRead are synchronous, while marking a board as read by its
        /// id, sending, deleting and updating are asynchronous.
        /// </summary>
        void ClearNotifyMessages();
        void MarkAsRead(jsonWsMessage message);
        Task SendMessageAsync(jsonWsMessage message);
        Task MarkAsReadAsync(string board_id);
        Task DeleteMessageAsync(string message_id);
        Task UpdateMessageAsync(jsonWsMessage message);
        Task<jsonWsRecipient> GetRecipient(string name);


        void PopCollector();
        /// <summary>
        /// CurrentCollector is read-only, while NativeCollector can also be set.
        /// </summary>
        DynamicCollector CurrentCollector { get; }
        DynamicCollector NativeCollector { get; set; }
        /// <summary>
        /// Parse has two overloads, taking the parameters as a DynamicObject or a string. Both work
        /// against a view model and return a string.
        /// </summary>
        string Parse(DynamicObject parameters, DynamicObject viewModel);
        string Parse(string parameters, DynamicObject viewModel);

        /// <summary>
        /// fromdate and todate are nullable, so callers may pass null for either end of the range.
        /// </summary>
        System.Threading.Tasks.Task<jsonHistory> GetHistoryListAsync(string className, string id, string title, DateTime? fromdate, DateTime? todate);
        System.Threading.Tasks.Task<jsonSubProperty> GetSubPropertiesAsync(string _class);
        /// <summary>
        /// Search panel insert and delete take a jsonCustomSearchPanel, while
        /// ExecSearchPanelFunctionAsync takes no arguments.
        /// </summary>
        System.Threading.Tasks.Task InsertCustomSearchPanel(jsonCustomSearchPanel searchPanel);
        System.Threading.Tasks.Task DeleteCustomSearchPanel(jsonCustomSearchPanel searchPanel);
        System.Threading.Tasks.Task<DynamicObject> GetFilterTypeListAsync();
        System.Threading.Tasks.Task<string[]> GetSubPropertiesLabelAsync(string path);
        Task ExecSearchPanelFunctionAsync();
    }
}
