/*
 * Holds bindable data for one navigation menu entry: a label, an icon string, a destination page
 * type and a selection flag. Label, Icon and Selected raise change notifications through
 * SetProperty. DestPage is a plain auto-property that does not notify.
 */
using System;
using MvvmCross.Navigation;

namespace Syvatec.Core.ViewModels
{
    public class NavMenuItemViewModel : BaseViewModel
    {
        public NavMenuItemViewModel(IMvxNavigationService navigationService) : base(navigationService) { }

        private string _label;
        public string Label
        {
            get { return _label; }
            set { SetProperty(ref _label, value); }
        }

        private string _icon;
        public string Icon
        {
            get { return _icon; }
            set { SetProperty(ref _icon, value); }
        }

        public Type DestPage { get; set; }

        private bool _selected;
        public bool Selected
        {
            get { return _selected; }
            set { SetProperty(ref _selected, value); }
        }
    }
}
