/*
 * Visual-tree and window helpers: a Visibility inverter with a chosen hidden value, a depth-first
 * name search through visual children, and a mapping from presenter state to WindowState.
 */
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Tortenex.CrmDesktop.Views.Windows;

namespace Tortenex.CrmDesktop.Views.Features;

public static class ViewExtensions
{
    public static Visibility Invert(this Visibility visibility, Visibility invisibleValue = Visibility.Collapsed) 
    {
        return visibility == Visibility.Visible ? invisibleValue : Visibility.Visible;
    }

    /// <summary>
    /// Checks each child's name and then its subtree before moving to the next sibling, and the
    /// first match wins. The parent itself is never compared, and a child that is not a
    /// FrameworkElement is skipped along with everything under it. Returns null when nothing
    /// matches.
    /// </summary>
    public static FrameworkElement FindChildByName(this FrameworkElement parent, string name)
    {
        FrameworkElement matchedChild = null;

        int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
        if (childrenCount > 0)
        {
            for (int index = 0; index < childrenCount; index++)
            {
                // Get child
                if (VisualTreeHelper.GetChild(parent, index) is FrameworkElement child)
                {
                    // If we found the match, return it
                    matchedChild = child.Name == name ? child : FindChildByName(child, name);
                }

                if (matchedChild != null)
                {
                    break;
                }
            }
        }

        return matchedChild;
    }

    public static WindowState ToWindowState(this OverlappedPresenterState overlappedPresenterState)
    {
        // Any state other than Minimized or Maximized maps to Restored.
        return overlappedPresenterState switch
        {
            OverlappedPresenterState.Minimized => WindowState.Minimized,
            OverlappedPresenterState.Maximized => WindowState.Maximized,
            _ => WindowState.Restored
        };
    }

}
