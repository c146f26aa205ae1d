/*
 * Copies X, Y, Width and Height from a Windows.Foundation.Rect into the inherited RectItem
 * properties.
 */
using MelneDor.Common.Wrappers;

namespace MelneDor.HostApp.Applications.Models
{
    public class RectItemAdapter : RectItem
    {
        public RectItemAdapter(Windows.Foundation.Rect rect)
        {
            X = rect.X;
            Y = rect.Y;
            Width = rect.Width;
            Height = rect.Height;
        }
    }
}
