/*
 * One row in an order's delivery list. It holds the delivery, its state and a one-based row
 * number, and is refreshed through Update. SeeDispatchStatusCommand opens the detail screen for
 * that delivery.
 */
using System.Windows.Input;
using MvvmCross.Core.ViewModels;
using MibeRex.Entities;

namespace AppCore.ViewModels.User
{
	public class DispatchSummaryItemViewModel : MvxViewModel
	{
		#region Backing Variables

		private string _orderId;
		private Delivery _delivery;
		private int _deliveryIndex;
		private DeliveryState _currentState;
		private string _id;

		#endregion

		#region Properties

		public Delivery Delivery
		{
			get => _delivery;
			set
			{
				_delivery = value;
				RaisePropertyChanged(() => Delivery);
			}
		}

		public int DeliveryIndex
		{
			get => _deliveryIndex;
			set
			{
				_deliveryIndex = value;
				RaisePropertyChanged(() => DeliveryIndex);
			}
		}

		public DeliveryState CurrentState
		{
			get => _currentState;
			set
			{
				_currentState = value;
				RaisePropertyChanged(() => CurrentState);
			}
		}

		public string Id
		{
			get => _id;
			set
			{
				_id = value;
				RaisePropertyChanged(() => Id);
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Sets updated only when the state changed, and never clears it, so a caller can collect
		/// changes across rows. The number is stored one-based, so index 0 becomes 1. Id is
		/// assigned through its field and raises no notification.
		/// </summary>
		public void Update(OrderStatus order, Delivery delivery, int deliveryIndex, ref bool updated)
		{
			updated = updated || CurrentState != delivery.Status;
			Delivery = delivery;
			CurrentState = delivery.Status;
			DeliveryIndex = deliveryIndex + 1;
			_id = delivery.Id;
			_orderId = order.Id;
		}

		/// <summary>
		/// A new command is built on every get; it turns the one-based number back into the
		/// zero-based index the detail screen expects.
		/// </summary>
		public ICommand SeeDispatchStatusCommand => new MvxCommand(() =>
			{
				ShowViewModel<DispatchStatusViewModel>(
					new DispatchStatusViewModel.NavigationParameters(_orderId, DeliveryIndex - 1));
			}
		);

		#endregion
	}
}
