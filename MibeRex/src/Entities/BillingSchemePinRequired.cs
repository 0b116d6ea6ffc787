/*
 * Single flag reporting whether a billing scheme needs a PIN.
 */
namespace MibeRex.Entities
{
    public class BillingSchemePinRequired
    {
        public bool PinRequired { get; set; }
    }
}
