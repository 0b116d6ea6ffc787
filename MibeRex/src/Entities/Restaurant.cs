/*
 * Carries a restaurant's location, contact details, ordering capabilities, fees and display
 * settings as one data contract. Most members are plain flags or values taken from the response,
 * with no logic of their own.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using MibeRex.Converters;

namespace MibeRex.Entities
{
	[DataContract]
	public class Restaurant
	{
		[DataMember]
		public long Id { get; set; }

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public string StoreName { get; set; }

		[DataMember]
		public string Telephone { get; set; }

		[DataMember]
		public string StreetAddress { get; set; }

		[DataMember]
		public string CrossStreet { get; set; }

		[DataMember]
		public string City { get; set; }

		[DataMember]
		public string State { get; set; }

		[DataMember]
		public string Zip { get; set; }

		/// <summary>
		/// The coordinates and Distance are double, while the money fields below are decimal.
		/// </summary>
		[DataMember]
		public double Latitude { get; set; }

		[DataMember]
		public double Longitude { get; set; }

		[DataMember]
		public string Url { get; set; }

		[DataMember]
		public string MobileUrl { get; set; }

		[DataMember]
		public double Distance { get; set; }

		/// <summary>
		/// ExternalReference is read from the "extref" key.
		/// </summary>
		[DataMember(Name = "extref")]
		public string ExternalReference { get; set; }

		[DataMember]
		public int AdvanceOrderDays { get; set; }

		[DataMember]
		public bool SupportsCoupons { get; set; }

		/// <summary>
		/// Card types arrive as one string, not as a list.
		/// </summary>
		[DataMember]
		public string SupportedCardTypes { get; set; }

		[DataMember]
		public bool HasOloPass { get; set; }

		[DataMember]
		public bool CanDeliver { get; set; }

		[DataMember]
		public bool CanPickup { get; set; }

		[DataMember]
		public string DeliveryArea { get; set; }

		/// <summary>
		/// The minimum order and the delivery fee are decimal amounts, and a missing value reads as
		/// 0.
		/// </summary>
		[DataMember]
		public decimal MinimumDeliveryOrder { get; set; }

		[DataMember]
		public decimal DeliveryFee { get; set; }

		[DataMember]
		public bool SupportsTip { get; set; }

		[DataMember]
		public decimal SuggestedTipPercentage { get; set; }

		[DataMember]
		public bool SupportsLoyalty { get; set; }

		[DataMember]
		public bool SupportsGuestOrdering { get; set; }

		[DataMember]
		public bool SupportsSpecialInstructions { get; set; }

		[DataMember]
		public bool SupportsOnlineOrdering { get; set; }

		[DataMember]
		public bool SupportsFeedback { get; set; }

		[DataMember]
		public bool SupportsSplitPayments { get; set; }

		[DataMember]
		public string Slug { get; set; }

		[DataMember]
		public bool IsAvailable { get; set; }

		[DataMember]
		public bool SupportsProductRecipientNames { get; set; }

		[DataMember]
		public string ProductRecipientNameLabel { get; set; }

		[DataMember]
		public string CustomerFacingMessage { get; set; }
		/// <summary>
		/// This attribute applies to AvailabilityMessage despite the blank line, because an
		/// attribute attaches to the next member.
		/// </summary>
		[DataMember]

		public string AvailabilityMessage { get; set; }

		/// <summary>
		/// Supported time modes come as a list of TimeMode values.
		/// </summary>
		[DataMember]
		public IList<TimeMode> SupportedTimeModes { get; set; }

		[DataMember]
		public bool SupportsCurbside { get; set; }

		[DataMember]
		public bool SupportsDispatch { get; set; }

		[DataMember]
		public bool SupportsNationalMenu { get; set; }

		/// <summary>
		/// Attributes is a list of plain strings, separate from the keyed Labels and Metadata
		/// lists.
		/// </summary>
		[DataMember]
		public IList<string> Attributes { get; set; }

		[DataMember]
		public bool AllowHandoffChoiceAtManualFire { get; set; }

		/// <summary>
		/// Labels holds key and value pairs as RestaurantCustomLabel entries.
		/// </summary>
		[DataMember]
		public IList<RestaurantCustomLabel> Labels { get; set; }

		[DataMember]
		public IList<MetadataItem> Metadata { get; set; }

		[DataMember]
		public bool RequiresPhoneNumber { get; set; }

		[DataMember]
		public bool SupportsBasketTransfers { get; set; }

		/// <summary>
		/// This is an int, so a missing length reads as 0.
		/// </summary>
		[DataMember]
		public int SpecialInstructionsMaxLength { get; set; }

		[DataMember]
		public bool SupportsDriveThru { get; set; }

		[DataMember]
		public bool SupportsDineIn { get; set; }

		/// <summary>
		/// SupportedCountries is a list, while Country holds a single string.
		/// </summary>
		[DataMember]
		public IList<string> SupportedCountries { get; set; }

		[DataMember]
		public string Country { get; set; }

		[DataMember]
		public bool ShowCalories { get; set; }
	}
}
