/*
 * Application object that starts MvvmCross with Setup and Core.App, tracks the foreground activity
 * and records crashes. OnCreate reads the package version name, registers this class for activity
 * lifecycle callbacks, turns on StrictMode activity-leak logging and hooks the unhandled-exception
 * event. OnTerminate removes the hook and the callbacks. The created, started and resumed
 * callbacks pass each activity to CrossCurrentActivity, while the static CurrentActivity field is
 * set by MainActivity itself. Static form component instances and settings are shared across the
 * whole process.
 */
using System;

using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;

using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Platforms.Android.Core;
using MvvmCross.Logging;
using Syvatec.Core;

using MvvmCross;

using Syvatec.Core.Rest;
using Android.Support.V4.Widget;
using Plugin.CurrentActivity;
using Android.Content.Res;
using Syvatec.Droid.Utils;
using System.IO;

namespace Syvatec.Droid
{
	[Application]
	public class MainApplication : 
	MvxAppCompatApplication<Setup, Core.App>, Application.IActivityLifecycleCallbacks
	{
		/// <summary>
		/// Set by MainActivity in OnCreate and OnResume. GetSize reads it, so it must not be called
		/// before that activity is created.
		/// </summary>
		public static Activity CurrentActivity;
		/// <summary>
		/// One shared instance of each form component type, created when this class is first used
		/// and held for the life of the process.
		/// </summary>
		public static Syvatec.Droid.Components.vbForm _Form = new Syvatec.Droid.Components.vbForm();
		public static Syvatec.Droid.Components.vbPanel _Panel = new Syvatec.Droid.Components.vbPanel();
		public static Syvatec.Droid.Components.vbDate _Date = new Syvatec.Droid.Components.vbDate();
		public static Syvatec.Droid.Components.vbDateTime _DateTime = new Syvatec.Droid.Components.vbDateTime();
		public static Syvatec.Droid.Components.vbTime _Time = new Syvatec.Droid.Components.vbTime();
		public static Syvatec.Droid.Components.vbNumber _Number = new Syvatec.Droid.Components.vbNumber();
		public static Syvatec.Droid.Components.vbAutocomplete _Autocomplete = new Syvatec.Droid.Components.vbAutocomplete();
		public static Syvatec.Droid.Components.vbMultiAutocomplete _MultiAutocomplete = new Syvatec.Droid.Components.vbMultiAutocomplete();
		public static Syvatec.Droid.Components.vbCombo _Combo = new Syvatec.Droid.Components.vbCombo();
		public static Syvatec.Droid.Components.vbEnumerated _Enumerated = new Syvatec.Droid.Components.vbEnumerated();
		public static Syvatec.Droid.Components.vbTextArea _TextArea = new Syvatec.Droid.Components.vbTextArea();
		public static Syvatec.Droid.Components.vbText _Text = new Syvatec.Droid.Components.vbText();
		public static Syvatec.Droid.Components.vbViewList _ViewList = new Syvatec.Droid.Components.vbViewList();
		public static Syvatec.Droid.Components.vbCheckedViewList _CheckedViewList = new Syvatec.Droid.Components.vbCheckedViewList();
		public static Syvatec.Droid.Components.vbSwitch _Switch = new Syvatec.Droid.Components.vbSwitch();
		public static Syvatec.Droid.Components.vbSwitchSelector _SwitchSelector = new Syvatec.Droid.Components.vbSwitchSelector();
		public static Syvatec.Droid.Components.vbComboViewList _ComboViewList = new Syvatec.Droid.Components.vbComboViewList();
		public static Syvatec.Droid.Components.vbAttachment _Attachment = new Syvatec.Droid.Components.vbAttachment();
		/// <summary>
		/// Filled from the package's version name in OnCreate. It is empty until then.
		/// </summary>
		public static string AppVersion = string.Empty;
		/// <summary>
		/// Name of the file in the personal folder that LogUnhandledException writes each crash
		/// report to.
		/// </summary>
		public static string ErrorFileName = "CrashReport.log";

		#region ctor

		public static void GetSize(Point screen_size)
		{
			// Writes the default display's size in pixels into screen_size.
			CurrentActivity.WindowManager.DefaultDisplay.GetSize(screen_size);
		}
		#endregion

		/// <summary>
		/// Constructor Xamarin.Android uses to create the managed peer when Java creates the
		/// Application.
		/// </summary>
		public MainApplication(IntPtr handle, JniHandleOwnership transer)
			:base(handle, transer)
		{}

		public override void OnCreate()
		{
			base.OnCreate();
			AppVersion = PackageManager.GetPackageInfo (PackageName, 0).VersionName;
			RegisterActivityLifecycleCallbacks (this);
			//A great way to catch ANR conditions is to use Strict Mode
			//https://docs.microsoft.com/en-us/xamarin/android/app-fundamentals/debug-strict-mode
			//https://developer.android.com/reference/android/os/StrictMode
			StrictMode.SetVmPolicy (new StrictMode.VmPolicy.Builder ( ).DetectActivityLeaks ( ).PenaltyLog ( ).Build ( ));

			#region AndroidEnvironment
			Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironment_UnhandledExceptionRaiser;

			#endregion
		}

		private void AndroidEnvironment_UnhandledExceptionRaiser (object sender, Android.Runtime.RaiseThrowableEventArgs e)
		{
			// Writes the crash file first, then logs the event args through LogEx.
			LogUnhandledException (e.Exception);
			LogEx.Error (e.ToString());
		}
		private void LogUnhandledException (Exception exception)
		{
			try
			{
				//https://docs.microsoft.com/en-us/xamarin/cross-platform/deploy-test/crash-reporting
				var folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
				var filePath = System.IO.Path.Combine(folder, ErrorFileName);
				// WriteAllText replaces the file, so only the latest crash is kept. The text holds
				// "Time: " and the local time, then "Error: Unhandled Exception", then the
				// exception's full ToString.
				var errorMessage = string.Format ("Time: {0}\r\nError: Unhandled Exception\r\n{1}", DateTime.Now, exception.ToString());
				System.IO.File.WriteAllText (filePath, errorMessage);
				Android.Util.Log.Error ("Crash Report", errorMessage);
			} catch {
				// just suppress any error logging exceptions
			}
		}
			
		public override void OnTerminate()
		{
			Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser -= AndroidEnvironment_UnhandledExceptionRaiser;
			base.OnTerminate();
			UnregisterActivityLifecycleCallbacks (this);
		}

		#region Application Current Activity
		public void OnActivityCreated(Activity activity, Android.OS.Bundle savedInstanceState)
		{
			// Keeps the CrossCurrentActivity plugin pointed at the newest created, started or
			// resumed activity. The paused, stopped and destroyed callbacks do not clear it.
			CrossCurrentActivity.Current.Activity = activity;
		}

		public void OnActivityDestroyed(Activity activity)
		{
		}

		public void OnActivityPaused(Activity activity)
		{
		}

		public void OnActivityResumed(Activity activity)
		{
			CrossCurrentActivity.Current.Activity = activity;
		}

		public void OnActivitySaveInstanceState(Activity activity, Android.OS.Bundle outState)
		{
		}

		public void OnActivityStarted(Activity activity)
		{
			CrossCurrentActivity.Current.Activity = activity;
		}

		public void OnActivityStopped(Activity activity)
		{
		}
		#endregion
	}
}
