/*
 * Location tracking with Start and Stop, the current location, a started flag, a
 * background-tracking flag and a change event; Start returns a bool.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Plugins.Location;

namespace AppCore.Services
{
    public interface ILocationService
    {
        event EventHandler CurrentLocationChanged;
        MvxGeoLocation CurrentLocation { get; }

        bool TracksInBackground { get; }

        Task<bool> Start();
        void Stop();

        bool LocationServiceStarted { get; }
    }
}
