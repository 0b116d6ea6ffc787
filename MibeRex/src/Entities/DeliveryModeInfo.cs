/*
 * A delivery mode type with its label and the time modes that go with it.
 */
using System.Collections.Generic;

namespace MibeRex.Entities
{
    public class DeliveryModeInfo
    {
        public string Label { get; set; }
        public IEnumerable<TimeMode> TimeModes { get; set; }
        public DeliveryMode Type { get; set; }
    }
}
