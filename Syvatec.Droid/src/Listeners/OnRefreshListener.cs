/*
 * Relays SwipeRefreshLayout pull-to-refresh requests to an optional parameterless delegate; when
 * it is unset, the gesture runs nothing here.
 */
namespace Syvatec.Droid.Listeners
{
  using System;
  using Android.Support.V4.Widget;

  public class OnRefreshListener : Java.Lang.Object, SwipeRefreshLayout.IOnRefreshListener
  {
    public Action OnRefreshListenerAction;

    public void OnRefresh()
    {
      OnRefreshListenerAction?.Invoke();
    }
  }
}
