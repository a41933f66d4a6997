namespace Syvatec.Droid.Listeners
{
  using System;
  using Android.Animation;

  /// <summary>
  /// Forwards the start and end animator events to optional delegates. An unset delegate, and
  /// cancel and repeat, do nothing.
  /// </summary>
  public class AnimatorListener : Java.Lang.Object, Animator.IAnimatorListener
  {
    public Action<Animator> OnAnimationStartAction;
    public Action<Animator> OnAnimationEndAction;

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
    }

    public void OnAnimationRepeat(Animator animation)
    {
    }
  }
}
