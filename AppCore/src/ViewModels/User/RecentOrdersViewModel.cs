/*
 * Loads the signed-in user's recent orders into a bindable list, optionally narrowed by navigation
 * parameters, and lets the user open an order or manually fire one that is pending. Init fetches
 * the orders through UserService inside SafeOperation and assigns RecentOrders, whose setter
 * raises the change notice the view listens for. Manual firing looks up the order's restaurant by
 * VendorId, then hands the order and restaurant to BeginManualFireOrder. IsManuallyFiringOrder is
 * read by the command's enable check, named as the operation flag given to SafeOperation and bound
 * to the loading indicator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MibeRex.Entities;
using AppCore.Configuration;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Annotations;
using AppCore.ViewModels.Base;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;

namespace AppCore.ViewModels.User
{
    [UserRequired]
    public class RecentOrdersViewModel : ViewModelBase
    {
        /// <summary>
        /// Used only by the manual-fire command, to look up the order's restaurant by VendorId.
        /// </summary>
        private readonly ISearchService _searchService;

        private IList<OrderStatus> _recentOrders;
        /// <summary>
        /// Built on the first read of ManualFireOrderCommand and reused after that, so every
        /// binding gets the same instance.
        /// </summary>
        private ICommand _manualFireOrderCommand;
        private bool _isManuallyFiringOrder;
        
        #region Constructors
        public RecentOrdersViewModel(IMvxMessenger messenger, IBasketService basketService,
            IAppConfiguration configuration, IUserService userService,
            ILogger logger, IAnalyticsDispatcher analyticsEngine,
            ISearchService searchService)
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
            _searchService = searchService;
        }
        #endregion
     
        #region Properties
        public IList<OrderStatus> RecentOrders
        {
            get { return _recentOrders; }
            set
            {
                _recentOrders = value;
                RaisePropertyChanged(() => RecentOrders);
            }
        }
        #endregion
        
        #region Initialization
        /**
         * Two possible states
         * 1) shouldFilter is true, only display orders that have the passed in filterState
         * 2) shouldFilter is false, display all orders whatever filterState holds
         */
        public async Task Init(NavigationParameters parameters)
        {
            await SafeOperation(
                Task.Run(async () =>
                {
                    var recentOrders = await UserService.ListRecentOrders();

                    // Traced: with orders of status A, B and A and parameters (true, A), two
                    // orders remain. Adding filterByPendingCheckIn keeps only those of the two
                    // whose OloId is in StateManager.OrderIdsPendingCheckIn. Null parameters or
                    // ShouldFilter false keep every order, and FilterState is then ignored.
                    if (parameters != null && parameters.ShouldFilter)
                    {
                        RecentOrders =
                            parameters.FilterByPendingCheckIn
                                ? recentOrders.Where(x => x.Status == parameters.FilterState && StateManager.OrderIdsPendingCheckIn.Contains(x.OloId)).ToList()
                                : recentOrders.Where(x => x.Status == parameters.FilterState).ToList();
                    }
                    else
                    {
                        RecentOrders = recentOrders.ToList();
                    }
                }),
                errorHandler: InitResultError,
                onSuccess: InitResultSuccess);
        }
        #endregion

        #region Commands
        /// <summary>
        /// Expression-bodied, so each read builds a new MvxCommand. Selecting an order navigates to
        /// the details view, passing only the order's Id.
        /// </summary>
        public ICommand SelectOrderCommand =>
            new MvxCommand<OrderStatus>(order => ShowViewModel<OrderDetailsViewModel>(new OrderDetailsViewModel.NavigationParameters(order.Id)));

        public ICommand ManualFireOrderCommand
        {
            get
            {
                // The enable check refuses a null order, any order whose status is not
                // PendingManualFire, and any call while IsManuallyFiringOrder is true.
                return _manualFireOrderCommand ?? (
                           _manualFireOrderCommand = new MvxAsyncCommand<OrderStatus>
                           (async order =>
                           {
                               var result = OperationResult.NoMessage();

                               // The lambda captures the variable, not its value at this point.
                               // When invoked, it returns whatever BeginManualFireOrder stored in
                               // result, or NoMessage if that assignment never ran.
                               Func<OperationResult> successCallback = () => result;

                               await SafeOperation(Task.Run(async () =>
                               {
                                   var vendor = await _searchService.GetRestaurant(order.VendorId);
                                   result = await BeginManualFireOrder(order, vendor);
                               }),
                               operationFlag: () => IsManuallyFiringOrder,
                               onSuccess: successCallback);
                           }, order => !IsManuallyFiringOrder && order?.Status == OrderState.PendingManualFire));
            }
        }
        #endregion

        #region ManualFire

        public bool IsManuallyFiringOrder
        {
            get => _isManuallyFiringOrder;
            set
            {
                _isManuallyFiringOrder = value;
                RaisePropertyChanged(() => IsManuallyFiringOrder);
            }
        }

        public override LoadingIndicatorBindings GetLoadingIndicatorBindings()
        {
            var bindings = new LoadingIndicatorBindings();
            // The lambda's parameter is cast back to this type to read IsManuallyFiringOrder,
            // paired with the ManualFire_SendingMessage text.
            bindings.Add(vm => ((RecentOrdersViewModel)vm).IsManuallyFiringOrder, Language.GetText("ManualFire_SendingMessage"));
            return bindings;
        }

        #endregion

        #region Nested types

        #region NavigationParameters
        /**
         * NavigationParameters object can either exist or not exist (null).
         *
         * If it exists, then it must specify state to filter by and whether it should filter
         * or not.
         *
         * No Parameters: show all orders
         * Has Parameters: Two possible states
         *                 1) shouldFilter is true, only display orders that have the passed in filterState
         *                 2) shouldFilter is false, display all orders whatever filterState holds
         *
         * See the above Init function for this logic.
         **/
        public class NavigationParameters
        {
            public bool ShouldFilter { get; private set; }

            public OrderState FilterState { get; private set; }

            public bool FilterByPendingCheckIn { get; private set; }

            /// <summary>
            /// Leaves FilterState at its enum default and FilterByPendingCheckIn false. Since
            /// ShouldFilter is false, Init reads neither, which matches passing no parameters.
            /// </summary>
            public NavigationParameters()
            {
                ShouldFilter = false;
            }

            /// <summary>
            /// filterByPendingCheckIn adds a second test on top of the status match, and it counts
            /// only when shouldFilter is true.
            /// </summary>
            public NavigationParameters(bool shouldFilter, OrderState filterState, bool filterByPendingCheckIn = false)
            {
                ShouldFilter = shouldFilter;
                FilterState = filterState;
                FilterByPendingCheckIn = filterByPendingCheckIn;
            }
        }
        #endregion

        #endregion
    }
}
