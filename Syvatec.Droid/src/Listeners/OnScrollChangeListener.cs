/*
 * Forwards NestedScrollView scroll changes, new and old offsets, to a delegate typed on View, so
 * the handler shape matches ViewOnScrollChangeListener.
 */
namespace Syvatec.Droid.Listeners
{
  using System;
  using Android.Support.V4.Widget;
  using Android.Views;

  public class OnScrollChangeListener: Java.Lang.Object, NestedScrollView.IOnScrollChangeListener
  {
    public Action<View, int, int, int, int> OnScrollChangeAction;

    public void OnScrollChange(NestedScrollView v, int scrollX, int scrollY, int oldScrollX, int oldScrollY)
    {
      if (OnScrollChangeAction != null)
      {
        OnScrollChangeAction(v, scrollX, scrollY, oldScrollX, oldScrollY);
      }
    }
  }
}
