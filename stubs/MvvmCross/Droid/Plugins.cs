// Stand-in for MvvmCross 5's Android Location and PhoneCall plugins: a location watcher over the Android LocationManager and a phone call task that opens the dialer.
using System;
using Android.Content;
using Android.Locations;

namespace MvvmCross.Plugins.Location.Droid
{
    /// <summary>
    /// Coarse accuracy, the only one asked for, is served by the network provider.
    /// </summary>
    public class MvxAndroidLocationWatcher : IMvxLocationWatcher, ILocationListener
    {
        private readonly Context _context;
        private LocationManager _locationManager;
        private Action<MvxGeoLocation> _success;

        public MvxAndroidLocationWatcher(Context context)
        {
            _context = context;
        }

        public bool Started => _locationManager != null;

        /// <summary>
        /// The last known position; null if there is none. Reading it before Start throws.
        /// </summary>
        public MvxGeoLocation CurrentLocation
        {
            get
            {
                if (_locationManager == null)
                    throw new InvalidOperationException("Location Manager not started");

                var location = _locationManager.GetLastKnownLocation(LocationManager.NetworkProvider);
                return location == null ? null : CreateLocation(location);
            }
        }

        /// <summary>
        /// Listens for position changes and reports the last known position at once, if there is
        /// one. The error callback is never called: the provider is always there.
        /// </summary>
        public void Start(MvxLocationOptions options, Action<MvxGeoLocation> success, Action<MvxLocationError> error)
        {
            _success = success;
            _locationManager = (LocationManager)_context.GetSystemService(Context.LocationService);
            _locationManager.RequestLocationUpdates(LocationManager.NetworkProvider, (long)options.TimeBetweenUpdates.TotalMilliseconds, 0, this);

            var lastKnownLocation = _locationManager.GetLastKnownLocation(LocationManager.NetworkProvider);
            if (lastKnownLocation != null)
                success(CreateLocation(lastKnownLocation));
        }

        public void Stop()
        {
            _locationManager?.RemoveUpdates(this);
            _locationManager = null;
        }

        public void OnLocationChanged(Android.Locations.Location location)
        {
            _success?.Invoke(CreateLocation(location));
        }

        private static MvxGeoLocation CreateLocation(Android.Locations.Location location)
        {
            return new MvxGeoLocation
            {
                Coordinates = new MvxCoordinates { Latitude = location.Latitude, Longitude = location.Longitude }
            };
        }
    }
}

namespace MvvmCross.Plugins.PhoneCall.Droid
{
    /// <summary>
    /// Opens the dialer with the number filled in; the name is not used.
    /// </summary>
    public class MvxPhoneCallTask : IMvxPhoneCallTask
    {
        private readonly Context _context;

        public MvxPhoneCallTask(Context context)
        {
            _context = context;
        }

        public void MakePhoneCall(string name, string number)
        {
            _context.StartActivity(new Intent(Intent.ActionDial, "tel:" + number));
        }
    }
}
