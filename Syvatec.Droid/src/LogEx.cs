/*
 * Static helpers pass error and debug messages to one shared MvvmCross log, which must be assigned
 * before any call.
 */
using MvvmCross.Logging;

namespace Syvatec.Droid
{
    public static class LogEx
    {
        public static IMvxLog _log { get; set; }

        public static void Error(string message)
        {
            _log.Error(message);
        }

        public static void Debug(string message)
        {
			_log.Debug(message);
        }
    }
}
