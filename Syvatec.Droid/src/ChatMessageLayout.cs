/*
 * Draws a speech-bubble background behind a LinearLayout's children. The bubble's shape depends on
 * three flags: title rows get a plain rectangle, the first message of a run gets a pointed tail in
 * a top corner, and later messages get a rectangle offset to line up with the first. IsMine
 * chooses the side. The IsMine and IsTitle setters change the padding so children stay clear of
 * the tail gutter, while OnDraw rebuilds the path on every draw. A shadow is painted first and the
 * coloured fill is painted over it, shifted by one pixel.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Widget;

namespace Syvatec.Droid
{
    #region ChatMessageLayout
    public class ChatMessageLayout : LinearLayout
    {
        #region Constructors
        public ChatMessageLayout(Context context) : base(context)
        {
            // dim is 8dp rounded to whole pixels and is used both as the width of the tail gutter
            // in OnDraw and as the padding on that side, e.g. 16 at density 2.
            dim = DipToPixels(8.0f);

            IsMine = false;
            IsTitle = false;

            // A ViewGroup skips OnDraw by default, so without this call the bubble would never be
            // painted.
            SetWillNotDraw(false);

            NoShadow = false;
        }

        public ChatMessageLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            dim = DipToPixels(8.0f);

            var a = context.ObtainStyledAttributes(attrs, Resource.Styleable.ChatMessageLayout);

            IsTitle = a.GetBoolean(Resource.Styleable.ChatMessageLayout_isTitle, false);
            IsMine = a.GetBoolean(Resource.Styleable.ChatMessageLayout_isMine, false);
            // Falls back to white when the layout XML gives no bubbleColor.
            ShapeColor = a.GetColor(Resource.Styleable.ChatMessageLayout_bubbleColor, (int)Color.White);
            IsFirst = a.GetBoolean(Resource.Styleable.ChatMessageLayout_isFirst, false);
            NoShadow = a.GetBoolean(Resource.Styleable.ChatMessageLayout_noShadow, false);

            SetWillNotDraw(false);
        }

        public ChatMessageLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            dim = DipToPixels(8.0f);

            var a = context.ObtainStyledAttributes(attrs, Resource.Styleable.ChatMessageLayout);

            IsTitle = a.GetBoolean(Resource.Styleable.ChatMessageLayout_isTitle, false);
            IsMine = a.GetBoolean(Resource.Styleable.ChatMessageLayout_isMine, false);
            ShapeColor = a.GetColor(Resource.Styleable.ChatMessageLayout_bubbleColor, (int)Color.White);
            IsFirst = a.GetBoolean(Resource.Styleable.ChatMessageLayout_isFirst, false);
            NoShadow = a.GetBoolean(Resource.Styleable.ChatMessageLayout_noShadow, false);

            SetWillNotDraw(false);
        }

        #endregion

        #region Methods

        public float DipToPixels(float dipValue)
        {
            // ApplyDimension scales the value by display density and the result is rounded to
            // whole pixels before being widened back to float, e.g. 5dp at density 2 gives 10.
            return (int)Math.Round(TypedValue.ApplyDimension(ComplexUnitType.Dip, dipValue, Context.Resources.DisplayMetrics));
        }

        protected override void OnDraw(Canvas canvas)
        {
            Path path = new Path();

            // Every vertex sits at least one pixel inside the view so the one-pixel shift applied
            // to the fill below stays within bounds.
            if (IsTitle)
            {
                path.MoveTo(1.0f, 1.0f);
                path.LineTo(Width - 1, 1.0f);
                path.LineTo(Width - 1, Height - 1);
                path.LineTo(1.0f, Height - 1);
                path.LineTo(1.0f, 1.0f);
            }
            else if (IsFirst)
            {
                // The tail is on the left. The bottom edge stops at x = dim, the left side rises
                // to y = 1.5 * dim, then slants to the top-left corner. With dim 16 the points run
                // (16, H-1), (16, 24), (1, 1).
                if (!isMine)
                {
                    path.MoveTo(1.0f, 1.0f);
                    path.LineTo(Width - 1, 1.0f);
                    path.LineTo(Width - 1, Height - 1);
                    path.LineTo(dim, Height - 1);
                    path.LineTo(dim, dim*1.5f);
                    path.LineTo(1.0f, 1.0f);
                }
                else
                {
                    // This is the mirror image for the user's own messages, with the tail slanting
                    // down from the top-right corner to x = Width - dim.
                    path.MoveTo(1.0f, 1.0f);
                    path.LineTo(Width - 1, 1.0f);
                    path.LineTo(Width - dim, dim * 1.5f);
                    path.LineTo(Width - dim, Height - 1);
                    path.LineTo(1.0f, Height - 1);
                    path.LineTo(1.0f, 1.0f);
                }
            }
            else
            {
                // Later messages have no tail, but their body keeps the same dim-wide gutter so
                // they line up with the first bubble of the run.
                if (!isMine)
                {
                    path.MoveTo(dim, 1.0f);
                    path.LineTo(Width - 1, 1.0f);
                    path.LineTo(Width - 1, Height - 1);
                    path.LineTo(dim, Height - 1);
                    path.LineTo(dim, 1.0f);
                }
                else
                {
                    path.MoveTo(1.0f, 1.0f);
                    path.LineTo(1.0f, Height - 1);
                    path.LineTo(Width - dim, Height - 1);
                    path.LineTo(Width - dim, 1.0f);
                    path.LineTo(1.0f, 1.0f);
                }
            }

            path.Close();

            // Shadow paint is black at alpha 77 of 255 and uses the default fill style, so the
            // path is filled rather than stroked.
            Paint paint = new Paint()
            {
                Color = Color.Argb(77, 0, 0, 0),
                AntiAlias = true,
                StrokeJoin = Paint.Join.Round,
                StrokeCap = Paint.Cap.Round
            };
            // CornerPathEffect rounds every path corner with a 5dp radius, including the tail tip.
            paint.SetPathEffect(new CornerPathEffect(DipToPixels(5.0f)));

            // The shadow is drawn at the path's original position. The fill is then moved one
            // pixel up and one pixel away from the tail side, so a sliver of shadow shows along
            // the bottom and the tail edge.
            if (!NoShadow)
                canvas.DrawPath(path, paint);

            Matrix matrix = new Matrix();
            matrix.SetTranslate(isMine ? -1.0f : 1.0f, -1.0f);
            path.Transform(matrix);

            paint.Color = shapeColor;
            canvas.DrawPath(path, paint);

            // OnDraw allocates new native Matrix, Paint and Path objects on every call, so each is
            // disposed before returning.
            matrix.Dispose();
            matrix = null;

            paint.Dispose();
            paint = null;

            path.Dispose();
            path = null;
        }
        #endregion

        #region Properties
        private bool isMine;
        private bool isTitle;
        private Color shapeColor;
        private float dim;

        public Color ShapeColor
        {
            get
            {
                return shapeColor;
            }
            set
            {
                shapeColor = value;
            }
        }

        public bool IsTitle
        {
            get
            {
                return isTitle;
            }
            set
            {
                isTitle = value;

                // A title has no tail, so its own and first flags are cleared and the padding
                // shrinks to one pixel on every side.
                if (isTitle)
                {
                    isMine = false;
                    IsFirst = false;
                    SetPadding(1, 1, 1, 1);
                }
            }
        }

        public bool IsFirst { get; set; }

        public bool NoShadow { get; set; }

        public bool IsMine
        {
            get { return isMine; }
            set
            {
                // Setting IsMine always clears isTitle. The padding reserves dim on the tail side:
                // on the right for the user's own messages, on the left otherwise.
                isTitle = false;
                isMine = value;

                if (isMine)
                    SetPadding(1, 1, (int)dim, 1);
                else
                    SetPadding((int)dim, 1, 1, 1);
            }
        }
        #endregion
    }

    #endregion
}
