/*
 * Keeps the app's single current basket in the state manager and changes it only through the
 * remote client, storing the basket each call returns. Most mutating methods replace CurrentBasket
 * with the reply and then run ProcessBasketWarnings. That method publishes the joined warning text
 * through the messenger and holds a static semaphore until the message's callback releases it.
 * Creating a basket with handoff reads the stored handoff selection and applies a delivery mode
 * and then a time mode through the same public setters. Most methods read CurrentBasket.Id without
 * a null check, so a basket must already exist; apart from the Create methods, only adding a
 * product, scanning a code and applying an offer create one.
 */
using AppCore.Data.Entities;
using AppCore.Data.Exceptions;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Messaging.Messages;
using MibeRex;
using MibeRex.Entities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppCore.ViewModels.Adapters;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;

// ReSharper disable SuggestBaseTypeForParameter
namespace AppCore.Services
{
	/// <summary>
	/// Holds no basket of its own: CurrentBasket reads through to the state manager, so every
	/// instance built with the same manager sees and replaces the same basket.
	/// </summary>
	public class BasketService : IBasketService
	{
		private readonly IMellaniaClient _client;
        private readonly IStateManager _stateManager;
		private readonly IMvxMessenger _messenger;
		private readonly ILogger _logger;

		public Basket CurrentBasket
		{
			get
			{
                return _stateManager.CurrentBasket;
			}
		}

		/// <summary>
		/// Static with a count of one, so every BasketService instance shares it and at most one
		/// warning message is outstanding at a time. A later warning waits until the earlier
		/// message's release callback runs.
		/// </summary>
		private static SemaphoreSlim _warningSemaphore = new SemaphoreSlim(1, 1);
		public SemaphoreSlim WarningSemaphore
		{
			get { return _warningSemaphore; }
		}

		public BasketService(IMellaniaClient client, IStateManager stateManager, IMvxMessenger messenger, ILogger logger)
		{
			_client = client;
            _stateManager = stateManager;
			_messenger = messenger;
			_logger = logger;
		}

		/// <summary>
		/// Guests pass a null auth token. Clearing BasketTransfered marks the new basket as not
		/// transferred; Transfer is the only method here that sets it to true.
		/// </summary>
		public async Task CreateBasket(long restaurantId, OrderMode mode)
		{
            var authToken = _stateManager.IsUserLoggedIn ? _stateManager.CurrentUser.AuthToken : null;

			_stateManager.CurrentBasket = await _client.CreateBasketAsync(restaurantId, authToken, mode);
			_stateManager.BasketTransfered = false;
		}

		/// <summary>
		/// Order matters: the basket must exist before the handoff setters read CurrentBasket.Id,
		/// and delivery mode is applied before time mode. Each setter runs ProcessBasketWarnings,
		/// so warnings can be published after either step. A missing address or wanted time is only
		/// logged, leaving that part unset without failing the call.
		/// </summary>
		public async Task CreateBasketWithHandOff(long restaurantId, OrderMode mode)
		{
			await CreateBasket(restaurantId, mode);

			var handoffSelections = _stateManager.CurrentHandoffSelection;
			await SetBasketDeliveryMode(handoffSelections, restaurantId);
			await SetBasketTimeMode(handoffSelections);
		}

		/// <summary>
		/// Requires a logged-in user because the user's auth token is sent; the check throws before
		/// any client call is made.
		/// </summary>
		public async Task CreateBasketFromOrder(string orderId)
		{
            if (!_stateManager.IsUserLoggedIn)
				throw new Exception("Cannot re-order a past order without being logged in");

			_stateManager.CurrentBasket = await _client.CreateBasketFromOrderAsync(orderId, _stateManager.CurrentUser.AuthToken);
			_stateManager.BasketTransfered = false;

			await ProcessBasketWarnings();
		}

		/// <summary>
		/// Same login rule as CreateBasketFromOrder. Here the client call takes the token before
		/// the fave Id.
		/// </summary>
		public async Task CreateBasketFromFave(long faveId)
		{
            if (!_stateManager.IsUserLoggedIn)
				throw new Exception("Cannot order from a fave without being logged in");

			_stateManager.CurrentBasket = await _client.CreateBasketFromFaveAsync(_stateManager.CurrentUser.AuthToken, faveId);
			_stateManager.BasketTransfered = false;

			await ProcessBasketWarnings();
		}

		/// <summary>
		/// Stores whatever basket the client returns for the order; no login check or auth token is
		/// used here.
		/// </summary>
		public async Task EditOrder(string orderId)
		{
			_stateManager.CurrentBasket = await _client.EditOrderAsync(orderId);

			await ProcessBasketWarnings();
		}

		/// <summary>
		/// If no basket exists, one is created in OrderAhead mode with the stored handoff selection
		/// before the product is added. Options become an Id-to-quantity map; a null list sends
		/// null, and duplicate option Ids make ToDictionary throw. ConfigureAwait(false) lets the
		/// rest of the method continue off the captured context.
		/// </summary>
		public async Task AddProductToBasket(long restaurantId, long productId, int quantity, IList<OptionSelectionItem> options = null, string specialInstructions = null, IList<CustomFieldValue> customFields = null, string recipientName = null)
		{
			if (_stateManager.CurrentBasket == null)
			{
				await CreateBasketWithHandOff(restaurantId, OrderMode.OrderAhead).ConfigureAwait(false);
			}

			Dictionary<long, int> optionQuantityPairs = options?.ToDictionary(k => k.Id, v => v.Quantity);

			var batchResult = await _client.AddProductBatchAsync(_stateManager.CurrentBasket.Id, productId, quantity,
                optionQuantityPairs,
				specialInstructions,
				ProcessCustomFields(customFields),
				recipientName
				).ConfigureAwait(false);

			ProcessBasketBatch(batchResult);

			await ProcessBasketWarnings();
		}

		/// <summary>
		/// A quantity of 0 removes the line instead of updating it. Any other quantity, negative
		/// included, goes to the update call. Options are converted without a null check, so
		/// callers pass a list, empty for no options.
		/// </summary>
		public async Task UpdateBasketProduct(long basketProductId, long productId, int quantity, IList<OptionSelectionItem> options, string specialInstructions, IList<CustomFieldValue> customFields = null, string recipientName = null)
		{
			if (quantity == 0)
			{
				await RemoveBasketProduct(basketProductId).ConfigureAwait(false);
			}
			else
			{
				var batchResult = await _client.UpdateProductBatchAsync(basketProductId, _stateManager.CurrentBasket.Id, productId, quantity, options.ToDictionary(k => k.Id, v => v.Quantity), specialInstructions, ProcessCustomFields(customFields), recipientName).ConfigureAwait(false);

				ProcessBasketBatch(batchResult);

				await ProcessBasketWarnings();
			}
		}

		/// <summary>
		/// Only the first error's message reaches the user. When any error exists, the stored
		/// basket is left as it was; otherwise the batch's basket replaces it.
		/// </summary>
		private void ProcessBasketBatch(BasketProductBatch batchResult)
		{
			if (batchResult.Errors.Any())
				throw new UserFacingException(batchResult.Errors[0].Message);

			_stateManager.CurrentBasket = batchResult.Basket;
		}

		private async Task ProcessBasketWarnings()
		{
			// Returns before touching the semaphore when there are no Warning messages, so
			// calls without item warnings never wait on a pending warning.
			if (_stateManager.CurrentBasket.ValidationMessages == null || !_stateManager.CurrentBasket.ValidationMessages.Any(vm => vm.Category == ValidationCategory.Warning))
				return;

			// Joins only the Warning messages, with a blank line between each. For example, two
			// warnings become "A\n\nB".
			var message = string.Join("\n\n", (_stateManager.CurrentBasket.ValidationMessages
					.Where(vm => vm.Category == ValidationCategory.Warning)
                    .Select(vm => vm.Message)).ToArray());

			// The message text is built before the wait, so it reflects the basket at that moment
			// even if publishing is delayed. The semaphore is released only when the message's
			// callback runs, so until a subscriber invokes it every later warning call keeps
			// waiting here.
			await WarningSemaphore.WaitAsync();
			_messenger.Publish(new BasketValidationWarningMessage(this, message, () => WarningSemaphore.Release()));
		}

		/// <summary>
		/// Removes by basket product Id within the current basket. UpdateBasketProduct also routes
		/// here when the quantity is 0.
		/// </summary>
		public async Task RemoveBasketProduct(long basketProductId)
		{
			_stateManager.CurrentBasket = await _client.RemoveProductAsync(basketProductId, _stateManager.CurrentBasket.Id);

			await ProcessBasketWarnings();
		}

		/// <summary>
		/// Blank or whitespace codes throw before any basket is created. A missing basket is
		/// created in ScanAndPay mode, and the code is then sent as an external reference.
		/// </summary>
		public async Task AddScannedProductToBasket(string code, long restaurantId)
		{
			if (string.IsNullOrWhiteSpace(code))
				throw new Exception("This is not a valid code");

			if (_stateManager.CurrentBasket == null)
				await CreateBasketWithHandOff(restaurantId, OrderMode.ScanAndPay);

			_stateManager.CurrentBasket = await _client.AddProductByExternalReferenceAsync(_stateManager.CurrentBasket.Id, code);

			await ProcessBasketWarnings();
		}

		public async Task SetTip(decimal amount)
		{
			_stateManager.CurrentBasket = await _client.SetTipAsync(_stateManager.CurrentBasket.Id, amount);

			await ProcessBasketWarnings();
		}
		
		/// <summary>
		/// Throws before any client call if the basket already has applied rewards, so this method
		/// applies a coupon only to a basket without them.
		/// </summary>
		public async Task ApplyCoupon(string couponCode)
		{
			if (!_stateManager.CurrentBasket.AppliedRewards.IsNullOrEmpty())
			{
				throw new Exception("Coupon could not be applied.");
			}

			_stateManager.CurrentBasket = await _client.ApplyCouponAsync(_stateManager.CurrentBasket.Id, couponCode);

			await ProcessBasketWarnings();
		}

		public async Task RemoveCoupon()
		{
			_stateManager.CurrentBasket = await _client.RemoveCouponAsync(_stateManager.CurrentBasket.Id);

			await ProcessBasketWarnings();
		}

		/// <summary>
		/// Builds a separate basket from the order and saves it as a fave. CurrentBasket and
		/// BasketTransfered are left untouched, and both client calls need the logged-in user's
		/// token.
		/// </summary>
		public async Task<Fave> SaveOrderAsFavorite(string orderId, string name)
		{
			if (!_stateManager.IsUserLoggedIn)
				throw new Exception("Cannot save a fave without being logged in");

			var faveBasket = await _client.CreateBasketFromOrderAsync(orderId, _stateManager.CurrentUser.AuthToken, true);
			return await _client.CreateFaveFromBasketAsync(_stateManager.CurrentUser.AuthToken, faveBasket.Id, name);
		}

		/// <summary>
		/// With no basket, the null-conditional passes a null basket Id instead of throwing here.
		/// </summary>
		public IOrderSubmissionBuilder BuildOrderSubmission()
		{
			return _client.BuildOrderSubmission(_stateManager.CurrentBasket?.Id);
		}

		/// <summary>
		/// The billing and card queries read the current basket's Id and return the client's result
		/// without changing the stored basket or processing warnings. CheckCardPinRequired is the
		/// only one that needs no basket.
		/// </summary>
		public async Task<IList<BillingScheme>> GetBillingSchemes()
		{
			return (await _client.GetBillingSchemesAsync(_stateManager.CurrentBasket.Id)).ToList();
		}

		public async Task<BillingScheme> GetBillingScheme(long id)
		{
			return await _client.GetBillingSchemeAsync(_stateManager.CurrentBasket.Id, id);
		}
		
		public async Task<BillingBalance> GetCardBalance(long id, string cardNumber, string pin = null)
		{
			return await _client.GetCardBalanceAsync(_stateManager.CurrentBasket.Id, id, cardNumber, pin);
		}

		public async Task<BinValidation> CheckCardPinRequired(long billingSchemeId, string cardNumber)
		{
			return await _client.CheckCardPinRequiredAsync(billingSchemeId, cardNumber);
		}

		/// <summary>
		/// Sends the wanted time as the given local DateTime; no time zone conversion happens here.
		/// </summary>
		public async Task SetWantedTime(DateTime localWantedTime)
		{
			_stateManager.CurrentBasket = await _client.SetWantedTimeAsync(_stateManager.CurrentBasket.Id, localWantedTime);
			await ProcessBasketWarnings();
		}

		public async Task SetWantedAsap()
		{
			_stateManager.CurrentBasket = await _client.SetWantedAsapAsync(_stateManager.CurrentBasket.Id);
			await ProcessBasketWarnings();
		}

		public async Task SetWantedManualFire()
		{
			_stateManager.CurrentBasket = await _client.SetWantedManualFireAsync(_stateManager.CurrentBasket.Id);
			await ProcessBasketWarnings();
		}

		/// <summary>
		/// These mode setters are public and are also called from SetBasketDeliveryMode during
		/// basket creation.
		/// </summary>
		public async Task SetPickupMode()
		{
			_stateManager.CurrentBasket = await _client.SetPickupAsync(CurrentBasket.Id);
			await ProcessBasketWarnings();
		}

		public async Task SetCurbsideMode()
		{
			_stateManager.CurrentBasket = await _client.SetCurbsideAsync(CurrentBasket.Id);
			await ProcessBasketWarnings();
		}

		public async Task SetDriveThruMode()
		{
			_stateManager.CurrentBasket = await _client.SetDriveThruAsync(CurrentBasket.Id);
			await ProcessBasketWarnings();
		}

		public async Task SetDineInMode()
		{
			_stateManager.CurrentBasket = await _client.SetDineInAsync(CurrentBasket.Id);
			await ProcessBasketWarnings();
		}

		/// <summary>
		/// A nonzero address Id selects the call for an existing address, and an Id of 0 sends the
		/// address as a new one. For example, an address with Id 42 goes to
		/// SetExistingDeliveryAddressAsync.
		/// </summary>
		public async Task SetDeliveryMode(DeliveryAddress deliveryAddress)
		{
			if (deliveryAddress.Id != 0)
				_stateManager.CurrentBasket = await _client.SetExistingDeliveryAddressAsync(CurrentBasket.Id, deliveryAddress);
			else
				_stateManager.CurrentBasket = await _client.SetDeliveryAddressAsync(CurrentBasket.Id, deliveryAddress);

			await ProcessBasketWarnings();
		}

		/// <summary>
		/// Same Id rule as SetDeliveryMode, using the dispatch calls instead.
		/// </summary>
		public async Task SetDispatchMode(DeliveryAddress deliveryAddress)
		{
			if (deliveryAddress.Id != 0)
				_stateManager.CurrentBasket = await _client.SetExistingDispatchAddressAsync(CurrentBasket.Id, deliveryAddress);
			else
				_stateManager.CurrentBasket = await _client.SetDispatchAddressAsync(CurrentBasket.Id, deliveryAddress);

			await ProcessBasketWarnings();
		}

		public async Task SetCustomField(long customFieldId, string customFieldValue)
		{
			_stateManager.CurrentBasket = await _client.SetCustomFieldAsync(CurrentBasket.Id, customFieldId, customFieldValue);

			await ProcessBasketWarnings();
		}

		public async Task RemoveCustomField(long customFieldId)
		{
			_stateManager.CurrentBasket = await _client.RemoveCustomFieldAsync(CurrentBasket.Id, customFieldId);

			await ProcessBasketWarnings();
		}

		/// <summary>
		/// Only drops the stored reference and makes no client call, so the next product add, scan
		/// or offer creates a fresh basket.
		/// </summary>
		public void CloseBasket()
		{
			_stateManager.CurrentBasket = null;
		}

		/// <summary>
		/// Not async, so the missing-basket exception is thrown synchronously to the caller instead
		/// of inside the returned Task. No warnings are processed after validation.
		/// </summary>
		public Task<BasketValidation> ValidateBasket(bool validateWithPos = true, bool checkUpsell = true)
		{
			if (_stateManager.CurrentBasket == null)
				throw new Exception("There is no open basket");

            return _client.ValidateBasketAsync(CurrentBasket.Id, validateWithPos, checkUpsell);
		}

		/// <summary>
		/// Fetches the basket by its current Id and stores the reply. RemoveAllRewards uses this to
		/// resync after unapplying.
		/// </summary>
		public async Task RefreshBasket()
		{
			_stateManager.CurrentBasket = await _client.GetBasketAsync(_stateManager.CurrentBasket.Id);

			await ProcessBasketWarnings();
		}

		/// <summary>
		/// A null reply from the client stays null; otherwise the sequence is copied into a list.
		/// These loyalty calls read CurrentUser without a login check, so they expect a user to be
		/// logged in.
		/// </summary>
		public async Task<IList<LoyaltyScheme>> GetLoyaltySchemes()
		{
			var schemes = await _client.GetLoyaltySchemes(CurrentBasket.Id, _stateManager.CurrentUser.AuthToken);
			return schemes?.ToList();
		}

		public async Task<IList<LoyaltyScheme>> CreateLoyaltyMembership(long schemeId, string membershipNumber)
		{
			var schemes = await _client.CreateLoyaltyMembership(CurrentBasket.Id, membershipNumber, schemeId, _stateManager.CurrentUser.AuthToken);
			return schemes?.ToList();
		}

		public async Task<IList<LoyaltyReward>> GetQualifyingLoyaltyRewards(long membershipId)
		{
			var rewards = await _client.GetQualifyingRewards(_stateManager.CurrentBasket.Id, _stateManager.CurrentUser.AuthToken, membershipId);
			return rewards?.ToList();
		}

		public async Task<IList<LoyaltyReward>> GetAppliedLoyaltyRewards(long membershipId)
		{
			var rewards = await _client.GetAppliedRewards(CurrentBasket.Id, membershipId);
			return rewards?.ToList();
		}

		/// <summary>
		/// One unapply is started per Id, all against the same basket Id, and they run together.
		/// The applies then go in a single call using the refreshed basket's Id. Both lists must be
		/// non-null, and warnings are processed even when both are empty.
		/// </summary>
		public async Task ModifyRewards(long membershipId, List<string> rewardsToApply, List<long> rewardsToUnapply)
		{
			// Unapply any deselected rewards first (separate async call)
			var rewardsUnapplyTask = new List<Task<Basket>>();
			foreach (var rewardId in rewardsToUnapply)
			{
				rewardsUnapplyTask.Add(_client.UnApplyReward(_stateManager.CurrentBasket.Id, rewardId));
			}

			if (rewardsUnapplyTask.Any())
			{
				// Each reply may predate the other unapplies, so once all have finished the basket
				// is fetched again.
				var results = await Task.WhenAll(rewardsUnapplyTask);

				if (results.Any())
					_stateManager.CurrentBasket = await _client.GetBasketAsync(results.Last().Id);
			}

			// Apply all rewards (async)
			if (rewardsToApply.Any())
				_stateManager.CurrentBasket = await _client.ApplyRewards(_stateManager.CurrentBasket.Id, membershipId, rewardsToApply);

			await ProcessBasketWarnings();
		}

		/// <summary>
		/// Like AddProductToBasket, creates an OrderAhead basket with handoff when none exists. It
		/// then applies the single offer reference under the offer's own membership Id.
		/// </summary>
		public async Task ApplyOffer(LoyaltyReward offer, long restaurantId)
		{
			if (_stateManager.CurrentBasket == null)
			{
				await CreateBasketWithHandOff(restaurantId, OrderMode.OrderAhead).ConfigureAwait(false);
			}

			_stateManager.CurrentBasket = await _client.ApplyRewards(_stateManager.CurrentBasket.Id, offer.MembershipId, new List<string> { offer.Reference } ).ConfigureAwait(false);
			await ProcessBasketWarnings();
		}

		public async Task RemoveAllRewards()
		{
			var allRewards = _stateManager.CurrentBasket.AppliedRewards;
			if (allRewards.IsNullOrEmpty())
				return;

			// Unapply all rewards (async)
			var rewardUnapplyTask = new List<Task<Basket>>();
			foreach (var reward in allRewards)
			{
				// A null RewardId becomes 0 through GetValueOrDefault.
				rewardUnapplyTask.Add(_client.UnApplyReward(_stateManager.CurrentBasket.Id, reward.RewardId.GetValueOrDefault()));
			}

			if (rewardUnapplyTask.Any())
			{
				var result = await Task.WhenAll(rewardUnapplyTask);

				// Warnings are processed only after something was unapplied. The empty case
				// returns earlier without them. As above, the basket is fetched again once every
				// unapply has finished.
				if (result.Any())
				{
					await RefreshBasket();
				}
			}
		}

		/// <summary>
		/// A null or empty list returns with no client call and no warning check. Otherwise each
		/// item is sent as its Id and quantity.
		/// </summary>
		public async Task AddUpsells(IList<BindableUpsellItem> items)
		{
			if (items.IsNullOrEmpty())
				return;

			_stateManager.CurrentBasket = await _client.AddUpsellItemsAsync(_stateManager.CurrentBasket.Id, items.Select(item => new BasketUpsellItem(item.Id, item.Quantity)).ToList());

			await ProcessBasketWarnings();
		}

		/// <summary>
		/// Stores the transferred basket and sets BasketTransfered before processing warnings, then
		/// returns the full result to the caller.
		/// </summary>
		public async Task<BasketTransferResult> Transfer(long toVendorId)
		{
			var transferResult = await _client.Transfer(_stateManager.CurrentBasket.Id, toVendorId);
            _stateManager.CurrentBasket = transferResult.Basket;
			_stateManager.BasketTransfered = true;
			
			await ProcessBasketWarnings();

			return transferResult;
		}

		/// <summary>
		/// Groups values by their OptionId, keeping input order within each group. For example,
		/// fields (option 5, field 1), (option 5, field 2) and (option 7, field 3) become {5: [1,
		/// 2], 7: [3]}. A null or empty list yields null, not an empty map.
		/// </summary>
		private static IDictionary<long, IList<BasketChoiceCustomField>> ProcessCustomFields(IList<CustomFieldValue> customFields)
		{
			if (customFields.IsNullOrEmpty())
				return null;

			var basketChoiceCustomFields = new Dictionary<long, IList<BasketChoiceCustomField>>();

			foreach (var customField in customFields)
			{
				if (!basketChoiceCustomFields.ContainsKey(customField.OptionId))
					basketChoiceCustomFields[customField.OptionId] = new List<BasketChoiceCustomField>();

				basketChoiceCustomFields[customField.OptionId].Add(new BasketChoiceCustomField { FieldId = customField.Id, Value = customField.Value });
			}

			return basketChoiceCustomFields;
		}

		/// <summary>
		/// A mode that InMultiDelivery accepts, given with no address, is logged and skipped, so no
		/// delivery mode is set on the basket.
		/// </summary>
		private async Task SetBasketDeliveryMode(HandoffDetails handoffDetails, long restaurantId)
		{
			var mode = handoffDetails.DeliveryMode;
			var customData = new Dictionary<string, string> { { "Delivery Mode", mode.ToString() } };

			if (mode.InMultiDelivery() && handoffDetails.Address == null)
			{
				_logger.Error(new InvalidDataException("Unable to set delivery mode: No address specified"), customData);
				return;
			}

			if (mode == DeliveryMode.MultiDelivery)
			{
				// The search service is resolved from the container at call time, not passed
				// through the constructor.
				var restaurant = await Mvx.Resolve<ISearchService>().GetRestaurant(restaurantId);
				// MultiDelivery is resolved to the restaurant's first supported mode that
				// InMultiDelivery accepts. First throws if the restaurant has none.
				mode = restaurant.GetSupportedDeliveryModes().Where(m => m.InMultiDelivery()).ToList().First();
			}

			// Any mode without a case is logged with its name and leaves the basket unchanged.
			switch (mode)
			{
				case DeliveryMode.Curbside:
					await SetCurbsideMode();
					break;
				case DeliveryMode.Delivery:
					await SetDeliveryMode(handoffDetails.Address);
					break;
				case DeliveryMode.Dispatch:
					await SetDispatchMode(handoffDetails.Address);
					break;
				case DeliveryMode.DriveThru:
					await SetDriveThruMode();
					break;
				case DeliveryMode.Pickup:
					await SetPickupMode();
					break;
				case DeliveryMode.DineIn:
					await SetDineInMode();
					break;
				default:
					_logger.Error(new InvalidDataException("Unexpected delivery mode"), customData);
					break;
			}
		}

		/// <summary>
		/// Advance needs TimeWanted; without it the error is logged and no time is set. Unknown
		/// time modes are logged with their name.
		/// </summary>
		private async Task SetBasketTimeMode(HandoffDetails handoffDetails)
		{
			switch (handoffDetails.TimeMode)
			{
				case TimeMode.Advance:
					if (!handoffDetails.TimeWanted.HasValue)
					{
						_logger.Error(new InvalidDataException("Unable to set advance time mode: No time value set"), null);
						return;
					}

					await SetWantedTime(handoffDetails.TimeWanted.Value);
					break;
				case TimeMode.ASAP:
					await SetWantedAsap();
					break;
				case TimeMode.ManualFire:
					await SetWantedManualFire();
					break;
				default:
					var customData = new Dictionary<string, string> { { "Time Mode", handoffDetails.TimeMode.ToString() } };
					_logger.Error(new InvalidDataException("Unexpected time mode"), customData);
					break;
			}
		}
	}
}
