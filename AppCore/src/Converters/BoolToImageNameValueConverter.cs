using MvvmCross.Platform.Converters;
using System;
using System.Globalization;

namespace AppCore.Converters
{
    /// <summary>
    /// Given a boolean value and an image name, this will append "_selected" if the value is <c>true</c> and return a string with a ".png" extension appended.
    /// </summary>
    public class BoolToImageNameValueConverter : MvxValueConverter<bool, string>
    {
        protected override string Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            // E.g. "star" gives "star_selected.png" when true and "star.png" when false. A null
            // parameter gives "_selected.png" or ".png".
            return value ? string.Format("{0}_selected.png", parameter) : string.Format("{0}.png", parameter);
        }
    }
}
