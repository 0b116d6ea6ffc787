/*
 * Describes a group of choices and the limits on selecting them. Each Option in Options may carry
 * its own OptionGroup list in Modifiers, so groups can recurse to any depth.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace MibeRex.Entities
{
	[DataContract]
	public class OptionGroup
	{
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string ExplanationText { get; set; }

        [DataMember]
        public bool Mandatory { get; set; }

        [DataMember]
        public bool SupportsChoiceQuantities { get; set; }

        [DataMember]
        public IList<Option> Options { get; set; }

        /// <summary>
        /// The selection and quantity bounds are nullable, so null means no value was sent, not
        /// zero.
        /// </summary>
        [DataMember]
        public int? MinSelects { get; set; }

        [DataMember]
        public int? MaxSelects { get; set; }

        [DataMember]
        public int? MinAggregateQuantity { get; set; }

        [DataMember]
        public int? MaxAggregateQuantity { get; set; }

        [DataMember]
        public int? MinChoiceQuantity { get; set; }

        [DataMember]
        public int? MaxChoiceQuantity { get; set; }

        /// <summary>
        /// This increment is not nullable, so a missing value reads as 0.
        /// </summary>
        [DataMember]
        public int ChoiceQuantityIncrement { get; set; }

        [DataMember]
        public IList<MetadataItem> Metadata { get; set; }

        /// <summary>
        /// HideChoiceCost and CostOverrideLabel are display settings kept as received.
        /// </summary>
        [DataMember]
        public bool HideChoiceCost { get; set; }

        [DataMember]
        public string CostOverrideLabel { get; set; }
    }
}
