/*
 * Computes a circular arc that joins a start point to an end point and sweeps a given angle: its
 * radius, its center and its start and end angles. Evaluate stores the two points, clamps the
 * sweep through SetDegree and records the side. It then runs the private Calc steps in a fixed
 * order, each reading the fields that earlier steps wrote. The side picks one of the two possible
 * centers and decides whether angles are measured from the circle's rightmost or leftmost point.
 * Callers read the results through Radius, AxisPoint, StartDegree and EndDegree.
 */
using System;
using System.Drawing;
using Syvatec.Droid.Utils;

namespace Syvatec.Droid
{
    class ArcMetric
    {
        /// <summary>
        /// Two candidate centers, one on each side of the chord; CalcZeroPoint uses index 0 for
        /// Side.RIGHT and index 1 for Side.LEFT.
        /// </summary>
        private PointF[] mAxisPoint = new PointF[2];
        private PointF mStartPoint;
        private PointF mEndPoint;
        private PointF mMidPoint;
        private PointF mZeroPoint;
        private float mStartEndSegment;
        private float mRadius;
        private float mMidAxisSegment;
        private float mZeroStartSegment;
        /// <summary>
        /// Sweep angle of the arc, kept between 30 and 179 by SetDegree.
        /// </summary>
        private float mAnimationDegree;
        /// <summary>
        /// Base angle of the isosceles triangle formed by the center and the two endpoints.
        /// </summary>
        private float mSideDegree;
        /// <summary>
        /// Central angle between the zero point and the start point, found by the law of cosines.
        /// </summary>
        private float mZeroStartDegree;
        private float mStartDegree;
        private float mEndDegree;
        private Side mSide;

        private void CreateAxisVariables()
        {
            for (int i = 0; i < mAxisPoint.Length; i++)
            {
                mAxisPoint[i] = new PointF();
            }
        }

        private void CalcStartEndSeg()
        {
            mStartEndSegment = (float) Math.Sqrt(Math.Pow(mStartPoint.X - mEndPoint.X, 2) +
                                                 Math.Pow(mStartPoint.Y - mEndPoint.Y, 2));
        }

        private void CalcRadius()
        {
            // The base angles of that triangle are equal, so a sweep of 90 gives 45 each.
            mSideDegree = (180 - mAnimationDegree) / 2;

            // Law of sines: chord / sin(sweep) = radius / sin(base angle); a chord of 10 with a
            // sweep of 90 gives 10 / 1 * 0.707, about 7.07.
            mRadius = mStartEndSegment / MathUtils.Sin(mAnimationDegree) * MathUtils.Sin(mSideDegree);
        }

        private void CalcMidAxisSeg()
        {
            // Distance from the chord midpoint to the center, R * sin(base) = R * cos(sweep / 2);
            // continuing the example, 7.07 * 0.707 is about 5.
            mMidAxisSegment = mRadius * MathUtils.Sin(mSideDegree);
        }

        private void CalcMidPoint()
        {
            // Moves half the chord length along the unit vector from start to end; the chord
            // length is the divisor, so start and end must differ.
            mMidPoint.X = mStartPoint.X + mStartEndSegment / 2 * (mEndPoint.X - mStartPoint.X) / mStartEndSegment;
            mMidPoint.Y = mStartPoint.Y + mStartEndSegment / 2 * (mEndPoint.Y - mStartPoint.Y) / mStartEndSegment;
        }

        private void CalcAxisPoints()
        {
            // Each center lies mMidAxisSegment from the midpoint along the chord's unit normal;
            // the branch swaps which one goes to index 0. Example: start (0,0), end (10,0), offset
            // 5 takes the first branch and gives index 0 = (5,-5), index 1 = (5,5).
            if (mStartPoint.Y > mEndPoint.Y || mStartPoint.Y == mEndPoint.Y)
            {
                mAxisPoint[0].X = mMidPoint.X + mMidAxisSegment * (mEndPoint.Y - mStartPoint.Y) / mStartEndSegment;
                mAxisPoint[0].Y = mMidPoint.Y - mMidAxisSegment * (mEndPoint.X - mStartPoint.X) / mStartEndSegment;

                mAxisPoint[1].X = mMidPoint.X - mMidAxisSegment * (mEndPoint.Y - mStartPoint.Y) / mStartEndSegment;
                mAxisPoint[1].Y = mMidPoint.Y + mMidAxisSegment * (mEndPoint.X - mStartPoint.X) / mStartEndSegment;
            }
            else
            {
                mAxisPoint[0].X = mMidPoint.X - mMidAxisSegment * (mEndPoint.Y - mStartPoint.Y) / mStartEndSegment;
                mAxisPoint[0].Y = mMidPoint.Y + mMidAxisSegment * (mEndPoint.X - mStartPoint.X) / mStartEndSegment;

                mAxisPoint[1].X = mMidPoint.X + mMidAxisSegment * (mEndPoint.Y - mStartPoint.Y) / mStartEndSegment;
                mAxisPoint[1].Y = mMidPoint.Y - mMidAxisSegment * (mEndPoint.X - mStartPoint.X) / mStartEndSegment;
            }
        }

        private void CalcZeroPoint()
        {
            // The zero point is the circle point level with the center, on the right for RIGHT and
            // on the left for LEFT; any other Side leaves it at (0,0). Example: center (5,-5) and
            // radius 7.07 give (12.07,-5).
            switch (mSide)
            {
                case Side.RIGHT:
                    mZeroPoint.X = mAxisPoint[0].X + mRadius;
                    mZeroPoint.Y = mAxisPoint[0].Y;
                    break;
                case Side.LEFT:
                    mZeroPoint.X = mAxisPoint[1].X - mRadius;
                    mZeroPoint.Y = mAxisPoint[1].Y;
                    break;
            }
        }

        private void CalcDegrees()
        {
            mZeroStartSegment = (float) Math.Sqrt(Math.Pow(mZeroPoint.X - mStartPoint.X, 2) +
                                                  Math.Pow(mZeroPoint.Y - mStartPoint.Y, 2));
            // Both sides next to the angle are radii, so cos θ = (2R² − c²) / (2R²). Example: zero
            // (12.07,-5) and start (0,0) give c² ≈ 170.7 and 2R² = 100, so cos ≈ -0.707 and θ ≈
            // 135.
            mZeroStartDegree = MathUtils.Acos((2 * Math.Pow(mRadius, 2) - Math.Pow(mZeroStartSegment, 2)) /
                                              (2 * Math.Pow(mRadius, 2)));

            // RIGHT measures from 0 and LEFT from 180, and the sign of θ follows whether the start
            // Y exceeds the zero Y. The end is start ± sweep, chosen by comparing start and end Y,
            // with X breaking ties. Continuing the example: start Y 0 > -5 and neither end test
            // holds, so start is -135 and end is -45.
            switch (mSide)
            {
                case Side.RIGHT:
                    if (mStartPoint.Y <= mZeroPoint.Y)
                    {
                        if (mStartPoint.Y > mEndPoint.Y ||
                            (mStartPoint.Y == mEndPoint.Y && mStartPoint.X > mEndPoint.X))
                        {
                            mStartDegree = mZeroStartDegree;
                            mEndDegree = mStartDegree + mAnimationDegree;
                        }
                        else
                        {
                            mStartDegree = mZeroStartDegree;
                            mEndDegree = mStartDegree - mAnimationDegree;
                        }
                    }
                    else if (mStartPoint.Y >= mZeroPoint.Y)
                    {
                        if (mStartPoint.Y < mEndPoint.Y ||
                            (mStartPoint.Y == mEndPoint.Y && mStartPoint.X > mEndPoint.X))
                        {
                            mStartDegree = -mZeroStartDegree;
                            mEndDegree = mStartDegree - mAnimationDegree;
                        }
                        else
                        {
                            mStartDegree = -mZeroStartDegree;
                            mEndDegree = mStartDegree + mAnimationDegree;
                        }
                    }
                    break;
                case Side.LEFT:
                    if (mStartPoint.Y <= mZeroPoint.Y)
                    {
                        if (mStartPoint.Y > mEndPoint.Y ||
                            (mStartPoint.Y == mEndPoint.Y && mStartPoint.X < mEndPoint.X))
                        {
                            mStartDegree = 180 - mZeroStartDegree;
                            mEndDegree = mStartDegree - mAnimationDegree;
                        }
                        else
                        {
                            mStartDegree = 180 - mZeroStartDegree;
                            mEndDegree = mStartDegree + mAnimationDegree;
                        }
                    }
                    else if (mStartPoint.Y >= mZeroPoint.Y)
                    {
                        if (mStartPoint.Y < mEndPoint.Y ||
                            (mStartPoint.Y == mEndPoint.Y && mStartPoint.X < mEndPoint.X))
                        {
                            mStartDegree = 180 + mZeroStartDegree;
                            mEndDegree = mStartDegree + mAnimationDegree;
                        }
                        else
                        {
                            mStartDegree = 180 + mZeroStartDegree;
                            mEndDegree = mStartDegree - mAnimationDegree;
                        }
                    }
                    break;
            }
        }

        public static ArcMetric Evaluate(float startX, float startY, float endX, float endY, float degree, Side side)
        {
            ArcMetric metric = new ArcMetric
            {
                mStartPoint = new PointF(startX, startY),
                mEndPoint = new PointF(endX, endY)
            };
            // The sweep and side must be set before the Calc steps, and those steps cannot be
            // reordered, because each one reads fields set by the ones above it.
            metric.SetDegree(degree);
            metric.mSide = side;
            metric.CreateAxisVariables();
            metric.CalcStartEndSeg();
            metric.CalcRadius();
            metric.CalcMidAxisSeg();
            metric.CalcMidPoint();
            metric.CalcAxisPoints();
            metric.CalcZeroPoint();
            metric.CalcDegrees();

            return metric;
        }
        /// <summary>
        /// 设置半圆范围
        /// </summary>
        public void SetDegree(float degree)
        {
            // Folds any input into 30..179. Values above 180 are reduced mod 180 and checked
            // again, exactly 180 becomes 179, and anything under 30 becomes 30. So -200 gives 20
            // and then 30, and 360 gives 0 and then 30. A call after Evaluate changes only
            // mAnimationDegree and does not recompute the other results.
            degree = Math.Abs(degree);
            if (degree > 180)
            {
                SetDegree(degree % 180);
                return;
            }

            if (degree == 180)
            {
                SetDegree(degree - 1);
                return;
            }

            if (degree < 30)
            {
                SetDegree(30);
                return;
            }

            mAnimationDegree = degree;
        }

        public float Radius
        {
            get { return mRadius; }
        }

        public PointF AxisPoint
        {
            // Indexes the centers by the integer value of mSide, which matches CalcZeroPoint only
            // if RIGHT converts to 0 and LEFT to 1.
            get { return mAxisPoint[(int) mSide]; }
        }

        public float StartDegree
        {
            get { return mStartDegree; }
        }

        public float EndDegree
        {
            get { return mEndDegree; }
        }

        public override string ToString()
        {
            // Lists the inputs, the intermediate values and the results, one per line.
            return "ArcMetric{" +
                   "\nmStartPoint=" + mStartPoint +
                   "\n mEndPoint=" + mEndPoint +
                   "\n mMidPoint=" + mMidPoint +
                   "\n mAxisPoint=" + mAxisPoint +
                   "\n mZeroPoint=" + mZeroPoint +
                   "\n mStartEndSegment=" + mStartEndSegment +
                   "\n mRadius=" + mRadius +
                   "\n mMidAxisSegment=" + mMidAxisSegment +
                   "\n mZeroStartSegment=" + mZeroStartSegment +
                   "\n mAnimationDegree=" + mAnimationDegree +
                   "\n mSideDegree=" + mSideDegree +
                   "\n mZeroStartDegree=" + mZeroStartDegree +
                   "\n mStartDegree=" + mStartDegree +
                   "\n mEndDegree=" + mEndDegree +
                   "\n mSide=" + mSide + '}';
        }
    }
}
