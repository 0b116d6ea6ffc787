/*
 * Loads one menu category of a vendor, together with the vendor's label disclaimers, and lets the
 * user open a product from it. Init records the vendor id, fetches the category and disclaimers
 * concurrently inside SafeOperation, and stores both. The success path shows an error and ends
 * loading when no category came back. Selecting a product navigates using the stored vendor id and
 * the category's name.
 */
using System.Collections.Generic;
using System.Windows.Input;
using System.Threading.Tasks;

using AppCore.Configuration;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Base;

using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using MibeRex.Entities;
using System.Linq;

namespace AppCore.ViewModels.Vendor
{
    public class CategoryViewModel : ViewModelBase
    {
        private readonly ISearchService _searchService;
        /// <summary>
        /// Kept from Init for product navigation, since the command receives only the product.
        /// </summary>
        private long _vendorId;
        private Category? _category;

        public CategoryViewModel(IMvxMessenger messenger,
            IBasketService basketService,
            ISearchService searchService,
            IAppConfiguration configuration,
            IUserService userService,
            ILogger logger,
            IAnalyticsDispatcher analyticsEngine)
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
            _searchService = searchService;
        }

        public Category? Category
        {
            get { return _category; }
            set
            {
                _category = value;
                RaisePropertyChanged(() => Category);
            }
        }

        private IReadOnlyList<MenuItemLabelDisclaimer>? _disclaimers;

        public IReadOnlyList<MenuItemLabelDisclaimer>? Disclaimers
        {
            get => _disclaimers;
            private set
            {
                _disclaimers = value;
                RaisePropertyChanged(() => Disclaimers);
                // HasDisclaimers is derived from this list, so its change is raised here too.
                RaisePropertyChanged(() => HasDisclaimers);
            }
        }


        public bool HasDisclaimers => !Disclaimers.IsNullOrEmpty();

        public async Task Init(NavigationParameters parameters)
        {
            _vendorId = parameters.VendorId;
            // Both requests start before either is awaited, so they run concurrently. WhenAll
            // rethrows a failure, which goes to the errorHandler given to SafeOperation.
            await SafeOperation(Task.Run(async () =>
                {
                    var categoryTask = _searchService.GetCategory(parameters.Id,
                                                     parameters.VendorId,
                                                     CurrentBasket?.Id);
                    var disclaimersTask = _searchService.GetMenuItemLabelDisclaimers(
                        parameters.VendorId);

                    await Task.WhenAll(categoryTask, disclaimersTask);

                    Category = categoryTask.Result;
                    // Entries with a null Disclaimer are dropped; a null result leaves Disclaimers
                    // null.
                    Disclaimers = disclaimersTask.Result?.Where(d => d.Disclaimer != null).ToList();
                })
                , errorHandler: InitResultError
                , onSuccess: InitResultSuccess);
        }


        /// <summary>
        /// A new command is created on each read; it passes the product id, the vendor id saved by
        /// Init and the loaded category's name.
        /// </summary>
        public ICommand SelectProductCommand => new MvxCommand<Product>(product => ShowViewModel<ProductViewModel>(
            new ProductViewModel.NavigationParameters(product.Id, _vendorId, _category.Name)));

        protected override OperationResult InitResultSuccess()
        {
            // A fetch that completed without a category is treated as a failure: the default error
            // text is shown and loading ends with false.
            if (Category == null)
            {
                return OperationResult.ShowError(Language.GetText("DefaultErrorMessage"), () => FinishedLoading(false));
            }

            return base.InitResultSuccess();
        }

        public class NavigationParameters
        {
            public long Id { get; set; }
            public long VendorId { get; set; }

            public NavigationParameters()
            {
            }

            public NavigationParameters(long id, long vendorId)
            {
                Id = id;
                VendorId = vendorId;
            }
        }
    }
}
