/*
 * Wrapper object holding a sequence of restaurants.
 */
using System.Collections.Generic;
using MibeRex.Entities;

namespace MibeRex.Responses.Payloads
{
    internal class RestaurantListPayload
    {
        public IEnumerable<Restaurant> Restaurants { get; set; }
    }
}
