/*
 * Forwards pre-draw callbacks to a delegate, returning false when none is set, which cancels the
 * pending drawing pass.
 */
namespace Syvatec.Droid.Listeners
{
  using System;
  using Android.Views;

  public class OnPreDrawListener : Java.Lang.Object, ViewTreeObserver.IOnPreDrawListener
  {
    public Func<bool> OnPreDrawAction;

    public bool OnPreDraw()
    {
      if (OnPreDrawAction == null)
      {
        return false;
      }

      return OnPreDrawAction();
    }
  }
}
