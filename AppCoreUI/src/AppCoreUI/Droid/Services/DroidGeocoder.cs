/*
 * Turns an address into coordinates with Android's Geocoder, keeping only the latitude and
 * longitude of each match.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Locations;
using AppCore.Services;
using MvvmCross.Plugins.Location;

namespace AppCoreUI.Droid.Services
{
    /// <summary>
    /// Resolves an address through the device's geocoder.
    /// </summary>
    public class DroidGeocoder : IGeocoder
    {
        /// <summary>
        /// The geocoder is asked for at most five matches.
        /// </summary>
        private const int MaxResults = 5;

        private readonly Context _context;

        public DroidGeocoder(Context context)
        {
            _context = context;
        }

        public async Task<IEnumerable<MvxCoordinates>> GeocodeAddress(string address)
        {
            var addresses = await new Geocoder(_context).GetFromLocationNameAsync(address, MaxResults);
            // The projection is lazy and runs each time the sequence is enumerated.
            return addresses.Select(found => new MvxCoordinates { Latitude = found.Latitude, Longitude = found.Longitude });
        }
    }
}
