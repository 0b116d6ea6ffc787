namespace MibeRex
{
    /// <summary>
    /// Arrival notification states of an order
    /// </summary>
    public enum ArrivalNotificationStatus
    {
        /// <summary>
        /// Numbering differs from ArrivalStatus, so the two must not be converted by casting.
        /// </summary>
        OrderPlaced = 0,
        Arrived = 1,
        PickedUp = 2
    }
}
