// Stand-in for CommunityToolkit.WinUI (package CommunityToolkit.WinUI.Extensions, not served):
// ListViewExtensions.SmoothScrollIntoViewWithIndexAsync, which scrolls a ListViewBase so that the item at an
// index comes into view (disableAnimation=false scrolls smoothly), and DeselectAll, which clears its selection.
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;

namespace CommunityToolkit.WinUI
{
    public enum ScrollItemPlacement
    {
        Default,
        Left,
        Top,
        Center,
        Right,
        Bottom,
    }

    public static class ListViewExtensions
    {
        public static void DeselectAll(this ListViewBase list)
        {
            if (list.SelectionMode == ListViewSelectionMode.Single)
            {
                list.SelectedItem = null;
            }
            else if (list.Items.Count > 0)
            {
                list.DeselectRange(new Microsoft.UI.Xaml.Data.ItemIndexRange(0, (uint)list.Items.Count));
            }
        }

        public static async Task SmoothScrollIntoViewWithIndexAsync(this ListViewBase listViewBase, int index, ScrollItemPlacement itemPlacement = ScrollItemPlacement.Default, bool disableAnimation = false, bool scrollIfVisible = true, int additionalHorizontalOffset = 0, int additionalVerticalOffset = 0)
        {
            if (index > (listViewBase.Items.Count - 1))
            {
                index = listViewBase.Items.Count - 1;
            }

            if (index < -listViewBase.Items.Count)
            {
                index = -listViewBase.Items.Count;
            }

            if (index < 0)
            {
                index += listViewBase.Items.Count;
            }

            if (index < 0)
            {
                return;
            }

            ScrollViewer scrollViewer = listViewBase.FindDescendant<ScrollViewer>();
            if (scrollViewer is null)
            {
                listViewBase.ScrollIntoView(listViewBase.Items[index], ScrollIntoViewAlignment.Default);
                return;
            }

            var selectorItem = listViewBase.ContainerFromIndex(index) as SelectorItem;

            // Not realized yet (virtualized): bring it in without animation first, then scroll to it.
            if (selectorItem is null)
            {
                var tcs = new TaskCompletionSource<object>();
                void ViewChanged(object sender, ScrollViewerViewChangedEventArgs e)
                {
                    if (!e.IsIntermediate)
                    {
                        tcs.TrySetResult(null);
                    }
                }

                scrollViewer.ViewChanged += ViewChanged;
                try
                {
                    listViewBase.ScrollIntoView(listViewBase.Items[index], ScrollIntoViewAlignment.Leading);
                    // The toolkit waits for the final ViewChanged with no time limit, but this
                    // stub stops waiting after 500 ms. It also leaves the view where
                    // ScrollIntoView put it, while the toolkit first returns to the earlier
                    // offsets so that the later animation starts from the old position.
                    await Task.WhenAny(tcs.Task, Task.Delay(500));
                }
                finally
                {
                    scrollViewer.ViewChanged -= ViewChanged;
                }

                selectorItem = listViewBase.ContainerFromIndex(index) as SelectorItem;
                if (selectorItem is null)
                {
                    return;
                }
            }

            var transform = selectorItem.TransformToVisual((UIElement)scrollViewer.Content);
            var position = transform.TransformPoint(new global::Windows.Foundation.Point(0, 0));

            double viewportWidth = scrollViewer.ViewportWidth;
            double viewportHeight = scrollViewer.ViewportHeight;
            double itemWidth = selectorItem.ActualWidth;
            double itemHeight = selectorItem.ActualHeight;

            if (!scrollIfVisible
                && position.X >= scrollViewer.HorizontalOffset && position.X + itemWidth <= scrollViewer.HorizontalOffset + viewportWidth
                && position.Y >= scrollViewer.VerticalOffset && position.Y + itemHeight <= scrollViewer.VerticalOffset + viewportHeight)
            {
                return;
            }

            double finalX = position.X;
            double finalY = position.Y;
            switch (itemPlacement)
            {
                case ScrollItemPlacement.Default:
                    // Smallest move that brings the whole item into view.
                    finalX = position.X < scrollViewer.HorizontalOffset ? position.X
                        : position.X + itemWidth > scrollViewer.HorizontalOffset + viewportWidth ? position.X + itemWidth - viewportWidth
                        : scrollViewer.HorizontalOffset;
                    finalY = position.Y < scrollViewer.VerticalOffset ? position.Y
                        : position.Y + itemHeight > scrollViewer.VerticalOffset + viewportHeight ? position.Y + itemHeight - viewportHeight
                        : scrollViewer.VerticalOffset;
                    break;
                case ScrollItemPlacement.Left:
                    finalY = scrollViewer.VerticalOffset;
                    break;
                case ScrollItemPlacement.Top:
                    finalX = scrollViewer.HorizontalOffset;
                    break;
                case ScrollItemPlacement.Center:
                    finalX = position.X - (viewportWidth / 2.0) + (itemWidth / 2.0);
                    finalY = position.Y - (viewportHeight / 2.0) + (itemHeight / 2.0);
                    break;
                case ScrollItemPlacement.Right:
                    finalX = position.X + itemWidth - viewportWidth;
                    finalY = scrollViewer.VerticalOffset;
                    break;
                case ScrollItemPlacement.Bottom:
                    finalX = scrollViewer.HorizontalOffset;
                    finalY = position.Y + itemHeight - viewportHeight;
                    break;
            }

            finalX += additionalHorizontalOffset;
            finalY += additionalVerticalOffset;

            if (Math.Abs(finalX - scrollViewer.HorizontalOffset) < 0.5 && Math.Abs(finalY - scrollViewer.VerticalOffset) < 0.5)
            {
                return;
            }

            var done = new TaskCompletionSource<object>();
            void Changed(object sender, ScrollViewerViewChangedEventArgs e)
            {
                if (!e.IsIntermediate)
                {
                    done.TrySetResult(null);
                }
            }

            scrollViewer.ViewChanged += Changed;
            try
            {
                // The target is not clamped to the scrollable range, and the wait ends after 1000
                // ms or at once when ChangeView returns false. The toolkit clamps the offsets to
                // the scrollable range and, when they differ from the current ones, waits for
                // ViewChanged without a limit.
                if (scrollViewer.ChangeView(finalX, finalY, null, disableAnimation))
                {
                    await Task.WhenAny(done.Task, Task.Delay(1000));
                }
            }
            finally
            {
                scrollViewer.ViewChanged -= Changed;
            }
        }
    }
}
