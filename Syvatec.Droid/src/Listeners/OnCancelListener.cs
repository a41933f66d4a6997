/*
 * Bridges dialog cancellation to an optional delegate that receives the cancelled dialog; nothing
 * runs when it is unset.
 */
namespace Syvatec.Droid.Listeners
{
  using System;
  using Android.Content;

  public class OnCancelListener : Java.Lang.Object, IDialogInterfaceOnCancelListener
  {
    public Action<IDialogInterface> OnCancelAction;

    public void OnCancel(IDialogInterface dialog)
    {
      OnCancelAction?.Invoke(dialog);
    }
  }
}
