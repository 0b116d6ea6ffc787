/*
 * Backs the basket screen. Init loads the basket's restaurant through the search service, derives
 * the delivery modes it supports and whether handoff choice is deferred, and, for signed-in users
 * at loyalty restaurants, picks the first loyalty scheme. On success it subscribes to basket
 * change messages so derived properties refresh, and OnDispose removes that subscription. Commands
 * are built lazily and cached in fields. Most set CurrentCommand and then wrap a BasketService
 * call in SafeOperation, with BasketUpdateInProgress as the busy flag. Checkout runs local form
 * checks, then server validation, an optional upsell screen and custom fields before handing off
 * to BeginCheckout.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AppCore.Configuration;
using AppCore.Data.Entities;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Messaging.Messages;
using AppCore.Services;
using AppCore.ViewModels.Annotations;
using AppCore.ViewModels.Base;
using AppCore.ViewModels.User;
using AppCore.ViewModels.Vendor;
using Humanizer;
using MvvmCross.Plugins.Messenger;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform.Platform;
using MibeRex.Entities;
using MibeRex.Exceptions;

namespace AppCore.ViewModels.Checkout
{
	/// <summary>
	/// Most derived properties below read CurrentBasket, Restaurant and LoyaltyScheme without null
	/// checks, so they give meaningful values only after Init has loaded the restaurant.
	/// </summary>
	[BasketRequired]
	public class BasketViewModel :  ViewModelBase
	{
		private readonly ISearchService _searchService;
		private readonly IMvxJsonConverter _jsonConverter;
		private readonly IDialogInputService _inputService;
		/// <summary>
		/// Step in minutes used to round the earliest advance order time in
		/// LocalAdvanceOrderTimeMinimum.
		/// </summary>
		public const int WantedTimeIntervalMinutes = 15;

		private Restaurant _restaurant;
		private LoyaltyScheme _loyaltyScheme;
		private bool _deferDeliveryModeSelection;
		private ICommand _applyCouponCommand;
		private ICommand _removeCouponCommand;
		private ICommand _loyaltyCommand;
		/// <summary>
		/// Busy flag handed to SafeOperation by the basket-changing commands;
		/// GetLoadingIndicatorBindings also shows a loading message while it is set.
		/// </summary>
		private bool _basketUpdateInProgress;
		/// <summary>
		/// Set by ValidateForm and cleared again by Checkout; it drives the validation loading
		/// message.
		/// </summary>
		private bool _isValidatingBasket;
		private ICommand _displayCustomerHandoffChargeInfoCommand;
		private ICommand _checkoutCommand;
		private ICommand _setWantedAsapCommand;
		private ICommand _setWantedTimeCommand;
		private ICommand _setWantedManualFireCommand;
		private ICommand _setPickupCommand;
		private ICommand _setCurbsideCommand;
		private ICommand _setDeliveryCommand;
		private ICommand _setDispatchCommand;
		private ICommand _setDriveThruCommand;
		private bool _viewModelResumed;
		private ICommand _removeProductCommand;
		private ICommand _toggleEditModeCommand;
		private ICommand _listAddressesCommand;
		private ICommand _listDeliveryAddressesCommand;
		private ICommand _listDispatchAddressesCommand;
		private ICommand _transferCommand;
		private ICommand _manualFireTutorialCommand;
		/// <summary>
		/// Null until InitResultSuccess subscribes to basket changes; kept so OnDispose can
		/// unsubscribe exactly that subscription.
		/// </summary>
		private MvxSubscriptionToken _basketToken = null;
		/// <summary>
		/// Re-entry guard for Checkout: a second call made while one is still running returns at
		/// once. It is reset in the finally block.
		/// </summary>
		private bool _allowCheckout = true;
		private bool _isEditing = false;

		/// <summary>
		/// The base class receives the shared services; only the three used by this screen alone
		/// are stored here.
		/// </summary>
		public BasketViewModel(IMvxMessenger messenger, IBasketService basketService, IAppConfiguration configuration, IUserService userService, ISearchService searchService, ILogger logger, IAnalyticsDispatcher analyticsEngine, IMvxJsonConverter jsonConverter, IDialogInputService inputService)
			: base(messenger, basketService, configuration, userService, logger, analyticsEngine)
		{
			_searchService = searchService;
			_jsonConverter = jsonConverter;
			_inputService = inputService;
		}

		/// <summary>
		/// The setter also copies the value to StateManager.CurrentRestaurant, so code reading that
		/// shared state sees the same restaurant as this screen.
		/// </summary>
		public Restaurant Restaurant
		{
			get { return _restaurant; }
			private set
			{
				_restaurant = value;
				StateManager.CurrentRestaurant = _restaurant;
				RaisePropertyChanged(() => Restaurant);
			}
		}

		/// <summary>
		/// Shows a localized prompt until the basket has an address, then the address's street
		/// line.
		/// </summary>
		public string DeliveryAddress => CurrentBasket.DeliveryAddress == null ? Language.GetText("Basket_SelectAddress") : CurrentBasket.DeliveryAddress.StreetAddress; 

		/// <summary>
		/// LoyaltyLabel is derived from the scheme, so the setter raises change notifications for
		/// both properties.
		/// </summary>
		public LoyaltyScheme LoyaltyScheme
		{
			get { return _loyaltyScheme; }
			private set
			{
				_loyaltyScheme = value;
				RaisePropertyChanged(() => LoyaltyScheme);
				RaisePropertyChanged(() => LoyaltyLabel);
			}
		}

		/// <summary>
		/// Filled once in Init. The delivery mode commands read it when they are first built, so
		/// they must not be accessed before Init has run.
		/// </summary>
		public IList<DeliveryMode> SupportedDeliveryModes { get; private set; }

		public bool WarnAboutCouponRedemption => !CurrentBasket.AppliedRewards.IsNullOrEmpty();

		public bool HasCouponDiscount => CurrentBasket.Coupon != null;
		public bool HasDiscount => CurrentBasket.Discount != 0;
		public string CouponDescription => HasCouponDiscount ? CurrentBasket.Coupon.Description : Language.GetText("Basket_Redeem");
		public string RemoveText => HasCouponDiscount ? Language.GetText("Basket_RemoveCoupon") : string.Empty;
		public bool HasProducts => CurrentBasket.Products.Any();
		/// <summary>
		/// Delivery and Dispatch are the two modes that need an address; HandleListAddresses routes
		/// the same two modes.
		/// </summary>
		public bool CurrentDeliveryModeRequiresAddress => CurrentBasket.DeliveryMode.In(DeliveryMode.Delivery, DeliveryMode.Dispatch);

		public bool DeferDeliveryModeSelection
		{
			get { return _deferDeliveryModeSelection; }
			private set
			{
				_deferDeliveryModeSelection = value;
				RaisePropertyChanged(() => DeferDeliveryModeSelection);
			}
		}

		public decimal TiplessTotal => CurrentBasket.TiplessTotal();

		public bool SupportsCheckinTutorial => CurrentBasket.TimeMode == TimeMode.ManualFire;

		public bool SupportsDispatchDeliveryChargeDescription => CurrentBasket.DeliveryMode == DeliveryMode.Dispatch;

		/// <summary>
		/// True only for an address-based mode that carries a positive handoff charge; a zero
		/// charge hides it.
		/// </summary>
		public bool SupportsCustomerHandoffCharge => CurrentBasket.DeliveryMode.In(DeliveryMode.Dispatch, DeliveryMode.Delivery) && CurrentBasket.CustomerHandoffCharge > 0;


		/// <summary>
		/// Null-conditional, so it returns null before Init has loaded the restaurant.
		/// </summary>
		public string HandoffDescription => _restaurant?.GetHandoffLabel(CurrentBasket.DeliveryMode);

		public bool CanRemoveCoupon => CurrentBasket.Coupon != null;

		public bool DisplayCouponTitle => Restaurant.SupportsCoupons;

		/// <summary>
		/// The balance is hidden when it is missing, when its label equals the localized "not
		/// supported" text, or when configuration turns reward points off.
		/// </summary>
		public bool DisplayRewardsBalance => LoyaltyScheme.Membership.Balance != null && LoyaltyScheme.Membership.Balance.Label != Language.GetText("LoyaltyScheme_BalanceNotSupported_Label") && Configuration.DisplayRewardPoints;
		/// <summary>
		/// There are two separate cases. Without an offers inbox, rewards show for a loyalty
		/// restaurant with a scheme and a signed-in user. With an offers inbox, they show only
		/// while the basket has applied rewards.
		/// </summary>
		public bool DisplayRewards => (Restaurant.SupportsLoyalty && LoyaltyScheme != null && StateManager.IsUserLoggedIn && !Configuration.SupportsOffersInbox) || (Configuration.SupportsOffersInbox && HasAppliedRewards);
		public bool HasAppliedRewards => CurrentBasket.AppliedRewards.Any();
		public string RewardsAppliedDescription => string.Join(", ", CurrentBasket.AppliedRewards.Select(reward => reward.Label));

		/// <summary>
		/// Builds the loyalty action text. With no membership, or a membership whose Id is 0, it
		/// asks the user to link rewards. Otherwise it picks the remove-offer, modify-rewards or
		/// apply-rewards text and adds the balance suffix. For example, with applied rewards, no
		/// offers inbox and a balance label of "120", it returns the modify text followed by "
		/// (120)".
		/// </summary>
		public string LoyaltyLabel
		{
			get
			{
				LoyaltyMembership membership = LoyaltyScheme?.Membership;
				if (membership == null || membership.Id == 0)
					return Language.GetText("Basket_LinkRewards");
				string balance = DisplayRewardsBalance ? " (" + membership.Balance?.Label + ")" : string.Empty;

				if (CurrentBasket?.AppliedRewards?.Any() == true)
					return Configuration.SupportsOffersInbox ? Language.GetText("Basket_RemoveOffer") + balance : Language.GetText("Basket_ModifyRewards") + balance;

				return Language.GetText("Basket_ApplyRewards") + balance;
			}
		}

		/// <summary>
		/// Runs the loading work on a background task inside SafeOperation, with no busy flag.
		/// InitResultError or InitResultSuccess then decides what the user sees. The restaurant
		/// must be assigned first because the later steps read it.
		/// </summary>
		public async Task Init()
		{
			await SafeOperation(Task.Run(async () =>
			{
				Restaurant = await _searchService.GetRestaurant(CurrentBasket.VendorId);
				SupportedDeliveryModes = Restaurant.GetSupportedDeliveryModes().ToList();
				// Deferred only when ManualFire is the restaurant's sole time mode, the basket is
				// already in ManualFire, and the restaurant allows choosing the handoff at manual
				// fire.
				DeferDeliveryModeSelection = Restaurant.SupportedTimeModes.Count == 1 &&
				                             Restaurant.SupportedTimeModes.Contains(TimeMode.ManualFire) &&
				                             CurrentBasket.TimeMode == TimeMode.ManualFire &&
				                             Restaurant.AllowHandoffChoiceAtManualFire;

				if (Restaurant.SupportsLoyalty && CurrentUser != null)
				{
					// Only the first returned scheme is used; an empty list leaves LoyaltyScheme
					// null.
					var schemes = await BasketService.GetLoyaltySchemes();
					if (schemes.Any())
						LoyaltyScheme = schemes.First();
				}
			}), null, false, InitResultError, InitResultSuccess);
		}

		/// <summary>
		/// A restaurant without online ordering gets an info message and finishes loading without
		/// subscribing, so basket changes no longer refresh this screen.
		/// </summary>
		protected override OperationResult InitResultSuccess()
		{
			if (!Restaurant.SupportsOnlineOrdering)
				return OperationResult.ShowInfo(Language.GetText("Basket_OnlineOrderingUnsupported"), () => FinishedLoading(true));

			// Re-raises every basket-derived property on each basket change. A new property that
			// depends on the basket must be added here to refresh.
			_basketToken = Messenger.Subscribe<BasketChangedMessage>(_ =>
			{
				RaisePropertyChanged(() => TiplessTotal);
				RaisePropertyChanged(() => SupportsCheckinTutorial);
				RaisePropertyChanged(() => SupportsDispatchDeliveryChargeDescription);
				RaisePropertyChanged(() => HandoffDescription);
				RaisePropertyChanged(() => SupportsCustomerHandoffCharge);
				RaisePropertyChanged(() => HasCouponDiscount);
				RaisePropertyChanged(() => CanRemoveCoupon);
				RaisePropertyChanged(() => DisplayCouponTitle);
				RaisePropertyChanged(() => CouponDescription);
				RaisePropertyChanged(() => RemoveText);
				RaisePropertyChanged(() => LoyaltyLabel);
				RaisePropertyChanged(() => HasAppliedRewards);
				RaisePropertyChanged(() => RewardsAppliedDescription);
				RaisePropertyChanged(() => CurrentDeliveryModeRequiresAddress);
				RaisePropertyChanged(() => DeliveryAddress);
			});

			return base.InitResultSuccess();
		}

		/// <summary>
		/// Opens the address flow that matches the current delivery mode. Any other mode shows an
		/// info message and logs it as an error.
		/// </summary>
		public void HandleListAddresses()
		{
			switch (CurrentBasket.DeliveryMode)
			{
				case DeliveryMode.Dispatch:
					ListDispatchAddressesCommand.Execute(null);
					break;
				case DeliveryMode.Delivery:
					ListDeliveryAddressesCommand.Execute(null);
					break;
				default:
					ReportInfo(Language.GetText("Basket_DeliveryNotSupported"));
					Logger.Error(new System.Exception(Language.GetText("Basket_DeliveryNotSupported")), null);
					break;
			}
		}
			
		/// <summary>
		/// A new command is created on each read. It acts only in order-ahead mode and sets
		/// IsEditingBasketProduct before navigating to the product editor.
		/// </summary>
		public ICommand EditProductCommand =>
			new MvxCommand<BasketProduct>(product =>
			{
				if (CurrentBasket.Mode == OrderMode.OrderAhead)
				{
					IsEditingBasketProduct = true;
					ShowViewModel<EditBasketProductViewModel>(new EditBasketProductViewModel.NavigationParameters(product.Id));
				}
			});

		/// <summary>
		/// Used by CheckoutCommand both as SafeOperation's busy flag and to disable the command
		/// while set.
		/// </summary>
		public bool IsCheckingOut { get; set; } = false;
		public bool IsEditingBasketProduct { get; set; } = false;

		/// <summary>
		/// Applies a coupon entered by the user. Any applied rewards are removed first, in a nested
		/// operation, and only then is the coupon applied. The local flag is shared with the
		/// success callback, so loyalty notifications are raised only when rewards were actually
		/// removed. The command is disabled while BasketUpdateInProgress is set.
		/// </summary>
		public ICommand ApplyCouponCommand
		{
			get
			{
				return _applyCouponCommand ?? (_applyCouponCommand = new MvxCommand<string>(async couponCode =>
				{
					Task ApplyCouponOperation()
					{
						CurrentCommand = ApplyCouponCommand;
						return BasketService.ApplyCoupon(couponCode);
					}

					bool raiseLoyaltyChanged = false;

					OperationResult SuccessCallback()
					{
						if (raiseLoyaltyChanged)
						{
							RaisePropertyChanged(() => LoyaltyScheme);
							RaisePropertyChanged(() => LoyaltyLabel);
						}

						return OperationResult.NoMessage();
					}

					await SafeOperation(
						Task.Run(async () =>
						{
							if (CurrentBasket.AppliedRewards.IsNullOrEmpty() == false)
							{
								async Task RemoveRewardsOperation()
								{
									CurrentCommand = ApplyCouponCommand;
									await BasketService.RemoveAllRewards();
									raiseLoyaltyChanged = true;
									CurrentCommand = null;
								}

								// The removal is awaited, so ApplyCouponOperation runs after it
								// has completed.
								await SafeOperation(Task.Run(RemoveRewardsOperation));
							}

							await ApplyCouponOperation();
						}), () => BasketUpdateInProgress, false, null, SuccessCallback);
				}, _ => !BasketUpdateInProgress));
			}
		}

		/// <summary>
		/// The SupportsCoupons value is captured when the command is first built and does not
		/// change afterwards.
		/// </summary>
		public ICommand RemoveCouponCommand => _removeCouponCommand ?? (_removeCouponCommand = CreateBasketUpdateCommand(() =>
		{
			CurrentCommand = RemoveCouponCommand;
			return BasketService.RemoveCoupon();
		}, Restaurant.SupportsCoupons));

		public ICommand ViewMenuCommand => new MvxCommand(() =>
		{
			// Every branch passes the "__IN_PLACE__" presentation bundle.
			var parameters = new MvxBundle(new Dictionary<string, string> { { "__IN_PLACE__", "" } });
			// Order ahead opens the restaurant menu and scan and pay opens the product scanner.
			// Any other mode leaves this command doing nothing.
			switch (CurrentBasket.Mode)
			{
				case OrderMode.OrderAhead:
					 ShowViewModel<VendorMenuViewModel>(new VendorMenuViewModel.NavigationParameters(Restaurant.Id), parameters);
					break;
				case OrderMode.ScanAndPay:
					 ShowViewModel<ScanExternalProductViewModel>(new ScanExternalProductViewModel.NavigationParameters(CurrentBasket.VendorId), parameters);
					break;
			}
		});

		/// <summary>
		/// Branches in a fixed order. No linked membership starts linking. An offers inbox removes
		/// the applied offer. An existing coupon warns before listing rewards. Otherwise rewards
		/// are listed directly.
		/// </summary>
		public ICommand LoyaltyCommand
		{
			get
			{
				return _loyaltyCommand ?? (_loyaltyCommand = new MvxCommand(async () =>
				{
					CurrentCommand = LoyaltyCommand;
					var membership = LoyaltyScheme?.Membership;
					if (membership == null || membership.Id == 0)
						await LinkLoyaltyMembership();
					else if (Configuration.SupportsOffersInbox)
						await RemoveAppliedOffer();
					else if (HasCouponDiscount)
						await ListLoyaltyRewardsWithOfferWarning();
					else
						await ListLoyaltyRewards();
				}));
			}
		}

		/// <summary>
		/// With an external loyalty site configured, a web view does the linking and returns
		/// schemes; a null or empty result clears LoyaltyScheme. Without one, the user is prompted
		/// for a membership number.
		/// </summary>
		private async Task LinkLoyaltyMembership()
		{
			if (!string.IsNullOrWhiteSpace(Configuration.ExternalLoyaltySiteUrl))
			{
				var parameters = new LinkLoyaltyWebViewModel.NavigationParameters(Configuration.ExternalLoyaltySiteUrl, Language.GetText("Basket_LinkRewards"), false);
				ShowSubViewModel<LinkLoyaltyWebViewModel, IList<LoyaltyScheme>>(parameters, schemes =>
				{
					LoyaltyScheme = schemes != null && schemes.Any() ? schemes.First() : null;
				});
			}
			else
			{
				// The prompt text reads LoyaltyScheme's Label and Name, so this path needs a
				// loaded scheme.
				var inputParameters = new InputDialogParameters
				{
					Message = Language.GetText("Basket_LoyaltyPrompt", LoyaltyScheme.Label, LoyaltyScheme.Name),
					Hint = LoyaltyScheme.Label,
					PositiveButton = Language.GetText("Basket_DialogOkPrompt"),
					NegativeButton = Language.GetText("Basket_DialogCancelPrompt")
				};

				// A blank or whitespace answer makes CreateLoyaltyMembership return without
				// calling the service.
				var membership = await _inputService.GetStringAsync(inputParameters);
				await CreateLoyaltyMembership(membership);
			}
		}

		/// <summary>
		/// Removes every applied reward that has a RewardId and applies nothing, through
		/// ModifyRewards. Rewards without an id are left in place.
		/// </summary>
		private async Task RemoveAppliedOffer()
		{
			var appliedOfferIds = CurrentBasket.AppliedRewards.Where(reward => reward.RewardId.HasValue).Select(reward => reward.RewardId.Value).ToList();

			OperationResult SuccessCallback()
			{
				RaisePropertyChanged(() => LoyaltyScheme);
				RaisePropertyChanged(() => LoyaltyLabel);
				return OperationResult.NoMessage();
			}

			await SafeOperation(Task.Run(async () =>
			{
				CurrentCommand = LoyaltyCommand;
				await BasketService.ModifyRewards(LoyaltyScheme.Membership.Id, new List<string>(), appliedOfferIds);
			}), () => BasketUpdateInProgress, false, null, SuccessCallback);
		}

		/// <summary>
		/// The buttons are swapped: the positive button cancels and the negative button confirms.
		/// The rewards list therefore opens only on a Negative result.
		/// </summary>
		private async Task ListLoyaltyRewardsWithOfferWarning()
		{
			var inputParameters = new DialogParameters
				{ 
					Title = Language.GetText("Basket_ApplyRewardPrompt"),
					Message = Language.GetText("Basket_OverwriteCoupon"), 
					PositiveButton = Language.GetText("Basket_DialogCancelPrompt"),
					NegativeButton = Language.GetText("Basket_DialogOkPrompt") 
				};

			if (await InputService.GetChoiceAsync(inputParameters) == ButtonType.Negative)
				await ListLoyaltyRewards();
		}

		/// <summary>
		/// Opens the rewards picker and returns right after navigating; the real work happens in
		/// the callback once a selection comes back. The final await only keeps the method
		/// asynchronous.
		/// </summary>
		private async Task ListLoyaltyRewards()
		{
			LogEvent("Loyalty", "ListBasketRewards", "");
			ShowSubViewModel<LoyaltyRewardsViewModel, LoyaltyRewardsSelection>(new LoyaltyRewardsViewModel.NavigationParameters(LoyaltyScheme.Membership.Id),
				async loyaltyRewards =>
				{
					bool raiseLoyaltyChanged = false;

					OperationResult SuccessCallback()
					{
						if (raiseLoyaltyChanged)
						{
							RaisePropertyChanged(() => LoyaltyScheme);
							RaisePropertyChanged(() => LoyaltyLabel);
						}

						return OperationResult.NoMessage();
					}

					await SafeOperation(Task.Run(async () =>
					{
						CurrentCommand = LoyaltyCommand;

						// A null selection means the picker closed without a choice. The flag
						// stays false, so SuccessCallback raises nothing.
						if (loyaltyRewards == null)
							return;

						// Rewards are sent only when their state changes. Selected rewards that are
						// not applied yet are applied, and rewards left out of the selection are
						// un-applied only if they were applied and carry an id.
						var rewardsToApply = loyaltyRewards.AppliedLoyaltyRewards.Where(reward => !reward.Applied).Select(reward => reward.Reference).ToList();
						// For example, if the applied list holds A (not applied) and B (applied)
						// and the unapplied list holds C (applied, id 7), then rewardsToApply is
						// [A.Reference] and rewardsToUnApply is [7].
						var rewardsToUnApply = loyaltyRewards.UnAppliedLoyaltyRewards.Where(reward => reward.Applied && reward.RewardId.HasValue).Select(reward => reward.RewardId.Value).ToList();

						// The coupon is removed before rewards change, the reverse of
						// ApplyCouponCommand, which removes rewards before applying a coupon.
						if (HasCouponDiscount) // attempt to remove a coupon
						{
							await SafeOperation(Task.Run(async () =>
							{
								CurrentCommand = LoyaltyCommand;
								await BasketService.RemoveCoupon();
								CurrentCommand = null;
							}));
						}

						await SafeOperation(Task.Run(async () =>
						{
							CurrentCommand = LoyaltyCommand;
							await BasketService.ModifyRewards(LoyaltyScheme.Membership.Id, rewardsToApply, rewardsToUnApply);
							raiseLoyaltyChanged = true;
							CurrentCommand = null;
						}));

						// The nested operations set CurrentCommand back to null, so it is restored
						// to LoyaltyCommand before the outer operation completes.
						CurrentCommand = LoyaltyCommand;

					}), () => BasketUpdateInProgress, false, null, SuccessCallback);
				});

			await Task.FromResult(0);
		}

		private async Task CreateLoyaltyMembership(string membershipNumber)
		{
			if (string.IsNullOrWhiteSpace(membershipNumber))
				return;

			IList<LoyaltyScheme> schemes = null;

			OperationResult SuccessCallback()
			{
				// The first returned scheme replaces the current one. An empty or null result
				// keeps the current scheme, still without a membership, so the label shows the
				// link prompt again and a second try asks for that scheme's number.
				LoyaltyScheme = schemes != null && schemes.Any() ? schemes.First() : LoyaltyScheme;
				return OperationResult.NoMessage();
			}

			await SafeOperation(Task.Run(async () =>
			{
				CurrentCommand = LoyaltyCommand;
				// Uses LoyaltyScheme.Id, so a scheme must already be loaded.
				schemes = await BasketService.CreateLoyaltyMembership(LoyaltyScheme.Id, membershipNumber);
			}), () => BasketUpdateInProgress, false, null, SuccessCallback);
		}

		/// <summary>
		/// Passed as the busy flag to SafeOperation by the basket commands; their CanExecute checks
		/// read it.
		/// </summary>
		public bool BasketUpdateInProgress
		{
			get { return _basketUpdateInProgress; }
			set
			{
				_basketUpdateInProgress = value;
				RaisePropertyChanged(() => BasketUpdateInProgress);
			}
		}

		public bool IsValidatingBasket
		{
			get { return _isValidatingBasket; }
			set
			{
				_isValidatingBasket = value;
				RaisePropertyChanged(() => IsValidatingBasket);
			}
		}

		/// <summary>
		/// Shows an info dialog about the dispatch delivery charge, but only while the basket is in
		/// Dispatch mode. Otherwise the command just finishes.
		/// </summary>
		public ICommand DisplayCustomerHandoffChargeInfoCommand
		{
			get
			{
				return _displayCustomerHandoffChargeInfoCommand ?? (_displayCustomerHandoffChargeInfoCommand = new MvxCommand(async () =>
				{
					CurrentCommand = DisplayCustomerHandoffChargeInfoCommand;
					await DisplayInfoAsync(
						title: Language.GetText("Basket_AboutDispatch", DeliveryMode.Dispatch.GetFriendlyDescription(Restaurant)),
						message: Language.GetText("Dispatch_DeliveryChargeDescription"),
						canShowInfo: () => SupportsDispatchDeliveryChargeDescription);
				}));
			}
		}

		/// <summary>
		/// ValidateForm runs before each execution, and the command is disabled while IsCheckingOut
		/// is set.
		/// </summary>
		public ICommand CheckoutCommand
		{
			get
			{
				return _checkoutCommand ?? (_checkoutCommand = ValidatedCommand(
				async () => await SafeOperation(Checkout(), () => IsCheckingOut), ValidateForm, () => !IsCheckingOut));
			}
		}

		/// <summary>
		/// Clears cached option selections on StateManager, then validates the basket on the
		/// server. When the basket has not been upsold yet, upsell is enabled and the server
		/// returned upsell groups, the upsell screen is shown first. Otherwise the basket is
		/// refreshed and checkout continues at once.
		/// </summary>
		private async Task Checkout()
		{
			if (!_allowCheckout) return;
			_allowCheckout = false;

			CurrentCommand = CheckoutCommand;

			// Custom fields take precedence over the checkout handoff. When upsell is enabled,
			// BeginCheckout receives ClearModalStackAndContinueBundle whether or not the upsell
			// screen appeared in this run.
			void ContinueCheckout()
			{
				if (CurrentBasket.ApplicableCustomFields().Any())
				{
					ShowViewModel<BasketCustomFieldsViewModel>();
				}
				else if (CurrentBasket.IsUpsellEnabled)
				{
					BeginCheckout(Restaurant, PresentationBundleFlagKeys.ClearModalStackAndContinueBundle);
				}
				else
				{
					BeginCheckout(Restaurant);
				}
			}

			StateManager.OptionSelectionItemsCache = null;
			StateManager.BasketChoice = null;

			try
			{
				var validationResult = await BasketService.ValidateBasket(true, true);
				IsValidatingBasket = false;

				if (!CurrentBasket.WasUpsold && CurrentBasket.IsUpsellEnabled && validationResult.UpsellGroups != null && validationResult.UpsellGroups.Any())
				{
					// The upsell groups travel to UpsellViewModel as JSON inside its navigation
					// parameters.
					var jsonUpsell = _jsonConverter.SerializeObject(validationResult.UpsellGroups);
					// Checkout continues whatever result the upsell screen returns.
					ShowSubViewModel<UpsellViewModel, bool>(new UpsellViewModel.NavigationParameters(jsonUpsell), _ => ContinueCheckout(),
						new Dictionary<string, string> { { "__START_MODAL_STACK__", "" } });
				}
				else
				{
					await BasketService.RefreshBasket();
					ContinueCheckout();
				}
			}
			finally
			{
				// Runs even when validation throws, so a failed attempt never blocks later ones.
				// The exception still reaches SafeOperation.
				_allowCheckout = true;
				IsValidatingBasket = false;
			}
		}

		/// <summary>
		/// Marks validation as started, then rejects two cases locally. One is an advance-only
		/// restaurant with no wanted time, which points CurrentCommand at SetWantedTimeCommand. The
		/// other is a null or empty product list. Each failure clears IsValidatingBasket itself. On
		/// success the flag stays set until Checkout clears it.
		/// </summary>
		private CommandValidationResult ValidateForm()
		{
			IsValidatingBasket = true;
			// True only when Advance is the single supported time mode; a restaurant with both
			// ASAP and Advance is not advance-only.
			bool advanceOrderOnly = Restaurant.SupportedTimeModes.Count == 1 && Restaurant.SupportedTimeModes.Single() == TimeMode.Advance;

			if (CurrentBasket.TimeWanted == null && advanceOrderOnly)
			{
				CurrentCommand = SetWantedTimeCommand;
				IsValidatingBasket = false;
				return CommandValidationLocalizedFailure("Basket_Validation_WantedTimeError");
			}

			// Cannot have an empty basket at checkout
			if (CurrentBasket.Products == null || !CurrentBasket.Products.Any())
			{
				CurrentCommand = CheckoutCommand;
				IsValidatingBasket = false;
				return CommandValidationLocalizedFailure("Basket_Validation_NoProductsError");
			}

			return CommandValidationResult.Success();
		}

		/// <summary>
		/// Wraps an asynchronous basket operation. Calling operation(input) starts the task before
		/// SafeOperation receives it. canExecute is fixed when the command is built, and the
		/// command is also disabled while BasketUpdateInProgress is set.
		/// </summary>
		private MvxCommand<T> CreateBasketUpdateCommand<T>(System.Func<T, Task> operation, bool canExecute = true)
		{
			return new MvxCommand<T>(async input => 
					await SafeOperation(operation(input), () => BasketUpdateInProgress),
				_ => canExecute && !BasketUpdateInProgress
			);
		}

		/// <summary>
		/// Parameterless form of the builder above, with the same capture and busy-flag rules.
		/// </summary>
		private MvxCommand CreateBasketUpdateCommand(System.Func<Task> operation, bool canExecute)
		{
			return new MvxCommand(async () =>
					await SafeOperation(operation(), () => BasketUpdateInProgress),
				() => canExecute && !BasketUpdateInProgress
			);
		}

		/// <summary>
		/// Based on the device's local clock at the moment of reading, so the value moves with
		/// time.
		/// </summary>
		public System.DateTime LocalAdvanceOrderTimeMinimum => System.DateTime.Now.ToNearestMinuteInterval(WantedTimeIntervalMinutes, RoundingMode.Up);

		/// <summary>
		/// With AdvanceOrderDays 0, the limit is 23:45 on the minimum's own date. Otherwise it is
		/// the minimum plus that many days. For example, a minimum of 10:15 with 2 days gives 10:15
		/// two days later.
		/// </summary>
		public System.DateTime LocalAdvanceOrderTimeMaximum
		{
			get
			{
				if (Restaurant.AdvanceOrderDays == 0)
					return new System.DateTime(LocalAdvanceOrderTimeMinimum.Year, LocalAdvanceOrderTimeMinimum.Month, LocalAdvanceOrderTimeMinimum.Day,
						23, 45, 00);
				return LocalAdvanceOrderTimeMinimum.AddDays(Restaurant.AdvanceOrderDays);
			}
		}

		/// <summary>
		/// Each time mode command is enabled only if the restaurant supports that mode, as read
		/// when the command is first built.
		/// </summary>
		public ICommand SetWantedAsapCommand => _setWantedAsapCommand ?? (_setWantedAsapCommand = CreateBasketUpdateCommand(() => 
			{
				CurrentCommand = SetWantedAsapCommand;
				return BasketService.SetWantedAsap();
			}, Restaurant.SupportedTimeModes.Contains(TimeMode.ASAP))
		);

		public ICommand SetWantedTimeCommand => _setWantedTimeCommand ?? (_setWantedTimeCommand = CreateBasketUpdateCommand<System.DateTime>(dateTime =>
			{
				CurrentCommand = SetWantedTimeCommand;
				return BasketService.SetWantedTime(dateTime);
			}, Restaurant.SupportedTimeModes.Contains(TimeMode.Advance))
		);

		public ICommand SetWantedManualFireCommand => _setWantedManualFireCommand ?? (_setWantedManualFireCommand = CreateBasketUpdateCommand(() =>
			{
				CurrentCommand = SetWantedManualFireCommand;
				return BasketService.SetWantedManualFire();
			}, Restaurant.SupportedTimeModes.Contains(TimeMode.ManualFire))
		);

		/// <summary>
		/// The delivery mode commands check SupportedDeliveryModes, which stays null until Init
		/// fills it.
		/// </summary>
		public ICommand SetPickupCommand => _setPickupCommand ?? (_setPickupCommand = CreateBasketUpdateCommand(() => 
			{
				CurrentCommand = SetPickupCommand;
				return BasketService.SetPickupMode();
			}, SupportedDeliveryModes.Contains(DeliveryMode.Pickup))
		);

		public ICommand SetCurbsideCommand => _setCurbsideCommand ?? (_setCurbsideCommand = CreateBasketUpdateCommand(() => 
			{
				CurrentCommand = SetCurbsideCommand;
				return BasketService.SetCurbsideMode();
			}, SupportedDeliveryModes.Contains(DeliveryMode.Curbside))
		);

		public ICommand SetDeliveryCommand
		{
			get
			{
				// Takes the chosen address as its parameter; ShowNextSubViewModel executes it
				// after an address is picked.
				return _setDeliveryCommand ?? (_setDeliveryCommand = CreateBasketUpdateCommand<DeliveryAddress>(deliveryAddress =>
					{
						CurrentCommand = SetDeliveryCommand;
						return BasketService.SetDeliveryMode(deliveryAddress);
					}, SupportedDeliveryModes.Contains(DeliveryMode.Delivery))
				);
			}
		}

		public ICommand SetDispatchCommand
		{
			get
			{
				return _setDispatchCommand ?? (_setDispatchCommand = CreateBasketUpdateCommand<DeliveryAddress>(deliveryAddress =>
					{
						CurrentCommand = SetDispatchCommand;
						return BasketService.SetDispatchMode(deliveryAddress);
					}, SupportedDeliveryModes.Contains(DeliveryMode.Dispatch))
				);
			}
		}

		public ICommand SetDriveThruCommand => _setDriveThruCommand ?? (_setDriveThruCommand = CreateBasketUpdateCommand(() => 
			{
				CurrentCommand = SetDriveThruCommand;
				return BasketService.SetDriveThruMode();
			}, SupportedDeliveryModes.Contains(DeliveryMode.DriveThru))
		);

		/// <summary>
		/// Set on every OnResume and never cleared here.
		/// </summary>
		public bool ViewModelResumed
		{
			get { return _viewModelResumed; }
			set
			{
				_viewModelResumed = value;
				RaisePropertyChanged(() => ViewModelResumed);
			}
		}

		/// <summary>
		/// The product is removed on the server first; the local list changes only in the success
		/// callback.
		/// </summary>
		public ICommand RemoveProductCommand
		{
			get
			{
				return _removeProductCommand ?? (_removeProductCommand = new MvxCommand<BasketProduct>(async basketProduct =>
				{
					OperationResult SuccessCallback()
					{
						CurrentBasket.Products.Remove(basketProduct);
						return OperationResult.NoMessage();
					}

					await SafeOperation(Task.Run(async () =>
					{
						CurrentCommand = RemoveProductCommand;
						await BasketService.RemoveBasketProduct(basketProduct.Id);
					}), () => BasketUpdateInProgress, false, null, SuccessCallback);
				}));
			}
		}

		/// <summary>
		/// Needs no service call, so it publishes the finished message itself. EditModeText is
		/// raised because it depends on IsEditing.
		/// </summary>
		public ICommand ToggleEditModeCommand
		{
			get
			{
				return _toggleEditModeCommand ?? (_toggleEditModeCommand = new MvxCommand(() =>
				{
					CurrentCommand = ToggleEditModeCommand;
					IsEditing = !IsEditing;
					RaisePropertyChanged(() => EditModeText);
					PublishCommandFinishedMessage();
				}));
			}
		}

		/// <summary>
		/// Empty whenever the basket has no products, whatever the edit state is.
		/// </summary>
		public string EditModeText => IsEditing && HasProducts ? Language.GetText("EditMode_IsEditing") : (!IsEditing && HasProducts ? Language.GetText("EditMode_NotEditing") : string.Empty);

		public string EditModeAdaText => IsEditing ? Language.GetText("Ada_EditMode_StateChange_DefaultOn") : Language.GetText("Ada_EditMode_StateChange_DefaultOff"); 
			
		public bool IsEditing
		{
			get => _isEditing;
			set => SetProperty(ref _isEditing, value);
		}

		public ICommand ListAddressesCommand
		{
			get { return _listAddressesCommand ?? (_listAddressesCommand = new MvxCommand(HandleListAddresses)); }
		}

		/// <summary>
		/// Guests go straight to adding a new address, while signed-in users pick from their saved
		/// addresses. The chosen address is forwarded to SetDeliveryCommand.
		/// </summary>
		public virtual ICommand ListDeliveryAddressesCommand
		{
			get
			{
				return _listDeliveryAddressesCommand ?? (_listDeliveryAddressesCommand = new MvxCommand(() =>
				{
					CurrentCommand = ListDeliveryAddressesCommand;
					if (CurrentUser == null)
					{
						ShowNextSubViewModel<AddNewDeliveryAddressViewModel>(new AddNewDeliveryAddressViewModel.NavigationParameters(), SetDeliveryCommand);
					}
					else
					{
						ShowNextSubViewModel<DeliveryAddressesViewModel>(new DeliveryAddressesViewModel.NavigationParameters(), SetDeliveryCommand);
					}
				}));
			}
		}

		/// <summary>
		/// Same flow as the delivery list, but the chosen address goes to SetDispatchCommand.
		/// </summary>
		public virtual ICommand ListDispatchAddressesCommand
		{
			get
			{
				return _listDispatchAddressesCommand ?? (_listDispatchAddressesCommand = new MvxCommand(() =>
				{
					CurrentCommand = ListDispatchAddressesCommand;
					if (CurrentUser == null)
					{
						ShowNextSubViewModel<AddNewDeliveryAddressViewModel>(new AddNewDeliveryAddressViewModel.NavigationParameters(), SetDispatchCommand);
					}
					else
					{
						ShowNextSubViewModel<DeliveryAddressesViewModel>(new DeliveryAddressesViewModel.NavigationParameters(), SetDispatchCommand);
					}
				}));
			}
		}

		/// <summary>
		/// Lets the user pick another restaurant and moves the basket there. A null pick skips the
		/// transfer, so the null result gives no message. When every item moves, the navigation
		/// stack is cleared and a fresh basket screen is shown. Otherwise an info message lists the
		/// items left behind before that same reset.
		/// </summary>
		public ICommand TransferCommand
		{
			get
			{
				return _transferCommand ?? (_transferCommand = new MvxCommand(() =>
				{
					CurrentCommand = TransferCommand;

					if (!Restaurant.SupportsBasketTransfers)
					{
						// An unsupported transfer ends the command with a GeneralError result and
						// opens no picker.
						PublishCommandFinishedMessage(GeneralError);
					}
					else
					{
						ShowSubViewModel<GetLocationResultViewModel, AppCore.ViewModels.Adapters.BindableRestaurant>(new GetLocationResultViewModel.NavigationParameters(), async restaurant =>
						{
							BasketTransferResult transferResult = null;

							OperationResult SuccessCallback()
							{
								if (transferResult == null)
								{
									return OperationResult.NoMessage();
								}
								
								if (transferResult.ItemsNotTransferred.IsNullOrEmpty())
								{
									ClearStackAndShowViewModel(typeof(BasketViewModel));
									return OperationResult.NoMessage();
								}
								
								var items = transferResult.ItemsNotTransferred;

								// One leftover item selects the singular text; two or more select
								// the plural text.
								var textId = items.Count == 1 ? "Basket_SingleItemNotTransferred" : "Basket_MultipleItemsNotTransferred";
								var message = Language.GetText(textId);
								var separator = Language.GetText("Basket_ItemsNotTransferredSeparator");

								// Humanize joins the item list using the localized separator, and
								// the result fills the message's format placeholder.
								return OperationResult.ShowInfo(string.Format(message, items.Humanize(separator)),
									() => ClearStackAndShowViewModel(typeof(BasketViewModel)));
							}

							await SafeOperation(Task.Run(async () =>
								{
									if (restaurant == null)
										return;

									transferResult = await BasketService.Transfer(restaurant.Id);
								}), () => BasketUpdateInProgress, false, BasketTransferErrorHandler, SuccessCallback, null, true
							);

						});
					}
				}));
			}
		}

		/// <summary>
		/// Handles only MellaniaApiException, reporting it with GeneralError and returning true.
		/// Any other exception returns false and is left to SafeOperation's own handling.
		/// </summary>
		private bool BasketTransferErrorHandler(System.Exception exception)
		{
			if (!(exception is MellaniaApiException))
				return false;

			ReportError(exception, false, true, GeneralError);
			return true;
		}

		/// <summary>
		/// Shows a single-button explanation of manual fire. The dialog's result is ignored, and
		/// the command finishes once the dialog closes.
		/// </summary>
		public ICommand ManualFireTutorialCommand
		{
			get
			{
				return _manualFireTutorialCommand ?? (_manualFireTutorialCommand = new MvxCommand(async () =>
				{
					CurrentCommand = ManualFireTutorialCommand;

					var parameters = new DialogParameters
					{
						Title = Restaurant.GetAboutManualFire(Language),
						Message = Language.GetText("ManualFire_Tutorial"),
						PositiveButton = Language.GetText("Basket_DialogOkPrompt")
					};

					await InputService.GetChoiceAsync(parameters);
					PublishCommandFinishedMessage();
				}));
			}
		}

		/// <summary>
		/// Clears the token after unsubscribing, so a second dispose does nothing.
		/// </summary>
		protected override void OnDispose()
		{
			if (_basketToken != null)
			{
				Messenger?.Unsubscribe<BasketChangedMessage>(_basketToken);
				_basketToken = null;
			}

			base.OnDispose();
		}

		/// <summary>
		/// Opens an address picker that returns a DeliveryAddress. A null result, meaning no
		/// address was chosen, leaves the basket unchanged. Otherwise the given command is executed
		/// with that address.
		/// </summary>
		private void ShowNextSubViewModel<T>(SubViewModelParametersBase param, ICommand command)
			where T : ViewModelBase, IReturn<DeliveryAddress>
		{
			ShowSubViewModel<T, DeliveryAddress>(param, deliveryAddress =>
			{
				if (deliveryAddress == null)
					return;

				command.Execute(deliveryAddress);
			});
		}

		/// <summary>
		/// Publishes the finished message on both paths, so the calling command completes even when
		/// no dialog is shown.
		/// </summary>
		private async Task DisplayInfoAsync(string title, string message, System.Func<bool> canShowInfo)
		{
			if (!canShowInfo())
			{
				PublishCommandFinishedMessage();
				return;
			}

			var dialogParameters = new DialogParameters
				{ Title = title, Message = message, PositiveButton = Language.GetText("Button_Ok") };

			await _inputService.GetChoiceAsync(dialogParameters);
			PublishCommandFinishedMessage();
		}

		/// <summary>
		/// Maps each busy flag to its own loading message.
		/// </summary>
		public override LoadingIndicatorBindings GetLoadingIndicatorBindings()
		{
			var bindings = new LoadingIndicatorBindings();

			// The view models are cast to BasketViewModel because the bindings are built against
			// the base type.
			bindings.Add(vm => ((BasketViewModel)vm).BasketUpdateInProgress, Language.GetText("Basket_Update_Loading"));
			bindings.Add(vm => ((BasketViewModel)vm).IsValidatingBasket, Language.GetText("Basket_Validate_Loading"));

			return bindings;
		}

		public override void OnResume()
		{
			base.OnResume();
			// Raised after the base resume logic so that bound views can react to the return.
			ViewModelResumed = true;
		}
	}
}
