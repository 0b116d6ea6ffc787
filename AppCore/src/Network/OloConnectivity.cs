/*
 * Adapts the static Xamarin.Essentials Connectivity API to IConnectivity. It converts each
 * NetworkAccess value to the app's NetworkType, reads the current type live on every NetworkType
 * access, and re-raises ConnectivityChanged as NetworkTypeChanged.
 */
using System;
using Xamarin.Essentials;

namespace AppCore.Network
{
    /// <summary>
    /// wrapper around Xamarin.Essentials api to expose events and values in an mvvm-cross friendly way
    /// </summary>
    public class OloConnectivity : IConnectivity, IDisposable
    {
        public OloConnectivity()
        {
            // The static event holds this instance until Dispose removes the handler.
            Connectivity.ConnectivityChanged += OnConnectivityChanged;
        }

        private void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // With no subscribers the change is ignored.
            if(NetworkTypeChanged != null)
            {
                NetworkTypeChanged(this, new NetworkTypeChangedEventArgs(FromNetworkAccess(e.NetworkAccess)));
            }
        }

        public NetworkType NetworkType { get { return FromNetworkAccess(Connectivity.NetworkAccess); } }

        private NetworkType FromNetworkAccess(NetworkAccess access)
        {
            switch(access)
            {
                case NetworkAccess.None:
                    return NetworkType.None;

                case NetworkAccess.Local:
                    return NetworkType.Local;

                case NetworkAccess.ConstrainedInternet:
                    return NetworkType.ConstrainedInternet;

                case NetworkAccess.Internet:
                    return NetworkType.Internet;

                // Any value not listed, such as NetworkAccess.Unknown, becomes
                // NetworkType.Unknown.
                default:
                    return NetworkType.Unknown;
            }
        }

        public void Dispose()
        {
            Connectivity.ConnectivityChanged -= OnConnectivityChanged;
        }

        public event EventHandler<NetworkTypeChangedEventArgs> NetworkTypeChanged;
    }
}
