/*
 * Supplies the current UTC time, letting callers such as MemoryCache take any clock.
 */
using System;

namespace AppCore
{
    public interface IClock
    {
        DateTime UtcTimeNow { get; }
    }
}
