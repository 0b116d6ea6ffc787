/*
 * Builds a feedback link from the configured feedback URL, adding query parameters that describe
 * the order, the restaurant and whether a user is present. GetFeedbackUrl gathers the parameters
 * and createUrl escapes each value and joins them onto the base URL.
 */
using AppCore.Extensions;
using AppCore.ViewModels.Base;
using MibeRex.Entities;
using System.Collections.Generic;
using System.Linq;

namespace AppCore
{
    internal static class FeedbackExtensions
    {
        public static string GetFeedbackUrl(this ViewModelBase viewModel, OrderStatus order = null, Restaurant restaurant = null)
        {
            // With no configured URL there is no link at all, so callers get an empty string.
            if (string.IsNullOrEmpty(viewModel.Configuration.FeedbackUrl))
                return string.Empty;

            var parameters = new Dictionary<string, string>
            {
                { "gateway", "FullOLO" }
            };

            if (order != null)
            {
                parameters.Add("id", order.OloId);
                parameters.Add("deliverymethod", order.DeliveryMode == DeliveryMode.Delivery ? "1" : "2");
                // The ## pattern drops a leading zero, so 0.5 formats as ".50" before Left(5) is
                // applied.
                parameters.Add("total", order.Total.ToString("##.00").Left(5));
            }

            if (restaurant != null)
                parameters.Add("vendorextref", restaurant.ExternalReference.Replace(" ", string.Empty).Left(5));

            // "1" when CurrentUser is null and "2" otherwise, the same 1/2 coding used for
            // delivery method.
            parameters.Add("isguest", viewModel.CurrentUser == null ? "1" : "2");

            return createUrl(viewModel.Configuration.FeedbackUrl, parameters);
        }

        private static string createUrl(string url, IDictionary<string, string> parameters = null)
        {
            if (parameters == null)
                parameters = new Dictionary<string, string>();

            var paramString = string.Join("&", parameters.Select((par) => string.Format("{0}={1}", par.Key, System.Uri.EscapeDataString(par.Value))));

            // Leading slashes are trimmed from the base URL; only values are escaped, keys are
            // written as given.
            return url.TrimStart('/') + "?" + paramString;
        }
    }
}
