/*
 * Backs the list of saved connections: it shows them grouped by a localized label of their Recent
 * value, narrowed to favorites on request and by a text search, and offers commands to add, play,
 * edit, delete and log in. FavoriteFilter always rebuilds through Refresh, while Filter uses
 * Refresh when empty and Search otherwise; every query replaces Items with a new collection.
 * Messenger subscriptions taken in the constructor route filter, refresh, edit and delete messages
 * into those setters and commands, and Dispose releases all four.
 */
using System;
using MvvmCross.Plugin.Messenger;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Syvatec.Core.Services.DataStore;
using Syvatec.Core.Services.Collections;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Services.Messages;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross;
using MvvmCross.Navigation;

namespace Syvatec.Core.ViewModels
{
    public class RecentViewModel : BaseViewModel<bool>, IDisposable
    {
        readonly ISyvatecService _syvatecService;
        readonly IConnectionService _connectionService;
        readonly IMvxMessenger _messanger = null;
        readonly MvxSubscriptionToken _tokenFilter;
        readonly MvxSubscriptionToken _tokenRefreshList;
        readonly MvxSubscriptionToken _tokenEditCommand;
        readonly MvxSubscriptionToken _tokenDeleteComamnd;

        public event AsyncEventHandler CloseContextMenu;

        /// <summary>
        /// Static, so it is shared by every instance: only the first Start in the process, counted
        /// atomically with Interlocked, may open the add screen.
        /// </summary>
        private static int started = 0;

        public RecentViewModel(IConnectionService connectionService, ISyvatecService syvatecService, IMvxMessenger messanger, IMvxNavigationService navigationService) : base(navigationService)
        {
            _messanger = messanger;
            _connectionService = connectionService;            
            _syvatecService = syvatecService;
            _tokenFilter = messanger.Subscribe<FilterMessage>(OnFilterMessage);
            _tokenRefreshList = messanger.Subscribe<RefreshListMessage>(OnRefreshListMessage);
            _tokenEditCommand = messanger.Subscribe<EditConnectionMessage>(OnEditCommand);
            _tokenDeleteComamnd = messanger.Subscribe<DeleteConnectionMessage>(OnDeleteCommand);
        }

        void UnsubscribeAll()
        {            
            _messanger.Unsubscribe<FilterMessage>(_tokenFilter);
            _messanger.Unsubscribe<RefreshListMessage>(_tokenRefreshList);
            _messanger.Unsubscribe<EditConnectionMessage>(_tokenEditCommand);
            _messanger.Unsubscribe<DeleteConnectionMessage>(_tokenDeleteComamnd);
        }

        public override void Prepare(bool favorites)
        {
            // Items is cleared first. Assigning FavoriteFilter then calls Refresh, so Items is
            // rebuilt before base.Prepare runs.
            this.Items = null;
            this.FavoriteFilter = favorites;
            base.Prepare();
        }

        public override void Start()
        {
            base.Start();
            this.Refresh();            
            // After a 200 ms delay, the first start with no groups navigates to the add screen.
            // Items counts groups, so it is zero only when the current query found no connections.
            Task.Delay(200).ContinueWith(e=> {

                if (Interlocked.Increment(ref started) == 1)
                {
                    if (Items.Count == 0)
                    {
                        this.DoAdd();
                    }                    
                }
            });
        }

        void OnEditCommand(EditConnectionMessage message)
        {
            // Raises CloseContextMenu before forwarding the message's connection to EditCommand;
            // OnDeleteCommand does the same for DeleteCommand.
            CloseContextMenu?.Invoke(this, new EventArgs());
            EditCommand.Execute(message.Connection);
        }

        void OnDeleteCommand(DeleteConnectionMessage message)
        {
            CloseContextMenu?.Invoke(this, new EventArgs());
            DeleteCommand.Execute(message.Connection);
        }

        void OnRefreshListMessage(MvxMessage obj)
        {
            // Reassigns the current text to itself. The setter reruns Refresh or Search even when
            // the value is unchanged, which reloads the list.
            this.Filter = _filter;
        }

        void OnFilterMessage(FilterMessage obj)
        {
            this.FavoriteFilter = obj.Filter;
        }

        string _filter;
        public string Filter
        {
            get
            {
                return this._filter;
            }
            set
            {
                this.SetProperty(ref _filter, value);

                if (string.IsNullOrEmpty(this._filter))
                {
                    this.Refresh();
                    return;
                }
                this.Search(this._filter);
            }
        }


        bool _favoriteFilter = false;
        public bool FavoriteFilter
        {
            get
            {
                return this._favoriteFilter;
            }
            set
            {
                // Refresh runs on every assignment and ignores any search text, so setting this
                // replaces a search result with the grouped list.
                this.SetProperty(ref _favoriteFilter, value);
                Refresh();
            }
        }

        /// <summary>
        /// Sorts by LastExecution newest first, then by Name, and groups by the localized Recent
        /// label. GroupBy keeps the sorted order, so groups appear in the order of their first item
        /// and items stay sorted inside each group. Example: sorted labels A, B, A give group A
        /// with the first and third items, then group B.
        /// </summary>
        public void Refresh()
        {            
            IEnumerable<IGrouping<string, ConnectionItem>> list;

            if (this._favoriteFilter)
            {
                list = _connectionService.Connections.
                    Where(connection => connection.IsFavorite).
                OrderByDescending(connection => connection.LastExecution).
                ThenBy(connection => connection.Name).
                GroupBy(connection => TextSource.GetText(connection.Recent)).ToList();

                this.Items = new ObservableCollection<IGrouping<string, ConnectionItem>>(list);
                return;
            }


            list = _connectionService.Connections.
                OrderByDescending(connection => connection.LastExecution).
                ThenBy(connection => connection.Name).
                GroupBy(connection => TextSource.GetText(connection.Recent)).ToList();

            this.Items = new ObservableCollection<IGrouping<string, ConnectionItem>>(list);
        }


        /// <summary>
        /// Matches a connection when its name starts with the text, ignoring case under the current
        /// culture, or when its host contains the text after both are lowercased. Matches are
        /// sorted by name and put in one group under the localized "Search" label.
        /// </summary>
        public void Search(string search)
        {
            IEnumerable<IGrouping<string, ConnectionItem>> list;

            if (this._favoriteFilter)
            {
                list = this._connectionService.Connections.Where(
                    connection => (connection.Name.StartsWith(search, StringComparison.CurrentCultureIgnoreCase)  || 
                    connection.SyvatecHost.ToLower().Contains(search.ToLower()))
                    && connection.IsFavorite).
                    OrderBy(connection => connection.Name).
                    GroupBy(connection => TextSource.GetText("Search")).ToList();

                // With no match, a single group with the localized "No results found" label and
                // null items is used instead, so Items always holds at least one group after a
                // search.
                if (list.Count() == 0)
                {
                    list = list.Union(new[] { new Grouping<string, ConnectionItem>(TextSource.GetText("No results found"), null) });
                }

                this.Items = new ObservableCollection<IGrouping<string, ConnectionItem>>(list);
                return;
            }

            list = this._connectionService.Connections.Where(
                connection => connection.Name.StartsWith(search, StringComparison.CurrentCultureIgnoreCase) ||
                connection.SyvatecHost.ToLower().Contains(search.ToLower())).
                OrderBy(connection => connection.Name).
                GroupBy(connection => TextSource.GetText("Search")).ToList();

            if (list.Count() == 0)
            {
                list = list.Union(new[] { new Grouping<string, ConnectionItem>(TextSource.GetText("No results found"), null) });
            }

            this.Items = new ObservableCollection<IGrouping<string, ConnectionItem>>(list);
        }

        ObservableCollection<IGrouping<string, ConnectionItem>> _items;
        public ObservableCollection<IGrouping<string, ConnectionItem>> Items
        {
            get => _items;
            set => SetProperty(ref _items, value);
        }


        MvxCommand _addCommand;
        /// <summary>
        /// Each command is created on first access and cached in its field.
        /// </summary>
        public MvxCommand AddCommand => _addCommand ?? (_addCommand = new MvxCommand(DoAdd));


        async void DoAdd()
        {
            await _navigationService.Navigate<AddViewModel>();
        }


        MvxCommand _playCommand;
        public MvxCommand PlayCommand => _playCommand ?? (_playCommand = new MvxCommand(DoPlay));

        async void DoPlay()
        {
            await _navigationService.Navigate<PlayViewModel>();
        }

        MvxCommand<ConnectionItem> _editCommand;
        public MvxCommand<ConnectionItem> EditCommand => _editCommand ?? (_editCommand = new MvxCommand<ConnectionItem>(DoEdit));

        async void DoEdit(ConnectionItem item)
        {
            await _navigationService.Navigate<EditViewModel, ConnectionItem>(item);
        }

        MvxCommand<ConnectionItem> _deleteCommand;
        public MvxCommand<ConnectionItem> DeleteCommand => _deleteCommand ?? (_deleteCommand = new MvxCommand<ConnectionItem>(DoDelete));

        async void DoDelete(ConnectionItem item)
        {
            // Resolves the dialog service at call time and deletes only when the user confirms.
            // The prompt embeds the connection name into the localized text.
            if (await Mvx.Resolve<IDisplayDialog>().DisplayAlert(string.Empty, string.Format(TextSource.GetText("Are you sure to delete '{0}'?"), item.Name), TextSource.GetText("Yes"), TextSource.GetText("No")))
            {
                this._connectionService.Delete(item);
            }
        }

        MvxCommand<ConnectionItem> _loginCommand;
        public MvxCommand<ConnectionItem> LoginCommand => _loginCommand ?? (_loginCommand = new MvxCommand<ConnectionItem>(DoLogin));

        async void DoLogin(ConnectionItem item)
        {
            // Without RememberPassword the stored token is cleared first, which forces the login
            // screen below.
            if (!item.RememberPassword)
            {
                item.AuthToken = null;
            }

            if (string.IsNullOrWhiteSpace(item.AuthToken))
            {
                await _navigationService.Navigate<LoginViewModel, ConnectionItem>(item);
            }
            else
            {
                // With a token, a busy message is published before logging in. On failure the same
                // message instance is switched to not busy and republished, then the error text is
                // shown; on success the code navigates to SyvatecViewModel.
                SetIsBusyMessage message = new SetIsBusyMessage(this, true);
                Mvx.Resolve<IMvxMessenger>().Publish(message);
                await _syvatecService.LoginAsync(item, async () => 
                {
                    await _navigationService.Navigate<SyvatecViewModel>();
                    
                }, (error) => 
                {
                    message.IsBusy = false;
                    Mvx.Resolve<IMvxMessenger>().Publish(message);
                    Mvx.Resolve<IDisplayDialog>().DisplayAlert(string.Empty, error.Message, "OK");
                    return;
                });
            }
        }

        public void Dispose()
        {
            UnsubscribeAll();
        }
    }
}
