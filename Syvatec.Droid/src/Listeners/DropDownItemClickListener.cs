/*
 * Forwards an adapter view item click, with parent, clicked view, position and row id, to an
 * optional delegate; with none set the click is ignored.
 */
namespace Syvatec.Droid.Listeners
{
  using System;
  using Android.Views;
  using Android.Widget;

  public class DropDownItemClickListener : Java.Lang.Object, AdapterView.IOnItemClickListener
  {
    public Action<AdapterView, View, int, long> OnItemClickAction;

    public void OnItemClick(AdapterView parent, View view, int position, long id)
    {
      OnItemClickAction?.Invoke(parent, view, position, id);
    }
  }
}
