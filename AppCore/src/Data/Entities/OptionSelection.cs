/*
 * Describes chosen options and custom field values, optionally linked to a parent option through
 * ParentOptionId.
 */
using System.Collections.Generic;

namespace AppCore.Data.Entities
{
    public class OptionSelection
    {
        public IList<OptionSelectionItem> Options { get; set; }
        public IList<CustomFieldValue> CustomFieldValues { get; set; }
        public long? ParentOptionId { get; set; }
    }
}
