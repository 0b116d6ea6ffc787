/*
 * Decides whether a menu item's details area has anything to show: a price, calorie info or a
 * sodium label image. Menu options and products go through the same private check, and any other
 * value falls to the base converter. The parameter "ignoreprice", in any letter case, drops price
 * from the test.
 */
using AppCore.ViewModels.Adapters;
using MvvmCross.Platform.UI;
using MibeRex;
using MibeRex.Entities;
using AppCore.Extensions;

namespace AppCore.Converters
{
    public class MenuItemDetailsVisibilityValueConverter : VisibilityValueConverter
    {
        private const string IgnorePriceKey = "ignoreprice";
        private const string ImageGroupName = "mobile-app";

        protected override bool IsATrueValue(object value, object parameter, bool defaultValue)
        {
            var ignorePrice = (parameter as string)?.ToLowerInvariant() == IgnorePriceKey;

            var menuOption = value as IMenuOption;
            if (menuOption != null)
            {
                // A hidden cost counts as zero, so it never makes the details visible by itself.
                var cost = menuOption.HideCost ? 0.0m : menuOption.Cost;
                return IsATrueValue(menuOption, menuOption.SodiumMenuItemLabel, cost, ignorePrice);
            }

            var product = value as Product;
            if (product != null)
                return IsATrueValue(product, product.SodiumMenuItemLabel, product.Cost, ignorePrice);

            return base.IsATrueValue(value, parameter, defaultValue);
        }

        private bool IsATrueValue(ICalorieItem calorieItem, MenuItemLabel sodiumLabel, decimal cost, bool ignorePrice)
        {
            // The sodium image is looked up in the mobile-app group; a missing label gives null
            // and counts as no image.
            var sodiumImage = sodiumLabel?.Images.GetImageUrl(ImageGroupName);
            var hasSodiumImage = !string.IsNullOrWhiteSpace(sodiumImage);
            if (ignorePrice)
                return (calorieItem.BaseCalories != null || calorieItem.MaxCalories != null) || hasSodiumImage;

            // Example: cost 0 with no calories and no sodium image gives false; cost 1.50 alone
            // gives true.
            return cost != 0.0m || calorieItem.BaseCalories != null || calorieItem.MaxCalories != null || hasSodiumImage;
        }
    }
}
