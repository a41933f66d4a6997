/*
 * Logs in to a host typed into the form without a saved connection. StartCommand stops if a login
 * is in progress or validation fails. Otherwise it sets busy state, publishes a busy message and
 * builds a new ConnectionItem from the current field values. It then passes that item to the
 * service with success and failure callbacks. Success navigates to SyvatecViewModel and closes
 * this view. Failure resets busy state, republishes the message as not busy and shows the error
 * text.
 */
using System;
using System.Threading.Tasks;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Services.DataStore;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using Syvatec.Core.Services.Messages;
using MvvmCross.Navigation;

namespace Syvatec.Core.ViewModels
{
    public class PlayViewModel : BaseViewModel
    {
        private readonly IConnectionService _connectionService;
        private readonly ISyvatecService _syvatecService;

        public PlayViewModel(IConnectionService connectionService, ISyvatecService syvatecService, IMvxNavigationService navigationService) : base(navigationService)
        {
            _connectionService = connectionService;
            _syvatecService = syvatecService;
        }

        private string _syvatecHost;
        public string SyvatecHost
        {
            get { return _syvatecHost; }
            set { SetProperty(ref _syvatecHost, value); }
        }

        private bool _isSecure;
        public bool IsSecure
        {
            get { return _isSecure; }
            set { SetProperty(ref _isSecure, value); }
        }

        private string _userName;
        public string UserName
        {
            get { return _userName; }
            set { SetProperty(ref _userName, value); }
        }

        private string _password;
        public string Password
        {
            get { return _password; }
            set { SetProperty(ref _password, value); }
        }

        #region StartCommand
        private MvxCommand _startCommand;
        public MvxCommand StartCommand =>
                   _startCommand ?? (_startCommand = new MvxCommand(DoStart));

        private void DoStart()
        {
            if (IsBusy)
                return;
            // When validation fails the command simply returns, with no message shown to the user.
            if (!Validate())
                return;

            Mvx.Resolve<IDisplayDialog>().HideSoftKey(this);
            IsBusy = true;

            var message = new SetIsBusyMessage(this, true);
            Mvx.Resolve<IMvxMessenger>().Publish(message);

            // Field values are copied now, so edits made during the login do not change what is
            // sent. Name is empty, RememberPassword is false and LastExecution is
            // DateTime.MinValue.
            var item = new ConnectionItem
            {
                Name = string.Empty,
                SyvatecHost = this.SyvatecHost,
                IsSecure = this.IsSecure,
                UserName = this.UserName,
                Password = this.Password,
                RememberPassword = false,
                LastExecution = DateTime.MinValue
            };

            // Runs on a thread-pool task so the command returns immediately.
            Task.Run(async () =>
            {
                await _syvatecService.LoginAsync(item, async () =>
                {
                    await _navigationService.Navigate<SyvatecViewModel>();

                    await _navigationService.Close(this);
                    // Busy state is cleared only after both navigation and closing have been
                    // awaited.
                    IsBusy = false;
                }, error =>
                {
                    IsBusy = false;

                    // The message published at the start is reused: set to false and published
                    // again.
                    message.IsBusy = false;
                    Mvx.Resolve<IMvxMessenger>().Publish(message);

                    Mvx.Resolve<IDisplayDialog>().DisplayAlert(string.Empty, error.Message, "OK");
                });
            });
        }

        private bool Validate()
        {
            // Host and user name must contain a non-whitespace character. For example, SyvatecHost
            // "  " makes IsNullOrWhiteSpace return true, so the result is false. Password is not
            // checked and may be empty.
            if (string.IsNullOrWhiteSpace(SyvatecHost) || string.IsNullOrWhiteSpace(UserName))
                return false;

            return true;
        }
        #endregion

        #region CancelCommand
        private MvxCommand _cancelCommand;
        public MvxCommand CancelCommand =>
                   _cancelCommand ?? (_cancelCommand = new MvxCommand(DoCancel));

        private void DoCancel()
        {
            // The task returned by Close is not awaited, so DoCancel returns at once.
            _navigationService.Close(this);
        }
        #endregion
    }
}
