using Android.Content;
using Android.Graphics;
using Android.Widget;

namespace Syvatec.Droid
{
    /// <summary>
    /// The dimmed layer laid behind an open sheet; MaterialSheetFab shows and hides it and closes
    /// the sheet when it is touched.
    /// </summary>
    public class DimOverlayFrameLayout : FrameLayout
    {
        /// <summary>
        /// Black at alpha 102 of 255, about 40%.
        /// </summary>
        private static readonly Color DIM_COLOR = Color.Argb(102, 0, 0, 0);

        public DimOverlayFrameLayout(Context context) : base(context)
        {
            SetBackgroundColor(DIM_COLOR);
            Clickable = true;
        }
    }
}
