/*
 * Position and size of a thumbnail drawing area, consumed by DwmWin32Wrapper.Draw.
 */
namespace MelneDor.Common.Wrappers
{
    public class RectItem
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }
}
