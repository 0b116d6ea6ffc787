/*
 * Keeps a circuit status in step with the device network type. It reads the current type at
 * construction, updates on each NetworkTypeChanged event, and CheckCircuit returns the last value.
 * No network, local-only and constrained internet open the circuit with a localized reason;
 * Internet, Unknown and any other value close it. Dispose detaches the event handler.
 */
using System;
using MvvmCross.Localization;
using MibeRex.Network;

namespace AppCore.Network
{
    public class NetworkCircuitBreaker : ICircuitBreaker, IDisposable
    {
        private readonly IMvxLanguageBinder _languageBinder;
        private CircuitStatus _status;
        private IConnectivity _connectivity;

        public NetworkCircuitBreaker(IConnectivity connectivity, IMvxLanguageBinder languageBinder)
        {
            _languageBinder = languageBinder;
            _connectivity = connectivity;
            UpdateCircuitStatus(_connectivity.NetworkType);

            connectivity.NetworkTypeChanged += OnNetworkTypeChanged;
        }

        public CircuitStatus CheckCircuit()
        {
            return _status;
        }

        private void OnNetworkTypeChanged(object sender, NetworkTypeChangedEventArgs e)
        {
            UpdateCircuitStatus(e.NetworkType);
        }

        private void UpdateCircuitStatus(NetworkType access)
        {
            switch(access)
            {
                case NetworkType.None:
                    // The reason text is looked up when the type changes, so a later language
                    // change does not alter a status already stored.
                    _status = CircuitStatus.Open(_languageBinder.GetText("NetworkCircuitBreaker_NetworkType_None"));
                    break;

                case NetworkType.Local:
                    _status = CircuitStatus.Open(_languageBinder.GetText("NetworkCircuitBreaker_NetworkType_Local"));
                    break;

                case NetworkType.ConstrainedInternet:
                    _status = CircuitStatus.Open(_languageBinder.GetText("NetworkCircuitBreaker_NetworkType_Constrained"));
                    break;

                // Unknown is grouped with Internet, so an undetermined network does not open the
                // circuit.
                case NetworkType.Unknown:
                case NetworkType.Internet:
                default:
                    _status = CircuitStatus.Closed();
                    break;
            }
        }

        public void Dispose()
        {
            if(_connectivity != null)
                _connectivity.NetworkTypeChanged -= OnNetworkTypeChanged;
        }
    }
}
