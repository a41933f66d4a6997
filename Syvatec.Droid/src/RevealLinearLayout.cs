/*
 * Clips one child to a circle while a reveal runs: AttachRevealInfo stores the geometry and
 * resolves the target, each radius change invalidates the target's area, and DrawChild then draws
 * that child through the circular clip, switched on and off by the start and end callbacks.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Syvatec.Droid.Interfaces;

namespace Syvatec.Droid
{
    /// <summary>
    /// Parent of a view revealed by ViewAnimationUtils.CreateCircularReveal: it keeps the reveal
    /// geometry and, while a reveal runs, clips the target child to the current circle.
    /// </summary>
    public class RevealLinearLayout : LinearLayout, IRevealAnimator
    {
        private readonly Path _revealPath = new Path();
        private RevealInfo _revealInfo;
        private bool _running;
        private float _radius;

        public RevealLinearLayout(Context context) : base(context)
        {
        }

        public float CLIP_RADIUS
        {
            get { return GetRevealRadius(); }
            set { SetRevealRadius(value); }
        }

        public void OnRevealAnimationStart()
        {
            _running = true;
        }

        public void OnRevealAnimationEnd()
        {
            _running = false;
            // Redraws once more with the clip off, so the child is shown whole after the reveal.
            Invalidate();
        }

        public void OnRevealAnimationCancel()
        {
            OnRevealAnimationEnd();
        }

        public void SetRevealRadius(float value)
        {
            _radius = value;
            var target = _revealInfo?.Target;
            // Without an attached target nothing is clipped, so no redraw is asked for; otherwise
            // only the target's bounds are redrawn.
            if (target != null)
                Invalidate(new Rect(target.Left, target.Top, target.Right, target.Bottom));
        }

        public float GetRevealRadius()
        {
            return _radius;
        }

        public void AttachRevealInfo(RevealInfo info)
        {
            info.target.TryGetTarget(out View target);
            info.Target = target;
            _revealInfo = info;
            // The clip starts at the start radius until the animator sets another one.
            _radius = info.startRadius;
        }

        /// <summary>
        /// Runs the attached reveal backwards, from its end radius to its start radius; null when
        /// nothing was revealed yet or the target is gone.
        /// </summary>
        public SupportAnimator StartReverseAnimation()
        {
            // The target must still be a direct child of this layout, since DrawChild clips only
            // its own children.
            if (_revealInfo == null || !_revealInfo.HasTarget() || _revealInfo.Target.Parent != this)
                return null;

            var info = _revealInfo;
            var animator = ViewAnimationUtils.CreateCircularReveal(info.Target, info.centerX, info.centerY, info.endRadius, info.startRadius);
            animator.Start();
            return animator;
        }

        protected override bool DrawChild(Canvas canvas, View child, long drawingTime)
        {
            if (_running && _revealInfo != null && child == _revealInfo.Target)
            {
                int state = canvas.Save();
                _revealPath.Reset();
                // The stored center is relative to the child, so the child's offset moves it into
                // layout coordinates: a child at Left 100, Top 50 with center (20, 30) gets a
                // circle at (120, 80).
                _revealPath.AddCircle(child.Left + _revealInfo.centerX, child.Top + _revealInfo.centerY, _radius, Path.Direction.Cw);
                canvas.ClipPath(_revealPath);
                bool result = base.DrawChild(canvas, child, drawingTime);
                canvas.RestoreToCount(state);
                return result;
            }
            return base.DrawChild(canvas, child, drawingTime);
        }
    }
}
