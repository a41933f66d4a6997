using System.Collections.ObjectModel;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Syvatec.Core.Services.Messages;
using Syvatec.Core.ViewModels;

namespace Syvatec.Core
{
    /// <summary>
    /// The start screen: a menu of the connection list and the settings, and the choice between
    /// recent and favourite connections.
    /// </summary>
    public class MainViewModel : BaseViewModel
    {
        private readonly IMvxMessenger _messenger;
        private string _recentFilter;

        public MainViewModel(IMvxMessenger messenger, IMvxNavigationService navigationService) : base(navigationService)
        {
            _messenger = messenger;
            MenuItems = new ObservableCollection<NavMenuItemViewModel>()
            {
                new NavMenuItemViewModel(navigationService) { Label = TextSource.GetText("Recent"), Icon = "\uf1da", DestPage = typeof(RecentViewModel) },
                new NavMenuItemViewModel(navigationService) { Label = TextSource.GetText("Settings"), Icon = "\uf013", DestPage = typeof(SettingsViewModel) }
            };
        }

        public ObservableCollection<NavMenuItemViewModel> MenuItems { get; private set; }

        /// <summary>
        /// The shown text of the list choice; the (translated) "Favorites" shows only favourite
        /// connections, any other text all of them.
        /// </summary>
        public string RecentFilter
        {
            get => _recentFilter;
            set
            {
                SetProperty(ref _recentFilter, value);
                _messenger.Publish(new FilterMessage(this, value == TextSource.GetText("Favorites")));
            }
        }

        /// <summary>
        /// Opens the page of the menu entry at position, which gets false (no favourites filter) as
        /// its parameter.
        /// </summary>
        public void NavigateTo(int position)
        {
            for (int i = 0; i < MenuItems.Count; i++)
                MenuItems[i].Selected = i == position;
            _navigationService.Navigate(MenuItems[position].DestPage, false);
        }
    }
}
