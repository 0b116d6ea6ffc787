/*
 * Reports to a binding whether a calorie item carries any calorie figure.
 */
using MvvmCross.Platform.Converters;
using MibeRex;
using System;
using System.Globalization;

namespace AppCore.Converters
{
    public class HasCaloriesValueConverter : MvxValueConverter<ICalorieItem, bool>
    {
        protected override bool Convert(ICalorieItem value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null item gives false, and a non-null BaseCalories or MaxCalories alone is enough
            // for true.
            return value?.BaseCalories != null || value?.MaxCalories != null;
        }
    }
}
