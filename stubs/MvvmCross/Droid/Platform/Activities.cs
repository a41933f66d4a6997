// Replacement for MvvmCross written for this project: bindable activities, fragments and dialog fragments.
// Each holds a binding context whose data context is its view model, inflates layouts with bindings, and
// forwards its lifecycle to the view model (create → ViewCreated, start → ViewAppearing, resume →
// ViewAppeared, pause → ViewDisappearing, stop → ViewDisappeared, destroy → ViewDestroy).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Core;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.ViewModels;

namespace MvvmCross.Platforms.Android.Views
{
    public interface IMvxAndroidView : IMvxBindingContextOwner
    {
        object DataContext { get; set; }
        IMvxViewModel ViewModel { get; set; }
    }

    /// <summary>Live MvvmCross fragments (for closing a view model's fragment).</summary>
    public static class MvxFragmentTracker
    {
        static readonly List<IMvxAndroidView> _fragments = new List<IMvxAndroidView>();
        public static void Add(IMvxAndroidView fragment) { lock (_fragments) { _fragments.Remove(fragment); _fragments.Add(fragment); } }
        public static void Remove(IMvxAndroidView fragment) { lock (_fragments) _fragments.Remove(fragment); }
        public static IList<IMvxAndroidView> Fragments { get { lock (_fragments) return _fragments.ToList(); } }
    }

    static class MvxViewModelTypes
    {
        /// <summary>TViewModel of the first generic base (MvxAppCompatActivity&lt;T&gt;, MvxFragment&lt;T&gt;, ...) of a view type.</summary>
        public static Type Of(Type viewType)
        {
            for (var t = viewType; t != null; t = t.BaseType)
                if (t.IsGenericType && t.Assembly == typeof(MvxViewModelTypes).Assembly && typeof(IMvxAndroidView).IsAssignableFrom(t))
                    return t.GetGenericArguments()[0];
            return null;
        }
    }
}

namespace MvvmCross.Droid.Support.V7.AppCompat
{
    public class MvxAppCompatActivity : global::Android.Support.V7.App.AppCompatActivity, IMvxAndroidView
    {
        IMvxViewModel _viewModel;

        protected MvxAppCompatActivity()
        {
            BindingContext = new MvxAndroidBindingContext(this, new MvxSimpleLayoutInflaterHolder(() => LayoutInflater));
        }

        /// <summary>
        /// This constructor does not use javaReference or transfer and builds the activity through
        /// the parameterless path. MvvmCross's activity passes them on to the base Java-reference
        /// constructor.
        /// </summary>
        protected MvxAppCompatActivity(IntPtr javaReference, JniHandleOwnership transfer) : this() { }

        public IMvxBindingContext BindingContext { get; set; }

        public object DataContext
        {
            get => BindingContext.DataContext;
            set => BindingContext.DataContext = value;
        }

        public IMvxViewModel ViewModel
        {
            get => _viewModel;
            set
            {
                _viewModel = value;
                DataContext = value;
                OnViewModelSet();
            }
        }

        protected virtual void OnViewModelSet() { }

        /// <summary>Inflates the layout with bindings to the view model.</summary>
        public override void SetContentView(int layoutResID) => SetContentView(this.BindingInflate(layoutResID, null));

        protected override void OnCreate(Bundle bundle)
        {
            MvxAndroidSetupSingleton.EnsureInitialized(this);
            MvxAndroidActivityTracker.Instance.OnCreatedOrResumed(this);
            if (_viewModel == null) ViewModel = LoadViewModel();
            base.OnCreate(bundle);
            _viewModel?.ViewCreated();
        }

        /// <summary>The view model the presenter left for this activity's intent; else a new one of the view's type.</summary>
        protected virtual IMvxViewModel LoadViewModel()
        {
            var vm = MvxAndroidViewModelCache.Take(Intent?.GetStringExtra(MvxAndroidViewModelCache.ExtraKey));
            if (vm != null) return vm;
            var type = MvxViewModelTypes.Of(GetType());
            return type != null && Mvx.IoCProvider.TryResolve(out IMvxViewModelLoader loader) ? loader.LoadViewModel(new MvxViewModelRequest(type)) : null;
        }

        protected override void OnStart()
        {
            base.OnStart();
            _viewModel?.ViewAppearing();
            MvxAppCompatViewPresenter.ShowPendingFragments(this);
        }

        protected override void OnResume()
        {
            MvxAndroidActivityTracker.Instance.OnCreatedOrResumed(this);
            base.OnResume();
            _viewModel?.ViewAppeared();
        }

        protected override void OnPause()
        {
            _viewModel?.ViewDisappearing();
            base.OnPause();
        }

        protected override void OnStop()
        {
            _viewModel?.ViewDisappeared();
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            MvxAndroidActivityTracker.Instance.OnDestroyed(this);
            _viewModel?.ViewDestroy(IsFinishing);
            base.OnDestroy();
            BindingContext?.ClearAllBindings();
        }
    }

    public class MvxAppCompatActivity<TViewModel> : MvxAppCompatActivity where TViewModel : class, IMvxViewModel
    {
        protected MvxAppCompatActivity() { }
        protected MvxAppCompatActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public new TViewModel ViewModel
        {
            get => (TViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }
    }

    /// <summary>Shows its layout, runs the setup (once per process) and then, on first resume, the app start
    /// (IMvxAppStart registered by the app's Initialize).</summary>
    public abstract class MvxSplashScreenAppCompatActivity : MvxAppCompatActivity
    {
        public const int NoContent = 0;
        readonly int _resourceId;
        static bool _started;

        protected MvxSplashScreenAppCompatActivity(int resourceId = NoContent) { _resourceId = resourceId; }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            if (_resourceId != NoContent) SetContentView(_resourceId);
        }

        protected override void OnResume()
        {
            base.OnResume();
            // The app start runs at most once per process, guarded by a static flag, and
            // StartAsync gets no hint. MvvmCross's splash activity instead asks
            // IMvxAppStart.IsStarted and passes the result of GetAppStartHint.
            if (_started) return;
            _started = true;
            // Posted, so the splash screen finishes its own start first.
            new Handler(Looper.MainLooper).Post(async () =>
            {
                try
                {
                    if (Mvx.IoCProvider.TryResolve(out IMvxAppStart start)) await start.StartAsync();
                }
                catch (Exception e)
                {
                    MvvmCross.Logging.MvxLog.Instance?.Log(MvvmCross.Logging.MvxLogLevel.Error, "App start failed", e);
                }
            });
        }
    }
}

namespace MvvmCross.Droid.Support.V4
{
    public class MvxFragment : global::Android.Support.V4.App.Fragment, IMvxAndroidView
    {
        IMvxViewModel _viewModel;
        LayoutInflater _inflater;

        public MvxFragment() { Init(); }
        protected MvxFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { Init(); }

        void Init()
            => BindingContext = new MvxAndroidBindingContext(null, new MvxSimpleLayoutInflaterHolder(() => _inflater ?? LayoutInflater.From(Activity)));

        public IMvxBindingContext BindingContext { get; set; }

        public object DataContext
        {
            get => BindingContext.DataContext;
            set => BindingContext.DataContext = value;
        }

        public IMvxViewModel ViewModel
        {
            get => _viewModel;
            set
            {
                _viewModel = value;
                DataContext = value;
                OnViewModelSet();
            }
        }

        public virtual void OnViewModelSet() { }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            MvxFragmentTracker.Add(this);
            _viewModel?.ViewCreated();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            _inflater = inflater;
            return base.OnCreateView(inflater, container, savedInstanceState);
        }

        public override void OnStart() { base.OnStart(); _viewModel?.ViewAppearing(); }
        public override void OnResume() { base.OnResume(); _viewModel?.ViewAppeared(); }
        public override void OnPause() { _viewModel?.ViewDisappearing(); base.OnPause(); }
        public override void OnStop() { _viewModel?.ViewDisappeared(); base.OnStop(); }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            BindingContext?.ClearAllBindings();
        }

        public override void OnDestroy()
        {
            MvxFragmentTracker.Remove(this);
            _viewModel?.ViewDestroy();
            base.OnDestroy();
        }
    }

    public class MvxFragment<TViewModel> : MvxFragment where TViewModel : class, IMvxViewModel
    {
        public MvxFragment() { }
        protected MvxFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public new TViewModel ViewModel
        {
            get => (TViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }
    }

    public class MvxDialogFragment : global::Android.Support.V4.App.DialogFragment, IMvxAndroidView
    {
        IMvxViewModel _viewModel;
        LayoutInflater _inflater;

        public MvxDialogFragment() { Init(); }
        protected MvxDialogFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { Init(); }

        void Init()
            => BindingContext = new MvxAndroidBindingContext(null, new MvxSimpleLayoutInflaterHolder(() => _inflater ?? LayoutInflater.From(Activity)));

        public IMvxBindingContext BindingContext { get; set; }

        public object DataContext
        {
            get => BindingContext.DataContext;
            set => BindingContext.DataContext = value;
        }

        public IMvxViewModel ViewModel
        {
            get => _viewModel;
            set
            {
                _viewModel = value;
                DataContext = value;
                OnViewModelSet();
            }
        }

        public virtual void OnViewModelSet() { }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            MvxFragmentTracker.Add(this);
            _viewModel?.ViewCreated();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            _inflater = inflater;
            return base.OnCreateView(inflater, container, savedInstanceState);
        }

        public override void OnStart() { base.OnStart(); _viewModel?.ViewAppearing(); }
        public override void OnResume() { base.OnResume(); _viewModel?.ViewAppeared(); }
        public override void OnPause() { _viewModel?.ViewDisappearing(); base.OnPause(); }
        public override void OnStop() { _viewModel?.ViewDisappeared(); base.OnStop(); }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            BindingContext?.ClearAllBindings();
        }

        public override void OnDestroy()
        {
            MvxFragmentTracker.Remove(this);
            _viewModel?.ViewDestroy();
            base.OnDestroy();
        }
    }

    public class MvxDialogFragment<TViewModel> : MvxDialogFragment where TViewModel : class, IMvxViewModel
    {
        public MvxDialogFragment() { }
        protected MvxDialogFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public new TViewModel ViewModel
        {
            get => (TViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }
    }
}
