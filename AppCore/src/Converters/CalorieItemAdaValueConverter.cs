/*
 * Turns a calorie item into spoken-friendly text by taking the base converter's calorie string and
 * replacing every range separator in it with localized words from Language.
 */
using System;
using System.Globalization;
using MibeRex;
using Humanizer;
using MvvmCross.Localization;

namespace AppCore.Converters
{
    /// <summary>
    /// A computed value used to convert an <see cref="ICalorieItem" /> into a calorie text string.
    /// Ada friendly version
    /// </summary>
    public class CalorieItemAdaValueConverter : CalorieItemValueConverter
    {
        private const string ForwardSlash = "/";
        private const string Dash = "-";

        public CalorieItemAdaValueConverter(IMvxLanguageBinder languageBinder) : base(languageBinder)
        {
        }

        protected override string Convert(ICalorieItem item, Type targetType, object parameter, CultureInfo culture)
        {
            string calorieRange = base.Convert(item, targetType, parameter, culture);

            // Only one kind of separator is replaced: if the text has a slash, any dash in it is
            // left unchanged.
            if (calorieRange.Contains(ForwardSlash))
            {
                calorieRange = calorieRange.Replace(ForwardSlash, Language.GetText("ADA_FDA_Calorie_Range_SlashSeparator_Replacement"));
            }
            else if (calorieRange.Contains(Dash))
            {
                calorieRange = calorieRange.Replace(Dash, Language.GetText("ADA_FDA_Calorie_Range_DashSeparator_Replacement"));
            }

            return calorieRange;
        }
    }
}
