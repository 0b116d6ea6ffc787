/*
 * Builds every dialog through CreateBuilder, which wires each of the three buttons to a callback
 * that gets a ButtonType. Each public method turns that callback, or a list choice, into the
 * result of its own TaskCompletionSource. Text and date dialogs carry an extra view, an EditText
 * or a DatePicker, whose value is read at the moment the positive button is pressed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Text;
using Android.Widget;
using AppCore;
using AppCore.Services;

namespace AppCoreUI.Droid.Services
{
    /// <summary>
    /// Asks the user through alert dialogs; each task completes when the user answers. Any button
    /// cancels a list dialog, and a button other than the positive one cancels a text or date
    /// dialog; a cancelled dialog yields null.
    /// </summary>
    public class DialogInputService : IDialogInputService
    {
        private readonly Context _context;

        public DialogInputService(Context context)
        {
            _context = context;
        }

        public Task<string> GetStringAsync(InputDialogParameters parameters, Func<string, bool> validateHandler = null)
        {
            var result = new TaskCompletionSource<string>();
            var input = new EditText
            {
                Hint = parameters.Hint,
                InputType = ToInputTypes(parameters.Type),
                Text = parameters.InitialInput
            };

            // The text is read when the button is pressed, so edits made after the dialog opened
            // are included.
            var dialog = CreateBuilder(parameters, button => result.SetResult(button == ButtonType.Positive ? input.Text : null))
                .SetView(input)
                .Create();

            // The positive button is usable only while the text passes the validation.
            if (validateHandler != null)
            {
                // Enabled is set once from the initial text and again on every change. For
                // example, with a handler that requires a non-empty string, an empty InitialInput
                // starts with the button disabled, and typing one character enables it.
                var positiveButton = dialog.GetButton(DialogButtonType.Positive);
                positiveButton.Enabled = validateHandler(input.Text);
                input.TextChanged += (sender, e) => positiveButton.Enabled = validateHandler(input.Text);
            }

            dialog.Show();
            return result.Task;
        }

        public Task<ButtonType> GetChoiceAsync(DialogParameters parameters)
        {
            var result = new TaskCompletionSource<ButtonType>();
            // result.SetResult is the callback itself, so the task yields whichever of the three
            // buttons was pressed.
            CreateBuilder(parameters, result.SetResult).Show();
            return result.Task;
        }

        public Task<int?> GetChoiceListAsync(ChoiceListDialogParameters parameters)
        {
            var result = new TaskCompletionSource<int?>();
            // Tapping an item dismisses the dialog and yields its zero-based index; SelectedIndex
            // marks the item shown as chosen when the list opens.
            CreateBuilder(parameters, button => result.SetResult(null))
                .SetSingleChoiceItems(parameters.Choices.ToArray(), parameters.SelectedIndex, (sender, e) =>
                {
                    ((AlertDialog)sender).Dismiss();
                    result.SetResult(e.Which);
                })
                .Show();
            return result.Task;
        }

        public Task<DateTime?> GetDateTimeAsync(DateTimeDialogParameters parameters)
        {
            var result = new TaskCompletionSource<DateTime?>();
            var picker = new DatePicker
            {
                MinDate = parameters.MinimumDate,
                MaxDate = parameters.MaximumDate,
                DateTime = parameters.InitialDate
            };
            // Only the positive button yields the picked date; the picker's range comes from
            // MinimumDate and MaximumDate.
            CreateBuilder(parameters, button => result.SetResult(button == ButtonType.Positive ? picker.DateTime : (DateTime?)null))
                .SetView(picker)
                .Show();
            return result.Task;
        }

        /// <summary>
        /// Buttons without text are left out by the dialog.
        /// </summary>
        private AlertDialog.Builder CreateBuilder(DialogParameters parameters, Action<ButtonType> onButton)
        {
            return new AlertDialog.Builder(_context)
                .SetTitle(parameters.Title)
                .SetMessage(parameters.Message)
                .SetPositiveButton(parameters.PositiveButton, (sender, e) => onButton(ButtonType.Positive))
                .SetNegativeButton(parameters.NegativeButton, (sender, e) => onButton(ButtonType.Negative))
                .SetNeutralButton(parameters.NeutralButton, (sender, e) => onButton(ButtonType.Neutral));
        }

        private static InputTypes ToInputTypes(InputType type)
        {
            switch (type)
            {
                // Password adds a variation flag to the text class, which hides the typed
                // characters; every type other than Number and Password maps to plain text.
                case InputType.Number:
                    return InputTypes.ClassNumber;
                case InputType.Password:
                    return InputTypes.ClassText | InputTypes.TextVariationPassword;
                default:
                    return InputTypes.ClassText;
            }
        }
    }
}
