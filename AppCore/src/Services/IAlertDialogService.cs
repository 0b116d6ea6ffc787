/*
 * Defines a three-value button kind and an alert service whose overloads show either a plain
 * message or a UserMessagePayload, optionally with title and OK-button text. Plain-message
 * overloads report dismissal through an int callback.
 */
using System;
using System.Threading.Tasks;
using AppCore.Data.Entities;

namespace AppCore.Services
{
    public enum ButtonType
    {
        Positive,
        Negative,
        Neutral
    }

    public interface IAlertDialogService
    {
        Task ShowAsync(string message, Action<int> onComplete, string title, string okButton, bool usePresentingViewControllerForAlerts = false);
        Task ShowAsync(string message, Action<int> onComplete, string title, bool usePresentingViewControllerForAlerts = false);
        Task ShowAsync(string message, Action<int> onComplete, bool usePresentingViewControllerForAlerts = false);
        
        Task ShowAsync(UserMessagePayload payload, string title, string okButton);
        Task ShowAsync(UserMessagePayload payload, string title);
        Task ShowAsync(UserMessagePayload payload);
    }
}
