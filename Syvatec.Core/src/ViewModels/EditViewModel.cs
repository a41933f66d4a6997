/*
 * Edits an existing connection entry handed in through Prepare, which copies its fields into
 * bindable properties. Save first requires a name, host and user name that are not blank;
 * otherwise it does nothing. It then writes the trimmed values back, hands the item to the
 * connection service and closes the view. Changing the host, user name or remember-password
 * setting also clears the stored auth token and environment. Cancel closes the view without
 * writing anything.
 */
using System;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Services.DataStore;
using Syvatec.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Syvatec.Core.ViewModels
{
    public class EditViewModel : BaseViewModel<ConnectionItem>
    {
        private readonly IConnectionService _connectionService;

        private ConnectionItem _item;
        private string _name;
        private string _syvatecHost;
        private bool _isSecure;
        private string _userName;
        private bool _rememberPassword;

        public EditViewModel(IConnectionService connectionService, IMvxNavigationService navigationService)
            : base(navigationService)
        {
            _connectionService = connectionService;            
        }

        #region Properties Bind

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public string SyvatecHost
        {
            get => _syvatecHost;
            set => SetProperty(ref _syvatecHost, value);
        }

        public bool IsSecure
        {
            get => _isSecure;
            set => SetProperty(ref _isSecure, value);
        }

        public string UserName
        {
            get => _userName;
            set => SetProperty(ref _userName, value);
        }

        public bool RememberPassword
        {
            get => _rememberPassword;
            set => SetProperty(ref _rememberPassword, value);
        }

        #endregion

        #region ButtonCommand

        private MvxCommand _saveCommand;
        public MvxCommand SaveCommand
        {
            get
            {
                _saveCommand = _saveCommand ?? new MvxCommand(DoSave);
                return _saveCommand;
            }
        }

        /// <summary>
        /// Compares against the untyped-in values before trimming. For example, a stored host "a"
        /// and an edited host "a " count as changed, so the token is cleared even though "a" is
        /// stored again.
        /// </summary>
        private void DoSave()
        {
            if (!Validate()) return;

            var reset = false;
            if (_item != null)
            {
                _item.Name = Name.Trim();
                if (_item.SyvatecHost != SyvatecHost)
                {
                    reset = true;                    
                }
                _item.SyvatecHost = SyvatecHost.Trim();
                // The secure flag is copied but never causes a reset.
                _item.IsSecure = IsSecure;
                if (_item.UserName != UserName)
                {
                    reset = true;
                }
                _item.UserName = UserName.Trim();
                if (_item.RememberPassword != RememberPassword)
                {
                    reset = true;
                }
                _item.RememberPassword = RememberPassword;
            }

            if (reset)
            {
                _item.AuthToken = string.Empty;
                _item.Environment = string.Empty;
            }

            _connectionService.Update(_item);

            _navigationService.Close(this);            
        }

        /// <summary>
        /// Whitespace-only input counts as empty. Save then returns silently, without closing or
        /// showing a message.
        /// </summary>
        private bool Validate()
        {
            if (string.IsNullOrWhiteSpace(Name) ||
                string.IsNullOrWhiteSpace(SyvatecHost) ||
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

        #endregion

        /// <summary>
        /// The properties are set through SetProperty, so bindings show the stored values from the
        /// start. Edits stay in these properties until DoSave writes them back to _item.
        /// </summary>
        public override void Prepare(ConnectionItem parameter)
        {
            //Called when the View is starting 
            _item = parameter;

            Name = _item.Name;
            SyvatecHost = _item.SyvatecHost;
            IsSecure = _item.IsSecure;
            UserName = _item.UserName;
            RememberPassword = _item.RememberPassword;
        }
    }
}
