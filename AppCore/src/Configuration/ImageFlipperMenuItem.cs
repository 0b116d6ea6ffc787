/*
 * Menu entry holding display text, an icon path and a list of image file names; IsVisible ignores
 * the user and the key-value store and always returns true.
 */
using System.Collections.Generic;
using AppCore.Data.Entities;
using AppCore.Data.Repositories;

namespace AppCore.Configuration
{
    public class ImageFlipperMenuItem : IMenuItem
    {
        public string Text { get; private set; }
        public IList<string> ImageFileNames { get; private set; }
        public string IconPath { get; private set; }

        public ImageFlipperMenuItem(string text, string iconPath, IList<string> imageFileNames)
        {
            Text = text;
            ImageFileNames = imageFileNames;
            IconPath = iconPath;
        }

        public bool IsVisible(User user, IKeyValueStore keyValueStore)
        {
            return true;
        }
    }
}
