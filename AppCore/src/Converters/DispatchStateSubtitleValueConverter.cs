/*
 * Builds the localized subtitle for each dispatch step by looking up resource keys through the
 * view model's language binder, chosen by the delivery status, the cancel flag and the order's
 * time mode. Steps the delivery has not reached get an empty string, and a cancelled step gets the
 * error text. Several looked-up texts are used as format strings: the prepare text takes a
 * contact-insert text, the advance-order text takes the ready time and date, and the pickup texts
 * take the provider name.
 */
using Humanizer;
using MibeRex.Entities;
using AppCore.ViewModels.User;
using System;

namespace AppCore.Converters
{
    public class
        DispatchStateSubtitleValueConverter : DispatchStateValueConverterBase
    {
        /// <summary>
        /// The texts for the prepare and pickup keys need a {0} placeholder, and the advance-order
        /// text needs {0} and {1}, because string.Format fills them.
        /// </summary>
        internal const string ERROR_KEY                 = "DispatchStep_Error_Description";
        internal const string PREPARE_KEY               = "DispatchStep_Prepare_Description";
        internal const string PREPARE_CONTACT_INSERT_KEY = "DispatchStep_Prepare_Description_ContactInsert";
        internal const string PREPARE_ADVANCE_ORDER_KEY = "DispatchStep_Prepare_AdvanceOrder_Description";
        internal const string PICKUP_IN_PROGRESS_KEY    = "DispatchStep_PickupInProgress_Description";
        internal const string PICKUP_FINISHED_KEY       = "DispatchStep_Pickup_Description";
        internal const string DELIVERY_IN_PROGRESS_KEY  = "DispatchStep_DeliveryInProgress_Description";
        internal const string DELIVERY_FINISHED_KEY     = "DispatchStep_DeliveryFinished_Description";

        protected override object ConvertForPrepareStep(DispatchStatusViewModel viewModel)
        {
            // Order is read before Delivery is checked, so Order must be non-null even when no
            // delivery exists yet.
            var timeMode = viewModel.Order.TimeMode;
            // A missing delivery is treated as Pending, so the prepare step still gets text.
            var status = DeliveryState.Pending;
            if (viewModel.Delivery != null)
                status = viewModel.Delivery.Status;
            switch (status)
            {
                case DeliveryState.Canceled:
                    return viewModel.Language.GetText(ERROR_KEY);
                case DeliveryState.Pending:
                    if (viewModel.IsCanceled)
                        return viewModel.Language.GetText(ERROR_KEY);
                    else if (timeMode.HasValue && timeMode.Value == TimeMode.Advance)
                        return FormatAdvanceOrderScheduledDescription(viewModel.Order, viewModel.Language);
                    return FormatPrepareDescription(viewModel.Language);
                // Once the delivery has moved past Pending, prepare shows the normal text even if
                // IsCanceled is set.
                default:
                    return FormatPrepareDescription(viewModel.Language);
            }
        }

        protected override object ConvertForPickupStep(DispatchStatusViewModel viewModel)
        {
            // Steps not yet reached return an empty string, not null, so a bound label is simply
            // blank.
            if (viewModel.Delivery == null)
                return "";
            switch (viewModel.Delivery.Status)
            {
                case DeliveryState.Pending:
                case DeliveryState.Canceled:
                    return "";
                case DeliveryState.PickupInProgress:
                    return (viewModel.IsCanceled) ? viewModel.Language.GetText(ERROR_KEY)
                        : FormatPickupDescription(PICKUP_IN_PROGRESS_KEY, viewModel.Delivery.DeliveryService, viewModel.Language);
                case DeliveryState.DeliveryInProgress:
                case DeliveryState.Delivered:
                    return FormatPickupDescription(PICKUP_FINISHED_KEY, viewModel.Delivery.DeliveryService, viewModel.Language);
                default:
                    return "";
            }
        }

        protected override object ConvertForDeliveryStep(DispatchStatusViewModel viewModel)
        {
            if (viewModel.Delivery == null)
                return "";
            switch (viewModel.Delivery.Status)
            {
                case DeliveryState.Canceled:
                case DeliveryState.PickupInProgress:
                case DeliveryState.Pending:
                    return "";
                case DeliveryState.DeliveryInProgress:
                    return viewModel.Language.GetText((viewModel.IsCanceled) ? ERROR_KEY : DELIVERY_IN_PROGRESS_KEY);
                // Delivered always shows the finished text, even if IsCanceled is set.
                case DeliveryState.Delivered:
                    return viewModel.Language.GetText(DELIVERY_FINISHED_KEY);
                default:
                    return "";
            }
        }

        private string FormatPrepareDescription(MvvmCross.Localization.IMvxLanguageBinder language)
        {
            var res = language.GetText(PREPARE_KEY);
            return string.Format(res, language.GetText(PREPARE_CONTACT_INSERT_KEY));
        }

        private string FormatAdvanceOrderScheduledDescription(OrderStatus order, MvvmCross.Localization.IMvxLanguageBinder language)
        {
            // Falls back to the plain prepare text when no ready time is set or the local clock
            // has reached it. Otherwise the time goes in as "h:mm tt", so 14:05 becomes "2:05 PM"
            // under an English culture, and the day goes in as month/day.
            if (!order.ReadyTime.HasValue || DateTime.Now >= order.ReadyTime.Value)
                return FormatPrepareDescription(language);
            var time = order.ReadyTime.Value;
            var res = language.GetText(PREPARE_ADVANCE_ORDER_KEY);
            return string.Format(res, time.ToString("h:mm tt"), time.ToString("M/d"));
        }

        private string FormatPickupDescription(string descriptionKey, string provider, MvvmCross.Localization.IMvxLanguageBinder language)
        {
            var res = language.GetText(descriptionKey);
            // A blank provider fills the placeholder with one space; otherwise the name is padded
            // on both sides, so "X" becomes " X ", and the sentence reads evenly either way.
            if (string.IsNullOrWhiteSpace(provider))
                return string.Format(res, " ");
            return string.Format(res, " " + provider + " ");
        }
    }
}
