/*
 * Holds four optional delegates, one for each sheet stage: show requested, shown, hide requested
 * and hidden. Each method invokes only its matching delegate.
 */
namespace Syvatec.Droid.Listeners
{
  using System;

  public class MaterialSheetFabEventListener : Java.Lang.Object
  {
    public Action OnShowSheetAction;
    public Action OnSheetShownAction;
    public Action OnHideSheetAction;
    public Action OnSheetHiddenAction;

    public void OnShowSheet()
    {
      OnShowSheetAction?.Invoke();
    }

    public void OnSheetShown()
    {
      OnSheetShownAction?.Invoke();
    }

    public void OnHideSheet()
    {
      OnHideSheetAction?.Invoke();
    }

    public void OnSheetHidden()
    {
      OnSheetHiddenAction?.Invoke();
    }
  }
}
