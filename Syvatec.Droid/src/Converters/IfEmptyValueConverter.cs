using System;
using System.Collections;
using System.Globalization;
using MvvmCross.Converters;

namespace Syvatec.Droid.Converters
{
    /// <summary>
    /// True when the value is null, an empty string or an empty list.
    /// </summary>
    public class IfEmptyValueConverter : MvxValueConverter
    {
        public static bool IsEmpty(object value)
        {
            switch (value)
            {
                case null: return true;
                case string text: return text.Length == 0;
                case ICollection list: return list.Count == 0;
                default: return false;
            }
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => IsEmpty(value);
    }
}
