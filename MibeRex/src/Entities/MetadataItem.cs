/*
 * One key and value pair of free-form metadata.
 */
using System.Runtime.Serialization;

namespace MibeRex.Entities
{
	[DataContract]
	public class MetadataItem
	{
		[DataMember]
		public string Key { get; set; }
		[DataMember]
		public string Value { get; set; }
    }
}
