/*
 * Moves a view along a circular arc by running a ValueAnimator over degree values and placing the
 * view at the matching point on the circle on each update. The factory methods build an ArcMetric
 * from the view's centre to an end point, or to another view's centre, using a sweep angle and a
 * side. The private constructor wires the inner animator's update listener to the Degree setter,
 * which positions and scales the target. The Animator overrides forward timing, listeners and
 * start, end and cancel to that inner animator, fetching it through a weak reference on every
 * call.
 */
using System;
using Android.Animation;
using Android.Views;
using Syvatec.Droid.Listeners;
using Syvatec.Droid.Utils;

namespace Syvatec.Droid
{
    public class ArcAnimator : Animator
    {
        #region Constructors

        /// <summary>
        /// Ends at the nest view's centre and passes scale factor 0, so mScale is 0 and mScaleStart
        /// is 1, and the view keeps scale 1 for the whole arc.
        /// </summary>
        public static ArcAnimator CreateArcAnimator(View clipView, View nestView, float degree, Side side) => CreateArcAnimator(clipView, MathUtils.CenterX(nestView), MathUtils.CenterY(nestView), degree, side, 0);

        /// <summary>
        /// The arc is evaluated once, from the clip view's centre at the time of this call to
        /// (endX, endY); moving the view afterwards does not change the path.
        /// </summary>
        public static ArcAnimator CreateArcAnimator(View clipView, float endX, float endY, float degree, Side side, float scaleFactor) => new ArcAnimator(ArcMetric.Evaluate(MathUtils.CenterX(clipView), MathUtils.CenterY(clipView), endX, endY, degree, side), clipView, scaleFactor);

        private ArcAnimator(ArcMetric arcmetric, View target, float scaleFactor)
        {
            mArcMetric = arcmetric;

            mTarget = new WeakReference<View>(target);

            // Scale change per degree, so scale goes linearly from mScaleStart at the start angle
            // to mScaleStart + scaleFactor at the end; e.g. 0.5 over 90° is about 0.0056 per
            // degree.
            mScale = scaleFactor / (arcmetric.EndDegree - arcmetric.StartDegree);
            // A positive factor grows the view from 1 to 1 + factor. A negative factor starts
            // above 1 and shrinks back to 1: for -0.5 over 90°, the scale starts at 1.5 and 1.5 +
            // 90 × (-0.5/90) gives 1.0 at the end.
            mScaleStart = scaleFactor > 0f ? 1f : 1f - scaleFactor;

            // Reference angle for the scale formula in Degree, so the scale is mScaleStart exactly
            // at the first frame.
            mStart = arcmetric.StartDegree;

            // The animator is also held strongly so it lives as long as this object; only a weak
            // reference is held to the target, so once it is collected, TryGetTarget fails and
            // updates are dropped.
            mAnimatorHold = ValueAnimator.OfFloat(new float[] { arcmetric.StartDegree, arcmetric.EndDegree });
            mAnimator = new WeakReference<ValueAnimator>(mAnimatorHold);
            // Succeeds here because mAnimatorHold keeps the animator alive.
            mAnimator.TryGetTarget(out ValueAnimator animator);
            animator.AddUpdateListener(new AnimatorUpdateListener
            {
                OnAnimationUpdateAction = (animation) =>
                {
                    // OfFloat produces boxed floats, so each frame casts the value and routes it
                    // through the Degree setter.
                    Degree = (float)animation.AnimatedValue;
                }
            });
        }

        #endregion

        #region Properties

        /// <summary>
        /// Assigning this directly places the view on the arc without running the animator.
        /// </summary>
        public float Degree
        {
            get
            {
                return mValue;
            }
            set
            {
                mValue = value;

                mTarget.TryGetTarget(out View target);

                // Point on the circle about AxisPoint; y is subtracted because screen y grows
                // downward.
                float x = mArcMetric.AxisPoint.X + mArcMetric.Radius * MathUtils.Cos(value);
                float y = mArcMetric.AxisPoint.Y - mArcMetric.Radius * MathUtils.Sin(value);

                try
                {
                    // Centres the view on the arc point; errors are swallowed so a collected
                    // target does not stop the animation.
                    target.SetX(x - target.Width / 2);
                    target.SetY(y - target.Height / 2);

                    // Example: an arc from 0° to 90° with factor 0.5 gives mScale of about 0.0056,
                    // so at 45° the scale is 1 + 45 × 0.0056, about 1.25.
                    float currentScale = mScaleStart + (mValue - mStart) * mScale;

                    target.ScaleX = currentScale;
                    target.ScaleY = currentScale;
                }
                catch (Exception) { }
            }
        }

        public override long StartDelay
        {
            get
            {
                mAnimator.TryGetTarget(out ValueAnimator animator);

                // Reports 0 once the inner animator is no longer reachable.
                return animator?.StartDelay ?? 0;
            }
            set
            {
                mAnimator.TryGetTarget(out ValueAnimator animator);

                if (animator != null)
                    animator.StartDelay = value;
            }
        }

        public override long Duration
        {
            get
            {
                mAnimator.TryGetTarget(out ValueAnimator animator);

                return animator?.Duration ?? 0;
            }
        }

        public override Animator SetDuration(long duration)
        {
            mAnimator.TryGetTarget(out ValueAnimator animator);

            animator?.SetDuration(duration);

            // Returns this rather than the inner animator so chained calls stay on the
            // ArcAnimator.
            return this;
        }

        public override void SetInterpolator(ITimeInterpolator value)
        {
            mAnimator.TryGetTarget(out ValueAnimator animator);

            animator?.SetInterpolator(value);
        }

        public override void Start()
        {
            base.Start();

            mAnimator.TryGetTarget(out ValueAnimator animator);

            animator?.Start();
        }

        public override void End()
        {
            base.End();

            mAnimator.TryGetTarget(out ValueAnimator animator);

            animator?.End();
        }

        public override void Cancel()
        {
            base.Cancel();

            mAnimator.TryGetTarget(out ValueAnimator animator);

            animator?.Cancel();
        }

        public override void AddListener(IAnimatorListener listener)
        {
            mAnimator.TryGetTarget(out ValueAnimator animator);

            animator?.AddListener(listener);
        }

        public override void SetupStartValues()
        {
            base.SetupStartValues();

            mAnimator.TryGetTarget(out ValueAnimator animator);

            animator?.SetupStartValues();
        }

        public override bool IsRunning
        {
            get
            {
                mAnimator.TryGetTarget(out ValueAnimator animator);

                return animator != null && animator.IsRunning;
            }
        }

        /// <summary>
        /// Describes the arc geometry, not the current degree or running state.
        /// </summary>
        public override string ToString() => mArcMetric.ToString();

        private ArcMetric mArcMetric;

        private WeakReference<View> mTarget;

        private WeakReference<ValueAnimator> mAnimator;

        /// <summary>
        /// Strong reference that keeps the inner animator reachable for this object's lifetime.
        /// </summary>
        private ValueAnimator mAnimatorHold;

        /// <summary>
        /// Last degree applied, read back by the Degree getter and used for the scale.
        /// </summary>
        private float mValue;

        private float mScale;

        private float mScaleStart;

        private float mStart;

        #endregion
    }
}
