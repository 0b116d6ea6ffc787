/*
 * Contract for a loading indicator that shows with a message, hides, and reports dismissal.
 */
using System;

namespace AppCore
{
    public interface ILoadingIndicatorDisplay
    {
        event EventHandler LoadingDismissed;

        void ShowIndicator(string message);
        void HideIndicator();

        bool AutoBindLoading { get; }

        bool IsShowing { get; }
    }
}
