// Replacement for MvvmCross written for this project: Android globals (application context, current top
// activity), the main-thread dispatcher posting onto the UI Looper, and small helpers the app derives from.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using MvvmCross.Base;
using MvvmCross.ViewModels;

namespace MvvmCross.Platforms.Android
{
    public interface IMvxAndroidGlobals
    {
        Context ApplicationContext { get; }
    }

    public interface IMvxAndroidCurrentTopActivity
    {
        Activity Activity { get; }
    }

    /// <summary>Live MvvmCross activities, most recent last; the top one is the last created or resumed.</summary>
    public class MvxAndroidActivityTracker : IMvxAndroidCurrentTopActivity
    {
        public static MvxAndroidActivityTracker Instance { get; } = new MvxAndroidActivityTracker();
        readonly List<Activity> _activities = new List<Activity>();

        public Activity Activity { get { lock (_activities) return _activities.LastOrDefault(); } }

        public IList<Activity> Activities { get { lock (_activities) return _activities.ToList(); } }

        public void OnCreatedOrResumed(Activity activity)
        {
            lock (_activities) { _activities.Remove(activity); _activities.Add(activity); }
        }

        public void OnDestroyed(Activity activity)
        {
            lock (_activities) _activities.Remove(activity);
        }
    }

    /// <summary>Runs actions on the stand-in's UI Looper thread: inline when already there, else posted.</summary>
    public class MvxAndroidMainThreadDispatcher : MvxMainThreadAsyncDispatcher
    {
        public override bool IsOnMainThread => Looper.MainLooper.IsCurrentThread;

        public override bool RequestMainThreadAction(Action action, bool maskExceptions = true)
        {
            if (IsOnMainThread) ExceptionMaskedAction(action, maskExceptions);
            else Looper.MainLooper.Post(() => ExceptionMaskedAction(action, maskExceptions));
            return true;
        }

        /// <summary>Runs on the UI thread, inline when already on it.</summary>
        public static void RunOnUi(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread) action();
            else Looper.MainLooper.Post(action);
        }
    }

    /// <summary>Base for helpers that start activities from outside a view.</summary>
    public class MvxAndroidTask
    {
        protected Context ApplicationContext => Mvx.IoCProvider.Resolve<IMvxAndroidGlobals>().ApplicationContext;

        protected void StartActivity(Intent intent)
        {
            var activity = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
            if (activity != null) activity.StartActivity(intent);
            else ApplicationContext.StartActivity(intent.AddFlags(ActivityFlags.NewTask));
        }
    }

    /// <summary>View models waiting for the activity an intent starts: the presenter puts the view model here and
    /// its key in the intent; the activity takes it in OnCreate.</summary>
    public static class MvxAndroidViewModelCache
    {
        public const string ExtraKey = "MvxLaunchData";
        static readonly Dictionary<string, IMvxViewModel> _pending = new Dictionary<string, IMvxViewModel>();
        static int _next;

        public static string Store(IMvxViewModel viewModel)
        {
            lock (_pending)
            {
                var key = (++_next).ToString();
                _pending[key] = viewModel;
                return key;
            }
        }

        public static IMvxViewModel Take(string key)
        {
            if (key == null) return null;
            lock (_pending)
            {
                _pending.TryGetValue(key, out var vm);
                _pending.Remove(key);
                return vm;
            }
        }
    }
}

namespace MvvmCross.Platforms.Android.Views.Base
{
    public enum MvxIntentRequestCode
    {
        PickFromFile = 30001,
        PickFromCamera = 30002
    }
}
