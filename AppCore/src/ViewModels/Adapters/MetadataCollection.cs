using System;
using System.Collections.Generic;
using System.Linq;
using MibeRex.Entities;

namespace AppCore.ViewModels.Adapters
{
    /// <summary>
    /// The metadata of a restaurant, option group or option. Each hint is the value of the item
    /// whose key names it, matched ignoring letter case; a missing item, or no metadata at all,
    /// gives null.
    /// </summary>
    public class MetadataCollection
    {
        private readonly IList<MetadataItem> _items;

        public MetadataCollection(IList<MetadataItem> items)
        {
            _items = items ?? new List<MetadataItem>();
        }

        public int Count => _items.Count;

        public string DisplayStyle => GetValue(nameof(DisplayStyle));

        public string NavigationStyle => GetValue(nameof(NavigationStyle));

        public string AutoContinue => GetValue(nameof(AutoContinue));

        private string GetValue(string key)
        {
            return _items.FirstOrDefault(item => string.Equals(item.Key, key, StringComparison.OrdinalIgnoreCase))?.Value;
        }
    }
}
