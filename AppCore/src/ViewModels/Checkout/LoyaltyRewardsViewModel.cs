/*
 * Loads the loyalty rewards a membership qualifies for, wraps each one for binding, and lets the
 * user choose at most one through the select command before returning a selection to the caller.
 * Init must run first, because both the select toggle and the apply command enumerate the
 * LoyaltyRewards list it fills. Applying splits that list into applied and unapplied rewards and
 * returns the split. Cancelling returns null instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AppCore.Configuration;
using AppCore.Data.Entities;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Adapters;
using AppCore.ViewModels.Base;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using MibeRex.Entities;

namespace AppCore.ViewModels.Checkout
{
    public class LoyaltyRewardsViewModel : ViewModelBase, IReturn<LoyaltyRewardsSelection>
    {
        private IList<BindableLoyaltyReward> _loyaltyRewards;

        public LoyaltyRewardsViewModel(IMvxMessenger messenger,
                                       IBasketService basketService,
                                       IAppConfiguration configuration,
                                       IUserService userService,
                                       ILogger logger,
                                       IAnalyticsDispatcher analyticsEngine)
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {

        }

        public async Task Init(NavigationParameters parameters)
        {
            // The fetch and the wrapping run on the thread pool through Task.Run, with the init
            // error and success handlers passed to SafeOperation, so LoyaltyRewards is assigned
            // from that background task.
            await SafeOperation(Task.Run(async () =>
            {
                var loyaltyRewards = await BasketService.GetQualifyingLoyaltyRewards(parameters.MembershipId);
                LoyaltyRewards = loyaltyRewards.Select(reward => new BindableLoyaltyReward(reward)).ToList();

                // This is reached only if the reward fetch above did not throw.
                InitSubViewModel(parameters);
            }),
            errorHandler: InitResultError,
            onSuccess: InitResultSuccess);
        }

        #region Navigation Parameters

        public class NavigationParameters : SubViewModelParametersBase
        {
            public long MembershipId { get; set; }

            public NavigationParameters()
            {
            }

            public NavigationParameters(long membershipId)
            {
                MembershipId = membershipId;
            }
        }

        #endregion

        #region Properties

        public IList<BindableLoyaltyReward> LoyaltyRewards
        {
            get { return _loyaltyRewards; }
            private set
            {
                _loyaltyRewards = value;
                RaisePropertyChanged(() => LoyaltyRewards);
            }
        }

        /// <summary>
        /// Each read of these command properties builds a new MvxCommand instance.
        /// </summary>
        public ICommand SelectLoyaltyRewardCommand => new MvxCommand<BindableLoyaltyReward>(OnLoyaltyRewardSelected);

        public override ICommand CancelCommand => new MvxCommand(() => ReturnResult(null));

        public ICommand ApplyRewardsCommand => new MvxCommand(OnLoyaltyRewardsApplied);

        private void OnLoyaltyRewardSelected(BindableLoyaltyReward loyaltyReward)
        {
            // The old value is captured before the loop clears every flag. For example, with A
            // selected and B not, tapping A clears both and sets A to false, so nothing is
            // selected, while tapping B leaves only B selected.
            var oldValue = loyaltyReward.IsSelected;

            foreach (var reward in LoyaltyRewards)
                reward.IsSelected = false;

            loyaltyReward.IsSelected = !oldValue;
        }

        #endregion

        private void OnLoyaltyRewardsApplied()
        {
            // Every reward goes into exactly one of the two lists, keeping its original order.
            var selection = new LoyaltyRewardsSelection {
                AppliedLoyaltyRewards = LoyaltyRewards.Where(reward => reward.IsSelected).Select(reward => reward.Reward).ToList(),
                UnAppliedLoyaltyRewards = LoyaltyRewards.Where(reward => !reward.IsSelected).Select(reward => reward.Reward).ToList()
            };

            LogEvent("Loyalty", "ApplyRewards");
            // The analytics event is logged before the result is returned.
            ReturnResult(selection);
        }
    }
}
