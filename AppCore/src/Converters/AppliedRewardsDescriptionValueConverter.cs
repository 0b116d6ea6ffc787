/*
 * Turns a bound list of loyalty rewards into one comma-separated string of their labels.
 */
using MvvmCross.Platform.Converters;
using MibeRex.Entities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace AppCore.Converters
{
    public class AppliedRewardsDescriptionValueConverter : MvxValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not an IList of LoyaltyReward, null included, gives an empty
            // string; labels A and B give "A, B".
            if (!(value is IList<LoyaltyReward> rewards))
                return "";

            return string.Join(", ", rewards.Select(reward => reward.Label));
        }
    }
}
