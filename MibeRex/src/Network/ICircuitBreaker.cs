using MibeRex.Responses;

namespace MibeRex.Network
{
    /// <summary>
    /// A simple abstraction of the circuit breaker pattern.
    /// </summary>
    public interface ICircuitBreaker
    {
        /// <summary>
        /// Returns the current state of the circuit.
        /// </summary>
        CircuitStatus CheckCircuit();
    }
}
