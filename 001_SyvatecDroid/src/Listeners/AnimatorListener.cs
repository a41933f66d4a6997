namespace Syvatec.Droid.Listeners
{
  using System;
  using Android.Animation;

  /// <summary>
  /// Forwards the four animator events to optional delegates. An unset delegate makes its event
  /// do nothing.
  /// </summary>
  public class AnimatorListener : Java.Lang.Object, Animator.IAnimatorListener
  {
    public Action<Animator> OnAnimationStartAction;
    public Action<Animator> OnAnimationEndAction;
    public Action<Animator> OnAnimationCancelAction;
    public Action<Animator> OnAnimationRepeatAction;

    public void OnAnimationStart(Animator animation)
    {
      OnAnimationStartAction?.Invoke(animation);
    }

    public void OnAnimationEnd(Animator animation)
    {
      OnAnimationEndAction?.Invoke(animation);
    }

    public void OnAnimationCancel(Animator animation)
    {
      OnAnimationCancelAction?.Invoke(animation);
    }

    public void OnAnimationRepeat(Animator animation)
    {
      OnAnimationRepeatAction?.Invoke(animation);
    }
  }
}
