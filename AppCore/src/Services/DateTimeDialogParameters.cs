using System;

namespace AppCore.Services
{
    /// <summary>
    /// A dialog that lets the user pick a date and time between MinimumDate and MaximumDate.
    /// </summary>
    public class DateTimeDialogParameters : DialogParameters
    {
        public DateTime InitialDate { get; set; }
        public DateTime MinimumDate { get; set; }
        public DateTime MaximumDate { get; set; }
    }
}
