/*
 * Contract to save state into an IParcelable and restore it from one.
 */
using Android.OS;

namespace Syvatec.Droid.Interfaces
{
    public interface ISavedState
    {   
        // Save state
        IParcelable Save();

        // Restore state
        void Restore(IParcelable state);
    }
}
