/*
 * Collects counts and success flags for one sync run and times it. Construction starts a stopwatch
 * and records the UTC start time, and Stop halts the stopwatch and records the end time.
 * TotalSeconds reads the stopwatch directly, so before Stop it reports the time elapsed so far.
 */
using System;
using System.Diagnostics;

namespace SeltaVo.Sync;

public class SyncStats {
    public string MobileId { get; set; } = string.Empty;
    public string SyncType { get; set; } = string.Empty;
    /// <summary>
    /// Starts as true, unlike the other success flags, which stay false until set.
    /// </summary>
    public bool VInsightsSuccessful { get; set; } = true;
    public string NewVersion { get; set; } = string.Empty;
    public string OwnerId { get; set; } = string.Empty;

    public SyncStats() {
        _sw = new Stopwatch();
        _sw.Start();
        StartTimestamp = DateTime.UtcNow;
    }
    
    public void Stop() {
        _sw.Stop();
        EndTimestamp = DateTime.UtcNow;
    }

    public int Accounts { get; set; }
    public int Persons { get; set; }
    public int Calls { get; set; }
    public int Documents { get; set; }
    public int Attachments { get; set; }
    public bool UploadSuccessful { get; set; }
    public bool DownloadSuccessful { get; set; }
    public bool NitroSuccessful { get; set; }
    public int Analytics { get; set; }
    public int Nitro { get; set; }
    public DateTime? StartTimestamp { get; set; }
    public DateTime? EndTimestamp { get; set; }
    public double TotalSeconds {
        get {
            if(_sw is not null) {
                return _sw.Elapsed.TotalSeconds;
            }
            return 0;
        }
    }
    public bool Canceled { get; set; }
    public bool MediaProcessed { get; set; }
    Stopwatch _sw;
}
