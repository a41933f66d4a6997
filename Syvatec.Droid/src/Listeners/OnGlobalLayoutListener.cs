/*
 * Runs an optional delegate each time the view tree reports a global layout pass.
 */
namespace Syvatec.Droid.Listeners
{
  using System;
  using Android.Views;

  public class OnGlobalLayoutListener : Java.Lang.Object, ViewTreeObserver.IOnGlobalLayoutListener
  {
    public Action OnGlobalLayoutAction;

    public void OnGlobalLayout()
    {
      OnGlobalLayoutAction?.Invoke();
    }
  }
}
