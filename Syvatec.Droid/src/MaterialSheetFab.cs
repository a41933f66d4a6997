/*
 * Wires a FAB, a sheet and an overlay to three animation helpers that share one interpolator, then
 * drives them from the FAB click and the overlay touch. ShowSheet and HideSheet are guarded by a
 * shared busy flag and by sheet visibility, so each runs only from the opposite resting state.
 * ShowSheet saves the FAB centre that HideSheet later returns the FAB to. Hiding chains two
 * animations: the sheet morphs into the FAB, then the FAB travels back, and the busy flag clears
 * only when that last one ends. Dispose detaches both handlers before dropping every reference.
 */
using System;
using Android.Views;
using Android.Views.Animations;
using Syvatec.Droid.Listeners;

namespace Syvatec.Droid
{
    /// <summary>
    /// Turns a FAB into a sheet of commands: a FAB click moves the FAB along an arc into the sheet
    /// and reveals the sheet over a dim overlay; a touch on the overlay reverses it. The sheet must
    /// sit directly in a RevealLinearLayout.
    /// </summary>
    public class MaterialSheetFab : IDisposable
    {
        public enum RevealXDirection { LEFT, RIGHT }
        public enum RevealYDirection { UP, DOWN }

        private const int ANIMATION_DURATION = 300;
        /// <summary>
        /// The colour change runs for half of the 300 used for the morph itself.
        /// </summary>
        private const int SHEET_COLOR_DURATION = 150;
        /// <summary>
        /// Passed to both MorphIntoSheet and MorphFromSheet, so the outbound and return arcs use
        /// the same angle.
        /// </summary>
        private const int FAB_ARC_DEGREES = 16;

        private FloatingActionButtonEx _fab;
        private View _sheet;
        private View _overlay;
        private MaterialSheetAnimation _sheetAnimation;
        private FabAnimation _fabAnimation;
        private OverlayAnimation _overlayAnimation;
        private MaterialSheetFabEventListener _eventListener;
        /// <summary>
        /// Set at the start of ShowSheet or HideSheet and cleared only in the final end callback,
        /// so a FAB click or overlay touch arriving mid-animation is ignored.
        /// </summary>
        private bool _isAnimating;
        private float _fabCenterX, _fabCenterY;

        /// <summary>
        /// When set, the FAB itself is hidden too once the sheet has closed.
        /// </summary>
        public bool HideAll { get; set; }

        public MaterialSheetFab(FloatingActionButtonEx fab, View sheet, View overlay, int sheetColor, int fabColor)
        {
            _fab = fab;
            _sheet = sheet;
            _overlay = overlay;

            // All three helpers share this interpolator, so the FAB, sheet and overlay move with
            // the same easing.
            var interpolator = new AccelerateDecelerateInterpolator();
            _sheetAnimation = new MaterialSheetAnimation(sheet, sheetColor, fabColor, interpolator);
            _fabAnimation = new FabAnimation(fab, interpolator);
            _overlayAnimation = new OverlayAnimation(overlay, interpolator);

            // The starting state is a hidden sheet and a gone overlay, so IsSheetVisible is false
            // and the first FAB click opens the sheet.
            _sheetAnimation.SetSheetVisibility(ViewStates.Invisible);
            _overlay.Visibility = ViewStates.Gone;

            _fab.Click += Fab_Click;
            _overlay.Touch += Overlay_Touch;
        }

        private void Fab_Click(object sender, EventArgs e) => ShowSheet();

        private void Overlay_Touch(object sender, View.TouchEventArgs e)
        {
            // Only Down starts hiding, but every action is marked handled, so touches never reach
            // views beneath the overlay.
            if (e.Event.Action == MotionEventActions.Down)
                HideSheet();
            e.Handled = true;
        }

        /// <summary>
        /// Reads false once Dispose has cleared the sheet animation.
        /// </summary>
        public bool IsSheetVisible => _sheetAnimation?.IsSheetVisible ?? false;

        public void SetEventListener(MaterialSheetFabEventListener eventListener)
        {
            _eventListener = eventListener;
        }

        public void ShowFab()
        {
            _fab.Show(0, 0);
        }

        public void ShowSheet()
        {
            if (_isAnimating || IsSheetVisible)
                return;
            _isAnimating = true;

            _eventListener?.OnShowSheet();
            _overlayAnimation.Show(ANIMATION_DURATION, null);

            // The FAB's centre is kept so that hiding the sheet brings it back to the same place.
            _fabCenterX = _fab.GetX() + _fab.Width / 2;
            // Width / 2 is integer division, so GetX 900 with width 167 gives 900 + 83 = 983.
            _fabCenterY = _fab.GetY() + _fab.Height / 2;
            _sheetAnimation.AlignSheetWithFab(_fab);

            _fabAnimation.MorphIntoSheet(_sheetAnimation.SheetRevealCenterX, _sheetAnimation.GetSheetRevealCenterY(_fab), ArcSide,
                FAB_ARC_DEGREES, ANIMATION_DURATION, null);
            _sheetAnimation.MorphFromFab(_fab, ANIMATION_DURATION, SHEET_COLOR_DURATION, new AnimatorListener()
            {
                OnAnimationStartAction = (a) => _fab.Visibility = ViewStates.Invisible,
                OnAnimationEndAction = (a) =>
                {
                    _isAnimating = false;
                    _eventListener?.OnSheetShown();
                }
            });
        }

        public void HideSheet()
        {
            HideSheet(null);
        }

        /// <summary>
        /// onHidden runs once the FAB is back in place; it does not run when the sheet is not open
        /// or is still animating.
        /// </summary>
        public void HideSheet(Action onHidden)
        {
            if (_isAnimating || !IsSheetVisible)
                return;
            _isAnimating = true;

            _eventListener?.OnHideSheet();
            _overlayAnimation.Hide(ANIMATION_DURATION, null);

            _sheetAnimation.MorphIntoFab(_fab, ANIMATION_DURATION, SHEET_COLOR_DURATION, new AnimatorListener()
            {
                OnAnimationEndAction = (a) =>
                {
                    // The sheet is hidden before the FAB travels back, so the two are never shown
                    // together.
                    _sheetAnimation.SetSheetVisibility(ViewStates.Invisible);
                    // The saved centre is truncated by the cast, so 983.6 becomes 983.
                    _fabAnimation.MorphFromSheet((int)_fabCenterX, (int)_fabCenterY, ArcSide, FAB_ARC_DEGREES, ANIMATION_DURATION, new AnimatorListener()
                    {
                        OnAnimationEndAction = (b) =>
                        {
                            _isAnimating = false;
                            if (HideAll)
                                _fab.Hide();
                            _eventListener?.OnSheetHidden();
                            onHidden?.Invoke();
                        }
                    });
                }
            });
        }

        /// <summary>
        /// Any reveal direction other than LEFT sends the arc to the right.
        /// </summary>
        private Side ArcSide => _sheetAnimation.RevealXDirection == RevealXDirection.LEFT ? Side.LEFT : Side.RIGHT;

        public void Dispose()
        {
            // Handlers are detached before the fields are nulled, since detaching needs the
            // references.
            if (_fab != null)
                _fab.Click -= Fab_Click;
            if (_overlay != null)
                _overlay.Touch -= Overlay_Touch;
            _eventListener = null;
            _sheetAnimation = null;
            _fabAnimation = null;
            _overlayAnimation = null;
            _fab = null;
            _sheet = null;
            _overlay = null;
        }
    }
}
