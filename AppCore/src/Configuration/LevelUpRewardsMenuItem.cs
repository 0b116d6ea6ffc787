/*
 * Menu entry with text and an icon that is shown only for a null user or
 * AuthenticationProvider.LevelUp.
 */
using AppCore.Data.Entities;
using AppCore.Data.Repositories;

namespace AppCore.Configuration
{
    public class LevelUpRewardsMenuItem : IMenuItem
    {
        public string Text { get; private set; }
        public string IconPath { get; private set; }

        public LevelUpRewardsMenuItem(string text, string iconPath)
        {
            Text = text;
            IconPath = iconPath;
        }

        public bool IsVisible(User user, IKeyValueStore keyValueStore)
        {
            // Signed-in users with any other provider get false; the store is never read.
            return user == null || user.AuthenticationProvider == AuthenticationProvider.LevelUp;
        }
    }
}
