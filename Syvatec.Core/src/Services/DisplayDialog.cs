using System;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Base;
using Syvatec.Core.Interfaces;

namespace Syvatec.Core.Services
{
    /// <summary>
    /// Turns dialog requests of shared code into DisplayedAlert events for the platform, raised on
    /// the main thread; each request ends when the platform handler's Task ends, and its answer is
    /// read from the arguments. Without a handler an alert ends at once, a question answers false
    /// and a choice answers cancel.
    /// </summary>
    public class DisplayDialog : IDisplayDialog, IDisplayDialogSource
    {
        public event AsyncDisplayEventHandler DisplayedAlert;
        public event EventHandler HideSoftKeyboard;

        public void HideSoftKey(object context)
        {
            Mvx.Resolve<IMvxMainThreadAsyncDispatcher>().ExecuteOnMainThreadAsync(() => HideSoftKeyboard?.Invoke(context, EventArgs.Empty));
        }

        public Task DisplayAlert(string title, string message, string cancel)
        {
            return Show(new DisplayDialogArgs() { DialogType = DisplayDialogArgs.DisplayDialogType.ALERT, Title = title, Message = message, Cancel = cancel });
        }

        public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            var args = new DisplayDialogArgs() { DialogType = DisplayDialogArgs.DisplayDialogType.YES_NO, Title = title, Message = message, Accept = accept, Cancel = cancel };
            await Show(args);
            return args.Bool_Result;
        }

        public async Task<string> DisplayActionSheet(string title, string cancel, string[] buttons)
        {
            var args = new DisplayDialogArgs() { DialogType = DisplayDialogArgs.DisplayDialogType.CHOICE, Title = title, Cancel = cancel, Buttons = buttons, String_Result = cancel };
            await Show(args);
            return args.String_Result;
        }

        /// <summary>
        /// Only the start of each handler runs on the main thread; its Task is awaited here, so the
        /// main thread stays free to take the user's answer.
        /// </summary>
        private async Task Show(DisplayDialogArgs args)
        {
            var handlers = DisplayedAlert?.GetInvocationList().Cast<AsyncDisplayEventHandler>().ToList();
            if (handlers == null)
                return;
            Task[] shown = null;
            await Mvx.Resolve<IMvxMainThreadAsyncDispatcher>().ExecuteOnMainThreadAsync(() =>
            {
                shown = handlers.Select(handler => handler(this, args)).ToArray();
            });
            await Task.WhenAll(shown ?? new Task[0]);
        }
    }
}
