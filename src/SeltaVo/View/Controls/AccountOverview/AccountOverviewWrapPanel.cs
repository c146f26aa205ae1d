/*
 * Lays out the panel's children in wrapping rows, or in wrapping columns when Orientation is
 * Vertical. MeasureOverride measures every child, then walks them in order and starts a new row or
 * column whenever the next child would overflow the available size. It returns the total extent.
 * ArrangeOverride repeats that walk against the final size. In horizontal mode it collects each
 * row into a list, shifts the row according to HorizontalContentAlignment, and passes it to
 * ArrangeHorizontal, whose returned row height moves the next row down. Vertical mode places
 * children directly, with no alignment step.
 */
using System.Collections.Generic;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml;
using Windows.Foundation;

namespace SeltaVo.View.Controls.AccountOverview
{
    public class AccountOverviewWrapPanel : Panel
    {
        /// <summary>
        /// The registration supplies no metadata, so no default value is set here. Only
        /// ArrangeOverride reads this property, to shift each horizontal row.
        /// </summary>
        public static readonly DependencyProperty HorizontalContentAlignmentProperty = DependencyProperty.Register("HorizontalContentAlignment", typeof(HorizontalAlignment), typeof(AccountOverviewWrapPanel), null);

        public HorizontalAlignment HorizontalContentAlignment
        {
            get { return (HorizontalAlignment) GetValue(HorizontalContentAlignmentProperty); }
            set { SetValue(HorizontalContentAlignmentProperty, value); }
        }
        
        /// <summary>
        /// The constructor sets this to Horizontal. Any other value takes the column-based branches
        /// of both overrides.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(AccountOverviewWrapPanel), null);
        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public AccountOverviewWrapPanel()
        {
            Orientation = Orientation.Horizontal;
        }

        /// <summary>
        /// Re-entrancy guard. While one MeasureOverride is running, a nested call returns 0x0 at
        /// once instead of measuring the children again.
        /// </summary>
        bool _inMeasureOverride = false;
        protected override Windows.Foundation.Size MeasureOverride(Windows.Foundation.Size availableSize)
        {
            Windows.Foundation.Point point = new Windows.Foundation.Point(0, 0);
            int childIndex = 0;

            if(_inMeasureOverride)
            {
                return new Windows.Foundation.Size(0, 0);
            }
            _inMeasureOverride = true;

            //  Update children
            foreach(UIElement child in Children)
            {
                // Every child gets the whole available size, not the space left in its row. Its
                // DesiredSize is therefore its natural size, whatever its position.
                child.Measure(availableSize);               
            }

            if(Orientation == Orientation.Horizontal)
            {
                var currentRowHeight = 0d;
                foreach(UIElement child in Children)
                {
                    // A row is as tall as its tallest child. This running maximum is added to Y
                    // when the row breaks or ends.
                    if(child.DesiredSize.Height > currentRowHeight)
                        currentRowHeight = child.DesiredSize.Height;
                    point.X += child.DesiredSize.Width;
                    if(childIndex + 1 < Children.Count)
                    {
                        // The decision to wrap is made after a child is placed, by looking ahead
                        // at the next child's width. For example, with a width of 100 and children
                        // 40, 40 and 30: after the first child X is 40, and 40+40 fits. After the
                        // second X is 80, and 80+30=110 overflows, so the third child starts a new
                        // row.
                        if(point.X + Children[childIndex + 1].DesiredSize.Width > availableSize.Width)
                        {
                            point.X = 0;
                            point.Y = point.Y + currentRowHeight;
                            currentRowHeight = 0;
                        }
                    }
                    else
                    {
                        // After the last child, the reported width is the whole available width
                        // when that width is finite (otherwise the width of the single unwrapped
                        // row), not the width of the widest row, and the height of the final row
                        // is added in.
                        point.X = double.IsInfinity(availableSize.Width) ? point.X : availableSize.Width;
                        point.Y += currentRowHeight;
                    }
                    // childIndex runs alongside the foreach so the loop can see the next child and
                    // tell when it has reached the last one.
                    childIndex++;
                }
            }
            else
            {
                var currentColumnWidth = 0d;
                foreach(UIElement child in Children)
                {
                    if(child.DesiredSize.Width > currentColumnWidth)
                        currentColumnWidth = child.DesiredSize.Width;
                    point.Y += child.DesiredSize.Height;
                    if(childIndex + 1 < Children.Count)
                    {
                        // Mirror of the horizontal wrap: a new column begins when the next child's
                        // height would pass the available height. X then moves right by the widest
                        // child of the finished column.
                        if(point.Y + Children[childIndex + 1].DesiredSize.Height > availableSize.Height)
                        {
                            point.Y = 0;
                            point.X += currentColumnWidth;
                            currentColumnWidth = 0;
                        }
                    }
                    else
                    {
                        // The last column's width is added in. The height reported is the full
                        // available height when that is finite; otherwise it is the height of the
                        // single unwrapped column.
                        point.X += currentColumnWidth;
                        point.Y = double.IsInfinity(availableSize.Height) ? point.Y : availableSize.Height;
                    }
                    childIndex++;
                }
            }

            _inMeasureOverride = false;
            // In horizontal mode X holds the width and Y the summed row heights. In vertical mode
            // X holds the summed column widths and Y the height.
            return new Windows.Foundation.Size(point.X, point.Y);
        }

        protected override Windows.Foundation.Size ArrangeOverride(Windows.Foundation.Size finalSize)
        {
            Windows.Foundation.Point currentPoint = new Windows.Foundation.Point(0, 0);
            if(Orientation == Orientation.Horizontal)
            {
                var currentRowHeight = 0d;
                List<UIElement> rowChildren = new List<UIElement>();
                // Sum of the widths of the children gathered in rowChildren. The alignment offsets
                // are computed from it.
                double currentLineWidth = 0f;
                double correctedPosition = 0.0f;
                for(int i = 0; i < Children.Count; i++)
                {
                    var child = Children[i];
                    // The test includes the current child, so the pending row is arranged before
                    // this child opens the next row. If the very first child is wider than
                    // finalSize, the pending row is empty and ArrangeHorizontal returns 0 for it.
                    if(currentLineWidth + child.DesiredSize.Width > finalSize.Width) // Need to switch to another line
                    {
                        switch(HorizontalContentAlignment)
                        {
                            case HorizontalAlignment.Left:
                            case HorizontalAlignment.Stretch:
                                {
                                    correctedPosition = 0.0f;
                                    break;
                                }
                            case HorizontalAlignment.Right:
                                {
                                    // The offset is the space left over in the row. For example,
                                    // with a width of 100 and a row 70 wide, Right gives 30 and
                                    // Center gives 15. Left and Stretch give 0.
                                    correctedPosition = finalSize.Width - currentLineWidth;
                                    break;
                                }
                            case HorizontalAlignment.Center:
                                {
                                    correctedPosition = (finalSize.Width - currentLineWidth) / 2;
                                    break;
                                }
                        }
                        // Despite its name, currentRowHeight builds up the Y position of the next
                        // row, because each finished row's height is added to it.
                        currentRowHeight += ArrangeHorizontal(rowChildren, correctedPosition, currentRowHeight);
                        rowChildren.Clear();

                        currentLineWidth = child.DesiredSize.Width;
                        rowChildren.Add(child);
                    }
                    else // Continue to add to the line
                    {
                        currentLineWidth += child.DesiredSize.Width;
                        rowChildren.Add(child);
                    }
                }

                // Arrange the last line if any
                if(rowChildren.Count > 0)
                {
                    switch(HorizontalContentAlignment)
                    {
                        case HorizontalAlignment.Left:
                        case HorizontalAlignment.Stretch:
                            {
                                correctedPosition = 0.0f;
                                break;
                            }
                        case HorizontalAlignment.Right:
                            {
                                correctedPosition = finalSize.Width - currentLineWidth;
                                break;
                            }
                        case HorizontalAlignment.Center:
                            {
                                correctedPosition = (finalSize.Width - currentLineWidth) / 2;
                                break;
                            }
                    }
                    // The loop arranges a row only when a later child overflows it, so the final
                    // row has to be placed here. Its height is not needed afterwards.
                    ArrangeHorizontal(rowChildren, correctedPosition, currentRowHeight);
                }
            }
            else
            {
                var currentColumnWidth = 0d;
                for(int i = 0; i < Children.Count; i++)
                {
                    var child = Children[i];
                    // Each child is given exactly its DesiredSize at the current point. Vertical
                    // columns get no alignment offset.
                    child.Arrange(new Windows.Foundation.Rect(currentPoint, new Windows.Foundation.Point(currentPoint.X + child.DesiredSize.Width, currentPoint.Y + child.DesiredSize.Height)));
                    if(child.DesiredSize.Width > currentColumnWidth)
                        currentColumnWidth = child.DesiredSize.Width;
                    currentPoint.Y += child.DesiredSize.Height;
                    if(i + 1 < Children.Count)
                    {
                        // Same look-ahead wrap as in measurement, this time against
                        // finalSize.Height.
                        if(currentPoint.Y + Children[i + 1].DesiredSize.Height > finalSize.Height)
                        {
                            currentPoint.Y = 0;
                            currentPoint.X += currentColumnWidth;
                            currentColumnWidth = 0;
                        }
                    }
                }
            }

            return base.ArrangeOverride(finalSize);
        }

        /// <summary>
        /// Places one row of children left to right, starting at XOffset and YOffset, each at its
        /// desired size. Returns the tallest child's height, which the caller adds to the Y
        /// position of the next row. An empty list returns 0.
        /// </summary>
        double ArrangeHorizontal(IList<UIElement> children, double XOffset, double YOffset)
        {
            Windows.Foundation.Point currentPoint = new Windows.Foundation.Point(XOffset, YOffset);
            double maxRowHeight = 0;
            foreach(UIElement child in children)
            {
                child.Arrange(new Windows.Foundation.Rect(currentPoint, new Windows.Foundation.Point(currentPoint.X + child.DesiredSize.Width, currentPoint.Y + child.DesiredSize.Height)));
                if(child.DesiredSize.Height > maxRowHeight)
                    maxRowHeight = child.DesiredSize.Height;
                currentPoint.X += child.DesiredSize.Width;
            }
            return maxRowHeight;
        }

    }
}
