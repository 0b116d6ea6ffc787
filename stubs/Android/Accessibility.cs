// Stand-in for Android.Views.Accessibility: the accessibility manager, whose screen-reader state the host sets, and the events it sends, kept in a host-readable list.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Views.Accessibility
{
    public enum EventTypes
    {
        WindowContentChanged = 0x800,
        Announcement = 0x4000
    }

    public class AccessibilityEvent
    {
        public AccessibilityEvent(EventTypes eventType, string text = null)
        {
            EventType = eventType;
            Text = text;
        }

        public EventTypes EventType { get; }

        public string Text { get; }
    }

    public class AccessibilityManager
    {
        private readonly List<AccessibilityEvent> _sentEvents = new List<AccessibilityEvent>();

        /// <summary>
        /// True while a screen reader runs; set by the host.
        /// </summary>
        public bool IsEnabled { get; set; }

        public bool IsTouchExplorationEnabled { get; set; }

        public IList<AccessibilityEvent> SentEvents
        {
            get
            {
                lock (_sentEvents)
                    return _sentEvents.ToList();
            }
        }

        /// <summary>
        /// As on Android, sending with no screen reader running is an error.
        /// </summary>
        public void SendAccessibilityEvent(AccessibilityEvent accessibilityEvent)
        {
            if (!IsEnabled)
                throw new InvalidOperationException("Accessibility off");

            lock (_sentEvents)
                _sentEvents.Add(accessibilityEvent);
            Console.WriteLine($"[Accessibility] {accessibilityEvent.EventType} {accessibilityEvent.Text}");
        }
    }
}
