/*
 * Extends the MvvmCross truth test so decimals count as true only above zero, and any collection
 * only when it yields at least one item; other values go to the base check.
 */
using System.Collections;
using MvvmCross.Plugins.Visibility;

namespace AppCore.Converters
{
    public abstract class VisibilityValueConverterBase : MvxBaseVisibilityValueConverter
    {
        protected override bool IsATrueValue(object value, object parameter, bool defaultValue)
        {
            if (value is decimal)
                return (decimal) value > 0;

            if (value is IEnumerable)
                return !isEmpty((IEnumerable)value);

            return base.IsATrueValue(value, parameter, defaultValue);
        }

        /// <summary>
        /// Returns on the first item, so at most one element is enumerated; strings are IEnumerable
        /// too, so an empty string counts as false.
        /// </summary>
        private static bool isEmpty(IEnumerable collection)
        {
            if (collection == null)
                return true;

            foreach (var item in collection)
                return false;

            return true;
        }
    }
}
