/*
 * Tracks a zoom level, previews the next level and its index, steps zoom in or out, and resets.
 */
namespace ClmPlayer.View.Controls;

public interface IZoomLevel
{
    double CurrentZoomLevel { get; }

    bool GetNextZoomLevel(bool isZoomIn, out double nextZoomLevel, out int nextZoomLevelIdx);

    bool SetZoom(bool isZoomIn);

    void ResetZoom();

    void CleanUp();
}
