using MvvmCross.Core.ViewModels;
using MibeRex.Entities;

namespace AppCore.ViewModels.Adapters
{
    /// <summary>
    /// A loyalty reward in the rewards list. It starts selected when the reward is already applied
    /// to the basket, so the list opens showing the current state.
    /// </summary>
    public class BindableLoyaltyReward : MvxNotifyPropertyChanged
    {
        private bool _isSelected;

        public BindableLoyaltyReward(LoyaltyReward reward)
        {
            Reward = reward;
            _isSelected = reward.Applied;
        }

        public LoyaltyReward Reward { get; }

        public string Label => Reward.Label;

        public float? QuantityAvailable => Reward.QuantityAvailable;

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }
    }
}
