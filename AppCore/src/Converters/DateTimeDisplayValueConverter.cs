using System;
using System.Globalization;
using MvvmCross.Platform.Converters;
using Humanizer;

namespace AppCore.Converters
{
    /// <summary>
    /// Renders a date and time as a short display string.
    /// Usage '{Binding Path=Timestamp, Converter=DateTimeDisplayValueConverter'
    /// Requires a DateTime
    /// </summary>
    public class DateTimeDisplayValueConverter : MvxValueConverter<DateTime?, string>
    {
        private const string DefaultFormat = "MMM d, h:mm tt";
     
        protected override string Convert(DateTime? value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null date shows as an empty string.
            if (!value.HasValue)
                return string.Empty;

            string format = DefaultFormat;
            // A string parameter replaces the default format. Other parameter types are ignored.
            if (parameter is string p)
            {
                format = p;
            }

            // Uses the current thread culture. For example, 5 March 14:30 gives "Mar 5, 2:30 PM"
            // in en-US.
            return value.Value.ToString(format);
        }
    }
}
