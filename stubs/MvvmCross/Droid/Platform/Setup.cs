// Replacement for MvvmCross written for this project: the Android application and setup (start-up sequence
// with value converters, target bindings and view presenter) run once per process.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Runtime;
using MvvmCross.Base;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Converters;
using MvvmCross.Core;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Logging;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Platforms.Android.Core
{
    /// <summary>Base Android setup: the UI-thread dispatcher, Android globals, and after the app's Initialize
    /// the binding registries (FillValueConverters, FillTargetFactories); the presenter is CreateViewPresenter().</summary>
    public abstract class MvxAndroidSetup : MvxSetup, IMvxAndroidGlobals
    {
        /// <summary>
        /// Android start-up built on the platform-neutral setup. MvxAndroidSetupSingleton creates
        /// one setup per process, from the first type an application object registered or else the
        /// first concrete MvxAndroidSetup subclass in the context's assembly. It sets
        /// ApplicationContext before Initialize, because InitializePrimary builds the asset
        /// resource loader from it. If Initialize throws, the instance is cleared so a later call
        /// starts over. After the app's own Initialize, the layout abbreviations are configured and
        /// both binding registries are filled and registered in the container. The asset loader
        /// returns null when opening the file throws Java.IO.FileNotFoundException.
        /// </summary>
        public Context ApplicationContext { get; internal set; }

        /// <summary>Layout element prefixes: "Mvx.MvxListView" names MvvmCross.Platforms.Android.Binding.Views.MvxListView.</summary>
        protected virtual IDictionary<string, string> ViewNamespaceAbbreviations
            => new Dictionary<string, string> { { "Mvx", "MvvmCross.Platforms.Android.Binding.Views" } };

        /// <summary>Assemblies searched for layout element types and for the presenter's views.</summary>
        protected virtual IEnumerable<Assembly> AndroidViewAssemblies
            => new[] { typeof(global::Android.Views.View).Assembly, typeof(MvxAndroidSetup).Assembly, GetType().Assembly };

        /// <summary>Assemblies scanned for "...ValueConverter" classes.</summary>
        protected virtual IEnumerable<Assembly> ValueConverterAssemblies => new[] { GetType().Assembly };

        protected override IMvxMainThreadAsyncDispatcher CreateMainThreadDispatcher() => new MvxAndroidMainThreadDispatcher();

        public override void InitializePrimary()
        {
            base.InitializePrimary();
            Mvx.IoCProvider.RegisterSingleton<IMvxAndroidGlobals>(this);
            Mvx.IoCProvider.RegisterSingleton<IMvxAndroidCurrentTopActivity>(MvxAndroidActivityTracker.Instance);
            MvxBindingThreading.RunOnUi = MvxAndroidMainThreadDispatcher.RunOnUi;
            Mvx.IoCProvider.RegisterSingleton<MvvmCross.Plugin.ResourceLoader.IMvxResourceLoader>(new MvxAndroidAssetResourceLoader(ApplicationContext));
        }

        protected override void InitializeApp(IMvxApplication app)
        {
            base.InitializeApp(app);
            MvvmCross.Platforms.Android.Binding.BindingContext.MvxBindingLayoutInflaterFactory.Configure(ViewNamespaceAbbreviations);
            FillValueConverters(MvxBindingRegistries.ValueConverters);
            FillTargetFactories(MvxBindingRegistries.TargetFactories);
            Mvx.IoCProvider.RegisterSingleton<IMvxValueConverterLookup>(MvxBindingRegistries.ValueConverters);
            Mvx.IoCProvider.RegisterSingleton<IMvxTargetBindingFactoryRegistry>(MvxBindingRegistries.TargetFactories);
        }

        protected override IMvxAndroidViewPresenter CreateViewPresenter() => new MvxAppCompatViewPresenter(AndroidViewAssemblies);

        protected virtual void FillValueConverters(IMvxValueConverterRegistry registry)
        {
            MvxAndroidBindingBuilder.FillValueConverters(registry);
            if (registry is MvxValueConverterRegistry r) r.Fill(ValueConverterAssemblies);
        }

        protected virtual void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry) => MvxAndroidBindingBuilder.FillTargetFactories(registry);
    }

    /// <summary>The ResourceLoader plugin on Android: resources are the app's assets (e.g. Text/AddViewModel.json).</summary>
    public class MvxAndroidAssetResourceLoader : MvvmCross.Plugin.ResourceLoader.IMvxResourceLoader
    {
        readonly Context _context;
        public MvxAndroidAssetResourceLoader(Context context) { _context = context; }
        public string GetTextResource(string resourcePath)
        {
            try { using var reader = new System.IO.StreamReader(_context.Assets.Open(resourcePath)); return reader.ReadToEnd(); }
            catch (Java.IO.FileNotFoundException) { return null; }
        }
    }

    /// <summary>Creates the setup (the type the application registered, else the app assembly's MvxAndroidSetup
    /// subclass) and runs it once.</summary>
    public static class MvxAndroidSetupSingleton
    {
        static readonly object _lock = new object();
        static Type _setupType;
        static MvxAndroidSetup _setup;

        public static void RegisterSetupType(Type setupType) { lock (_lock) _setupType ??= setupType; }

        public static MvxAndroidSetup Instance => _setup;

        public static void EnsureInitialized(Context context)
        {
            lock (_lock)
            {
                if (_setup != null) return;
                var type = _setupType ?? context.GetType().Assembly.GetTypes()
                    .FirstOrDefault(t => typeof(MvxAndroidSetup).IsAssignableFrom(t) && !t.IsAbstract)
                    ?? throw new InvalidOperationException("No MvxAndroidSetup found for " + context.GetType().Assembly.GetName().Name);
                var setup = (MvxAndroidSetup)Activator.CreateInstance(type);
                setup.ApplicationContext = context.ApplicationContext ?? context;
                _setup = setup;
                try { setup.Initialize(); }
                catch { _setup = null; throw; }
            }
        }
    }
}

namespace MvvmCross.Droid.Support.V7.AppCompat
{
    using MvvmCross.Platforms.Android.Core;

    public class MvxAppCompatSetup<TApplication> : MvxAndroidSetup where TApplication : class, IMvxApplication, new()
    {
        protected override IMvxApplication CreateApp() => Mvx.IoCProvider.IoCConstruct<TApplication>();

        protected override IEnumerable<Assembly> AndroidViewAssemblies
            => base.AndroidViewAssemblies.Concat(new[] { typeof(global::Android.Support.V7.App.AppCompatActivity).Assembly }).Distinct();

        protected override IMvxAndroidViewPresenter CreateViewPresenter() => new MvxAppCompatViewPresenter(AndroidViewAssemblies);
    }

    public static class MvxAppCompatSetupHelper
    {
        /// <summary>The Android target bindings the AppCompat views use (Text, Visible, Hidden, Visibility, Click, LongClick).</summary>
        public static void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry) => MvxAndroidBindingBuilder.FillTargetFactories(registry);
    }

    /// <summary>The application object: registers the setup type, run by the first activity (the splash screen).</summary>
    public abstract class MvxAppCompatApplication<TMvxAndroidSetup, TApplication> : Application
        where TMvxAndroidSetup : MvxAppCompatSetup<TApplication>, new()
        where TApplication : class, IMvxApplication, new()
    {
        protected MvxAppCompatApplication() { MvxAndroidSetupSingleton.RegisterSetupType(typeof(TMvxAndroidSetup)); }

        protected MvxAppCompatApplication(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            MvxAndroidSetupSingleton.RegisterSetupType(typeof(TMvxAndroidSetup));
        }
    }
}
