/*
 * Four independent flags for opt-in, upsell, emailed receipt and follow-up preferences.
 */
namespace MibeRex.Entities
{
    public class ContactOptions
    {
        public bool OptIn { get; set; }
        public bool Upsell { get; set; }
        public bool EmailReceipts { get; set; }
        public bool FollowUps { get; set; }
    }
}
