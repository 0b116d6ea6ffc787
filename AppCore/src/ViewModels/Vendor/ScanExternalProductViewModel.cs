/*
 * Lets the user scan a product code, adds it to the basket of the restaurant given at navigation,
 * and then shows the basket. Init stores the restaurant id. CodeScannedCommand sends the scanned
 * code with that id to the basket service inside SafeOperation. On success it opens
 * BasketViewModel, and on failure it reports the error and closes this screen.
 * CancelScanningCommand closes the screen when there is no current basket, and otherwise opens the
 * basket the same way.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using AppCore.Configuration;
using AppCore.Data.Entities;
using AppCore.Logging;
using AppCore.Messaging.Messages;
using AppCore.Services;
using AppCore.ViewModels.Adapters;
using AppCore.ViewModels.Annotations;
using AppCore.ViewModels.Base;
using AppCore.ViewModels.Checkout;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
#pragma warning disable CS1998

namespace AppCore.ViewModels.Vendor
{
    [DoesNotRequireLoading]
    public class ScanExternalProductViewModel : ViewModelBase
    {
        /// <summary>
        /// Only Init sets this. If a code is scanned before Init runs, it stays 0 and 0 is sent
        /// with the code.
        /// </summary>
        private long _restaurantId;
        private bool _isAddingToBasket;

        public class NavigationParameters
        {
            public long RestaurantId { get; set; }

            public NavigationParameters()
            {
            }

            public NavigationParameters(long restaurantId)
            {
                RestaurantId = restaurantId;
            }
        }
        
        public ScanExternalProductViewModel(
            IMvxMessenger messenger,
            IBasketService basketService, 
            IAppConfiguration configuration, 
            IUserService userService,
            ILogger logger,
            IAnalyticsDispatcher analyticsEngine) : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
        }

        public void Init(NavigationParameters parameters)
        {
            _restaurantId = parameters.RestaurantId;
        }

        public ICommand CodeScannedCommand
        {
            get => new MvxCommand<string>(async code =>
            {
                // Close(this) is passed as ReportError's callback, so a failed add ends on this
                // screen closing rather than staying on the scanner.
                Func<Exception, bool> errorCallback = ex =>
                {
                    ReportError(ex, p => Close(this));
                    return true;
                };
                
                Func<OperationResult> successCallback = () =>
                {
                    // This is the same bundle and target that CancelScanningCommand uses when a
                    // basket already exists.
                    var bundle = new MvxBundle(new Dictionary<string, string>
                    {
                        { "__IN_PLACE__", "" }
                    });
                    ShowViewModel<BasketViewModel>(null, bundle);
                        
                    return OperationResult.NoMessage();
                };

                // IsAddingToBasket is handed over as a selector. Its setter raises change
                // notifications, so a view bound to it can follow the add while it runs.
                await SafeOperation(BasketService.AddScannedProductToBasket(code, _restaurantId), () => IsAddingToBasket, false,
                    errorCallback, successCallback);
            });
        }

        public ICommand CancelScanningCommand
        {
            get => new MvxCommand(() =>
            {
                if (CurrentBasket == null)
                {
                    Close(this);
                }
                else
                {
                    var bundle = new MvxBundle(new Dictionary<string, string>
                    {
                        { "__IN_PLACE__", "" }
                    });
                    ShowViewModel<BasketViewModel>(null, bundle);
                }
            });
        }

        /// <summary>
        /// SafeOperation receives this as a selector in CodeScannedCommand. Every set raises a
        /// change notification, even when the value is unchanged.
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
    }
}
