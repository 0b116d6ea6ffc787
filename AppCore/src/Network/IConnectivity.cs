/*
 * Exposes the current NetworkType and an event raised for its changes.
 */
using System;

namespace AppCore.Network
{
    public interface IConnectivity
    {
        NetworkType NetworkType { get; }
        event EventHandler<NetworkTypeChangedEventArgs> NetworkTypeChanged;
    }
}
