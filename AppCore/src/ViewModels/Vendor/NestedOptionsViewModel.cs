/*
 * Shows the option groups nested under one product option, then either returns the selection to
 * the previous screen or writes the product to the basket directly. Init copies product and basket
 * context from the navigation parameters. It then loads vendor data and the nested groups together
 * on a background task, feeds the groups to SetOptionGroups, and reports the outcome through
 * InitResultSuccess or InitResultError. Both Continue and AutoContinue run only after
 * ValidateSelections passes. AutoContinue adds a new basket item when BasketProductId is zero and
 * otherwise updates that basket line. On success it clears the cached option group manager and
 * navigates with a stack-clearing bundle.
 */
using System.Collections.Generic;
using System.Linq;
using AppCore.ViewModels.Adapters;
using AppCore.Configuration;
using AppCore.Constants;
using AppCore.Data.Entities;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Base;
using AppCore.ViewModels.Checkout;
using MibeRex.Entities;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using System.Windows.Input;
using System.Threading.Tasks;

namespace AppCore.ViewModels.Vendor
{
    public class NestedOptionsViewModel : OptionGroupViewModelBase, IReturn<OptionSelection>
    {
        /// <summary>
        /// The base constructor also receives the search service, but this class keeps its own
        /// reference to call GetNestedOptionGroups.
        /// </summary>
        private readonly ISearchService _searchService;
        /// <summary>
        /// Continue and auto-continue commands are created once and cached, so every read returns
        /// the same validated instance. The cancel command is rebuilt on each read.
        /// </summary>
        private ICommand _continueCommand;
        private ICommand _autoContinueCommand;
        private bool _isAddingToBasket;

        public NestedOptionsViewModel(IMvxMessenger messenger, 
                                      IBasketService basketService, 
                                      ISearchService searchService,
                                      IAppConfiguration configuration, 
                                      IUserService userService, 
                                      IOptionGroupManager optionGroupManager,
                                      ILogger logger, 
                                      IAnalyticsDispatcher analyticsEngine) : base (messenger, 
                                                                                    basketService, 
                                                                                    configuration, 
                                                                                    userService,
                                                                                    searchService, 
                                                                                    logger, 
                                                                                    analyticsEngine,
                                                                                    optionGroupManager)
        {
            _searchService = searchService;
        }

        public override ICommand ContinueCommand
        {
            // Returns the current selections to the caller as an OptionSelection without touching
            // the basket.
            get => _continueCommand ?? 
                  ( _continueCommand = ValidatedCommand(() => ReturnResult(GetSelectedOptions()),
                                                        ValidateSelections) );
        }

        public override ICommand CancelCommand
        {
            // A null result tells the caller that the user backed out with no selection.
            get => new MvxCommand(() => ReturnResult(null));
        }

        public override ICommand AutoContinueCommand
        {
            get => _autoContinueCommand ?? 
                  ( _autoContinueCommand = ValidatedCommand(async () => 
                                                        {
                                                            // The loading indicator is bound before processing
                                                            // starts, so IsAddingToBasket has its message in
                                                            // place when the basket call begins.
                                                            BindLoadingIndicator();
                                                            OptionSelection optionSelection = ProcessAutoContinue(ParentOptionId);

                                                            if (BasketProductId != 0L)
                                                                await ModifyItemInBasket(optionSelection);
                                                            else
                                                                await AddToBasket(optionSelection);
                                                        },
                                                        ValidateSelections) );
        }

        /// <summary>
        /// Shown by GetLoadingIndicatorBindings while the basket call runs, and handed to
        /// SafeOperation as an expression naming this property.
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

        public string ParentOptionName { get; private set; }

        public async Task Init(NavigationParameters parameters)
        {
            InitSubViewModel(parameters);

            // Context is copied before loading starts, so that later basket calls use the product,
            // quantity, instructions and recipient received here.
            ParentOptionName = parameters.ParentName;
            ParentOptionId = parameters.OptionId;
            ProductId = parameters.ProductId;
            ProductQuantity = parameters.ProductQuantity;
            ProductSpecialInstructions = parameters.SpecialInstructions;
            ProductRecipientName = parameters.RecipientName;
            BasketProductId = parameters.BasketProductId;

            async Task LoadData() 
            {
                // The nested-groups request is started before the await, so it runs alongside
                // Initialize(VendorId). If there is no current basket, a null basket id is passed.
                var optionGroupsTask = _searchService.GetNestedOptionGroups(parameters.OptionId, CurrentBasket?.Id);
                await Task.WhenAll(Initialize(parameters.VendorId), optionGroupsTask);
                // The null-conditional passes a null service response on as null instead of
                // throwing on ToList.
                SetOptionGroups((await optionGroupsTask)?.ToList(), null, true);
            }

            // Task.Run moves the loading off the calling thread. A failure in either request goes
            // to InitResultError, and completion goes to InitResultSuccess.
            await SafeOperation(Task.Run(() => LoadData()),
                                errorHandler: InitResultError,
                                onSuccess: InitResultSuccess);

        }

        private async Task AddToBasket(OptionSelection optionSelection)
        {
            System.Func<OperationResult> successCallback = () => 
            {
                // The cached option group manager is dropped only after the basket call succeeds,
                // so a failed call leaves the cache in place.
                StateManager.OptionGroupManagerCache = null;

                // The bundle carries the stack-clearing key, and the vendor menu opens for the
                // basket's vendor. The add is logged to analytics afterwards.
                var bundle = new MvxBundle(new Dictionary<string, string>{{"_NAVIGATE_BACK_CLEAR_STACK_", ""}});
                ShowViewModel<VendorMenuViewModel>(new VendorMenuViewModel.NavigationParameters(CurrentBasket.VendorId), bundle);
                AnalyticsEngine.LogAddItemToBasket(CurrentBasket, ProductId);

                return OperationResult.NoMessage();
            };
            // Options with a negative Id are dropped before sending. For example, ids [12, -1, 7]
            // become [12, 7].
            var basketReadyOptions = optionSelection.Options.Where(o => o.Id >= 0).ToList();

            await SafeOperation(BasketService.AddProductToBasket(VendorId, ProductId, ProductQuantity, basketReadyOptions, ProductSpecialInstructions, optionSelection.CustomFieldValues, ProductRecipientName), 
                               () => IsAddingToBasket, 
                               onSuccess: successCallback);
        }

        /// <summary>
        /// Mirrors AddToBasket, but updates an existing basket line, returns to the basket view and
        /// logs no analytics.
        /// </summary>
        private async Task ModifyItemInBasket(OptionSelection optionSelection)
        {
            System.Func<OperationResult> successCallback = () => 
            {
                StateManager.OptionGroupManagerCache = null;

                var bundle = new MvxBundle(new Dictionary<string, string>{{"_NAVIGATE_BACK_CLEAR_STACK_", ""}});
                ShowViewModel<BasketViewModel>(null, bundle);

                return OperationResult.NoMessage();
            };
            // Negative-Id options are filtered the same way as in AddToBasket.
            var basketReadyOptions = optionSelection.Options.Where(o => o.Id >= 0).ToList();

            await SafeOperation(BasketService.UpdateBasketProduct(BasketProductId, ProductId, ProductQuantity, basketReadyOptions, ProductSpecialInstructions, optionSelection.CustomFieldValues, ProductRecipientName), 
                                () => IsAddingToBasket, 
                                onSuccess: successCallback);
        }
        
        /// <summary>
        /// This screen has a single loading message, tied to IsAddingToBasket.
        /// </summary>
        public override LoadingIndicatorBindings GetLoadingIndicatorBindings()
        {
            var bindings = new LoadingIndicatorBindings();

            bindings.Add(vm => ((NestedOptionsViewModel)vm).IsAddingToBasket, Language.GetText("Product_Loading_AddingToBasket"));

            return bindings;
        }

        public class NavigationParameters : SubViewModelParametersBase
        {
            public long OptionId { get; set; }
            public long VendorId { get; set; }
            public string ParentName { get; set; }
            public long ProductId { get; set; }
            public int ProductQuantity { get; set; }
            public string SpecialInstructions { get; set; }
            public string RecipientName { get; set; }
            public long BasketProductId { get; set; }

            public NavigationParameters() { }

            /// <summary>
            /// Each argument is copied into the property of the same meaning, and Init reads those
            /// properties in turn.
            /// </summary>
            public NavigationParameters(long optionId,
                                        long vendorId,
                                        string parentName,
                                        long productId,
                                        int productQty,
                                        string speacialInstructions,
                                        string recipientName,
                                        long basketProductId)
            {
                OptionId = optionId;
                VendorId = vendorId;
                ParentName = parentName;
                ProductId = productId;
                ProductQuantity = productQty;
                SpecialInstructions = speacialInstructions;
                RecipientName = recipientName;
                BasketProductId = basketProductId;
            }
        }
    }
}
