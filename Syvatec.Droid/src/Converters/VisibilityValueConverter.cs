using System;
using System.Globalization;
using Android.Views;
using MvvmCross.Converters;

namespace Syvatec.Droid.Converters
{
    /// <summary>
    /// True shows the view; anything else hides it with Gone, so it takes no space.
    /// </summary>
    public class VisibilityValueConverter : MvxValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is bool visible && visible ? ViewStates.Visible : ViewStates.Gone;
    }
}
