/*
 * Data holder for one choice made within a basket product, with its option id, cost, quantity and
 * its own custom field values.
 */
using System.Collections.Generic;

namespace MibeRex.Entities
{
    public class BasketChoice
    {
        public long Id { get; set; }
        public long OptionId { get; set; }
        public string Name { get; set; }
        public int Metric { get; set; }
        public decimal Indent { get; set; }
        public decimal Cost { get; set; }
        public int Quantity { get; set; }
        public IList<BasketChoiceCustomField> CustomFields { get; set; }
    }
}
