/*
 * Data holder for one product line in a basket: product id, quantity, base and total cost, special
 * instructions, recipient and the choices made for it.
 */
using System.Collections.Generic;

namespace MibeRex.Entities
{
    public class BasketProduct
    {
        public long Id { get; set; }
        public long ProductId { get; set; }
        public string Name { get; set; }
        public int Quantity { get; set; }
        public decimal BaseCost { get; set; }
        public decimal TotalCost { get; set; }
        public string SpecialInstructions { get; set; }
        public IList<BasketChoice> Choices { get; set; }
        public string Recipient { get; set; }
    }
}
