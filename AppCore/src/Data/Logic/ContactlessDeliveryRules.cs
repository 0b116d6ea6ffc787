/*
 * Derives the delivery-instructions UI from one number, DeliveryInstructionsMaxApiLength. Zero
 * hides the input. A value of 50 or more shows a contactless checkbox and shrinks the user's
 * allowance by the length of the localized instruction text. The banner depends on that number and
 * on a flag from IStateManager. RegisterBannerViewed reports a view to the state manager, then
 * re-raises ShowBanner so bindings read it again.
 */
using AppCore.Services;
using MvvmCross.Core.ViewModels;
using MvvmCross.Localization;

namespace AppCore.Data.Logic
{
    public class ContactlessDeliveryRules : MvxNotifyPropertyChanged, IContactlessDeliveryRules
    {
        public const int NoInstructions = 0;

        const int MinimumCheckboxInstructionLength = 50;

        IMvxLanguageBinder _language;
        IStateManager _stateManager;

        public int DeliveryInstructionsMaxApiLength { get; set; } = NoInstructions;

        public ContactlessDeliveryRules(IStateManager stateManager, IMvxLanguageBinder language)
        {
            _language = language;
            _stateManager = stateManager;
        }

        public int CheckboxContactlessDeliveryThreshold
        {
            get => MinimumCheckboxInstructionLength;
        }

        public int DeliveryInstructionsMaxUserLength
        {
            // Reserves room for ContactlessDeliveryInstructions, leading space included. Example:
            // a limit of 100 and localized text of 30 characters give 100 - 31 = 69.
            get => ShowCheckbox
                ? DeliveryInstructionsMaxApiLength - ContactlessDeliveryInstructions.Length
                : DeliveryInstructionsMaxApiLength;
        }

        public bool ShowDeliveryInstructionsInput
        {
            get => DeliveryInstructionsMaxApiLength != NoInstructions;
        }

        public bool ShowCheckbox
        {
            get => DeliveryInstructionsMaxApiLength >= CheckboxContactlessDeliveryThreshold;
        }

        public string ContactlessDeliveryInstructions
        {
            // The leading space is part of Length, so it counts against the limit in
            // DeliveryInstructionsMaxUserLength.
            get => $" {_language.GetText("ContactlessDeliveryRules_SpecialInstructions")}";
        }

        public bool ShowBanner
        {
            get => ShowDeliveryInstructionsInput && _stateManager.ShowContactlessDeliveryBanner;
        }

        public string CheckboxBannerMessage { get; set; }

        public string ManualBannerMessage { get; set; }

        public string BannerMessage
        {
            // Falls back to ManualBannerMessage, which may itself be null, when the checkbox is
            // hidden or its message is empty.
            get => ShowCheckbox && !string.IsNullOrEmpty(CheckboxBannerMessage)
                ? CheckboxBannerMessage
                : ManualBannerMessage;
        }

        public void RegisterBannerViewed()
        {
            // A view is only registered while the banner is actually showing.
            if (!ShowBanner)
                return;

            _stateManager.RegisterContactlessDeliveryBannerViewed();

            RaisePropertyChanged(() => ShowBanner);
        }

    }
}
