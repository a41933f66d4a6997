/*
 * Read-only access to the value a wrapper holds, typed as object.
 */
namespace Syvatec.Droid.Utils
{
    public interface IJavaWrapper
    {
        object Item { get; }
    }
}
