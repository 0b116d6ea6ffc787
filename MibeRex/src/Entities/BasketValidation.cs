/*
 * Holds a basket id with its tax, subtotal and the upsell groups attached to it.
 */
using System.Collections.Generic;

namespace MibeRex.Entities
{
    public class BasketValidation
    {
        public string BasketId { get; set; }
        public decimal Tax { get; set; }
        public decimal SubTotal { get; set; }
        public IList<UpsellGroup> UpsellGroups { get; set; }
    }
}
