/*
 * Wrapper object holding a sequence of favourite locations.
 */
using System.Collections.Generic;
using MibeRex.Entities;

namespace MibeRex.Responses.Payloads
{
    internal class UserFaveLocationsPayload
    {
        public IEnumerable<FaveLocation> FaveLocations { get; set; }
    }
}
