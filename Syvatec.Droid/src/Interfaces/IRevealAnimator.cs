/*
 * Contract for a reveal-animated view: start, end and cancel callbacks, get and set of the reveal
 * radius, invalidation of bounds, reveal info, and starting the reverse animation.
 */
using Android.Graphics;
using Android.Support.V7.View.Menu;

namespace Syvatec.Droid.Interfaces
{
    public interface IRevealAnimator
    {
        float CLIP_RADIUS { get; set; }

        void OnRevealAnimationStart();

        void OnRevealAnimationEnd();

        void OnRevealAnimationCancel();

        void SetRevealRadius(float value);

        float GetRevealRadius();

        void Invalidate(Rect bounds);

        void AttachRevealInfo(RevealInfo info);

        SupportAnimator StartReverseAnimation();
    }
}
