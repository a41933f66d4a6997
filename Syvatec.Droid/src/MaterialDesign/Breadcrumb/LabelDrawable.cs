/*
 * Draws a filled breadcrumb label: a rectangle inset by dip at top and bottom whose right end can
 * be an arrow point and whose left end can be a matching notch. The path is rebuilt from the
 * current bounds whenever the bounds, either end style or the colour changes, and Draw only fills
 * that cached path.
 */
namespace Syvatec.Droid.MaterialDesign.Breadcrumb
{
  using Android.Graphics;
  using Android.Graphics.Drawables;

  public class LabelDrawable : Drawable
  {
    public enum Sides
    {
      OPEN,
      CLOSED
    }

    /// <summary>
    /// Vertical inset in pixels, shared by every instance, 1 by default.
    /// </summary>
    public static int dip { get; set; } = 1;
    private Paint paint;
    private Path path;
    private bool disposed = false;
    private Sides _start = Sides.CLOSED;
    /// <summary>
    /// Left unset, so it holds default(Sides), which is OPEN: a new label has an arrow end and a
    /// flat start.
    /// </summary>
    private Sides _end;
    private Color _color;

    public LabelDrawable()
    {
      paint = new Paint();
      paint.AntiAlias = true;
      paint.SetStyle(Paint.Style.Fill);
      paint.Color = Color.Red;
      path = new Path();
    }

    protected override void Dispose(bool disposing)
    {
      if (!disposed)
      {
        // The paint and path are disposed only on an explicit Dispose; from the finalizer they are
        // just dropped.
        if (disposing)
        {
          paint.Dispose();
          path.Dispose();
        }
        paint = null;
        path = null;
        disposed = true;
      }
      base.Dispose(disposing);
    }

    ~LabelDrawable()
    {
      this.Dispose(false);
    }

    public override void Draw(Canvas canvas)
    {
      canvas.DrawPath(path, paint);
    }

    public override void SetAlpha(int alpha)
    {
    }

    public override void SetColorFilter(ColorFilter colorFilter)
    {
    }

    public override int Opacity => 0;

    private void UpdatePath(Rect bounds)
    {
      var height = bounds.Bottom - bounds.Top;
      // Arrow depth is half of hpart, e.g. height 40 gives hpart 30 and a point starting 15 px
      // left of the right edge.
      var hpart = height * 3 / 4;

      // The colour reaches the paint only here, which is why the Color setter rebuilds the path.
      paint.Color = _color;
      // Construct a Path from the bounds
      path.Reset();
      path.MoveTo(bounds.Left, bounds.Top + dip);

      if (End == Sides.OPEN)
      {
        path.LineTo(bounds.Right - hpart / 2, bounds.Top + dip);
        path.LineTo(bounds.Right, bounds.Top + height / 2);
        path.LineTo(bounds.Right - hpart / 2, bounds.Bottom - dip);
      }
      else
      {
        path.LineTo(bounds.Right, bounds.Top + dip);
        path.LineTo(bounds.Right, bounds.Bottom - dip);
      }

      path.LineTo(bounds.Left, bounds.Bottom - dip);

      if (Start == Sides.OPEN)
      {
        // The notch vertex sits hpart/2 inside the left edge at mid-height; Close then joins back
        // to the top-left start.
        path.LineTo(bounds.Left + hpart / 2, bounds.Top + height / 2);
      }
      path.Close();
    }

    protected override void OnBoundsChange(Rect bounds)
    {
      base.OnBoundsChange(bounds);
      UpdatePath(bounds);
    }

    public Sides Start
    {
      get
      {
        return _start;
      }

      set
      {
        _start = value;
        UpdatePath(Bounds);
        InvalidateSelf();
      }
    }

    public Sides End
    {
      get
      {
        return _end;
      }

      set
      {
        _end = value;
        UpdatePath(Bounds);
        InvalidateSelf();
      }
    }

    public Color Color
    {
      get
      {
        return _color;
      }

      set
      {
        _color = value;
        UpdatePath(Bounds);
        InvalidateSelf();
      }
    }
  }

}
