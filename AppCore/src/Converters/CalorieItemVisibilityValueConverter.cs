using System;
using MibeRex;

namespace AppCore.Converters
{
    /// <summary>
    /// A value converter that determines whether or not a calorie range exists on a menu item.
    /// When a calorie range exists, visibility is set to true. When a calorie range does not 
    /// exist, visibility is set to false.
    /// </summary>
    public class CalorieItemVisibilityValueConverter : VisibilityValueConverter
    {
        private CalorieItemValueConverter _converter;

        /// <summary>
        /// This converter supplies the calorie text that decides visibility.
        /// </summary>
        public CalorieItemVisibilityValueConverter(CalorieItemValueConverter calorieItemValueConverter)
        {
            _converter = calorieItemValueConverter;
        }

        /// <summary>
        /// If the value is not a visibility or boolean, it is assumed to be an <see cref="ICalorieItem"/>
        /// This method uses the calorie range <see cref="CalorieItemValueConverter"/> to determine if the
        /// calorie range has any content
        /// </summary>
        protected override bool IsATrueValue(object value, object parameter, bool defaultValue)
        {
            // Values that are not calorie items, such as booleans or visibilities, keep the base
            // handling.
            ICalorieItem item = value as ICalorieItem;
            if(item == null)
               return base.IsATrueValue(value, parameter, defaultValue);

            // Visible only when the calorie text has non-whitespace content. Target type,
            // parameter and culture are passed as null.
            return !string.IsNullOrWhiteSpace(_converter.Convert(item, null, null, null) as string);
        }
    }
}
