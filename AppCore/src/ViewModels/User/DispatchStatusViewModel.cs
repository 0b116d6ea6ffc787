/*
 * Shows the tracking status of one delivery in an order, picked by order id and a zero-based
 * delivery index. Init loads the order, then fetches the delivery status and the restaurant at the
 * same time, and then starts a background loop. That loop polls UpdateDeliveryStatus every
 * _updateIntervalMilliseconds while BackgroundUpdatesEnabled is true. Init, the loop and
 * UpdateStatusCommand all share UpdateDeliveryStatus, which turns polling off once the delivery is
 * canceled or delivered. The BackgroundUpdatesEnabled setter also switches the call-to-action
 * between refreshing the status and calling the store.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Xml.Serialization;
using AppCore.Configuration;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Base;
using AppCore.ViewModels.Vendor;
using MvvmCross.Core.ViewModels;
using MvvmCross.Localization;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using MvvmCross.Plugins.PhoneCall;
using MibeRex.Entities;

namespace AppCore.ViewModels.User
{
	public class DispatchStatusViewModel : ViewModelBase
	{
		/// <summary>
		/// Delay between background polls, 30000 ms by default; the loop reads it on every pass, so
		/// a change applies from the next wait.
		/// </summary>
		internal int _updateIntervalMilliseconds = 30000;
		/// <summary>
		/// Zero-based position of the tracked delivery in the response's Deliveries list; an index
		/// past the end gives a null delivery, not an error.
		/// </summary>
		internal int _deliveryIndex;
		private string _orderId;
		private readonly ISearchService _searchService;
		private readonly IMvxPhoneCallTask _phoneCallTask;
		private Delivery _delivery;
		private OrderStatus _order;
		private Restaurant _restaurant;
		private bool _isCanceled;
		private bool _dispatchStatusUpdated;
		private bool _deliveryStatusUpdateInProgress;
		private bool _initializingInProgress;
		private bool _backgroundUpdatesEnabled;
		private ICommand _updateStatusCommand;
		private string _callToActionCommandTitle;
		private ICommand _callToActionCommand;
		private ICommand _callLocationCommand;
		private ICommand _showInfoCommand;

		#region Constructor

		public DispatchStatusViewModel(
			IMvxMessenger messenger,
			IBasketService basketService,
			IAppConfiguration configuration,
			IUserService userService,
			IMvxPhoneCallTask phoneCallTask,
			ISearchService searchService,
			ILogger logger,
			IAnalyticsDispatcher analyticsEngine,
			IMvxLanguageBinder languageBinder = null)
			: base(messenger, basketService, configuration, userService, logger, analyticsEngine, languageBinder)
		{
			_searchService = searchService;
			_phoneCallTask = phoneCallTask;
		}

		#endregion

		#region Properties

		public Delivery Delivery
		{
			get => _delivery;
			internal set
			{
				_delivery = value;
				RaisePropertyChanged(() => Delivery);
			}
		}

		public OrderStatus Order
		{
			get => _order;
			internal set
			{
				_order = value;
				RaisePropertyChanged(() => Order);
			}
		}

		public Restaurant Restaurant
		{
			get => _restaurant;
			private set
			{
				_restaurant = value;
				RaisePropertyChanged(() => Restaurant);
			}
		}

		public bool IsCanceled
		{
			get => _isCanceled;
			// UpdateDeliveryStatus sets this to true when the delivery is canceled and never sets
			// it back to false.
			internal set
			{
				_isCanceled = value;
				RaisePropertyChanged(() => IsCanceled);
			}
		}

		public bool DispatchStatusUpdated
		{
			get => _dispatchStatusUpdated;
			private set
			{
				_dispatchStatusUpdated = value;
				RaisePropertyChanged(() => DispatchStatusUpdated);
			}
		}

		public bool DeliveryStatusUpdateInProgress
		{
			get => _deliveryStatusUpdateInProgress;
			// Passed as a property expression to SafeOperation for the manual refresh; the
			// background loop skips a poll while this is true.
			set
			{
				_deliveryStatusUpdateInProgress = value;
				RaisePropertyChanged(() => DeliveryStatusUpdateInProgress);
			}
		}

		public bool InitializingInProgress
		{
			get => _initializingInProgress;
			set
			{
				_initializingInProgress = value;
				RaisePropertyChanged(() => InitializingInProgress);
			}
		}

		public bool BackgroundUpdatesEnabled
		{
			get => _backgroundUpdatesEnabled;
			// Setting this to false ends the polling loop after its current delay and makes the
			// call-to-action a call to the store. Setting it to true makes the call-to-action a
			// status refresh.
			set
			{
				_backgroundUpdatesEnabled = value;
				RaisePropertyChanged(() => BackgroundUpdatesEnabled);
				if (value == false)
				{
					CallToActionCommandTitle = Language.GetText("DispatchStatus_CommandTitle_CallStore");
					CallToActionCommand = CallLocationCommand;
				}
				else
				{
					CallToActionCommandTitle = Language.GetText("DispatchStatus_CommandTitle_RefreshDeliveryStatus");
					CallToActionCommand = UpdateStatusCommand;
				}
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// The order has to load first because the restaurant lookup needs Order.VendorId.
		/// InitializeBackgroundUpdates runs only after both parallel tasks finish, so it sees the
		/// first fetched Delivery.
		/// </summary>
		public async Task Init(NavigationParameters parameters)
		{
			_orderId = parameters.OrderId;
			_deliveryIndex = parameters.DeliveryIndex;

			await SafeOperation(
				Task.Run(
						async () =>
						{
							Order = await UserService.GetOrder(_orderId);
							var updateDeliveryStatusTask = UpdateDeliveryStatus();
							var restaurantTask = _searchService.GetRestaurant(Order.VendorId);
							await Task.WhenAll(updateDeliveryStatusTask, restaurantTask);
							// restaurantTask has already completed by this point, so this await
							// just returns its result.
							Restaurant = await restaurantTask;
							InitializeBackgroundUpdates();
						}),
				errorHandler: InitResultError,
				onSuccess: InitResultSuccess);
		}

		#endregion

		#region Commands

		public class NavigationParameters
		{
			public string OrderId { get; set; }
			public int DeliveryIndex { get; set; }

			public NavigationParameters()
			{
			}

			public NavigationParameters(string orderId, int deliveryIndex)
			{
				OrderId = orderId;
				DeliveryIndex = deliveryIndex;
			}
		}

		/// <summary>
		/// Created once and cached; the call-to-action uses this command while polling is enabled.
		/// </summary>
		public ICommand UpdateStatusCommand =>
			_updateStatusCommand ?? (_updateStatusCommand = new MvxCommand(async () =>
			{
				CurrentCommand = UpdateStatusCommand;
				await SafeOperation(UpdateDeliveryStatus(), () => DeliveryStatusUpdateInProgress, false);
			}));

		public string CallToActionCommandTitle
		{
			get => _callToActionCommandTitle;
			set => SetProperty(ref _callToActionCommandTitle, value);
		}

		public ICommand CallToActionCommand
		{
			get => _callToActionCommand;
			set => SetProperty(ref _callToActionCommand, value);
		}

		public ICommand CallLocationCommand => _callLocationCommand ?? (_callLocationCommand = new MvxCommand(() =>
		{
			// Does nothing until Init has loaded Restaurant.
			if (Restaurant == null)
				return;
			// The restaurant name is the display name for the call, and the number is passed
			// through CleanPhoneNumber before dialing.
			_phoneCallTask.MakePhoneCall(Restaurant.Name, Restaurant.Telephone.CleanPhoneNumber());
			LogEvent("Location", "Call",
				$"Restaurant Id: {Restaurant.Id}, Restaurant Name: {Restaurant.Name}");
		}));

		public ICommand ShowInfoCommand =>
			_showInfoCommand ?? (_showInfoCommand = new MvxCommand(() => ShowPopupViewModel<VendorInfoViewModel>(
				new VendorInfoViewModel.NavigationParameters(Restaurant.Id))));

		#endregion

		#region Process Methods

		/// <summary>
		/// The refresh flag and the base IsLoading flag each get their own localized loading
		/// message.
		/// </summary>
		public override LoadingIndicatorBindings GetLoadingIndicatorBindings()
		{
			var loadingIndicatorBindings = new LoadingIndicatorBindings();
			loadingIndicatorBindings.Add(vm => ((DispatchStatusViewModel)vm).DeliveryStatusUpdateInProgress, Language.GetText("DispatchStatus_DeliveryStatusUpdateInProgress_Loading"));
			loadingIndicatorBindings.Add(vm => vm.IsLoading, Language.GetText("DispatchStatus_InitializingInProgress_Loading"));

			return loadingIndicatorBindings;
		}

		/// <summary>
		/// Polling is skipped if the first fetched delivery is already finished. A null Delivery,
		/// such as from an index past the end, still starts polling.
		/// </summary>
		private void InitializeBackgroundUpdates()
		{
			if (Delivery != null && Delivery.Status.In(DeliveryState.Canceled, DeliveryState.Delivered))
			{
				return;
			}

			BackgroundUpdatesEnabled = true;
			// This task is not awaited, so Init completes while the loop keeps running on a pool
			// thread.
			Task.Run(async () =>
			{
				while (BackgroundUpdatesEnabled)
				{
					// The wait comes first, so with the default setting the first background poll
					// happens 30 s after Init.
					await Task.Delay(_updateIntervalMilliseconds);

					// Make sure updates are not disabled during the timer.
					if (BackgroundUpdatesEnabled && !DeliveryStatusUpdateInProgress)
					{
						// Passing true lets a status change trigger an accessibility announcement.
						await BackgroundSafeOperation(UpdateDeliveryStatus(true));
					}
				}
			});
		}

		/// <summary>
		/// Takes the delivery at _deliveryIndex from a fresh status fetch. For example, a
		/// background poll that returns Delivered while an earlier state is shown turns polling
		/// off, announces the change and stores the new delivery.
		/// </summary>
		private async Task UpdateDeliveryStatus(bool isBackgroundUpdate = false)
		{
			var status = await UserService.GetDeliveryStatus(_orderId);
			var delivery = status.Deliveries.ElementAtOrDefault(_deliveryIndex);
			if (delivery != null)
			{
				if (delivery.Status == DeliveryState.Canceled)
				{
					IsCanceled = true;
				}

				if (delivery.Status.In(DeliveryState.Canceled, DeliveryState.Delivered))
				{
					BackgroundUpdatesEnabled = false;
				}
			}

			// Because of the null-conditionals, a delivery appearing or disappearing also counts
			// as a change; two nulls do not.
			if (isBackgroundUpdate && Delivery?.Status != delivery?.Status)
			{
				AccessibilityManager.LayoutChanged();
				AccessibilityManager.Announcement(Language.GetText("DispatchStatus_Ada_DeliveryStatusUpdated"));
			}

			// Once a delivery is shown, a Canceled result does not replace it. IsCanceled carries
			// the cancellation instead. A cancelled delivery is stored only when nothing was shown
			// yet.
			if (delivery == null || Delivery == null || delivery.Status != DeliveryState.Canceled)
			{
				Delivery = delivery;
			}

			// Set to true after every completed fetch and never reset here.
			DispatchStatusUpdated = true;
		}

		protected override void OnDispose()
		{
			base.OnDispose();
			// The polling loop sees the false value after its current delay and exits.
			BackgroundUpdatesEnabled = false;
		}

		#endregion
	}
}
