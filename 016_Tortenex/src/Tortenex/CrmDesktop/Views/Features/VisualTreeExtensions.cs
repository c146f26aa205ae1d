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

    /// <summary>
    /// The first visual descendant of the element that is a T (the element itself not counted), searched depth first
    /// in child order, or null when there is none; views use it to reach the ScrollViewer inside a ListView.
    /// </summary>
    public static T GetVisualChildByType<T>(this DependencyObject element) where T : DependencyObject
    {
        if (element == null)
        {
            return null;
        }
        int count = VisualTreeHelper.GetChildrenCount(element);
        for (int i = 0; i < count; i++)
        {
            DependencyObject child = VisualTreeHelper.GetChild(element, i);
            if (child is T match)
            {
                return match;
            }
            T descendant = child.GetVisualChildByType<T>();
            if (descendant != null)
            {
                return descendant;
            }
        }
        return null;
    }

    /// <summary>
    /// The same lookup as <see cref="GetVisualChildByType{T}"/>: the first visual descendant that is a T, or null.
    /// </summary>
    public static T GetFirstVisualChild<T>(this DependencyObject element) where T : DependencyObject
    {
        return element.GetVisualChildByType<T>();
    }
}
