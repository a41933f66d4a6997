/*
 * Does trigonometry in degrees and returns floats, converting via π·degrees/180 (Sin(30) gives
 * 0.5) and back for Asin and Acos. Also gives a view's centre as its X or Y position plus half its
 * width or height.
 */
using System;

using Android.Views;

namespace Syvatec.Droid.Utils
{
    class MathUtils
    {
        public static float Sin(double degrees)
        {
            return (float)Math.Sin(Math.PI * degrees / 180.0);
        }

        public static float Cos(double degrees)
        {
            return (float)Math.Cos(Math.PI * degrees / 180.0);
        }

        public static float Asin(double value)
        {
            return (float)((180.0 * Math.Asin(value)) / Math.PI);
        }

        public static float Acos(double value)
        {
            return (float)((180.0 * Math.Acos(value)) / Math.PI);
        }

        public static float CenterX(View view)
        {
            return view.GetX() + view.Width / 2f;
        }

        public static float CenterY(View view)
        {
            return view.GetY() + view.Height / 2f;
        }
    }

}
