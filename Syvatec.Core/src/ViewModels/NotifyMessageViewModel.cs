// BaseViewModel für die Darstellung und Verarbeitung von NotifyMessages
// Bindet mit Binding-Attributen immer auf Property, dadurch ist immer INPC gewährleistet
using System;
using System.Collections.ObjectModel;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Rest;
using Syvatec.Core.Services.Messages;
using Syvatec.Core.WebSocket.Objects;

namespace Syvatec.Core.ViewModels
{
  /// <summary>
  /// Shows the notifications held by the service. It listens on the messenger until UnsubscribeAll
  /// runs, which can be triggered by a WebSocket unsubscribe message or by disposal.
  /// </summary>
  public class NotifyMessageViewModel : BaseViewModel, IDisposable
  {
    private readonly ISyvatecService _syvatecService;
    private readonly IMvxMessenger _messanger;
    private bool disposed = false;
    private readonly MvxSubscriptionToken _tokenWebSocketNotify;
    private readonly MvxSubscriptionToken _tokenUnsubscribe;
    private bool _isScrollable;

    public NotifyMessageViewModel(ISyvatecService syvatecService, IMvxMessenger messanger, IMvxNavigationService navigationService)
      : base(navigationService)
    {
      _syvatecService = syvatecService;
      _messanger = messanger;

      // The tokens are kept so that UnsubscribeAll can remove exactly these two subscriptions.
      _tokenWebSocketNotify = _messanger.Subscribe<WebSocketNotifyMessage>(OnWebSocketNotify);
      _tokenUnsubscribe = _messanger.Subscribe<UnsubscribeMessage>((a) => UnsubscribeAll());

    }

    /// <summary>
    /// Both Dispose and the finalizer unsubscribe, since the disposing flag is not checked. The
    /// disposed flag keeps this from running twice.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (!disposed)
      {
        UnsubscribeAll();
        disposed = true;
      }
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    ~NotifyMessageViewModel() => Dispose(false);

    /// <summary>
    /// Reads the service's NotifyMessages on every access, so the list always reflects the service.
    /// </summary>
    public ObservableCollection<jsonWsMessage> Items => _syvatecService.NotifyMessages;

    public string Title => TextSource.GetText("Notifications");

    public bool IsScrollable
    {
      get => _isScrollable;
      set => _ = SetProperty(ref _isScrollable, value);
    }

    // Event für direkten Aufruf Close in View
    public event EventHandler CloseDialog;

    public void Close() => CloseDialog?.Invoke(this, null);

    /// <summary>
    /// The command fields are reset to null here, so reading a command property afterwards builds a
    /// new command.
    /// </summary>
    public void UnsubscribeAll()
    {
      _messanger.Unsubscribe<WebSocketNotifyMessage>(_tokenWebSocketNotify);
      _messanger.Unsubscribe<UnsubscribeMessage>(_tokenUnsubscribe);
      _showCommand = null;
      _cancelCommand = null;
      _eraseAllCommand = null;
    }

    // Reagiere auf NotifyMessage
    private void OnWebSocketNotify(MvxMessage obj)
    {
      RaisePropertyChanged(nameof(Items));
      if(Items.Count == 0)
      {
        _ = _navigationService.Close(this);
      }
    }

    private MvxCommand<jsonWsMessage> _showCommand;
    public MvxCommand<jsonWsMessage> ShowCommand
    {
      get
      {
        // The command is created on first access and reused after that.
        _showCommand = _showCommand ?? new MvxCommand<jsonWsMessage>(DoShow);
        return _showCommand;
      }
    }

    /// <summary>
    /// The command does not await this method. It opens the board whose id the message carries,
    /// looked up in BoardsById, and closes this view model only after that navigation finishes.
    /// </summary>
    private async void DoShow(jsonWsMessage item)
    {
      _ = await _navigationService.Navigate<BoardViewModel, jsonWsBoard>(_syvatecService.BoardsById[item.board_vbid]);
      _ = await _navigationService.Close(this);
    }

    private MvxCommand _cancelCommand;
    public MvxCommand CancelCommand
    {
      get
      {
        _cancelCommand = _cancelCommand ?? new MvxCommand(DoCancel);
        return _cancelCommand;
      }
    }

    /// <summary>
    /// Only raises CloseDialog for the view and leaves the navigation service untouched.
    /// </summary>
    private void DoCancel()
    {
      Close();
    }

    private MvxCommand _eraseAllCommand;
    public MvxCommand EraseAllCommand
    {
      get
      {
        _eraseAllCommand = _eraseAllCommand ?? new MvxCommand(DoEraseAll);
        return _eraseAllCommand;
      }
    }

    /// <summary>
    /// Clears the notifications in the service first, then asks the view to close.
    /// </summary>
    private void DoEraseAll()
    {
      _syvatecService.ClearNotifyMessages();
      Close();
    }

  }
}
