/*
 * Records a timing measurement: a key, a duration stored as a long, and tags, serialized under
 * lowercase key names.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MibeRex.Entities
{
	[DataContract]
	public class TimedMetric
	{
        [DataMember(Name = "key")]
        public string Key { get; set; }
        [DataMember(Name = "duration")]
        public long Duration { get; set; }
        [DataMember(Name = "tags")]
        public IList<string> Tags { get; set; }
    }
}
