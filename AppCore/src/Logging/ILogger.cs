/*
 * Logging contract: errors with optional custom data, plus trace messages.
 */
using System;
using System.Collections;

namespace AppCore.Logging
{
    public interface ILogger
    {
        void Error(Exception ex, IDictionary customData = null);
        void Trace(string message);
    }
}
