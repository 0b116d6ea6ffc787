/*
 * Holds the product, restaurant and user entries shared by product screens. It loads all of them
 * in Initialize and hands the option groups to the option-group base class. Initialize starts the
 * restaurant, option-group and product lookups together. It stops early when no product is found;
 * otherwise it clears cached selection state. When any inline-navigated option has children, it
 * fetches the deep option tree and copies modifiers into the shallow options. After
 * SetOptionGroups it watches each inline option's selection so that sub-options are toggled. The
 * Quantity, SpecialInstructions and RecipientName setters mirror their values into base-class
 * properties.
 */
using AppCore.Configuration;
using AppCore.Data.Entities;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Adapters;
using AppCore.ViewModels.Base;
using MvvmCross.Platform.WeakSubscription;
using MvvmCross.Plugins.Messenger;
using MibeRex.Entities;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace AppCore.ViewModels.Vendor
{
    public abstract class ProductViewModelBase : OptionGroupViewModelBase
    {
        private readonly ISearchService _searchService;
        private Product _product;
        private Restaurant _restaurant;
        private int _quantity;
        private string _specialInstructions;
        private string _recipientName;

        protected ProductViewModelBase(IMvxMessenger messenger, IBasketService basketService, IAppConfiguration configuration,
            IUserService userService, IOptionGroupManager optionGroupManager, ISearchService searchService,
            ILogger logger, IAnalyticsDispatcher analyticsEngine) : base(messenger, basketService, configuration, userService,
            searchService, logger, analyticsEngine, optionGroupManager)
        {
            _searchService = searchService;
        }

        public Product Product
        {
            get => _product;
            set
            {
                _product = value;
                RaisePropertyChanged(() => Product);
            }
        }

        public Restaurant Restaurant
        {
            get => _restaurant;
            set
            {
                _restaurant = value;
                RaisePropertyChanged(() => Restaurant);
            }
        }

        /// <summary>
        /// Every assignment also copies the value into ProductQuantity, so the base class sees the
        /// same quantity.
        /// </summary>
        public int Quantity
        {
            get => _quantity;
            set
            {
                _quantity = value;
                ProductQuantity = _quantity;
                RaisePropertyChanged(() => Quantity);
            }
        }

        public string SpecialInstructions
        {
            get => _specialInstructions;
            set
            {
                _specialInstructions = value;
                ProductSpecialInstructions = _specialInstructions;
                RaisePropertyChanged(() => SpecialInstructions);
            }
        }

        /// <summary>
        /// Recipient Name is used in gifting functionality.
        /// </summary>
        public string RecipientName
        {
            get => _recipientName;
            set
            {
                _recipientName = value;
                ProductRecipientName = _recipientName;
                RaisePropertyChanged(() => RecipientName);
            }
        }

        public string CategoryName { get; set; }

        /// <summary>
        /// False when no restaurant has been loaded yet, so bindings can read it before Initialize
        /// finishes.
        /// </summary>
        public bool ShowCalories => Restaurant != null && Restaurant.ShowCalories;

        public bool NestedOptionsLoaded { get; set; }

        /// <summary>
        /// selectedChoices is passed through to SetOptionGroups to preselect options; a null
        /// categoryName simply leaves CategoryName null.
        /// </summary>
        protected async Task Initialize(long productId, long vendorId,
            IList<BasketChoice> selectedChoices = null, string categoryName = null)
        {
            CategoryName = categoryName;

            // The basket id is null when there is no current basket, and the option-group and
            // product lookups receive that null.
            var basketId = CurrentBasket?.Id;

            var restaurantTask = _searchService.GetRestaurant(vendorId);
            var optionGroupTask = _searchService.GetProductOptionGroups(productId, basketId);
            var productTask = _searchService.GetProduct(productId, vendorId, basketId);


            // Reading Result blocks until the product lookup completes. A null product returns
            // before any state is cleared and leaves Restaurant unset.
            Product = productTask.Result;
            if (Product == null)
            { return; }

            // Clears cached selection state from a previous product so that it is not applied to
            // this one.
            StateManager.OptionSelectionItemsCache = null;
            StateManager.OptionGroupManagerCache = null;
            StateManager.BasketChoice = null;

            // Also waits for the Initialize(vendorId) overload alongside the three lookups started
            // above.
            await Task.WhenAll(Initialize(vendorId), restaurantTask, productTask, optionGroupTask);

            Restaurant = restaurantTask.Result;

            ProductId = Product.Id;

            var optionGroups = optionGroupTask.Result;


            // Looks at options flagged with Children whose metadata navigation style parses to
            // Inline, with unparsable values treated as Normal. One such option is enough to
            // trigger the deep fetch.
            if (optionGroups.SelectMany(optionGroup => optionGroup.Options).Where(option => option.Children).Select(o =>
            new MetadataCollection(o.Metadata)).Any(mc => mc.NavigationStyle.ToEnum(NavigationStyle.Normal)
                == NavigationStyle.Inline))
            {
                //Deep Get Product Request
                var deepOptionGroups = await _searchService.GetProductOptionGroupsDeep(productId);

                // ToDictionary throws if two deep groups share an id.
                var deepOptionGroupsById = deepOptionGroups.ToDictionary(og => og.Id, og => og
                );

                foreach (var optionGroup in optionGroups)
                {
                    foreach (var option in optionGroup.Options)
                    {
                        // Matches by group id, then by option id. For example, option 12 in group
                        // 7 takes the Modifiers of option 12 in deep group 7. A missing group
                        // throws KeyNotFoundException and a missing option throws
                        // InvalidOperationException.
                        var matchedGroup = deepOptionGroupsById[optionGroup.Id];
                        var matchedOption = matchedGroup.Options.First(o => o.Id == option.Id);

                        option.Modifiers = matchedOption.Modifiers;
                    }
                }
            }


            // Restaurant is dereferenced here, so a null restaurant result throws at this point.
            SetOptionGroups(optionGroups.ToList(), selectedChoices, Restaurant.SupportsOnlineOrdering);

            // Iterates OptionGroups after SetOptionGroups, so it subscribes to the options held by
            // the base class.
            foreach (var option in OptionGroups.SelectMany(optiongroup => optiongroup.Options))
            {
                if (option is IMenuOptionInline)
                {
                    var parentOption = option as IMenuOptionInline;
                    // The subscription is weak, so it does not keep the option alive by itself.
                    // Each change to InlineSelection calls HandleInlineSelectionChanged.
                    parentOption.WeakSubscribe(() => parentOption.InlineSelection, HandleInlineSelectionChanged);
                }
            }

            var disclaimers = await _searchService.GetMenuItemLabelDisclaimers(Restaurant.Id);
            // Only disclaimers with a non-null Disclaimer value are kept.
            Disclaimers = disclaimers.Where(d => d.Disclaimer != null).ToList();
        }
        
        /// <summary>
        /// Selection changes on an inline option that is not itself selected are ignored. Otherwise
        /// its current SelectedOptions are passed to ToggleSubOption.
        /// </summary>
        private void HandleInlineSelectionChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            var inline = (IMenuOptionInline) sender;

            if (!inline.IsSelected)
            {
                return;
            }

            ToggleSubOption(inline, inline.SelectedOptions);
        }
    }
}
