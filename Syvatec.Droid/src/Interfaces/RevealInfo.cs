/*
 * RevealInfo holds a reveal's centre, start and end radii and a weak reference to a view, all
 * passed to the constructor. Target is a separate settable property, and HasTarget checks only
 * that property.
 */
using Android.Views;

namespace Syvatec.Droid.Interfaces
{
    public class RevealInfo
    {
        public int centerX;
        public int centerY;
        public float startRadius;
        public float endRadius;
        public System.WeakReference<View> target;

        public RevealInfo(int centerX, int centerY, float startRadius, float endRadius, System.WeakReference<View> target)
        {
            this.centerX = centerX;
            this.centerY = centerY;
            this.startRadius = startRadius;
            this.endRadius = endRadius;
            this.target = target;
        }

        public View Target { get; set; }
        public bool HasTarget()
        {
            return Target != null;
        }
    }
}
