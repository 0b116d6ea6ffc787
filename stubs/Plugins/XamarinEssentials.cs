// Stand-in for Xamarin.Essentials' Connectivity: network access read from this machine's network interfaces, with a change event.
using System;
using System.Linq;
using System.Net.NetworkInformation;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access)
        {
            NetworkAccess = access;
        }

        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        static readonly object _gate = new object();
        static EventHandler<ConnectivityChangedEventArgs> _connectivityChanged;
        static NetworkAccess _lastAccess;

        /// <summary>
        /// An operational interface other than loopback stands for a working connection (Internet);
        /// loopback alone is Local; nothing up is None.
        /// </summary>
        public static NetworkAccess NetworkAccess
        {
            get
            {
                var interfaces = NetworkInterface.GetAllNetworkInterfaces();
                if (interfaces.Any(i => i.NetworkInterfaceType != NetworkInterfaceType.Loopback && i.OperationalStatus == OperationalStatus.Up))
                    return NetworkAccess.Internet;

                // Linux reports loopback as Unknown rather than Up.
                if (interfaces.Any(i => i.NetworkInterfaceType == NetworkInterfaceType.Loopback && i.OperationalStatus != OperationalStatus.Down))
                    return NetworkAccess.Local;

                return NetworkAccess.None;
            }
        }

        /// <summary>
        /// Listens to the machine's network changes while anyone is subscribed, and is raised when
        /// the computed access differs from the last one seen.
        /// </summary>
        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged
        {
            add
            {
                lock (_gate)
                {
                    if (_connectivityChanged == null)
                    {
                        _lastAccess = NetworkAccess;
                        NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;
                        NetworkChange.NetworkAddressChanged += OnNetworkAddressChanged;
                    }
                    _connectivityChanged += value;
                }
            }
            remove
            {
                lock (_gate)
                {
                    _connectivityChanged -= value;
                    if (_connectivityChanged == null)
                    {
                        NetworkChange.NetworkAvailabilityChanged -= OnNetworkAvailabilityChanged;
                        NetworkChange.NetworkAddressChanged -= OnNetworkAddressChanged;
                    }
                }
            }
        }

        static void OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e) => CheckForChange();

        static void OnNetworkAddressChanged(object sender, EventArgs e) => CheckForChange();

        static void CheckForChange()
        {
            EventHandler<ConnectivityChangedEventArgs> handler;
            var access = NetworkAccess;
            lock (_gate)
            {
                if (access == _lastAccess)
                    return;
                _lastAccess = access;
                handler = _connectivityChanged;
            }
            handler?.Invoke(null, new ConnectivityChangedEventArgs(access));
        }
    }
}
