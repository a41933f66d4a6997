/*
 * One delegate serves dismiss events from both PopupWindow and AutoCompleteTextView, since both
 * interfaces share this parameterless OnDismiss.
 */
namespace Syvatec.Droid.Listeners
{
  using System;
  using Android.Widget;

  public class OnDismissListener : Java.Lang.Object, PopupWindow.IOnDismissListener, AutoCompleteTextView.IOnDismissListener
  {
    public Action OnDismissAction;

    public void OnDismiss()
    {
      OnDismissAction?.Invoke();
    }

  }
}
