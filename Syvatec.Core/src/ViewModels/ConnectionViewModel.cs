/*
 * Shows the connection service's connections as a grouped, observable list and lets the user
 * filter, add, edit, delete or update them. Setting Filter chooses the path: null or empty text
 * runs Refresh, which makes one group per Group value, while any other text runs Search, which
 * puts every match into a single group. A RefreshListMessage re-applies the current filter, so the
 * list is rebuilt from what the service now holds. Init builds the first list.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Commands;
using Syvatec.Core.Services.DataStore;
using Syvatec.Core.Services.Messages;
using Syvatec.Core.Interfaces;
using MvvmCross;
using MvvmCross.Navigation;
using Syvatec.Core.Services.Collections;

namespace Syvatec.Core.ViewModels
{
    public class ConnectionViewModel : BaseViewModel
    {
        private readonly IConnectionService _connectionService;
        /// <summary>
        /// The token is kept in a field because MvvmCross messenger subscriptions are weak by
        /// default, and a dropped token would let refresh messages stop arriving.
        /// </summary>
        private readonly MvxSubscriptionToken _tokenRefreshList;
        private string _filter;
        private ObservableCollection<IGrouping<string, ConnectionItem>> _items;
        private MvxCommand _addCommand;
        private MvxCommand<ConnectionItem> _editCommand;
        private MvxCommand<ConnectionItem> _deleteCommand;
        private MvxCommand<ConnectionItem> _updateCommand;

        public ConnectionViewModel(IConnectionService connectionService, IMvxMessenger messanger, IMvxNavigationService navigationService)
            : base(navigationService)
        {
            _connectionService = connectionService;
            _tokenRefreshList = messanger.Subscribe<RefreshListMessage>(OnRefreshListMessage);
        }

        public void Init()
        {
            Refresh();
        }

        private void OnRefreshListMessage(MvxMessage obj)
        {
            // Assigning the current value back through the property runs its setter again, which
            // rebuilds the list with the same filter rather than clearing it.
            Filter = _filter;
        }

        public string Filter
        {
            get { return _filter; }
            set
            {
                // SetProperty notifies only on a change, but the rebuild below runs on every
                // assignment, which is what OnRefreshListMessage depends on.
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

        public void Refresh()
        {
            // GroupBy keeps groups in the order their first items appear, so groups follow the
            // descending raw Group value and not their translated header. For example, connections
            // in groups "B" and "A" put B's group first, each sorted by Name.
            var items = _connectionService.Connections.OrderByDescending(connection => connection.Group)
                .ThenBy(connection => connection.Name)
                .GroupBy(connection => TextSource.GetText(connection.Group)).ToList();

            Items = new ObservableCollection<IGrouping<string, ConnectionItem>>(items);
        }

        public void Search(string search)
        {
            // A name matches only by prefix, but a host matches anywhere in the text. Both
            // comparisons ignore case. A null Name or SyvatecHost throws here.
            var items = _connectionService.Connections
                .Where(connection => connection.Name.StartsWith(search, StringComparison.CurrentCultureIgnoreCase) || connection.SyvatecHost.ToLower().Contains(search.ToLower()))
                .OrderBy(connection => connection.Name)
                .GroupBy(connection => TextSource.GetText("Search")).ToList();

            // When nothing matches, a single "No results found" group with a null item source
            // replaces the empty list, so the view still shows a header.
            if (items.Count() == 0)
            {
                items = items.Union(new IGrouping<string, ConnectionItem>[] { new Grouping<string, ConnectionItem>(TextSource.GetText("No results found"), null) }).ToList();
            }

            Items = new ObservableCollection<IGrouping<string, ConnectionItem>>(items);
        }

        public ObservableCollection<IGrouping<string, ConnectionItem>> Items
        {
            get { return _items; }
            set { SetProperty(ref _items, value); }
        }
        public MvxCommand AddCommand
        {
            get
            {
                _addCommand = _addCommand ?? new MvxCommand(DoAdd);
                return _addCommand;
            }
        }

        private async void DoAdd()
        {
            await _navigationService.Navigate<AddViewModel>();
        }
        public MvxCommand<ConnectionItem> EditCommand
        {
            get
            {
                _editCommand = _editCommand ?? new MvxCommand<ConnectionItem>(DoEdit);
                return _editCommand;
            }
        }

        private async void DoEdit(ConnectionItem item)
        {
            await _navigationService.Navigate<EditViewModel, ConnectionItem>(item);
        }
        public MvxCommand<ConnectionItem> DeleteCommand
        {
            get
            {
                _deleteCommand = _deleteCommand ?? new MvxCommand<ConnectionItem>(DoDelete);
                return _deleteCommand;
            }
        }

        private async void DoDelete(ConnectionItem item)
        {
            // The connection is deleted only when the dialog returns true. Nothing here rebuilds
            // Items; in this class, the list is rebuilt only by Init, a Filter assignment or a
            // RefreshListMessage.
            if (await Mvx.Resolve<IDisplayDialog>().DisplayAlert(string.Empty,
                string.Format(TextSource.GetText("Are you sure to delete '{0}'?"), item.Name),
                TextSource.GetText("Yes"), TextSource.GetText("No")))
            {
                _connectionService.Delete(item);
            }
        }

        public MvxCommand<ConnectionItem> UpdateCommand
        {
            get
            {
                _updateCommand = _updateCommand ?? new MvxCommand<ConnectionItem>(DoUpdate);
                return _updateCommand;
            }
        }

        private void DoUpdate(ConnectionItem item)
        {
            _connectionService.Update(item);
        }
    }
}
