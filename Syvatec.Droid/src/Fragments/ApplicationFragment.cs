/*
 * Shows the ApplicationViewModel's layout in the fragment_content container of the
 * SyvatecViewModel presentation and takes it down in stages. OnCreateView inflates the bound
 * layout and keeps its root in _view. OnDestroyView clears the bindings and empties the view
 * model's Items. OnDestroy then walks the kept view tree, detaching drawable callbacks, removing
 * children and disposing the views.
 */
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Lang;
using MvvmCross;
using MvvmCross.Binding;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views.ViewPresenters;
using Syvatec.Core.ViewModels;

namespace Syvatec.Droid.Fragments
{
    [Register("ApplicationFragment")]
    [MvxFragmentPresentation(typeof(SyvatecViewModel), Resource.Id.fragment_content)]    
    public class ApplicationFragment : MvvmCross.Droid.Support.V4.MvxFragment<ApplicationViewModel>
    {
        /// <summary>
        /// Root of the inflated layout, kept past OnDestroyView so that OnDestroy can still walk
        /// the tree; it is cleared once that walk ends.
        /// </summary>
        private View _view;
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // No parent is passed, so nothing is attached here; the fragment manager adds the
            // returned view to the container itself.
            _view = this.BindingInflate(Resource.Layout.view_application, null);

            return _view;
        }

        public override void OnDestroyView()
        {            
            BindingContext?.ClearAllBindings();
            // Bindings are cleared on the line above first, so setting Items to null no longer
            // reaches any bound control in the view being torn down.
            ViewModel.Items = null;

            base.OnDestroyView();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            // _view is null when no view was ever created, or when the tree was already released.
            if (_view != null)
            {
                UnbindDrawables(_view);
            }
            _view = null;
        }

        /// <summary>
        /// Walks the tree depth first: it clears the callbacks of backgrounds and image drawables,
        /// handles every child before its parent, and only then removes and disposes the parent
        /// group. Both flags default to true.
        /// </summary>
        private static void UnbindDrawables(View view, bool dispose = true, bool removeViews = true)
        {
            if (view.Background != null)
            {
                view.Background.SetCallback(null);
            }

            if (view is ImageView imageView && imageView.Drawable != null)
            {
                imageView.Drawable.SetCallback(null);
            }

            if (view is ViewGroup group)
            {
                // ChildCount stays stable during the loop because children are removed only after
                // it ends.
                for (int i = 0; i < group.ChildCount; i++)
                {
                    UnbindDrawables(group.GetChildAt(i), dispose, removeViews);
                }

                if (removeViews)
                {
                    try
                    {
                        group.RemoveAllViews();
                    }
                    catch // We don't really care if we can't remove views
                    { }
                }

                if (dispose)
                {
                    group.Dispose();
                }
            }
            else if (dispose)
            {
                view.Dispose();
            }
        }
    }
}
