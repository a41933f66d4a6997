/*
 * Fades one view between transparent and opaque with an ObjectAnimator on its alpha, using the
 * interpolator given at construction. Show makes the view visible before fading in, Hide makes it
 * gone after fading out, and an optional listener hears the start and end of each fade.
 */
using Android.Animation;
using Android.Views;
using Android.Views.Animations;
using Syvatec.Droid.Listeners;

namespace Syvatec.Droid
{
    /// <summary>
    /// Fades the dim overlay of a sheet in and out.
    /// </summary>
    public class OverlayAnimation
    {
        private View overlay;
        private IInterpolator interpolator;

        public OverlayAnimation(View overlay, IInterpolator interpolator)
        {
            this.overlay = overlay;
            this.interpolator = interpolator;
        }

        public void Show(long duration, Animator.IAnimatorListener listener)
        {
            // Alpha goes to 0 before the view becomes visible, so it does not flash at full
            // opacity before the fade starts.
            overlay.Alpha = 0;
            overlay.Visibility = ViewStates.Visible;
            Fade(0, 1, duration, listener, null);
        }

        /// <summary>
        /// The overlay is gone once the fade ends, so it no longer takes touches.
        /// </summary>
        public void Hide(long duration, Animator.IAnimatorListener listener)
        {
            Fade(1, 0, duration, listener, () => overlay.Visibility = ViewStates.Gone);
        }

        private void Fade(float from, float to, long duration, Animator.IAnimatorListener listener, System.Action end)
        {
            var anim = ObjectAnimator.OfFloat(overlay, "alpha", from, to);
            anim.SetDuration(duration);
            anim.SetInterpolator(interpolator);
            anim.AddListener(new AnimatorListener()
            {
                OnAnimationStartAction = (animation) => listener?.OnAnimationStart(animation),
                OnAnimationEndAction = (animation) =>
                {
                    // The end action runs before the caller's listener, so after Hide the listener
                    // already sees the view gone.
                    end?.Invoke();
                    listener?.OnAnimationEnd(animation);
                }
            });
            anim.Start();
        }
    }
}
