/*
 * Declares three parameterless calls for a data-bound list: notify of changes, refresh and clear.
 */
namespace Syvatec.Core.Interfaces
{
    public interface INotifyDataSetChanged
    {
        void NotifyDataSetChanged();
        void Refresh();
        void Clear();
    }
}
