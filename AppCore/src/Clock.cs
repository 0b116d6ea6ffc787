/*
 * Implements IClock by returning DateTime.UtcNow fresh on every read.
 */
using System;

namespace AppCore
{
    public class Clock : IClock
    {
        public DateTime UtcTimeNow => DateTime.UtcNow;

        public Clock()
        {
        }
    }
}
