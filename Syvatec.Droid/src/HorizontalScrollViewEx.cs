using Android.Content;
using Android.Views;
using Android.Widget;

namespace Syvatec.Droid
{
    /// <summary>
    /// Scroller of the non-fixed columns of one data-table row. It only follows the header, which
    /// copies its ScrollX to every row, and leaves touches to the list so rows can be clicked and
    /// swiped.
    /// </summary>
    public class HorizontalScrollViewEx : HorizontalScrollView
    {
        public HorizontalScrollViewEx(Context context) : base(context)
        {
        }

        public override bool OnInterceptTouchEvent(MotionEvent ev) => false;

        public override bool OnTouchEvent(MotionEvent e) => false;
    }
}
