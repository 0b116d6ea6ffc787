/*
 * Picks one of four status image names for each of the three dispatch steps (prepare, pickup,
 * delivery) from the delivery's status and the view model's IsCanceled flag. Each override shows
 * its step as completed once the delivery has moved past it, current while the delivery is in that
 * step, and inactive before it. The cancel image appears only for the step the delivery is in when
 * IsCanceled is set, or for prepare when the status is Canceled.
 */
using MibeRex.Entities;
using AppCore.ViewModels.User;

namespace AppCore.Converters
{
    public class DispatchStateIconPathValueConverter : DispatchStateValueConverterBase
    {
        protected internal const string CANCEL_IMAGE   = "state_cancel.png";
        protected internal const string INACTIVE_IMAGE = "state_inactive.png";
        protected internal const string CURRENT_IMAGE  = "state_current.png";
        protected internal const string COMPLETED_IMAGE = "state_completed.png";

        /// <summary>
        /// Unlike the other two steps, a missing delivery shows prepare as completed rather than
        /// inactive.
        /// </summary>
        protected override object ConvertForPrepareStep(DispatchStatusViewModel viewModel)
        {
            if (viewModel.Delivery == null)
                return COMPLETED_IMAGE;
            switch (viewModel.Delivery.Status)
            {
                // Canceled shows the prepare step as cancelled whatever IsCanceled says.
                case DeliveryState.Canceled:    return CANCEL_IMAGE;
                case DeliveryState.Pending:
                    // Pending is cancelled only if the order itself is cancelled.
                    return (viewModel.IsCanceled) ? CANCEL_IMAGE : COMPLETED_IMAGE;
                case DeliveryState.PickupInProgress:
                case DeliveryState.DeliveryInProgress:
                case DeliveryState.Delivered:   return COMPLETED_IMAGE;
                // Any status not listed falls back to the inactive image, and the other two steps
                // do the same.
                default:                        return INACTIVE_IMAGE;
            }
        }

        /// <summary>
        /// A Canceled delivery status leaves pickup inactive; the cancel image appears here only
        /// when IsCanceled is set during PickupInProgress.
        /// </summary>
        protected override object ConvertForPickupStep(DispatchStatusViewModel viewModel)
        {
            if (viewModel.Delivery == null)
                return INACTIVE_IMAGE;
            switch (viewModel.Delivery.Status)
            {
                case DeliveryState.Pending:
                case DeliveryState.Canceled:        return INACTIVE_IMAGE;
                // PickupInProgress makes pickup the current step.
                case DeliveryState.PickupInProgress: return (viewModel.IsCanceled) ? CANCEL_IMAGE : CURRENT_IMAGE;
                case DeliveryState.DeliveryInProgress:
                case DeliveryState.Delivered:       return COMPLETED_IMAGE;
                default:                            return INACTIVE_IMAGE;
            }
        }

        /// <summary>
        /// The delivery step uses the cancel image only while DeliveryInProgress with IsCanceled
        /// set; Delivered stays completed whatever the flag says.
        /// </summary>
        protected override object ConvertForDeliveryStep(DispatchStatusViewModel viewModel)
        {
            if (viewModel.Delivery == null)
                return INACTIVE_IMAGE;
            switch (viewModel.Delivery.Status)
            {
                case DeliveryState.Canceled:
                case DeliveryState.Pending:
                case DeliveryState.PickupInProgress: return INACTIVE_IMAGE;
                // DeliveryInProgress makes delivery the current step.
                case DeliveryState.DeliveryInProgress: return (viewModel.IsCanceled) ? CANCEL_IMAGE : CURRENT_IMAGE;
                case DeliveryState.Delivered:       return COMPLETED_IMAGE;
                default:                            return INACTIVE_IMAGE;
            }
        }
    }
}
