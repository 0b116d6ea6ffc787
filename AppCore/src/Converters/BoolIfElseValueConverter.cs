/*
 * Returns Item1 of a ValueTuple<T, T> parameter for true and Item2 for false; any other parameter
 * gives default(T).
 */
using MvvmCross.Platform.Converters;
using System;
using System.Globalization;

namespace AppCore.Converters
{
    public class BoolIfElseValueConverter<T> : MvxValueConverter<bool, T>
    {
        protected override T Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            ValueTuple<T, T> valuePair;
            if (!(parameter is ValueTuple<T, T>)) return default(T);
            else valuePair = (ValueTuple<T, T>)parameter;
            return value ? valuePair.Item1 : valuePair.Item2;
        }
    }
}
