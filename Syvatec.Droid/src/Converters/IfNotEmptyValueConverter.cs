using System;
using System.Globalization;
using MvvmCross.Converters;

namespace Syvatec.Droid.Converters
{
    /// <summary>
    /// True when the value holds something: the opposite of IfEmpty.
    /// </summary>
    public class IfNotEmptyValueConverter : MvxValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !IfEmptyValueConverter.IsEmpty(value);
    }
}
