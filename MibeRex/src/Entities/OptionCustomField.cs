/*
 * Defines a custom text field on an option: its id, its label, whether it is required and its
 * maximum length.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace MibeRex.Entities
{
	[DataContract]
	public class OptionCustomField
	{
        [DataMember]
		public long Id { get; set; }

        [DataMember]
        public bool IsRequired { get; set; }

        [DataMember]
        public string Label { get; set; }

        [DataMember]
        public int MaxLength { get; set; }
    }
}
