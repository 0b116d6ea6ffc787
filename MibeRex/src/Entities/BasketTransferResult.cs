/*
 * Pairs a basket with the list of items not transferred, as strings.
 */
using System.Collections.Generic;

namespace MibeRex.Entities
{
    public class BasketTransferResult
    {
        public Basket Basket { get; set; }
        public IList<string> ItemsNotTransferred { get; set; }
    }
}
