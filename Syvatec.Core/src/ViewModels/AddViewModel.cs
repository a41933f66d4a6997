/*
 * Collects the fields for a new connection through bound properties. On save, it builds a
 * connection item from trimmed text and hands it to the connection service, then closes the view.
 * Cancel only closes the view. Name, host and user name must not be blank; if any of them is, save
 * does nothing and the view stays open.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Services.DataStore;

namespace Syvatec.Core.ViewModels
{
    public class AddViewModel : BaseViewModel
    {
        private readonly IConnectionService _connectionService;

        public AddViewModel(IConnectionService connectionService, IMvxNavigationService navigationService) : base(navigationService)
        {
            _connectionService = connectionService;
        }

        private string _name;

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        private string _syvatecHost;

        public string SyvatecHost
        {
            get => _syvatecHost;
            set => SetProperty(ref _syvatecHost, value);
        }

        private bool _isSecure;

        public bool IsSecure
        {
            get => _isSecure;
            set => SetProperty(ref _isSecure, value);
        }

        private string _userName;

        public string UserName
        {
            get => _userName;
            set => SetProperty(ref _userName, value);
        }

        private bool _rememberPassword;

        public bool RememberPassword
        {
            get => _rememberPassword;
            set => SetProperty(ref _rememberPassword, value);
        }

        private MvxCommand _saveCommand;

        public MvxCommand SaveCommand
        {
            get
            {
                // The command is created on the first read and reused afterwards, so every binding
                // gets the same instance.
                _saveCommand = _saveCommand ?? new MvxCommand(DoSave);
                return _saveCommand;
            }
        }

        private void DoSave()
        {
            // Check for empty filds
            if (!Validate())
                return;

            // Calling Trim here cannot hit null, because Validate has already rejected null
            // values. LastExecution starts at DateTime.MinValue for a connection that has never
            // run.
            var connection = new ConnectionItem()
            {
                Name = Name.Trim(),
                SyvatecHost = SyvatecHost.Trim(),
                IsSecure = IsSecure,
                UserName = UserName.Trim(),
                RememberPassword = RememberPassword,
                LastExecution = System.DateTime.MinValue
            };

            // The connection is stored before the view closes, so the new entry already exists
            // when the previous screen returns.
            this._connectionService.Add(connection);

            _navigationService.Close(this);
        }

        private bool Validate()
        {
            // IsNullOrWhiteSpace rejects null, empty and space-only text, so a name of "   "
            // fails. IsSecure and RememberPassword are not checked, and false is accepted for
            // both.
            if (string.IsNullOrWhiteSpace(Name) || string.IsNullOrWhiteSpace(SyvatecHost) ||
                string.IsNullOrWhiteSpace(UserName))
            {
                return false;
            }

            return true;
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

        private void DoCancel()
        {
            _navigationService.Close(this);
        }
    }
}
