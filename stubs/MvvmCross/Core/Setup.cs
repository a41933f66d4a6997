// Replacement for MvvmCross written for this project: the platform-neutral start-up sequence. A platform
// setup derives from it and overrides the Create*/Initialize* steps it needs.
using MvvmCross.Base;
using MvvmCross.IoC;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Core
{
    /// <summary>Initialize() = InitializePrimary() (new container, dispatcher, log) then InitializeSecondary()
    /// (messenger, view-model loader, presenter, navigation, app: CreateApp + app.Initialize(), InitializeLastChance).</summary>
    public abstract class MvxSetup
    {
        public IMvxApplication Application { get; private set; }

        public virtual void Initialize()
        {
            InitializePrimary();
            InitializeSecondary();
        }

        public virtual void InitializePrimary()
        {
            var ioc = InitializeIoC();
            var dispatcher = CreateMainThreadDispatcher();
            ioc.RegisterSingleton<IMvxMainThreadAsyncDispatcher>(dispatcher);
            if (dispatcher is IMvxMainThreadDispatcher syncDispatcher) ioc.RegisterSingleton(syncDispatcher);
            ioc.RegisterSingleton(CreateLog());
        }

        public virtual void InitializeSecondary()
        {
            var ioc = Mvx.IoCProvider;
            ioc.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
            ioc.RegisterSingleton(CreateViewModelLoader());
            var presenter = CreateViewPresenter();
            if (presenter != null) ioc.RegisterSingleton(presenter);
            ioc.RegisterSingleton<IMvxNavigationService>(new MvxNavigationService(null, null));
            Application = CreateApp();
            ioc.RegisterSingleton(Application);
            InitializeApp(Application);
            InitializeLastChance();
        }

        /// <summary>Creates a new container and makes it current.</summary>
        protected virtual IMvxIoCProvider InitializeIoC() => MvxIoCProvider.Initialize();
        protected virtual IMvxMainThreadAsyncDispatcher CreateMainThreadDispatcher() => new MvxInlineMainThreadDispatcher();
        protected virtual IMvxLog CreateLog() => new MvxConsoleLog();
        protected virtual IMvxViewModelLoader CreateViewModelLoader() => new MvxDefaultViewModelLoader();
        /// <summary>null: nothing is shown (navigation still builds view models).</summary>
        protected virtual IMvxViewPresenter CreateViewPresenter() => null;
        protected abstract IMvxApplication CreateApp();
        protected virtual void InitializeApp(IMvxApplication app) => app.Initialize();
        protected virtual void InitializeLastChance() { }
    }
}
