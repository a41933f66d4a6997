/*
 * Animates a sheet view so it grows out of a floating action button and shrinks back into it. A
 * circular reveal runs alongside a colour fade between the button's colour and the sheet's colour.
 * AlignSheetWithFab moves the sheet flush with the button's edges and records the reveal
 * directions that GetSheetRevealCenterY uses, so it is meant to be called before morphing. The
 * caller's listener is notified before the animations start, and again through whichever of the
 * two animations lasts longer. Support-library CardView sheets are coloured through a reflected
 * setCardBackgroundColor call; other views use SetBackgroundColor.
 */
using System;
using Android.Content;
using Android.Animation;
using Android.Support.V7.App;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Syvatec.Droid.Listeners;

namespace Syvatec.Droid
{
    public class MaterialSheetAnimation
    {
        /// <summary>
        /// Compared with the exact runtime class name, so a subclass of CardView does not match and
        /// is coloured through SetBackgroundColor instead.
        /// </summary>
        private static string SUPPORT_CARDVIEW_CLASSNAME = "android.support.v7.widget.CardView";
        /// <summary>
        /// Divisor for the vertical reveal centre. With 5, the centre sits four fifths of the way
        /// down the sheet when revealing upward, and one fifth down when revealing downward.
        /// </summary>
        private static int SHEET_REVEAL_OFFSET_Y = 5;

        private View sheet;
        private int sheetColor;
        private int fabColor;
        private IInterpolator interpolator;

        private MaterialSheetFab.RevealXDirection revealXDirection;
        private MaterialSheetFab.RevealYDirection revealYDirection;

        /// <summary>
        /// Stays null if the reflective lookup fails, and CardView colour updates are then skipped.
        /// </summary>
        private Java.Lang.Reflect.Method SetCardBackgroundColor;
        private bool isSupportCardView;

        public MaterialSheetAnimation(
            View sheet,
            int sheetColor,
            int fabColor,
            IInterpolator interpolator)
        {
            this.sheet = sheet;
            this.sheetColor = sheetColor;
            this.fabColor = fabColor;
            this.interpolator = interpolator;

            // Default directions until AlignSheetWithFab chooses others.
            revealXDirection = MaterialSheetFab.RevealXDirection.LEFT;
            revealYDirection = MaterialSheetFab.RevealYDirection.UP;

            isSupportCardView = sheet.Class.Name.Equals(SUPPORT_CARDVIEW_CLASSNAME);
            if (isSupportCardView)
            {
                try
                {
                    // Looked up with the primitive int parameter type, matching the packed ARGB
                    // colour value passed later.
                    SetCardBackgroundColor = sheet.Class.GetDeclaredMethod("setCardBackgroundColor", Java.Lang.Integer.Type);
                }
                catch (Exception)
                {
                    SetCardBackgroundColor = null;
                }
            }
        }

        //Make sure the sheet is completely visible on screen and align it with the sides of the FAB.
        public void AlignSheetWithFab(View fab)
        {
            var fabLocation = new int[2];
            fab.GetLocationOnScreen(fabLocation);

            var sheetLocation = new int[2];
            sheet.GetLocationOnScreen(sheetLocation);

            // Each offset is the screen-space gap between matching edges of the sheet and the
            // button. For example, a sheet right edge at 700 and a button right edge at 650 give a
            // right offset of 50.
            var marginLeftOffset = sheetLocation[0] - fabLocation[0];
            var marginRightOffset = (sheetLocation[0] + sheet.Width) - (fabLocation[0] + fab.Width);
            var marginTopOffset = sheetLocation[1] - fabLocation[1];
            var marginBottomOffset = (sheetLocation[1] + sheet.Height) - (fabLocation[1] + fab.Height);

            ViewGroup.MarginLayoutParams sheetParams = (ViewGroup.MarginLayoutParams)sheet.LayoutParameters;
            // Right-edge alignment is tried first and is used if the sheet's X leaves room to move
            // left by the offset. Otherwise the left edges are aligned and the reveal runs right.
            // A zero offset leaves both the position and the direction unchanged.
            if (marginRightOffset != 0)
            {
                float sheetX = sheet.GetX();
                //Check right side of screen first.
                if (marginRightOffset <= sheetX)
                {
                    sheet.SetX(sheetX - marginRightOffset - sheetParams.RightMargin);
                    revealXDirection = MaterialSheetFab.RevealXDirection.LEFT;
                }
                else if (marginLeftOffset != 0 && marginLeftOffset <= sheetX)
                {
                    sheet.SetX(sheetX - marginLeftOffset + sheetParams.LeftMargin);
                    revealXDirection = MaterialSheetFab.RevealXDirection.RIGHT;
                }
            }

            // The vertical case mirrors the horizontal one: the bottom edges are aligned first
            // with an upward reveal, and the top edges otherwise with a downward reveal.
            if (marginBottomOffset != 0)
            {
                float sheetY = sheet.GetY();
                //Check bottom part of screen first.
                if (marginBottomOffset <= sheetY)
                {
                    sheet.SetY(sheetY - marginBottomOffset - sheetParams.BottomMargin);
                    revealYDirection = MaterialSheetFab.RevealYDirection.UP;
                }
                else if (marginTopOffset != 0 && marginTopOffset <= sheetY)
                {
                    sheet.SetY(sheetY - marginTopOffset + sheetParams.TopMargin);
                    revealYDirection = MaterialSheetFab.RevealYDirection.DOWN;
                }
            }
        }

        public void MorphFromFab(View fab, long showSheetDuration, long showSheetColorDuration, Animator.IAnimatorListener listener)
        {
            // The sheet is made visible first so the reveal has content to draw. The radius then
            // grows from half the button's size to the sheet's longer side.
            sheet.Visibility = ViewStates.Visible;
            RevealSheetWithFab(fab, GetFabRevealRadius(fab), SheetRevealRadius, showSheetDuration, fabColor, sheetColor, showSheetColorDuration, listener);
        }

        public void MorphIntoFab(View fab, long hideSheetDuration, long hideSheetColorDuration, Animator.IAnimatorListener listener)
        {
            // This runs the same animation in reverse but leaves the sheet visible; hiding it
            // afterwards is up to the caller, for example through SetSheetVisibility.
            RevealSheetWithFab(fab, SheetRevealRadius, GetFabRevealRadius(fab), hideSheetDuration, sheetColor, fabColor, hideSheetColorDuration, listener);
        }

        protected void RevealSheetWithFab(View fab, float startRadius, float endRadius, long sheetDuration,
            int startColor, int endColor, long sheetColorDuration, Animator.IAnimatorListener listener)
        {
            // The start is reported with a null animator before either animation exists.
            listener?.OnAnimationStart(null);

            // Only the longer animation carries the listener, and a tie goes to the reveal. For
            // example, a reveal of 300 with a colour fade of 150 ends through the reveal, and a
            // colour fade of 400 ends through the fade.
            var sheetListener = (sheetDuration >= sheetColorDuration) ? listener : null;
            var colorListener = (sheetColorDuration > sheetDuration) ? listener : null;

            StartCircularRevealAnim(sheet, SheetRevealCenterX, GetSheetRevealCenterY(fab), startRadius, endRadius,
                sheetDuration, interpolator, sheetListener);
            StartColorAnim(sheet, startColor, endColor, sheetColorDuration, interpolator, colorListener);
        }

        protected void StartCircularRevealAnim(View view, int centerX, int centerY,
            float startRadius, float endRadius, long duration, IInterpolator interpolator, Animator.IAnimatorListener listener)
        {
            // The reveal centre must be given in the view's own coordinates, but the centres are
            // computed in parent coordinates from GetX and GetY. For example, a centre X of 540 on
            // a view at X 100 becomes 440.
            int localCenterX = (int)(centerX - view.GetX());
            int localCenterY = (int)(centerY - view.GetY());
            Animator anim = ViewAnimationUtils.CreateCircularReveal(view, localCenterX, localCenterY, startRadius, endRadius);
            anim.SetDuration(duration);
            anim.SetInterpolator(interpolator);
            if (listener != null)
                anim.AddListener(new AnimatorListener()
                {
                    OnAnimationStartAction = (animation) => listener.OnAnimationStart(animation),
                    OnAnimationEndAction = (animation) => listener.OnAnimationEnd(animation),
                });
            anim.Start();
            // When the animation ends, this handler disposes its listeners and the animator
            // itself.
            anim.AnimationEnd += Anim_AnimationEnd;
        }

        private void Anim_AnimationEnd(object sender, EventArgs e)
        {
            // Disposes every listener attached to the finished animator, including the wrapper
            // objects created above, then detaches them and disposes the animator.
            var anim = sender as Animator;

            foreach (var listner in anim.Listeners)
            {
                listner.Dispose();
            }

            anim.RemoveAllListeners();
            anim.Dispose();
            anim = null;
        }

        protected void StartColorAnim(View view, int startColor, int endColor, long duration, IInterpolator interpolator, Animator.IAnimatorListener listener)
        {
            // ArgbEvaluator interpolates each colour channel separately, so the fade passes
            // through true in-between colours rather than a numeric blend of the packed ints.
            ValueAnimator anim = ValueAnimator.OfObject(new ArgbEvaluator(), startColor, endColor);
            anim.SetDuration(duration);
            anim.SetInterpolator(interpolator);
            if (listener != null)
                anim.AddListener(new AnimatorListener()
                {
                    OnAnimationStartAction = (animation) => listener.OnAnimationStart(animation),
                    OnAnimationEndAction = (animation) => listener.OnAnimationEnd(animation),
                });
            anim.AddUpdateListener(new AnimatorUpdateListener()
            {
                OnAnimationUpdateAction = (animator) =>
                {
                    // The animated value is a packed ARGB int.
                    int value = (int)animator.AnimatedValue;
                    if (isSupportCardView)
                    {
                        if (SetCardBackgroundColor != null)
                        {
                            try
                            {
                                // A failed reflective call is swallowed, so one bad frame does not
                                // stop the animation.
                                SetCardBackgroundColor.Invoke(sheet, value);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    else
                    {
                        view.SetBackgroundColor(new Android.Graphics.Color(value));
                    }
                }
            });
            anim.Start();
            anim.AnimationEnd += Anim_AnimationEnd;
        }

        public void SetSheetVisibility(ViewStates visibility)
        {
            sheet.Visibility = visibility;
        }

        public bool IsSheetVisible
        {
            get { return sheet.Visibility == ViewStates.Visible; }
        }

        public int SheetRevealCenterX
        {
            // Horizontal middle of the sheet in parent coordinates. The half width uses integer
            // division, so a width of 301 adds 150.
            get { return (int)(sheet.GetX() + sheet.Width / 2); }
        }

        /// <summary>
        /// Example: with sheet Y 200, height 500 and button height 56, an upward reveal gives 200 +
        /// 400 - 28 = 572, and a downward reveal gives 200 + 100 + 28 = 328.
        /// </summary>
        public int GetSheetRevealCenterY(View fab)
        {
            if (revealYDirection == MaterialSheetFab.RevealYDirection.UP)
            {
                return (int)(sheet.GetY() + (sheet.Height * (SHEET_REVEAL_OFFSET_Y - 1) / SHEET_REVEAL_OFFSET_Y) - fab.Height / 2);
            }
            else
            {
                return (int)(sheet.GetY() + (sheet.Height / SHEET_REVEAL_OFFSET_Y) + fab.Height / 2);
            }
        }

        protected float SheetRevealRadius
        {
            // The sheet's longer side, for example 500 for a 300 by 500 sheet.
            get { return (float)System.Math.Max(sheet.Width, sheet.Height); }
        }

        protected float GetFabRevealRadius(View fab)
        {
            // Integer division happens before the conversion to float, so a 55 by 55 button gives
            // 27.
            return System.Math.Max(fab.Width, fab.Height) / 2;
        }

        /// <summary>
        /// Reflects the last choice made by AlignSheetWithFab, or LEFT until then.
        /// </summary>
        public MaterialSheetFab.RevealXDirection RevealXDirection
        {
            get { return revealXDirection; }
        }

        public MaterialSheetFab.RevealYDirection RevealYDirection
        {
            get { return revealYDirection; }
        }
    }
}
