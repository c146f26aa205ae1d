/*
 * Feature switches for media library and content features; all are read-only except
 * IsVersion2RestApis, which also has a setter.
 */
namespace MelneDor.Common.Parameters
{
    public interface IFeatureFlags
    {
        bool IsFavoritesEnabled { get; }

        bool IsLastOpenedEnabled { get; }

        bool IsMediaLibraryTileViewEnabled { get; }

        bool IsMediaLibraryStatusColumnEnabled { get; }
        bool IsClmFilterFieldsEnabled { get; }

        bool IsVersion2RestApis { get; set; }

        bool IsPowerPointEnabled { get; }
    }
}
