/*
 * Brand-wide ordering settings marked for data-contract serialization: how many days ahead orders
 * may be placed, push notification settings, the delivery and time modes on offer, and the maximum
 * length of delivery instructions.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MibeRex.Entities
{
    [DataContract]
    public class Brand
    {
        [DataMember]
        public int AdvanceOrderDays { get; set; }
        [DataMember]
        public PushNotifications PushNotifications { get; set; }
        [DataMember]
        public IEnumerable<DeliveryModeInfo> DeliveryModes { get; set; }
        [DataMember]
        public IEnumerable<TimeModeInfo> TimeModes { get; set; }
        [DataMember]
        public int DeliveryInstructionsMaxLength { get; set; }
    }
}
