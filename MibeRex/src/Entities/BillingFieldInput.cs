/*
 * Describes one input a billing scheme asks for: its name, type, label, minimum and maximum
 * length, and whether it is mandatory.
 */
using System;

namespace MibeRex.Entities
{
    public class BillingFieldInput
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string Label { get; set; }
        public int MinLength { get; set; }
        public int MaxLength { get; set; }
        public bool IsMandatory { get; set; }
    }
}
