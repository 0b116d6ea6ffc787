/*
 * Analytics sink for completed transactions, basket additions, screen hits, and
 * category/action/label events with an optional decimal value.
 */
using MibeRex.Entities;

namespace AppCore.Logging
{
    public interface IAnalyticsEngine
    {
        void LogTransaction(OrderStatus order, Basket basket, Restaurant restaurant);
        void LogAddItemToBasket(Basket currentBasket, long productId);
        void LogScreenHit(string name);
        void LogEvent(string category, string action, string label, decimal? value = null);
    }
}
