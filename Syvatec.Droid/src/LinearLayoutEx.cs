using Android.Widget;
using Android.Runtime;
using Android.Content;
using Android.Util;
using Android.Views;
using AA = Android.App.Application;
using Syvatec.Core.Interfaces;
using Syvatec.Core.ViewModels;

namespace Syvatec.Droid
{
    internal class LinearLayoutEx : LinearLayout, IBindable
    {
        #region Properties
        public int MaxWidth
        {
            get { return mMaxWidth; }
            set { mMaxWidth = value; }
        }

        public int MaxHeight
        {
            get { return mMaxHeight; }
            set { mMaxHeight = value; }
        }

        public float MaxWidthPerc
        {
            get { return mMaxWidthPerc; }
            set { mMaxWidthPerc = value; }
        }

        public float MaxHeightPerc
        {
            get { return mMaxHeightPerc; }
            set { mMaxHeightPerc = value; }
        }

        public int MinWidth
        {
            get { return mMinWidth; }
            set { mMinWidth = value; }
        }

        public int MinHeight
        {
            get { return mMinHeight; }
            set { mMinHeight = value; }
        }

        public float MinWidthPerc
        {
            get { return mMinWidthPerc; }
            set { mMinWidthPerc = value; }
        }

        public float MinHeightPerc
        {
            get { return mMinHeightPerc; }
            set { mMinHeightPerc = value; }
        }
        #endregion


        #region Override and Abstract
        public void DirectBind(EBindingProperties property, object value, bool force)
        {
#if __ANDROID__
            if (DynamicController.DisableBind) return;
#endif
            switch (property)
            {
                case EBindingProperties.Visibility:
                    var visible = (bool) value ? ViewStates.Visible : ViewStates.Gone;
                    if (force || (Visibility != visible))
                    {
                        DynamicController.Sync++;
                        AA.SynchronizationContext.Post(_ =>
                        {
                            try
                            {
                                Visibility = visible;
                            }
                            catch { }
                            DynamicController.Sync--;
                        }, null);
                    }
                    break;
                case EBindingProperties.Enabled:
                    if (force || (Enabled != (bool)value))
                    {
                        DynamicController.Sync++;
                        AA.SynchronizationContext.Post(_ =>
                        {
                            try
                            {
                                Enabled = (bool)value;
                            }
                            catch { }
                            DynamicController.Sync--;
                        }, null);
                    }
                    break;
                case EBindingProperties.Value: break;
            }
        }

        public void SetBind(EBindingProperties property, string value) { }
        #endregion


        #region Fields
        int mMaxWidth = int.MaxValue;
        int mMaxHeight = int.MaxValue;
        float mMaxWidthPerc = float.MaxValue;
        float mMaxHeightPerc = float.MaxValue;
        int mMinWidth = int.MaxValue;
        int mMinHeight = int.MaxValue;
        float mMinWidthPerc = float.MaxValue;
        float mMinHeightPerc = float.MaxValue;
        #endregion


        #region Constructors
        public LinearLayoutEx(Context context) : base(context) { }

        public LinearLayoutEx(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            var ta = context.ObtainStyledAttributes(attrs, Resource.Styleable.LinearLayoutEx);
            mMaxWidth = ta.GetDimensionPixelSize(Resource.Styleable.LinearLayoutEx_llxA_maxWidth, int.MaxValue);
            mMaxHeight = ta.GetDimensionPixelSize(Resource.Styleable.LinearLayoutEx_llxB_maxHeight, int.MaxValue);
            mMaxWidthPerc = ta.GetFraction(Resource.Styleable.LinearLayoutEx_llxC_maxWidthPerc, 1, 1, float.MaxValue);
            mMaxHeightPerc = ta.GetFraction(Resource.Styleable.LinearLayoutEx_llxD_maxHeightPerc, 1, 1, float.MaxValue);
            mMinWidth = ta.GetDimensionPixelSize(Resource.Styleable.LinearLayoutEx_llxE_minWidth, int.MaxValue);
            mMinHeight = ta.GetDimensionPixelSize(Resource.Styleable.LinearLayoutEx_llxF_minHeight, int.MaxValue);
            mMinWidthPerc = ta.GetFraction(Resource.Styleable.LinearLayoutEx_llxG_minWidthPerc, 1, 1, float.MaxValue);
            mMinHeightPerc = ta.GetFraction(Resource.Styleable.LinearLayoutEx_llxH_minHeightPerc, 1, 1, float.MaxValue);
        }
        #endregion


        #region EventHandlers
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            if (mMaxWidth != int.MaxValue)
            {
                int specWidthSize = MeasureSpec.GetSize(widthMeasureSpec);
                if (mMaxWidth > 0 && mMaxWidth < specWidthSize)
                {
                    MeasureSpecMode specWidthMode = MeasureSpec.GetMode(widthMeasureSpec);
                    widthMeasureSpec = MeasureSpec.MakeMeasureSpec(mMaxWidth, specWidthMode);
                }
            }
            if (mMaxWidthPerc != float.MaxValue)
            {
                int xMaxWidth = (int)((Parent as View).Width * mMaxWidthPerc);
                int specWidthSize = MeasureSpec.GetSize(widthMeasureSpec);
                if (xMaxWidth > 0 && xMaxWidth < specWidthSize)
                {
                    MeasureSpecMode specWidthMode = MeasureSpec.GetMode(widthMeasureSpec);
                    widthMeasureSpec = MeasureSpec.MakeMeasureSpec(xMaxWidth, specWidthMode);
                }
            }
            if (mMaxHeight != int.MaxValue)
            {
                int specHeightSize = MeasureSpec.GetSize(heightMeasureSpec);
                if (mMaxHeight > 0 && mMaxHeight < specHeightSize)
                {
                    MeasureSpecMode specHeightMode = MeasureSpec.GetMode(heightMeasureSpec);
                    heightMeasureSpec = MeasureSpec.MakeMeasureSpec(mMaxHeight, specHeightMode);
                }
            }
            if (mMaxHeightPerc != float.MaxValue)
            {
                int xMaxHeight = (int)((Parent as View).Height * mMaxHeightPerc);
                int specHeightSize = MeasureSpec.GetSize(heightMeasureSpec);
                if (xMaxHeight > 0 && xMaxHeight < specHeightSize)
                {
                    MeasureSpecMode specHeightMode = MeasureSpec.GetMode(heightMeasureSpec);
                    heightMeasureSpec = MeasureSpec.MakeMeasureSpec(xMaxHeight, specHeightMode);
                }
            }
            if (mMinWidth != int.MaxValue)
            {
                int specWidthSize = MeasureSpec.GetSize(widthMeasureSpec);
                if (mMinWidth > 0 && mMinWidth > specWidthSize)
                {
                    MeasureSpecMode specWidthMode = MeasureSpec.GetMode(widthMeasureSpec);
                    widthMeasureSpec = MeasureSpec.MakeMeasureSpec(mMinWidth, specWidthMode);
                }
            }
            if (mMinWidthPerc != float.MaxValue)
            {
                int xMinWidth = (int)((Parent as View).Width * mMinWidthPerc);
                int specWidthSize = MeasureSpec.GetSize(widthMeasureSpec);
                if (xMinWidth > 0 && xMinWidth > specWidthSize)
                {
                    MeasureSpecMode specWidthMode = MeasureSpec.GetMode(widthMeasureSpec);
                    widthMeasureSpec = MeasureSpec.MakeMeasureSpec(xMinWidth, specWidthMode);
                }
            }
            if (mMinHeight != int.MaxValue)
            {
                int specHeightSize = MeasureSpec.GetSize(heightMeasureSpec);
                if (mMinHeight > 0 && mMinHeight > specHeightSize)
                {
                    MeasureSpecMode specHeightMode = MeasureSpec.GetMode(heightMeasureSpec);
                    heightMeasureSpec = MeasureSpec.MakeMeasureSpec(mMinHeight, specHeightMode);
                }
            }
            if (mMinHeightPerc != float.MaxValue)
            {
                int xMinHeight = (int)((Parent as View).Height * mMinHeightPerc);
                int specHeightSize = MeasureSpec.GetSize(heightMeasureSpec);
                if (xMinHeight > 0 && xMinHeight > specHeightSize)
                {
                    MeasureSpecMode specHeightMode = MeasureSpec.GetMode(heightMeasureSpec);
                    heightMeasureSpec = MeasureSpec.MakeMeasureSpec(xMinHeight, specHeightMode);
                }
            }
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }
        #endregion
    }
}
