/*
 * Keeps six fixed zoom factors from 1.0 to 4.0 and a current index into them, reading each factor
 * by position with ElementAt. GetNextZoomLevel only looks at the neighbouring step without moving,
 * SetZoom moves only when that step exists, and ResetZoom returns to the 1.0 entry.
 */
using System.Collections.Generic;
using System.Linq;
using DynamicData;

namespace ClmPlayer.View.Controls
{
    public class ZoomLevel : IZoomLevel
    {
        /// <summary>
        /// Starts at 0, the first listed factor.
        /// </summary>
        private int _zoomLevelIdx;

        private HashSet<double> _zoomLevels = new HashSet<double>()
        {
            1.00,
            1.25,
            1.50,
            2.00,
            3.00,
            4.00
        };


        public ZoomLevel() { }


        public double CurrentZoomLevel => _zoomLevels.ElementAt(_zoomLevelIdx);
        public bool GetNextZoomLevel(bool isZoomIn, out double nextZoomLevel, out int nextZoomLevelIdx)
        {
            nextZoomLevel = 0;
            // For example, at index 5, zooming in gives 6, which is not below the count of 6, so
            // it returns false and nextZoomLevel stays 0.
            nextZoomLevelIdx = isZoomIn ? _zoomLevelIdx + 1 : _zoomLevelIdx - 1;

            if (isZoomIn && nextZoomLevelIdx < _zoomLevels.Count ||
                !isZoomIn && nextZoomLevelIdx >= 0)
            {
                nextZoomLevel = _zoomLevels.ElementAt(nextZoomLevelIdx);
                return true;
            }
            return false;
        }

        public void ResetZoom()
        {
            _zoomLevelIdx = _zoomLevels.IndexOf(1.00);
            // Falls back to the first entry if 1.0 is not found.
            if (_zoomLevelIdx < 0) _zoomLevelIdx = 0;
        }

        public void CleanUp()
        {
        }

        public bool SetZoom(bool isZoomIn)
        {
            double nextZoomLevel;
            int nextZoomLevelIdx;
            if (GetNextZoomLevel(isZoomIn, out nextZoomLevel, out nextZoomLevelIdx))
            {
                _zoomLevelIdx = nextZoomLevelIdx;
                return true;
            }
            return false;
        }
    }
}
