/*
 * Drives the main screen after login: it mirrors the service's active functions and notification
 * count, tracks a busy flag and switches the active function. The busy flag starts true and is
 * changed through the messenger: SetIsBusyMessage sets it directly, and it is cleared when
 * applications or functions finish loading. An UnsubscribeMessage releases all five subscriptions,
 * after which the view model no longer reacts to any message.
 */
using System;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Services.DataStore;
using Syvatec.Core.Services.Messages;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Commands;
using Syvatec.Core.Rest.Objects;

namespace Syvatec.Core.ViewModels
{
    public class SyvatecViewModel : BaseViewModel
    {
        readonly ISyvatecService _syvatecService;
        readonly IMvxMessenger _messanger = null;
        readonly MvxSubscriptionToken _tokenSetIsBusy;
        readonly MvxSubscriptionToken _tokenApplicationsLoaded;
        readonly MvxSubscriptionToken _tokenFunctionsLoaded;
        readonly MvxSubscriptionToken _tokenUnsubscribe;
        readonly MvxSubscriptionToken _tokenWebSocketNotify;

        public bool ApplicationLoaded { get; set; }

        bool first = true;
        public SyvatecViewModel(ISyvatecService syvatecService, IMvxMessenger messanger, IMvxNavigationService navigationService) : base(navigationService)
        {
            this.ApplicationLoaded = false;
            _syvatecService = syvatecService;
            _messanger = messanger;
                                   
            _tokenSetIsBusy = _messanger.Subscribe<SetIsBusyMessage>((msg) => {
                this.IsBusy = msg.IsBusy;
                });
            _tokenApplicationsLoaded = _messanger.Subscribe<ApplicationsLoadedMessage>((a) => {
                this.IsBusy = false;
                this.ApplicationLoaded = true;
                // On Apple platforms the application list is shown once loading finishes; on
                // Android it is shown from ViewAppearing instead.
                switch (Plugin.DeviceInfo.CrossDeviceInfo.Current.Platform)
                {
                    case Plugin.DeviceInfo.Abstractions.Platform.iOS:
                    case Plugin.DeviceInfo.Abstractions.Platform.tvOS:
                    case Plugin.DeviceInfo.Abstractions.Platform.watchOS:
                    case Plugin.DeviceInfo.Abstractions.Platform.macOS:
                        _syvatecService.ShowApplications();
                        break;
                    default: break;
                }                
            });
            _tokenFunctionsLoaded = _messanger.Subscribe<FunctionsLoadedMessage>((a) => {
                this.IsBusy = false;                
            });
            _tokenWebSocketNotify = _messanger.Subscribe<WebSocketNotifyMessage>(OnWebSocketNotify);
            _tokenUnsubscribe = _messanger.Subscribe<UnsubscribeMessage>((a) => {
                this.UnsubscribeAll();
            });
            this.IsBusy = true;
        }

        public async override void ViewAppearing()
        {
            base.ViewAppearing();
            // The first flag limits the work below to the first appearance. On Android it awaits
            // navigation to the application view, shows the applications, then starts navigation
            // to the function view without awaiting it.
            if (!first)
            {
                return;
            }
            first = false;

            switch (Plugin.DeviceInfo.CrossDeviceInfo.Current.Platform)
            {
                case Plugin.DeviceInfo.Abstractions.Platform.Android:
                    await _navigationService.Navigate<ApplicationViewModel>();
                    _syvatecService.ShowApplications();
                    _navigationService.Navigate<FunctionViewModel>();
                    break;
                default: break;
            }            
        }

        public void UnsubscribeAll()
        {
            _messanger.Unsubscribe<SetIsBusyMessage>(_tokenSetIsBusy);
            _messanger.Unsubscribe<ApplicationsLoadedMessage>(_tokenApplicationsLoaded);
            _messanger.Unsubscribe<FunctionsLoadedMessage>(_tokenFunctionsLoaded);
            _messanger.Unsubscribe<WebSocketNotifyMessage>(_tokenWebSocketNotify);
            _messanger.Unsubscribe<UnsubscribeMessage>(_tokenUnsubscribe);
            // Dropping the cached command makes the next SelectCommand access build a new one.
            this._selectCommand = null;
        }

        void OnWebSocketNotify(MvxMessage obj)
        {
            // Badge has no backing field, so this notification is what makes views re-read the
            // service's message count.
            RaisePropertyChanged(nameof(Badge));
        }

        public int Badge
        {
            get {
                return this._syvatecService.NotifyMessages.Count;
            }
        }

        public FunctionAction ActiveFunction
        {
            get {
                return _syvatecService.ActiveFunction;
            }
            set
            {
                // CurrentApplication is taken from the new value before ActiveFunction is set, so
                // the value must not be null. The change notification is raised even when the
                // function is the same.
                _syvatecService.CurrentApplication = value.Application;
                _syvatecService.ActiveFunction = value;

                RaisePropertyChanged(nameof(ActiveFunction));
            }
        }

        public MvxObservableCollection<FunctionAction> Items
        {
            get {
                // No change notification is raised for this property; updates depend on the
                // collection the service returns.
                return _syvatecService.ActiveFunctions;
            }
        }

        MvxCommand<FunctionAction> _selectCommand;
        public MvxCommand<FunctionAction> SelectCommand => _selectCommand ?? (_selectCommand = new MvxCommand<FunctionAction>(DoSelect));

        /// <summary>
        /// Selection goes through the ActiveFunction setter, so it also updates the service's
        /// current application.
        /// </summary>
        void DoSelect(FunctionAction action)
        {
            this.ActiveFunction = action;                
        }

        bool _isDebug;
        public bool IsDebug
        {
            get {return _isDebug; }
            set
            {
                this.SetProperty(ref _isDebug, value);
            }
        }
    }
}
