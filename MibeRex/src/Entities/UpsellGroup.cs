/*
 * A titled group of upsell items.
 */
using System.Collections.Generic;

namespace MibeRex.Entities
{
	public class UpsellGroup
	{
        public string Title { get; set; }

        public IList<UpsellItem> Items { get; set; }
    }
}
