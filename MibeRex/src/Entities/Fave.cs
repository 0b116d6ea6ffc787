/*
 * A saved favourite with its id, name, vendor name and a disabled flag.
 */
namespace MibeRex.Entities
{
    public class Fave
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string VendorName { get; set; }
        public bool Disabled { get; set; }
    }
}
