using System.Collections.Generic;
using System.Linq;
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
    /// The visual ancestors of the element, nearest first (the element itself not counted), as TortenexFlyout and the
    /// list controls walk up to their page or to an item that carries attributes.
    /// </summary>
    public static IEnumerable<DependencyObject> GetAncestors(this DependencyObject element)
    {
        DependencyObject parent = element == null ? null : VisualTreeHelper.GetParent(element);
        while (parent != null)
        {
            yield return parent;
            parent = VisualTreeHelper.GetParent(parent);
        }
    }

    /// <summary>
    /// The visual ancestors of the element that are a T, nearest first (the element itself not counted), as the list
    /// and sphere-of-influence controls find the flyout, popup or control that holds them.
    /// </summary>
    public static IEnumerable<T> GetAncestorsOfType<T>(this DependencyObject element) where T : DependencyObject
    {
        return element.GetAncestors().OfType<T>();
    }

    /// <summary>
    /// The visual descendants of the element that are a T, level by level (the children first, then their children),
    /// the element itself not counted.
    /// </summary>
    public static IEnumerable<T> GetDescendantsOfType<T>(this DependencyObject element) where T : DependencyObject
    {
        if (element == null)
        {
            yield break;
        }

        var queue = new Queue<DependencyObject>();
        queue.Enqueue(element);
        while (queue.Count > 0)
        {
            var current = queue.Dequeue();
            int count = VisualTreeHelper.GetChildrenCount(current);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(current, i);
                if (child is T match)
                {
                    yield return match;
                }
                queue.Enqueue(child);
            }
        }
    }

    /// <summary>
    /// The first visual descendant of the element that is a T in the order of GetDescendantsOfType, or null.
    /// </summary>
    public static T GetFirstDescendantOfType<T>(this DependencyObject element) where T : DependencyObject
    {
        return element.GetDescendantsOfType<T>().FirstOrDefault();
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
