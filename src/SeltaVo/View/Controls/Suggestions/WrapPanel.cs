/*
 * Lays children out in wrapping lines, left to right or top to bottom by Orientation.
 * MeasureOverride and ArrangeOverride walk the children with the same line-break test, so the
 * lines arranged match the lines measured. ArrangeOverride collects each line as an index range
 * and hands it to ArrangeLine, which places the children at running offsets. OrientedSize maps
 * Width and Height to Direct (along a line) and Indirect (across lines) for the current
 * orientation.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Foundation;

namespace SeltaVo.View.Controls.Suggestions
{
    /// <summary>
    /// Lays its children out one after another along Orientation and starts a new line when the next
    /// child does not fit. ItemWidth and ItemHeight, when set (not NaN), give every child that size.
    /// Sizes are worked in OrientedSize terms: Direct along the line, Indirect across the lines.
    /// </summary>
    public class WrapPanel : Panel
    {
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register(nameof(Orientation), typeof(Orientation), typeof(WrapPanel), new PropertyMetadata(Orientation.Horizontal, OnLayoutPropertyChanged));

        public static readonly DependencyProperty ItemWidthProperty =
            DependencyProperty.Register(nameof(ItemWidth), typeof(double), typeof(WrapPanel), new PropertyMetadata(double.NaN, OnLayoutPropertyChanged));

        public static readonly DependencyProperty ItemHeightProperty =
            DependencyProperty.Register(nameof(ItemHeight), typeof(double), typeof(WrapPanel), new PropertyMetadata(double.NaN, OnLayoutPropertyChanged));

        public Orientation Orientation
        {
            get => (Orientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        public double ItemWidth
        {
            get => (double)GetValue(ItemWidthProperty);
            set => SetValue(ItemWidthProperty, value);
        }

        public double ItemHeight
        {
            get => (double)GetValue(ItemHeightProperty);
            set => SetValue(ItemHeightProperty, value);
        }

        /// <summary>
        /// Shared by all three properties; invalidating measure also brings a new arrange pass, so
        /// a change in orientation or item size relays the whole panel.
        /// </summary>
        private static void OnLayoutPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as WrapPanel)?.InvalidateMeasure();
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            var orientation = Orientation;
            var lineSize = new OrientedSize(orientation);
            var totalSize = new OrientedSize(orientation);
            var maximumSize = new OrientedSize(orientation, availableSize.Width, availableSize.Height);

            var hasFixedWidth = !double.IsNaN(ItemWidth);
            var hasFixedHeight = !double.IsNaN(ItemHeight);
            // NaN means size to content: the child is measured against the panel's available size
            // on that axis and its DesiredSize is used afterwards.
            var itemSize = new Size(hasFixedWidth ? ItemWidth : availableSize.Width, hasFixedHeight ? ItemHeight : availableSize.Height);

            foreach (var child in Children)
            {
                child.Measure(itemSize);
                var elementSize = new OrientedSize(orientation,
                    hasFixedWidth ? ItemWidth : child.DesiredSize.Width,
                    hasFixedHeight ? ItemHeight : child.DesiredSize.Height);

                // For example, horizontal with 100 available: a line already 60 wide plus a
                // 50-wide child gives 110 > 100, so the child opens a new line.
                if (lineSize.Direct + elementSize.Direct > maximumSize.Direct)
                {
                    // The child starts a new line; a child longer than a whole line gets a line of
                    // its own.
                    totalSize.Direct = Math.Max(lineSize.Direct, totalSize.Direct);
                    totalSize.Indirect += lineSize.Indirect;
                    lineSize = elementSize;

                    // With 100 available, a 150-wide child is added at once as a line of its own
                    // and lineSize resets to empty, so the next child starts a fresh line rather
                    // than joining it.
                    if (elementSize.Direct > maximumSize.Direct)
                    {
                        totalSize.Direct = Math.Max(elementSize.Direct, totalSize.Direct);
                        totalSize.Indirect += elementSize.Indirect;
                        lineSize = new OrientedSize(orientation);
                    }
                }
                else
                {
                    lineSize.Direct += elementSize.Direct;
                    lineSize.Indirect = Math.Max(lineSize.Indirect, elementSize.Indirect);
                }
            }

            // The loop adds a line only when the next child breaks it, so the last open line is
            // added here; with no children both totals stay zero.
            totalSize.Direct = Math.Max(lineSize.Direct, totalSize.Direct);
            totalSize.Indirect += lineSize.Indirect;
            return new Size(totalSize.Width, totalSize.Height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var orientation = Orientation;
            var lineSize = new OrientedSize(orientation);
            var maximumSize = new OrientedSize(orientation, finalSize.Width, finalSize.Height);

            var hasFixedWidth = !double.IsNaN(ItemWidth);
            var hasFixedHeight = !double.IsNaN(ItemHeight);
            double indirectOffset = 0;
            int firstInLine = 0;

            for (int index = 0; index < Children.Count; index++)
            {
                var child = Children[index];
                var elementSize = new OrientedSize(orientation,
                    hasFixedWidth ? ItemWidth : child.DesiredSize.Width,
                    hasFixedHeight ? ItemHeight : child.DesiredSize.Height);

                // This test must stay identical to the one in MeasureOverride, or children would
                // be arranged in lines whose sizes were never measured.
                if (lineSize.Direct + elementSize.Direct > maximumSize.Direct)
                {
                    // Arranges the finished line, children firstInLine up to but not including
                    // index, at the current cross offset.
                    ArrangeLine(indirectOffset, lineSize.Indirect, firstInLine, index, hasFixedWidth, hasFixedHeight);
                    indirectOffset += lineSize.Indirect;
                    lineSize = elementSize;

                    if (elementSize.Direct > maximumSize.Direct)
                    {
                        // The oversized child gets a line of its own. lineSize was just set to
                        // elementSize, so the offset added next equals this line's height.
                        ArrangeLine(indirectOffset, elementSize.Indirect, index, index + 1, hasFixedWidth, hasFixedHeight);
                        indirectOffset += lineSize.Indirect;
                        lineSize = new OrientedSize(orientation);
                    }

                    // After an oversized child, lineSize.Direct is zero, so the next line starts
                    // after that child; otherwise the current child opens the new line.
                    firstInLine = index;
                    if (lineSize.Direct == 0)
                    {
                        firstInLine = index + 1;
                    }
                }
                else
                {
                    lineSize.Direct += elementSize.Direct;
                    lineSize.Indirect = Math.Max(lineSize.Indirect, elementSize.Indirect);
                }
            }

            // Skipped when there are no children, or when the last child was oversized and already
            // arranged alone, which leaves firstInLine equal to Count.
            if (firstInLine < Children.Count)
            {
                ArrangeLine(indirectOffset, lineSize.Indirect, firstInLine, Children.Count, hasFixedWidth, hasFixedHeight);
            }

            // The panel claims the whole final size whatever its lines take up.
            return finalSize;
        }

        private void ArrangeLine(double indirectOffset, double lineIndirect, int start, int end, bool hasFixedWidth, bool hasFixedHeight)
        {
            var orientation = Orientation;
            var isHorizontal = orientation == Orientation.Horizontal;
            double directOffset = 0;

            for (int index = start; index < end; index++)
            {
                var child = Children[index];
                var elementSize = new OrientedSize(orientation,
                    hasFixedWidth ? ItemWidth : child.DesiredSize.Width,
                    hasFixedHeight ? ItemHeight : child.DesiredSize.Height);

                var directLength = elementSize.Direct;
                // Every child gets the line's full cross size, the tallest child's Indirect, so
                // shorter children are placed within that space by their own alignment.
                var bounds = isHorizontal
                    ? new Rect(directOffset, indirectOffset, directLength, lineIndirect)
                    : new Rect(indirectOffset, directOffset, lineIndirect, directLength);
                child.Arrange(bounds);
                directOffset += directLength;
            }
        }
    }
}
