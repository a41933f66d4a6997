/*
 * Declares routine tracing: start a routine with a DebugItem type and a name, then log to it,
 * split it, end it or pause.
 */
namespace Syvatec.Core.Interfaces
{
    public interface IDebug
    {
        void StartRoutine(DebugItem.EDebugItemType type, string name);
        void LogRoutine(string message);
        void SplitRoutine();
        void EndRoutine();
        void Pause();
    }
}
