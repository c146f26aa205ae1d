/*
 * Builds a row of clickable column headers from a list of per-column parameters and reports sort
 * requests to the host. Setting HeaderParameters splits the parameters into labels, widths and
 * sort flags through SetParameters, then CreateTheColumns rebuilds HeaderGrid. The Loaded handler
 * on the grid also rebuilds it, after first applying the margin, border and padding values. Each
 * header is a Button holding a text block and two hidden arrow images. Tapping a sortable header
 * shows one arrow on it, clears the arrows on the other headers and calls SortAction with the
 * header text, index and direction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using CommunityToolkit.WinUI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Foundation.Metadata;

namespace SeltaVo.View.Controls.SectionHeaderColumns
{
	public sealed partial class SectionHeaderColumns : UserControl, INotifyPropertyChanged
	{
		public string guid = Guid.NewGuid().ToString();
		/// <summary>
		/// These names are given to the arrow images and text block inside every button so that
		/// ColumnButtonTapped can find them again with FindDescendant.
		/// </summary>
		private const string UpArrowName = "UpIndcImg";
		private const string DownArrowName = "DownIndcImg";
		private const string HeaderDispText = "ColHdrDispTxt";

		private List<string> _columnNameLabels;
		private object _firstColumnObject;
		private bool _frozenFirstColumn;

		private Thickness _headerGridMargin = new Thickness(0.0, 0.0, 0.0, 0.0);

		private Thickness _sectionHeaderGridBorderThickness = new Thickness(0.0, 1.0, 0.0, 1.0);

		private SolidColorBrush _sectionHeaderGridBorderBrush = Application.Current.Resources["ColumnHeaderAccent"]as SolidColorBrush;

		private Thickness _sectionHeaderGridPadding = new Thickness(0.0, 0.0, 0.0, 0.0);

		/// <summary>
		/// The collections exist before InitializeComponent runs. Because there are no labels yet,
		/// the empty-header border starts visible whenever IsShowEmptyColumnHeader keeps its
		/// default of true.
		/// </summary>
		public SectionHeaderColumns()
		{
			HeaderColumnButtons = new ObservableCollection<Button>();
			ColumnWidthIndexer = new ObservableCollection<HeaderColumnWidth>();
			ColumnNameLabels = new List<string>();
			InitializeComponent();
			EmptyHeaderBorder.Visibility = IsShowEmptyHeaderVisibility;
		}

		/// <summary>
		/// The column count comes only from the labels. CreateOneButton and both layout paths index
		/// ColumnWidthIndexer with the same index, so the widths list must be at least as long as
		/// the labels list.
		/// </summary>
		public int TotalColumns => ColumnNameLabels?.Count ?? 0;

		public ObservableCollection<HeaderColumnWidth> ColumnWidthIndexer { get; set; }

		public ObservableCollection<Button> HeaderColumnButtons { get; private set; }

		public List<string> ColumnNameLabels
		{
			get => _columnNameLabels;
			set => _columnNameLabels = value;
		}

		/// <summary>
		/// Stays null until SetParameters receives a sort list, and IsThisColumnAllowSorting treats
		/// null as every column being sortable.
		/// </summary>
		private List<bool> ColumnsThatAllowSorting { get; set; }

		public Thickness HeaderGridMargin
		{
			get => _headerGridMargin;
			set => _headerGridMargin = value;
		}

		public Thickness SectionHeaderGridBorderThickness
		{
			get => _sectionHeaderGridBorderThickness;
			set => _sectionHeaderGridBorderThickness = value;
		}

		public SolidColorBrush SectionHeaderGridBorderBrush
		{
			get => _sectionHeaderGridBorderBrush;
			set => _sectionHeaderGridBorderBrush = value;
		}

		public Thickness SectionHeaderGridPadding
		{
			get => _sectionHeaderGridPadding;
			set => _sectionHeaderGridPadding = value;
		}

		/// <summary>
		/// Each list is replaced only when its argument is non-null, so a null argument keeps the
		/// earlier values. Labels and widths are cleared and refilled in place, while the sort
		/// flags become a new copy. The three lengths are not checked against each other.
		/// </summary>
		private void SetParameters(List<string> nameLabels, List<GridLength>gridLengths,List<bool>allowSort)
		{
			if (nameLabels != null)
			{
				ColumnNameLabels.Clear();
				ColumnNameLabels.AddRange(nameLabels);
			}

			if (gridLengths != null)
			{
				ColumnWidthIndexer.Clear();
				foreach (GridLength len in gridLengths)
				{
					ColumnWidthIndexer.Add(new HeaderColumnWidth(len));
				}
			}

			if (allowSort != null)
			{
				ColumnsThatAllowSorting = new List<bool>(allowSort);
			}

		}

		public object FirstColumnObject
		{
			get => _firstColumnObject;
			set => _firstColumnObject = value;
		}

		public bool FrozenFirstColumn
		{
			get => _frozenFirstColumn;
			set => _frozenFirstColumn = value;

		}

		/// <summary>
		/// Returns null rather than an empty list when there are no labels. CreateTheColumns
		/// returns on zero columns before it reaches this call.
		/// </summary>
		private List<Button> CreateButtons()
		{
			if (TotalColumns <= 0)
			{
				return null;
			}

			List<Button> buttonsList = new List<Button>();
			for (int i = 0; i < TotalColumns; i++)
			{
				buttonsList.Add(CreateOneButton(i));
			}

			return buttonsList;
		}

		private Button CreateOneButton(int index)
		{
			Grid gridContent = new Grid
			{
				VerticalAlignment = VerticalAlignment.Center
			};

			// The star column gives the text all the remaining width. Both arrows share the
			// 18-pixel column, and at most one of them is made visible at a time.
			ColumnDefinition tcol = new ColumnDefinition
			{
				Width = new GridLength(1, GridUnitType.Star)
			};
			ColumnDefinition scol = new ColumnDefinition
			{
				Width = new GridLength(18, GridUnitType.Pixel)
			};
			gridContent.ColumnDefinitions.Add(tcol);
			gridContent.ColumnDefinitions.Add(scol);

			Image upArrow = new Image
			{
				Name = UpArrowName,
				Height = 12,
				Width = 12,
				VerticalAlignment = VerticalAlignment.Center,
				HorizontalAlignment = HorizontalAlignment.Right,
				Visibility = Visibility.Collapsed
			};
			SvgImageSource upArrowSource = new SvgImageSource(new Uri("ms-appx:///CRMDesktopResources/Assets/crm-win-icon-sort-up.svg"));
			upArrow.Source = upArrowSource;

			Image downArrow = new Image
			{
				Name = DownArrowName,
				Height = 12,
				Width = 12,
				VerticalAlignment = VerticalAlignment.Center,
				HorizontalAlignment = HorizontalAlignment.Right,
				Visibility = Visibility.Collapsed
			};
			SvgImageSource editImgSource = new SvgImageSource(new Uri("ms-appx:///CRMDesktopResources/Assets/crm-win-icon-sort-down.svg"));
			downArrow.Source = editImgSource;

			string headerText = this.ColumnNameLabels[index] ?? string.Empty;
			TextBlock headerDispText = new TextBlock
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
				Padding = new Thickness(16, 0, 0, 0),
				Text = headerText
			};

			// A width whose Value is zero, in any unit, hides the text and shrinks both inner
			// columns to zero. The button still exists and still has a Tag, but it shows nothing.
			if (this.ColumnWidthIndexer[index].Width.Value == 0.0)
			{
				headerDispText.Visibility = Visibility.Collapsed;
				tcol.Width = new GridLength(0);
				scol.Width = new GridLength(0);
			}

			Grid.SetColumn(headerDispText, 0);
			Grid.SetColumn(downArrow, 1);
			Grid.SetColumn(upArrow, 1);

			gridContent.Children.Add(headerDispText);
			gridContent.Children.Add(downArrow);
			gridContent.Children.Add(upArrow);

			// Tag holds the column index, which ColumnButtonTapped casts back to int for the sort
			// lookup. The frozen-column layout compares Name values to recognise the first button.
			Button button = new Button
			{
				Name = "colBtn" + index,
				Tag = index,
				Style = Application.Current.Resources["SunriseColumnHeaderButtonStyle"] as Style,
				Margin = new Thickness(0.0),
				Padding = new Thickness(0.0)
			};

			button.Tapped += ColumnButtonTapped;
			button.Content = gridContent;
			button.IsTabStop = false;
			return button;

		}

		/// <summary>
		/// Any doubt resolves to sortable: a negative index, a missing list, an index past the end,
		/// or an exception. For example, with flags [true, false], index 1 gives false and index 5
		/// gives true.
		/// </summary>
		private bool IsThisColumnAllowSorting(int index)
		{
			try
			{
				if (index < 0 || ColumnsThatAllowSorting == null)
				{
					return true;
				}
				if (index >= ColumnsThatAllowSorting.Count)
				{
					return true;
				}

				return ColumnsThatAllowSorting[index];
			}
			catch (Exception)
			{
				return true;
			}

		}

		/// <summary>
		/// Each tap cycles the direction: no arrow goes to up (ascending), up goes to down
		/// (descending), and down goes back to up. The finally block calls SortAction only when
		/// buttonClickIndex was set, so rejected taps and caught exceptions never trigger a sort.
		/// </summary>
		private void ColumnButtonTapped(object sender, TappedRoutedEventArgs e)
		{
			Button btn = sender as Button;
			bool isAsc = true;
			int buttonClickIndex = -1;
			string headerTxt = string.Empty;
			try
			{
				// This first pass rejects taps on non-sortable columns before any arrow changes,
				// so the current sort indicator stays where it was.
				for (int i = 0; i < HeaderColumnButtons.Count; i++)
				{
					if (HeaderColumnButtons[i] == btn && !IsThisColumnAllowSorting((int)btn.Tag))
					{
						buttonClickIndex = -1;
						return;
					}

				}

				for (int i = 0; i < HeaderColumnButtons.Count; i++)
				{
					Button button = HeaderColumnButtons[i];
					if (!(button.Content is Grid gridContent))
						continue;
					Image upArrow = gridContent.FindDescendant(UpArrowName) as Image;
					Image downArrow = gridContent.FindDescendant(DownArrowName) as Image;
					TextBlock headerDispText = gridContent.FindDescendant(HeaderDispText) as TextBlock;
					// Returning here skips the remaining buttons. The finally block still reports
					// a click if the tapped button was already handled earlier in the loop.
					if (upArrow == null || downArrow == null || headerDispText == null)
						return;
					if (button == btn && IsThisColumnAllowSorting((int)button.Tag))
					{
						buttonClickIndex = i;
						headerTxt = headerDispText.Text ?? string.Empty;
						if (upArrow.Visibility == Visibility.Collapsed && downArrow.Visibility == Visibility.Visible)
						{
							upArrow.Visibility = Visibility.Visible;
							downArrow.Visibility = Visibility.Collapsed;
						}
						else if (upArrow.Visibility == Visibility.Visible && downArrow.Visibility == Visibility.Collapsed)
						{
							upArrow.Visibility = Visibility.Collapsed;
							downArrow.Visibility = Visibility.Visible;
							isAsc = false;
						}
						else
						{
							upArrow.Visibility = Visibility.Visible;
							downArrow.Visibility = Visibility.Collapsed;
						}

					}
					else
					{
						// Clearing the arrows on every other button leaves at most one column
						// showing a direction.
						upArrow.Visibility = Visibility.Collapsed;
						downArrow.Visibility = Visibility.Collapsed;
					}
				}
			}
			catch (Exception)
			{
				// Resetting the index stops the finally block from reporting a sort after a
				// failure.
				buttonClickIndex = -1;
				headerTxt = string.Empty;
			}
			finally
			{
				if (SortAction != null && buttonClickIndex != -1)
				{
					SortAction.Invoke(headerTxt, buttonClickIndex, isAsc);
				}
			}

		}

		/// <summary>
		/// The margin, border and padding properties use plain setters that only store a value, so
		/// their changes reach the visual elements here and at no other point.
		/// </summary>
		private void HeaderGridLoaded(object sender, RoutedEventArgs e)
		{
			this.HeaderGrid.Margin = this.HeaderGridMargin;
			this.SectionHeaderWithColumnsBorder.BorderThickness = this.SectionHeaderGridBorderThickness;
			this.SectionHeaderWithColumnsBorder.BorderBrush = this.SectionHeaderGridBorderBrush;
			this.SectionHeaderWithColumnsBorder.Padding = this.SectionHeaderGridPadding;
			CreateTheColumns();
		}

		/// <summary>
		/// Exceptions are swallowed. The finally block still recomputes the empty-header
		/// placeholder and the border visibility on every path, including the early return for zero
		/// columns.
		/// </summary>
		private  void CreateTheColumns()
		{
			try
			{
				HeaderGrid.ColumnDefinitions.Clear();
				HeaderGrid.Children.Clear();
				if (TotalColumns == 0)
				{
					return;
				}

				HeaderColumnButtons.Clear();
				if (FrozenFirstColumn)
				{
					CreateColumnsForFrozenFirstColumn();
				}
				else
				{

					IEnumerable<Button> buttonsList = CreateButtons();
					foreach (Button btn in buttonsList)
					{
						HeaderColumnButtons.Add(btn);
					}
					if (HeaderColumnButtons == null)
						return;
					// Stops the layout when the number of buttons does not match the label count,
					// so the width and button indexes below stay aligned.
					if (HeaderColumnButtons == null || HeaderColumnButtons.Count != TotalColumns)
						return;
					for (int i = 0; i < TotalColumns; i++)
					{
						HeaderGrid.Children.Add(HeaderColumnButtons[i]);
						ColumnDefinition def = new ColumnDefinition();
						def.Width = ColumnWidthIndexer[i].Width;
						HeaderGrid.ColumnDefinitions.Add(def);
						Grid.SetColumn(HeaderColumnButtons[i], i);
						// Only after the last header, and only when VerticalScrollerWidth is
						// positive, one extra fixed-width column is appended. The frozen-column
						// path never adds this spacer.
						if (VerticalScrollerWidth > 0 && i == TotalColumns - 1)
						{
							AddVerticalScrollerWidthColumn(i + 1);
						}

					}

				}
				return;
			}
			catch (Exception)
			{
				return;
			}
			finally
			{
				EmptyHeaderBorder.Visibility = IsShowEmptyHeaderVisibility;
				SectionHeaderWithColumnsBorder.Visibility = TotalColumns > 0 ? Visibility.Visible : Visibility.Collapsed;
			}

		}

		/// <summary>
		/// With FirstColumnObject set, the first button is dropped and the object fills grid column
		/// 0 at the width of column 0. The remaining buttons shift so that list item i-1 goes to
		/// grid column i: with labels A, B and C, buttons B and C at list indexes 0 and 1 land in
		/// columns 1 and 2. Without the object, every button keeps its own index.
		/// </summary>
		private void CreateColumnsForFrozenFirstColumn()
		{
			List<Button> tmpButtonsList = CreateButtons();

			foreach (Button btn in tmpButtonsList)
			{
				if (FirstColumnObject == null || btn.Name != tmpButtonsList[0].Name)
				{
					HeaderColumnButtons.Add(btn);
				}
			}

			if (HeaderColumnButtons == null)
				return;
			for (int i = 0; i < TotalColumns; i++)
			{
				if (i == 0 && FirstColumnObject != null)
				{
					HeaderGrid.Children.Add(FirstColumnObject as UIElement);
					ColumnDefinition tmpColumn = new ColumnDefinition();
					tmpColumn.Width = ColumnWidthIndexer[i].Width;
					HeaderGrid.ColumnDefinitions.Add(tmpColumn);
					Grid.SetColumn(HeaderColumnButtons[i], i);
					
				}
				else if (i != 0 && FirstColumnObject != null)
				{
					HeaderGrid.Children.Add(HeaderColumnButtons[i - 1]);
					ColumnDefinition tmpColumn = new ColumnDefinition();
					tmpColumn.Width = ColumnWidthIndexer[i].Width;
					HeaderGrid.ColumnDefinitions.Add(tmpColumn);
					Grid.SetColumn(HeaderColumnButtons[i - 1], i);
				}
				else
				{
					HeaderGrid.Children.Add(HeaderColumnButtons[i]);
					ColumnDefinition tmpColumn = new ColumnDefinition();
					tmpColumn.Width = ColumnWidthIndexer[i].Width;
					HeaderGrid.ColumnDefinitions.Add(tmpColumn);
					Grid.SetColumn(HeaderColumnButtons[i], i);
				}

			}
		}

		/// <summary>
		/// The empty StackPanel and its column both get the same pixel width, which reserves blank
		/// space at the right edge of the header row.
		/// </summary>
		private void AddVerticalScrollerWidthColumn(int index)
		{
			StackPanel stkPanel = new StackPanel
			{
				Width = VerticalScrollerWidth
			};
			HeaderGrid.Children.Add(stkPanel);

			ColumnDefinition def = new ColumnDefinition();
			def.Width = new GridLength(VerticalScrollerWidth);
			HeaderGrid.ColumnDefinitions.Add(def);
			Grid.SetColumn(stkPanel, index);
		}



		/// <summary>
		/// Assigning this property is what loads new columns. The change callback rebuilds the grid
		/// at once.
		/// </summary>
		public List<SectionHeaderColumnParams> HeaderParameters
		{
			get => GetValue(HeaderParametersProperty) as List<SectionHeaderColumnParams>;
			set => SetValue(HeaderParametersProperty, value);
		}

		public static readonly DependencyProperty HeaderParametersProperty = DependencyProperty.Register("HeaderParameters",
			typeof(List<SectionHeaderColumnParams>), typeof(SectionHeaderColumns),
			new PropertyMetadata(null, OnHeaderParametersPropertyChanged));


		/// <summary>
		/// The three lists are projected from the same parameter sequence, so entry i in each list
		/// describes the same column. A null parameter list is ignored and the previous columns
		/// remain.
		/// </summary>
		private static async void OnHeaderParametersPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is SectionHeaderColumns shc && shc.HeaderParameters != null)
			{
				List<string> names = shc.HeaderParameters.Select(x => x.NameLabel).ToList();
				List<GridLength> widths = shc.HeaderParameters.Select(x => x.ColumnWidth).ToList();
				List<bool> sorting = shc.HeaderParameters.Select(x => x.IsAllowSort).ToList();

				shc.SetParameters(names,widths, sorting);
				shc.CreateTheColumns();
			}
			
		}

		/// <summary>
		/// Receives the header text, the index of the tapped button within HeaderColumnButtons, and
		/// true for ascending. In frozen mode with FirstColumnObject set, that index is one less
		/// than the button's grid column.
		/// </summary>
		public Action<string,int,bool> SortAction
		{
			get => GetValue(SortActionProperty) as Action<string, int, bool>;
			set => SetValue(SortActionProperty, value);
		}

		public static readonly DependencyProperty SortActionProperty = DependencyProperty.Register(nameof(SortAction),
			typeof(Action<string, int, bool>), typeof(SectionHeaderColumns),
			new PropertyMetadata(null));

		/// <summary>
		/// No change callback is registered. The value is read only when the placeholder visibility
		/// is recomputed, in the constructor and after each rebuild.
		/// </summary>
		public bool IsShowEmptyColumnHeader
		{
			get => (bool)GetValue(IsShowEmptyColumnHeaderProperty);
			set => SetValue(IsShowEmptyColumnHeaderProperty, value);
		}

		public static readonly DependencyProperty IsShowEmptyColumnHeaderProperty = DependencyProperty.Register(
			nameof(IsShowEmptyColumnHeader),
			typeof(bool), typeof(SectionHeaderColumns),
			new PropertyMetadata(true));

		/// <summary>
		/// No change callback is registered, so a new value takes effect only at the next rebuild.
		/// </summary>
		public int VerticalScrollerWidth
		{
			get => (int)GetValue(VerticalScrollerWidthProperty);
			set => SetValue(VerticalScrollerWidthProperty, value);
		}

		public static readonly DependencyProperty VerticalScrollerWidthProperty = DependencyProperty.Register(
			nameof(VerticalScrollerWidth),
			typeof(int), typeof(SectionHeaderColumns),
			new PropertyMetadata(0));

		public double HeaderMinHeight
		{
			get => (double)GetValue(HeaderMinHeightProperty);
			set => SetValue(HeaderMinHeightProperty, value);
		}

		public static readonly DependencyProperty HeaderMinHeightProperty = DependencyProperty.Register(
			nameof(HeaderMinHeight),
			typeof(double), typeof(SectionHeaderColumns),
			new PropertyMetadata(38.0));

		public event PropertyChangedEventHandler? PropertyChanged;

		private void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// The placeholder shows only when the flag is true and there are no labels. Any label at
		/// all hides it.
		/// </summary>
		private Visibility IsShowEmptyHeaderVisibility
		{
			get
			{
				if (IsShowEmptyColumnHeader && TotalColumns <= 0)
				{
					return Visibility.Visible;
				}
				return Visibility.Collapsed;
			}
		}

		private void HeaderGrid_Unloaded(object sender, RoutedEventArgs e)
		{
			// will be reloaded on View creation
			if (HeaderColumnButtons != null)
			{
				// Detaching every handler and then clearing the collection means the next Loaded
				// event or parameter change builds all buttons from scratch. HeaderGrid's children
				// are left in place until CreateTheColumns clears them.
				foreach (Button colHeaderButton in HeaderColumnButtons)
				{
					colHeaderButton.Tapped -= ColumnButtonTapped;
				}

				HeaderColumnButtons.Clear();
			}
		}
	}
}
