using System.Collections.Generic;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;

namespace SeltaVo.View.Utility;

/// <summary>
/// Walks the visual tree up from an element. Where an element has no visual parent (the content
/// of a popup, whose visual parent is the popup root), its logical parent (the Popup) is taken, so
/// an element inside a popup finds the popup among its ancestors.
/// </summary>
public static class VisualTreeExtensions
{
    /// <summary>The ancestors of start, nearest first (start itself not included).</summary>
    public static IEnumerable<DependencyObject> GetAncestors(this DependencyObject start)
    {
        DependencyObject current = start;
        while (current != null)
        {
            DependencyObject parent = VisualTreeHelper.GetParent(current);
            if (parent == null && current is FrameworkElement element)
            {
                parent = element.Parent;
            }

            if (parent != null)
            {
                yield return parent;
            }

            current = parent;
        }
    }

    /// <summary>The ancestors of start that are a T, nearest first.</summary>
    public static IEnumerable<T> GetAncestorsOfType<T>(this DependencyObject start) where T : DependencyObject
    {
        foreach (DependencyObject ancestor in start.GetAncestors())
        {
            if (ancestor is T match)
            {
                yield return match;
            }
        }
    }
}
