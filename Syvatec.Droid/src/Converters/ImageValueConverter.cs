using System;
using System.Globalization;
using MvvmCross;
using MvvmCross.Converters;
using Syvatec.Core.Interfaces;

namespace Syvatec.Droid.Converters
{
    /// <summary>
    /// Turns an uploaded file path of the server into the URL an image view loads, with the
    /// session token attached, as the list adapter builds its image URLs. Empty gives null.
    /// </summary>
    public class ImageValueConverter : MvxValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var path = value as string;
            if (string.IsNullOrEmpty(path))
                return null;

            var connection = Mvx.Resolve<ISyvatecService>().Connection;
            return string.Format("{0}://{1}{2}?Authorization={3}", connection.IsSecure ? "https" : "http", connection.SyvatecHost, path, connection.AuthToken);
        }
    }
}
