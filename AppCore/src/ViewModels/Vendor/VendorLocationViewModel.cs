/*
 * Loads one restaurant by id and exposes it both directly and as a sequence of at most one item
 * for map binding. Init fetches it through the search service inside a Task.Run, and the
 * Restaurant setter announces both properties. A null result is turned into an exception so the
 * task faults instead of completing normally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AppCore.Configuration;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Adapters;
using AppCore.ViewModels.Base;
using MvvmCross.Plugins.Messenger;
using MibeRex.Entities;

namespace AppCore.ViewModels.Vendor
{
    public class VendorLocationViewModel : ViewModelBase
    {
        private readonly ISearchService _searchService;
        private Restaurant _restaurant;

        public VendorLocationViewModel(
            IMvxMessenger messenger,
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

        public Restaurant Restaurant
        {
            get => _restaurant;
            set
            {
                _restaurant = value;
                RaisePropertyChanged(() => Restaurant);
                // MapEntities has no setter and is computed from Restaurant, so its change has to
                // be raised here.
                RaisePropertyChanged(() => MapEntities);
            }
        }

        public IEnumerable<BindableRestaurant> MapEntities
        {
            get
            {
                // With no restaurant this returns an empty sequence; otherwise each read builds a
                // new one-element list.
                if (Restaurant == null)
                    return Enumerable.Empty<BindableRestaurant>();
                return new List<BindableRestaurant>
                {
                    new BindableRestaurant(Restaurant, false),
                };
            }
        }

        #region Initialization


        public async Task Init(long id)
        {
            await SafeOperation(
                    Task.Run(async () =>
                    {
                        Restaurant = await _searchService.GetRestaurant(id);
                        // Restaurant is already assigned before this check, so a null result still
                        // raises notifications and MapEntities then reads as empty.
                        if (Restaurant == null)
                            throw new System.IO.InvalidDataException(Language.GetText("VendorLocation_LocationException", id));
                    }),
                errorHandler: InitResultError,
                onSuccess: InitResultSuccess
            );
        }

        #endregion
    }
}
