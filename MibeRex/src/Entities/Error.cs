/*
 * Error body JsonRestClient parses from 400 replies; Json.NET honours DataMember, so the num key
 * maps to Number.
 */
using System.Runtime.Serialization;

namespace MibeRex.Entities
{
    [DataContract]
    public class Error
    {
        [DataMember(Name = "num")]
        public int Number { get; set; }
        [DataMember]
        public string Message { get; set; }
    }
}
