/*
 * Collects user input through dialogs: a string with an optional validator, a button choice, a
 * nullable list index, or a nullable DateTime.
 */
using System;
using System.Threading.Tasks;

namespace AppCore.Services
{
    public interface IDialogInputService
    {
        Task<string> GetStringAsync(InputDialogParameters parameters, Func<string, bool> validateHandler = null);
        Task<ButtonType> GetChoiceAsync(DialogParameters parameters);
        Task<int?> GetChoiceListAsync(ChoiceListDialogParameters parameters);
        Task<DateTime?> GetDateTimeAsync(DateTimeDialogParameters parameters);
    }
}
