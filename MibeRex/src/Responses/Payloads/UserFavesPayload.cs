/*
 * Wrapper object holding a sequence of faves.
 */
using System.Collections.Generic;
using MibeRex.Entities;

namespace MibeRex.Responses.Payloads
{
    internal class UserFavesPayload
    {
        public IEnumerable<Fave> Faves { get; set; }
    }
}
