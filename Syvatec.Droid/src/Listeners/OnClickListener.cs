/*
 * Lets a click handler be supplied as a delegate; with no delegate set, a click does nothing.
 */
namespace Syvatec.Droid.Listeners
{
  using Android.Views;
  using System;

  public class OnClickListener : Java.Lang.Object, View.IOnClickListener
  {
    public Action<View> OnClickAction;

    public void OnClick(View view)
    {
      OnClickAction?.Invoke(view);
    }
  }
}
