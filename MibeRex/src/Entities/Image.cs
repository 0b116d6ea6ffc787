/*
 * Holds one image entry of a data contract: its group, file name, default flag, URL and
 * description.
 */
using System.Runtime.Serialization;

namespace MibeRex.Entities
{
	[DataContract]
	public class Image
	{
		[DataMember]
		public string GroupName { get; set; }

		[DataMember(Name = "FileName")]
		internal string FileName { get; set; }
		[DataMember]
		public bool IsDefault { get; set; }

		[DataMember]
		public string Url { get; set; }
		[DataMember]
		public string Description { get; set; }
    }
}
