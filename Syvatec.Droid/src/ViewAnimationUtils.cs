/*
 * Starts a circular reveal for a view whose parent implements IRevealAnimator. The parent first
 * receives the reveal centre, the radii and a weak reference to the view. The platform animator is
 * then wrapped together with that parent in a SupportAnimatorLollipop.
 */
using System;
using Android.Graphics;
using Android.Views;
using Syvatec.Droid.Interfaces;

namespace Syvatec.Droid
{
    public class ViewAnimationUtils
    {
        public static int SCALE_UP_DURATION = 500;

        public static SupportAnimator CreateCircularReveal(Android.Views.View view, int centerX, int centerY, float startRadius, float endRadius)
        {
            // Any other parent throws, since the reveal info would have nowhere to attach.
            if (!(view.Parent is IRevealAnimator))
            {
                throw new Exception("View must be inside RevealFrameLayout or RevealLinearLayout.");
            }
            else
            {
                IRevealAnimator animator = (IRevealAnimator)view.Parent;

                animator.AttachRevealInfo(
                    new RevealInfo(
                        centerX,
                        centerY,
                        startRadius,
                        endRadius,
                        new WeakReference<Android.Views.View>(view)
                        )
                    );

                return new SupportAnimatorLollipop(Android.Views.ViewAnimationUtils.CreateCircularReveal(view, centerX, centerY, startRadius, endRadius), animator);
            }
        }
    }
}
