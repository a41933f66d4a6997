/*
 * Declares the selected objects as an untyped object, plus a refresh that takes a reload flag.
 */
namespace Syvatec.Core.Interfaces
{
    public interface IRefreshSelectedObjects
    {
        void RefreshSelectedObjects(bool reload);
        object SelectedObjects { 
            get;
            set;
        }

    }
}
