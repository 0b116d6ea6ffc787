/*
 * Shifts an int value by a long offset taken from the parameter, subtracting in Convert and adding
 * back in ConvertBack.
 */
using System;
using System.Globalization;
using MvvmCross.Platform.Converters;

namespace AppCore.Converters
{
    public class OffsetValueConverter : MvxValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
			// The value must be a boxed int and the parameter a boxed long, or the unboxing cast
			// throws; the result is a long.
			return (int)value - (long)parameter;
        }

		public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return (int)value + (long)parameter;
		}
    }
}
