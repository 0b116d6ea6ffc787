/*
 * Answers three LevelUp questions: whether the provider is configured, whether the current user
 * signed in through it, and what the rewards page address is for that user.
 */
using System;
using AppCore.ViewModels.Base;
using AppCore.Configuration;

namespace AppCore.Extensions
{
    public static class LevelUpExtensions
    {
        public static bool IsLevelUpEnabled(this IAppConfiguration configuration)
        {
            return configuration.AuthenticationProviders.Contains(AuthenticationProvider.LevelUp);
        }

        public static bool IsLevelUpUser(this ViewModelBase viewModel)
        {
            // When no user is signed in, the view model does not count as a LevelUp user.
            if (viewModel.CurrentUser == null )
            {
                return false;
            }

            return viewModel.CurrentUser.AuthenticationProvider == AuthenticationProvider.LevelUp;
        }

        public static string GetLevelUpRewardsUrl(this ViewModelBase viewModel)
        {
            var levelUpConfiguration = viewModel.Configuration.LevelUpConfiguration;
            // CurrentUser is dereferenced without a check, so it must be non-null here. The
            // configured key and the user's external provider token are both formatted into the
            // address.
            return string.Format("https://www.thelevelup.com/{0}_rewards.html#access_token={1}", 
                levelUpConfiguration.LevelUpRewardsUrlKey, 
                viewModel.CurrentUser.ExternalAuthenticationProviderToken);
        }
    }
}
