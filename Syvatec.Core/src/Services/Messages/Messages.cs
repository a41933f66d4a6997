using MvvmCross.Plugin.Messenger;
using Syvatec.Core.Rest.Objects;
using Syvatec.Core.Services.DataStore;
using Syvatec.Core.WebSocket.Services;

namespace Syvatec.Core.Services.Messages
{
    /// <summary>
    /// The application list of the session has been loaded.
    /// </summary>
    public class ApplicationsLoadedMessage : MvxMessage
    {
        public ApplicationsLoadedMessage(object sender) : base(sender) { }
    }

    /// <summary>
    /// The menu of the current application is available.
    /// </summary>
    public class FunctionsLoadedMessage : MvxMessage
    {
        public FunctionsLoadedMessage(object sender) : base(sender) { }
    }

    /// <summary>
    /// The user leaves the session.
    /// </summary>
    public class ExitMessage : MvxMessage
    {
        public ExitMessage(object sender) : base(sender) { }
    }

    /// <summary>
    /// The session is cleared; every session view model drops its subscriptions.
    /// </summary>
    public class UnsubscribeMessage : MvxMessage
    {
        public UnsubscribeMessage(object sender) : base(sender) { }
    }

    /// <summary>
    /// A running function was closed.
    /// </summary>
    public class RunningFunctionUpdatedMessage : MvxMessage
    {
        public RunningFunctionUpdatedMessage(object sender) : base(sender) { }
    }

    /// <summary>
    /// Board messages or notifications have changed.
    /// </summary>
    public class WebSocketNotifyMessage : MvxMessage
    {
        public WebSocketNotifyMessage(object sender) : base(sender) { }
    }

    /// <summary>
    /// A list of saved connections has to be read again.
    /// </summary>
    public class RefreshListMessage : MvxMessage
    {
        public RefreshListMessage(object sender) : base(sender) { }
    }

    /// <summary>
    /// The function menu has to be read again.
    /// </summary>
    public class RefreshMenuMessage : MvxMessage
    {
        public RefreshMenuMessage(object sender) : base(sender) { }
    }

    /// <summary>
    /// Shows or hides the busy indicator; the same instance may be changed and published again.
    /// </summary>
    public class SetIsBusyMessage : MvxMessage
    {
        public SetIsBusyMessage(object sender, bool isBusy) : base(sender)
        {
            IsBusy = isBusy;
        }

        public bool IsBusy { get; set; }
    }

    /// <summary>
    /// The active function changed; Function is null when none is active.
    /// </summary>
    public class SetFunctionMessage : MvxMessage
    {
        public SetFunctionMessage(object sender, FunctionAction function) : base(sender)
        {
            Function = function;
        }

        public FunctionAction Function { get; private set; }
    }

    /// <summary>
    /// The state of the WebSocket connection changed.
    /// </summary>
    public class WebSocketStateMessage : MvxMessage
    {
        public WebSocketStateMessage(object sender, WebSocketService.ConnectionState state) : base(sender)
        {
            Status = state;
        }

        public WebSocketService.ConnectionState Status { get; private set; }
    }

    /// <summary>
    /// A property of a custom search panel was selected.
    /// </summary>
    public class SelectPropertyMessage : MvxMessage
    {
        public SelectPropertyMessage(object sender, jsonProperty property) : base(sender)
        {
            Property = property;
        }

        public jsonProperty Property { get; private set; }
    }

    /// <summary>
    /// A custom search panel was saved; Panel is the saved copy.
    /// </summary>
    public class UpdateCustomSearchPanelMessage : MvxMessage
    {
        public UpdateCustomSearchPanelMessage(object sender, object panel) : base(sender)
        {
            Panel = (jsonCustomSearchPanel)panel;
        }

        public jsonCustomSearchPanel Panel { get; private set; }
    }

    /// <summary>
    /// Switches the connection list between all connections and favourites.
    /// </summary>
    public class FilterMessage : MvxMessage
    {
        public FilterMessage(object sender, bool filter) : base(sender)
        {
            Filter = filter;
        }

        public bool Filter { get; private set; }
    }

    /// <summary>
    /// Asks the connection list to edit a connection.
    /// </summary>
    public class EditConnectionMessage : MvxMessage
    {
        public EditConnectionMessage(object sender, ConnectionItem connection) : base(sender)
        {
            Connection = connection;
        }

        public ConnectionItem Connection { get; private set; }
    }

    /// <summary>
    /// Asks the connection list to delete a connection.
    /// </summary>
    public class DeleteConnectionMessage : MvxMessage
    {
        public DeleteConnectionMessage(object sender, ConnectionItem connection) : base(sender)
        {
            Connection = connection;
        }

        public ConnectionItem Connection { get; private set; }
    }

    /// <summary>
    /// Asks the search panel editor to delete one of its properties.
    /// </summary>
    public class DeleteSearchPanelMessage : MvxMessage
    {
        public DeleteSearchPanelMessage(object sender, jsonSearchPanelProperty property) : base(sender)
        {
            Property = property;
        }

        public jsonSearchPanelProperty Property { get; private set; }
    }

    /// <summary>
    /// Asks the search panel list to delete a panel.
    /// </summary>
    public class DeleteCustomSearchPanelMessage : MvxMessage
    {
        public DeleteCustomSearchPanelMessage(object sender, jsonCustomSearchPanel panel) : base(sender)
        {
            Panel = panel;
        }

        public jsonCustomSearchPanel Panel { get; private set; }
    }
}
