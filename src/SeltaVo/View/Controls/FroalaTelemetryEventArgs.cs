/*
 * Immutable event data holding a log level, message and timestamp, all set once in the constructor
 * and exposed through getter-only properties.
 */
using System;

namespace SeltaVo.View.Controls
{
    public class FroalaTelemetryEventArgs : EventArgs
    {
        public FroalaTelemetryLogLevel Level { get; }
        public string Message { get; }
        public DateTime Timestamp { get; }

        public FroalaTelemetryEventArgs(FroalaTelemetryLogLevel level, string message, DateTime timestamp)
        {
            Level = level;
            Message = message;
            Timestamp = timestamp;
        }
    }
}
