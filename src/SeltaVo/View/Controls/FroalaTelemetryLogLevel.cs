/*
 * Info is 0 and the default; Error is 2.
 */
namespace SeltaVo.View.Controls
{
    public enum FroalaTelemetryLogLevel
    {
        Info,
        Warning,
        Error
    }
}
