using MvvmCross.Core.ViewModels;
using MibeRex.Entities;

namespace AppCore.ViewModels.Adapters
{
    /// <summary>
    /// An editable basket or order custom field. OriginalValue keeps the value the field was loaded
    /// with, so callers can tell which fields the customer changed.
    /// </summary>
    public class BindableCustomField : MvxNotifyPropertyChanged
    {
        private readonly CustomField _customField;
        private string _value;

        public BindableCustomField(CustomField customField)
        {
            _customField = customField;
            _value = customField.Value;
        }

        public long Id => _customField.Id;

        public string Label => _customField.Label;

        public bool IsRequired => _customField.IsRequired;

        public string ValidationRegex => _customField.ValidationRegex;

        public string OriginalValue => _customField.Value;

        public string Value
        {
            get => _value;
            set
            {
                _value = value;
                RaisePropertyChanged(() => Value);
            }
        }
    }
}
