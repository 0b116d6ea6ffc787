/*
 * Colors the three dispatch step labels by delivery progress and leaves the actual colors to
 * subclasses. It plugs into DispatchStateValueConverterBase, which picks the step method from the
 * binding parameter. The prepare label is always active, while pickup and delivery light up as the
 * status advances. A bad parameter gets the inactive color.
 */
using AppCore.ViewModels.User;
using MvvmCross.Platform.UI;
using MibeRex.Entities;

namespace AppCore.Converters
{
    public abstract class DispatchStateTextColorValueConverterBase : DispatchStateValueConverterBase
    {
        /// <summary>
        /// Subclasses supply both colors; this class only decides which one each step gets.
        /// </summary>
        public abstract object InactiveColor { get; }
        public abstract object ActiveColor { get; }

        /// <summary>
        /// Active whatever the delivery state, even with no delivery or a canceled one.
        /// </summary>
        protected override object ConvertForPrepareStep(DispatchStatusViewModel viewModel)
        {
            return ActiveColor;
        }

        /// <summary>
        /// Pickup is active from PickupInProgress onward. Pending, Canceled and unlisted states
        /// stay inactive.
        /// </summary>
        protected override object ConvertForPickupStep(DispatchStatusViewModel viewModel)
        {
            // With no delivery yet, the label stays inactive before the status is read.
            if (viewModel.Delivery == null)
                return InactiveColor;

            switch (viewModel.Delivery.Status)
            {
                case DeliveryState.Pending:
                case DeliveryState.Canceled:
                    return InactiveColor;
                case DeliveryState.PickupInProgress:
                case DeliveryState.DeliveryInProgress:
                case DeliveryState.Delivered:
                    return ActiveColor;
            }

            return InactiveColor;
        }

        /// <summary>
        /// Delivery is active only for DeliveryInProgress and Delivered, one stage after pickup lights
        /// up.
        /// </summary>
        protected override object ConvertForDeliveryStep(DispatchStatusViewModel viewModel)
        {
            // Same null guard as pickup, so a step method never dereferences a missing delivery.
            if (viewModel.Delivery == null)
                return InactiveColor;

            switch (viewModel.Delivery.Status)
            {
                case DeliveryState.Pending:
                case DeliveryState.PickupInProgress:
                case DeliveryState.Canceled:
                    return InactiveColor;
                case DeliveryState.DeliveryInProgress:
                case DeliveryState.Delivered:
                    return ActiveColor;
            }

            return InactiveColor;
        }

        /// <summary>
        /// Bad parameters or an unknown step fall back to the inactive color.
        /// </summary>
        protected override object GetValidationErrorValue()
        {
            return InactiveColor;
        }
    }
}
