// Replacement for MvvmCross written for this project: platform-neutral colors.
namespace MvvmCross.UI
{
    /// <summary>An RGBA color. A class compared by reference, as callers expect (see MvxColors).</summary>
    public class MvxColor
    {
        public MvxColor(int red, int green, int blue, int alpha = 255)
        {
            R = red & 0xFF;
            G = green & 0xFF;
            B = blue & 0xFF;
            A = alpha & 0xFF;
        }

        public int R { get; }
        public int G { get; }
        public int B { get; }
        public int A { get; }

        /// <summary>0xAARRGGBB as an int (the form Android's Color takes).</summary>
        public int ARGB => (A << 24) | (R << 16) | (G << 8) | B;

        public override string ToString() => $"#{ARGB:X8}";
    }

    /// <summary>Named colors; each is one shared instance.</summary>
    public static class MvxColors
    {
        public static readonly MvxColor White = new MvxColor(255, 255, 255);
        public static readonly MvxColor Black = new MvxColor(0, 0, 0);
        public static readonly MvxColor Transparent = new MvxColor(0, 0, 0, 0);
    }
}
