/*
 * Describes a menu product with its cost, calories, images and labels, and picks out its
 * high-sodium label if one exists.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace MibeRex.Entities
{
	[DataContract]
	public class Product : ICalorieItem
	{
		[DataMember]
		public long Id { get; set; }

		[DataMember]
		public long ChainProductId { get; set; }

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public string Description { get; set; }

		[DataMember]
		public decimal Cost { get; set; }

		[DataMember]
		public int? BaseCalories { get; set; }

		[DataMember(Name = "ImageFileName")]
		internal string ImageFileName { get; set; }

		[DataMember]
		public IList<MetadataItem> Metadata { get; set; }

		[DataMember]
		public IList<Image> Images { get; set; }

		[DataMember]
		public IList<MenuItemLabel> MenuItemLabels { get; set; }

		/// <summary>
		/// Returns the first label whose IsHighSodium is true, or null when MenuItemLabels is null
		/// or none match. It has no DataMember, so it is never part of the contract.
		/// </summary>
		public MenuItemLabel SodiumMenuItemLabel => MenuItemLabels?.FirstOrDefault(label => label.IsHighSodium);

		[DataMember]
		public int? MaximumQuantity { get; set; }

		[DataMember]
		public int? MaxCalories { get; set; }

		[DataMember]
		public string CaloriesSeparator { get; set; }

		[DataMember]
		public string CostOverrideLabel { get; set; }

		/// <summary>
		/// A product never adjusts a parent's calories, so this is a constant false.
		/// </summary>
		public bool AdjustsParentCalories => false;
	}
}
