/*
 * Wrapper holding option groups together with an image path string.
 */
using System.Collections.Generic;
using MibeRex.Entities;

namespace MibeRex.Responses.Payloads
{
    internal class OptionGroupsPayload
    {
        public IEnumerable<OptionGroup> OptionGroups { get; set; }
        public string ImagePath { get; set; }
    }
}
