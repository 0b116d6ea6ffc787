/*
 * Resolves an image URL for an entity from its list of Image objects and a named image group.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using AppCore.Extensions;
using MvvmCross.Platform.Converters;
using MibeRex.Entities;

namespace AppCore.Converters
{
    public class EntityImageValueConverter : MvxValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var images = value as IList<Image>;
            // Without a parameter the "mobile-app" group is used; any other parameter is used in
            // its string form.
            var imageGroup = (parameter ?? "mobile-app").ToString();
            return images.GetImageUrl(imageGroup);
        }
    }
}
