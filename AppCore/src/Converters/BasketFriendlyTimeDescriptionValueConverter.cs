/*
 * Shows a basket's friendly time description by calling the GetFriendlyTimeDescription extension
 * with the language binder and the binding parameter.
 */
using System;
using System.Globalization;
using AppCore.Extensions;
using MvvmCross.Localization;
using MibeRex.Entities;

namespace AppCore.Converters
{
    public class BasketFriendlyTimeDescriptionValueConverter : LanguageValueConverterBase<Basket, string>
    {
        public BasketFriendlyTimeDescriptionValueConverter(IMvxLanguageBinder languageBinder) : base(languageBinder)
        {
        }

        /// <summary>
        /// A null basket gives an empty string, and a parameter that is not a Restaurant reaches
        /// the extension as null.
        /// </summary>
        protected override string Convert(Basket value, Type targetType, object parameter, CultureInfo culture) => value == null ? string.Empty : value.GetFriendlyTimeDescription(Language, parameter as Restaurant);
    }
}
