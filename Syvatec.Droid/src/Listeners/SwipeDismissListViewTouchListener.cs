/*
 * Lets rows of a ListView slide left to uncover an action menu, and hides the floating action
 * buttons while the list scrolls or a row opens. On Down the listener finds the touched child by
 * its hit rect and records its Menu and Layout views. On Move it shifts the row and widens the
 * menu to fill the gap; dragging near the list's left edge commits to the menu's last button. On
 * Up it compares the row's starting offset with the drag distance and then opens, closes or clicks
 * through animations. Each animation captures its row in _open/_openMenu and counts itself in
 * _animating, and row state is cleared only when that count returns to zero. A scroll listener,
 * either paged or plain, is installed, and the plain MyScrollListener sets Paused while the user
 * drags the list, which makes OnTouch ignore rows.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Android.Animation;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Android.Support.Design.Widget;
using Syvatec.Droid.Fragments;
using Android.Util;
using Android.Support.V4.Widget;

namespace Syvatec.Droid.Listeners
{
    public class SwipeDismissListViewTouchListener : Java.Lang.Object, View.IOnTouchListener
    {
        private Android.Support.V4.Widget.SwipeRefreshLayout _refresh;
        /// <summary>
        /// The system touch slop in pixels: horizontal travel must pass it before the gesture
        /// counts as a swipe and the list's own touch is cancelled.
        /// </summary>
        int _slop;
        long _animationTime;

        /// <summary>
        /// _downX is the raw X of the Down. It is rewritten when the last button is engaged, so
        /// later deltas are measured from a moved origin.
        /// </summary>
        float _downX;
        bool _swiping;
        VelocityTracker _velocityTracker;
        View _downView;
        View _downMenu;
        View _last_button;

        /// <summary>
        /// _listView_Left is the list's left edge on screen, recorded at Down so raw X values can
        /// be measured from it. _edge is the preferred navigation width in pixels, used as the
        /// commit threshold for the last button.
        /// </summary>
        int _listView_Left;
        int _edge;
        /// <summary>
        /// _left is the row's TranslationX at Down: 0 for a closed row and negative, down to
        /// -_viewWidth, for an open one. _animating counts the running row animations.
        /// </summary>
        float _left;
        int _animating;
        bool disposed;

        public ListView ListView { get; private set; }

        /// <summary>
        /// _viewWidth is the full opening distance, _actionWidth times the menu's child count. It
        /// starts at 1 until a Down on a row with a menu sets it.
        /// </summary>
        int _viewWidth = 1;
        public List<FloatingActionButton> FloatingActionButtons = new List<FloatingActionButton>();
        Android.Animation.ITimeInterpolator interpolator = new Android.Views.Animations.LinearInterpolator();

        /// <summary>
        /// _actionWidth is the width of one menu action, 72 dp converted by DipsToPixels. At 216
        /// px, a menu with three actions opens by 648 px.
        /// </summary>
        int _actionWidth = 1;

        public SwipeDismissListViewTouchListener(ListView listView, SwipeRefreshLayout refresh)
        {
            var vc = ViewConfiguration.Get(listView.Context);
            _slop = vc.ScaledTouchSlop;
            _animationTime = 100;

            ListView = listView;
            _refresh = refresh;
            // A ListViewEx is given this listener under both properties so it can call back into
            // it. Dispose clears both.
            if (listView is ListViewEx)
                (ListView as ListViewEx).TouchListener = this;
            ListView.SetOnTouchListener(this);

            // The as-cast passes null for a plain ListView, which produces a MyScrollListener.
            ListView.SetOnScrollListener(makeScrollListener(ListView as ListViewEx));

            if (listView is ListViewEx)
                (ListView as ListViewEx).SwipeDismissListViewTouchListener = this;
        }

        /// <summary>
        /// With disposing true, Dispose detaches the touch and scroll listeners from the list and
        /// disposes the interpolator and scroll listener. Both paths then drop every reference. The
        /// disposed flag makes a repeated call reach only base.Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    FloatingActionButtons.Clear();
                    interpolator.Dispose();
                    _scrollListener?.Dispose();

                    if (ListView is ListViewEx)
                    {
                        (ListView as ListViewEx).TouchListener = null;
                        (ListView as ListViewEx).SwipeDismissListViewTouchListener = null;
                    }
                    ListView.SetOnTouchListener(null);
                    ListView.SetOnScrollListener(null);

                }
                FloatingActionButtons = null;
                ListView = null;
                _velocityTracker = null; ;
                _downView = null;
                _downMenu = null;
                _last_button = null;
                interpolator = null;
                _scrollListener = null;

                _refresh = null;

                disposed = true;
            }
            base.Dispose(disposing);
        }
        ~SwipeDismissListViewTouchListener()
        {
            // The finalizer passes false, so it skips the detaching block and only nulls fields.
            Dispose(false);
        }

        public bool Paused { get; set; }
        public ViewStates LastState { get; private set; }

        /// <summary>
        /// A repeated state returns early, so scroll callbacks don't reassign every button's
        /// visibility. LastState starts at the enum default, Visible (0).
        /// </summary>
        public void SetFloatingActionButtonVisibility(ViewStates state)
        {
            if (LastState == state)
                return;

            if (FloatingActionButtons != null)
            {
                foreach (var fab in FloatingActionButtons)
                {
                    fab.Visibility = state;
                }
            }
            LastState = state;
        }

        Android.Widget.AbsListView.IOnScrollListener _scrollListener;
        public class MyScrollListener : Java.Lang.Object, Android.Widget.AbsListView.IOnScrollListener
        {
            SwipeDismissListViewTouchListener _owner;
            public MyScrollListener(SwipeDismissListViewTouchListener owner)
            {
                _owner = owner;
            }
            public void OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount)
            {
            }
            public void OnScrollStateChanged(AbsListView view, ScrollState scrollState)
            {
                // Paused is true only while the finger drags the list. OnTouch returns false while
                // Paused, so rows don't swipe during a scroll.
                _owner.Paused = scrollState == ScrollState.TouchScroll;
                if (scrollState == ScrollState.Idle)
                {
                    if (view is ListViewEx lv)
                    {
                        // When scrolling stops, a pending adapter refresh is consumed once and the
                        // visible rows are redrawn.
                        if ((lv.Adapter as Adapter.ListAdapterEx).Refresh)
                        {
                            (lv.Adapter as Adapter.ListAdapterEx).Refresh = false;
                            lv.InvalidateViews();
                        }

                        // In multi-selection the method returns before the buttons would be shown
                        // again.
                        if (lv.MultiSelection)
                            return;
                    }

                    if (_owner.LastState != ViewStates.Visible)
                        _owner.SetFloatingActionButtonVisibility(ViewStates.Visible);
                }
                else
                {
                    if (_owner.LastState == ViewStates.Visible)
                        _owner.SetFloatingActionButtonVisibility(ViewStates.Invisible);
                }
            }
        }

        Android.Widget.AbsListView.IOnScrollListener makeScrollListener(ListViewEx listView)
        {
            // A pagesize of -1 selects the plain listener. Any other value builds an endless
            // listener whose load and free callbacks go to the list's adapter.
            if (listView != null && listView.ObjectList.pagesize != -1)
            {
                _scrollListener = new EndlessScrollListener(this, listView.ObjectList.pagesize)
                {
                    OnLoadMoreAction = (index, pagesize, totalItemsCount, onEnd) =>
                    {
                        (listView.Adapter as Adapter.ListAdapterEx).LoadMore(index, pagesize, totalItemsCount, onEnd);
                    },
                    OnFreeMoreAction = (index, pagesize) =>
                    {
                        (listView.Adapter as Adapter.ListAdapterEx).FreeMore(index, pagesize);
                    }
                };
            }

            // The fallback is stored in _scrollListener too, so Dispose can release whichever
            // listener was installed.
            if (_scrollListener == null)
                _scrollListener = new MyScrollListener(this);

            return _scrollListener;
        }

        public void SetVisibility(LinearLayout layout, ViewStates state)
        {
            // SetVisibility changes only the layout's direct children, not the layout itself.
            for (int i = 0; i < layout.ChildCount; ++i)
            {
                var child = layout.GetChildAt(i);
                child.Visibility = state;
            }

        }

        /// <summary>
        /// CloseSwipe animates the touched row from its current offset back to 0, resizing the menu
        /// each frame. At the end it shows the hidden menu buttons again, clears row state once no
        /// animation remains, unpauses, and shows the buttons unless a Move arrived during the
        /// animation.
        /// </summary>
        public void CloseSwipe()
        {
            if (_downView == null)
                return;
            Interlocked.Increment(ref _animating);
            // The row is captured into _open/_openMenu because the update callback reads these
            // fields, and a later Down may replace _downView.
            this._open = _downView;
            this._openMenu = _downMenu;
            var animator = ValueAnimator.OfFloat(_downView.TranslationX, 0);
            animator.SetDuration(_animationTime);
            animator.SetInterpolator(interpolator);
            animator.AnimationEnd += (s, e) =>
            {
                if (_last_button != null && _downMenu != null)
                {
                    var _menu = _downMenu as ViewGroup;
                    // The loop stops before the last child: only the other buttons, hidden when
                    // the last button was engaged, are shown again.
                    for (int x = 0; x < _menu.ChildCount - 1; x++)
                    {
                        var child = _menu.GetChildAt(x);
                        child.Visibility = ViewStates.Visible;
                    }
                }
                Interlocked.Decrement(ref _animating);
                // Because this test follows the decrement, only the last animation to finish
                // clears the shared row fields.
                if (_animating == 0)
                {
                    _open = null; _openMenu = null;
                    _downView = null;
                    _downMenu = null;
                    _last_button = null;
                }
                Paused = false;
                if (!_invalidateShow) 
                    SetFloatingActionButtonVisibility(ViewStates.Visible);
            };
            animator.AddUpdateListener(new AnimatorUpdateListener()
            {
                OnAnimationUpdateAction = (valueAnimator) =>
                {
                    // A frame that arrives after another animation's end handler has cleared
                    // _openMenu changes nothing.
                    if (_openMenu != null)
                    {
                        _open.TranslationX = (float)valueAnimator.AnimatedValue;
                        // The menu's width equals the gap the row leaves behind, and its left edge
                        // sits at the shifted row's right edge. For a row at Left 0, width 1080
                        // and translation -300, the menu is 300 wide at x = 780.
                        _openMenu.LayoutParameters.Width = -(int)_open.TranslationX;
                        _openMenu.Left = _open.Left + (int)_open.TranslationX + _open.Width;
                        _open.RequestLayout();
                        _openMenu.RequestLayout();
                    }
                }
            });
            animator.Start();
            // This second end handler disposes the animator and its listeners once it finishes.
            animator.AnimationEnd += ValueAnimator_AnimationEnd;
            // Reset after Start, so only a Move that arrives during this animation stops the
            // buttons from reappearing when it ends.
            _invalidateShow = false;
        }
        View _open = null, _openMenu = null;
        /// <summary>
        /// Slides the touched row fully open to -_viewWidth. It needs _downView to have been set
        /// by a Down, and does nothing when the touched row has no menu.
        /// </summary>
        public void OpenSwipe()
        {
            if (_downMenu == null)
                return;
            Interlocked.Increment(ref _animating);
            // The floating buttons are hidden before the row slides. With three 216 px actions the
            // target is -648.
            SetFloatingActionButtonVisibility(ViewStates.Invisible);
            this._open = _downView;
            this._openMenu = _downMenu;
            var animator = ValueAnimator.OfFloat(_downView.TranslationX, -_viewWidth);
            animator.SetDuration(_animationTime);
            animator.SetInterpolator(interpolator);
            animator.AnimationEnd += (s, e) =>
                {
                    Interlocked.Decrement(ref _animating);
                    if (_animating == 0)
                    {
                        _open = null; _openMenu = null;
                    }
                };
            animator.AddUpdateListener(new AnimatorUpdateListener()
            {
                OnAnimationUpdateAction = (valueAnimator) =>
                {
                    _open.TranslationX = (float)valueAnimator.AnimatedValue;
                    _openMenu.LayoutParameters.Width = -(int)_open.TranslationX;
                    _openMenu.Left = _open.Left + (int)_open.TranslationX + _open.Width;
                    _open.RequestLayout();
                    _openMenu.RequestLayout();
                }
            });
            animator.Start();
            animator.AnimationEnd += ValueAnimator_AnimationEnd;
        }

        void ValueAnimator_AnimationEnd(object sender, EventArgs e)
        {
            // ValueAnimator_AnimationEnd disposes each attached listener, removes them, then
            // disposes the animator itself.
            var animator = sender as ValueAnimator;
            foreach (var item in animator.Listeners)
            {
                item.Dispose();
            }
            animator.RemoveAllListeners();
            animator.Dispose();
            animator = null;
        }

        bool _invalidateShow = false;
        public bool OnTouch(View view, MotionEvent motionEvent)
        {
            // OnTouch returns false, leaving the event to the list, while a ListViewEx cell is
            // being dragged or the list is touch-scrolling.
            if (ListView is ListViewEx && (ListView as ListViewEx).DraggingCell)
                return false;

            if (Paused)
            {
                return false;
            }
            
            switch (motionEvent.ActionMasked)
            {
                case MotionEventActions.Down:
                    if (Paused)
                    {
                        return false;
                    }
                    // Here we return true from the event of finger was down with True.
                    var count = ListView.ChildCount;
                    var location = new int[2];
                    ListView.GetLocationOnScreen(location);
                    _listView_Left = location[0];
                    // Raw screen coordinates become list-relative so they match the children's hit
                    // rects. Only visible children are checked, and the first containing one ends
                    // the loop.
                    var x = (int)motionEvent.RawX - location[0];
                    var y = (int)motionEvent.RawY - location[1];
                    location = null;
                    for (var i = 0; i < count; i++)
                    {
                        View child = ListView.GetChildAt(i);
                        var rect = new Rect();
                        try
                        {
                            child.GetHitRect(rect);
                            if (rect.Contains(x, y))
                            {
                                _downMenu = child.FindViewById<LinearLayout>(Resource.Id.Menu);
                                if (_downMenu != null)
                                {
                                    _actionWidth = ListView.DipsToPixels(72);
                                    // The opening distance scales with the actions present, for
                                    // example 3 × 216 = 648 px.
                                    _viewWidth = _actionWidth * (_downMenu as ViewGroup).ChildCount;
                                    _downView = child.FindViewById<LinearLayout>(Resource.Id.Layout);
                                    ((_downMenu as LinearLayout).LayoutParameters as FrameLayout.LayoutParams).Gravity = GravityFlags.Right;

                                    _edge = (int)_downView.Context.Resources.GetDimension(Resource.Dimension.prefered_navigation_width);

                                    // Touching a row other than the one recorded as open starts a
                                    // close.
                                    if (_open != null && _open != _downView)
                                    {
                                        CloseSwipe();
                                    }
                                }
                                break;
                            }
                        }
                        finally
                        {
                            rect.Dispose();
                            rect = null;
                        }
                    }
                    // For a row found with a menu, the gesture's start X and the row's starting
                    // offset are kept for the Move and Up branches.
                    if (_downView != null)
                    {
                        // Down returns true
                        _downX = motionEvent.RawX;
                        _left = _downView.TranslationX;
                        _velocityTracker = VelocityTracker.Obtain();
                        _velocityTracker.AddMovement(motionEvent);
                    }
                    // The Down is forwarded so the list keeps its normal press handling. Returning
                    // true keeps the rest of the gesture coming here.
                    view.OnTouchEvent(motionEvent);
                    return true;
                case MotionEventActions.Up:
                    {
                        // Pull-to-refresh is enabled again here after the Move branch turned it
                        // off during a horizontal swipe.
                        if (_refresh != null)
                            _refresh.Enabled = true;

                        // Without a touched row, a data-table ListViewEx gets false (event not
                        // consumed) and any other list gets true.
                        if (_downView == null)
                        {
                            if (ListView is ListViewEx)
                            {
                                if ((ListView as ListViewEx).IsDataTable)
                                    return false;
                                return true;
                            }
                            return true;
                        }
                        var deltaX = motionEvent.RawX - _downX;

                        if (_downView != null)
                        {
                            //if we are open there there is a slight differnce. 
                            if (_downMenu == null || _downMenu.Visibility == ViewStates.Visible)
                            {
                                // With the last button engaged, lifting the finger clicks it and
                                // slides the row closed.
                                if (_last_button != null)
                                {
                                    _last_button.PerformClick();
                                    CloseSwipe();
                                    return true;
                                }

                                // For a row that started open: a tap with no movement on a fully
                                // open row closes it, a rightward drag closes it, and anything
                                // else reopens it. For example, _left = -648 and deltaX = 0
                                // closes.
                                if (_left < 0)
                                {
                                    if (deltaX == 0 && _left == -_viewWidth)
                                    {
                                        CloseSwipe();
                                        return true;
                                    }
                                    else if (deltaX > 0)
                                    {
                                        // swipe left ==>
                                        CloseSwipe();
                                    }
                                    else
                                    {
                                        // swipe right <==
                                        OpenSwipe();
                                    }
                                }
                                else
                                {
                                    // A closed row opens only when dragged left farther than one
                                    // action width. With 216 px actions, -250 opens and -100 snaps
                                    // back.
                                    if (deltaX < 0 && deltaX < -_actionWidth)
                                    {
                                        // swipe right <==
                                        OpenSwipe();
                                    }
                                    else
                                    {
                                        // swipe left ==>
                                        CloseSwipe();
                                    }
                                }
                            }
                        }
                        else
                        {
                            Paused = false;
                            return true;
                        }
                        // The drag fields are cleared for the next gesture, and break falls
                        // through to return false.
                        _downX = 0;
                        _swiping = false;
                    }
                    break;
                case MotionEventActions.Move:
                    // trying to swipe action
                    _invalidateShow = true;
                    // With no touched row, the move goes straight to the list's own scrolling.
                    if (_downView == null)
                    {
                        Paused = false;
                        ListView.OnTouchEvent(motionEvent);
                        return true;
                    }

                    if (!Paused)
                    {
                        float deltaX = motionEvent.RawX - _downX;
                        // Past the slop the gesture becomes a swipe: parents stop intercepting,
                        // and the list gets a cancel event so the pressed row loses its highlight.
                        if (Math.Abs(deltaX) > _slop)
                        {
                            _swiping = true;
                            ListView.RequestDisallowInterceptTouchEvent(true);

                            // Cancel ListView's touch (un-highlighting the item)
                            MotionEvent cancelEvent = MotionEvent.Obtain(motionEvent);
                            // The action is Cancel combined with the pointer index shifted into
                            // the pointer-index bits, which start at bit 8.
                            cancelEvent.Action =
                                    MotionEventActions.Cancel |
                                    (MotionEventActions)
                                    (((int)(motionEvent.ActionIndex)) <<
                                                    8);
                            ListView.OnTouchEvent(cancelEvent);
                        }
                        if (_swiping && _downView != null && _downMenu != null && _downMenu.Visibility == ViewStates.Visible)
                        {
                            if (_refresh != null)
                                _refresh.Enabled = false;
                            // Moves are swallowed while an animation holds a row in _open.
                            if (_open != null)
                                return true;
                            // The last button fires when the row's right edge, width + _left +
                            // deltaX, reaches _edge: 1080 + 0 − 900 = 180 ≤ 200. Paused then
                            // blocks touches until CloseSwipe's end handler clears it.
                            if (_last_button != null && _downView.Width + _left + deltaX <= _edge)
                            {
                                Paused = true;
                                _last_button.PerformClick();
                                CloseSwipe();

                                return false;
                            }
                            // A row that started open follows the finger from its starting offset
                            // and is clamped at 0, so it never moves right of closed. A closed row
                            // moves only for leftward drags.
                            if (_left < 0)// close
                            {
                                if (_left + deltaX > 0)
                                {
                                    _downView.TranslationX = 0;
                                }
                                else
                                {
                                    _downView.TranslationX = _left + deltaX;
                                }
                            }
                            else if (deltaX < 0) // open
                            {
                                _downView.TranslationX = deltaX;
                            }

                            if (_downView.TranslationX < 0)
                            {
                                // The last button is engaged when the finger is within three _edge
                                // widths of the list's left edge and the Down was at least
                                // _viewWidth from the screen's left. The row then animates to
                                // follow the finger and the other buttons are hidden.
                                if (motionEvent.RawX - _listView_Left < _edge + _edge + _edge && _downX >= _viewWidth)
                                {
                                    if (_last_button == null)
                                    {
                                        var menu = _downMenu as ViewGroup;
                                        _last_button = menu.GetChildAt(menu.ChildCount - 1);
                                        Interlocked.Increment(ref _animating);
                                        this._open = _downView;
                                        this._openMenu = _downMenu;
                                        // _downX is rebased to the row's right edge minus _edge.
                                        // With width 1080, _edge 200, list left 0 and _left 0 it
                                        // becomes 880, and a finger at RawX 300 gives an animation
                                        // target of 0 + 300 − 880 = −580.
                                        _downX = _downView.Width - _edge + _listView_Left + _left;
                                        var animator = ValueAnimator.OfFloat(_downView.TranslationX, _left + motionEvent.RawX - _downX);
                                        animator.SetDuration(_animationTime);
                                        animator.SetInterpolator(interpolator);
                                        animator.AnimationEnd += (s, e) =>
                                            {
                                                Interlocked.Decrement(ref _animating);
                                                if (_animating == 0)
                                                {
                                                    _open = null; _openMenu = null;
                                                }
                                            };
                                        animator.AddUpdateListener(new AnimatorUpdateListener()
                                        {
                                            OnAnimationUpdateAction = (valueAnimator) =>
                                            {
                                                _open.TranslationX = (float)valueAnimator.AnimatedValue;
                                                _openMenu.LayoutParameters.Width = -(int)_open.TranslationX;
                                                _openMenu.Left = _open.Left + (int)_open.TranslationX + _open.Width;
                                                _open.RequestLayout();
                                                _openMenu.RequestLayout();
                                            }
                                        });
                                        animator.Start();
                                        animator.AnimationEnd += ValueAnimator_AnimationEnd;
                                        for (int i = 0; i < menu.ChildCount - 1; ++i)
                                        {
                                            var child = menu.GetChildAt(i);
                                            child.Visibility = ViewStates.Invisible;
                                        }
                                        return true;
                                    }
                                }
                                else
                                {
                                    // Moving back out of the zone disengages the last button and
                                    // shows the other buttons again.
                                    if (_last_button != null)
                                    {
                                        var _menu = _downMenu as ViewGroup;
                                        for (int j = 0; j < _menu.ChildCount - 1; j++)
                                        {
                                            var child = _menu.GetChildAt(j);
                                            child.Visibility = ViewStates.Visible;
                                        }
                                        _last_button = null;
                                    }
                                }
                                // As in the animation frames, the menu's width and left edge
                                // follow the row's current offset.
                                _downMenu.LayoutParameters.Width = -(int)_downView.TranslationX;
                                _downMenu.Left = _downView.Left + (int)_downView.TranslationX + _downView.Width;
                                _downMenu.RequestLayout();
                                return true;
                            }
                        }
                    }
                    break;
            }
            return false;
        }
    }
}
