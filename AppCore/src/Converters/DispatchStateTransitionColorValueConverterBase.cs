/*
 * Colors the connector between two dispatch steps as complete or incomplete from the delivery
 * status, with both colors supplied by subclasses. The bound value is ignored; the binding
 * parameter must be a tuple of the status view model and the DispatchStepTransition.
 * PrepareToPickup completes once the delivery leaves Pending without being canceled.
 * PickupToDelivery completes only at DeliveryInProgress or Delivered.
 */
using System;
using System.Globalization;
using AppCore.ViewModels.User;
using MvvmCross.Platform.Converters;
using MvvmCross.Platform.UI;
using MibeRex.Entities;

namespace AppCore.Converters
{
    public abstract class DispatchStateTransitionColorValueConverterBase : MvxValueConverter
    {
        public abstract object IncompleteColor { get; }
        public abstract object CompleteColor { get; }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var param = parameter as Tuple<DispatchStatusViewModel, DispatchStepTransition>;

            // A wrong parameter type, a missing view model or no delivery all give the incomplete
            // color, so the helpers below can read Status without null checks.
            if (param == null || param.Item1 == null || param.Item1.Delivery == null)
                return IncompleteColor;

            switch (param.Item2)
            {
                case DispatchStepTransition.PrepareToPickup:
                    return GetColorForPickupTransition(param.Item1.Delivery);
                case DispatchStepTransition.PickupToDelivery:
                    return GetColorForDeliveryTransition(param.Item1.Delivery);
            }

            // An unknown transition value also falls back to incomplete.
            return IncompleteColor;
        }

        /// <summary>
        /// The prepare-to-pickup link completes for every status except Pending and Canceled, including
        /// unlisted ones.
        /// </summary>
        private object GetColorForPickupTransition(Delivery delivery)
        {
            // Unlike the pickup label color, a status not listed here counts as complete.
            switch (delivery.Status)
            {
                case DeliveryState.Pending:
                case DeliveryState.Canceled:
                    return IncompleteColor;
                default:
                    return CompleteColor;
            }
        }

        /// <summary>
        /// The pickup-to-delivery link completes only for DeliveryInProgress and Delivered, the same
        /// states that make the delivery label active.
        /// </summary>
        private object GetColorForDeliveryTransition(Delivery delivery)
        {
            switch (delivery.Status)
            {
                case DeliveryState.Pending:
                case DeliveryState.PickupInProgress:
                case DeliveryState.Canceled:
                    return IncompleteColor;
                case DeliveryState.DeliveryInProgress:
                case DeliveryState.Delivered:
                    return CompleteColor;
                default:
                    return IncompleteColor;
            }
        }
    }
}
