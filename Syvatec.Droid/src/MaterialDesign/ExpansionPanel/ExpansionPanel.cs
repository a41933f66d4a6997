/*
 * A LinearLayout that grows and shrinks along its orientation between a closed size and an open
 * size. The open size comes from SetDynamicHeight when that returns a value, or else from
 * measuring the first child. Expand, Collapse, Toggle and Move either set the size at once or
 * build a ValueAnimator in CreateExpandAnimator. That animator writes the size into
 * LayoutParameters on every frame, scrolls the enclosing scroll view so the parent stays visible,
 * and reports start, end, open and close to the listener. isAnimating, set by the animator
 * callbacks, makes new requests return while one runs. OnMeasure lets an open panel follow size
 * changes of its child, and the saved state carries the current size and the full-screen flag of
 * View.
 */
using System;
using System.Linq;
using Android.Animation;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Plugin.CurrentActivity;
using Syvatec.Droid.MaterialDesign;

namespace Syvatec.Droid.MaterialDesign.ExpansionPanel
{
   internal class ExpansionPanel : LinearLayout
   {
      /// <summary>
      /// Used when the el_duration attribute is absent; ValueAnimator takes durations in
      /// milliseconds.
      /// </summary>
      public const int DEFAULT_DURATION = 200;
      private const bool DEFAULT_EXPANDED = false;

      private ExpansionPanelView _expansionPanelView;

      public ExpansionPanelView View
      {
         get => _expansionPanelView;
         set { _expansionPanelView = value; }
      }


      /// <summary>
      /// Used by the overloads without a duration argument; SetDuration refuses negative values.
      /// </summary>
      private int duration;
      private bool defaultExpanded = DEFAULT_EXPANDED;
      private int defaultChildIndex;
      private int defaultPosition;
      /// <summary>
      /// Collapsed size in pixels. InitLayout resets it to 0, and any size above it counts as
      /// expanded.
      /// </summary>
      private int closePosition;
      private Interfaces.IExpandableLayoutListener listener;
      private ExpandableSavedState savedState;
      /// <summary>
      /// Open size in pixels: the target of Expand and the upper bound that Move accepts.
      /// </summary>
      private int layoutSize;
      /// <summary>
      /// True from an animator's start callback to its end callback; Expand, Collapse and Move
      /// return while it is set.
      /// </summary>
      private bool isAnimating;
      private ViewTreeObserver.IOnGlobalLayoutListener mGlobalLayoutListener;
      private ITimeInterpolator interpolator = new Android.Views.Animations.LinearInterpolator();

      public ExpansionPanel(Context context) : base(context)
      {
         Init(context, null, 0);
      }

      public ExpansionPanel(Context context, IAttributeSet attrs) : base(context, attrs)
      {
         // attrs is passed on, so XML attributes set on the panel take effect.
         Init(context, attrs, 0);
      }

      public ExpansionPanel(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
      {
         Init(context, attrs, defStyleAttr);
      }

      public ExpansionPanel(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
      {
         Init(context, attrs, defStyleAttr);
      }


      #region Dispose
      protected override void Dispose(bool disposing)
      {
         if (disposing)
         {
            // The interpolator is a Java peer, so it is released only on an explicit dispose; the
            // references below are cleared in both cases.
            interpolator?.Dispose();
         }

         interpolator = null;
         listener = null;
         mGlobalLayoutListener = null;
         View = null;
         savedState = null;
         base.Dispose(disposing);
      }
      #endregion


      private void Init(Context context, IAttributeSet attrs, int defStyleAttr)
      {
         // With attrs null, as in the one-argument constructor, every read below falls back to its
         // default. The TypedArray must be recycled once the values have been read.
         TypedArray a = context.ObtainStyledAttributes(attrs, Resource.Styleable.ExpansionPanel, defStyleAttr, 0);
         duration = a.GetInteger(Resource.Styleable.ExpansionPanel_el_duration, DEFAULT_DURATION);
         defaultExpanded = a.GetBoolean(Resource.Styleable.ExpansionPanel_el_expanded, DEFAULT_EXPANDED);
         defaultChildIndex = a.GetInteger(Resource.Styleable.ExpansionPanel_el_childIndex, Int32.MaxValue);
         defaultPosition = a.GetDimensionPixelSize(Resource.Styleable.ExpansionPanel_el_defaultPosition, Int32.MinValue);
         var animationType = a.GetInteger(Resource.Styleable.ExpansionPanel_el_animationType, (int)ExpansionPanelUtils.AnimatorType.LINEAR);
         a.Recycle();
         // el_animationType selects the interpolator, linear by default; SetInterpolator can
         // replace it later.
         this.interpolator = ExpansionPanelUtils.CreateInterpolator(animationType);

         // This only sets the flag. When it is true, the first OnMeasure measures the child and
         // opens the panel to that size.
         IsExpanded = defaultExpanded;
      }

      /// <summary>
      /// Apply positions as how big it should be - WIDTH/HEIGHT
      /// </summary>
      public System.Func<int?> SetDynamicHeight { get; set; }

      protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
      {
         // The ExpansionPanel is open, check for changes in the size of the child
         // Normally these changes are handled by AnimatorUpdateListener().
         // However here we need to change the OPEN position during the animation.
         if (IsExpanded)
         {
            // Only the first child is measured; any other children do not affect the open size.
            View childView = GetChildAt(0);
            if (childView != null)
            {
               int p = layoutSize;
               // In vertical mode a non-null SetDynamicHeight value keeps p at layoutSize, because
               // Expand and SetExpanded apply that value themselves. The delegate is called twice
               // here.
               if (IsVertical && SetDynamicHeight != null && SetDynamicHeight() != null)
               {
                  // nothing to do
               }
               else
               {
                  // A spec of 0 is UNSPECIFIED with size 0, so the child reports its natural size
                  // along both axes.
                  childView.Measure(0, 0);
                  p = IsVertical ? childView.MeasuredHeight : childView.MeasuredWidth;
               }

               // For example, if the child grows from 300 to 420 pixels while the panel is open,
               // layoutSize becomes 420. It is written to LayoutParameters before base.OnMeasure,
               // so this same pass already uses the new size.
               if (p != layoutSize)
               {
                  layoutSize = p;
                  SetLayoutSize(layoutSize);
               }

            }
         }
         base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
      }

      protected override IParcelable OnSaveInstanceState()
      {
         // Size is the measured size at save time, not layoutSize; View must be set, because its
         // full-screen flag is read here.
         var state = new ExpandableSavedState(base.OnSaveInstanceState())
         {
            Size = CurrentPosition,
            InFullScreen = View.InFullScreen
         };
         return state;
      }

      protected override void OnRestoreInstanceState(IParcelable state)
      {
         // States not written by this class go straight to the base, and no size is restored.
         if (!(state is ExpandableSavedState))
         {
            base.OnRestoreInstanceState(state);
            return;
         }

         ExpandableSavedState s = (ExpandableSavedState)state;
         base.OnRestoreInstanceState(s.SuperState);
         savedState = s;
         // The saved size becomes both the open target and the current layout size.
         layoutSize = s.Size;
         SetLayoutSize(layoutSize);

         if (s.InFullScreen)
         {
            // In full screen the restored size stays applied, but the panel is still marked as
            // collapsed.
            View.InFullScreen = true;
            IsExpanded = false;
            return;
         }

         // For example, a saved size of 0 with closePosition 0 restores a collapsed panel, and 350
         // restores an expanded one.
         IsExpanded = !(s.Size == closePosition);
      }



      /// <summary>
      /// Save and Restore expose the state round-trip so that owners can keep panel state
      /// themselves.
      /// </summary>
      public IParcelable Save()
      {
         return OnSaveInstanceState();
      }

      public void Restore(IParcelable state)
      {
         OnRestoreInstanceState(state);
      }

      public void SetListener(Interfaces.IExpandableLayoutListener listener)
      {
         this.listener = listener;
      }

      public void Toggle()
      {
         Toggle(duration, interpolator);
      }

      public void Toggle(long duration, ITimeInterpolator interpolator)
      {
         // The choice rests on the last measured size: anything above closePosition collapses,
         // otherwise it expands.
         if (closePosition < CurrentPosition)
         {
            Collapse(duration, interpolator);
         }
         else
         {
            Expand(duration, interpolator);
         }
      }

      public void Expand()
      {
         // A request made during an animation is dropped, not queued.
         if (isAnimating)
         {
            return;
         }

         // When the value from SetDynamicHeight is non-null, it becomes the target layoutSize.
         int? dynamicHeight = SetDynamicHeight?.Invoke();
         if (dynamicHeight != null)
         {
            layoutSize = dynamicHeight.Value;
         }
         else
         {
            // Without a child, layoutSize keeps its previous value as the target.
            View childView = GetChildAt(0);
            if (childView != null)
            {
               childView.Measure(0, 0);
               layoutSize = IsVertical ? childView.MeasuredHeight : childView.MeasuredWidth;
            }
         }
         // This path always animates, even when duration is 0.
         CreateExpandAnimator(CurrentPosition, layoutSize, duration, interpolator).Start();

      }

      public void Expand(long duration, ITimeInterpolator interpolator)
      {
         if (isAnimating)
         {
            return;
         }

         // Unlike Expand(), this overload does not measure the child; without a dynamic height it
         // reuses the last layoutSize.
         int? dynamicHeight = SetDynamicHeight?.Invoke();
         if (dynamicHeight != null)
         {
            layoutSize = dynamicHeight.Value;
         }

         if (duration <= 0)
         {
            // Move sets the size immediately when duration is not positive, without animator
            // callbacks or listener events.
            Move(layoutSize, duration, interpolator);
         }
         else
         {
            CreateExpandAnimator(CurrentPosition, layoutSize, duration, interpolator).Start();
         }
      }

      public void Collapse()
      {
         if (isAnimating)
         {
            return;
         }

         CreateExpandAnimator(CurrentPosition, closePosition, duration, interpolator).Start();
      }

      public void Collapse(long duration, ITimeInterpolator interpolator)
      {
         if (isAnimating)
         {
            return;
         }

         if (duration <= 0)
         {
            // Goes through Move, whose range check ignores a negative closePosition.
            Move(closePosition, duration, interpolator);
         }
         else
         {
            CreateExpandAnimator(CurrentPosition, closePosition, duration, interpolator).Start();
         }
      }

      public void SetDuration(int duration)
      {
         if (duration < 0)
         {
            // Zero is accepted; the overloads without a duration argument still build an animator
            // for it.
            throw new Exception("Animators cannot have negative duration: " + duration);
         }
         this.duration = duration;
      }

      public void SetExpanded(bool expanded)
      {
         var state = CurrentPosition;
         // The dynamic height is asked for only when expanding.
         int? dynamicHeight = expanded ? SetDynamicHeight?.Invoke() : null;
         if (dynamicHeight != null)
         {
            layoutSize = dynamicHeight.Value;
         }
         IsExpanded = expanded;
         // Applied at once, without animation or listener events. If layoutSize is still 0 when
         // expanding, the next OnMeasure grows the panel to the child's size.
         SetLayoutSize(expanded ? layoutSize : closePosition);
         RequestLayout();
      }

      public bool IsExpanded { get; set; }

      public void SetInterpolator(ITimeInterpolator interpolator)
      {
         this.interpolator = interpolator;
      }

      public void InitLayout()
      {
         // Resets both ends to 0 before measuring, so an open panel then takes its size from its
         // child in OnMeasure.
         closePosition = 0;
         layoutSize = 0;
         savedState = null;
         if (IsVertical)
         {
            // The cross axis is held at its current size, and the main axis is left unspecified so
            // that the content can report its full extent.
            Measure(MeasureSpec.MakeMeasureSpec(Width, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(Height, MeasureSpecMode.Unspecified));
         }
         else
         {
            Measure(MeasureSpec.MakeMeasureSpec(Width, MeasureSpecMode.Unspecified), MeasureSpec.MakeMeasureSpec(Height, MeasureSpecMode.Exactly));
         }
      }

      public void Move(int position)
      {
         Move(position, duration, interpolator);
      }

      public void Move(int position, long duration, ITimeInterpolator interpolator)
      {
         // Positions outside 0 to layoutSize are ignored. With layoutSize 400, Move(500) does
         // nothing, while Move(200) goes to 200 and, with closePosition 0, marks the panel
         // expanded.
         if (isAnimating || (0 > position || layoutSize < position))
         {
            return;
         }
         if (duration <= 0)
         {
            IsExpanded = position > closePosition;
            SetLayoutSize(position);
            RequestLayout();
            return;
         }

         ValueAnimator animator;
         // A null interpolator argument falls back to the panel's own interpolator.
         if (interpolator == null)
            animator = CreateExpandAnimator(CurrentPosition, position, duration, this.interpolator);
         else
            animator = CreateExpandAnimator(CurrentPosition, position, duration, interpolator);

         animator.Start();

      }

      public int ClosePosition
      {
         get => closePosition;
         set { closePosition = value; }
      }

      public int CurrentPosition
      {
         // Reflects the last measure pass, not a size just written to LayoutParameters that has
         // not been laid out yet.
         get
         {
            if (!IsVertical)
            {
               return MeasuredWidth;
            }
            return MeasuredHeight;
         }
      }

      private bool IsVertical => Orientation == Orientation.Vertical;

      /// <summary>
      /// Writes LayoutParameters only, so it needs the view to be attached to a parent; callers
      /// outside OnMeasure follow it with RequestLayout.
      /// </summary>
      private void SetLayoutSize(int size)
      {
         if (IsVertical)
         {
            LayoutParameters.Height = size;
         }
         else
         {
            LayoutParameters.Width = size;
         }
      }

      private ValueAnimator CreateExpandAnimator(int from, int to, long duration, ITimeInterpolator interpolator)
      {

         // The per-frame scrolling uses parent, so it only runs with a LinearLayout parent and a
         // scroll view.
         LinearLayout parent = Parent as LinearLayout;
         // find scrollview
         var scrollview = SyvatecActivity.Activity?.CurrentDynamicFragment?._scrollview;
         // The scroll view's position in the window is taken once, when the animator is built, and
         // every frame below measures against it.
         int[] scroll_location = null;
         if (scrollview != null)
         {
            scroll_location = new int[2];
            scrollview.GetLocationInWindow(scroll_location);
         }

         // The animator interpolates whole pixel sizes from the current size to the target.
         ValueAnimator valueAnimator = ValueAnimator.OfInt(from, to);
         valueAnimator.SetDuration(duration);
         valueAnimator.SetInterpolator(interpolator);
         valueAnimator.AddUpdateListener(new Listeners.AnimatorUpdateListener
         {
            OnAnimationUpdateAction = (ValueAnimator animator) =>
            {
               if (IsVertical)
               {
                  LayoutParameters.Height = (int)animator.AnimatedValue;
               }
               else
               {
                  LayoutParameters.Width = (int)animator.AnimatedValue;
               }

               RequestLayout();
               // View, the associated ExpansionPanelView, must be set, because each frame also
               // asks it to lay out again.
               View.RequestLayout();

               // keep as much component in focused - does bubble up to the dynamic scrollview
               if (IsVertical && (scrollview != null) && (parent != null))
               {
                  // The scroll view's drawing rect gives its scroll offset and visible height. The
                  // parent's window position, minus the scroll view's, converts the parent into
                  // the scroll view's content coordinates.
                  Rect focusRect = new Rect();
                  int[] consolidated_location = new int[2];

                  // Initialize the Rect with the visible area of comp1
                  // focusRect contains (Top/Left/Right/Bottom) stuff
                  // in context of the window (excludes title bar AND status bar)
                  scrollview.GetDrawingRect(focusRect);

                  // Gets the location (top/left) of the container relative to the position of the window (excludes title/status bar)
                  // must add out first location (the scrollview) so that they are in perspective with each other
                  parent.GetLocationInWindow(consolidated_location);

                  // “move” the top of focusArea to include the position (above the scroll view into its visible area)
                  // “move” the bottom of focusArea to include to entire bottom part of comp2
                  int scroll = (focusRect.Top + consolidated_location[1] - scroll_location[1])
                                    + parent.Height - focusRect.Bottom + scrollview.PaddingTop / 2 + scrollview.PaddingBottom;

                  // only scroll if required
                  if (scroll > 0)
                  {
                     // For example, a drawing rect from 100 to 900, the parent at window y 600,
                     // the scroll view at window y 100, a parent height of 500 and no padding give
                     // (100 + 600 - 100) + 500 - 900 = 200. ScrollY becomes 300 and the parent's
                     // bottom is in view. A result of 0 or less means the bottom is already
                     // visible, and nothing scrolls.
                     scrollview.ScrollY = focusRect.Top + scroll;
                  }
                  // Rect is a Java object, so each frame's instance is disposed right away instead
                  // of waiting for collection.
                  focusRect.Dispose();
                  focusRect = null;

                  consolidated_location = null;
               }
            }
         });
         valueAnimator.AddListener(new Listeners.AnimatorListener
         {
            OnAnimationStartAction = (animator) =>
            {
               isAnimating = true;
               if (listener != null)
               {
                  listener.OnAnimationStart();
                  // The target is compared with layoutSize before closePosition, so when both are
                  // equal, for example both 0, the listener hears OnPreOpen.
                  if (layoutSize == to)
                  {
                     listener.OnPreOpen();
                  }
                  else if (closePosition == to)
                  {
                     listener.OnPreClose();
                  }
               }
            },
            OnAnimationEndAction = (animator) =>
            {
               isAnimating = false;
               // The final state depends only on the target: any size above closePosition counts
               // as expanded.
               IsExpanded = to > closePosition;

               // move back to where the screen was
               if (IsVertical && (scrollview != null) && (parent != null))
               {
                  // The final scroll uses the same calculation as the frames, but it is queued on
                  // the scroll view instead of running inside the end callback, and it keeps the
                  // horizontal scroll.
                  scrollview.Post(() =>
                  {
                     Rect focusRect = new Rect();
                     int[] consolidated_location = new int[2];

                     // Initialize the Rect with the visible area of comp1
                     // focusRect contains (Top/Left/Right/Bottom) stuff
                     // in context of the window (excludes title bar AND status bar)
                     scrollview.GetDrawingRect(focusRect);

                     // Gets the location (top/left) of the container relative to the position of the window (excludes title/status bar)
                     // must add out first location (the scrollview) so that they are in perspective with each other
                     parent.GetLocationInWindow(consolidated_location);

                     // “move” the top of focusArea to include the position (above the scroll view into its visible area)
                     // “move” the bottom of focusArea to include to entire bottom part of comp2
                     int offset = (focusRect.Top + consolidated_location[1] - scroll_location[1])
                                       + parent.Height - focusRect.Bottom + scrollview.PaddingTop / 2 + scrollview.PaddingBottom;

                     // only scroll if required
                     if (offset > 0)
                     {
                        scrollview.ScrollTo(scrollview.ScrollX, focusRect.Top + offset);
                     }
                     focusRect.Dispose();
                     focusRect = null;

                     consolidated_location = null;
                  });
               }

               if (listener != null)
               {
                  listener.OnAnimationEnd();
                  // As at the start, layoutSize is checked first, so the listener hears OnOpened
                  // when both ends are equal.
                  if (to == layoutSize)
                  {
                     listener.OnOpened();
                  }
                  else if (to == closePosition)
                  {
                     listener.OnClosed();
                  }
               }

            },
         });

         // This handler releases the animator after it ends, so each animator created here runs
         // once.
         valueAnimator.AnimationEnd += ValueAnimator_AnimationEnd;

         return valueAnimator;
      }

      private void ValueAnimator_AnimationEnd(object sender, EventArgs e)
      {
         ValueAnimator vA = sender as ValueAnimator;

         // remove event listeners
         foreach (var l in vA.Listeners)
         {
            // The listeners are Java peers, so each is disposed before they are removed and the
            // animator itself is released.
            l.Dispose();
         }
         vA.RemoveAllListeners();
         vA.Dispose();
         vA = null;
      }

      private void NotifyListeners()
      {
         if (listener == null)
         {
            return;
         }

         listener.OnAnimationStart();
         if (IsExpanded)
         {
            listener.OnPreOpen();
         }
         else
         {
            listener.OnPreClose();
         }

         mGlobalLayoutListener = new Listeners.OnGlobalLayoutListener
         {
            OnGlobalLayoutAction = () =>
            {
               ViewTreeObserver.RemoveOnGlobalLayoutListener(mGlobalLayoutListener);
               listener.OnAnimationEnd();
               if (IsExpanded)
               {
                  listener.OnOpened();
               }
               else
               {
                  listener.OnClosed();
               }
            }
         };
         ViewTreeObserver.AddOnGlobalLayoutListener(mGlobalLayoutListener);
      }
   }
}
