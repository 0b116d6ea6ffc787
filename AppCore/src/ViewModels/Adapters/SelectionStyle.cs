/*
 * Two selection styles: a check box or a radio button.
 */
namespace AppCore.ViewModels.Adapters
{
    public enum SelectionStyle
    {
        CheckBox,
        RadioButton
    }
}
