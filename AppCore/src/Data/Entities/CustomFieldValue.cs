/*
 * Carries one custom field's text Value, linked to an option through OptionId.
 */
namespace AppCore.Data.Entities
{
    public class CustomFieldValue
    {
        public long OptionId { get; set; }
        public long Id { get; set; }
        public string Value { get; set; }
    }
}
