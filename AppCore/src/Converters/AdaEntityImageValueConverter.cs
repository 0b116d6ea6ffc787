using MibeRex.Entities;
using AppCore.Services;
using MvvmCross.Platform.Converters;
using Humanizer;
using System.Collections.Generic;
using System.Globalization;
using AppCore.Extensions;

namespace AppCore.Converters
{
    /// <summary>
    /// Renders an image list as an accessibility label.
    /// Usage '{Binding Path=ImageList, Converter=AdaEntityImageValueConverter'
    /// Requires an IList<Image>
    /// </summary>
    public class AdaEntityImageValueConverter : MvxValueConverter<IList<Image>, string>
    {
        private const string DefaultGroupName = "mobile-app";

        /// <summary>
        /// The returned text is meant as an accessibility label, not as visible text.
        /// </summary>
        protected override string Convert(IList<Image> images, System.Type targetType, object parameter, CultureInfo culture)
        {
            // Without a binding parameter, the "mobile-app" image group is used. Any other
            // parameter is used through ToString().
            string groupName = (parameter ?? DefaultGroupName).ToString();
            return images.GetAccessibilityLabel(groupName);
        }
    }
}
