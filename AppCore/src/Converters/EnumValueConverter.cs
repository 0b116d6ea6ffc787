/*
 * Wraps a command so that it runs with an enum value named in the binding parameter, written as a
 * dotted path whose last part is the member name.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using MvvmCross.Binding.ValueConverters;
using MvvmCross.Platform.Converters;

namespace AppCore.Converters
{
    public class EnumValueConverter : MvxValueConverter<ICommand, ICommand>
    {
        protected override ICommand Convert(ICommand value, Type targetType, object parameter, CultureInfo culture)
        {
            var paramParts = ((string)parameter).Split('.');
            if (paramParts.Length >= 2)
            {
                var enumTypeName = string.Join(".", paramParts.Take(paramParts.Length - 1));
                // Example: "App.Models.Mode.On" looks for type "App.Models.Mode" in assembly
                // "App", then in "App.Droid", and wraps the command with Mode.On. An unknown
                // member name makes Enum.Parse throw.
                var enumType = Type.GetType($"{enumTypeName}, {paramParts[0]}") ?? Type.GetType($"{enumTypeName}, {paramParts[0]}.Droid");
                if (enumType != null)
                    return new MvxWrappingCommand(value, Enum.Parse(enumType, paramParts.Last()));
            }

            // A parameter without a dot, or a type found in neither assembly, falls back to the
            // base converter's result.
            return base.Convert(value, targetType, parameter, culture);
        }
    }
}
