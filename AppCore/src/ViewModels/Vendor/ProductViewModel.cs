/*
 * Runs the product screen for ordering a single item: Init loads the product for a vendor, and the
 * two commands turn the user's option selections into an add-to-basket request. Both commands go
 * through AddToBasket. It sends the product, quantity, options, instructions and recipient name to
 * the basket service. On success it clears the option selection cache and navigates to the vendor
 * menu for the basket's vendor. The IsAddingToBasket flag is shared by the commands' can-execute
 * checks, the basket request and the loading indicator binding.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using AppCore.Configuration;
using AppCore.Data.Entities;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Base;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;

namespace AppCore.ViewModels.Vendor
{
    public class ProductViewModel : ProductViewModelBase
    {
        public ProductViewModel(IMvxMessenger messenger, IBasketService basketService, ISearchService searchService,
            IAppConfiguration configuration, IUserService userService, IOptionGroupManager optionGroupManager,
            ILogger logger, IAnalyticsDispatcher analyticsEngine) : base(
            messenger, basketService, configuration, userService, optionGroupManager, searchService, logger,
            analyticsEngine)
        {
        }

        /// <summary>
        /// Raising change notification here updates the loading indicator binding from
        /// GetLoadingIndicatorBindings. It also changes the result of both commands' can-execute
        /// predicates, which return false while the flag is true.
        /// </summary>
        public bool IsAddingToBasket
        {
            get => _isAddingToBasket;
            set
            {
                _isAddingToBasket = value;
                RaisePropertyChanged(() => IsAddingToBasket);
            }
        }

        /// <summary>
        /// Created once and cached in _continueCommand, so bindings always get the same instance.
        /// It can run only when the restaurant supports online ordering and no add is in progress;
        /// ValidateSelections is handed to ValidatedCommand alongside.
        /// </summary>
        public override ICommand ContinueCommand => _continueCommand ?? (_continueCommand = ValidatedCommand(
                                                        async () =>
                                                        {
                                                            // Checks the predicate again inside the action, so a
                                                            // second tap while an add is already running does
                                                            // nothing.
                                                            if (_continueCommand.CanExecute(null))
                                                            {
                                                                // The loading indicator is bound here only after
                                                                // nested options have loaded, whereas
                                                                // AutoContinueCommand always binds it.
                                                                if (NestedOptionsLoaded)
                                                                {
                                                                    BindLoadingIndicator();
                                                                }

                                                                await AddToBasket();
                                                            }
                                                        }, ValidateSelections,
                                                        () => Restaurant?.SupportsOnlineOrdering == true && !IsAddingToBasket));

        public override ICommand AutoContinueCommand => _autoContinueCommand ?? (_autoContinueCommand = ValidatedCommand(
                                                            async () =>
                                                            {
                                                                BindLoadingIndicator();
                                                                await AddToBasket();
                                                            }, ValidateSelections,
                                                            () => Restaurant?.SupportsOnlineOrdering == true && !IsAddingToBasket));

        /// <summary>
        /// This constant exists as a simple fix to set focus on the 
        /// Add To Basket button when returning from the category navigation.
        /// It is a big code smell and makes this ViewModel aware of the View layer.
        /// </summary>
        public const string AccessibilityManagerCacheId = "ProductView";

        /// <summary>
        /// Quantity starts at 1 on every entry; through the base setter this also sets
        /// ProductQuantity before loading begins.
        /// </summary>
        public async Task Init(NavigationParameters parameters)
        {
            Quantity = 1;

            await SafeOperation(Initialize(parameters.Id, parameters.VendorId, categoryName: parameters.CategoryName),
                errorHandler: InitResultError, onSuccess: InitResultSuccess);
        }

        private async Task AddToBasket()
        {
            // Clears the cached focus entry before adding, so the view does not restore focus from
            // it after the add.
            AccessibilityManager.RemoveElementInFocusFromCache(AccessibilityManagerCacheId);

            var selectedOptions = GetBasketReadySelectedOptions();

            // Runs only once the basket service call succeeds. If the call fails, the selection
            // cache is kept and no navigation or analytics logging happens.
            Func<Task<OperationResult>> successCallback = async () =>
            {
                StateManager.OptionSelectionItemsCache = null;

                // The bundle carries an "__IN_PLACE__" key with an empty value, which is passed as
                // the presentation bundle to the vendor menu navigation.
                var presentationBundle = new MvvmCross.Core.ViewModels.MvxBundle(
                    new Dictionary<string,string> {{"__IN_PLACE__", ""}});

                // The navigation happens while holding the basket service's WarningSemaphore, so
                // it waits for any other holder of that semaphore to release it first.
                await BasketService.WarningSemaphore.WaitAsync();
                ShowViewModel<VendorMenuViewModel>(
                    new VendorMenuViewModel.NavigationParameters(CurrentBasket.VendorId),
                    presentationBundle);
                BasketService.WarningSemaphore.Release();

                AnalyticsEngine.LogAddItemToBasket(CurrentBasket, ProductId);

                return OperationResult.NoMessage();
            };

            // SafeOperation is given an expression naming IsAddingToBasket, the same flag read by
            // the commands and the loading indicator binding.
            await SafeOperation(
                BasketService.AddProductToBasket(VendorId, Product.Id, Quantity, selectedOptions.Options,
                    SpecialInstructions, selectedOptions.CustomFieldValues, RecipientName),
                () => IsAddingToBasket,
                onSuccessAsync: successCallback
            );
        }


        private bool _isAddingToBasket;
        private ICommand _continueCommand;
        private ICommand _autoContinueCommand;

        /// <summary>
        /// The cast assumes the bound view model is a ProductViewModel. The indicator text comes
        /// from the "Product_Loading_AddingToBasket" language key.
        /// </summary>
        public override LoadingIndicatorBindings GetLoadingIndicatorBindings() => new LoadingIndicatorBindings()
        {
            {vm => ((ProductViewModel) vm).IsAddingToBasket, Language.GetText("Product_Loading_AddingToBasket")},
        };

        /// <summary>
        /// Carries the product id, vendor id and category name into Init. The parameterless
        /// constructor allows the object to be created first and its properties filled afterwards.
        /// </summary>
        public class NavigationParameters
        {
            public long Id { get; set; }
            public long VendorId { get; set; }
            public string CategoryName { get; set; }

            public NavigationParameters()
            {
            }

            public NavigationParameters(long id, long vendorId, string categoryName)
            {
                Id = id;
                VendorId = vendorId;
                CategoryName = categoryName;
            }
        }
    }
}
