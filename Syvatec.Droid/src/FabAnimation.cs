/*
 * Moves a FAB view along an arc to a target point using ArcAnimator, with a shared interpolator
 * and the given duration and optional listener. The moves into and out of the sheet differ only in
 * that the move out first makes the FAB visible.
 */
using Android.Animation;
using Android.Views;
using Android.Views.Animations;

namespace Syvatec.Droid
{
    /// <summary>
    /// Moves the FAB along an arc into the sheet's reveal centre and back to where it was.
    /// </summary>
    public class FabAnimation
    {
        private View fab;
        private IInterpolator interpolator;

        public FabAnimation(View fab, IInterpolator interpolator)
        {
            this.fab = fab;
            this.interpolator = interpolator;
        }

        public void MorphIntoSheet(int endX, int endY, Side side, int arcDegrees, long duration, Animator.IAnimatorListener listener)
        {
            MorphArc(endX, endY, side, arcDegrees, duration, listener);
        }

        public void MorphFromSheet(int endX, int endY, Side side, int arcDegrees, long duration, Animator.IAnimatorListener listener)
        {
            // The FAB is made visible before the arc starts, so it can be seen while it moves
            // back.
            fab.Visibility = ViewStates.Visible;
            MorphArc(endX, endY, side, arcDegrees, duration, listener);
        }

        private void MorphArc(int endX, int endY, Side side, int arcDegrees, long duration, Animator.IAnimatorListener listener)
        {
            var anim = ArcAnimator.CreateArcAnimator(fab, endX, endY, arcDegrees, side, 0);
            anim.SetDuration(duration);
            anim.SetInterpolator(interpolator);
            // A null listener is skipped.
            if (listener != null)
                anim.AddListener(listener);
            anim.Start();
        }
    }
}
