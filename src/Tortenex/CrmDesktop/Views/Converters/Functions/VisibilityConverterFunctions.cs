/*
 * Static helpers that turn a bool, a null check, string content or an int compared with a
 * threshold into Visible or Collapsed. Each pair, such as CollapsedWhenNull and VisibleWhenNull,
 * returns opposite results for the same input.
 */
using Microsoft.UI.Xaml;
using System.Runtime.CompilerServices;

namespace Tortenex.CrmDesktop.Views.Converters.Functions
{
    public static class VisibilityConverterFunctions
    {
        public static Visibility CollapsedWhenTrue(
            bool value)
        {
            return value
                ? Visibility.Collapsed
                : Visibility.Visible;
        }

        public static Visibility CollapsedWhenNull(
            object value)
        {
            return value != null
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        public static Visibility VisibleWhenNull(
            object value)
        {
            return value != null
                ? Visibility.Collapsed
                : Visibility.Visible;
        }

        public static Visibility CollapsedWhenNullOrEmpty(
            string value)
        {
            // Empty and whitespace-only strings both count as empty, so " " collapses.
            return string.IsNullOrWhiteSpace(value)
                ? Visibility.Collapsed
                : Visibility.Visible;
        }

        public static Visibility VisibleWhenNullOrEmpty(
            string value)
        {
            return string.IsNullOrWhiteSpace(value)
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        public static Visibility CollapsedWhenBelow(
            int value,
            int threshold)
        {
            // A value equal to the threshold counts as not below: CollapsedWhenBelow(5, 5) is
            // Visible, while (4, 5) is Collapsed.
            return value >= threshold
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        public static Visibility VisibleWhenBelow(
            int value,
            int threshold)
        {
            // VisibleWhenBelow(5, 5) is Collapsed; only values strictly under the threshold are
            // shown.
            return value >= threshold
                ? Visibility.Collapsed
                : Visibility.Visible;
        }

        public static Visibility CollapsedWhenAbove(
            int value,
            int threshold)
        {
            // A value equal to the threshold counts as not above: CollapsedWhenAbove(5, 5) is
            // Visible, while (6, 5) is Collapsed.
            return value <= threshold
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        public static Visibility VisibleWhenAbove(
            int value,
            int threshold)
        {
            // Only values strictly greater than the threshold are Visible.
            return value <= threshold
                ? Visibility.Collapsed
                : Visibility.Visible;
        }
    }
}
