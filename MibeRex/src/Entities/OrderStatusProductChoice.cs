/*
 * One chosen option on an ordered product, given by name and quantity.
 */
namespace MibeRex.Entities
{
	public class OrderStatusProductChoice
	{
		public string Name { get; set; }
		public int Quantity { get; set; }
    }
}
