/*
 * Wrapper holding menu label disclaimers together with an image path string.
 */
using System.Collections.Generic;
using MibeRex.Entities;

namespace MibeRex.Responses.Payloads
{
    internal class DisclaimersPayload
    {
        public IEnumerable<MenuItemLabelDisclaimer> Disclaimers { get; set; }
        public string ImagePath { get; set; }
    }
}
