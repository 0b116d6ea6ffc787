using MvvmCross.Core.ViewModels;
using MibeRex.Entities;

namespace AppCore.ViewModels.Adapters
{
    /// <summary>
    /// A free-text field of a menu option. OptionId names the option it belongs to; Value notifies
    /// its listeners, which select the option once text is typed.
    /// </summary>
    public class BindableOptionCustomField : MvxNotifyPropertyChanged
    {
        private readonly OptionCustomField _field;
        private string _value;

        public BindableOptionCustomField(OptionCustomField field, long optionId)
        {
            _field = field;
            OptionId = optionId;
        }

        public long Id => _field.Id;

        public long OptionId { get; }

        public bool IsRequired => _field.IsRequired;

        public string Label => _field.Label;

        public int MaxLength => _field.MaxLength;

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
