// Stand-in for CommunityToolkit.WinUI.Controls (package CommunityToolkit.WinUI.Controls.Primitives, not served):
// UniformGrid, a Grid whose cells are all the same size; Rows and Columns (0 = work out from the number of
// children), FirstColumn, Orientation, and the AutoLayout attached property that the project's XAML sets.
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Foundation;

namespace CommunityToolkit.WinUI.Controls
{
    public partial class UniformGrid : Grid
    {
        public static readonly DependencyProperty RowsProperty =
            DependencyProperty.Register(nameof(Rows), typeof(int), typeof(UniformGrid), new PropertyMetadata(0, OnLayoutChanged));

        public static readonly DependencyProperty ColumnsProperty =
            DependencyProperty.Register(nameof(Columns), typeof(int), typeof(UniformGrid), new PropertyMetadata(0, OnLayoutChanged));

        public static readonly DependencyProperty FirstColumnProperty =
            DependencyProperty.Register(nameof(FirstColumn), typeof(int), typeof(UniformGrid), new PropertyMetadata(0, OnLayoutChanged));

        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register(nameof(Orientation), typeof(Orientation), typeof(UniformGrid), new PropertyMetadata(Orientation.Horizontal, OnLayoutChanged));

        /// <summary>Null: a child with no Grid.Row/Column of its own is placed automatically (true) or kept where it is (false).</summary>
        public static readonly DependencyProperty AutoLayoutProperty =
            DependencyProperty.RegisterAttached("AutoLayout", typeof(bool?), typeof(UniformGrid), new PropertyMetadata(null));

        public int Rows
        {
            get => (int)GetValue(RowsProperty);
            set => SetValue(RowsProperty, value);
        }

        public int Columns
        {
            get => (int)GetValue(ColumnsProperty);
            set => SetValue(ColumnsProperty, value);
        }

        public int FirstColumn
        {
            get => (int)GetValue(FirstColumnProperty);
            set => SetValue(FirstColumnProperty, value);
        }

        public Orientation Orientation
        {
            get => (Orientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        public static bool? GetAutoLayout(FrameworkElement element) => (bool?)element.GetValue(AutoLayoutProperty);

        public static void SetAutoLayout(FrameworkElement element, bool? value) => element.SetValue(AutoLayoutProperty, value);

        private static void OnLayoutChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as UniformGrid)?.InvalidateMeasure();
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            var visible = Children.OfType<FrameworkElement>().Where(c => c.Visibility != Visibility.Collapsed).ToList();
            (int rows, int columns) = GetDimensions(visible.Count);

            RowDefinitions.Clear();
            ColumnDefinitions.Clear();
            for (int r = 0; r < rows; r++)
            {
                RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            }

            for (int c = 0; c < columns; c++)
            {
                ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            }

            // Fill cells in order (row by row, or column by column when Orientation is Vertical), starting at FirstColumn.
            int index = FirstColumn < columns ? FirstColumn : 0;
            foreach (FrameworkElement child in visible)
            {
                // Here any child whose AutoLayout is null is placed automatically, even if it
                // already has Grid.Row or Grid.Column set, and placed children can share a cell
                // with ones left in place; the toolkit UniformGrid keeps such a child in its own
                // cell and flows the others around the cells it takes.
                if (GetAutoLayout(child) == false)
                {
                    continue;
                }

                int row, column;
                if (Orientation == Orientation.Horizontal)
                {
                    row = index / Math.Max(1, columns);
                    column = index % Math.Max(1, columns);
                }
                else
                {
                    column = index / Math.Max(1, rows);
                    row = index % Math.Max(1, rows);
                }

                SetRow(child, row);
                SetColumn(child, column);
                SetAutoLayout(child, true);
                index++;
            }

            return base.MeasureOverride(availableSize);
        }

        private (int Rows, int Columns) GetDimensions(int count)
        {
            int rows = Rows, columns = Columns;
            int cells = count + (Orientation == Orientation.Horizontal ? Math.Max(0, FirstColumn) : 0);
            if (rows > 0 && columns > 0)
            {
                return (rows, columns);
            }

            if (rows > 0)
            {
                return (rows, Math.Max(1, (int)Math.Ceiling(cells / (double)rows)));
            }

            if (columns > 0)
            {
                return (Math.Max(1, (int)Math.Ceiling(cells / (double)columns)), columns);
            }

            int side = Math.Max(1, (int)Math.Ceiling(Math.Sqrt(cells)));
            return (Math.Max(1, (int)Math.Ceiling(cells / (double)side)), side);
        }
    }
}
