/*
 * Menu category marked for data-contract serialization, holding its products plus metadata and
 * images; its image list can have missing URLs filled by EntityExtensions.SetImageUrls.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MibeRex.Entities
{
    [DataContract]
    public class Category
    {
        [DataMember]
        public long Id { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public IList<Product> Products { get; set; }
        [DataMember]
        public IList<MetadataItem> Metadata { get; set; }
        [DataMember]
        public IList<Image> Images { get; set; }
    }
}
