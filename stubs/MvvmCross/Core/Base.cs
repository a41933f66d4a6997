// Replacement for MvvmCross written for this project: main-thread dispatch (the platform registers its own
// dispatcher; the default runs actions inline on the calling thread) and logging.
using System;
using System.Threading.Tasks;
using MvvmCross.Logging;

namespace MvvmCross.Base
{
    public interface IMvxMainThreadDispatcher
    {
        bool RequestMainThreadAction(Action action, bool maskExceptions = true);
        bool IsOnMainThread { get; }
    }

    public interface IMvxMainThreadAsyncDispatcher
    {
        Task ExecuteOnMainThreadAsync(Action action, bool maskExceptions = true);
        Task ExecuteOnMainThreadAsync(Func<Task> action, bool maskExceptions = true);
    }

    /// <summary>Base for dispatchers: a platform overrides <see cref="RequestMainThreadAction"/> (run or post the
    /// action on its UI thread) and <see cref="IsOnMainThread"/>. The returned tasks complete when the action
    /// (for Func&lt;Task&gt;, the task it returns) has finished; with maskExceptions an exception is logged
    /// and the task still completes, otherwise the task faults.</summary>
    public abstract class MvxMainThreadAsyncDispatcher : IMvxMainThreadDispatcher, IMvxMainThreadAsyncDispatcher
    {
        public abstract bool RequestMainThreadAction(Action action, bool maskExceptions = true);
        public abstract bool IsOnMainThread { get; }

        public Task ExecuteOnMainThreadAsync(Action action, bool maskExceptions = true)
            => ExecuteOnMainThreadAsync(() => { action(); return Task.CompletedTask; }, maskExceptions);

        public virtual Task ExecuteOnMainThreadAsync(Func<Task> action, bool maskExceptions = true)
        {
            var completion = new TaskCompletionSource<bool>();
            RequestMainThreadAction(async () =>
            {
                try
                {
                    await action();
                    completion.TrySetResult(true);
                }
                catch (Exception e)
                {
                    if (!maskExceptions) { completion.TrySetException(e); return; }
                    MvxLog.Instance?.Error($"Exception masked on the main thread: {e}");
                    completion.TrySetResult(false);
                }
            }, false);
            return completion.Task;
        }

        /// <summary>Runs an action, logging instead of throwing when maskExceptions is set.</summary>
        public static void ExceptionMaskedAction(Action action, bool maskExceptions)
        {
            try { action(); }
            catch (Exception e) when (maskExceptions)
            {
                MvxLog.Instance?.Error($"Exception masked on the main thread: {e}");
            }
        }
    }

    /// <summary>Default dispatcher: the calling thread counts as the main thread, actions run inline.</summary>
    public class MvxInlineMainThreadDispatcher : MvxMainThreadAsyncDispatcher
    {
        public override bool IsOnMainThread => true;

        public override bool RequestMainThreadAction(Action action, bool maskExceptions = true)
        {
            ExceptionMaskedAction(action, maskExceptions);
            return true;
        }
    }

    /// <summary>Gives access to the registered dispatcher; without one, actions run inline.</summary>
    public abstract class MvxMainThreadDispatchingObject
    {
        static readonly MvxInlineMainThreadDispatcher Inline = new MvxInlineMainThreadDispatcher();

        protected IMvxMainThreadAsyncDispatcher AsyncDispatcher
            => Mvx.IoCProvider.TryResolve(out IMvxMainThreadAsyncDispatcher dispatcher) ? dispatcher : Inline;

        protected Task InvokeOnMainThreadAsync(Action action, bool maskExceptions = true) => AsyncDispatcher.ExecuteOnMainThreadAsync(action, maskExceptions);
    }
}

namespace MvvmCross.Logging
{
    public enum MvxLogLevel { Trace, Debug, Info, Warn, Error, Fatal }

    public interface IMvxLog
    {
        void Log(MvxLogLevel level, string message, Exception exception = null);
    }

    public static class MvxLogExtensions
    {
        public static void Debug(this IMvxLog log, string message) => log.Log(MvxLogLevel.Debug, message);
        public static void Info(this IMvxLog log, string message) => log.Log(MvxLogLevel.Info, message);
        public static void Warn(this IMvxLog log, string message) => log.Log(MvxLogLevel.Warn, message);
        public static void Error(this IMvxLog log, string message) => log.Log(MvxLogLevel.Error, message);
        public static void Error(this IMvxLog log, Exception exception, string message) => log.Log(MvxLogLevel.Error, message, exception);
    }

    /// <summary>Default log: one line per entry on standard error.</summary>
    public class MvxConsoleLog : IMvxLog
    {
        public virtual void Log(MvxLogLevel level, string message, Exception exception = null)
            => Console.Error.WriteLine($"[{level}] {message}{(exception == null ? "" : " " + exception)}");
    }

    public static class MvxLog
    {
        /// <summary>The registered IMvxLog, or null when none is registered.</summary>
        public static IMvxLog Instance => Mvx.IoCProvider.TryResolve(out IMvxLog log) ? log : null;
    }
}
