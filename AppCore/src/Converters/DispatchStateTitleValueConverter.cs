/*
 * Picks the localized title for each dispatch step from the delivery status and the view model's
 * IsCanceled flag. A step shows the error title when the delivery is Canceled (prepare step only).
 * It also does so when IsCanceled is set while the delivery sits at that step: Pending for
 * prepare, PickupInProgress for pickup, DeliveryInProgress for delivery. Otherwise each step keeps
 * its own title, except that the delivery step switches to the finished title once Delivered. A
 * missing delivery gives every step its normal title.
 */
using AppCore.ViewModels.User;
using MibeRex.Entities;

namespace AppCore.Converters
{
    public class DispatchStateTitleValueConverter : DispatchStateValueConverterBase
    {
        /// <summary>
        /// Resource keys for the step titles, internal and so visible across the assembly.
        /// </summary>
        internal const string ERROR_KEY = "DispatchStep_Error_Title";
        internal const string PREPARE_KEY = "DispatchStep_Prepare_Title";
        internal const string PICKUP_KEY = "DispatchStep_Pickup_Title";
        internal const string DELIVERY_IN_PROGRESS_KEY = "DispatchStep_DeliveryInProgress_Title";
        internal const string DELIVERY_FINISHED_KEY = "DispatchStep_DeliveryFinished_Title";

        protected override object ConvertForPrepareStep(DispatchStatusViewModel viewModel)
        {
            if (viewModel.Delivery == null)
                return viewModel.Language.GetText(PREPARE_KEY);

            switch (viewModel.Delivery.Status)
            {
                // A Canceled status puts the error title only on this first step; the later steps
                // keep their normal titles.
                case DeliveryState.Canceled:
                    return viewModel.Language.GetText(ERROR_KEY);
                case DeliveryState.Pending:
                    // Example: Pending with IsCanceled true puts the error title on this step,
                    // while pickup and delivery keep theirs.
                    return viewModel.IsCanceled ? viewModel.Language.GetText(ERROR_KEY) : viewModel.Language.GetText(PREPARE_KEY);
                default:
                    return viewModel.Language.GetText(PREPARE_KEY);
            }
        }

        protected override object ConvertForPickupStep(DispatchStatusViewModel viewModel)
        {
            if (viewModel.Delivery == null)
                return viewModel.Language.GetText(PICKUP_KEY);

            switch (viewModel.Delivery.Status)
            {
                case DeliveryState.Canceled:
                case DeliveryState.Pending:
                    return viewModel.Language.GetText(PICKUP_KEY);
                case DeliveryState.PickupInProgress:
                    // IsCanceled during pickup marks only this step; the prepare step shows its
                    // normal title because there it errors only for Pending or Canceled status.
                    return viewModel.IsCanceled ? viewModel.Language.GetText(ERROR_KEY) : viewModel.Language.GetText(PICKUP_KEY);
                default:
                    return viewModel.Language.GetText(PICKUP_KEY);
            }
        }

        protected override object ConvertForDeliveryStep(DispatchStatusViewModel viewModel)
        {
            // With no delivery, the delivery step shows the in-progress text, not the finished
            // one.
            if (viewModel.Delivery == null)
                return viewModel.Language.GetText(DELIVERY_IN_PROGRESS_KEY);

            switch (viewModel.Delivery.Status)
            {
                case DeliveryState.Canceled:
                case DeliveryState.Pending:
                case DeliveryState.PickupInProgress:
                    return viewModel.Language.GetText(DELIVERY_IN_PROGRESS_KEY);
                case DeliveryState.DeliveryInProgress:
                    // IsCanceled while the delivery is in progress marks only this step as an
                    // error.
                    return viewModel.IsCanceled ? viewModel.Language.GetText(ERROR_KEY) : viewModel.Language.GetText(DELIVERY_IN_PROGRESS_KEY);
                // Delivered ignores cancellation and always reads as finished.
                case DeliveryState.Delivered:
                    return viewModel.Language.GetText(DELIVERY_FINISHED_KEY);
                default:
                    return viewModel.Language.GetText(DELIVERY_IN_PROGRESS_KEY);
            }
        }
    }
}
