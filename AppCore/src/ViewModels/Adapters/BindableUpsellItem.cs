using MvvmCross.Core.ViewModels;
using MibeRex.Entities;

namespace AppCore.ViewModels.Adapters
{
    /// <summary>
    /// An upsell item with the quantity the customer picked; it starts at zero, meaning not chosen.
    /// </summary>
    public class BindableUpsellItem : MvxNotifyPropertyChanged, IQuantifiable
    {
        private readonly UpsellItem _item;
        private int _quantity;

        public BindableUpsellItem(UpsellItem item)
        {
            _item = item;
        }

        public long Id => _item.Id;

        public string Name => _item.Name;

        public int MinQuantity => _item.MinQuantity;

        public int? MaxQuantity => _item.MaxQuantity;

        public int Quantity
        {
            get => _quantity;
            set
            {
                _quantity = value;
                RaisePropertyChanged(() => Quantity);
            }
        }
    }
}
