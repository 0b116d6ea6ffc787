/*
 * Describes a billing scheme with its type, the accounts stored under it, the input fields it
 * requires and whether its balance can be checked.
 */
using System;
using System.Collections.Generic;

namespace MibeRex.Entities
{
    public class BillingScheme
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public BillingSchemeType Type { get; set; }
        public IList<BillingAccount> Accounts { get; set; }
        public IList<BillingFieldInput> Fields { get; set; }
        public bool CanCheckBalance { get; set; }
    }
}
