/*
 * Extends the base dialog parameters with input kind, starting text, hint and an optional length
 * cap.
 */
using System;

namespace AppCore.Services
{
    public class InputDialogParameters : DialogParameters
    {
        public InputType Type { get; set; }
        public string InitialInput { get; set; }
        public string Hint { get; set; }
        public int? MaxLength { get; set; }
    }
}
