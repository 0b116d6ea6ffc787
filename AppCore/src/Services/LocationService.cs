/*
 * Wraps an MvvmCross location watcher behind a permission check. Start first stops any running
 * watch, then asks the permissions service for location access, and only if it is granted starts
 * coarse updates every ten minutes. Tracking runs in foreground or background mode, fixed at
 * construction. Each fix raises CurrentLocationChanged with empty arguments, so listeners read
 * CurrentLocation, which returns null if the watcher throws.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Plugins.Location;
using Plugin.Permissions.Abstractions;
using Xamarin.Essentials;

namespace AppCore.Services
{
    public class LocationService : ILocationService
    {
        private readonly IMvxLocationWatcher _locationWatcher;

        private readonly IPermissionsService _permissionsService;

        public event EventHandler CurrentLocationChanged;

        public LocationService(IMvxLocationWatcher locationWatcher, IPermissionsService permissionsService, bool backgroundTracking)
        {
            _locationWatcher = locationWatcher;
            _permissionsService = permissionsService;
            TracksInBackground = backgroundTracking;
        }

        public bool TracksInBackground { get; }

        /// <summary>
        /// Reports false when no watcher was supplied, rather than throwing.
        /// </summary>
        public bool LocationServiceStarted => _locationWatcher != null && _locationWatcher.Started;

        public MvxGeoLocation CurrentLocation
        {
            get
            {
                try
                {
                    return _locationWatcher.CurrentLocation;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Start listening to location updates.
        /// </summary>
        /// <returns>
        /// Returns true if ability to track location granted.
        /// </returns>
        public async Task<bool> Start()
        {
            // Stopping first lets Start be called again to restart. If permission is then denied,
            // tracking stays off.
            Stop();
            if(!await _permissionsService.PermissionGrantedAsync(Permission.Location))
            {
                return false;
            }
            var options = new MvxLocationOptions
            {
                Accuracy = MvxLocationAccuracy.Coarse,
                TimeBetweenUpdates = TimeSpan.FromMinutes(10),
                TrackingMode = TracksInBackground
                    ? MvxLocationTrackingMode.Background
                    : MvxLocationTrackingMode.Foreground
            };
            // Watcher errors go to an empty handler, so a failure shows only as no further change
            // events.
            _locationWatcher.Start(options, OnLocationChanged, error => { });
            return true;
        }

        public void Stop()
        {
            _locationWatcher.Stop();
        }

        private void OnLocationChanged(MvxGeoLocation location)
        {
            CurrentLocationChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
