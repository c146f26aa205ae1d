/*
 * Builds a two-part column header from a list of SectionHeaderColumnParams: column 0 goes into a
 * grid inside LeftHeaderBorder, and the remaining columns go into a grid inside RightHeaderBorder.
 * The constructor copies labels, widths and sort flags into lists indexed by column, and only then
 * builds one Button per column. Tapping a sortable button cycles its up and down arrow images,
 * hides the arrows on every other button, and passes the column label and direction to SortAction,
 * or to SortActionAsync when SortAction is null. Widths are held in HeaderColumnWidth objects, but
 * each ColumnDefinition receives a copy of the GridLength at build time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.WinUI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;

namespace SeltaVo.View.Controls.SectionHeaderColumns
{
    public class LeftFixedColumnAndRightColumns
    {
        /// <summary>
        /// When true, the build step replaces every configured width with an equal pixel share of
        /// the window width.
        /// </summary>
        private readonly bool _sameWidthForColumns;
        /// <summary>
        /// ColumnButtonTapped looks up elements by these three names with FindDescendant, so they
        /// must match the names set in CreateOneButton.
        /// </summary>
        private const string UpArrowName = "UpIndcImg";
        private const string DownArrowName = "DownIndcImg";
        private const string HeaderDispText = "ColHdrDispTxt";
        /// <summary>
        /// ColumnNameLabels, ColumnWidthIndexer, AllColumnButtons and ColumnsThatAllowSorting are
        /// parallel by index: index 0 is the left fixed column and indexes 1 and up are the right
        /// columns.
        /// </summary>
        public List<string> ColumnNameLabels { get; private set; }
        public ObservableCollection<HeaderColumnWidth> ColumnWidthIndexer { get; private set; }
        public ObservableCollection<Button> AllColumnButtons { get; private set; }
        /// <summary>
        /// Remains null until SetParameters runs; IsThisColumnAllowSorting treats null as no column
        /// being sortable.
        /// </summary>
        private List<bool> ColumnsThatAllowSorting = null;
        private Grid _leftHeaderGrid = new Grid();
        private Grid _rightHeaderGrid = new Grid();
        public Border LeftHeaderBorder { get; } = new Border();
        public Border RightHeaderBorder { get; } = new Border();
        /// <summary>
        /// SortActionAsync can only be set through the constructor, while SortAction can be
        /// replaced later; when both are set, SortAction wins.
        /// </summary>
        public Func<string, bool, Task> SortActionAsync { get; }
        public Action<string, bool> SortAction { get; set; }

        public LeftFixedColumnAndRightColumns(List<SectionHeaderColumnParams> headerParameters,
        bool sameWidthForColumns , Func<string, bool, Task> sortActionAsync = null, Action<string, bool> sortAction = null)
        {
            _sameWidthForColumns = sameWidthForColumns;

            AllColumnButtons = new ObservableCollection<Button>();
            ColumnWidthIndexer = new ObservableCollection<HeaderColumnWidth>();
            ColumnNameLabels = new List<string>();

            // Only the top and bottom edges get a 1 px line, so the left and right headers join
            // without a vertical border between them.
            LeftHeaderBorder.BorderThickness = new Thickness(0, 1, 0, 1);
            LeftHeaderBorder.BorderBrush = Application.Current.Resources["ColumnHeaderAccent"] as SolidColorBrush;
            LeftHeaderBorder.Background = Application.Current.Resources["ColumnHeaderFill"] as SolidColorBrush;
            RightHeaderBorder.BorderThickness = new Thickness(0, 1, 0, 1);
            RightHeaderBorder.BorderBrush = Application.Current.Resources["ColumnHeaderAccent"] as SolidColorBrush;
            RightHeaderBorder.Background = Application.Current.Resources["ColumnHeaderFill"] as SolidColorBrush;

            // The three projections keep the order of headerParameters, which is what keeps the
            // lists aligned by column; a null headerParameters makes Select throw.
            var nameLabels = headerParameters.Select(x => x.NameLabel).ToList();
            var gridLengths = headerParameters.Select(x => x.ColumnWidth).ToList();
            var allowSort = headerParameters.Select(x => x.IsAllowSort).ToList();
            SortActionAsync = sortActionAsync;
            SortAction = sortAction;
            // SetParameters must run first because the build step reads TotalColumns and
            // ColumnWidthIndexer.
            SetParameters(nameLabels, gridLengths, allowSort);
            CreateLeftFixedColumnAndRightColumns();
        }

        public int TotalColumns => ColumnNameLabels?.Count ?? 0;

        private void SetParameters(List<string> nameLabels, List<GridLength> gridLengths, List<bool> allowSort)
        {
            // A null list leaves the previous contents in place; from the constructor the lists
            // are never null because Select always returns a sequence.
            if (nameLabels != null)
            {
                ColumnNameLabels.Clear();
                ColumnNameLabels.AddRange(nameLabels);
            }

            if (gridLengths != null)
            {
                ColumnWidthIndexer.Clear();
                foreach (var gridLength in gridLengths)
                {
                    ColumnWidthIndexer.Add(new HeaderColumnWidth(gridLength));
                }
            }

            if (allowSort != null)
            {
                // A copy is stored, so later changes to the caller's list do not change which
                // columns can be sorted.
                ColumnsThatAllowSorting = new List<bool>(allowSort);
            }
        }

        private void CreateLeftFixedColumnAndRightColumns()
        {
            try
            {
                // Both grids are cleared before anything is added, so a rebuild does not duplicate
                // children; with no columns the method returns here and the borders get no child.
                _rightHeaderGrid.ColumnDefinitions.Clear();
                _rightHeaderGrid.Children.Clear();
                _leftHeaderGrid.ColumnDefinitions.Clear();
                _leftHeaderGrid.Children.Clear();
                if (TotalColumns == 0 || ColumnWidthIndexer.Count == 0)
                    return;

                AllColumnButtons.Clear();
                foreach (var button in CreateButtons())
                {
                    AllColumnButtons.Add(button);
                }

                if (AllColumnButtons == null) return;
                // Every column must have a button before the code below indexes AllColumnButtons
                // by column.
                if (AllColumnButtons == null || AllColumnButtons.Count != TotalColumns) return;

                // When sameWidthForColumns is true, all columns must equal total width minus one px.
                // The -1 px is important, because if we don't do that, the last column will have extra space.
                if (_sameWidthForColumns)
                {
                    // Division happens before the subtraction. Example: a window 1200 wide with 4
                    // columns gives 1200 / 4 - 1 = 299 px each. This runs after CreateButtons, so
                    // the zero-width check in CreateOneButton saw the original widths, not these
                    // ones.
                    var width = new GridLength(SeltaVo.App.Window.Bounds.Width / ColumnWidthIndexer.Count - 1);
                    foreach (var columnWidth in ColumnWidthIndexer)
                    {
                        columnWidth.Width = width;
                    }
                }

                // ------------------------------------
                // Left fixed column
                // ------------------------------------
                int i = 0;
                var columnDefinition0 = new ColumnDefinition();
                // The left grid always has exactly one column definition, holding button 0 in grid
                // column 0.
                columnDefinition0.Width = ColumnWidthIndexer[i].Width;
                _leftHeaderGrid.Children.Add(AllColumnButtons[i]);
                _leftHeaderGrid.ColumnDefinitions.Add(columnDefinition0);
                Grid.SetColumn(AllColumnButtons[i], i);

                // ------------------------------------
                // Right columns
                // ------------------------------------
                for (var iColHdr = 1; iColHdr < TotalColumns; iColHdr++)
                {
                    var columnDefinition = new ColumnDefinition();
                    columnDefinition.Width = ColumnWidthIndexer[iColHdr].Width;
                    _rightHeaderGrid.Children.Add(AllColumnButtons[iColHdr]);
                    _rightHeaderGrid.ColumnDefinitions.Add(columnDefinition);
                    // Right grid columns start at 0, so the index shifts by one. Example: header
                    // column 3 goes into right grid column 2.
                    Grid.SetColumn(AllColumnButtons[iColHdr], iColHdr - 1);
                }

                // The grids are attached to the borders only after every column has been placed.
                LeftHeaderBorder.Child = _leftHeaderGrid;
                RightHeaderBorder.Child = _rightHeaderGrid;
            }
            
            catch (Exception)
            {
            }
        }

        private List<Button> CreateButtons()
        {
            // Returns null when there are no columns; the only caller returns earlier in that
            // case, so its foreach never receives null.
            if (TotalColumns <= 0)
            {
                return null;
            }

            // ------------------------------------
            // Button Controls
            // ------------------------------------
            var buttons = new List<Button>();
            for (var i = 0; i < TotalColumns; i++)
            {
                buttons.Add(CreateOneButton(i));
            }

            return buttons;
        }

        /// <summary>
        /// The content grid has a star-width text column and an 18 px arrow column. Both arrows
        /// share column 1 and start collapsed, so at most one is visible once ColumnButtonTapped
        /// has run.
        /// </summary>
        private Button CreateOneButton(int index)
        {
            // ------------------------------------
            // Button Content - Panel
            // ------------------------------------
            var contentPanel = new Grid
            {
                VerticalAlignment = VerticalAlignment.Center
            };

            var column0 = new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) };
            var column1 = new ColumnDefinition() { Width = new GridLength(18, GridUnitType.Pixel) };
            contentPanel.ColumnDefinitions.Add(column0);
            contentPanel.ColumnDefinitions.Add(column1);

            var upIndcImg = new Image
            {
                Name = UpArrowName,
                Height = 12,
                Width = 12,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Right,
                Visibility = Visibility.Collapsed,
            };

            // Each button gets its own SvgImageSource instances for the up and down arrows.
            var upArrow = new SvgImageSource(new Uri(
            "ms-appx:///CRMDesktopResources/Assets/crm-win-icon-sort-up.svg"));
            upIndcImg.Source = upArrow;

            var downIndcImg = new Image
            {
                Name = DownArrowName,
                Height = 12,
                Width = 12,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Right,
                Visibility = Visibility.Collapsed,
            };

            var downArrow = new SvgImageSource(new Uri(
            "ms-appx:///CRMDesktopResources/Assets/crm-win-icon-sort-down.svg"));
            downIndcImg.Source = downArrow;

            // A null label is shown as empty text, and an empty name is what gets passed to the
            // sort callback for that column.
            var showHeaderText = ColumnNameLabels[index] ?? string.Empty;

            var headerTxt = new TextBlock
            {
                Name = HeaderDispText,
                FontFamily = new FontFamily("Segoe UI"),
                FontSize = (double)Application.Current.Resources["Sunrise14"],
                FontWeight = FontWeights.SemiBold,
                Foreground = Application.Current.Resources["TortenexDarkBlue"] as SolidColorBrush,
                TextWrapping = TextWrapping.Wrap,
                TextTrimming = TextTrimming.CharacterEllipsis,
                MaxLines = 2,

                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
                Padding = new Thickness(16,0,0,0),
                Text = showHeaderText
            };

            // Any width whose Value is 0, such as the HeaderColumnWidth default, collapses the
            // text and both inner columns, so the button shows nothing.
            if (ColumnWidthIndexer[index].Width.Value == 0)
            {
                headerTxt.Visibility = Visibility.Collapsed;
                column0.Width = new GridLength(0);
                column1.Width = new GridLength(0);
            }

            Grid.SetColumn(headerTxt, 0);
            Grid.SetColumn(downIndcImg, 1);
            Grid.SetColumn(upIndcImg, 1);
            contentPanel.Children.Add(headerTxt);
            contentPanel.Children.Add(downIndcImg);
            contentPanel.Children.Add(upIndcImg);
            
            // ------------------------------------
            // Button 
            // ------------------------------------
            var button = new Button
            {
                Name = "colBtn" + index.ToString(),
                Tag = index,
                Style = Application.Current.Resources["SunriseColumnHeaderButtonStyle"] as Style,
                Margin = new Thickness(0),
                Padding = new Thickness(0)
            };
            // The handler is an instance method, so every button keeps a reference to this object.
            button.Tapped += ColumnButtonTapped;
            button.Content = contentPanel;
            button.IsTabStop = false;

            return button;
        }

        /// <summary>
        /// Returns false for a negative or out-of-range index and when no sort flags were supplied;
        /// otherwise it returns the flag given for that column.
        /// </summary>
        private bool IsThisColumnAllowSorting(int index)
        {
            try
            {
                if (index < 0 || ColumnsThatAllowSorting == null || index >= ColumnsThatAllowSorting.Count)
                    return false;

                return ColumnsThatAllowSorting[index];
            }
            catch 
            {
            }

            return false;
        }

        private async void ColumnButtonTapped(object sender, TappedRoutedEventArgs e)
        {
            if (!(sender is Button btnSender)) return;
            if (!(btnSender.Tag is int index)) return;

            var ascending = true;
            int retColumnIndex = -1;
            string retColumnName = string.Empty;

            try
            {
                // First pass: tapping a column that does not allow sorting returns before any
                // arrow changes, and retColumnIndex stays -1, so the finally block does not sort.
                for (var iCol = 0; iCol < AllColumnButtons.Count; iCol++)
                {
                    if (AllColumnButtons[iCol] == btnSender && !IsThisColumnAllowSorting(iCol))
                    {
                        retColumnIndex = -1;
                        return;
                    }
                }

                // Second pass: the tapped button cycles its arrows while every other button has
                // both arrows collapsed, so only one column ever shows a direction.
                foreach (var button in AllColumnButtons)
                {
                    if (!(button.Content is Grid contentPanel)) continue;

                    var upIndcImg = contentPanel.FindDescendant(UpArrowName) as Image;
                    var downIndcImg = contentPanel.FindDescendant(DownArrowName) as Image;
                    var headerTxt = contentPanel.FindDescendant(HeaderDispText) as TextBlock;

                    // If a button's content lacks one of the named elements, the loop stops;
                    // buttons processed earlier keep their changes, and the sort still fires if
                    // the tapped button was already handled.
                    if (upIndcImg == null || downIndcImg == null || headerTxt == null) return;

                    if (button == btnSender)
                    {
                        var idxColumn = AllColumnButtons.IndexOf(button);
                        if (!IsThisColumnAllowSorting(idxColumn))
                        {
                            return;
                        }

                        retColumnIndex = idxColumn;
                        // The callback receives the displayed label, not the index, so sort
                        // handlers must identify columns by label text.
                        retColumnName = headerTxt.Text ?? string.Empty;
                        // If only the down arrow is visible, the tap switches to up and ascending
                        // stays true. Example: the first tap shows up and sorts ascending, the
                        // second tap shows down and sorts descending, and the third tap shows up
                        // again.
                        if (upIndcImg.Visibility == Visibility.Collapsed && downIndcImg.Visibility == Visibility.Visible)
                        {
                            upIndcImg.Visibility = Visibility.Visible;
                            downIndcImg.Visibility = Visibility.Collapsed;
                        }
                        else if (upIndcImg.Visibility == Visibility.Visible && downIndcImg.Visibility == Visibility.Collapsed)
                        {
                            upIndcImg.Visibility = Visibility.Collapsed;
                            downIndcImg.Visibility = Visibility.Visible;
                            ascending = false;
                        }
                        else 
                        { 
                            upIndcImg.Visibility = Visibility.Visible;
                            downIndcImg.Visibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        upIndcImg.Visibility = Visibility.Collapsed;
                        downIndcImg.Visibility = Visibility.Collapsed;
                    }
                }
            }
            catch (Exception)
            {
                // An exception during the arrow update resets the result, so no sort callback
                // runs.
                retColumnIndex = -1;
                retColumnName = String.Empty;
            }
            finally
            {
                // The finally block also runs after the early returns, and the retColumnIndex
                // check keeps them from triggering a sort.
                if (retColumnIndex >= 0)
                {
                    if (SortAction != null)
                    {
                        SortAction(retColumnName, ascending);
                    }
                    else if (SortActionAsync != null)
                    {
                        // The tap handler returns to its caller at this await, and the rest of the
                        // async sort runs after that.
                        await SortActionAsync(retColumnName, ascending);
                    }
                }
            }
        }
    }
}
