/*
 * Maps each DeliveryState to a localized dispatch step title, looked up through the language
 * binder given at construction. Canceled gets the error title, Pending the prepare title,
 * PickupInProgress the pickup title and Delivered the finished title.
 */
using System;
using System.Globalization;
using MvvmCross.Localization;
using MvvmCross.Platform.UI;
using MibeRex.Entities;

namespace AppCore.Converters
{
    public class DeliveryStateToTextValueConverter : LanguageValueConverterBase<DeliveryState, string>
    {
        /// <summary>
        /// The binder is stored by the base class and read back through Language.
        /// </summary>
        public DeliveryStateToTextValueConverter(IMvxLanguageBinder language) : base(language)
        {
        }

        protected override string Convert(DeliveryState value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                // These keys are the same strings DispatchStateTitleValueConverter holds as
                // constants, so renaming a resource key means changing both files.
                case DeliveryState.Canceled:
                    return Language.GetText("DispatchStep_Error_Title");
                case DeliveryState.Delivered:
                    return Language.GetText("DispatchStep_DeliveryFinished_Title");
                case DeliveryState.Pending:
                    return Language.GetText("DispatchStep_Prepare_Title");
                case DeliveryState.DeliveryInProgress:
                    return Language.GetText("DispatchStep_DeliveryInProgress_Title");
                case DeliveryState.PickupInProgress:
                    return Language.GetText("DispatchStep_Pickup_Title");
                // Any state not listed falls back to the in-progress title, the same text
                // DeliveryInProgress gets.
                default:
                    return Language.GetText("DispatchStep_DeliveryInProgress_Title");
            }
        }
    }
}
