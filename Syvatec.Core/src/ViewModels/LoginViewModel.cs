/*
 * Logs in with the connection received through Prepare, after copying the typed password into it.
 * DoLogin sets busy state, publishes a busy message and hands the item to the service with two
 * callbacks. On success it navigates to SyvatecViewModel and closes this view. On failure it
 * clears busy state, republishes the message as not busy and shows the error text. Item must be
 * set, normally by Prepare, before LoginCommand runs, because DoLogin writes to _item directly.
 */
using System;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Services.DataStore;
using Syvatec.Core.Services.Messages;

namespace Syvatec.Core.ViewModels
{
    public class LoginViewModel : BaseViewModel<ConnectionItem>
    {
        private readonly ISyvatecService _syvatecService;

        public LoginViewModel(ISyvatecService syvatecService, IMvxNavigationService navigationService) : base(navigationService)
        {
            _syvatecService = syvatecService;
        }

        private ConnectionItem _item;
        public ConnectionItem Item
        {
            get { return _item; }
            set { SetProperty(ref _item, value); }
        }

        private string _password;
        public string Password
        {
            get => _password;
            set => SetProperty(ref _password, value);
        }

        #region LoginCommand
        /// <summary>
        /// Built on first access and cached, so bindings always get the same instance.
        /// </summary>
        private MvxCommand _loginCommand;
        public MvxCommand LoginCommand =>
                   _loginCommand ?? (_loginCommand = new MvxCommand(DoLogin));

        private void DoLogin()
        {
            // Repeat taps are ignored while a login is still in flight.
            if (IsBusy)
                return;

            Mvx.Resolve<IDisplayDialog>().HideSoftKey(this);
            IsBusy = true;

            // The error callback flips this same message object to false and publishes it again.
            var message = new SetIsBusyMessage(this, true);
            Mvx.Resolve<IMvxMessenger>().Publish(message);

            _item.Password = Password;

            // Login work goes onto a thread-pool task, so the command returns at once.
            Task.Run(async () =>
            {
                await _syvatecService.LoginAsync(_item, async () =>
                {
                    await _navigationService.Navigate<SyvatecViewModel>();

                    await _navigationService.Close(this);
                    // Busy state is cleared only after both navigation and closing have been
                    // awaited.
                    IsBusy = false;
                }, error =>
                {
                    IsBusy = false;

                    message.IsBusy = false;
                    Mvx.Resolve<IMvxMessenger>().Publish(message);

                    Mvx.Resolve<IDisplayDialog>().DisplayAlert(string.Empty, error.Message, "OK");
                });
            });
        }
        #endregion

        #region CancelCommand
        private MvxCommand _cancelCommand;
        public MvxCommand CancelCommand =>
                   _cancelCommand ?? (_cancelCommand = new MvxCommand(DoCancel));

        private void DoCancel()
        {
            _navigationService.Close(this);
        }
        #endregion

        /// <summary>
        /// The navigation parameter becomes Item; a null parameter leaves _item null.
        /// </summary>
        public override void Prepare(ConnectionItem parameter)
        {
            Item = parameter;
        }
    }
}
