/*
 * Exception JsonRestClient throws when the circuit breaker reports an open circuit, carrying the
 * breaker's user message.
 */
using System;

namespace MibeRex.Exceptions
{
    public class NetworkCircuitBreakerException : Exception
    {
        public NetworkCircuitBreakerException(string message) : base(message)
        {
        }
    }
}
