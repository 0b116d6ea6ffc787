/*
 * Fills in missing image URLs by joining a base URL with each image's file name.
 */
using System.Collections.Generic;
using MibeRex.Entities;

namespace MibeRex.Extensions
{
    internal static class EntityExtensions
    {
        public static void SetImageUrls(this IList<Image> images, string baseUrl)        
        {
            // A null list or a blank base URL leaves every image untouched.
            if (images == null || string.IsNullOrWhiteSpace(baseUrl))
                return;

            foreach (var image in images)
            {
                // Existing URLs are kept; plain concatenation means base "img/" plus "a.png" gives
                // "img/a.png", so the base must carry its own separator.
                if (string.IsNullOrWhiteSpace(image.Url))
                    image.Url = baseUrl + image.FileName;
            }
        }
    }
}
