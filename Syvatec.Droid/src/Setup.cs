/*
 * Sets up MvvmCross for the Android app. It creates the App and copies the device locale into it,
 * and it adds support and MvvmCross widget assemblies so views can be found. It also registers
 * custom binding targets and named value converters. The last setup step registers the repository
 * and file-display singletons and gives the resolved logger to LogEx.
 */
using Android.Content;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Converters;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.IoC;
using MvvmCross.Localization;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.ViewModels;
using System.Collections.Generic;
using System.Reflection;
using Syvatec.Core;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Services.DataStore;
using Syvatec.Droid.Bindings;
using Syvatec.Droid.Utils;

namespace Syvatec.Droid
{
	public class Setup : MvxAppCompatSetup<App>
	{
		protected override IMvxApplication CreateApp()
		{
			var app = new App();
			// Java's Locale.toString gives a value such as "en_US" (language, underscore,
			// country).
			App.Language = Java.Util.Locale.Default.ToString();

			DrawIcon.SetTypeface(ApplicationContext, "fontawesome-webfont.ttf");

			return app;
		}

		protected override IDictionary<string, string> ViewNamespaceAbbreviations =>
			new Dictionary<string, string>()
			{
				{ "Mvx", "MvvmCross.Platforms.Android.Binding.Views" }
			};

		/// <summary>
		/// The base assembly list is copied and then extended, so layouts can resolve these support
		/// and MvvmCross widget types as well as the defaults.
		/// </summary>
		protected override IEnumerable<Assembly> AndroidViewAssemblies => new List<Assembly>(base.AndroidViewAssemblies)
		{
			typeof(Android.Support.Design.Widget.NavigationView).Assembly,
			typeof(Android.Support.Design.Widget.FloatingActionButton).Assembly,
			typeof(Android.Support.V7.Widget.Toolbar).Assembly,
			typeof(Android.Support.V4.Widget.DrawerLayout).Assembly,
			typeof(Android.Support.V4.View.ViewPager).Assembly,
			typeof(MvvmCross.Droid.Support.V7.RecyclerView.MvxRecyclerView).Assembly,
			typeof(MvvmCross.Platforms.Android.Binding.Views.MvxListView).Assembly,
		};

		/// <summary>
		/// The presenter receives the same extended assembly list used for view lookup.
		/// </summary>
		protected override IMvxAndroidViewPresenter CreateViewPresenter()
            => new  MvvmCross.Droid.Support.V7.AppCompat.MvxAppCompatViewPresenter(AndroidViewAssemblies);

		protected override void FillTargetFactories(MvvmCross.Binding.Bindings.Target.Construction.IMvxTargetBindingFactoryRegistry registry)
		{
			MvxAppCompatSetupHelper.FillTargetFactories(registry);

			ChatMessageLayoutIsFirstBinding.Register(registry);
			AutoCompleteTextViewBinding.Register(registry);
			MultiAutoCompleteTextViewBinding.Register(registry);
			SpinnerViewSelectedObjectBinding.Register(registry);
			TextViewTextColorBinding.Register(registry);
			TextViewImeActionBinding.Register(registry);
			WebViewHtmlBinding.Register(registry);

			base.FillTargetFactories(registry);
		}

		protected override void FillValueConverters(IMvxValueConverterRegistry registry)
		{
			base.FillValueConverters(registry);

			// These run after the base call, so AddOrOverwrite replaces any base converter that
			// has the same name.
			registry.AddOrOverwrite("Language", new MvxLanguageConverter());
			registry.AddOrOverwrite("Image", new Converters.ImageValueConverter());
			registry.AddOrOverwrite("IfEmpty", new Converters.IfEmptyValueConverter());
			registry.AddOrOverwrite("IfNotEmpty", new Converters.IfNotEmptyValueConverter());
			registry.AddOrOverwrite("Visibility", new Converters.VisibilityValueConverter());
		}

		protected override void InitializeLastChance()
		{
			new AlertDisplayer(this.ApplicationContext);

			// One repository instance, backed by the local path for "connection.sql", is shared by
			// everything that resolves IRepository.
			Mvx.RegisterSingleton<IRepository>(
				new Repository(
					FileAccessHelper.GetLocalFilePath("connection.sql")));

			Mvx.RegisterSingleton<IDisplayFile>(new DisplayFile());

			// Until this line runs, LogEx._log is null, so any earlier LogEx call throws
			// NullReferenceException.
			LogEx._log = Mvx.Resolve<MvvmCross.Logging.IMvxLog>();

			base.InitializeLastChance();
		}
	}
}
