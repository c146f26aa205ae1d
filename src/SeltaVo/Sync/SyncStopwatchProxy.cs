using System.Diagnostics;

namespace SeltaVo.Sync
{
    /// <summary>
    /// Times the working part of a sync run: Begin starts the clock from zero, End stops it, and
    /// ReportWorking gives the seconds measured (up to now while it still runs). One instance is
    /// shared by the sync code.
    /// </summary>
    public sealed class SyncStopwatchProxy
    {
        public static SyncStopwatchProxy Instance { get; } = new SyncStopwatchProxy();

        private readonly Stopwatch _stopwatch = new Stopwatch();
        private readonly object _lock = new object();

        private SyncStopwatchProxy()
        {
        }

        public void Begin()
        {
            lock (_lock)
            {
                _stopwatch.Restart();
            }
        }

        public void End()
        {
            lock (_lock)
            {
                _stopwatch.Stop();
            }
        }

        public double ReportWorking()
        {
            lock (_lock)
            {
                return _stopwatch.Elapsed.TotalSeconds;
            }
        }
    }
}
