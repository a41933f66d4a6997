/*
 * Tracks the middle visible row of a list as it scrolls. Each time that row crosses a page
 * boundary, it asks the consumer on a background task to load one page and free another, keeping a
 * window of pages around the current position. Paging runs only when both OnLoadMoreAction and
 * OnFreeMoreAction are set. With an owner, scroll-state changes also pause it, toggle its floating
 * action button and refresh the list once scrolling stops; without one, a touch scroll hides the
 * keyboard.
 */
using Android.OS;
using System;
using System.Threading.Tasks;

namespace Syvatec.Droid.Listeners
{
  using Android.Widget;
  using Android.Views;
  using Adapter;

  public class EndlessScrollListener : Java.Lang.Object, AbsListView.IOnScrollListener
  {
    private int PageSize => _pagesize;
    private int _pagesize = 100;
    /// <summary>
    /// Start of the current page window; crossings are tested against index + PageSize going down
    /// the list and against index going up.
    /// </summary>
    int index;
    int previousMiddle;
    SwipeDismissListViewTouchListener _owner;

    public Action<AbsListView, int, int, int> OnScrollAction;
    public Action<AbsListView, ScrollState> OnScrollStateChangedAction;

    public Action<int, int, int, Action> OnLoadMoreAction;
    public Action<int, int> OnFreeMoreAction;

    public EndlessScrollListener(SyvatecActivity activity, int pagesize)
    {
      _pagesize = pagesize;
    }

    public EndlessScrollListener(SwipeDismissListViewTouchListener owner, int visibleThreshold)
    {
      _owner = owner;
    }

    public int Index
    {
      get
      {
        return index;
      }

      set
      {
        index = value;
        // Resetting to zero also clears previousMiddle, so a middle left over from earlier
        // scrolling cannot trigger a crossing.
        if (value == 0)
        {
          previousMiddle = 0;
        }
      }
    }

    public void OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount)
    {
      if (OnLoadMoreAction != null && OnFreeMoreAction != null)
      {
        int middle = firstVisibleItem + visibleItemCount / 2;

        int upboundry = (index + PageSize);

        // Downward crossing, e.g. PageSize 100 and index 100 with middle moving from 195 to 205:
        // load starts at 300, rows from 0 are freed, and index becomes 200.
        if (previousMiddle <= upboundry && middle > upboundry)
        {
          var start_load = upboundry + PageSize;
          var free = index > 0;
          var start_free = index - PageSize;

          index += PageSize;

          Task.Run(() =>
          {
            // The free happens only when the consumer calls this completion callback after its
            // load.
            OnLoadMoreAction(start_load, PageSize, totalItemCount, () =>
            {
              if (free)
              {
                OnFreeMoreAction(start_free, PageSize);
              }
            });

          });
        }

        // Reads index after any increment above, so both checks use the updated window.
        var downboundry = index;

        if (previousMiddle >= downboundry && middle < downboundry)
        {
          // Upward crossing, e.g. index 200 with middle moving from 205 to 195: load from 0, free
          // from 300, index becomes 100; at index 100 nothing loads because 100 is not above
          // PageSize.
          var start_load = index - PageSize - PageSize;
          var load = index > PageSize;
          var start_free = upboundry;
          index -= PageSize;

          Task.Run(() =>
          {
            if (load)
            {
              OnLoadMoreAction(start_load, PageSize, totalItemCount, () =>
              {
                OnFreeMoreAction(start_free, PageSize);
              });
            }
            else
            {
              OnFreeMoreAction(start_free, PageSize);
            }
          });
        }

        // Saved on every call, so each boundary fires once per crossing and not on every scroll
        // event.
        previousMiddle = middle;
      }

      if (OnScrollAction != null)
      {
        OnScrollAction(view, firstVisibleItem, visibleItemCount, totalItemCount);
      }
    }

    public void OnScrollStateChanged(AbsListView view, ScrollState scrollState)
    {
      if (_owner != null)
      {
        // The owner stays paused only while the finger drives the scroll.
        _owner.Paused = (scrollState == ScrollState.TouchScroll);

        if (scrollState == ScrollState.Idle)
        {
          var x = view as ListViewEx;

          // A pending adapter refresh is applied once, when scrolling settles, and its flag is
          // cleared first.
          if (x != null && (x.Adapter as ListAdapterEx).Refresh)
          {
            (x.Adapter as ListAdapterEx).Refresh = false;

            x.InvalidateViews();
          }

          if (_owner.LastState != ViewStates.Visible)
          {
            _owner.SetFloatingActionButtonVisibility(ViewStates.Visible);
          }
        }
        else if (_owner.LastState == ViewStates.Visible)
        {
          _owner.SetFloatingActionButtonVisibility(ViewStates.Invisible);
        }
      }
      else if (scrollState == ScrollState.TouchScroll && SyvatecActivity.Activity != null)
      {
        SyvatecActivity.Activity.CurrentDynamicFragment.HideKeyboard();
      }

      if (OnScrollStateChangedAction != null)
      {
        OnScrollStateChangedAction(view, scrollState);
      }
    }
  }
}
