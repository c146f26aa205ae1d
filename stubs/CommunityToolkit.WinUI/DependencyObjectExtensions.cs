// Stand-in for CommunityToolkit.WinUI (package CommunityToolkit.WinUI.Extensions, not served):
// the visual-tree search extensions that the project calls (FindDescendant by name or by type and predicate).
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;

namespace CommunityToolkit.WinUI
{
    public static class DependencyObjectExtensions
    {
        /// <summary>Depth-first search of the visual tree below <paramref name="element"/> for a FrameworkElement named <paramref name="name"/>.</summary>
        public static FrameworkElement FindDescendant(this DependencyObject element, string name, StringComparison comparisonType = StringComparison.Ordinal)
        {
            return element.FindDescendant<FrameworkElement>(e => string.Equals(e.Name, name, comparisonType));
        }

        public static T FindDescendant<T>(this DependencyObject element)
            where T : DependencyObject
        {
            return element.FindDescendant<T>(static _ => true);
        }

        /// <summary>Depth-first search of the visual tree below <paramref name="element"/> for the first T that matches <paramref name="predicate"/>.</summary>
        public static T FindDescendant<T>(this DependencyObject element, Func<T, bool> predicate)
            where T : DependencyObject
        {
            int childrenCount = VisualTreeHelper.GetChildrenCount(element);
            for (int i = 0; i < childrenCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(element, i);
                if (child is T result && predicate(result))
                {
                    return result;
                }

                T descendant = child.FindDescendant(predicate);
                if (descendant is not null)
                {
                    return descendant;
                }
            }

            return null;
        }
    }
}
