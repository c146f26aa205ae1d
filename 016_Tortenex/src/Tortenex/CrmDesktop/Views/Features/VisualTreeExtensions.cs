using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;

namespace Tortenex.CrmDesktop.Views.Features;

public static class VisualTreeExtensions
{
    /// <summary>
    /// The nearest visual ancestor of the element that is a T (the element itself not counted), or null when there is
    /// none, as ComboBoxItemTemplateSelector and TextblockAttachedProp look up their item container and page.
    /// </summary>
    public static T GetFirstAncestorOfType<T>(this DependencyObject element) where T : DependencyObject
    {
        DependencyObject parent = element == null ? null : VisualTreeHelper.GetParent(element);
        while (parent != null)
        {
            if (parent is T match)
            {
                return match;
            }
            parent = VisualTreeHelper.GetParent(parent);
        }
        return null;
    }
}
