/*
 * Shows SettingsViewModel in MainViewModel's content frame through a data-bound layout; every
 * interaction comes from the layout's bindings.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Syvatec.Core;
using Syvatec.Core.ViewModels;

namespace Syvatec.Droid.Fragments
{
    [MvxFragmentPresentation(
        typeof(MainViewModel),
        Resource.Id.content_frame,
        false
    )]
    [Register("SettingsFragment")]
    public class SettingsFragment : MvxFragment<SettingsViewModel>
    {
        private SettingsViewModel vm => ViewModel;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            return this.BindingInflate(Resource.Layout.SettingsFragment, null);
        }
    }
}
