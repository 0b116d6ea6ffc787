/*
 * Reuses the subtitle converter's text for each dispatch step and turns it into a visibility. The
 * pickup and delivery subtitles show only when that text is non-empty.
 */
using AppCore.ViewModels.User;
using MvvmCross.Platform.UI;

namespace AppCore.Converters
{
    public class DispatchStateSubtitleVisibilityValueConverter : DispatchStateSubtitleValueConverter
    {
        protected override object ConvertForPrepareStep(DispatchStatusViewModel viewModel)
        {
            // prepare subtitle should always be visible
            return MvxVisibility.Visible;
        }

        protected override object ConvertForPickupStep(DispatchStatusViewModel viewModel)
        {
            // The base returns an object; anything that is not a string, including null, counts as
            // empty and collapses the subtitle.
            var value = base.ConvertForPickupStep(viewModel) as string;

            return (string.IsNullOrEmpty(value)) ? MvxVisibility.Collapsed : MvxVisibility.Visible;
        }

        protected override object ConvertForDeliveryStep(DispatchStatusViewModel viewModel)
        {
            var value = base.ConvertForDeliveryStep(viewModel) as string;

            return (string.IsNullOrEmpty(value)) ? MvxVisibility.Collapsed : MvxVisibility.Visible;
        }

        /// <summary>
        /// A bad binding parameter or an unknown step collapses the subtitle instead of returning
        /// the base fallback.
        /// </summary>
        protected override object GetValidationErrorValue()
        {
            return MvxVisibility.Collapsed;
        }
    }
}
