/*
 * Carries a loyalty balance as a decimal amount with its unit and display label.
 */
using System.Runtime.Serialization;

namespace MibeRex.Entities
{
	[DataContract]
	public class LoyaltyBalance
	{
        [DataMember]
        public decimal Quantity { get; set; }
        [DataMember]
        public string Unit { get; set; }
        [DataMember]
        public string Label { get; set; }
    }
}
