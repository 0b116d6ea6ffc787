// Stand-in for Android.Locations: a location manager whose position the host sets, as on an emulator, and an offline geocoder that finds no address.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;

namespace Android.Locations
{
    public class Location
    {
        public Location(string provider)
        {
            Provider = provider;
        }

        public string Provider { get; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        /// <summary>
        /// UTC time of the fix, in milliseconds since 1970.
        /// </summary>
        public long Time { get; set; }
    }

    public interface ILocationListener
    {
        void OnLocationChanged(Location location);
    }

    /// <summary>
    /// One test provider serves every provider name.
    /// </summary>
    public class LocationManager
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";

        private readonly List<ILocationListener> _listeners = new List<ILocationListener>();
        private Location _lastKnownLocation;

        public void RequestLocationUpdates(string provider, long minTimeMs, float minDistanceM, ILocationListener listener)
        {
            lock (_listeners)
                _listeners.Add(listener);
        }

        public void RemoveUpdates(ILocationListener listener)
        {
            lock (_listeners)
                _listeners.Remove(listener);
        }

        /// <summary>
        /// Null until the host has set a position.
        /// </summary>
        public Location GetLastKnownLocation(string provider)
        {
            lock (_listeners)
                return _lastKnownLocation;
        }

        /// <summary>
        /// Moves the device: the position becomes the last known one and every listener hears of
        /// it.
        /// </summary>
        public void SetTestProviderLocation(double latitude, double longitude)
        {
            var location = new Location(GpsProvider)
            {
                Latitude = latitude,
                Longitude = longitude,
                Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
            };
            List<ILocationListener> listeners;
            lock (_listeners)
            {
                _lastKnownLocation = location;
                listeners = _listeners.ToList();
            }
            Console.WriteLine($"[Location] {latitude}, {longitude}");
            // Updates reach the listeners on the main thread, as they do for an app's main looper.
            new Handler(Looper.MainLooper).Post(() =>
            {
                foreach (var listener in listeners)
                    listener.OnLocationChanged(location);
            });
        }
    }

    public class Address
    {
        public double Latitude { get; }

        public double Longitude { get; }
    }

    /// <summary>
    /// The device has no geocoding service, so no name resolves.
    /// </summary>
    public class Geocoder
    {
        public Geocoder(Context context)
        {
        }

        public Task<IList<Address>> GetFromLocationNameAsync(string locationName, int maxResults)
        {
            return Task.FromResult<IList<Address>>(new List<Address>());
        }
    }
}
