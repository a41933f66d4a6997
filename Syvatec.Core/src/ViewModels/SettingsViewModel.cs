/*
 * Exposes three app settings for editing: the constructor loads DebugMode, DebugEmail and
 * DisableBoard from the setting service. Each setter stores the new value in its field and writes
 * it straight back through Update. Because the constructor assigns through those setters, loading
 * also rewrites each setting once.
 */
using MvvmCross.Navigation;
using Syvatec.Core.Interfaces;

namespace Syvatec.Core.ViewModels
{
    public class SettingsViewModel : BaseViewModel<bool>
    {
        readonly ISettingService _settingService;

        public SettingsViewModel(ISettingService settingService, IMvxNavigationService navigationService) : base(navigationService)
        {
            _settingService = settingService;
            this.DebugMode = _settingService.GetValue<bool>("DebugMode");
            this.DebugEmail = _settingService.GetValue<string>("DebugEmail");
            this.DisableBoard = _settingService.GetValue<bool>("DisableBoard");
        }

        bool _debugMode;
        public bool DebugMode
        {
            get => _debugMode;
            set {
                SetProperty(ref _debugMode, value);
                // Booleans are stored as their ToString text, "True" or "False"; DisableBoard does
                // the same.
                _settingService.Update("DebugMode", value.ToString());            
            }
        }

        string _debugEmail;
        public string DebugEmail
        {
            get {
                return _debugEmail;
            }
            set {
                SetProperty(ref _debugEmail, value);
                // The string goes to Update as it is, null included.
                _settingService.Update("DebugEmail", value);
            }
        }

        bool _disableBoard;
        public bool DisableBoard
        {
            get
            {
                return _disableBoard;
            }
            set {
                this.SetProperty(ref _disableBoard, value);
                _settingService.Update("DisableBoard", value.ToString());
            }
        }

        public override void Prepare(bool parameter)
        {
            
        }
    }
}
