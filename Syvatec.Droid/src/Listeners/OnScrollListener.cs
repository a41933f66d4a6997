/*
 * Routes AbsListView scroll and scroll-state callbacks to two independent optional delegates, each
 * skipped when null. Unlike EndlessScrollListener, it adds no paging or view handling of its own.
 */
namespace Syvatec.Droid.Listeners
{
  using System;
  using Android.Widget;

  public class OnScrollListener : Java.Lang.Object, AbsListView.IOnScrollListener
  {
    public Action<AbsListView, int, int, int> OnScrollAction;
    public Action<AbsListView, ScrollState> OnScrollStateChangedAction;

    public void OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount)
    {
      if (OnScrollAction != null)
      {
        OnScrollAction(view, firstVisibleItem, visibleItemCount, totalItemCount);
      }
    }

    public void OnScrollStateChanged(AbsListView view, ScrollState scrollState)
    {
      if (OnScrollStateChangedAction != null)
      {
        OnScrollStateChangedAction(view, scrollState);
      }
    }
  }
}
