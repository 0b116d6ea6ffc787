/*
 * Formats an item's calories as localized text: one value when only one of BaseCalories and
 * MaxCalories is set, a range when both are set, and an empty string when neither is. Counts are
 * shown as absolute numbers, and when the item adjusts its parent's calories, a localized adds or
 * subtracts modifier chosen by the sign is included.
 */
using System;
using System.Globalization;
using MvvmCross.Localization;
using MibeRex;

namespace AppCore.Converters
{
    public class CalorieItemValueConverter : LanguageValueConverterBase<ICalorieItem, string>
    {
        /// <summary>
        /// Used when the item's own separator is null, empty or whitespace.
        /// </summary>
        private readonly string DefaultRangeSeparator = "-";

        public CalorieItemValueConverter(IMvxLanguageBinder languageBinder) : base(languageBinder)
        {
        }

        protected override string Convert(ICalorieItem item, Type targetType, object parameter, CultureInfo culture)
        {
            var hasBaseCalories = item.BaseCalories.HasValue;
            var hasMaxCalories = item.MaxCalories.HasValue;

            if (hasBaseCalories && !hasMaxCalories) return ConvertCalories(item.BaseCalories.Value, item.AdjustsParentCalories);
            else if (!hasBaseCalories && hasMaxCalories) return ConvertCalories(item.MaxCalories.Value, item.AdjustsParentCalories);
            else if (hasBaseCalories && hasMaxCalories) return ConvertCalorieRange(item.BaseCalories.Value, item.MaxCalories.Value, item.CaloriesSeparator, item.AdjustsParentCalories);
            else return string.Empty;
        }

        private string ConvertCalories(int calories, bool adjustsParent)
        {
            if (adjustsParent) return Language.GetText("FDA_Calories_WithModifier", GetModifier(calories), Math.Abs(calories));
            else return Language.GetText("FDA_Calories", Math.Abs(calories));
        }

        private string ConvertCalorieRange(int baseCalories, int maxCalories, string caloriesSeparator, bool adjustsParent)
        {
            var separator = string.IsNullOrWhiteSpace(caloriesSeparator) ? DefaultRangeSeparator : caloriesSeparator;
            // A negative base swaps the roles before taking absolute values, e.g. base -50 and max
            // -20 give min 20 and max 50.
            var min = Math.Abs(baseCalories < 0 ? maxCalories : baseCalories);
            var max = Math.Abs(baseCalories < 0 ? baseCalories : maxCalories);

            // Equal magnitudes show as one value, e.g. 100 and -100 print a single 100 with the
            // base's modifier.
            if (Math.Abs(baseCalories) == Math.Abs(maxCalories))
            {
                return ConvertCalories(baseCalories, adjustsParent);
            }
            else if (adjustsParent)
            {
                // The modifier depends only on the sign of the base value.
                return Language.GetText("FDA_Calorie_Range_WithModifier", GetModifier(baseCalories), min, separator, max);
            }
            else
            {
                return Language.GetText("FDA_Calorie_Range", min, separator, max);
            }
        }

        private string GetModifier(int calories)
        {
            return Language.GetText(calories < 0 ? "FDA_Subtracts_Modifier" : "FDA_Adds_Modifier");
        }
    }
}
