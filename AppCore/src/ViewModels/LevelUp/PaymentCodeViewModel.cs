/*
 * A view model that reads the LevelUp tip setting from configuration and, during Init, closes
 * itself when the current user fails the LevelUp check.
 */
using AppCore.Configuration;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Annotations;
using AppCore.ViewModels.Base;
using MvvmCross.Plugins.Messenger;

namespace AppCore.ViewModels.LevelUp
{
    [UserRequired]
    [DoesNotRequireLoading]
    public class PaymentCodeViewModel : ViewModelBase
    {
        public PaymentCodeViewModel(
            IMvxMessenger messenger,
            IBasketService basketService,
            IAppConfiguration configuration,
            IUserService userService,
            ILogger logger,
            IAnalyticsDispatcher analyticsEngine)
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
            // TipEnabled has only a getter, so it is read once here and never changes afterwards.
            TipEnabled = configuration.LevelUpConfiguration.LevelUpTipEnabled;
        }

        public bool TipEnabled { get; }

        public void Init()
        {
            // ensure the user is actually a LevelUp user before proceeding down this page
            if (this.IsLevelUpUser() == false)
            {
                // Init does nothing else, so a LevelUp user leaves the view model open and
                // unchanged.
                Close(this);
            }
        }
    }
}
