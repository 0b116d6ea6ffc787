using System.Collections.Generic;
using System.Linq;
using MibeRex.Entities;

namespace AppCore.ViewModels.Adapters
{
    /// <summary>
    /// An upsell group whose items carry a quantity the customer can change.
    /// </summary>
    public class BindableUpsellGroup
    {
        public BindableUpsellGroup(UpsellGroup group)
        {
            Items = group.Items.Select(item => new BindableUpsellItem(item)).ToList();
        }

        public IList<BindableUpsellItem> Items { get; }
    }
}
