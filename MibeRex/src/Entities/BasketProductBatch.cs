/*
 * Pairs a basket with a list of per-product errors.
 */
using System.Collections.Generic;

namespace MibeRex.Entities
{
    public class BasketProductBatch
    {
        public Basket Basket { get; set; }
        public IList<BasketProductBatchError> Errors { get; set; }
    }
}
