// Stand-in for Microsoft.AppCenter.Analytics: TrackEvent records each event in memory for the host to read and sends nothing.
using System.Collections.Generic;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        static readonly List<TrackedEvent> _trackedEvents = new List<TrackedEvent>();

        /// <summary>
        /// App Center's Analytics has no such list; this returns a copy taken under the lock, so
        /// events tracked later don't change it.
        /// </summary>
        public static IReadOnlyList<TrackedEvent> TrackedEvents
        {
            get
            {
                lock (_trackedEvents)
                {
                    return _trackedEvents.ToArray();
                }
            }
        }

        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            lock (_trackedEvents)
            {
                _trackedEvents.Add(new TrackedEvent(name, properties));
            }
        }
    }

    public class TrackedEvent
    {
        public TrackedEvent(string name, IDictionary<string, string> properties)
        {
            Name = name;
            Properties = properties;
        }

        public string Name { get; }

        public IDictionary<string, string> Properties { get; }
    }
}
