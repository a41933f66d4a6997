/*
 * Turns an integer animation-type code, as read from a layout attribute, into a new Android time
 * interpolator: the code is cast to AnimatorType and a switch builds the matching interpolator, a
 * fresh instance on each call.
 */
using Android.Animation;
using Android.Support.V4.View.Animation;
using Android.Views.Animations;

namespace Syvatec.Droid.MaterialDesign.ExpansionPanel
{
    /// <summary>
    /// Maps the el_animationType attribute values to interpolators.
    /// </summary>
    public static class ExpansionPanelUtils
    {
        public enum AnimatorType
        {
            /// <summary>
            /// These numbers are the codes CreateInterpolator receives, so renumbering one changes
            /// which interpolator an existing code picks.
            /// </summary>
            ACCELERATE_DECELERATE = 0,
            ACCELERATE = 1,
            ANTICIPATE = 2,
            ANTICIPATE_OVERSHOOT = 3,
            BOUNCE = 4,
            DECELERATE = 5,
            FAST_OUT_LINEAR_IN = 6,
            FAST_OUT_SLOW_IN = 7,
            LINEAR = 8,
            LINEAR_OUT_SLOW_IN = 9,
            OVERSHOOT = 10
        }

        /// <summary>
        /// An unknown type falls back to linear.
        /// </summary>
        public static ITimeInterpolator CreateInterpolator(int type)
        {
            // Any int casts to the enum without error, so out-of-range codes such as 11 or -1
            // reach the default branch.
            switch ((AnimatorType)type)
            {
                case AnimatorType.ACCELERATE_DECELERATE: return new AccelerateDecelerateInterpolator();
                case AnimatorType.ACCELERATE: return new AccelerateInterpolator();
                case AnimatorType.ANTICIPATE: return new AnticipateInterpolator();
                case AnimatorType.ANTICIPATE_OVERSHOOT: return new AnticipateOvershootInterpolator();
                case AnimatorType.BOUNCE: return new BounceInterpolator();
                case AnimatorType.DECELERATE: return new DecelerateInterpolator();
                case AnimatorType.FAST_OUT_LINEAR_IN: return new FastOutLinearInInterpolator();
                case AnimatorType.FAST_OUT_SLOW_IN: return new FastOutSlowInInterpolator();
                case AnimatorType.LINEAR_OUT_SLOW_IN: return new LinearOutSlowInInterpolator();
                case AnimatorType.OVERSHOOT: return new OvershootInterpolator();
                // LINEAR (8) has no case of its own and is served here too.
                default: return new LinearInterpolator();
            }
        }
    }
}
