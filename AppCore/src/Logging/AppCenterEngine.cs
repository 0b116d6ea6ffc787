/*
 * Turns app analytics calls into App Center events through Analytics.TrackEvent, each with
 * string-to-string properties: screen hits, purchases, add-to-cart and general events. Purchase
 * and add-to-cart events take product details from CreateProductDictionary, and the currency is
 * always recorded as USD.
 */
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using Microsoft.AppCenter.Analytics;
using MibeRex.Entities;

namespace AppCore.Logging
{
    public class AppCenterEngine : IAnalyticsEngine
    {
        const string ScreenHitEvent = "ScreenHit";
        const string ScreenKey = "Screen";

        const string TransactionIdKey = "TransactionId";
        const string ValueKey = "Value";
        const string TaxKey = "Tax";
        const string CurrencyKey = "Currency";
        const string CurrencyValue = "USD";
        const string LocationKey = "Location";

        const string EcommercePurchaseEvent = "EcommercePurchase";

        const string AddToCartEvent = "AddToCart";

        const string ActionKey = "Action";

        const string ItemNameKey = "ItemName";
        const string ItemIdKey = "ItemId";
        const string PriceKey = "Price";
        const string QuantityKey = "Quantity";

        public AppCenterEngine()
        {
        }

        public void LogScreenHit(string name)
        {
            Analytics.TrackEvent(ScreenHitEvent, new Dictionary<string, string>
            {
                {
                    ScreenKey, name
                }
            });
        }

        public void LogTransaction(OrderStatus order, Basket basket, Restaurant restaurant)
        {
            var properties = new Dictionary<string, string>
            {
                { TransactionIdKey, order.OloId },
                { ValueKey, order.Total.ToString() },
                { TaxKey, basket.SalesTax.ToString() },
                { CurrencyKey, CurrencyValue },
                { LocationKey, order.VendorName }
            };

            var index = 1;
            foreach(var basketProduct in basket.Products)
            {
                var productJson = JsonConvert.SerializeObject(CreateProductDictionary(basketProduct));
                // Products become numbered keys starting at 1, each holding the product dictionary
                // as JSON; a basket with two products adds Item1 and Item2.
                properties.Add(string.Format("Item{0}", index), productJson);
                index++;
            }

            Analytics.TrackEvent(EcommercePurchaseEvent, properties);
        }

        public void LogAddItemToBasket(Basket currentBasket, long productId)
        {
            // Only the first basket product whose ProductId matches is tracked, and if none
            // matches no event is sent. The event's ItemId is that product's Id, not its
            // ProductId.
            var product = currentBasket.Products.FirstOrDefault(p => p.ProductId == productId);
            if(product == null)
                return;

            Analytics.TrackEvent(AddToCartEvent, CreateProductDictionary(product));
        }

        public void LogEvent(string category, string action, string label, decimal? value)
        {
            // A blank label shifts the action into the value slot. Category Menu, action Open and
            // no label sends Menu with {Action: Open}; with label Burger it sends {Open: Burger}.
            if(string.IsNullOrWhiteSpace(label))
            {
                label = action;
                action = ActionKey;
            }
            var properties = new Dictionary<string, string>
            {
                { action, label }
            };
            // An action named Value would collide with this key and make Add throw.
            if(value.HasValue)
                properties.Add(ValueKey, value.ToString());

            Analytics.TrackEvent(category, properties);
        }

        private IDictionary<string, string> CreateProductDictionary(BasketProduct basketProduct)
        {
            // Price is the product's BaseCost as given, not multiplied by Quantity.
            return new Dictionary<string, string>
            {
                { ItemNameKey, basketProduct.Name },
                { ItemIdKey, basketProduct.Id.ToString() },
                { PriceKey, basketProduct.BaseCost.ToString() },
                { CurrencyKey, CurrencyValue },
                { QuantityKey, basketProduct.Quantity.ToString() }
            };
        }
    }
}
