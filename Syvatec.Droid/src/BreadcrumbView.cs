/*
 * Draws a path string as a row of overlapping label chips, one child TextView per level up to a
 * maximum count. Construction reads styled attributes, then SetupChildren builds the pool of
 * children, and FillChildren splits the path and assigns text, colour and visibility to them.
 * OnMeasure widens the view to the summed child widths so an enclosing horizontal scroll view can
 * scroll. OnLayout places the children left to right, each overlapping the previous one by a
 * margin derived from the measured height. Changing MaxLevels rebuilds the pool, and changing Path
 * refills it and scrolls to the right end.
 */
using System;
using Android.Content.Res;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Syvatec.Droid
{
    public class BreadcrumbView : ViewGroup
    {
        /// <summary>
        /// Optional scroll container that each Path change scrolls fully right. Only the
        /// two-argument constructor sets it here.
        /// </summary>
        public HorizontalScrollView Scroll { get; set; }

        #region private
        /// <summary>
        /// Horizontal overlap in pixels between neighbouring labels. Each OnMeasure sets it to five
        /// sixteenths of the measured height, so a height of 64 gives 20.
        /// </summary>
        private int margin;
        /// <summary>
        /// Label height in pixels: 16dp plus the font's bottom-to-top span. SetupChildren computes
        /// it, and OnMeasure uses it as the view height.
        /// </summary>
        private float textHeight;
        private int viewHeight;
        private Paint fontSizePaint;
        private bool disposed = false;
        private int _textSize = 13;
        /// <summary>
        /// Label colour with alpha 178 of 255, derived in the LabelColor setter and used for path
        /// parts marked with a leading caret. Without attributes, and until LabelColor is set, it
        /// keeps the struct default.
        /// </summary>
        private Color _labelColorShadow;
        /// <summary>
        /// Size of the child pool. FillChildren shows at most this many parts, and the measure and
        /// layout loops index children up to it.
        /// </summary>
        private int _maxLevels = 50;
        private char _separator = '§';
        private string _path = string.Empty;
        private Color _textColor = Color.White;
        private Color _labelColor = Color.Blue;
		private Syvatec.Droid.MaterialDesign.Breadcrumb.LabelDrawable.Sides _endType;
		private Syvatec.Droid.MaterialDesign.Breadcrumb.LabelDrawable.Sides _startType;
		/// <summary>
		/// Shape of the first label's start, read by SetupChildren. Only the start attribute in
		/// init assigns it; the StartType property writes _startType instead.
		/// </summary>
		private Syvatec.Droid.MaterialDesign.Breadcrumb.LabelDrawable.Sides startType = Syvatec.Droid.MaterialDesign.Breadcrumb.LabelDrawable.Sides.CLOSED;
        #endregion

        #region constructors

        /// <summary>
        /// Programmatic constructor. The field defaults apply because init receives no attribute
        /// set.
        /// </summary>
        public BreadcrumbView(Android.Content.Context context, HorizontalScrollView scroll) : base(context)
        {
            init(null);
            this.Scroll = scroll;
        }

        public BreadcrumbView(Android.Content.Context context, IAttributeSet attrs) : base(context, attrs)
        {
            init(attrs);
        }

        public BreadcrumbView(Android.Content.Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            init(attrs);
        }

        public BreadcrumbView(Android.Content.Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            init(attrs);
        }
        #endregion

        /// <summary>
        /// Reads the styled attributes, if any, into the fields, then builds and fills the child
        /// pool. SetupChildren must run before FillChildren, which indexes children up to
        /// _maxLevels.
        /// </summary>
        private void init(IAttributeSet attrs)
        {
            this.fontSizePaint = new Paint();

            if (attrs != null)
            {
                TypedArray a = this.Context.ObtainStyledAttributes(attrs, Resource.Styleable.BreadcrumbView);
                this._maxLevels = a.GetInt(Resource.Styleable.BreadcrumbView_maxLevels, this._maxLevels);
                string separatorValue = a.GetString(Resource.Styleable.BreadcrumbView_separator);
                if (separatorValue != null)
                {
                    // Only the first character of the separator attribute is used.
                    this._separator = separatorValue[0];
                }
                string pathValue = a.GetString(Resource.Styleable.BreadcrumbView_path);
                if (pathValue != null)
                {
                    this._path = pathValue;
                }
                // Goes through the LabelColor property so the caret shadow colour is derived as
                // well.
                this.LabelColor = a.GetColor(Resource.Styleable.BreadcrumbView_labelColor, (int)this._labelColor);
                this._textColor = a.GetColor(Resource.Styleable.BreadcrumbView_textColor, (int)this._textColor);
                // Stores the text size in sp by dividing the attribute's pixel dimension by the
                // scaled density and rounding. With a density of 2, the fallback of 26 pixels
                // gives back 13, and a 30 pixel attribute gives 15.
                this._textSize = (int)Math.Round(a.GetDimension(Resource.Styleable.BreadcrumbView_textSize, this._textSize * this.Resources.DisplayMetrics.ScaledDensity) / this.Resources.DisplayMetrics.ScaledDensity);
                // A start value of 0 selects a closed first label; any other value selects an open
                // one.
                int value = a.GetInt(Resource.Styleable.BreadcrumbView_start, 0);
                if (value == 0)
                {
                    this.startType = Syvatec.Droid.MaterialDesign.Breadcrumb.LabelDrawable.Sides.CLOSED;
                }
                else
                {
                    this.startType = Syvatec.Droid.MaterialDesign.Breadcrumb.LabelDrawable.Sides.OPEN;
                }
                a.Recycle();
            }
            SetupChildren();
            FillChildren();
        }

        /// <summary>
        /// On explicit disposal, disposes the paint and each child label with its label drawable,
        /// then detaches the children. The references are dropped in both paths, and the flag
        /// limits this work to one pass.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.fontSizePaint.Dispose();
                    for (int i = 0; i < ChildCount; i++)
                    {
                        TextView child = (TextView)GetChildAt(i);
                        (child.Background as Syvatec.Droid.MaterialDesign.Breadcrumb.LabelDrawable)?.Dispose();
                        child.Dispose();
                    }
                    RemoveAllViews();
                }
                this.fontSizePaint = null;
                this.Scroll = null;
                this.disposed = true;
            }
            base.Dispose(disposing);
        }

        ~BreadcrumbView()
        {
            Dispose(false);
        }

        /// <summary>
        /// Under wrap_content the height is the computed label height; otherwise it is the platform
        /// default from the spec, with that height as the minimum. The width starts at the platform
        /// default and grows to the summed natural widths of the visible children when that sum is
        /// larger. Any exception in that loop is swallowed and leaves the first measured width in
        /// place.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
            if (this.LayoutParameters.Height == ViewGroup.LayoutParams.WrapContent)
            {
                this.viewHeight = (int)this.textHeight;
            }
            else
            {
                viewHeight = GetDefaultSize((int)this.textHeight, heightMeasureSpec);
            }
            SetMeasuredDimension(GetDefaultSize(this.SuggestedMinimumWidth, widthMeasureSpec), this.viewHeight);
            try
            {
                int totalWidth = 0;
                for (int i = 0; i < this._maxLevels; i++)
                {
                    TextView child = (TextView)GetChildAt(i);
                    // Measure(0, 0) passes unspecified specs, which gives each label its natural
                    // width.
                    child.Measure(0, 0);
                    if (child.Visibility == ViewStates.Visible)
                    {
                        totalWidth += child.MeasuredWidth;
                    }
                }
                if (this.MeasuredWidth < totalWidth)
                {
                    SetMeasuredDimension(totalWidth, this.viewHeight);
                }
            }
            catch
            {
            }
            // Margin comes from the final measured height, so a height of 48 gives 15.
            // LayoutChildren uses the value from the latest measure.
            this.margin = (MeasuredHeight * 5) / 16;
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            // LayoutChildren ignores its bounds arguments and positions the children from the
            // view's own origin.
            LayoutChildren(left, 0, right, bottom);
        }

        /// <summary>
        /// Places every pooled child left to right, at its measured width and the full view height,
        /// with each next child starting margin pixels before the previous one ends. With widths
        /// 100 and 120 and a margin of 20, the first child spans 0 to 100, the second spans 80 to
        /// 200, and a third would start at 180.
        /// </summary>
        private void LayoutChildren(int left, int top, int right, int bottom)
        {
            int childLeft = 0;
            int childRight = 0;
            for (int i = 0; i < this._maxLevels; i++)
            {
                TextView child = (TextView)GetChildAt(i);
                childRight = childLeft + child.MeasuredWidth;
                child.Layout(childLeft, 0, childRight, viewHeight);
                childLeft = childRight - this.margin;
            }
        }

        /// <summary>
        /// Splits the path on the separator, discarding empty pieces, and maps the last _maxLevels
        /// pieces onto the pool in order; unused children are set Gone. Each child is remeasured
        /// after its text changes so that later measure and layout passes see current widths.
        /// </summary>
        private void FillChildren()
        {
            if (this._path == null)
            {
                this._path = string.Empty;
            }
            string[] parts = this._path.Split(new string[] { this._separator.ToString() }, StringSplitOptions.RemoveEmptyEntries);
            int count = parts.Length;
            int start = 0;
            // When there are more parts than levels, the oldest parts are skipped. With 7 parts
            // and 5 levels, start is 2 and the children show parts 2 to 6.
            if (count > this._maxLevels)
            {
                start = count - this._maxLevels;
            }
            for (int i = 0; i < this._maxLevels; i++)
            {
                TextView child = (TextView)GetChildAt(i);
                if (i < count)
                {
                    string part = parts[i + start];
                    // A leading caret is removed from the shown text and switches the label to the
                    // translucent shadow colour; other parts use the plain label colour.
                    if (part.StartsWith("^"))
                    {
                        child.Text = part.Substring(1);
                        ((Syvatec.Droid.MaterialDesign.Breadcrumb.LabelDrawable)child.Background).Color = this._labelColorShadow;
                    }
                    else
                    {
                        child.Text = part;
                        ((Syvatec.Droid.MaterialDesign.Breadcrumb.LabelDrawable)child.Background).Color = this._labelColor;
                    }
                    child.Visibility = ViewStates.Visible;
                }
                else
                {
                    child.Visibility = ViewStates.Gone;
                }
                child.Measure(0, 0);
            }
            // When parts were skipped, the first label's text becomes an ellipsis, so in the
            // example above part 2 is replaced by it.
            if (start != 0)
            {
                TextView child = (TextView)GetChildAt(0);
                child.Text = "...";
                child.Measure(0, 0);
            }
        }

        /// <summary>
        /// Disposes and removes any existing children, then creates _maxLevels new labels. It runs
        /// at construction and whenever MaxLevels changes.
        /// </summary>
        private void SetupChildren()
        {
            for (int i = 0; i < ChildCount; i++)
            {
                TextView child = (TextView)GetChildAt(i);
                (child.Background as Syvatec.Droid.MaterialDesign.Breadcrumb.LabelDrawable)?.Dispose();
                child.Dispose();
            }
            RemoveAllViews();
            // All children share this one layout params instance.
            ViewGroup.LayoutParams lp = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
            int dip16 = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 16, this.Resources.DisplayMetrics);
            int dip08 = dip16 / 2;
            int dip32 = dip16 * 2;
            float fontSize = TypedValue.ApplyDimension(ComplexUnitType.Sp, this._textSize, this.Resources.DisplayMetrics);
            this.fontSizePaint.TextSize = fontSize;
            // Font metric Top is negative, so Bottom minus Top is the full line height of the sp
            // size converted to pixels.
            this.textHeight = dip16 + fontSizePaint.GetFontMetrics().Bottom - fontSizePaint.GetFontMetrics().Top;
            // This is a static assignment, so the 1.5dp value in pixels is shared by every label
            // drawable.
            Syvatec.Droid.MaterialDesign.Breadcrumb.LabelDrawable.dip = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 1.5f, this.Resources.DisplayMetrics);
            for (int i = 0; i < this._maxLevels; i++)
            {
                TextView child = new TextView(this.Context);
                Syvatec.Droid.MaterialDesign.Breadcrumb.LabelDrawable background = new Syvatec.Droid.MaterialDesign.Breadcrumb.LabelDrawable();
                background.Color = this._labelColor;

				// Only the first label can get a closed start, and every end is open, so a rebuild
				// replaces any EndType or StartType applied earlier.
				if (i == 0 && this.startType == Syvatec.Droid.MaterialDesign.Breadcrumb.LabelDrawable.Sides.CLOSED)
				{
					background.Start = Syvatec.Droid.MaterialDesign.Breadcrumb.LabelDrawable.Sides.CLOSED;
				}
				else
				{
					background.Start = Syvatec.Droid.MaterialDesign.Breadcrumb.LabelDrawable.Sides.OPEN;
				}
                background.End = Syvatec.Droid.MaterialDesign.Breadcrumb.LabelDrawable.Sides.OPEN;
                child.LayoutParameters = lp;
                child.SetPadding(dip32, dip08, dip32, 0);
                child.Background = background;
                child.SetSingleLine(true);
                child.Ellipsize = TextUtils.TruncateAt.End;
                child.SetTextColor(this._textColor);
                child.SetTextSize(ComplexUnitType.Sp, this._textSize);
                AddView(child);
            }
        }

        /// <summary>
        /// Changing the level count rebuilds and refills the pool; assigning the current value does
        /// nothing.
        /// </summary>
        public int MaxLevels
        {
            get { return this._maxLevels; }
            set
            {
                if (this._maxLevels != value)
                {
                    this._maxLevels = value;
                    SetupChildren();
                    FillChildren();
                }
            }
        }

        /// <summary>
        /// Does not split the path again. The new separator takes effect at the next FillChildren,
        /// which runs on a Path or MaxLevels change.
        /// </summary>
        public char Separator
        {
            get { return this._separator; }
            set
            {
                this._separator = value;
                ForceLayout();
            }
        }

        /// <summary>
        /// Refills the labels and requests layout, then posts the scroll so that it runs after the
        /// queued layout and shows the last level.
        /// </summary>
        public string Path
        {
            get { return this._path; }
            set
            {
                this._path = value;
                FillChildren();
                RequestLayout();
                Scroll?.Post(() => { Scroll.FullScroll(FocusSearchDirection.Right); });
            }
        }

        /// <summary>
        /// Applied to the existing labels at once.
        /// </summary>
        public Color TextColor
        {
            get { return this._textColor; }
            set
            {
                this._textColor = value;
                for (int i = 0; i < ChildCount; i++)
                {
                    ((TextView)GetChildAt(i)).SetTextColor(this._textColor);
                }
            }
        }

        /// <summary>
        /// Stores the colour and its 178-alpha shadow. Existing labels receive the new colours at
        /// the next FillChildren.
        /// </summary>
        public Color LabelColor
        {
            get { return this._labelColor; }
            set
            {
                this._labelColor = value;
                this._labelColorShadow = new Color(value.R, value.G, value.B, (byte)178);
            }
        }

		/// <summary>
		/// Sets only the last pooled child's end shape, and only when children exist.
		/// </summary>
		public Syvatec.Droid.MaterialDesign.Breadcrumb.LabelDrawable.Sides EndType { get { return this._endType; } set { this._endType = value; if (this.ChildCount > 0) { ((Syvatec.Droid.MaterialDesign.Breadcrumb.LabelDrawable)GetChildAt(this.ChildCount - 1).Background).End = this._endType; } } }

		/// <summary>
		/// Sets only the first child's start shape, and only when children exist.
		/// </summary>
		public Syvatec.Droid.MaterialDesign.Breadcrumb.LabelDrawable.Sides StartType { get { return this._startType; } set { this._startType = value; if (this.ChildCount > 0) { ((Syvatec.Droid.MaterialDesign.Breadcrumb.LabelDrawable)GetChildAt(0).Background).Start = this._startType; } } }

	}
}
