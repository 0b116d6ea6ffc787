/*
 * Carries the four LevelUp settings passed to the constructor (rewards URL key, app id, API key
 * and whether tipping is enabled), all read-only after construction.
 */
namespace AppCore.Configuration
{
    public class LevelUpConfiguration
    {
        public LevelUpConfiguration(string levelUpRewardsKey, string levelUpAppId, string levelUpApiKey, bool levelUpTipEnabled)
        {
            // The constructor argument named levelUpRewardsKey is stored in the property named
            // LevelUpRewardsUrlKey.
            LevelUpRewardsUrlKey = levelUpRewardsKey;
            LevelUpAppId = levelUpAppId;
            LevelUpApiKey = levelUpApiKey;
            LevelUpTipEnabled = levelUpTipEnabled;
        }

        public string LevelUpRewardsUrlKey { get; }
        public string LevelUpAppId { get; }
        public string LevelUpApiKey { get; }
        public bool LevelUpTipEnabled { get; }
    }
}
