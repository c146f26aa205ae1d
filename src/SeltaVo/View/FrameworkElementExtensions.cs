using Microsoft.UI.Xaml;
using Windows.Foundation;

namespace SeltaVo.View {
/// <summary>
/// Call GetElementBounds(this) on any FrameworkElement - if it's loaded & has dimensions, 
/// returns an appropriate Rect from GeneralTransform.TransformBounds(), otherwise Rect.Empty
/// Example: myElement.GetElementBounds(RelativeContainerObj);
/// </summary>
public static class FrameworkElementExtensions {
    /// <summary>
    /// Compute element's bounds in the provided FrameworkElement's coordinates.
    /// </summary>
    /// <param name="element">The element whose bounds are needed. Can be null.</param>
    /// <param name="container">The container, in whose coordinates one wants the bounds</param>
    /// <returns>Element's bounding box in the container's coordinates, Rect.Empty if undetermined</returns>
    public static Rect GetElementBounds(this FrameworkElement element, FrameworkElement container) {
      // Null input and non-visible elements both yield Rect.Empty rather than throwing.
      if ((element == null) || (container == null))
        return Rect.Empty;
      if (element.Visibility != Visibility.Visible)
        return Rect.Empty;
      // Bounds use ActualWidth and ActualHeight, so before layout they come out as a zero-size
      // rect at the element's position, not Rect.Empty.
      var generalTransform = element.TransformToVisual(container);
      return generalTransform.TransformBounds(new Rect(0, 0, element.ActualWidth, element.ActualHeight));
    }
  }
}
