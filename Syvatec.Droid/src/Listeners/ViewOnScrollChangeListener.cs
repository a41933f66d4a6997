/*
 * Forwards plain View scroll changes, with new and old X/Y offsets, to an optional delegate; it is
 * the View counterpart of OnScrollChangeListener.
 */
namespace Syvatec.Droid.Listeners
{
  using System;
  using Android.Views;

  public class ViewOnScrollChangeListener : Java.Lang.Object, View.IOnScrollChangeListener
  {
    public Action<View, int, int, int, int> OnScrollChangeAction;

    public void OnScrollChange(View v, int scrollX, int scrollY, int oldScrollX, int oldScrollY)
    {
      if (OnScrollChangeAction != null)
      {
        OnScrollChangeAction(v, scrollX, scrollY, oldScrollX, oldScrollY);
      }
    }
  }
}
