using System;
using MibeRex.Entities;

namespace AppCore.Data.Entities
{
    /// <summary>
    /// The handoff the user chose while setting up an order: vendor, delivery mode, address, time
    /// mode and time wanted. A basket is created with these.
    /// </summary>
    public class HandoffDetails
    {
        public Restaurant Vendor { get; set; }
        public DeliveryMode DeliveryMode { get; set; }
        public string DeliveryModeLabel { get; set; }
        public DeliveryAddress Address { get; set; }
        public TimeMode TimeMode { get; set; }
        public DateTime? TimeWanted { get; set; }

        /// <summary>
        /// Puts every value back to what a new instance has.
        /// </summary>
        public void ResetDetails()
        {
            Vendor = null;
            DeliveryMode = default(DeliveryMode);
            DeliveryModeLabel = null;
            Address = null;
            TimeMode = default(TimeMode);
            TimeWanted = null;
        }
    }
}
