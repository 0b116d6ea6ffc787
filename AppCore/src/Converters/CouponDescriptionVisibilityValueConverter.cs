using MibeRex.Entities;

namespace AppCore.Converters
{
    /// <summary>
    /// Visible only when the basket's coupon has a description.
    /// </summary>
    public class CouponDescriptionVisibilityValueConverter : VisibilityValueConverter
    {
        protected override bool IsATrueValue(object value, object parameter, bool defaultValue)
        {
            // Non-basket values, or a basket without a coupon or description, count as false.
            return value != null && !string.IsNullOrEmpty((value as Basket)?.Coupon?.Description);
        }
    }
}
