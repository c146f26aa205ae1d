// Stand-in for CommunityToolkit.WinUI.UI.Controls (package CommunityToolkit.WinUI.UI.Controls.DataGrid, not
// served): DataGrid, a Control that shows ItemsSource as rows of cells under a row of column headers. Columns
// are sized by their DataGridLength (pixels, star shares of the rest, or to their header/cells), a header click
// raises Sorting (the handler sorts, as with the real grid), a header dragged onto another moves the column,
// selection, the current cell and editing (BeginEdit/CommitEdit/CancelEdit with their events) work through the
// rows, a header's right edge resizes its column, grid lines are drawn as cell borders and Ctrl+C copies the
// selected rows. Frozen-column pinning and row details/grouping are not drawn: their properties are kept.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Reflection;
using CommunityToolkit.WinUI.UI.Controls.Primitives;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;

namespace CommunityToolkit.WinUI.UI.Controls
{
    public class DataGrid : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = Register(nameof(ItemsSource), typeof(IEnumerable), null, (g, e) => g.OnItemsSourceChanged());
        public static readonly DependencyProperty SelectedItemProperty = Register(nameof(SelectedItem), typeof(object), null, (g, e) => g.OnSelectedItemChanged(e.NewValue));
        public static readonly DependencyProperty SelectionModeProperty = Register(nameof(SelectionMode), typeof(DataGridSelectionMode), DataGridSelectionMode.Extended, (g, e) => g.ApplySelectionMode());
        public static readonly DependencyProperty HeadersVisibilityProperty = Register(nameof(HeadersVisibility), typeof(DataGridHeadersVisibility), DataGridHeadersVisibility.Column, (g, e) => g.ApplyHeaderVisibility());
        public static readonly DependencyProperty GridLinesVisibilityProperty = Register(nameof(GridLinesVisibility), typeof(DataGridGridLinesVisibility), DataGridGridLinesVisibility.None, (g, e) => g.RebuildRows());
        public static readonly DependencyProperty HorizontalGridLinesBrushProperty = Register(nameof(HorizontalGridLinesBrush), typeof(Brush), null, (g, e) => g.RebuildRows());
        public static readonly DependencyProperty VerticalGridLinesBrushProperty = Register(nameof(VerticalGridLinesBrush), typeof(Brush), null, (g, e) => g.RebuildRows());
        public static readonly DependencyProperty ClipboardCopyModeProperty = Register(nameof(ClipboardCopyMode), typeof(DataGridClipboardCopyMode), DataGridClipboardCopyMode.ExcludeHeader, null);
        public static readonly DependencyProperty RowDetailsVisibilityModeProperty = Register(nameof(RowDetailsVisibilityMode), typeof(DataGridRowDetailsVisibilityMode), DataGridRowDetailsVisibilityMode.VisibleWhenSelected, null);
        public static readonly DependencyProperty AlternatingRowBackgroundProperty = Register(nameof(AlternatingRowBackground), typeof(Brush), null, (g, e) => g.RefreshRowStyles());
        public static readonly DependencyProperty AlternatingRowForegroundProperty = Register(nameof(AlternatingRowForeground), typeof(Brush), null, (g, e) => g.RefreshRowStyles());
        public static readonly DependencyProperty AreRowDetailsFrozenProperty = Register(nameof(AreRowDetailsFrozen), typeof(bool), false, null);
        public static readonly DependencyProperty AreRowGroupHeadersFrozenProperty = Register(nameof(AreRowGroupHeadersFrozen), typeof(bool), true, null);
        public static readonly DependencyProperty AutoGenerateColumnsProperty = Register(nameof(AutoGenerateColumns), typeof(bool), true, (g, e) => g.OnItemsSourceChanged());
        public static readonly DependencyProperty CanUserReorderColumnsProperty = Register(nameof(CanUserReorderColumns), typeof(bool), true, null);
        public static readonly DependencyProperty CanUserResizeColumnsProperty = Register(nameof(CanUserResizeColumns), typeof(bool), true, null);
        public static readonly DependencyProperty CanUserSortColumnsProperty = Register(nameof(CanUserSortColumns), typeof(bool), true, null);
        public static readonly DependencyProperty CellStyleProperty = Register(nameof(CellStyle), typeof(Style), null, (g, e) => g.RebuildRows());
        public static readonly DependencyProperty ColumnHeaderHeightProperty = Register(nameof(ColumnHeaderHeight), typeof(double), double.NaN, (g, e) => g.RebuildHeaders());
        public static readonly DependencyProperty ColumnHeaderStyleProperty = Register(nameof(ColumnHeaderStyle), typeof(Style), null, (g, e) => g.RebuildHeaders());
        public static readonly DependencyProperty ColumnWidthProperty = Register(nameof(ColumnWidth), typeof(DataGridLength), DataGridLength.Auto, (g, e) => g.OnColumnLayoutChanged());
        public static readonly DependencyProperty DataFetchSizeProperty = Register(nameof(DataFetchSize), typeof(double), 3.0, null);
        /// <summary>
        /// This value is only stored, because the stub draws no drag indicator while a header is
        /// being dragged. The real DataGrid applies this style to the indicator it shows during a
        /// column drag.
        /// </summary>
        public static readonly DependencyProperty DragIndicatorStyleProperty = Register(nameof(DragIndicatorStyle), typeof(Style), null, null);
        public static readonly DependencyProperty FrozenColumnCountProperty = Register(nameof(FrozenColumnCount), typeof(int), 0, null);
        public static readonly DependencyProperty HorizontalScrollBarVisibilityProperty = Register(nameof(HorizontalScrollBarVisibility), typeof(ScrollBarVisibility), ScrollBarVisibility.Auto, (g, e) => g.ApplyScrollBars());
        public static readonly DependencyProperty VerticalScrollBarVisibilityProperty = Register(nameof(VerticalScrollBarVisibility), typeof(ScrollBarVisibility), ScrollBarVisibility.Auto, (g, e) => g.ApplyScrollBars());
        public static readonly DependencyProperty IsReadOnlyProperty = Register(nameof(IsReadOnly), typeof(bool), false, null);
        public static readonly DependencyProperty RowHeightProperty = Register(nameof(RowHeight), typeof(double), double.NaN, (g, e) => g.RefreshRowStyles());

        private static ControlTemplate s_template;
        private readonly ObservableCollection<DataGridColumn> _columns = new();
        private readonly List<DataGridColumn> _autoColumns = new();
        private readonly Grid _root = new();
        private readonly Grid _headerGrid = new();
        private readonly ListView _listView = new();
        private readonly ScrollViewer _hScroll = new();
        private readonly HashSet<DataGridRow> _rows = new();
        private readonly List<DataGridColumn> _displayOrder = new();
        private readonly Dictionary<DataGridColumn, DataGridColumnHeader> _headers = new();
        private readonly Dictionary<DataGridColumn, FontIcon> _sortGlyphs = new();
        private DataGridRow _currentRow;
        private DataGridCell _editingCell;
        private bool _syncingSelection;

        public DataGrid()
        {
            s_template ??= (ControlTemplate)XamlReader.Load(
                "<ControlTemplate xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\">"
                + "<Border x:Name=\"Root\" Background=\"{TemplateBinding Background}\" BorderBrush=\"{TemplateBinding BorderBrush}\" BorderThickness=\"{TemplateBinding BorderThickness}\"/></ControlTemplate>");
            Template = s_template;

            _root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            _root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            Grid.SetRow(_listView, 1);
            _root.Children.Add(_headerGrid);
            _root.Children.Add(_listView);

            var containerStyle = new Style(typeof(ListViewItem));
            containerStyle.Setters.Add(new Setter(HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch));
            containerStyle.Setters.Add(new Setter(PaddingProperty, new Thickness(0)));
            containerStyle.Setters.Add(new Setter(MinHeightProperty, 0d));
            _listView.ItemContainerStyle = containerStyle;
            _listView.ContainerContentChanging += OnContainerContentChanging;
            _listView.SelectionChanged += OnListSelectionChanged;

            _hScroll.Content = _root;
            _hScroll.VerticalScrollMode = ScrollMode.Disabled;
            _hScroll.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
            _hScroll.HorizontalScrollMode = ScrollMode.Auto;

            _columns.CollectionChanged += OnColumnsChanged;
            SizeChanged += (s, e) => LayoutColumns();
            ApplySelectionMode();
            ApplyScrollBars();
        }

        public event SelectionChangedEventHandler SelectionChanged;

        public event EventHandler<DataGridColumnEventArgs> Sorting;

        public event EventHandler<EventArgs> CurrentCellChanged;

        public event EventHandler<DataGridBeginningEditEventArgs> BeginningEdit;

        public event EventHandler<DataGridPreparingCellForEditEventArgs> PreparingCellForEdit;

        public event EventHandler<DragCompletedEventArgs> ColumnHeaderDragCompleted;

        public event EventHandler<DataGridColumnEventArgs> ColumnDisplayIndexChanged;

        public event EventHandler<DataGridColumnEventArgs> ColumnReordered;

        public event EventHandler<DataGridRowEventArgs> LoadingRow;

        public event EventHandler<DataGridRowEventArgs> UnloadingRow;

        public ObservableCollection<DataGridColumn> Columns => _columns;

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }

        public IList<object> SelectedItems => _listView.SelectedItems;

        public int SelectedIndex { get => _listView.SelectedIndex; set => _listView.SelectedIndex = value; }

        public DataGridSelectionMode SelectionMode { get => (DataGridSelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }

        public DataGridHeadersVisibility HeadersVisibility { get => (DataGridHeadersVisibility)GetValue(HeadersVisibilityProperty); set => SetValue(HeadersVisibilityProperty, value); }

        public DataGridGridLinesVisibility GridLinesVisibility { get => (DataGridGridLinesVisibility)GetValue(GridLinesVisibilityProperty); set => SetValue(GridLinesVisibilityProperty, value); }

        /// <summary>Brush of the lines between rows; the theme's grid-line brush unless set.</summary>
        public Brush HorizontalGridLinesBrush { get => (Brush)GetValue(HorizontalGridLinesBrushProperty) ?? ThemeGridLinesBrush; set => SetValue(HorizontalGridLinesBrushProperty, value); }

        /// <summary>Brush of the lines between columns; the theme's grid-line brush unless set.</summary>
        public Brush VerticalGridLinesBrush { get => (Brush)GetValue(VerticalGridLinesBrushProperty) ?? ThemeGridLinesBrush; set => SetValue(VerticalGridLinesBrushProperty, value); }

        public DataGridClipboardCopyMode ClipboardCopyMode { get => (DataGridClipboardCopyMode)GetValue(ClipboardCopyModeProperty); set => SetValue(ClipboardCopyModeProperty, value); }

        public DataGridRowDetailsVisibilityMode RowDetailsVisibilityMode { get => (DataGridRowDetailsVisibilityMode)GetValue(RowDetailsVisibilityModeProperty); set => SetValue(RowDetailsVisibilityModeProperty, value); }

        public Brush AlternatingRowBackground { get => (Brush)GetValue(AlternatingRowBackgroundProperty); set => SetValue(AlternatingRowBackgroundProperty, value); }

        public Brush AlternatingRowForeground { get => (Brush)GetValue(AlternatingRowForegroundProperty); set => SetValue(AlternatingRowForegroundProperty, value); }

        public bool AreRowDetailsFrozen { get => (bool)GetValue(AreRowDetailsFrozenProperty); set => SetValue(AreRowDetailsFrozenProperty, value); }

        public bool AreRowGroupHeadersFrozen { get => (bool)GetValue(AreRowGroupHeadersFrozenProperty); set => SetValue(AreRowGroupHeadersFrozenProperty, value); }

        public bool AutoGenerateColumns { get => (bool)GetValue(AutoGenerateColumnsProperty); set => SetValue(AutoGenerateColumnsProperty, value); }

        public bool CanUserReorderColumns { get => (bool)GetValue(CanUserReorderColumnsProperty); set => SetValue(CanUserReorderColumnsProperty, value); }

        public bool CanUserResizeColumns { get => (bool)GetValue(CanUserResizeColumnsProperty); set => SetValue(CanUserResizeColumnsProperty, value); }

        public bool CanUserSortColumns { get => (bool)GetValue(CanUserSortColumnsProperty); set => SetValue(CanUserSortColumnsProperty, value); }

        public Style CellStyle { get => (Style)GetValue(CellStyleProperty); set => SetValue(CellStyleProperty, value); }

        public double ColumnHeaderHeight { get => (double)GetValue(ColumnHeaderHeightProperty); set => SetValue(ColumnHeaderHeightProperty, value); }

        public Style ColumnHeaderStyle { get => (Style)GetValue(ColumnHeaderStyleProperty); set => SetValue(ColumnHeaderStyleProperty, value); }

        public DataGridLength ColumnWidth { get => (DataGridLength)GetValue(ColumnWidthProperty); set => SetValue(ColumnWidthProperty, value); }

        public double DataFetchSize { get => (double)GetValue(DataFetchSizeProperty); set => SetValue(DataFetchSizeProperty, value); }

        public Style DragIndicatorStyle { get => (Style)GetValue(DragIndicatorStyleProperty); set => SetValue(DragIndicatorStyleProperty, value); }

        public int FrozenColumnCount { get => (int)GetValue(FrozenColumnCountProperty); set => SetValue(FrozenColumnCountProperty, value); }

        public ScrollBarVisibility HorizontalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); set => SetValue(HorizontalScrollBarVisibilityProperty, value); }

        public ScrollBarVisibility VerticalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); set => SetValue(VerticalScrollBarVisibilityProperty, value); }

        public bool IsReadOnly { get => (bool)GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }

        public double RowHeight { get => (double)GetValue(RowHeightProperty); set => SetValue(RowHeightProperty, value); }

        /// <summary>The column of the current cell (the one last pressed or focused).</summary>
        public DataGridColumn CurrentColumn { get; private set; }

        /// <summary>Columns in display order, left out the collapsed ones.</summary>
        internal IReadOnlyList<DataGridColumn> DisplayedColumns => _displayOrder.Where(c => c.Visibility == Visibility.Visible).ToList();

        /// <summary>Puts the current cell into editing mode; false if it is read-only or a BeginningEdit handler cancelled.</summary>
        public bool BeginEdit() => BeginEdit(null);

        public bool BeginEdit(RoutedEventArgs editingEventArgs)
        {
            DataGridColumn column = CurrentColumn;
            DataGridRow row = _currentRow;
            if (column is null || row is null || IsReadOnly || column.IsReadOnly)
            {
                return false;
            }

            if (_editingCell is not null && !CommitEdit())
            {
                return false;
            }

            var beginning = new DataGridBeginningEditEventArgs(column, row, editingEventArgs);
            BeginningEdit?.Invoke(this, beginning);
            if (beginning.Cancel)
            {
                return false;
            }

            DataGridCell cell = row.GetCell(column);
            if (cell is null)
            {
                return false;
            }

            FrameworkElement editingElement = column.HasEditingElement ? column.GenerateEditingElement(row.Item) : cell.Content as FrameworkElement;
            if (column.HasEditingElement)
            {
                cell.Content = editingElement;
            }

            cell.IsEditing = true;
            _editingCell = cell;
            PreparingCellForEdit?.Invoke(this, new DataGridPreparingCellForEditEventArgs(column, row, editingEventArgs, editingElement));
            return true;
        }

        /// <summary>Ends editing of the current cell, keeping what was entered (template cells write through their bindings).</summary>
        public bool CommitEdit() => EndEdit();

        /// <summary>
        /// Both arguments are ignored in this stub, and it always leaves editing mode. The real
        /// DataGrid can commit a whole row or a single cell, and it stays in editing mode when
        /// exitEditingMode is false.
        /// </summary>
        public bool CommitEdit(DataGridEditingUnit editingUnit, bool exitEditingMode) => EndEdit();

        /// <summary>
        /// In this stub, cancelling does the same as committing. Values already written through the
        /// cell's bindings stay, and no CellEditEnding or RowEditEnding event is raised. The real
        /// DataGrid restores the cell's unedited value and raises those events.
        /// </summary>
        public bool CancelEdit() => EndEdit();

        /// <summary>
        /// The column argument is ignored here, so only the item's row is brought into view. The
        /// real DataGrid also scrolls horizontally to the given column.
        /// </summary>
        public void ScrollIntoView(object item, DataGridColumn column)
        {
            if (item is not null)
            {
                _listView.ScrollIntoView(item);
            }
        }

        protected override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (GetTemplateChild("Root") is Border border)
            {
                border.Child = _hScroll;
            }
        }

        private static Brush ThemeGridLinesBrush =>
            Application.Current?.Resources.TryGetValue("SystemControlGridLinesBaseMediumLowBrush", out object brush) == true ? brush as Brush : null;

        /// <summary>Ctrl+C copies the selected rows as tab-separated text (with a header line for IncludeHeader), as the DataGrid does.</summary>
        protected override void OnKeyDown(Microsoft.UI.Xaml.Input.KeyRoutedEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled || e.Key != Windows.System.VirtualKey.C || ClipboardCopyMode == DataGridClipboardCopyMode.None)
            {
                return;
            }

            var ctrl = Microsoft.UI.Input.InputKeyboardSource.GetKeyStateForCurrentThread(Windows.System.VirtualKey.Control);
            if ((ctrl & Windows.UI.Core.CoreVirtualKeyStates.Down) == 0 || SelectedItems.Count == 0)
            {
                return;
            }

            // No CopyingRowClipboardContent event is raised for the header line or for the rows.
            // The real DataGrid raises it so that handlers can change each row's clipboard content
            // before it is copied.
            IReadOnlyList<DataGridColumn> columns = DisplayedColumns;
            var text = new System.Text.StringBuilder();
            if (ClipboardCopyMode == DataGridClipboardCopyMode.IncludeHeader)
            {
                text.AppendLine(string.Join("\t", columns.Select(c => c.Header?.ToString() ?? string.Empty)));
            }

            foreach (object item in _listView.Items.Where(i => SelectedItems.Contains(i)))
            {
                text.AppendLine(string.Join("\t", columns.Select(c => ClipboardValue(c, item))));
            }

            var package = new Windows.ApplicationModel.DataTransfer.DataPackage();
            package.SetText(text.ToString());
            Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(package);
            e.Handled = true;
        }

        /// <summary>The column's ClipboardContentBinding path read from the item (dotted paths follow properties), or empty.</summary>
        private static string ClipboardValue(DataGridColumn column, object item)
        {
            // This stub follows only the binding's Path, property by property through reflection.
            // A Converter, Source or ElementName set on ClipboardContentBinding has no effect
            // here, whereas the real DataGrid evaluates the whole binding.
            string path = column.ClipboardContentBinding?.Path?.Path;
            if (string.IsNullOrEmpty(path))
            {
                return column is DataGridAutoGeneratedColumn auto ? auto.GetValueText(item) : string.Empty;
            }

            object value = item;
            foreach (string part in path.Split('.'))
            {
                value = value?.GetType().GetProperty(part)?.GetValue(value);
            }

            return value?.ToString() ?? string.Empty;
        }

        internal int IndexOfItem(object item) => item is null ? -1 : _listView.Items.IndexOf(item);

        internal bool IsColumnFrozen(DataGridColumn column)
        {
            int index = _displayOrder.IndexOf(column);
            return index >= 0 && index < FrozenColumnCount;
        }

        internal int GetDisplayIndex(DataGridColumn column) => _displayOrder.IndexOf(column);

        internal void SetDisplayIndex(DataGridColumn column, int displayIndex)
        {
            int old = _displayOrder.IndexOf(column);
            if (old < 0 || displayIndex < 0 || displayIndex >= _displayOrder.Count || old == displayIndex)
            {
                return;
            }

            _displayOrder.RemoveAt(old);
            _displayOrder.Insert(displayIndex, column);
            RebuildHeaders();
            RebuildRows();
            int low = Math.Min(old, displayIndex), high = Math.Max(old, displayIndex);
            for (int i = low; i <= high; i++)
            {
                ColumnDisplayIndexChanged?.Invoke(this, new DataGridColumnEventArgs(_displayOrder[i]));
            }
        }

        internal void OnColumnLayoutChanged() => LayoutColumns();

        internal void OnColumnHeaderChanged(DataGridColumn column)
        {
            if (_headers.TryGetValue(column, out DataGridColumnHeader header))
            {
                header.Content = column.Header;
            }

            if (_sortGlyphs.TryGetValue(column, out FontIcon glyph))
            {
                UpdateSortGlyph(column, glyph);
            }
        }

        internal void OnColumnHeaderClicked(DataGridColumn column)
        {
            if (column.CanUserSort)
            {
                Sorting?.Invoke(this, new DataGridColumnEventArgs(column));
            }
        }

        internal void OnColumnHeaderDragged(DataGridColumn column, Windows.Foundation.Point dropPoint, double dx, double dy)
        {
            bool moved = false;
            if (column.CanUserReorder)
            {
                DataGridColumn target = ColumnAtX(dropPoint.X + _hScroll.HorizontalOffset);
                if (target is not null && target != column)
                {
                    SetDisplayIndex(column, _displayOrder.IndexOf(target));
                    moved = true;
                }
            }

            if (moved)
            {
                ColumnReordered?.Invoke(this, new DataGridColumnEventArgs(column));
            }

            ColumnHeaderDragCompleted?.Invoke(this, new DragCompletedEventArgs(dx, dy, !moved));
        }

        internal void SetCurrentCell(DataGridRow row, DataGridColumn column)
        {
            if (_currentRow == row && CurrentColumn == column)
            {
                return;
            }

            if (_editingCell is not null && (_editingCell.OwningRow != row || _editingCell.OwningColumn != column))
            {
                CommitEdit();
            }

            _currentRow = row;
            CurrentColumn = column;
            CurrentCellChanged?.Invoke(this, EventArgs.Empty);
        }

        private static DependencyProperty Register(string name, Type type, object defaultValue, Action<DataGrid, DependencyPropertyChangedEventArgs> changed)
        {
            return DependencyProperty.Register(name, type, typeof(DataGrid), new PropertyMetadata(defaultValue, changed is null ? null : (d, e) => changed((DataGrid)d, e)));
        }

        /// <summary>
        /// Always returns true in this stub, so CommitEdit never reports a failure and BeginEdit
        /// never stops on one. The real DataGrid returns false when validation fails or a
        /// CellEditEnding handler cancels the commit.
        /// </summary>
        private bool EndEdit()
        {
            DataGridCell cell = _editingCell;
            if (cell is null)
            {
                return true;
            }

            _editingCell = null;
            cell.IsEditing = false;
            if (cell.OwningColumn.HasEditingElement)
            {
                cell.Content = cell.OwningColumn.GenerateElement(cell.OwningRow.Item);
            }

            return true;
        }

        private DataGridColumn ColumnAtX(double x)
        {
            double left = 0;
            foreach (DataGridColumn column in DisplayedColumns)
            {
                if (x >= left && x < left + column.ActualWidth)
                {
                    return column;
                }

                left += column.ActualWidth;
            }

            return null;
        }

        private void OnColumnsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems is not null)
            {
                foreach (DataGridColumn column in e.OldItems)
                {
                    column.OwningGrid = null;
                    _displayOrder.Remove(column);
                    if (CurrentColumn == column)
                    {
                        CurrentColumn = null;
                    }
                }
            }

            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (DataGridColumn column in _displayOrder)
                {
                    column.OwningGrid = null;
                }

                _displayOrder.Clear();
                CurrentColumn = null;
            }

            foreach (DataGridColumn column in _columns)
            {
                if (column.OwningGrid != this)
                {
                    column.OwningGrid = this;
                    int requested = column.RequestedDisplayIndex;
                    _displayOrder.Insert(requested >= 0 && requested <= _displayOrder.Count ? requested : Math.Min(_columns.IndexOf(column), _displayOrder.Count), column);
                }
            }

            _editingCell = null;
            RebuildHeaders();
            RebuildRows();
        }

        private void OnItemsSourceChanged()
        {
            _editingCell = null;
            _currentRow = null;
            foreach (DataGridColumn generated in _autoColumns)
            {
                _columns.Remove(generated);
            }

            _autoColumns.Clear();
            IEnumerable source = ItemsSource;
            if (AutoGenerateColumns && source is not null)
            {
                Type itemType = source.GetType().GetInterfaces().Concat(new[] { source.GetType() })
                    .Where(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                    .Select(t => t.GetGenericArguments()[0])
                    .FirstOrDefault() ?? source.Cast<object>().FirstOrDefault()?.GetType();
                if (itemType is not null && itemType != typeof(object))
                {
                    // No AutoGeneratingColumn event is raised, so handlers cannot rename, replace
                    // or cancel a generated column. The real DataGrid raises that event once for
                    // each property before it adds the column.
                    foreach (PropertyInfo property in itemType.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
                    {
                        var column = new DataGridAutoGeneratedColumn(property) { Header = property.Name };
                        _autoColumns.Add(column);
                        _columns.Add(column);
                    }
                }
            }

            _listView.ItemsSource = source;
        }

        private void OnSelectedItemChanged(object item)
        {
            if (_syncingSelection)
            {
                return;
            }

            _syncingSelection = true;
            try
            {
                _listView.SelectedItem = item;
            }
            finally
            {
                _syncingSelection = false;
            }
        }

        private void OnListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_syncingSelection)
            {
                _syncingSelection = true;
                try
                {
                    SelectedItem = _listView.SelectedItem;
                }
                finally
                {
                    _syncingSelection = false;
                }
            }

            SelectionChanged?.Invoke(this, e);
        }

        private void OnContainerContentChanging(ListViewBase sender, ContainerContentChangingEventArgs args)
        {
            if (args.ItemContainer is not ListViewItem container)
            {
                return;
            }

            if (container.Content is DataGridRow existing && args.InRecycleQueue)
            {
                UnloadingRow?.Invoke(this, new DataGridRowEventArgs(existing));
                _rows.Remove(existing);
                if (_currentRow == existing)
                {
                    _currentRow = null;
                }

                return;
            }

            if (args.InRecycleQueue)
            {
                return;
            }

            if (container.Content is not DataGridRow row)
            {
                row = new DataGridRow { OwningGrid = this };
            }

            container.Content = row;
            row.Bind(args.Item);
            _rows.Add(row);
            LoadingRow?.Invoke(this, new DataGridRowEventArgs(row));
            args.Handled = true;
        }

        private void ApplySelectionMode()
        {
            _listView.SelectionMode = SelectionMode == DataGridSelectionMode.Single ? ListViewSelectionMode.Single : ListViewSelectionMode.Extended;
        }

        /// <summary>
        /// Only the Column flag has an effect here, because row headers are never drawn. The real
        /// DataGrid also shows a row-header strip when Row or All is set.
        /// </summary>
        private void ApplyHeaderVisibility()
        {
            _headerGrid.Visibility = (HeadersVisibility & DataGridHeadersVisibility.Column) != 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ApplyScrollBars()
        {
            _hScroll.HorizontalScrollBarVisibility = HorizontalScrollBarVisibility;
            ScrollViewer.SetVerticalScrollBarVisibility(_listView, VerticalScrollBarVisibility);
        }

        /// <summary>The sort glyph beside a header shows the column's SortDirection (none when it is null).</summary>
        private static void UpdateSortGlyph(DataGridColumn column, FontIcon glyph)
        {
            glyph.Visibility = column.SortDirection is null ? Visibility.Collapsed : Visibility.Visible;
            glyph.Glyph = column.SortDirection == DataGridSortDirection.Descending ? "\uE70D" : "\uE70E";
        }

        private void RebuildHeaders()
        {
            foreach (DataGridColumnHeader old in _headers.Values)
            {
                old.Content = null;
            }

            _headers.Clear();
            _sortGlyphs.Clear();
            _headerGrid.Children.Clear();
            _headerGrid.ColumnDefinitions.Clear();
            int i = 0;
            foreach (DataGridColumn column in DisplayedColumns)
            {
                _headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(Math.Max(0, column.ActualWidth)) });
                var header = new DataGridColumnHeader(this, column) { Content = column.Header };
                Style style = column.HeaderStyle ?? ColumnHeaderStyle;
                if (style is not null)
                {
                    header.Style = style;
                }

                if (!double.IsNaN(ColumnHeaderHeight))
                {
                    header.Height = ColumnHeaderHeight;
                }

                // The glyph sits over the header's right side, outside its content, so a header ContentTemplate still gets the column's Header.
                var glyph = new FontIcon { FontSize = 10, Margin = new Thickness(0, 0, 8, 0), HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Center, IsHitTestVisible = false };
                UpdateSortGlyph(column, glyph);
                var cell = new Grid();
                cell.Children.Add(header);
                cell.Children.Add(glyph);
                Grid.SetColumn(cell, i++);
                _headerGrid.Children.Add(cell);
                _headers[column] = header;
                _sortGlyphs[column] = glyph;
            }

            ApplyHeaderVisibility();
            LayoutColumns();
        }

        private void RebuildRows()
        {
            foreach (DataGridRow row in _rows)
            {
                row.Rebuild();
            }

            LayoutColumns();
        }

        private void RefreshRowStyles()
        {
            foreach (DataGridRow row in _rows)
            {
                row.ApplyRowStyle();
            }
        }

        /// <summary>Works out each displayed column's ActualWidth and applies it to the headers and the rows.</summary>
        private void LayoutColumns()
        {
            IReadOnlyList<DataGridColumn> columns = DisplayedColumns;
            double available = ActualWidth > 0 ? ActualWidth : 0;
            Dictionary<DataGridColumn, DataGridColumnHeader> headers = _headers;
            double fixedTotal = 0, starTotal = 0;
            foreach (DataGridColumn column in columns)
            {
                DataGridLength width = column.Width;
                if (width.IsStar)
                {
                    starTotal += width.Value;
                    continue;
                }

                double w;
                if (width.IsAbsolute)
                {
                    w = width.Value;
                }
                else
                {
                    // SizeToCells columns also land here, and they start from the header's width.
                    // As a result they are never narrower than their header in this stub, whereas
                    // the real DataGrid sizes such a column to its cells alone.
                    w = 0;
                    if (headers.TryGetValue(column, out DataGridColumnHeader header))
                    {
                        header.Measure(new Windows.Foundation.Size(double.PositiveInfinity, double.PositiveInfinity));
                        w = header.DesiredSize.Width;
                    }

                    if (!width.IsSizeToHeader)
                    {
                        foreach (DataGridRow row in _rows)
                        {
                            if (row.GetCell(column) is DataGridCell cell)
                            {
                                cell.Measure(new Windows.Foundation.Size(double.PositiveInfinity, double.PositiveInfinity));
                                w = Math.Max(w, cell.DesiredSize.Width);
                            }
                        }
                    }
                }

                column.ActualWidth = Math.Clamp(w, column.MinWidth, Math.Max(column.MinWidth, column.MaxWidth));
                fixedTotal += column.ActualWidth;
            }

            double remaining = Math.Max(0, available - fixedTotal);
            foreach (DataGridColumn column in columns.Where(c => c.Width.IsStar))
            {
                double w = starTotal > 0 ? remaining * column.Width.Value / starTotal : 0;
                column.ActualWidth = Math.Clamp(w, column.MinWidth, Math.Max(column.MinWidth, column.MaxWidth));
            }

            double total = columns.Sum(c => c.ActualWidth);
            _root.Width = Math.Max(total, available);

            for (int i = 0; i < columns.Count && i < _headerGrid.ColumnDefinitions.Count; i++)
            {
                _headerGrid.ColumnDefinitions[i].Width = new GridLength(columns[i].ActualWidth);
            }

            foreach (DataGridRow row in _rows)
            {
                row.UpdateWidths();
            }
        }

        /// <summary>The column made for one public property of the items when AutoGenerateColumns is on: it shows the value as text.</summary>
        private sealed class DataGridAutoGeneratedColumn : DataGridColumn
        {
            private readonly PropertyInfo _property;

            public DataGridAutoGeneratedColumn(PropertyInfo property)
            {
                _property = property;
                IsAutoGenerated = true;
                // Every generated column in this stub shows read-only text. The real DataGrid
                // generates text columns, or check-box columns for bool properties, and makes them
                // read-only only when the property cannot be written.
                IsReadOnly = true;
            }

            internal string GetValueText(object dataItem) => (dataItem is null ? null : _property.GetValue(dataItem))?.ToString() ?? string.Empty;

            protected internal override FrameworkElement GenerateElement(object dataItem)
            {
                return new TextBlock { Text = GetValueText(dataItem), VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(12, 0, 12, 0) };
            }
        }
    }

    public enum DataGridEditingUnit
    {
        Cell = 0,
        Row = 1,
    }
}
