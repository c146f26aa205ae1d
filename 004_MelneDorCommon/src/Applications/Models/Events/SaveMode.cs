namespace MelneDor.Common.Applications.Models.Events;

/// <summary>
/// CacheOnly keeps changes in memory; Database persists them.
/// </summary>
public enum SaveMode
{
    CacheOnly,
    Database,
    Grid,
    Staged
}
