// Stand-in for Android.Views.View and the Android.Widget views a dialog holds: a button, a text field and a date picker, whose values the host sets as a user would.
using System;

namespace Android.Views
{
    public class View
    {
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        ClassText = 0x1,
        ClassNumber = 0x2,
        TextVariationPassword = 0x80
    }
}

namespace Android.Widget
{
    public class Button : Android.Views.View
    {
        public string Text { get; set; }

        public bool Enabled { get; set; } = true;
    }

    public class EditText : Android.Views.View
    {
        private string _text = string.Empty;

        /// <summary>
        /// Raised after each change of Text.
        /// </summary>
        public event EventHandler TextChanged;

        public string Text
        {
            get => _text;
            set
            {
                _text = value ?? string.Empty;
                TextChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public string Hint { get; set; }

        public Android.Text.InputTypes InputType { get; set; } = Android.Text.InputTypes.ClassText;
    }

    /// <summary>
    /// Holds a date and a time of day (Android splits these into a date and a time picker). A value
    /// outside MinDate..MaxDate is moved to the nearest bound, as the picker's wheels allow no
    /// other.
    /// </summary>
    public class DatePicker : Android.Views.View
    {
        private DateTime _dateTime;

        public DateTime MinDate { get; set; } = DateTime.MinValue;

        public DateTime MaxDate { get; set; } = DateTime.MaxValue;

        public DateTime DateTime
        {
            get => _dateTime;
            set => _dateTime = value < MinDate ? MinDate : value > MaxDate ? MaxDate : value;
        }
    }
}
