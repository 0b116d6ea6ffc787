/*
 * Picks a DisplayStyle for restaurants and option groups from their metadata, falling back to List
 * whenever data is missing or not recognized. Strings are compared after ToLower, so matching
 * ignores case.
 */
using AppCore.Configuration;
using AppCore.ViewModels.Adapters;

namespace AppCore.Extensions
{
    public static class MetadataExtension
    {
        public static DisplayStyle GetDisplayStyle(this MibeRex.Entities.Restaurant restaurant)
        {
            if (restaurant?.Metadata == null)
            {
                return DisplayStyle.List;
            }
            var metadataCollection = new MetadataCollection(restaurant.Metadata);
            // For a restaurant, only "grid" selects Grid; any other string, or a null style, gives
            // List.
            return metadataCollection.DisplayStyle == null 
                ? DisplayStyle.List 
                : metadataCollection.DisplayStyle.ToLower() == "grid" ? DisplayStyle.Grid : DisplayStyle.List;
        }

        public static DisplayStyle GetDisplayStyle(this IMenuOptionGroup optionGroup)
        {
            // Groups that support choice quantities always use List, whatever their metadata says.
            if (optionGroup?.Metadata == null || optionGroup.Metadata.Count == 0 || optionGroup.SupportsChoiceQuantities)
            {
                return DisplayStyle.List;
            }

            // A null DisplayStyle becomes a null switch value and falls through to List.
            var style = optionGroup.Metadata.DisplayStyle?.ToLower();
            switch (style)
            {
                case "grid":
                    return DisplayStyle.Grid;
                case "gridtextonly":
                    return DisplayStyle.GridTextOnly;
            }

            return DisplayStyle.List;
        }
    }
}
