/*
 * Hands touch events to a delegate whose result marks the event consumed; with none set it returns
 * false, leaving the touch unhandled.
 */
namespace Syvatec.Droid.Listeners
{
  using Android.Views;
  using System;

  public class OnTouchListener : Java.Lang.Object, View.IOnTouchListener
  {
    public Func<View, MotionEvent, bool> OnTouchAction;

    public bool OnTouch(View view, MotionEvent e)
    {
      if (OnTouchAction == null)
      {
        return false;
      }

      return OnTouchAction(view, e);
    }
  }
}
