using System;
using AppCore.Data.Entities;
using AppCore.Data.Repositories;

namespace AppCore
{
    public interface IAccessibilityManager : IDisposable
    {
        /// <summary>
        /// Save, restore and remove in focus all work by the same id. Announcements default to 100
        /// ms and focus restore to 750 ms.
        /// </summary>
        void Announcement(string message, int milliseconds = 100);

        /// <summary>
        /// Trigger layout scanning process.  iOS and Droid have differing ways to determine layouts have 
        /// changed.  So we just expose a method to notify of this.  Wrapping the object in the platform
        /// specifics.
        /// </summary>
        void LayoutChanged();

        void SaveElementInFocus(string id);

        bool RestoreElementInFocus(string id, int milliseconds = 750);

        void RemoveElementInFocusFromCache(string id);

        IAdaFocusSetter FocusSetter { get; }

        bool IsTouchExploreEnabled { get; }

        bool IsEnabled { get; }
    }
}
