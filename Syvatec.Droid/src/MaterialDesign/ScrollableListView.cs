using Android.Content;
using Android.Views;
using Android.Widget;

namespace Syvatec.Droid.MaterialDesign
{
   internal class ScrollableListView : ListView
   {
      public ScrollableListView(Context context) : base(context)
      {
      }

      /// <summary>
      /// This method is used to stop the ScrollView eating all the touch events from the child controls
      /// </summary>
      /// <param name="ev"></param>
      /// <returns></returns>
      public override bool OnInterceptTouchEvent(MotionEvent ev)
      {
         // On touch down, the scrolling ancestor is told not to intercept the rest of the gesture,
         // so this list scrolls. Returning false lets children still get their events.
         if (ev.ActionMasked == MotionEventActions.Down)
         {
            Parent?.RequestDisallowInterceptTouchEvent(true);
         }
         return false;
      }
   }
}
