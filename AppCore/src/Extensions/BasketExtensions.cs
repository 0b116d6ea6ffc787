/*
 * Adds basket helpers: custom fields filtered by delivery mode, and the total minus the tip.
 */
using System.Collections.Generic;
using MibeRex.Entities;

namespace AppCore.Extensions
{
	public static class BasketExtensions
	{
		public static IEnumerable<CustomField> ApplicableCustomFields(this Basket basket)
		{
			return (basket.CustomFields ?? new List<CustomField>()).ApplicableForDeliveryMode(basket.DeliveryMode);
		}

		public static decimal TiplessTotal(this Basket basket)
		{
			// A null basket yields zero.
			return basket == null ? 0m : basket.Total - basket.Tip;
		}
	}
}
