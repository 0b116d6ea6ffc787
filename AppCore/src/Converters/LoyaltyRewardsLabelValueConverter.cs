/*
 * Builds the display label for a loyalty reward, adding the available quantity when the reward has
 * one.
 */
using System;
using System.Globalization;
using AppCore.ViewModels.Adapters;
using MvvmCross.Localization;
using MvvmCross.Platform.Converters;

namespace AppCore.Converters
{
    public class LoyaltyRewardsLabelValueConverter : MvxValueConverter<BindableLoyaltyReward, string>
    {
        IMvxLanguageBinder _language;
        public LoyaltyRewardsLabelValueConverter(IMvxLanguageBinder language)
        {
            _language = language;
        }

        protected override string Convert(BindableLoyaltyReward reward, Type targetType, object parameter, CultureInfo culture)
        {
            // A null reward gives an empty label rather than null.
            if (reward == null) return string.Empty;
            var label = reward.Label;
            // The localized format receives the quantity as argument 0 and the plain label as
            // argument 1; with no quantity the label is returned as is.
            if (reward.QuantityAvailable != null)
                label = string.Format(_language.GetText("Converter_LoyaltyRewardsLabel"), reward.QuantityAvailable.Value, label);

            return label;
        }
    }
}
