using System.Collections.Generic;

namespace AppCore.Services
{
    /// <summary>
    /// A dialog that lets the user pick one of Choices; SelectedIndex is the one marked at first.
    /// </summary>
    public class ChoiceListDialogParameters : DialogParameters
    {
        public List<string> Choices { get; set; }
        public int SelectedIndex { get; set; }
    }
}
