namespace MelneDor.Common.Applications.Models.Events;

/// <summary>
/// CacheOnly keeps changes in memory; Database persists them.
/// </summary>
public enum SaveMode
{
    CacheOnly,
    Database,
    Grid,
    Staged,
    // Labels edited from the media library's filters (MediaLibraryFiltersViewModel).
    Edit
}
