// Stand-in for the Android platform, written for this project: Android.Graphics and Android.Graphics.Drawables.
// Values (colours, rectangles, points) are real; drawing is a no-op; bitmaps are blank, sized buffers.
using System;
using System.Globalization;
using Android.Content;
using Android.Content.Res;
using Android.Runtime;

namespace Android.Graphics
{
    public struct Color : IEquatable<Color>
    {
        uint _argb;
        public Color(int argb) { _argb = (uint)argb; }
        public Color(int r, int g, int b) : this(r, g, b, 255) { }
        public Color(int r, int g, int b, int a) { _argb = ((uint)(a & 255) << 24) | ((uint)(r & 255) << 16) | ((uint)(g & 255) << 8) | (uint)(b & 255); }
        public Color(byte r, byte g, byte b, byte a) : this((int)r, g, b, a) { }
        public byte A { get => (byte)(_argb >> 24); set => _argb = (_argb & 0x00FFFFFF) | ((uint)value << 24); }
        public byte R { get => (byte)(_argb >> 16); set => _argb = (_argb & 0xFF00FFFF) | ((uint)value << 16); }
        public byte G { get => (byte)(_argb >> 8); set => _argb = (_argb & 0xFFFF00FF) | ((uint)value << 8); }
        public byte B { get => (byte)_argb; set => _argb = (_argb & 0xFFFFFF00) | value; }
        public int ToArgb() => (int)_argb;
        public static implicit operator int(Color c) => (int)c._argb;
        public static bool operator ==(Color a, Color b) => a._argb == b._argb;
        public static bool operator !=(Color a, Color b) => a._argb != b._argb;
        public bool Equals(Color o) => o._argb == _argb;
        public override bool Equals(object obj) => obj is Color c && Equals(c);
        public override int GetHashCode() => (int)_argb;
        public override string ToString() => "#" + _argb.ToString("X8");
        public static Color Argb(int a, int r, int g, int b) => new Color(r, g, b, a);
        public static int GetAlphaComponent(int c) => (c >> 24) & 255;
        public static int GetRedComponent(int c) => (c >> 16) & 255;
        public static int GetGreenComponent(int c) => (c >> 8) & 255;
        public static int GetBlueComponent(int c) => c & 255;
        public static Color ParseColor(string s)
        {
            if (string.IsNullOrEmpty(s)) throw new Java.Lang.IllegalArgumentException("Unknown color");
            if (s[0] != '#')
            {
                // Only the names of this struct's static colour properties are accepted, so a name
                // such as green throws here but is accepted by Android.
                var named = typeof(Color).GetProperty(s, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.IgnoreCase);
                if (named?.PropertyType == typeof(Color)) return (Color)named.GetValue(null);
                throw new Java.Lang.IllegalArgumentException("Unknown color");
            }
            var h = s.Substring(1);
            // The three- and four-digit short forms are widened here, for example #F0A becomes
            // #FF00AA. Android accepts only six or eight hex digits and throws for these forms.
            if (h.Length == 3 || h.Length == 4) { var e = ""; foreach (var ch in h) e += new string(ch, 2); h = e; }
            if (!uint.TryParse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v) || (h.Length != 6 && h.Length != 8))
                throw new Java.Lang.IllegalArgumentException("Unknown color");
            return new Color((int)(h.Length == 6 ? v | 0xFF000000 : v));
        }
        public static Color Black => new Color(unchecked((int)0xFF000000)); public static Color White => new Color(-1);
        public static Color Transparent => new Color(0); public static Color Red => new Color(unchecked((int)0xFFFF0000));
        public static Color Blue => new Color(unchecked((int)0xFF0000FF));
        public static Color Silver => new Color(unchecked((int)0xFFC0C0C0));
    }

    public class Rect : Java.Lang.Object
    {
        public int Left, Top, Right, Bottom;
        public Rect() { }
        public Rect(int left, int top, int right, int bottom) { Set(left, top, right, bottom); }
        public void Set(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public int Width() => Right - Left;
        public bool Contains(int x, int y) => x >= Left && x < Right && y >= Top && y < Bottom;
        public override string ToString() => $"Rect({Left}, {Top} - {Right}, {Bottom})";
    }
    public class RectF : Java.Lang.Object
    {
        public float Left, Top, Right, Bottom;
        public RectF(float left, float top, float right, float bottom) { Set(left, top, right, bottom); }
        public void Set(float left, float top, float right, float bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
    }
    public class Point : Java.Lang.Object
    {
        public int X, Y;
        public Point() { }
        public void Set(int x, int y) { X = x; Y = y; }
    }

    [Flags] public enum PaintFlags { AntiAlias = 1, Dither = 4 }

    public class Paint : Java.Lang.Object
    {
        public enum Align { Left }
        public enum Style { Fill }
        public enum Cap { Round }
        public enum Join { Round }
        public sealed class FontMetrics : Java.Lang.Object { public float Ascent, Descent, Top, Bottom; }
        public Paint() { }
        public Paint(PaintFlags flags) { Flags = flags; AntiAlias = flags.HasFlag(PaintFlags.AntiAlias); }
        public PaintFlags Flags { get; set; }
        public Color Color { get; set; } = Color.Black;
        public float TextSize { get; set; } = 12;
        public Align TextAlign { get; set; }
        public bool AntiAlias { get; set; }
        public Cap StrokeCap { get; set; }
        public Join StrokeJoin { get; set; }
        public Typeface Typeface { get; set; }
        public Shader Shader { get; set; }
        public void SetStyle(Style s) => PaintStyle = s;
        public Style PaintStyle { get; set; }
        public void SetTypeface(Typeface t) => Typeface = t;
        public Shader SetShader(Shader s) => Shader = s;
        public PathEffect PathEffect { get; set; }
        public PathEffect SetPathEffect(PathEffect e) => PathEffect = e;
        /// <summary>
        /// The width is an estimate of 0.55 times the text size for each character, not a
        /// measurement from a font, so 10 characters at size 12 give 66.
        /// </summary>
        public float MeasureText(string text) => (text?.Length ?? 0) * TextSize * 0.55f;
        public float MeasureText(string text, int start, int end) => (end - start) * TextSize * 0.55f;
        /// <summary>
        /// The text itself is ignored, and the top here is the positive 0.9 times the size, whereas
        /// Android's bounds are measured from the baseline with a negative top for glyphs that rise
        /// above it.
        /// </summary>
        public void GetTextBounds(string text, int start, int end, Rect bounds) => bounds.Set(0, (int)-Ascent(), (int)MeasureText(text, start, end), (int)Descent());
        public float Ascent() => -TextSize * 0.9f;
        public float Descent() => TextSize * 0.25f;
        public FontMetrics GetFontMetrics() => new FontMetrics { Ascent = Ascent(), Descent = Descent(), Top = Ascent(), Bottom = Descent() };
    }

    public class Canvas : Java.Lang.Object
    {
        public Canvas(Bitmap bitmap) { Bitmap = bitmap; }
        public Bitmap Bitmap { get; private set; }
        public int Width => Bitmap?.Width ?? 0; public int Height => Bitmap?.Height ?? 0;
        public Rect ClipBounds => new Rect(0, 0, Width, Height);
        public int Save() => 1; public void RestoreToCount(int c) { }
        public bool ClipPath(Path p) => true;
        public void DrawRoundRect(float l, float t, float r, float b, float rx, float ry, Paint p) { } public void DrawCircle(float cx, float cy, float r, Paint p) { }
        public void DrawPath(Path path, Paint p) { }
        public void DrawText(string text, float x, float y, Paint p) { }
        public void DrawBitmap(Bitmap b, Matrix m, Paint p) { }
    }

    public sealed class Bitmap : Java.Lang.Object
    {
        public enum Config { Argb8888 }
        public enum CompressFormat { Jpeg }
        Bitmap(int w, int h) { Width = w; Height = h; }
        public int Width { get; } public int Height { get; }
        public bool IsRecycled { get; private set; }
        public Config GetConfig() => Config.Argb8888;
        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height);
        public static Bitmap CreateBitmap(Bitmap src, int x, int y, int width, int height) => new Bitmap(width, height);
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) => new Bitmap(dstWidth, dstHeight);
        public void Recycle() => IsRecycled = true;
    }

    public class Matrix : Java.Lang.Object
    {
        public enum ScaleToFit { Center }
        /// <summary>
        /// Nothing is computed or stored here: SetRectToRect and Invert only report success, and
        /// Invert leaves the inverse matrix as it was, whereas Android fills in both matrices.
        /// </summary>
        public bool SetRectToRect(RectF src, RectF dst, ScaleToFit stf) => true;
        public bool Invert(Matrix inverse) => true;
        public void SetTranslate(float dx, float dy) { }
    }

    public class Path : Java.Lang.Object
    {
        public enum Direction { Cw }
        public void Reset() { } public void Close() { }
        public void MoveTo(float x, float y) { } public void LineTo(float x, float y) { }
        public void AddCircle(float x, float y, float r, Direction d) { }
        public void Transform(Matrix m) { }
    }

    public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }
    public sealed class Typeface : Java.Lang.Object
    {
        Typeface(string family, TypefaceStyle style) { Family = family; Style = style; }
        public string Family { get; } public TypefaceStyle Style { get; }
        public static readonly Typeface Default = new Typeface("sans-serif", TypefaceStyle.Normal);
        public static Typeface Create(Typeface family, TypefaceStyle style) => new Typeface(family?.Family ?? "sans-serif", style);
        public static Typeface DefaultFromStyle(TypefaceStyle style) => new Typeface("sans-serif", style);
        /// <summary>A typeface over an asset font file; like the device, a missing file is an error.</summary>
        public static Typeface CreateFromAsset(AssetManager mgr, string path)
        {
            if (!mgr.Exists(path)) throw new Java.Lang.RuntimeException("Font asset not found " + path);
            return new Typeface(path, TypefaceStyle.Normal);
        }
    }

    public class ColorFilter : Java.Lang.Object { }

    public class Shader : Java.Lang.Object { public enum TileMode { Clamp} public void SetLocalMatrix(Matrix m) { } }
    public class PathEffect : Java.Lang.Object { }
    public class CornerPathEffect : PathEffect { public CornerPathEffect(float radius) { } }
    public class LinearGradient : Shader
    {
        public LinearGradient(float x0, float y0, float x1, float y1, Color color0, Color color1, TileMode tile) { }
    }
    public class BitmapShader : Shader { public BitmapShader(Bitmap b, TileMode x, TileMode y) { } }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public interface ICallback : IJavaObject { void InvalidateDrawable(Drawable who); }
        public Drawable() { }
        public Drawable(IntPtr h, JniHandleOwnership t) { }
        /// <summary>The resource name this drawable came from (stand-in: drawables are blank placeholders).</summary>
        public string Name { get; set; }
        public virtual int Alpha { get; set; } = 255;
        public virtual int Opacity => -3;
        public ICallback Callback { get; private set; }
        public ColorFilter ColorFilter { get; set; }
        public virtual void Draw(Canvas canvas) { }
        public virtual void SetAlpha(int alpha) => Alpha = alpha;
        public virtual void SetColorFilter(ColorFilter cf) => ColorFilter = cf;
        public Rect Bounds { get; } = new Rect();
        protected virtual void OnBoundsChange(Rect bounds) { }
        public void SetCallback(ICallback cb) => Callback = cb;
        public void InvalidateSelf() => Callback?.InvalidateDrawable(this);
    }
    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { Color = color; }
        public Color Color { get; set; }
    }
    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable() { } public BitmapDrawable(Resources res, Bitmap b) { Bitmap = b; }
        public Bitmap Bitmap { get; }
    }
}
