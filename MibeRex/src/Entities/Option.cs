/*
 * Describes one selectable option with its cost, calorie range and display data. Its Modifiers
 * hold further OptionGroup lists, so options and groups nest into a tree.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace MibeRex.Entities
{
	[DataContract]
	public class Option : ICalorieItem
	{
        [DataMember]
        public long Id { get; set; }

		[DataMember]
		public string Name { get; set; }

        [DataMember]
        public bool IsDefault { get; set; }

        [DataMember]
        public bool Children { get; set; }

        [DataMember]
        public decimal Cost { get; set; }

        [DataMember]
        public IList<OptionGroup> Modifiers { get; set; }

        [DataMember]
        public IList<OptionCustomField> Fields { get; set; }

        [DataMember]
        public IList<MetadataItem> Metadata { get; set; }

        [DataMember]
        public IList<Image> Images { get; set; }

        [DataMember]
        public IList<MenuItemLabel> MenuItemLabels { get; set; }

        /// <summary>
        /// BaseCalories and MaxCalories are nullable, so a missing figure stays null.
        /// CaloriesSeparator is kept as the text received.
        /// </summary>
        [DataMember]
        public int? BaseCalories { get; set; }

        [DataMember]
        public int? MaxCalories { get; set; }

        [DataMember]
        public string CaloriesSeparator { get; set; }

        /// <summary>
        /// The two Adjusts flags are plain data, and nothing in this class applies them to a
        /// parent.
        /// </summary>
        [DataMember]
        public bool AdjustsParentCalories { get; set; }

        [DataMember]
        public bool AdjustsParentPrice { get; set; }

        [DataMember]
        public string CostOverrideLabel { get; set; }
	}
}
