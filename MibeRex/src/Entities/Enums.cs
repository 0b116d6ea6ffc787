using System;
using System.ComponentModel.DataAnnotations;

namespace MibeRex.Entities
{
	/// <summary>
	/// The current status of an order
	/// </summary>
	public enum OrderState
	{
		/// <summary>
		/// Being ordered, but not sent to the POS system yet
		/// </summary>
		InProgress = 0,

		/// <summary>
		/// The order has been cancelled
		/// </summary>
		Canceled = 1,

		/// <summary>
		/// Order has been sent to the POS system, but not yet confirmed
		/// </summary>
		Transmitting = 2,

		/// <summary>
		/// Accepted by mellania as valid and staged on POS awaiting fire-command
		/// </summary>
		PendingManualFire = 3,

		/// <summary>
		/// Order has been sent and confirmed by the restaurant
		/// </summary>
		Completed = 4
	}

	/// <summary>
	/// How does the user wish to fulfil their order
	/// </summary>
	public enum OrderMode
	{
		/// <summary>
		/// The user wants to order food for pickup or delivery
		/// </summary>
		OrderAhead = 0,

		/// <summary>
		/// The user is already at the restaurant, they simply want to use the app to pay
		/// </summary>
		ScanAndPay = 1
	}

	/// <summary>
	/// External login providers supported by mellania
	/// </summary>
	public enum ExternalLoginProvider
	{
		/// <summary>
		/// Sign in with Apple
		/// </summary>
		Apple = 0,

		/// <summary>
		/// Facebook external authentication
		/// </summary>
		Facebook = 1,

		/// <summary>
		/// Google external authentication
		/// </summary>
		Google = 2,

		/// <summary>
		/// LevelUp external authentication
		/// </summary>
		LevelUp = 3,

		/// <summary>
		/// Punchh external authentication
		/// </summary>
		Punchh = 4,

		/// <summary>
		/// Paytronix external authentication
		/// </summary>
		Paytronix = 5,

		/// <summary>
		/// GalneNo external authentication
		/// </summary>
		[Display(Description = "galneno")]
		GalneNo = 6,

		/// <summary>
		/// Fishbowl (ixnoza) external authentication
		/// </summary>
		FishbowlIxnoZa = 7,

		/// <summary>
		/// Fishbowl (pritetia) external authentication
		/// </summary>
		[Display(Description = "fishbowl-pritetia")]
		FishbowlPritetia = 8,

		/// <summary>
		/// MelnoRo external authentication
		/// </summary>
		MelnoRo = 9,

		/// <summary>
		/// Fishbowl (lordatix) external authentication
		/// </summary>
		[Display(Description = "fishbowl-lordatix")]
		FishbowlLORDATIX = 10,

		/// <summary>
        /// PrideNex external authentication
		/// </summary>
		[Display(Description = "sessionm-pridenex")]
		SessionMPrideNex = 11,

		/// <summary>
		/// Spendgo external authentication
		/// </summary>
		Spendgo = 12,

		/// <summary>
		/// Fishbowl (brirefen) external authentication
		/// </summary>
		[Display(Description = "fishbowl-brirefen")]
		FishbowlBrirefen = 13
    }

	/// <summary>
	/// Category of a feedback comment/rating
	/// </summary>
	public enum FeedbackCategory
	{
		/// <summary>
		/// A compliment
		/// </summary>
		Compliment = 0,
		/// <summary>
		/// An issue, such as One of your items was missing or Your courier was rude
		/// </summary>
		Issue = 1,
		/// <summary>
		/// A question, such as Why wasn't this discount applied when it should have been?
		/// </summary>
		Question = 2,
		/// <summary>
		/// A suggestion for improvements, such as We are vegan and could do with more vegan options on your take-out menu
		/// </summary>
		Suggestion = 3
	}

	/// <summary>
	/// The target of the feedback comment/rating
	/// </summary>
	public enum FeedbackTarget
	{
		/// <summary>
		/// About the food
		/// </summary>
		Food = 0,
		/// <summary>
		/// About the service
		/// </summary>
		Service = 1,
		/// <summary>
		/// About the app
		/// </summary>
		App = 2,
		/// <summary>
		/// About something else (such as a suggestion for a new feature)
		/// </summary>
		Other = 3
	}

	/// <summary>
	/// Arrival state of a customer for an order
	/// </summary>
	public enum ArrivalStatus
	{
		/// <summary>
		/// Unlike ArrivalNotificationStatus, this enum starts with Pending, so the same name has a
		/// different number in each.
		/// </summary>
		Pending = 0,
		OrderPlaced = 1,
		Arrived = 2,
		PickedUp = 3
	}

	/// <summary>
	/// The kind of a billing scheme
	/// </summary>
	public enum BillingSchemeType
	{
		PayInStore = 0,
		CreditCard = 1,
		GiftCard = 2,
		External = 3
	}

	/// <summary>
	/// The kind of a restaurant calendar
	/// </summary>
	public enum CalendarType
	{
		/// <summary>
		/// Unknown gives TolerantEnumConverter a fallback for unrecognised calendar kinds.
		/// </summary>
		Unknown = 0,
		Business = 1,
		Delivery = 2,
		CurbsidePickup = 3,
		DriveThru = 4,
		DineIn = 5
	}

	/// <summary>
	/// The orders a custom field applies to
	/// </summary>
	public enum CustomFieldScope
	{
		AllOrders = 0,
		DeliveryOrdersOnly = 1,
		CashOrdersOnly = 2,
		CurbsidePickupOrdersOnly = 3,
		DriveThruOnly = 4,
		DineInOrdersOnly = 5
	}

	/// <summary>
	/// How an order is handed over to the customer
	/// </summary>
	[Flags]
	public enum DeliveryMode
	{
		/// <summary>
		/// Values are single bits so modes can be combined; None is 0, the empty set.
		/// </summary>
		Pickup = 1,
		Delivery = 2,
		Curbside = 4,
		Dispatch = 8,
		DriveThru = 16,
		DineIn = 32,
		/// <summary>
		/// Equals Delivery | Dispatch (2 + 8), so HasFlag(MultiDelivery) is true only when both
		/// bits are set.
		/// </summary>
		MultiDelivery = 10,
		None = 0
	}

	/// <summary>
	/// The current status of a delivery
	/// </summary>
	public enum DeliveryState
	{
		Pending = 0,
		PickupInProgress = 1,
		DeliveryInProgress = 2,
		Delivered = 3,
		Canceled = 4
	}

	/// <summary>
	/// The result of a manual fire request
	/// </summary>
	public enum ManualFireStatus
	{
		Fired = 0,
		Cancelled = 1,
		Error = 2,
		AlreadyFired = 3
	}

	/// <summary>
	/// When the order is wanted
	/// </summary>
	public enum TimeMode
	{
		/// <summary>
		/// ASAP is also what TimeModeConverter returns for any unrecognised text.
		/// </summary>
		ASAP = 0,
		Advance = 1,
		ManualFire = 2
	}

	/// <summary>
	/// Severity of a validation message
	/// </summary>
	public enum ValidationCategory
	{
		/// <summary>
		/// Unknown exists so TolerantEnumConverter has a fallback for unrecognised severities.
		/// </summary>
		Unknown = 0,
		Error = 1,
		Warning = 2
	}
}
