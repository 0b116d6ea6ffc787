/*
 * Describes a menu entry whose text and icon are set once at construction, and whose visibility
 * comes only from a constructor flag.
 */
using AppCore.Data.Entities;
using AppCore.Data.Repositories;

namespace AppCore.Configuration
{
    public class OffersMenuItem : IMenuItem
    {
        private readonly bool _supportsOffersInbox;

        public string Text { get; }

        public string IconPath { get; }

        public OffersMenuItem(string text, string iconPath, bool supportsOffersInbox)
        {
            Text = text;
            IconPath = iconPath;
            _supportsOffersInbox = supportsOffersInbox;
        }

        /// <summary>
        /// The user and store arguments are ignored, so the result is the same for every caller.
        /// </summary>
        public bool IsVisible(User user, IKeyValueStore keyValueStore)
        {
            return _supportsOffersInbox;
        }
    }
}
