/*
 * Two abstract bases, one plain and one that takes a navigation parameter, give each view model
 * the navigation service, a bindable IsBusy flag and a localized text binder. The generic base
 * repeats the plain one for view models that receive a parameter.
 */
using MvvmCross.Localization;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Syvatec.Core.ViewModels
{
    public abstract class BaseViewModel : MvxViewModel
    {
        protected readonly IMvxNavigationService _navigationService;

        public BaseViewModel(IMvxNavigationService navigationService)
        {
            this._navigationService = navigationService;
        }

        private bool _isBusy;

        public bool IsBusy
        {
            get => this._isBusy;
            set => SetProperty(ref _isBusy, value);
        }
        
        /// <summary>
        /// A new binder is created on every read. Texts are looked up under "Syvatec" with the
        /// concrete class name, so each view model has its own text section.
        /// </summary>
        public IMvxLanguageBinder TextSource
        {
            get
            {
                var thisType = this.GetType().Name;
                return new MvxLanguageBinder("Syvatec", thisType);
            }
        }
    }

    public abstract class BaseViewModel<T> : MvxViewModel<T>
    {
        protected readonly IMvxNavigationService _navigationService;

        public BaseViewModel(IMvxNavigationService navigationService)
        {
            this._navigationService = navigationService;
        }

        private bool _isBusy;

        public bool IsBusy
        {
            get => this._isBusy;
            set => SetProperty(ref _isBusy, value);
        }
        
        public IMvxLanguageBinder TextSource
        {
            get
            {
                // GetType returns the derived class, so BoardGalleryViewModel reads the section
                // "BoardGalleryViewModel" rather than that of this generic base.
                var thisType = this.GetType().Name;
                return new MvxLanguageBinder("Syvatec", thisType);
            }
        }
    }
}
