/*
 * Relays each ValueAnimator frame update to an optional delegate; any exception the delegate
 * throws is caught and discarded and never reaches the animator.
 */
namespace Syvatec.Droid.Listeners
{
  using System;
  using Android.Animation;

  public class AnimatorUpdateListener : Java.Lang.Object, ValueAnimator.IAnimatorUpdateListener
  {
    public Action<ValueAnimator> OnAnimationUpdateAction;

    public void OnAnimationUpdate(ValueAnimator animation)
    {
      try
      {
        OnAnimationUpdateAction?.Invoke(animation);
      }
      catch
      {
      }
    }
  }
}
