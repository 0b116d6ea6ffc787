/*
 * Describes a menu item label by code and name, and flags labels whose code is on a short sodium
 * list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace MibeRex.Entities
{
	[DataContract]
	public class MenuItemLabel
	{
		internal static List<string> SodiumCodes = new List<string> { "nychighsodium", "PHLSodiumWarning" };
        /// <summary>
        /// Both sides are lowercased, so a Code of "NYCHighSodium" matches the first entry. A null
        /// Code never matches.
        /// </summary>
        public bool IsHighSodium => SodiumCodes.Any(code => code.ToLowerInvariant() == Code?.ToLowerInvariant());

        [DataMember]
        public string Code { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public List<Image> Images { get; set; }

        [DataMember(Name = "ImageFileName")]
        internal string ImageFileName { get; set; }
    }
}
