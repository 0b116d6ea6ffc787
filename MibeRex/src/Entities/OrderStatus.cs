/*
 * Snapshots a placed order: its identifiers, state, money totals, timing, handoff mode, products,
 * taxes and custom fields.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace MibeRex.Entities
{
	[DataContract]
	public class OrderStatus
	{
		[DataMember]
		public string Id { get; set; }

		[DataMember]
		public string OloId { get; set; }

		[DataMember]
		public OrderState Status { get; set; }

		[DataMember]
		public decimal SubTotal { get; set; }

		[DataMember]
		public decimal Total { get; set; }

		/// <summary>
		/// The reference is read from the "orderref" key rather than a key named after the
		/// property.
		/// </summary>
		[DataMember(Name = "orderref")]
		public string OrderReference { get; set; }

		/// <summary>
		/// Times are nullable, so an order without a placed or ready time keeps null.
		/// </summary>
		[DataMember]
		public DateTime? TimePlaced { get; set; }

		[DataMember]
		public DateTime? ReadyTime { get; set; }

		[DataMember]
		public TimeMode? TimeMode { get; set; }

		[DataMember]
		public string VendorName { get; set; }

		[DataMember]
		public long VendorId { get; set; }

		[DataMember]
		public string ApiReference { get; set; }

		[DataMember]
		public DeliveryMode DeliveryMode { get; set; }

		[DataMember]
		public IList<OrderStatusProduct> Products { get; set; }

		[DataMember]
		public bool HasOloPass { get; set; }

		/// <summary>
		/// This nullable type is exactly the one that ArrivalStateConverter accepts in CanConvert.
		/// </summary>
		[DataMember]
		public ArrivalStatus? ArrivalStatus { get; set; }

		[DataMember]
		public OrderMode Mode { get; set; }

		[DataMember]
		public DeliveryAddress DeliveryAddress { get; set; }

		[DataMember]
		public IList<CustomField> CustomFields { get; set; }

		[DataMember]
		public IList<TaxResult> Taxes { get; set; }

		[DataMember]
		public bool IsEditable { get; set; }

		/// <summary>
		/// Money values are decimal, which avoids binary rounding of amounts like 0.10.
		/// </summary>
		[DataMember]
		public decimal CustomerHandoffCharge { get; set; }
    }
}
