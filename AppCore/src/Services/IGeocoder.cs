/*
 * Asynchronously resolves an address string into zero or more coordinates.
 */
using MvvmCross.Plugins.Location;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AppCore.Services
{
    public interface IGeocoder
    {
        Task<IEnumerable<MvxCoordinates>> GeocodeAddress(string address);
    }
}
