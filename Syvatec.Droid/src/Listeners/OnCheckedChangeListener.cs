/*
 * Passes CompoundButton check changes, with the button and its new checked value, to an optional
 * delegate; with none set the change is ignored.
 */
namespace Syvatec.Droid.Listeners
{
  using System;
  using Android.Widget;

  public class OnCheckedChangeListener : Java.Lang.Object, CompoundButton.IOnCheckedChangeListener
  {
    public Action<CompoundButton, bool> OnCheckedChangeAction;

    public void OnCheckedChanged(CompoundButton buttonView, bool isChecked)
    {
      OnCheckedChangeAction?.Invoke(buttonView, isChecked);
    }
  }
}
