/*
 * Lays out child elements in equal-width columns, filling each column from top to bottom in child
 * order before moving on to the next column. Both layout passes split the children among the
 * columns in the same way. The first itemCount % Columns columns each get one extra item.
 * MeasureOverride measures each child at the column width to find the tallest column, and
 * ArrangeOverride places each child at its measured height. Changing Columns, ColumnSpacing or
 * RowSpacing reruns both passes.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Foundation;

// Name of the file has to match class name
namespace SeltaVo.View.Controls
{
    public class VerticalColumnFlowPanel : Panel
    {
        /// <summary>
        /// Defaults to 1. Values below 1 are treated as 1 by both layout passes.
        /// </summary>
        public static readonly DependencyProperty ColumnsProperty =
            DependencyProperty.Register(
                nameof(Columns), typeof(int), typeof(VerticalColumnFlowPanel),
                new PropertyMetadata(1, OnLayoutPropertyChanged));

        public static readonly DependencyProperty ColumnSpacingProperty =
            DependencyProperty.Register(
                nameof(ColumnSpacing), typeof(double), typeof(VerticalColumnFlowPanel),
                new PropertyMetadata(0.0, OnLayoutPropertyChanged));

        public static readonly DependencyProperty RowSpacingProperty =
            DependencyProperty.Register(
                nameof(RowSpacing), typeof(double), typeof(VerticalColumnFlowPanel),
                new PropertyMetadata(0.0, OnLayoutPropertyChanged));

        public int Columns
        {
            get => (int)GetValue(ColumnsProperty);
            set => SetValue(ColumnsProperty, value);
        }

        public double ColumnSpacing
        {
            get => (double)GetValue(ColumnSpacingProperty);
            set => SetValue(ColumnSpacingProperty, value);
        }

        public double RowSpacing
        {
            get => (double)GetValue(RowSpacingProperty);
            set => SetValue(RowSpacingProperty, value);
        }

        /// <summary>
        /// 自定义布局属性变更回调：收到变更时全量更新条目
        /// </summary>
        /// <param name="d">触发布局更新的节点</param>
        /// <param name="e">触发布局更新的属性</param>
        private static void OnLayoutPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            if (d is VerticalColumnFlowPanel panel) {
                // Both passes must rerun, because the number of columns and the spacing change
                // both the measured sizes and the positions.
                panel.InvalidateMeasure();
                panel.InvalidateArrange();
            }
        }

        /// <summary>
        /// 衡量面板绘制所需要的空间大小
        /// </summary>
        /// <param name="availableSize">可以获取到的空间大小总和</param>
        /// <returns>本次绘制所需要的空间大小</returns>
        protected override Size MeasureOverride(Size availableSize) {
            int itemCount = Children.Count;
            if (itemCount == 0) {
                return new Size(0, 0);
            }

            // 每列执行到的条目索引号，计算得到列高之和；在总宽为给定目标大小的情况下，测量面板绘制展示期间的空间大小
            int actualColumns = Math.Max(1, Columns);
            double totalColumnSpacing = (actualColumns - 1) * ColumnSpacing;
            // For example, a width of 300 with 3 columns and a spacing of 15 gives (300 - 30) / 3
            // = 90. The width is clamped to 0 when the spacing uses up all the room.
            double columnWidth = Math.Max(0, (availableSize.Width - totalColumnSpacing) / actualColumns);

            // For example, 7 children in 3 columns give a base of 2 and a remainder of 1. Column 0
            // then takes items 0 to 2, column 1 takes items 3 and 4, and column 2 takes items 5
            // and 6.
            int basePerColumn = itemCount / actualColumns;
            int remainder = itemCount % actualColumns;

            // The infinite height lets each child report its natural height within the column
            // width.
            Size itemMeasureSize = new Size(columnWidth, double.PositiveInfinity);
            double maxColumnHeight = 0;

            int itemIndex = 0;
            for (int columnIndex = 0; columnIndex < actualColumns; columnIndex++) {
                int itemsInCurrentColumn = basePerColumn + (columnIndex < remainder ? 1 : 0);
                double currentColumnHeight = 0;
                for (int rowIndex = 0; rowIndex < itemsInCurrentColumn && itemIndex < itemCount; rowIndex++) {
                    UIElement child = Children[itemIndex++];
                    child.Measure(itemMeasureSize);
                    currentColumnHeight += child.DesiredSize.Height;
                    // Row spacing goes only between items, so the last item in a column adds none.
                    if (rowIndex < itemsInCurrentColumn - 1) {
                        currentColumnHeight += RowSpacing;
                    }
                }
                // The panel's desired height is the height of its tallest column.
                maxColumnHeight = Math.Max(maxColumnHeight, currentColumnHeight);
            }

            // 纵向滚动后 availableSize.Width 为 Infinity，占位宽度取 0，否则会因 NaN/Infinity 或同级布局反馈导致崩溃
            return new Size(
                double.IsPositiveInfinity(availableSize.Width) ? 0 : availableSize.Width,
                maxColumnHeight);
        }

        /// <summary>
        /// 按垂直列式在给定的总空间大小里绘制面板空间
        /// </summary>
        /// <param name="finalSize">最大的总空间大小</param>
        /// <returns>最终的总空间大小</returns>
        protected override Size ArrangeOverride(Size finalSize) {
            int itemCount = Children.Count;
            if (itemCount == 0) {
                return finalSize;
            }

            // 每列条目数计算一遍，然后各个列按顺序加入条目，按固定排放操作放入排版列表
            int actualColumns = Math.Max(1, Columns);
            double totalColumnSpacing = (actualColumns - 1) * ColumnSpacing;
            // This repeats the width calculation from MeasureOverride using finalSize. Keep the
            // two in step, or children will be placed in columns other than the ones they were
            // measured for.
            double columnWidth = Math.Max(0, (finalSize.Width - totalColumnSpacing) / actualColumns);

            int basePerColumn = itemCount / actualColumns;
            int remainder = itemCount % actualColumns;

            int itemIndex = 0;
            double xOffset = 0;

            for (int columnIndex = 0; columnIndex < actualColumns; columnIndex++) {
                int itemsInCurrentColumn = basePerColumn + (columnIndex < remainder ? 1 : 0);
                double yOffset = 0;

                for (int rowIndex = 0; rowIndex < itemsInCurrentColumn && itemIndex < itemCount; rowIndex++) {
                    UIElement child = Children[itemIndex++];
                    double itemHeight = child.DesiredSize.Height;
                    // Each child fills the column width at the height it reported during measure.
                    // Spacing is added after every item, and yOffset starts again at 0 for each
                    // column.
                    child.Arrange(new Rect(xOffset, yOffset, columnWidth, itemHeight));
                    yOffset += itemHeight + RowSpacing;
                }

                // The next column starts one column width plus ColumnSpacing to the right.
                xOffset += columnWidth + ColumnSpacing;
            }

            return finalSize;
        }
    }
}
