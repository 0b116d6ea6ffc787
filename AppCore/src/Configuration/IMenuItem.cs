/*
 * Contract for a menu entry with icon, text and per-user visibility check.
 */
using AppCore.Data.Entities;
using AppCore.Data.Repositories;

namespace AppCore.Configuration
{
    public interface IMenuItem
    {
        string IconPath { get; }

        string Text { get; }

        bool IsVisible(User user, IKeyValueStore keyValueStore);
    }
}
