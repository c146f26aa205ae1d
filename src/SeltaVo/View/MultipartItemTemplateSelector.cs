using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;


namespace SeltaVo.View {
/// <summary>
/// Lets each bound item carry its own template, so one list can mix layouts without the selector
/// knowing the item types. Items that are not wrappers fall back to the base selection.
/// </summary>
public class MultipartItemTemplateSelector : DataTemplateSelector {

    /// <summary>
    /// Returns the DataTemplate based on the TemplateData
    /// </summary>
    /// <param name="item">The data object to make a template for</param>
    /// <returns>Built Template</returns>
    protected override DataTemplate SelectTemplateCore(object item) {
      return (item is MultipartItemWrapper wrapper) ? wrapper.Template : base.SelectTemplateCore(item);
    }

    /// <summary>
    /// Returns the DataTemplate carried by the wrapped item
    /// </summary>
    /// <param name="item">The data object to make a template for</param>
    /// <param name="container">The container of the item</param>
    /// <returns>Built Template</returns>
    protected override DataTemplate SelectTemplateCore(object item, DependencyObject container) {
      // This overload is the one used for items inside a container; both overloads must agree or
      // virtualized and non-virtualized lists pick different templates.
      return (item is MultipartItemWrapper wrapper) ? wrapper.Template : base.SelectTemplateCore(item, container);
    }
  }

}
