/*
 * Reports whether a manual fire succeeded, with a status read from the "message" key and the
 * resulting order.
 */
using System.Runtime.Serialization;

namespace MibeRex.Entities
{
	[DataContract]
	public class ManualFireResult
	{
		[DataMember]
		public bool Success { get; set; }

		[DataMember(Name = "message")]
		public ManualFireStatus Status { get; set; }

		[DataMember]
		public OrderStatus Order { get; set; }
	}
}
