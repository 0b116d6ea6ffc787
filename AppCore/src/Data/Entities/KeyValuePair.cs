namespace AppCore.Data.Entities
{
    /// <summary>
    /// Keys of the persisted key-value store.
    /// </summary>
    public class KeyValuePair
    {
        public enum StoreKey
        {
            /// <summary>
            /// The names of these members are used as storage keys, so renaming one loses the
            /// stored value.
            /// </summary>
            CurrentUser,
            GuestUserDetails,
            MostRecentOrder,
            
            /// <remarks>
            /// May be null, this is expected if the user has chosen not to place a location-based order.
            /// </remarks>
            CurrentRestaurant,
            
            EnableDontAskAgainButtonOnSettingPrompt,
            PermissionRequestPromptCount,
            DisablePermissionsSetting,
            ContactlessDeliveryBannerCount,
            OrdersIdsPendingCheckIn,
            FlyBuyCustomerToken,
            NativeLoginInfo
        }

        public int Id { get; set; }
        public StoreKey Key { get; set; }
        public string Value { get; set; }
    }
}
