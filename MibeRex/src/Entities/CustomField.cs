/*
 * A labelled field with a value, a required flag, a validation regex kept as a string, and a
 * scope.
 */
namespace MibeRex.Entities
{
    public class CustomField
    {
        public long Id { get; set; }
        public string Label { get; set; }
        public string Value { get; set; }
        public bool IsRequired { get; set; }
        public string ValidationRegex { get; set; }
        public CustomFieldScope Scope { get; set; }
    }
}
