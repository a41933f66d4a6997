// Replacement for MvvmCross written for this project: presentation attributes and the view presenter, which
// finds the view of a view model (by the view's generic base) and shows it as an activity (intent), a
// fragment in its host activity's container, or a dialog fragment; Close(viewModel) closes that view.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Support.V4.App;
using MvvmCross.Exceptions;
using MvvmCross.Platforms.Android;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using Fragment = Android.Support.V4.App.Fragment;
using DialogFragment = Android.Support.V4.App.DialogFragment;
using FragmentManager = Android.Support.V4.App.FragmentManager;

namespace MvvmCross.Platforms.Android.Presenters
{
    public interface IMvxAndroidViewPresenter : IMvxViewPresenter { }
}

namespace MvvmCross.Platforms.Android.Presenters.Attributes
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public abstract class MvxBasePresentationAttribute : Attribute
    {
        /// <summary>
        /// Only the view model type is kept here. The MvvmCross presentation attribute also carries
        /// the type of the view it decorates.
        /// </summary>
        public Type ViewModelType { get; set; }
    }

    public class MvxActivityPresentationAttribute : MvxBasePresentationAttribute { }

    /// <summary>Shown in the container FragmentContentId of the activity whose view model is of type
    /// ActivityHostViewModelType (null: the top activity).</summary>
    public class MvxFragmentPresentationAttribute : MvxBasePresentationAttribute
    {
        public const int DefaultContentId = 16908290; // android.R.id.content

        /// <summary>
        /// Only these five settings are taken. The MvvmCross fragment attribute also takes enter
        /// and exit animations, a transition style, shared elements and options for popping the
        /// back stack before showing, none of which exist in this stub.
        /// </summary>
        public MvxFragmentPresentationAttribute(Type activityHostViewModelType = null, int fragmentContentId = DefaultContentId,
            bool addToBackStack = false, string tag = null, bool isCacheableFragment = false)
        {
            ActivityHostViewModelType = activityHostViewModelType;
            FragmentContentId = fragmentContentId;
            AddToBackStack = addToBackStack;
            Tag = tag;
            IsCacheableFragment = isCacheableFragment;
        }

        public Type ActivityHostViewModelType { get; set; }
        public int FragmentContentId { get; set; }
        public bool AddToBackStack { get; set; }
        public string Tag { get; set; }
        public bool IsCacheableFragment { get; set; }
    }

    public class MvxDialogFragmentPresentationAttribute : MvxFragmentPresentationAttribute
    {
        public MvxDialogFragmentPresentationAttribute(bool cancelable = true, string tag = null) : base(tag: tag) { Cancelable = cancelable; }
        public bool Cancelable { get; set; }
    }
}

namespace MvvmCross.Platforms.Android.Views.ViewPresenters
{
    /// <summary>View model type → view type, from the views' generic bases (MvxAppCompatActivity&lt;T&gt;,
    /// MvxFragment&lt;T&gt;, MvxDialogFragment&lt;T&gt;) in the given assemblies.</summary>
    public class MvxViewsLookup
    {
        readonly Dictionary<Type, Type> _views = new Dictionary<Type, Type>();

        public MvxViewsLookup(IEnumerable<Assembly> assemblies)
        {
            foreach (var assembly in assemblies.Where(a => a != null).Distinct())
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var type in types.Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters))
                {
                    var vm = MvxViewModelTypes.Of(type);
                    if (vm != null && !_views.ContainsKey(vm)) _views[vm] = type;
                }
            }
        }

        public Type Find(Type viewModelType)
        {
            for (var t = viewModelType; t != null; t = t.BaseType)
                if (_views.TryGetValue(t, out var view)) return view;
            return null;
        }
    }
}

namespace MvvmCross.Droid.Support.V7.AppCompat
{
    using MvvmCross.Platforms.Android.Views.ViewPresenters;

    public class MvxAppCompatViewPresenter : IMvxAndroidViewPresenter
    {
        static readonly List<(Type HostViewModelType, Action<FragmentActivity> Show)> _pending = new List<(Type, Action<FragmentActivity>)>();
        readonly MvxViewsLookup _views;

        public MvxAppCompatViewPresenter(IEnumerable<Assembly> androidViewAssemblies)
        {
            AndroidViewAssemblies = androidViewAssemblies.ToList();
            _views = new MvxViewsLookup(AndroidViewAssemblies);
        }

        protected IEnumerable<Assembly> AndroidViewAssemblies { get; }

        protected static Activity CurrentActivity => MvxAndroidActivityTracker.Instance.Activity;

        public virtual Task<bool> Show(MvxViewModelRequest request)
        {
            var viewType = _views.Find(request.ViewModelType) ?? throw new MvxException($"No view found for {request.ViewModelType?.Name}");
            var viewModel = (request as MvxViewModelInstanceRequest)?.ViewModelInstance;
            var attribute = viewType.GetCustomAttributes(typeof(MvxBasePresentationAttribute), true).FirstOrDefault();
            if (attribute is MvxDialogFragmentPresentationAttribute dialog || (attribute == null && typeof(DialogFragment).IsAssignableFrom(viewType)))
                ShowDialogFragment(viewType, attribute as MvxDialogFragmentPresentationAttribute ?? new MvxDialogFragmentPresentationAttribute(), viewModel);
            else if (attribute is MvxFragmentPresentationAttribute fragment || (attribute == null && typeof(Fragment).IsAssignableFrom(viewType)))
                ShowFragment(viewType, attribute as MvxFragmentPresentationAttribute ?? new MvxFragmentPresentationAttribute(), viewModel);
            else
                ShowActivity(viewType, viewModel);
            return Task.FromResult(true);
        }

        /// <summary>Starts the activity; the view model waits in MvxAndroidViewModelCache under a key in the intent.</summary>
        protected virtual void ShowActivity(Type viewType, IMvxViewModel viewModel)
        {
            var context = (Context)CurrentActivity ?? Mvx.IoCProvider.Resolve<IMvxAndroidGlobals>().ApplicationContext;
            var intent = new Intent(context, viewType);
            if (viewModel != null) intent.PutExtra(MvxAndroidViewModelCache.ExtraKey, MvxAndroidViewModelCache.Store(viewModel));
            if (!(context is Activity)) intent.AddFlags(ActivityFlags.NewTask);
            context.StartActivity(intent);
        }

        /// <summary>Into the host's container; without a live host, the host is started and the fragment shown when it starts.</summary>
        protected virtual void ShowFragment(Type viewType, MvxFragmentPresentationAttribute attribute, IMvxViewModel viewModel)
        {
            var host = FindHost(attribute.ActivityHostViewModelType);
            if (host != null)
            {
                ShowFragmentIn(host, viewType, attribute, viewModel);
                return;
            }
            if (attribute.ActivityHostViewModelType == null) throw new MvxException($"No activity to host {viewType.Name}");
            lock (_pending) _pending.Add((attribute.ActivityHostViewModelType, a => ShowFragmentIn(a, viewType, attribute, viewModel)));
            Show(new MvxViewModelRequest(attribute.ActivityHostViewModelType));
        }

        static FragmentActivity FindHost(Type hostViewModelType)
            => MvxAndroidActivityTracker.Instance.Activities.Reverse().OfType<FragmentActivity>()
                .FirstOrDefault(a => hostViewModelType == null || hostViewModelType.IsInstanceOfType((a as IMvxAndroidView)?.ViewModel));

        protected virtual void ShowFragmentIn(FragmentActivity host, Type viewType, MvxFragmentPresentationAttribute attribute, IMvxViewModel viewModel)
        {
            var manager = host.SupportFragmentManager;
            var tag = attribute.Tag ?? viewType.FullName;
            if (attribute.IsCacheableFragment && manager.FindFragmentByTag(tag) is Fragment cached && cached.IsAdded && cached is IMvxAndroidView cachedView)
            {
                if (viewModel != null && !ReferenceEquals(cachedView.ViewModel, viewModel)) cachedView.ViewModel = viewModel;
                return;
            }
            var fragment = (Fragment)Activator.CreateInstance(viewType, true);
            if (viewModel != null) ((IMvxAndroidView)fragment).ViewModel = viewModel;
            var transaction = manager.BeginTransaction().Replace(attribute.FragmentContentId, fragment, tag);
            if (attribute.AddToBackStack) transaction.AddToBackStack(tag);
            transaction.Commit();
        }

        protected virtual void ShowDialogFragment(Type viewType, MvxDialogFragmentPresentationAttribute attribute, IMvxViewModel viewModel)
        {
            var host = FindHost(attribute.ActivityHostViewModelType) ?? throw new MvxException($"No activity to host {viewType.Name}");
            var dialog = (DialogFragment)Activator.CreateInstance(viewType, true);
            if (viewModel != null) ((IMvxAndroidView)dialog).ViewModel = viewModel;
            dialog.Cancelable = attribute.Cancelable;
            dialog.Show(host.SupportFragmentManager, attribute.Tag ?? viewType.FullName);
        }

        /// <summary>Called by an activity when it starts: shows the fragments that waited for it as host.</summary>
        public static void ShowPendingFragments(FragmentActivity activity)
        {
            List<Action<FragmentActivity>> ready;
            var viewModel = (activity as IMvxAndroidView)?.ViewModel;
            lock (_pending)
            {
                ready = _pending.Where(p => p.HostViewModelType.IsInstanceOfType(viewModel)).Select(p => p.Show).ToList();
                _pending.RemoveAll(p => p.HostViewModelType.IsInstanceOfType(viewModel));
            }
            foreach (var show in ready) show(activity);
        }

        /// <summary>Dismisses the view model's dialog, removes its fragment (popping it if it was put on the back
        /// stack) or finishes its activity.</summary>
        public virtual Task<bool> Close(IMvxViewModel viewModel)
        {
            foreach (var view in MvxFragmentTracker.Fragments.Where(f => ReferenceEquals(f.ViewModel, viewModel)))
            {
                if (view is DialogFragment dialog)
                {
                    dialog.DismissAllowingStateLoss();
                    return Task.FromResult(true);
                }
                if (view is Fragment fragment && fragment.IsAdded)
                {
                    var manager = fragment.FragmentManager;
                    if (!manager.PopBackStackImmediate(fragment.Tag, FragmentManager.PopBackStackInclusive))
                        manager.BeginTransaction().Remove(fragment).CommitAllowingStateLoss();
                    return Task.FromResult(true);
                }
            }
            var activity = MvxAndroidActivityTracker.Instance.Activities.LastOrDefault(a => ReferenceEquals((a as IMvxAndroidView)?.ViewModel, viewModel));
            if (activity == null) return Task.FromResult(false);
            activity.Finish();
            return Task.FromResult(true);
        }
    }
}
