/*
 * Wraps the system accessibility manager, fetched once from the context in the constructor.
 * Announcements and layout changes both go through Send, which drops the event when the manager
 * reports accessibility off. The focus setter is created over the messenger and disposed with this
 * object.
 */
using Android.Content;
using Android.Views.Accessibility;
using AppCore;
using AppCore.Accessibility;
using MvvmCross.Plugins.Messenger;

namespace AppCoreUI.Droid.Services
{
    /// <summary>
    /// Speaks announcements and reports layout changes through the system accessibility manager,
    /// only while a screen reader runs. The app keeps no element in focus across screens, so
    /// saving and restoring focus do nothing.
    /// </summary>
    public class DroidAccessibilityManager : IAccessibilityManager
    {
        private readonly AccessibilityManager _accessibilityManager;

        public DroidAccessibilityManager(Context context, IMvxMessenger messenger)
        {
            _accessibilityManager = (AccessibilityManager)context.GetSystemService(Context.AccessibilityService);
            FocusSetter = new AdaFocusSetter(messenger);
        }

        public IAdaFocusSetter FocusSetter { get; }

        public bool IsTouchExploreEnabled => _accessibilityManager.IsTouchExplorationEnabled;

        public bool IsEnabled => _accessibilityManager.IsEnabled;

        public void Announcement(string message, int milliseconds = 100)
        {
            // Builds an announcement event with the message, for the screen reader to speak.
            Send(new AccessibilityEvent(EventTypes.Announcement, message));
        }

        public void LayoutChanged()
        {
            // A window-content-changed event, which tells the screen reader the layout has
            // changed.
            Send(new AccessibilityEvent(EventTypes.WindowContentChanged));
        }

        public void SaveElementInFocus(string id)
        {
        }

        public bool RestoreElementInFocus(string id, int milliseconds = 750)
        {
            // False tells the caller no focus was restored.
            return false;
        }

        public void RemoveElementInFocusFromCache(string id)
        {
        }

        public void Dispose()
        {
            // The focus setter is the only resource this object disposes.
            FocusSetter.Dispose();
        }

        private void Send(AccessibilityEvent accessibilityEvent)
        {
            if (_accessibilityManager.IsEnabled)
                _accessibilityManager.SendAccessibilityEvent(accessibilityEvent);
        }
    }
}
