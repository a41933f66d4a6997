/*
 * Shows an image that Picasso loads from a URL or an int resource value, optionally cropped into a
 * circle. Both sources and the round flag can come from XML attributes. Setting either source
 * property clears the current drawable and, for a non-empty value, starts a background task that
 * posts a Picasso request to the UI thread, sized to the view or to a fallback while the view is
 * unmeasured. CircleTransform is the Picasso transformation used for round images: it crops the
 * centre square and draws it as a circle into a new bitmap.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Widget;
using Square.Picasso;
using System;
using System.Threading.Tasks;

namespace Syvatec.Droid
{
    public class ImageViewEx : ImageView
    {
        #region Constructors

        /// <summary>
        /// Reads no attributes, so IsCircle stays false and nothing loads until a property is set.
        /// </summary>
        public ImageViewEx(Context context) : base(context) { }

        public ImageViewEx(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            var a = context.ObtainStyledAttributes(attrs, Resource.Styleable.ImageViewEx);

            // Resource 0 means none.
            IsCircle = a.GetBoolean(Resource.Styleable.ImageViewEx_imageUrlRound, false);
            // IsCircle is assigned before the two sources because their setters read it when they
            // start a load; moving it below them would make a round image load as a plain one.
            ImageUrl = a.GetString(Resource.Styleable.ImageViewEx_imageUrl);
            // When both attributes are present, each setter starts its own load into this same
            // view.
            ImageResource = a.GetInt(Resource.Styleable.ImageViewEx_imageUrlResource, 0);
        }

        /// <summary>
        /// Reads the same attributes as the two-argument constructor; defStyleAttr goes only to the
        /// base ImageView.
        /// </summary>
        public ImageViewEx(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            var a = context.ObtainStyledAttributes(attrs, Resource.Styleable.ImageViewEx);

            IsCircle = a.GetBoolean(Resource.Styleable.ImageViewEx_imageUrlRound, false);
            ImageUrl = a.GetString(Resource.Styleable.ImageViewEx_imageUrl);
            ImageResource = a.GetInt(Resource.Styleable.ImageViewEx_imageUrlResource, 0);
        }

        /// <summary>
        /// Same attribute reading again; defStyleAttr and defStyleRes go only to the base class.
        /// </summary>
        public ImageViewEx(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            var a = context.ObtainStyledAttributes(attrs, Resource.Styleable.ImageViewEx);

            IsCircle = a.GetBoolean(Resource.Styleable.ImageViewEx_imageUrlRound, false);
            ImageUrl = a.GetString(Resource.Styleable.ImageViewEx_imageUrl);
            ImageResource = a.GetInt(Resource.Styleable.ImageViewEx_imageUrlResource, 0);
        }

        #endregion

        #region Members

        /// <summary>
        /// Compared in the setters, so assigning the current value again does not reload the image.
        /// </summary>
        int _imageResource;
        string _imageUrl;

        #endregion

        #region Behaviors

        public int ImageResource
        {
            get { return _imageResource; }
            set
            {
                if (_imageResource != value)
                {
                    _imageResource = value;

                    // Clears the old picture right away so a stale image is not shown while the
                    // new one loads.
                    SetImageDrawable(null);

                    // A value of 0 leaves the view empty after the clear above.
                    if (_imageResource != 0)
                    {
                        if (IsCircle)
                        {
                            // Only the posting happens on the pool thread; the whole Picasso
                            // chain, including the reads of Width and Height, runs later on the UI
                            // thread.
                            Task.Run(() =>
                            {
                                try
                                {
                                    // Picasso's Into must run on the UI thread, so the request is
                                    // posted back to it. Size falls back to 256 pixels when the
                                    // view is not yet laid out.
                                    Application.SynchronizationContext.Post(_ => Picasso
                                    .With(Context)
                                    .Load(value)
                                    .Resize(Width == 0 ? 256 : Width, Height == 0 ? 256 : Height)
                                    .CenterCrop()
                                    .Transform(new CircleTransform())
                                    .Into(this),
                                    null);
                                }
                                catch { }
                            });
                        }
                        else
                        {
                            // CenterInside fits the whole image in the bounds without cropping.
                            // There is no OnlyScaleDown here, so a small resource is scaled up to
                            // the view size or to 256.
                            Task.Run(() =>
                            {
                                try
                                {
                                    Application.SynchronizationContext.Post(_ => Picasso
                                .With(Context)
                                .Load(value)
                                .Resize(Width == 0 ? 256 : Width, Height == 0 ? 256 : Height)
                                .CenterInside()
                                .Into(this),
                                null);
                                }
                                catch { }
                            });
                        }
                    }
                }
            }
        }

        public string ImageUrl
        {
            get { return _imageUrl; }
            set
            {
                if (_imageUrl != value)
                {
                    _imageUrl = value;

                    SetImageDrawable(null);

                    // GetSize fills p, and its X and Y give the fallback size below.
                    Point p = new Point();
                    MainApplication.GetSize(p);

                    // Fallback size for an unmeasured view is half the shorter screen side, e.g.
                    // 1080×1920 gives 540. OnlyScaleDown keeps small images at their own size.
                    int popSize = Math.Min(p.X, p.Y) / 2;

                    // A null or empty URL leaves the view cleared and starts no request.
                    if (!string.IsNullOrEmpty(value))
                    {
                        if (IsCircle)
                        {
                            // Width and Height are read when the posted request runs, not when the
                            // setter is called.
                            Task.Run(() =>
                        {
                            try
                            {
                                Application.SynchronizationContext.Post(_ => Picasso
                                .With(Context)
                                .Load(value)
                                .Resize(Width == 0 ? popSize : Width, Height == 0 ? popSize : Height)
                                .OnlyScaleDown()
                                .CenterCrop()
                                .Transform(new CircleTransform())
                                .Into(this),
                                null);
                            }
                            catch { }
                        });
                        }
                        else
                        {
                            Task.Run(() =>
                            {
                                try
                                {
                                    Application.SynchronizationContext.Post(_ => Picasso
                                .With(Context)
                                .Load(value)
                                .Resize(Width == 0 ? popSize : Width, Height == 0 ? popSize : Height)
                                .OnlyScaleDown()
                                .CenterInside()
                                .Into(this),
                                null);
                                }
                                catch { }
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only affects loads started after it is set; changing it does not reload the current
        /// image.
        /// </summary>
        public bool IsCircle { get; set; }
        #endregion
    }

    /// <summary>
    /// Derives from Java.Lang.Object because Picasso's ITransformation is a Java-bound interface.
    /// </summary>
    public class CircleTransform : Java.Lang.Object, ITransformation
    {
        #region Behaviors

        /// <summary>
        /// Picasso uses this key in its cache key, so every round result shares the key "circle".
        /// </summary>
        public string Key => @"circle";

        /// <summary>
        /// Picasso passes in the decoded bitmap and displays the one returned here.
        /// </summary>
        public Bitmap Transform(Bitmap source)
        {
            // Crops the centre square, e.g. 300×200 gives size 200 at x=50, y=0.
            int size = Math.Min(source.Width, source.Height);
            int x = (source.Width - size) / 2;
            int y = (source.Height - size) / 2;

            Bitmap squaredBitmap = Bitmap.CreateBitmap(source, x, y, size, size);
            if (squaredBitmap != source)
            {
                // The source may only be recycled when CreateBitmap returned a new bitmap; if it
                // is the same object it is still in use.
                source.Recycle();
            }

            // source was read after a possible Recycle; only its config is taken here.
            Bitmap bitmap = Bitmap.CreateBitmap(size, size, source.GetConfig());

            Canvas canvas = new Canvas(bitmap);
            Paint paint = new Paint();
            // The shader samples the square at its own size, and the new canvas matches it, so the
            // image is clipped to the circle without stretching.
            BitmapShader shader = new BitmapShader(squaredBitmap, Shader.TileMode.Clamp, Shader.TileMode.Clamp);
            paint.SetShader(shader);
            paint.AntiAlias = true;

            // Float division keeps odd sizes exact, e.g. 201 gives a radius of 100.5.
            float r = size / 2f;
            // Centred at (r, r) with radius r, the circle touches all four edges: a 200-pixel
            // square gives centre (100, 100) and radius 100.
            canvas.DrawCircle(r, r, r, paint);

            // The square can be recycled once its pixels have been drawn into bitmap, which is the
            // only bitmap returned.
            squaredBitmap.Recycle();
            return bitmap;
        }
        #endregion
    }
}
