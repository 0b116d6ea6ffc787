using MvvmCross.Core.ViewModels;

namespace AppCore.Data.Logic
{
    public interface IContactlessDeliveryRules: IMvxNotifyPropertyChanged
    {
        /// <summary>
        /// The smallest API length of the delivery instructions at which the checkbox is shown
        /// </summary>
        int CheckboxContactlessDeliveryThreshold { get; }

        /// <summary>
        /// Unlike the user-facing maximum, this API length can be set, so callers may change it at
        /// runtime.
        /// </summary>
        int DeliveryInstructionsMaxApiLength { get; set; }

        /// <summary>
        /// Max length that user sees in app
        /// </summary>
        int DeliveryInstructionsMaxUserLength { get; }

        /// <summary>
        /// Show your delivery instructions field and input
        /// </summary>
        bool ShowDeliveryInstructionsInput { get; }

        /// <summary>
        /// The checkbox shows only when DeliveryInstructionsMaxApiLength is at least
        /// CheckboxContactlessDeliveryThreshold.
        /// </summary>
        bool ShowCheckbox { get; }

        /// <summary>
        /// Contactless delivery instruction value
        /// </summary>
        string ContactlessDeliveryInstructions { get; }

        /// <summary>
        /// If the checkbox is set to true, the message would be checkbox message.
        /// If the checkbox message is empty and the manual message container has some message,
        /// the message would be the "manual" message, which occurs when the user types "leave at door,"
        /// or something similar, in the delivery instructions input.
        /// </summary>
        string BannerMessage { get; }

        /// <summary>
        /// Together with RegisterBannerViewed, this lets the implementation stop showing the banner
        /// once it has been seen.
        /// </summary>
        bool ShowBanner { get; }

        /// <summary>
        /// Takes precedence over ManualBannerMessage when BannerMessage is chosen, per the
        /// BannerMessage rule above.
        /// </summary>
        string CheckboxBannerMessage { get; set; }

        string ManualBannerMessage { get; set; }

        /// <summary>
        /// Records that the banner has been seen so the implementation can update its visibility
        /// state.
        /// </summary>
        void RegisterBannerViewed();
    }
}
