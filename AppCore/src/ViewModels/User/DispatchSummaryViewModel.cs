/*
 * Lists all deliveries of one order as DispatchSummaryItemViewModel rows. Init loads the order and
 * then its restaurant; on success, InitResultSuccess starts a Timer that runs Update unless a
 * manual refresh is in progress. Update fetches the delivery status, adds rows for new delivery
 * ids, updates the existing rows and sets the time placed text. It stops the timer once every
 * delivery is delivered or canceled. RefreshCommand and the timer share Update, and _lockObject
 * makes their row changes run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AppCore.Configuration;
using AppCore.Services;
using AppCore.ViewModels.Base;
using AppCore.ViewModels.Vendor;
using MvvmCross.Core.ViewModels;
using MvvmCross.Localization;
using MvvmCross.Plugins.Messenger;
using MibeRex.Entities;
using AppCore.Logging;
using MvvmCross.Platform;

namespace AppCore.ViewModels.User
{
	public class DispatchSummaryViewModel : ViewModelBase, IDisposable
	{
		#region Backing Variables

		/// <summary>
		/// Created by InitializeBackgroundUpdates after a successful Init; Update and OnDispose
		/// stop it.
		/// </summary>
		private Timer _updateTimer;
		private string _orderId;
		/// <summary>
		/// Poll interval in milliseconds, taken from the constructor, 30000 by default.
		/// </summary>
		private readonly int _updateIntervalMilliseconds;
		private readonly ISearchService _searchService;
		private object _lockObject = new object();

		#endregion

		#region Constructor

		public DispatchSummaryViewModel(
			IMvxMessenger messenger,
			IBasketService basketService,
			IAppConfiguration configuration,
			IUserService userService,
			ISearchService searchService,
			ILogger logger,
			IAnalyticsDispatcher analyticsEngine,
			IMvxLanguageBinder languageBinder = null,
			int updateInterval = 30000)
			: base(messenger, basketService, configuration, userService, logger, analyticsEngine, languageBinder)
		{
			_updateIntervalMilliseconds = updateInterval;

			// Dependencies
			_searchService = searchService;

			// Collections
			CurrentDeliveries = new ObservableCollection<DispatchSummaryItemViewModel>();
		}

		#endregion

		#region Constant Variables

		/// <summary>
		/// For example, 14:05 on 3 March formats as "2:05 PM, Mar 03" under an English culture.
		/// </summary>
		public const string DateTimeFormat = "h:mm tt, MMM dd";

		#endregion

		#region Properties

		private string _timePlacedStatement;

		public string TimePlacedStatement
		{
			get => _timePlacedStatement;
			set
			{
				_timePlacedStatement = value;
				RaisePropertyChanged(() => TimePlacedStatement);
			}
		}

		private OrderStatus _order;

		public OrderStatus Order
		{
			get => _order;
			internal set
			{
				_order = value;
				RaisePropertyChanged(() => Order);
			}
		}

		private Restaurant _restaurant;

		public Restaurant Restaurant
		{
			get => _restaurant;
			private set
			{
				_restaurant = value;
				RaisePropertyChanged(() => Restaurant);
			}
		}

		private bool _refreshingDeliveryStatus;

		public bool RefreshingDeliveryStatus
		{
			get => _refreshingDeliveryStatus;
			private set
			{
				_refreshingDeliveryStatus = value;
				RaisePropertyChanged(() => RefreshingDeliveryStatus);
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Deliveries are not fetched here; rows come from Update, which the timer or
		/// RefreshCommand runs.
		/// </summary>
		public async Task Init(NavigationParameters parameters)
		{
			_orderId = parameters.OrderId;

			await SafeOperation(
				Task.Run(async () =>
				{
					Order = await UserService.GetOrder(_orderId);
					Restaurant = await _searchService.GetRestaurant(Order.VendorId);
				}),
				errorHandler: InitResultError,
				onSuccess: InitResultSuccess);
		}

		/// <summary>
		/// Polling starts only after Init succeeds, before the base success handling runs.
		/// </summary>
		protected override OperationResult InitResultSuccess()
		{
			InitializeBackgroundUpdates();
			return base.InitResultSuccess();
		}

		/// <summary>
		/// A null status or a null Deliveries list changes nothing. Any exception is logged and
		/// swallowed, so callers never see it.
		/// </summary>
		public virtual async Task Update(bool isBackgroundUpdate = false)
		{
			try
			{
				var deliveryStatus = await UserService.GetDeliveryStatus(_orderId);
				if (deliveryStatus != null && deliveryStatus.Deliveries != null)
				{
					// A timer tick and a refresh may overlap, so deliveries are matched and added
					// one update at a time.
					lock (_lockObject)
						AddNewDeliveries(deliveryStatus, isBackgroundUpdate);
				

					// This runs after the rows are added, so the Any() check in SetTimePlaced sees
					// the rows from this update.
					SetTimePlaced();

					// All() returns true for an empty list, so an empty Deliveries list also stops
					// the timer.
					if (deliveryStatus.Deliveries.All(delivery => delivery.Status == DeliveryState.Delivered || delivery.Status == DeliveryState.Canceled))
						_updateTimer.Stop();
				}
			}
			catch(Exception ex)
			{
				Logger.Error(ex);
			}
		}

		#endregion

		#region Commands

		public class NavigationParameters
		{
			public string OrderId { get; set; }

			public NavigationParameters()
			{
			}

			public NavigationParameters(string orderId)
			{
				OrderId = orderId;
			}
		}

		private IMvxAsyncCommand _refreshCommand;

		/// <summary>
		/// The timer callback skips its poll while RefreshingDeliveryStatus is true.
		/// </summary>
		public ICommand RefreshCommand => _refreshCommand ?? (_refreshCommand = new MvxAsyncCommand(async () =>
		{
			CurrentCommand = RefreshCommand;
			await SafeOperation(Update(), () => RefreshingDeliveryStatus, false);
		}));

		private IMvxCommand _showInfoCommand;

		public ICommand ShowInfoCommand =>
			_showInfoCommand ?? (_showInfoCommand = new MvxCommand(() => ShowPopupViewModel<VendorInfoViewModel>(
				new VendorInfoViewModel.NavigationParameters(Restaurant.Id))));

		private IMvxCommand<DispatchSummaryItemViewModel> _selectDeliveryCommand;
		public ObservableCollection<DispatchSummaryItemViewModel> CurrentDeliveries { get; set; }

		/// <summary>
		/// Turns the row's one-based number back into a zero-based index; row 2 opens delivery
		/// index 1.
		/// </summary>
		public ICommand SelectDeliveryCommand => _selectDeliveryCommand ?? (_selectDeliveryCommand =
			new MvxCommand<DispatchSummaryItemViewModel>(x => ShowViewModel<DispatchStatusViewModel>(
				new DispatchStatusViewModel.NavigationParameters(_orderId, x.DeliveryIndex - 1))));

		#endregion

		#region Process Methods

		protected override void OnDispose()
		{
			// Stopped and cleared before the base dispose runs.
			_updateTimer?.Stop();
			_updateTimer = null;
			base.OnDispose();
		}

		/// <summary>
		/// Goes through the deliveries in response order, matching rows by delivery Id. For
		/// example, with rows for A and B and a response of A, B, C, a row for C is added with
		/// number 3. That marks the update, and a background update announces it. A
		/// DeliveryAddedMessage is published for every delivery, not only new ones.
		/// </summary>
		private void AddNewDeliveries(DeliveryStatus deliveryStatus, bool isBackgroundUpdate)
		{
			DispatchSummaryItemViewModel viewModel = null;
			// Starts at -1 so the first increment gives index 0.
			var index = -1;
			var updated = false;
			foreach (var delivery in deliveryStatus.Deliveries)
			{
				index++;

				if (!Contains(CurrentDeliveries, delivery))
				{
					// If the dispatch doesn't yet exist, create the ViewModel and add it to the current collection.
					viewModel = Mvx.IocConstruct<DispatchSummaryItemViewModel>();
					// Update already holds this lock; C# locks are re-entrant on the same thread,
					// so taking it again does not block.
					lock (_lockObject)
					{
						CurrentDeliveries.Add(viewModel);
						updated = true;
					}
				}
				else
				{
					// If the dispatch does exist, update the ViewModel.
					viewModel = CurrentDeliveries.FirstOrDefault(x => AreEqual(delivery, x));
				}

				// For a new row, the state is compared with the row's default CurrentState, but
				// updated is already true at this point.
				viewModel.Update(Order, delivery, index, ref updated);

				Messenger.Publish(new DeliveryAddedMessage(this, delivery));
			}

			if (isBackgroundUpdate && updated)
			{
				AccessibilityManager.LayoutChanged();
				AccessibilityManager.Announcement(Language.GetText("DispatchSummary_Ada_OrderTrackingUpdated"));
			}
		}

		private void InitializeBackgroundUpdates()
		{
			Func<Task> task = async () =>
			{
				// A tick that arrives during a manual refresh is skipped, not queued.
				if (!RefreshingDeliveryStatus)
					await BackgroundSafeOperation(Update(true));
			};

			_updateTimer = new Timer(_updateIntervalMilliseconds, task, true, false);
			_updateTimer.Start();
		}

		private bool Contains(IEnumerable<DispatchSummaryItemViewModel> items, Delivery delivery)
		{
			return items.Any(item => AreEqual(delivery, item));
		}

		private void SetTimePlaced()
		{
			// String.Format puts an empty string in place of a null TimePlaced.
			if (CurrentDeliveries.Any())
			{
				var formatedTimePlaced = Order.TimePlaced?.ToString(DateTimeFormat);
				TimePlacedStatement =
					string.Format(Language.GetText("DispatchSummary_OrderPlacedDescription"),
						formatedTimePlaced);
			}
		}

		private bool Contains(IEnumerable<Delivery> items, DispatchSummaryItemViewModel viewModel)
		{
			return items.Any(delivery => AreEqual(delivery, viewModel));
		}

		/// <summary>
		/// Rows match by delivery Id only, so a change of state updates the row instead of adding a
		/// new one.
		/// </summary>
		private static bool AreEqual(Delivery delivery, DispatchSummaryItemViewModel item)
		{
			return item.Id == delivery.Id;
		}

		/// <summary>
		/// Both flags show the same localized refresh message.
		/// </summary>
		public override LoadingIndicatorBindings GetLoadingIndicatorBindings()
		{
			var loadingIndicatorBindings = new LoadingIndicatorBindings();
			loadingIndicatorBindings.Add(vm => vm.IsLoading, Language.GetText("DispatchSummary_Refresh_Loading"));
			loadingIndicatorBindings.Add(vm => ((DispatchSummaryViewModel)vm).RefreshingDeliveryStatus, Language.GetText("DispatchSummary_Refresh_Loading"));

			return loadingIndicatorBindings;
		}

		#endregion
	}
}
