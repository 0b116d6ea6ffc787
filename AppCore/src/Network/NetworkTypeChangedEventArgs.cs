/*
 * Event data carrying the new NetworkType, set once through the constructor.
 */
using System;
namespace AppCore.Network
{
    public class NetworkTypeChangedEventArgs : EventArgs
    {
        public NetworkTypeChangedEventArgs(NetworkType type)
        {
            NetworkType = type;
        }

        public NetworkType NetworkType { get; private set; }
    }
}
