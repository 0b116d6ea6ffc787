using Newtonsoft.Json;

namespace MibeRex.Responses
{
#pragma warning disable 1591 // enums are self-documenting by their name
    /// <summary>
    /// Enumeration of different error conditions that may be returned from the endpoint.
    /// </summary>
    public enum ErrorCode
    {
        InvalidRequestFormat = 1,
        NoLongerAvailable = 2,
        InsufficientAccess = 3,
        VelocityThresholdReached = 4,
        ChannelSpecificOperation = 5,
        FeatureDisabled = 6,
        IpRestricted = 7,
        NotSupportedByVendor = 8,
        InvalidOperation = 9,
        MellaniaInternalError = 10,
        NotSupportedByChannel = 11,
        /// <summary>
        /// Older versions of the API produced this error when users simply hit the endpoint. It should no longer appear.
        /// </summary>
        LegacyEndpoint = 12,
        /// <summary>
        /// Newer versions of the API produced this error when clients called the endpoint using HTTP. It should no longer appear.
        /// </summary>
        InsecureProtocol = 13,
        /// <summary>
        /// HTTP 401 on all calls made to the endpoint except the authentication operations
        /// </summary>
        InvalidAuthenticationToken = 101,
        /// <summary>
        /// A general message that may appear on POST /3/users/auth 
        /// </summary>
        MessageForUser = 200,
        InvalidCoupon = 201,
        AuthDeclined = 203,
        InvalidAvs = 204,
        InvalidCvv = 205,
        InvalidAdvanceTime = 206,
        UnsupportedVersion = 207,
        InvalidReward = 208,
        AlreadySubmitted = 209,
        CapacityThrottled = 210,
        /// <summary>
        /// Shares the value 210 with CapacityThrottled, so a 210 code cannot be told apart.
        /// Enum.ToString and TolerantEnumConverter's integer path pick one of the two names.
        /// </summary>
        LoyaltyRedemptionDeclined = 210,
        MenuItemEightySixed = 211,
        MenuItemOutOfHours = 212,
        TransmissionFailure = 213,
        PaymentAccountExpired = 214,
        PaymentInsufficientBalance = 215
    }
#pragma warning restore 1591
}
