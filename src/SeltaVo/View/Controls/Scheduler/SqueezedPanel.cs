/*
 * Lays children out in one horizontal row, hides trailing items that do not fit and shows an
 * indicator presenter in their place. Measure counts the overflowing items while reserving room
 * for the indicator, stores the count in SqueezedItemsCount, and adds or removes the indicator
 * from Children. Arrange then gives the counted items zero-size rects and puts the indicator where
 * the first of them would start. SqueezedItemsContentPresenter must be set before measuring.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Linq;
using Windows.Foundation;

namespace SeltaVo.View.Controls.Scheduler;

public class SqueezedPanel : Panel
{
    public static readonly DependencyProperty SqueezedItemsContentPresenterProperty =
        DependencyProperty.Register(nameof(SqueezedItemsContentPresenter), typeof(ContentPresenter), typeof(SqueezedPanel), new PropertyMetadata(null));

    public ContentPresenter SqueezedItemsContentPresenter
    {
        get => (ContentPresenter)GetValue(SqueezedItemsContentPresenterProperty);
        set => SetValue(SqueezedItemsContentPresenterProperty, value);
    }

    public static readonly DependencyProperty SqueezedItemsCountProperty =
        DependencyProperty.Register(nameof(SqueezedItemsCount), typeof(int), typeof(SqueezedPanel), new PropertyMetadata(0));

    public int SqueezedItemsCount
    {
        get => (int)GetValue(SqueezedItemsCountProperty);
        set => SetValue(SqueezedItemsCountProperty, value);
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        Size currentSize = new();
        Size finalSize = new();
        int squeezedCount = 0;

        // The indicator is measured first so that its width can be reserved when each item is
        // tested.
        SqueezedItemsContentPresenter.Measure(availableSize);

        foreach (var item in Children.Where(c => c != SqueezedItemsContentPresenter))
        {
            item.Measure(availableSize);

            // Example: width 100, indicator 20, items 50 then 40. The second item needs
            // 50+40+20=110, which is over 100. Since currentSize only grows, every later item also
            // overflows, so the squeezed items are always a trailing run.
            if (currentSize.Width + item.DesiredSize.Width + SqueezedItemsContentPresenter.DesiredSize.Width > availableSize.Width)
            {
                // The last item needs no room for the indicator, so it counts as squeezed only if
                // it does not fit alone. In the example 50+40=90 fits, and then every item fits,
                // so none counts as squeezed.
                if (Children.Last(c => c != SqueezedItemsContentPresenter) == item)
                {
                    if (currentSize.Width + item.DesiredSize.Width > availableSize.Width)
                    {
                        squeezedCount++;
                    }
                    else
                    {
                        squeezedCount = 0;
                    }
                }
                else
                {
                    squeezedCount++;
                }
            }

            // Update currentSize with the width and height of the item
            currentSize.Width += item.DesiredSize.Width;
            // Row height is the tallest item; the indicator's height is not included.
            currentSize.Height = System.Math.Max(currentSize.Height, item.DesiredSize.Height);
        }

        if (squeezedCount > 0)
        {
            // The count is written only when positive. A stale value left after a zero count is
            // harmless, because Arrange subtracts it only while the indicator is in Children.
            SqueezedItemsCount = squeezedCount;
            if (!Children.Contains(SqueezedItemsContentPresenter))
            {
                Children.Add(SqueezedItemsContentPresenter);
            }

            Children.Last().Measure(availableSize);
        }
        else if (squeezedCount == 0 && Children.Contains(SqueezedItemsContentPresenter))
        {
            Children.Remove(SqueezedItemsContentPresenter);
        }

        // The reported width is clamped to the available width, e.g. 110 becomes 100.
        finalSize.Width = availableSize.Width < currentSize.Width ? availableSize.Width : currentSize.Width;
        finalSize.Height = currentSize.Height;

        // Return the calculated size
        return finalSize;
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        double xPos = 0;
        double yPos = 0;
        double splitWidth = 0;
        // Example: two items with one squeezed and the indicator present gives 2-1=1 visible item.
        int visibleCount = Children.Count(c => c != SqueezedItemsContentPresenter) - (Children.Contains(SqueezedItemsContentPresenter) ? SqueezedItemsCount : 0);
        int index = 0;

        foreach (UIElement child in Children)
        {
            // Items counted as squeezed in measure get a zero-size rect at the right edge, which hides them.
            if (!child.Equals(SqueezedItemsContentPresenter) && index++ >= visibleCount)
            {
                // splitWidth records where the first hidden item would start, which is where the
                // indicator goes.
                if (splitWidth == 0)
                {
                    splitWidth = xPos;
                }
                child.Arrange(new Rect(new Point(finalSize.Width, yPos), new Size()));
            }
            else if (child == SqueezedItemsContentPresenter)
            {
                // This relies on the indicator being arranged after the hidden items, as Measure
                // appends it at the end. It spans the full height.
                child.Arrange(new Rect(new Point(splitWidth, yPos), new Size(child.DesiredSize.Width, finalSize.Height)));
            }
            else
            {
                child.Arrange(new Rect(new Point(xPos, yPos), child.DesiredSize));
            }

            // xPos also advances past hidden items and the indicator, but only the first hidden
            // item's position is used.
            xPos += child.DesiredSize.Width;
        }

        return finalSize; // Return the final size
    }
}
