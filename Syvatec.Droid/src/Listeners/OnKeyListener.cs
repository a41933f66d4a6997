/*
 * Adapts key events to a delegate; with no delegate set it returns false, so the key is reported
 * as not handled.
 */
namespace Syvatec.Droid.Listeners
{
  using Android.Runtime;
  using Android.Views;
  using System;

  public class OnKeyListener : Java.Lang.Object, View.IOnKeyListener
  {
    public Func<View, Keycode, KeyEvent, bool> OnKeyAction;

    public bool OnKey(View view, [GeneratedEnum] Keycode keyCode, KeyEvent e)
    {
      if (OnKeyAction == null)
      {
        return false;
      }

      return OnKeyAction(view, keyCode, e);
    }
  }
}
