/*
 * Shows Android alert dialogs and hides the soft keyboard whenever a shared IDisplayDialogSource,
 * resolved through MvvmCross, asks for it. The constructor subscribes two handlers to that source.
 * The alert handler builds an AlertDialog on the current top activity and writes the user's answer
 * back into the event arguments. Its task completes only when a button, list item or cancel
 * releases a semaphore, so a caller that awaits it can read Bool_Result or String_Result
 * afterwards.
 */
using System;
using Android.App;
using Android.Content;
using Android.Views.InputMethods;
using MvvmCross.Platforms.Android;
using Syvatec.Core;
using Syvatec.Core.Interfaces;
using Syvatec.Droid.Listeners;

namespace Syvatec.Droid.Utils
{
    public class AlertDisplayer
    {
        private readonly Context _applicationContext;

        public AlertDisplayer(Context applicationContext)
        {
            _applicationContext = applicationContext;

            // Each instance attaches its own pair of handlers, so two instances would each open a
            // dialog for one request.
            var service = MvvmCross.Mvx.Resolve<IDisplayDialogSource>();

            service.DisplayedAlert += Source_DisplayedAlert;
            service.HideSoftKeyboard += Source_HideSoftKeyboard;
        }

        private void Source_HideSoftKeyboard(object sender, EventArgs e)
        {
            // Relies on MainApplication.CurrentActivity having been set; the activities in this
            // document set it in OnCreate.
            Android.App.Activity currentActivity = MainApplication.CurrentActivity;
            InputMethodManager inputManager = currentActivity.GetSystemService(Context.InputMethodService) as InputMethodManager;
            // Nothing happens when the manager is unavailable or no view has focus, since there is
            // then no window token to hide from.
            if (inputManager != null && currentActivity.Window.CurrentFocus != null)
                inputManager.HideSoftInputFromWindow(currentActivity.Window.CurrentFocus.WindowToken, HideSoftInputFlags.None);
        }

        async System.Threading.Tasks.Task Source_DisplayedAlert(object sender, DisplayDialogArgs e)
        {
            // Uses MvvmCross's top activity rather than MainApplication.CurrentActivity, so the
            // dialog attaches to whichever activity is in front.
            var activity = MvvmCross.Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
            var builder = new AlertDialog.Builder(activity);

            // Starts at zero so WaitAsync below waits until a dialog callback calls Release.
            var semaphore = new System.Threading.SemaphoreSlim(0);

            switch (e.DialogType)
            {
                case DisplayDialogArgs.DisplayDialogType.ALERT:
                    if (!string.IsNullOrEmpty(e.Title))
                    {
                        builder.SetTitle(e.Title);
                    }
                    builder.SetMessage(e.Message);
                    builder.SetCancelable(true);
                    builder.SetNegativeButton(e.Cancel, new EventHandler<DialogClickEventArgs>(delegate (object my_sender, DialogClickEventArgs args)
                    {
                        semaphore.Release();
                    }));
                    // Cancelling, for example with the back button, which SetCancelable(true)
                    // allows, clicks no button, so this listener must also release or the await
                    // would never end.
                    builder.SetOnCancelListener(new OnCancelListener
                    {
                        OnCancelAction = (dialog) =>
                        {
                            semaphore.Release();
                        }
                    });
                    break;
                // Accept writes true, while cancel or dismissal writes false, so Bool_Result is
                // set on every path before the task completes.
                case DisplayDialogArgs.DisplayDialogType.YES_NO:
                    if (!string.IsNullOrEmpty(e.Title))
                    {
                        builder.SetTitle(e.Title);
                    }
                    builder.SetMessage(e.Message);
                    builder.SetCancelable(true);
                    builder.SetPositiveButton(e.Accept, new EventHandler<DialogClickEventArgs>(delegate (object my_sender, DialogClickEventArgs args)
                    {
                        e.Bool_Result = true;
                        semaphore.Release();
                    }));
                    builder.SetNegativeButton(e.Cancel, new EventHandler<DialogClickEventArgs>(delegate (object my_sender, DialogClickEventArgs args)
                    {
                        e.Bool_Result = false;
                        semaphore.Release();
                    }));
                    builder.SetOnCancelListener(new OnCancelListener
                    {
                        OnCancelAction = (dialog) =>
                        {
                            e.Bool_Result = false;
                            semaphore.Release();
                        }
                    });
                    break;
                case DisplayDialogArgs.DisplayDialogType.CHOICE:
                    // Unlike the other two types, the title is set even when it is empty.
                    builder.SetTitle(e.Title);
                    builder.SetItems(e.Buttons, new EventHandler<DialogClickEventArgs>(delegate (object my_sender, DialogClickEventArgs args)
                    {
                        // Which is the index of the tapped item, so tapping the second entry of {
                        // "A", "B" } gives String_Result "B".
                        e.String_Result = e.Buttons[args.Which];
                        semaphore.Release();
                    }));
                    builder.SetNegativeButton(e.Cancel, new EventHandler<DialogClickEventArgs>(delegate (object my_sender, DialogClickEventArgs args)
                    {
                        e.String_Result = e.Cancel;
                        semaphore.Release();
                    }));
                    builder.SetOnCancelListener(new OnCancelListener
                    {
                        OnCancelAction = (dialog) =>
                        {
                            // A cancelled choice reports the cancel text, the same as pressing the
                            // cancel button.
                            e.String_Result = e.Cancel;
                            semaphore.Release();
                        }
                    });
                    break;
            }
            // Show returns at once; the await below keeps the handler's task pending until the
            // user answers.
            builder.Show();
            await semaphore.WaitAsync();
            return;
        }
    }
}
