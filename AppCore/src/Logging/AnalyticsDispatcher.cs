/*
 * Fans each analytics call out to every registered engine in registration order. It implements
 * IAnalyticsEngine itself, so it can stand wherever a single engine is expected.
 */
using System.Collections.Generic;
using MibeRex.Entities;

namespace AppCore.Logging
{
    public class AnalyticsDispatcher : IAnalyticsDispatcher, IAnalyticsEngine
    {
        /// <summary>
        /// Engines are kept as added, so registering one twice makes it receive each event twice.
        /// </summary>
        List<IAnalyticsEngine> _engines = new List<IAnalyticsEngine>();
        public AnalyticsDispatcher()
        {
        }

        public void AddAnalayticsEngine(IAnalyticsEngine engine)
        {
            _engines.Add(engine);
        }

        public void LogEvent(string category, string action, string label, decimal? value = null)
        {
            // No engine's exception is caught, so a throwing engine keeps the engines registered
            // after it from receiving the event.
            foreach(var engine in _engines)
                engine.LogEvent(category, action, label, value);
        }

        public void LogScreenHit(string name)
        {
            foreach(var engine in _engines)
                engine.LogScreenHit(name);
        }

        public void LogTransaction(OrderStatus order, Basket basket, Restaurant restaurant)
        {
            foreach(var engine in _engines)
                engine.LogTransaction(order, basket, restaurant);
        }

        public void LogAddItemToBasket(Basket currentBasket, long productId)
        {
            foreach(var engine in _engines)
                engine.LogAddItemToBasket(currentBasket, productId);
        }
    }
}
