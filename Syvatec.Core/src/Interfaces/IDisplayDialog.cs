/*
 * Declares platform dialog calls: hide the soft keyboard for a context, show alerts with one or
 * two buttons, and show an action sheet that returns a string.
 */
using System.Threading.Tasks;


namespace Syvatec.Core.Interfaces
{
    public interface IDisplayDialog
    {
        void HideSoftKey(object context);
        Task DisplayAlert(string title, string message, string cancel);
        /// <summary>
        /// The two-button overload returns a bool, unlike the one-button form above with the same
        /// name.
        /// </summary>
        Task<bool> DisplayAlert(string title, string message, string accept, string cancel);
        Task<string> DisplayActionSheet(string title, string cancel, string[] buttons);
    }
}
