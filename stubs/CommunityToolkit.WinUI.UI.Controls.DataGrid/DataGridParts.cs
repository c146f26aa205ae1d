// Stand-in for CommunityToolkit.WinUI.UI.Controls (package CommunityToolkit.WinUI.UI.Controls.DataGrid, not
// served): the DataGrid's row, cell and column-header elements.
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using CommunityToolkit.WinUI.UI.Controls.Primitives;

namespace CommunityToolkit.WinUI.UI.Controls
{
    /// <summary>One row of a DataGrid: a cell per displayed column, with the row's item as DataContext.</summary>
    public class DataGridRow : Control
    {
        private static ControlTemplate s_template;
        private readonly Grid _cellsPresenter = new();
        private readonly Dictionary<DataGridColumn, DataGridCell> _cells = new();
        private Border _root;

        public DataGridRow()
        {
            // Rows here get a bare Border template built in code from markup; in the toolkit, a
            // row's template comes from the library's default style, with presenters for cells,
            // details and a row header.
            s_template ??= (ControlTemplate)XamlReader.Load(
                "<ControlTemplate xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\">"
                + "<Border x:Name=\"RowRoot\" Background=\"{TemplateBinding Background}\" BorderBrush=\"{TemplateBinding BorderBrush}\" BorderThickness=\"{TemplateBinding BorderThickness}\"/></ControlTemplate>");
            Template = s_template;
            IsTabStop = false;
            HorizontalContentAlignment = HorizontalAlignment.Stretch;
        }

        internal DataGrid OwningGrid { get; set; }

        internal object Item { get; private set; }

        /// <summary>Position of the row's item in the grid's items.</summary>
        public int GetIndex() => OwningGrid?.IndexOfItem(Item) ?? -1;

        internal DataGridCell GetCell(DataGridColumn column) => column is not null && _cells.TryGetValue(column, out DataGridCell cell) ? cell : null;

        protected override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _root = GetTemplateChild("RowRoot") as Border;
            if (_root is not null)
            {
                _root.Child = _cellsPresenter;
            }
        }

        /// <summary>Fills the row for <paramref name="item"/>.</summary>
        internal void Bind(object item)
        {
            Item = item;
            DataContext = item;
            Rebuild();
        }

        /// <summary>Recreates the cells for the grid's current displayed columns.</summary>
        internal void Rebuild()
        {
            _cellsPresenter.Children.Clear();
            _cellsPresenter.ColumnDefinitions.Clear();
            _cells.Clear();
            if (OwningGrid is null)
            {
                return;
            }

            int i = 0;
            foreach (DataGridColumn column in OwningGrid.DisplayedColumns)
            {
                _cellsPresenter.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(column.ActualWidth) });
                var cell = new DataGridCell(this, column);
                cell.Content = column.GenerateElement(Item);
                Grid.SetColumn(cell, i++);
                _cellsPresenter.Children.Add(cell);
                _cells[column] = cell;
            }

            ApplyRowStyle();
        }

        /// <summary>Updates the cell widths from the columns' ActualWidth.</summary>
        internal void UpdateWidths()
        {
            int i = 0;
            foreach (DataGridColumn column in OwningGrid.DisplayedColumns)
            {
                if (i >= _cellsPresenter.ColumnDefinitions.Count || !_cells.ContainsKey(column))
                {
                    Rebuild();
                    return;
                }

                _cellsPresenter.ColumnDefinitions[i++].Width = new GridLength(column.ActualWidth);
            }
        }

        internal void ApplyRowStyle()
        {
            if (OwningGrid is null)
            {
                return;
            }

            if (!double.IsNaN(OwningGrid.RowHeight))
            {
                Height = OwningGrid.RowHeight;
            }

            bool alternate = GetIndex() % 2 == 1;
            if (alternate && OwningGrid.AlternatingRowBackground is not null)
            {
                Background = OwningGrid.AlternatingRowBackground;
            }
            else
            {
                ClearValue(BackgroundProperty);
            }

            if (alternate && OwningGrid.AlternatingRowForeground is not null)
            {
                Foreground = OwningGrid.AlternatingRowForeground;
            }
            else
            {
                ClearValue(ForegroundProperty);
            }
        }
    }

    /// <summary>One cell: shows its column's element for the row's item, and becomes the current cell when pressed.</summary>
    public class DataGridCell : ContentControl
    {
        /// <summary>A cell that markup creates (e.g. for a style's target); it belongs to no row until the grid makes one.</summary>
        public DataGridCell()
        {
            HorizontalContentAlignment = HorizontalAlignment.Stretch;
            VerticalContentAlignment = VerticalAlignment.Stretch;
            IsTabStop = false;
        }

        internal DataGridCell(DataGridRow row, DataGridColumn column)
            : this()
        {
            OwningRow = row;
            OwningColumn = column;
            Style style = column.CellStyle ?? row.OwningGrid?.CellStyle;
            if (style is not null)
            {
                Style = style;
            }

            ApplyGridLines();
            AddHandler(PointerPressedEvent, new PointerEventHandler((s, e) => row.OwningGrid?.SetCurrentCell(row, column)), true);
            GotFocus += (s, e) => row.OwningGrid?.SetCurrentCell(row, column);
        }

        internal DataGridRow OwningRow { get; }

        internal DataGridColumn OwningColumn { get; }

        internal bool IsEditing { get; set; }

        /// <summary>Draws the grid lines the DataGrid asks for as this cell's right (vertical) and bottom (horizontal) border.</summary>
        internal void ApplyGridLines()
        {
            DataGrid grid = OwningRow?.OwningGrid;
            if (grid is null)
            {
                return;
            }

            // Grid lines are drawn as the cell's own right and bottom border. When both kinds are
            // on, the bottom edge also takes the vertical brush, since one border has one brush.
            // In the toolkit, the vertical line is a rectangle in the cell's template and the
            // horizontal line belongs to the row, each with its own brush.
            bool vertical = (grid.GridLinesVisibility & DataGridGridLinesVisibility.Vertical) != 0 && grid.VerticalGridLinesBrush is not null;
            bool horizontal = (grid.GridLinesVisibility & DataGridGridLinesVisibility.Horizontal) != 0 && grid.HorizontalGridLinesBrush is not null;
            BorderThickness = new Thickness(0, 0, vertical ? 1 : 0, horizontal ? 1 : 0);
            BorderBrush = vertical ? grid.VerticalGridLinesBrush : grid.HorizontalGridLinesBrush;
        }
    }
}

namespace CommunityToolkit.WinUI.UI.Controls.Primitives
{
    /// <summary>The header of one DataGrid column; clicking it asks the grid to sort by the column, dragging it onto another header moves the column there.</summary>
    public class DataGridColumnHeader : ContentControl
    {
        private const double ResizeGripWidth = 6;
        private Windows.Foundation.Point? _pressPoint;
        private double? _resizeStartWidth;

        /// <summary>A header that markup creates (e.g. for a style's target); it belongs to no column until the grid makes one.</summary>
        public DataGridColumnHeader()
        {
            HorizontalContentAlignment = HorizontalAlignment.Stretch;
            VerticalContentAlignment = VerticalAlignment.Center;
            IsTabStop = false;
            // Without a background the empty part of a header takes no clicks; a style's Background is kept.
            Loading += (s, e) => Background ??= new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.Transparent);
        }

        internal DataGridColumnHeader(DataGrid owningGrid, DataGridColumn column)
            : this()
        {
            OwningGrid = owningGrid;
            OwningColumn = column;
        }

        internal DataGrid OwningGrid { get; }

        internal DataGridColumn OwningColumn { get; }

        private bool CanResize => OwningColumn?.CanUserResize == true;

        private bool OnResizeGrip(PointerRoutedEventArgs e) => CanResize && e.GetCurrentPoint(this).Position.X >= ActualWidth - ResizeGripWidth;

        protected override void OnPointerPressed(PointerRoutedEventArgs e)
        {
            base.OnPointerPressed(e);
            if (OwningGrid is null || OwningColumn is null)
            {
                return;
            }

            _pressPoint = e.GetCurrentPoint(OwningGrid).Position;
            _resizeStartWidth = OnResizeGrip(e) ? OwningColumn.ActualWidth : null;
            CapturePointer(e.Pointer);
        }

        protected override void OnPointerMoved(PointerRoutedEventArgs e)
        {
            base.OnPointerMoved(e);
            if (_pressPoint is Windows.Foundation.Point start && _resizeStartWidth is double startWidth)
            {
                // Dragging the header's right edge sets the column to a pixel width.
                double width = startWidth + (e.GetCurrentPoint(OwningGrid).Position.X - start.X);
                OwningColumn.Width = new DataGridLength(Math.Clamp(width, Math.Max(OwningColumn.MinWidth, 0), Math.Max(OwningColumn.MinWidth, OwningColumn.MaxWidth)));
            }
            else if (_pressPoint is null)
            {
                ProtectedCursor = OnResizeGrip(e) ? Microsoft.UI.Input.InputSystemCursor.Create(Microsoft.UI.Input.InputSystemCursorShape.SizeWestEast) : null;
            }
        }

        protected override void OnPointerReleased(PointerRoutedEventArgs e)
        {
            base.OnPointerReleased(e);
            ReleasePointerCaptures();
            if (_pressPoint is not Windows.Foundation.Point start)
            {
                return;
            }

            _pressPoint = null;
            if (_resizeStartWidth is not null)
            {
                _resizeStartWidth = null;
                return;
            }

            Windows.Foundation.Point end = e.GetCurrentPoint(OwningGrid).Position;
            double dx = end.X - start.X, dy = end.Y - start.Y;
            if (Math.Abs(dx) < 4 && Math.Abs(dy) < 4)
            {
                OwningGrid.OnColumnHeaderClicked(OwningColumn);
            }
            else
            {
                OwningGrid.OnColumnHeaderDragged(OwningColumn, end, dx, dy);
            }
        }

        protected override void OnPointerCaptureLost(PointerRoutedEventArgs e)
        {
            base.OnPointerCaptureLost(e);
            _pressPoint = null;
            _resizeStartWidth = null;
        }
    }
}
