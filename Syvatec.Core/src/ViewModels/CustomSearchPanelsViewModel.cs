/*
 * A dialog view model that lists one class's custom search panels and lets the user open one for
 * editing, create a new one or delete one. Prepare stores the panel set, and Refresh rebuilds the
 * sorted Items list from its records and then raises RefreshListView. Update and delete messages
 * from the messenger keep the local records array in step with edits made elsewhere. Each of those
 * paths sets RefreshView, so Closing then calls the service's search panel function. Subscriptions
 * are released both in Closing and in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Plugin.DeviceInfo;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Rest.Objects;
using Syvatec.Core.Services.Messages;
using Syvatec.Core.ViewModels;

namespace Syvatec.Core.ViewModels
{
    public class CustomSearchPanelsViewModel : BaseViewModel<jsonCustomSearchPanels>, IDisposable
    {
        readonly ISyvatecService _syvatecService;
        readonly IMvxMessenger _messanger;
        readonly MvxSubscriptionToken _tokenDeleteComamnd;
        readonly MvxSubscriptionToken _tokenUpdateComamnd;

        /// <summary>
        /// Set by an update message or by a confirmed delete. Closing reads it to decide whether to
        /// call ExecSearchPanelFunctionAsync.
        /// </summary>
        bool RefreshView;
        bool disposed = false;

        /// <summary>
        /// When true, Refresh appends an extra row that sets only a description. If that row's id
        /// is empty, DoShow takes the branch that creates a new panel.
        /// </summary>
        public bool AddInTable { get; set; } = true;

        public CustomSearchPanelsViewModel(ISyvatecService syvatecService, IMvxMessenger messanger, IMvxNavigationService navigationService) : base(navigationService)
        {
            _syvatecService = syvatecService;

            _messanger = messanger;
            // The tokens are kept so UnsubscribeAll can release exactly these two handlers.
            _tokenDeleteComamnd = messanger.Subscribe<DeleteCustomSearchPanelMessage>(OnDeleteCommand);
            _tokenUpdateComamnd = messanger.Subscribe<UpdateCustomSearchPanelMessage>(OnUpdateCommand);
        }

        void UnsubscribeAll()
        {
            _messanger?.Unsubscribe<DeleteCustomSearchPanelMessage>(_tokenDeleteComamnd);
            _messanger?.Unsubscribe<UpdateCustomSearchPanelMessage>(_tokenUpdateComamnd);
        }

        /// <summary>
        /// The disposed flag makes this run only once. The disposing argument is never read, so the
        /// finalizer path does the same work, including unsubscribing and disposing the panel set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                UnsubscribeAll();

                _title = null;
                _items?.Clear(); _items = null;
                _panels?.Dispose(); _panels = null;
                _showCommand = null;
                _cancelCommand = null;
                _deleteCommand = null;

                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~CustomSearchPanelsViewModel()
        {
            Dispose(false);
        }

        /// <summary>
        /// Replaces the record whose id matches the message's panel, disposing the old instance, or
        /// appends it if none matches. With records [a, b], a message for b swaps b in place, while
        /// a message for c gives [a, b, c]. _panels must already be set by Prepare.
        /// </summary>
        void OnUpdateCommand(UpdateCustomSearchPanelMessage message)
        {
            RefreshView = true;

            IsBusy = true;
            try
            {
                var items = _panels.records.ToList();

                int indexOf = items.FindIndex(i => i.id == message.Panel.id);
                if (indexOf != -1)
                {
                    items[indexOf].Dispose();
                    items[indexOf] = message.Panel;
                }
                else
                {
                    items.Add(message.Panel);
                }

                _panels.records = items.ToArray();

                Refresh();

                items.Clear();
                items = null;
            }
            finally
            {
                // IsBusy is cleared about 200 ms later on a continuation that is not awaited, so
                // the handler returns while still busy.
                Task.Delay(200).ContinueWith(e => IsBusy = false);
            }
        }

        void OnDeleteCommand(DeleteCustomSearchPanelMessage message)
        {
            // The message goes through DeleteCommand, so it gets the same confirmation prompt as a
            // delete started from the list.
            DeleteCommand.Execute(message.Panel);
        }

        public bool IsPhone => CrossDeviceInfo.Current.Idiom == Plugin.DeviceInfo.Abstractions.Idiom.Phone;

        string _title;
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public event EventHandler CloseDialog;
        /// <summary>
        /// Unsubscribes first, so no further update or delete messages reach this instance once the
        /// dialog is closing.
        /// </summary>
        public async Task Closing()
        {
            UnsubscribeAll();

            if (RefreshView)
            {
                await _syvatecService.ExecSearchPanelFunctionAsync();
            }
        }

        /// <summary>
        /// This is async void, so callers cannot await it. CloseDialog is raised only after Closing
        /// has completed.
        /// </summary>
        public async void Close()
        {
            await Closing();

            CloseDialog?.Invoke(this, EventArgs.Empty);
        }

        public override void Prepare(jsonCustomSearchPanels panels)
        {
            // Refresh, ShowCommand and both message handlers dereference _panels, so they need
            // this call to have run first.
            _panels = panels;

            Title = TextSource.GetText("Manage Search Panel");
        }

        bool _isScrollable;
        public bool IsScrollable
        {
            get => _isScrollable;
            set => SetProperty(ref _isScrollable, value);
        }

        jsonCustomSearchPanels _panels;

        public event EventHandler RefreshListView;
        ObservableCollection<jsonCustomSearchPanel> _items = null;
        public ObservableCollection<jsonCustomSearchPanel> Items
        {
            get => _items;
            set => SetProperty(ref _items, value);
        }

        public void Refresh()
        {
            // Records are sorted by description with the default string comparer. The placeholder
            // row is added after sorting, so it stays last.
            var items = new ObservableCollection<jsonCustomSearchPanel>(_panels.records.OrderBy(i => i.description).ToList());
            if (AddInTable)
            {
                items.Add(new jsonCustomSearchPanel()
                {
                    description = TextSource.GetText("Add Custom Search Panel")
                });
            }
            Items = items;

            items = null;

            RefreshListView?.Invoke(this, EventArgs.Empty);
        }

        MvxCommand<jsonCustomSearchPanel> _deleteCommand = null;
        public MvxCommand<jsonCustomSearchPanel> DeleteCommand
        {
            get
            {
                _deleteCommand = _deleteCommand ?? new MvxCommand<jsonCustomSearchPanel>(DoDelete);
                return _deleteCommand;
            }
        }

        /// <summary>
        /// Asks for confirmation first. On yes it deletes on the service, then removes the item
        /// from the local records and refreshes. List.Remove matches by the type's equality, so an
        /// item that is not found leaves the array unchanged.
        /// </summary>
        public async Task DeleteAsync(jsonCustomSearchPanel item)
        {
            var r = await MvvmCross.Mvx.Resolve<IDisplayDialog>().DisplayAlert("", string.Format(TextSource.GetText("Are you sure to delete '{0}'?"), item.description), TextSource.GetText("Yes"), TextSource.GetText("No"));
            if (r)
            {
                RefreshView = true;

                IsBusy = true;
                try
                {
                    await _syvatecService.DeleteCustomSearchPanel(item);

                    var items = _panels.records.ToList();
                    items.Remove(item);

                    _panels.records = items.ToArray();

                    Refresh();

                    items.Clear();
                    items = null;
                }
                catch (Exception ex)
                {
                    // If the service call or the local update throws, the message is shown with a
                    // button caption taken from Translations. That alert is not awaited.
                    var done = _syvatecService.Translations["Done"] as string;
                    MvvmCross.Mvx.Resolve<IDisplayDialog>().DisplayAlert("Exception", ex.Message, done);
                }
                finally
                {
                    Task.Delay(200).ContinueWith(e => IsBusy = false);
                }
            }
        }

        async void DoDelete(jsonCustomSearchPanel item)
        {
            await DeleteAsync(item);
        }

        MvxCommand<jsonCustomSearchPanel> _showCommand = null;
        public MvxCommand<jsonCustomSearchPanel> ShowCommand
        {
            get
            {
                _showCommand = _showCommand ?? new MvxCommand<jsonCustomSearchPanel>(DoShow);
                return _showCommand;
            }
        }

        /// <summary>
        /// Runs the navigation on a thread-pool task. An item with an id is cloned, and the clone
        /// gets the panel set's class name before it is passed on. An item without an id is treated
        /// as a request for a new panel.
        /// </summary>
        void DoShow(jsonCustomSearchPanel item)
        {
            IsBusy = true;
            Task.Run(async () =>
            {
                try
                {
                    if (!string.IsNullOrEmpty(item.id))
                    {
                        var searchPanel = (jsonCustomSearchPanel)item.Clone();
                        searchPanel.classname = _panels._class;

                        await MvvmCross.Mvx.Resolve<IMvxNavigationService>().Navigate<CustomSearchPanelViewModel, jsonCustomSearchPanel>(searchPanel);
                    }
                    else
                    {
                        // A new panel gets a fresh GUID as its id, the current class name, and
                        // empty strings and arrays for everything else.
                        var searchPanel = new jsonCustomSearchPanel
                        {
                            id = Guid.NewGuid().ToString(),
                            classname = _panels._class,
                            customfilter = String.Empty,
                            description = String.Empty,
                            properties = new jsonSearchPanelProperty[0],
                            users = new DynamicObject[0],
                            usergroups = new DynamicObject[0]
                        };

                        await MvvmCross.Mvx.Resolve<IMvxNavigationService>().Navigate<CustomSearchPanelViewModel, jsonCustomSearchPanel>(searchPanel);
                    }
                }
                finally
                {
                    // Runs whether navigation succeeds or throws, so the busy state is always
                    // cleared after the delay.
                    Task.Delay(200).ContinueWith(e => IsBusy = false);
                }
            });
        }

        MvxCommand _cancelCommand = null;
        public MvxCommand CancelCommand
        {
            get
            {
                _cancelCommand = _cancelCommand ?? new MvxCommand(DoCancel);
                return _cancelCommand;
            }
        }

        void DoCancel()
        {
            // Cancelling goes through Close, so Closing still unsubscribes and, if anything
            // changed, calls the search panel function.
            Close();
        }
    }
}
