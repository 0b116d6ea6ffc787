/*
 * A favourite location: its id and the vendor's id and name.
 */
namespace MibeRex.Entities
{
    public class FaveLocation
    {
        public long Id { get; set; }
        public long VendorId { get; set; }
        public string VendorName { get; set; }
    }
}
