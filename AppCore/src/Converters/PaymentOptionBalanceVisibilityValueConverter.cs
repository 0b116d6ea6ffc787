/*
 * Shows a payment option's balance only when its balance lookup reports success. A value that is
 * not an IPaymentOptionBalance, or a missing balance, passes null with false as the default.
 */
using System;
using System.Globalization;
using AppCore.ViewModels.Adapters.Checkout;
using MvvmCross.Platform.UI;

namespace AppCore.Converters
{
    public class PaymentOptionBalanceVisibilityValueConverter : VisibilityValueConverterBase
    {
        protected override MvxVisibility Convert(object value, object parameter, CultureInfo culture)
        {
            var payment = value as IPaymentOptionBalance;
            return IsATrueValue(payment?.Balance?.Success, parameter, false) ? MvxVisibility.Visible : MvxVisibility.Collapsed;
        }
    }
}
