using Microsoft.UI.Xaml;

namespace SeltaVo.View.Utility
{
    /// <summary>
    /// The extension form of ViewUtils.GetElementRect that UserMetricsCtrl and CycleView call on an element.
    /// </summary>
    public static class ElementRectExtensions
    {
        /// <summary>
        /// The element's bounds in window coordinates: its top left corner transformed to the window, and its actual size.
        /// </summary>
        public static Windows.Foundation.Rect GetElementRect(this FrameworkElement element)
        {
            return new Windows.Foundation.Rect(element.TransformToVisual(null).TransformPoint(new Windows.Foundation.Point()),
                new Windows.Foundation.Size(element.ActualWidth, element.ActualHeight));
        }
    }
}
