/*
 * Shared dispatcher for the per-step dispatch converters. Convert ignores the bound value, reads a
 * tuple of the status view model and a DispatchProgressStep from the binding parameter, and calls
 * the matching abstract step method. Subclasses supply the three step results and may override the
 * fallback.
 */
using System;
using System.Globalization;
using AppCore.ViewModels.User;
using MvvmCross.Platform.Converters;

namespace AppCore.Converters
{
    public abstract class DispatchStateValueConverterBase : MvxValueConverter
    {
        protected abstract object ConvertForPrepareStep(DispatchStatusViewModel viewModel);

        protected abstract object ConvertForPickupStep(DispatchStatusViewModel viewModel);

        protected abstract object ConvertForDeliveryStep(DispatchStatusViewModel viewModel);

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A parameter of any other type, or a null view model, goes to the fallback. The step
            // methods therefore always get a non-null view model, but its Delivery may be null.
            var param = parameter as Tuple<DispatchStatusViewModel, DispatchProgressStep>;

            if (param == null || param.Item1 == null)
                return GetValidationErrorValue();

            switch (param.Item2)
            {
                case DispatchProgressStep.Prepare:
                    return ConvertForPrepareStep(param.Item1);
                case DispatchProgressStep.Pickup:
                    return ConvertForPickupStep(param.Item1);
                case DispatchProgressStep.Delivery:
                    return ConvertForDeliveryStep(param.Item1);
            }

            return GetValidationErrorValue();
        }

        /// <summary>
        /// Fallback for bad parameters or an unknown step: null unless a subclass overrides it, as
        /// the color and visibility converters do.
        /// </summary>
        protected virtual object GetValidationErrorValue()
        {
            return null;
        }
    }
}
