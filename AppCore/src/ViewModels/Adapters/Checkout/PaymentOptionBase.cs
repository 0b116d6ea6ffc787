using MvvmCross.Core.ViewModels;

namespace AppCore.ViewModels.Adapters.Checkout
{
    /// <summary>
    /// A payment option shown in the checkout lists. Amount and Tip notify the bound views; Total
    /// is their sum.
    /// </summary>
    public abstract class PaymentOptionBase : MvxNotifyPropertyChanged, IPaymentOption
    {
        private decimal _amount;
        private decimal _tip;

        protected PaymentOptionBase(string description)
        {
            Description = description;
        }

        public string Description { get; }

        public decimal Amount
        {
            get => _amount;
            set
            {
                _amount = value;
                RaisePropertyChanged(() => Amount);
                RaisePropertyChanged(() => Total);
            }
        }

        public decimal Tip
        {
            get => _tip;
            set
            {
                _tip = value;
                RaisePropertyChanged(() => Tip);
                RaisePropertyChanged(() => Total);
            }
        }

        public decimal Total => Amount + Tip;
    }
}
