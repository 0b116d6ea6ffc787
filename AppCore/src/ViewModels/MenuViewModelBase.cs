/*
 * Builds the menu shown to the user and routes a tapped item to the matching screen. Concrete
 * menus supply every item through AllMenuItems. MenuItems exposes only the items whose IsVisible
 * check passes for the current user and stored values. That list is recomputed when the user
 * changes or a most-recent-order message arrives. MenuItemSelected dispatches on the item's
 * runtime type: it navigates, runs a command, gates on login or LevelUp access, or raises
 * UnhandledMenuItem. OnDispose drops the messenger subscription taken in the constructor.
 */
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AppCore.Configuration;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Messaging.Messages;
using AppCore.Services;
using AppCore.ViewModels.Base;
using AppCore.ViewModels.Checkout;
using AppCore.ViewModels.Generic;
using AppCore.ViewModels.LevelUp;
using AppCore.ViewModels.User;
using AppCore.ViewModels.Vendor;
using MibeRex.Entities;
using AppCore.Data.Repositories;

namespace AppCore.ViewModels
{
    public abstract class MenuViewModelBase : ViewModelBase
    {
        /// <summary>
        /// Passed to every item's IsVisible check, and read for the stored most recent order when
        /// that item is chosen.
        /// </summary>
        private readonly IKeyValueStore _keyValueStore;
        /// <summary>
        /// Held so OnDispose can unsubscribe, then set to null so a second dispose skips the call.
        /// </summary>
        private MvxSubscriptionToken? _recentOrderToken;

        protected MenuViewModelBase(
            IMvxMessenger messenger,
            IBasketService basketService,
            IAppConfiguration configuration,
            IUserService userService,
            ILogger logger,
            IAnalyticsDispatcher analyticsEngine,
            IKeyValueStore keyValueStore)
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
            _keyValueStore = keyValueStore;

            // The message's flag decides whether the most recent order is also refreshed before
            // the visible items are recomputed.
            _recentOrderToken = Messenger.Subscribe<MostRecentOrderChangedMessage>(msg => UpdateVisibleMenuItems(msg.UpdateMostRecentOrders));
        }

        protected void UpdateVisibleMenuItems(bool updateMostRecentOrders = false)
        {
            if (updateMostRecentOrders)
            {
                // Started in the background and not awaited, so the menu list below is recomputed
                // at once without waiting for the refresh; the base UpdateMostRecentOrder does
                // nothing.
                Task.Run(async () => await UpdateMostRecentOrder());
            }

            // Assigning through the setter raises PropertyChanged so bound views redraw. The Where
            // query is lazy, so IsVisible runs again each time the list is enumerated, against
            // CurrentUser at that moment.
            MenuItems = AllMenuItems.Where(item => item.IsVisible(CurrentUser, _keyValueStore));
        }

        protected abstract IEnumerable<IMenuItem> AllMenuItems { get; }

        private IEnumerable<IMenuItem>? _menuItems;
        public IEnumerable<IMenuItem> MenuItems
        {
            // Builds the filtered list on first read, when no update has set it yet.
            get => _menuItems ??= AllMenuItems.Where(item => item.IsVisible(CurrentUser, _keyValueStore));
            private set
            {
                _menuItems = value;

                RaisePropertyChanged(() => MenuItems);
            }
        }

        protected override void OnUserChanged()
        {
            base.OnUserChanged();

            UpdateVisibleMenuItems();
        }

        /// <summary>
        /// A new command instance is created on every read of this property.
        /// </summary>
        public ICommand MenuItemSelectedCommand => new MvxCommand<IMenuItem>(MenuItemSelected);

        public event EventHandler<IMenuItem>? UnhandledMenuItem;

        private void MenuItemSelected(IMenuItem menuItem)
        {
            // Cases are tested in order, so an item whose type derives from an earlier case's type
            // is handled by that earlier case.
            switch (menuItem)
            {
                case StandardMenuItem standardMenuItem:
                    // The feedback screen is opened through ShowFeedback with a source tag rather
                    // than by plain navigation.
                    if (standardMenuItem.ViewModelType == typeof(Feedback.FeedbackTargetViewModel))
                    {
                        ShowFeedback("StartedFromMenu");
                    }
                    else
                    {
                        ShowViewModel(standardMenuItem.ViewModelType);
                    }
                    break;

                case WebViewMenuItem webViewMenuItem:
                    var webViewParameters = new WebViewModel.NavigationParameters(webViewMenuItem.Url, webViewMenuItem.Text, false);
                    ShowViewModel<WebViewModel>(webViewParameters);
                    break;

                case SubMenuItem subMenuItem:
                    var subMenuParameters = new SubMenuViewModel.NavigationParameters(subMenuItem.Text, subMenuItem.Id);
                    ShowViewModel<SubMenuViewModel>(subMenuParameters);
                    break;

                case LocationsMenuItem locationsMenuItem:
                    var parameters = FindLocationsViewModel.NavigationParameters.CreateMenuNavigation(locationsMenuItem.OrderMode, true);
                    ShowViewModel<FindLocationsViewModel>(parameters);
                    break;

                case StartOrderMenuItem startOrderMenuItem:
                    var startOrderParameters = OrderSetupViewModel.NavigationParameters.CreateOrderSetup(startOrderMenuItem.OrderMode);
                    ShowViewModel<OrderSetupViewModel>(startOrderParameters);
                    break;

                case OffersMenuItem _:
                    var navParams = FindLocationsViewModel.NavigationParameters.CreateOffersNavigation();
                    // Guests must log in first. Navigation happens only if login reports success
                    // and a user is then set; otherwise the tap ends at the login screen.
                    if (CurrentUser == null)
                    {
                        LogEvent("LoginView", "LoadedFromOffers");
                        ShowLoginSubViewModel(successful =>
                        {
                            if (successful && CurrentUser != null)
                            {
                                ShowViewModel<FindLocationsViewModel>(navParams);
                            }
                        }, Language.GetText("Offers_LoginTitle"));
                    }
                    else
                    {
                        ShowViewModel<FindLocationsViewModel>(navParams);
                    }
                    break;

                case ViewMostRecentGuestOrderMenuItem _:
                    var mostRecentOrder = _keyValueStore.GetMostRecentOrder();
                    ShowViewModel<OrderDetailsViewModel>(new OrderDetailsViewModel.NavigationParameters(mostRecentOrder.Id));
                    break;

                // Both LevelUp items go through the same gate. The rewards parameters are built in
                // a lambda, so the URL is computed only once access is confirmed.
                case LevelUpPayMenuItem _:
                    ShowLevelUpViewModel<PaymentCodeViewModel>(() => null);
                    break;

                case LevelUpRewardsMenuItem _:
                    ShowLevelUpViewModel<WebViewModel>(() => new WebViewModel.NavigationParameters(LevelUpExtensions.GetLevelUpRewardsUrl(this), menuItem.Text, true));
                    break;

                case ViewModelCommandMenuItem commandMenuItem:
                    // The command runs with the item's own context only when CanExecute allows it;
                    // otherwise the tap does nothing.
                    if (commandMenuItem.Command.CanExecute())
                    {
                        commandMenuItem.Command.Execute(commandMenuItem.Context);
                    }
                    break;

                default:
                    // Items of any other type are left to subscribers of this event; with none
                    // attached, the tap has no effect.
                    UnhandledMenuItem?.Invoke(this, menuItem);
                    break;
            }
        }

        /// <summary>
        /// Does nothing when LevelUp is disabled in configuration, or when the signed-in user is
        /// not a LevelUp user. A guest is sent to LevelUp external login, and the target opens only
        /// if login succeeds and the user then passes the LevelUp check. The parameter factory is
        /// called only right before navigation.
        /// </summary>
        protected void ShowLevelUpViewModel<TViewModel>(Func<object?> getNavigationParameters)
            where TViewModel : ViewModelBase
        {

            if (!Configuration.IsLevelUpEnabled())
            {
                return;
            }

            if (CurrentUser != null)
            {
                if (!this.IsLevelUpUser())
                {
                    return;
                }

                ShowViewModel<TViewModel>(getNavigationParameters());
            }
            else
            {
                ShowSubViewModel<ExternalLoginViewModel, bool>(
                    new ExternalLoginViewModel.NavigationParameters(AuthenticationProvider.LevelUp, Language, null),
                    successful =>
                    {
                        if (successful && this.IsLevelUpUser())
                        {
                            ShowViewModel<TViewModel>(getNavigationParameters());
                        }
                    });
            }
        }

        protected override void OnDispose()
        {
            if (_recentOrderToken != null)
            {
                Messenger?.Unsubscribe<MostRecentOrderChangedMessage>(_recentOrderToken);
                _recentOrderToken = null;
            }

            base.OnDispose();
        }

        /// <summary>
        /// Hook for subclasses to refresh the stored most recent order; the base version completes
        /// at once.
        /// </summary>
        protected virtual async Task UpdateMostRecentOrder()
        {
            await Task.FromResult(0);
        }
    }
}
