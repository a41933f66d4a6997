// Replacement for MvvmCross written for this project: property-change notification, view models and their
// lifecycle, view-model requests and loader, the application class and app start.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MvvmCross.Base;
using MvvmCross.IoC;
using MvvmCross.Logging;
using MvvmCross.Navigation;

namespace MvvmCross.ViewModels
{
    /// <summary>INotifyPropertyChanged raised through the main-thread dispatcher (inline when already there).</summary>
    public abstract class MvxNotifyPropertyChanged : MvxMainThreadDispatchingObject, INotifyPropertyChanged
    {
        bool _shouldAlwaysRaiseInpcOnUserInterfaceThread = true;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool ShouldAlwaysRaiseInpcOnUserInterfaceThread() => _shouldAlwaysRaiseInpcOnUserInterfaceThread;
        public void ShouldAlwaysRaiseInpcOnUserInterfaceThread(bool value) => _shouldAlwaysRaiseInpcOnUserInterfaceThread = value;

        public Task RaisePropertyChanged<T>(Expression<Func<T>> property) => RaisePropertyChanged(GetPropertyName(property));

        public virtual Task RaisePropertyChanged([CallerMemberName] string whichProperty = "") => RaisePropertyChanged(new PropertyChangedEventArgs(whichProperty));

        /// <summary>Raises PropertyChanged with an empty property name (all properties).</summary>
        public virtual Task RaiseAllPropertiesChanged() => RaisePropertyChanged(new PropertyChangedEventArgs(string.Empty));

        public virtual Task RaisePropertyChanged(PropertyChangedEventArgs changedArgs)
        {
            if (!ShouldAlwaysRaiseInpcOnUserInterfaceThread())
            {
                PropertyChanged?.Invoke(this, changedArgs);
                return Task.CompletedTask;
            }
            return InvokeOnMainThreadAsync(() => PropertyChanged?.Invoke(this, changedArgs));
        }

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        static string GetPropertyName<T>(Expression<Func<T>> property)
        {
            var body = property.Body is UnaryExpression unary ? unary.Operand : property.Body;
            return (body as MemberExpression)?.Member.Name
                ?? throw new ArgumentException("Expression must name a property, like () => Property", nameof(property));
        }
    }

    public interface IMvxViewModel
    {
        void ViewCreated();
        void ViewAppearing();
        void ViewAppeared();
        void ViewDisappearing();
        void ViewDisappeared();
        void ViewDestroy(bool viewFinishing = true);
        void Start();
        void Prepare();
        Task Initialize();
        /// <summary>The running or finished Initialize() of the last navigation (never faults).</summary>
        Task InitializeTask { get; set; }
    }

    public interface IMvxViewModel<in TParameter> : IMvxViewModel
    {
        void Prepare(TParameter parameter);
    }

    public abstract class MvxViewModel : MvxNotifyPropertyChanged, IMvxViewModel
    {
        public virtual void ViewCreated() { }
        public virtual void ViewAppearing() { }
        public virtual void ViewAppeared() { }
        public virtual void ViewDisappearing() { }
        public virtual void ViewDisappeared() { }
        public virtual void ViewDestroy(bool viewFinishing = true) { }
        public virtual void Start() { }
        public virtual void Prepare() { }
        public virtual Task Initialize() => Task.CompletedTask;
        /// <summary>
        /// A plain Task in this stub; MvvmCross types this property as MvxNotifyTask.
        /// </summary>
        public Task InitializeTask { get; set; }
    }

    public abstract class MvxViewModel<TParameter> : MvxViewModel, IMvxViewModel<TParameter>
    {
        public abstract void Prepare(TParameter parameter);
    }

    /// <summary>
    /// Only the constructors are imitated; MvvmCross's collection also has range methods such as
    /// AddRange and SwitchTo that raise a single change event.
    /// </summary>
    public class MvxObservableCollection<T> : ObservableCollection<T>
    {
        public MvxObservableCollection() { }
        public MvxObservableCollection(IEnumerable<T> items) : base(items) { }
    }

    /// <summary>What navigation hands to the presenter: the view-model type, the instance when already built,
    /// and presentation values (hints for the presenter, may be empty).</summary>
    public class MvxViewModelRequest
    {
        public MvxViewModelRequest() { }
        public MvxViewModelRequest(Type viewModelType) { ViewModelType = viewModelType; }

        public Type ViewModelType { get; set; }
        public IDictionary<string, string> PresentationValues { get; set; } = new Dictionary<string, string>();
    }

    public class MvxViewModelInstanceRequest : MvxViewModelRequest
    {
        public MvxViewModelInstanceRequest(Type viewModelType) : base(viewModelType) { }
        public MvxViewModelInstanceRequest(IMvxViewModel viewModelInstance) : base(viewModelInstance.GetType()) { ViewModelInstance = viewModelInstance; }

        public IMvxViewModel ViewModelInstance { get; set; }
    }

    public interface IMvxViewModelLoader
    {
        /// <summary>Returns request.ViewModelInstance for an instance request that holds one, else builds the
        /// view model through IoC; then runs the lifecycle.</summary>
        IMvxViewModel LoadViewModel(MvxViewModelRequest request);
        IMvxViewModel LoadViewModel<TParameter>(MvxViewModelRequest request, TParameter param);
    }

    /// <summary>Lifecycle in MvvmCross 6 order: public parameterless Init() by reflection, Start(), Prepare(),
    /// Prepare(param), then Initialize() started (its task kept in InitializeTask, exceptions logged).</summary>
    public class MvxDefaultViewModelLoader : IMvxViewModelLoader
    {
        public virtual IMvxViewModel LoadViewModel(MvxViewModelRequest request)
        {
            var viewModel = Create(request);
            RunViewModelLifecycle(viewModel);
            return viewModel;
        }

        public virtual IMvxViewModel LoadViewModel<TParameter>(MvxViewModelRequest request, TParameter param)
        {
            var viewModel = Create(request);
            RunViewModelLifecycle(viewModel, () => ((IMvxViewModel<TParameter>)viewModel).Prepare(param));
            return viewModel;
        }

        protected virtual IMvxViewModel Create(MvxViewModelRequest request)
            => (request as MvxViewModelInstanceRequest)?.ViewModelInstance
               ?? (IMvxViewModel)Mvx.IoCProvider.IoCConstruct(request.ViewModelType);

        protected virtual void RunViewModelLifecycle(IMvxViewModel viewModel, Action prepareWithParameter = null)
        {
            // Only a public parameterless Init is called here; MvvmCross also calls Init overloads
            // with parameters, filling them from the request's parameter values, and calls
            // ReloadState when there is saved state.
            viewModel.GetType().GetRuntimeMethods()
                .FirstOrDefault(m => m.Name == "Init" && m.IsPublic && !m.IsStatic && m.GetParameters().Length == 0)
                ?.Invoke(viewModel, null);
            viewModel.Start();
            viewModel.Prepare();
            prepareWithParameter?.Invoke();
            viewModel.InitializeTask = RunInitialize(viewModel);
        }

        static async Task RunInitialize(IMvxViewModel viewModel)
        {
            try { await viewModel.Initialize().ConfigureAwait(false); }
            catch (Exception e) { MvxLog.Instance?.Error($"{viewModel.GetType().Name}.Initialize failed: {e}"); }
        }
    }

    public interface IMvxApplication
    {
        void Initialize();
    }

    public interface IMvxAppStart
    {
        void Start(object hint = null);
        Task StartAsync(object hint = null);
        bool IsStarted { get; }
    }

    public class MvxApplication : IMvxApplication
    {
        public virtual void Initialize() { }

        /// <summary>Registers an IMvxAppStart singleton that navigates to TViewModel.</summary>
        protected void RegisterAppStart<TViewModel>() where TViewModel : IMvxViewModel
            => Mvx.IoCProvider.RegisterSingleton<IMvxAppStart>(new MvxAppStart<TViewModel>());

        protected void RegisterAppStart(IMvxAppStart appStart) => Mvx.IoCProvider.RegisterSingleton(appStart);

        /// <summary>Creatable types of this application's assembly (see MvxTypeExtensions).</summary>
        protected IEnumerable<Type> CreatableTypes() => GetType().GetTypeInfo().Assembly.CreatableTypes();
        protected IEnumerable<Type> CreatableTypes(Assembly assembly) => assembly.CreatableTypes();
    }

    public class MvxAppStart<TViewModel> : IMvxAppStart where TViewModel : IMvxViewModel
    {
        int _isStarted;

        public bool IsStarted => _isStarted != 0;

        /// <summary>Starts without waiting (a failure is logged); use StartAsync to wait.</summary>
        public void Start(object hint = null)
            => StartAsync(hint).ContinueWith(t => MvxLog.Instance?.Error($"App start failed: {t.Exception}"), TaskContinuationOptions.OnlyOnFaulted);

        /// <summary>Navigates to TViewModel once; later calls do nothing.</summary>
        public virtual async Task StartAsync(object hint = null)
        {
            if (System.Threading.Interlocked.Exchange(ref _isStarted, 1) != 0) return;
            await Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate(typeof(TViewModel));
        }
    }
}
