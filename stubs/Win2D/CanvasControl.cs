// Stand-in for Win2D (Microsoft.Graphics.Canvas.UI.Xaml, package Microsoft.Graphics.Win2D, not served): CanvasControl,
// the XAML surface Win2D draws on. A plain stand-in: an empty control that draws nothing.
using Microsoft.UI.Xaml.Controls;

namespace Microsoft.Graphics.Canvas.UI.Xaml
{
    public sealed class CanvasControl : UserControl
    {
    }
}
