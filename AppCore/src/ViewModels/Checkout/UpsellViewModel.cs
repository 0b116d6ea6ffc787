/*
 * Offers upsell items before checkout: groups arrive as a JSON string in the navigation parameters
 * and are wrapped as bindable groups whose item quantities the user edits. The continue command
 * first runs ValidateForm, which collects every item with a positive quantity into
 * _selectedUpsells and checks each against its min and max. ContinueCheckout then reads that
 * cached list, adds and validates the upsells when there are any, and refreshes the basket. It
 * returns true only when upsells were chosen. BasketUpdateInProgress feeds the loading indicator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using AppCore.Annotations;
using AppCore.Configuration;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Adapters;
using AppCore.ViewModels.Annotations;
using AppCore.ViewModels.Base;
using MvvmCross.Platform.Platform;
using MvvmCross.Plugins.Messenger;
using MibeRex.Entities;

namespace AppCore.ViewModels.Checkout
{
    /// <summary>
    /// Offers upsell items before checkout and validates their min and max quantities.
    /// </summary>
    [BasketRequired]
    [HideBasket]
    public class UpsellViewModel : ViewModelBase, IReturn<bool>
    {
        /// <summary>
        /// Error codes passed with the localized failure, so callers can tell a below-minimum
        /// quantity from an above-maximum one.
        /// </summary>
        public const int MinValueError = 101;
        public const int MaxValueError = 102;
        private readonly IMvxJsonConverter _jsonConverter;
        /// <summary>
        /// Null until ValidateForm runs, and reassigned on every validation; ContinueCheckout
        /// relies on this cached list rather than recomputing it.
        /// </summary>
        private IList<BindableUpsellItem> _selectedUpsells;
        private bool _basketUpdateInProgress;
        private IList<BindableUpsellGroup> _upsellGroups;
        private ICommand _continueCheckoutCommand;

        public UpsellViewModel(
            IMvxMessenger messenger, IBasketService basketService, IAppConfiguration configuration,
            IUserService userService, ILogger logger, IAnalyticsDispatcher analyticsEngine, IMvxJsonConverter jsonConverter)
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
            _jsonConverter = jsonConverter;
        }

        #region Commands
        /// <summary>
        /// Created once on first access. ValidateForm is passed as the validator, and the
        /// BasketUpdateInProgress getter is passed to SafeOperation.
        /// </summary>
        public ICommand ContinueCheckoutCommand => _continueCheckoutCommand
            ?? (_continueCheckoutCommand = ValidatedCommand(async () =>
                    await SafeOperation(ContinueCheckout(), () => BasketUpdateInProgress),
                ValidateForm));
        #endregion

        #region Properties
        public bool BasketUpdateInProgress
        {
            get { return _basketUpdateInProgress; }
            set
            {
                _basketUpdateInProgress = value;
                RaisePropertyChanged(() => BasketUpdateInProgress);
            }
        }

        public IList<BindableUpsellGroup> UpsellGroups
        {
            get { return _upsellGroups; }
            set
            {
                _upsellGroups = value;
                RaisePropertyChanged(() => UpsellGroups);
            }
        }
        #endregion

        #region Public Methods
        public void Init(NavigationParameters parameters)
        {
            InitSubViewModel(parameters);

            try
            {
                // Set before parsing, so the basket is flagged as upsold even when the JSON then
                // fails and InitResultError is reported.
                CurrentBasket.WasUpsold = true;
                // Any exception from deserializing or wrapping the groups is caught below and
                // reported through InitResultError.
                UpsellGroups = _jsonConverter.DeserializeObject<IList<UpsellGroup>>(parameters.UpsellGroupsJson)
                    .Select(upsellGroup => new BindableUpsellGroup(upsellGroup))
                    .ToList() ?? throw new Exception("Invalid upsell groups passed to UpsellViewModel");

                InitResultSuccess();
            }
            catch (Exception ex)
            {
                InitResultError(ex);
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Flattens every group's items and keeps those with a quantity above zero. For example,
        /// one group with quantities 0 and 2 and another with quantity 1 gives two items.
        /// </summary>
        private IList<BindableUpsellItem> GetSelectedUpsells()
            => UpsellGroups.SelectMany(upsellGroup => upsellGroup.Items)
                .Where(item => item.Quantity > 0)
                .ToList();

        private async Task ContinueCheckout()
        {
            // Logs the selected count, including zero when nothing was chosen.
            LogEvent("Basket", "Upsell", "", _selectedUpsells.Count());
            // Add upsells if they exist
            if (_selectedUpsells.Any())
            {
                await BasketService.AddUpsells(_selectedUpsells);
                await BasketService.ValidateBasket();
            }

            // Update basket after the upsell runs (yes, it's a pain, but necessary if they add upsells *after* the minimum)
            await BasketService.RefreshBasket();

            // True only if at least one upsell was selected.
            ReturnResult(_selectedUpsells.Any());
        }
        #endregion

        #region Validation
        private CommandValidationResult ValidateForm()
        {
            CurrentCommand = ContinueCheckoutCommand;

            // Unselected items are excluded here. An item with quantity 0 and MinQuantity 3 is
            // never checked against its minimum.
            _selectedUpsells = GetSelectedUpsells();

            foreach (var upsell in _selectedUpsells)
            {
                // With MinQuantity 3, a quantity of 1 fails with code 101. The loop stops at the
                // first failing item.
                if (upsell.Quantity < upsell.MinQuantity)
                {
                    return CommandValidationLocalizedFailure("Upsell_Validation_MinValue_Error", MinValueError, upsell.MinQuantity, upsell.Name);
                }

                // A null MaxQuantity means the item has no upper limit.
                if (upsell.MaxQuantity.HasValue && upsell.Quantity > upsell.MaxQuantity.Value)
                {
                    return CommandValidationLocalizedFailure("Upsell_Validation_MaxValue_Error", MaxValueError, upsell.MaxQuantity.Value, upsell.Name);
                }
            }

            return CommandValidationResult.Success();
        }
        #endregion

        #region Loading Indicator
        public override LoadingIndicatorBindings GetLoadingIndicatorBindings()
        {
            var result = new LoadingIndicatorBindings();
            // The binding receives the view model as its base type, so it is cast back to read
            // BasketUpdateInProgress.
            result.Add(vm => ((UpsellViewModel)vm).BasketUpdateInProgress, Language.GetText("Upsell_UpdateBasket_Loading"));

            return result;
        }
        #endregion

        #region NavigationParameters
        /// <summary>
        /// Carries the upsell groups as raw JSON. Init deserializes this string into the groups.
        /// </summary>
        public class NavigationParameters : SubViewModelParametersBase
        {
            public string UpsellGroupsJson { get; set; }

            public NavigationParameters()
            {
            }

            public NavigationParameters(string upsellGroupsJson)
            {
                UpsellGroupsJson = upsellGroupsJson;
            }
        }
        #endregion
    }
}
