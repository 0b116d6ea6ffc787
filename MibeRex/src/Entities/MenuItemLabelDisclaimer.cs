/*
 * Ties a disclaimer text to a menu item label through MenuItemLabelId, along with the label's
 * name, code, display id and images.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MibeRex.Entities
{
	[DataContract]
	public class MenuItemLabelDisclaimer
	{
        [DataMember]
        public long MenuItemLabelId { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Code { get; set; }

        [DataMember]
        public string DisplayId { get; set; }

        [DataMember]
        public string Disclaimer { get; set; }

        /// <summary>
        /// On MenuItemLabel this file name is internal, but here it is public.
        /// </summary>
        [DataMember]
        public string ImageFileName { get; set; }

        [DataMember]
        public IList<Image> Images { get; set; }
    }
}
