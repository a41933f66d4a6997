using Android.Content;
using Android.Graphics;
using Android.Support.Design.Widget;
using Android.Views;
using Syvatec.Droid.Interfaces;
using Syvatec.Droid.Utils;

namespace Syvatec.Droid
{
    /// <summary>
    /// A floating action button whose icon is a glyph of the icon font, drawn centred on top of
    /// the button at half its size.
    /// </summary>
    public class FloatingActionButtonEx : FloatingActionButton, IAnimatedFab
    {
        private string _icon;
        private Color _iconColor = Color.White;

        public FloatingActionButtonEx(Context context) : base(context)
        {
        }

        public string Icon
        {
            get { return _icon; }
            set { _icon = value; Invalidate(); }
        }

        public Color IconColor
        {
            get { return _iconColor; }
            set { _iconColor = value; Invalidate(); }
        }

        /// <summary>
        /// Places the button at the given translation before showing it.
        /// </summary>
        public void Show(float translationX, float translationY)
        {
            TranslationX = translationX;
            TranslationY = translationY;
            Show();
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            if (!string.IsNullOrEmpty(_icon))
                DrawIcon.FromFont(canvas, _icon, System.Math.Min(Width, Height) / 2, _iconColor, 0, 0, Width, Height);
        }
    }
}
