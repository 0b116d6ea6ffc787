using System;
using AppCore;

namespace AppCoreUI.Droid.Services
{
    /// <summary>
    /// Shows the loading state as plain text lines, in place of a progress dialog.
    /// </summary>
    public class LoadingIndicatorDisplay : ILoadingIndicatorDisplay
    {
        public event EventHandler LoadingDismissed;

        public bool AutoBindLoading => true;

        public bool IsShowing { get; private set; }

        public void ShowIndicator(string message)
        {
            IsShowing = true;
            Console.WriteLine($"[Loading] {message}");
        }

        public void HideIndicator()
        {
            IsShowing = false;
            Console.WriteLine("[Loading] done");
            LoadingDismissed?.Invoke(this, EventArgs.Empty);
        }
    }
}
