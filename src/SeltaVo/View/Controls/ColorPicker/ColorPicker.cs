/*
 * Implements a templated swatch picker: a fixed list of 25 color items, built from the
 * brush-key-to-picklist map, is shown in a ListView taken from the control template. The
 * SelectedColor dependency property is kept in step with both the ListView selection and each
 * item's IsSelected flag. OnApplyTemplate finds the named parts, Loaded wires selection and then
 * sets up the expander and sizes the swatches, and Unloaded unwires selection. When
 * IsExpanderVisible is true, the expand and collapse buttons switch between one row headed by the
 * selected swatch and the full list. ColorPickerDataTemplateSelector swaps an item's template when
 * that item's IsSelected changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Controls.ColorPicker
{
    [TemplatePart(Name = LIST_VIEW_TEMPLATE_PART_NAME, Type = typeof(ListView))]
	[TemplatePart(Name = EXPAND_BUTTON_TEMPLATE_PART_NAME, Type = typeof(Button))]
	[TemplatePart(Name = COLLAPSE_BUTTON_TEMPLATE_PART_NAME, Type = typeof(Button))]
	public class ColorPicker : Control
	{
		#region Properties
		/// <summary>
		/// Maps each brush resource key to its picklist value, and the item list is built by
		/// enumerating this map. ColorPicklistValueToBrushName holds the reverse pairs, so a new
		/// color needs a constant plus an entry in both maps.
		/// </summary>
		public static Dictionary<string, string> ColorBrushToPicklistValue { get; } = new Dictionary<string, string>() {
			{ ORANGE, "orange__v" },
			{ DARK_RED, "darkred__v" },
			{ YELLOW, "yellow__v" },
			{ GREEN, "green__v" },
			{ BLUE, "blue__v" },
			{ PURPLE, "purple__v" },
			{ DARK_STEEL, "darksteel__v" },
			{ DARK_MAROON, "darkmaroon__v" },
			{ DARK_ORANGE, "darkorange__v" },
			{ DARK_PEACH, "darkpeach__v" },
			{ TEAL, "teal__v" },
			{ DARK_BLUE, "darkblue__v" },
			{ DARK_PURPLE, "darkpurple__v" },
			{ DARK_GREY, "darkgray__v" },
			{ RED, "red__v" },
			{ MAROON, "maroon__v" },
			{ PEACH, "peach__v" },
			{ DARK_GREEN, "darkgreen__v" },
			{ DARK_TEAL, "darkteal__v" },
			{ DARK_YELLOW, "darkyellow__v" },
			{ BLACK, "black__v" },
			{ STEEL, "steel__v" },
			{ GREY, "gray__v" },
			{ OLIVE, "olive__v" },
			{ DARK_OLIVE, "darkolive__v" },
		};

		/// <summary>
		/// Reverse of ColorBrushToPicklistValue, used by the converter to turn a picklist value
		/// into the resource key that ColorPickerItemModel looks up.
		/// </summary>
		public static Dictionary<string, string> ColorPicklistValueToBrushName { get; } = new Dictionary<string, string>() {
			{ "orange__v", ORANGE },
			{ "darkred__v", DARK_RED },
			{ "yellow__v", YELLOW },
			{ "green__v", GREEN },
			{ "blue__v", BLUE },
			{ "purple__v", PURPLE },
			{ "darksteel__v", DARK_STEEL },
			{ "darkmaroon__v", DARK_MAROON },
			{ "darkorange__v", DARK_ORANGE },
			{ "darkpeach__v", DARK_PEACH },
			{ "teal__v", TEAL },
			{ "darkblue__v", DARK_BLUE },
			{ "darkpurple__v", DARK_PURPLE },
			{ "darkgray__v", DARK_GREY },
			{ "red__v", RED },
			{ "maroon__v", MAROON },
			{ "peach__v", PEACH },
			{ "darkgreen__v", DARK_GREEN },
			{ "darkteal__v", DARK_TEAL },
			{ "darkyellow__v", DARK_YELLOW },
			{ "black__v", BLACK },
			{ "steel__v", STEEL },
			{ "gray__v", GREY },
			{ "olive__v", OLIVE },
			{ "darkolive__v", DARK_OLIVE },
		};

		/// <summary>
		/// When true, the list starts in collapsed mode with expand and collapse buttons; when
		/// false, both button borders are hidden and the full list is shown.
		/// </summary>
		public static readonly DependencyProperty IsExpanderVisibleProperty = DependencyProperty.Register(
			nameof(IsExpanderVisible),
			typeof(bool),
			typeof(ColorPicker),
			new PropertyMetadata(false, IsExpanderVisiblePropertyChanged));
		private static void IsExpanderVisiblePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((d as ColorPicker)).IsExpanderVisiblePropertyChanged();
		}
		private void IsExpanderVisiblePropertyChanged()
		{
			LoadExpander();
		}
		public bool IsExpanderVisible
		{
			get { return (bool)GetValue(IsExpanderVisibleProperty); }
			set { SetValue(IsExpanderVisibleProperty, value); }
		}

		/// <summary>
		/// Swatches per row: it sets the wrap grid's column limit, divides the panel width into
		/// item width and caps the collapsed row. A change only resizes before the first successful
		/// sizing pass, because SetColorItemSize then returns early.
		/// </summary>
		public static readonly DependencyProperty MaxColorCountInARowProperty = DependencyProperty.Register(
			nameof(MaxColorCountInARow),
			typeof(int),
			typeof(ColorPicker),
			new PropertyMetadata(5, MaxColorCountInARowPropertyChanged));
		private static void MaxColorCountInARowPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((d as ColorPicker)).MaxColorCountInARowPropertyChanged();
		}
		private void MaxColorCountInARowPropertyChanged()
		{
			SetColorItemSize();
		}
		public int MaxColorCountInARow
		{
			get { return (int)GetValue(MaxColorCountInARowProperty); }
			set { SetValue(MaxColorCountInARowProperty, value); }
		}

		/// <summary>
		/// Matched to list items by ColorName rather than by reference, so an item made elsewhere,
		/// such as by the converter, still selects the matching swatch.
		/// </summary>
		public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
			nameof(SelectedColor),
			typeof(ColorPickerItemModel),
			typeof(ColorPicker),
			new PropertyMetadata(null, SelectedColorPropertyChanged));
		private static void SelectedColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((d as ColorPicker)).SelectedColorPropertyChanged();
		}
		private void SelectedColorPropertyChanged()
		{
			UpdateSelectedColor(SelectedColor);
		}
		public ColorPickerItemModel SelectedColor
		{
			get { return (ColorPickerItemModel)GetValue(SelectedColorProperty); }
			set { SetValue(SelectedColorProperty, value); }
		}

		/// <summary>
		/// The one set of item instances whose IsSelected flags record the selection. Expanded and
		/// collapsed views are reordered sequences of these same objects, so a flag set here shows
		/// in every mode.
		/// </summary>
		private ReadOnlyCollection<ColorPickerItemModel> _colorPickerList = ColorBrushToPicklistValue
				.Select(kvp => new ColorPickerItemModel(kvp.Key, kvp.Value))
				.ToList()
				.AsReadOnly();
		#endregion

		#region Controls
		Button CollapseButton;
		Button ExpandButton;
        Border CollapseButtonBorder;
        Border ExpandButtonBorder;
        ListView ListView;
		ItemsWrapGrid ItemsWrapGrid;
		RelativePanel ContainerPanel;

		#endregion

		#region Constants
		// Orange, DarkRed, Yellow, Green, Blue, Purple, DarkSteel, DarkMaroon, DarkOrange, DarkPeach, 
		// Teal, DarkBlue, DarkPurple, DarkGrey, Red, Maroon, Peach, DarkGreen, DarkTeal, DarkYellow, 
		// Black, Steel, Grey, Olive, DarkOlive
		private const string ORANGE = "ColorPicker_Orange"; 
		private const string DARK_RED = "ColorPicker_DarkRed";
		private const string YELLOW = "ColorPicker_Yellow";
		private const string GREEN = "ColorPicker_Green";
		private const string BLUE = "ColorPicker_Blue";
		private const string PURPLE = "ColorPicker_Purple";
		private const string DARK_STEEL = "ColorPicker_DarkSteel";
		private const string DARK_MAROON = "ColorPicker_DarkMaroon";
		private const string DARK_ORANGE = "ColorPicker_DarkOrange";
		private const string DARK_PEACH = "ColorPicker_DarkPeach";
		private const string TEAL = "ColorPicker_Teal";
		private const string DARK_BLUE = "ColorPicker_DarkBlue";
		private const string DARK_PURPLE = "ColorPicker_DarkPurple";
		private const string DARK_GREY = "ColorPicker_DarkGrey";
		private const string RED = "ColorPicker_Red";
		private const string MAROON = "ColorPicker_Maroon";
		private const string PEACH = "ColorPicker_Peach";
		private const string DARK_GREEN = "ColorPicker_DarkGreen";
		private const string DARK_TEAL = "ColorPicker_DarkTeal";
		private const string DARK_YELLOW = "ColorPicker_DarkYellow";
		private const string BLACK = "ColorPicker_Black";
		private const string STEEL = "ColorPicker_Steel";
		private const string GREY = "ColorPicker_Grey";
		private const string OLIVE = "ColorPicker_Olive";
		private const string DARK_OLIVE = "ColorPicker_DarkOlive";
		private const string LIST_VIEW_TEMPLATE_PART_NAME = "PART_ListView";
		private const string EXPAND_BUTTON_TEMPLATE_PART_NAME = "PART_ExpandButton";
		private const string COLLAPSE_BUTTON_TEMPLATE_PART_NAME = "PART_CollapseButton";
		private const string WRAP_GRID_TEMPLATE_PART_NAME = "PART_WrapGrid";
		private const string RELATIVE_PANEL_TEMPLATE_PART_NAME = "PART_Container";
		private const string EXPAND_BUTTON_BORDER = "PART_ExpandButtonBorder";
        private const string COLLAPSE_BUTTON_BORDER = "PART_CollapseButtonBorder";
        #endregion

        #region FieldsI
        /// <summary>
        /// Set after the first pass that finds a nonzero panel size, so item and button sizes are
        /// computed only once per control instance.
        /// </summary>
        private bool _isColorItemSizeSet = false;
		#endregion

		public ColorPicker()
		{
			this.DefaultStyleKey = typeof(ColorPicker);
			// Sizing needs the panel's measured size, so it is attempted on Loaded and skipped
			// while that size is still zero.
			this.Loaded += OnLoaded;
			this.Unloaded += ColorPicker_Unloaded;
		}

		/// <summary>
		/// Pairs with OnLoaded, so the handler is removed on each unload and added again on each
		/// load, leaving one subscription while loaded.
		/// </summary>
		private void ColorPicker_Unloaded(object sender, RoutedEventArgs e)
		{
			if (ListView != null)
			{
				ListView.SelectionChanged -= ListView_SelectionChanged;
			}
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
            if (ListView != null)
            {
                ListView.SelectionChanged += ListView_SelectionChanged;
            }
            LoadExpander();
			SetColorItemSize();
		}

		protected override void OnApplyTemplate()
		{
			// Parts are fetched before the base call. Each application of a template stores the
			// parts it finds and adds a Click handler to each button found.
			AttachToVisualTree();
			base.OnApplyTemplate();
		}

		/// <summary>
		/// Clears the old flag first so at most one item is flagged, then flags the item whose
		/// ColorName matches. A null argument leaves nothing selected and does not touch the
		/// ListView. Setting ListView.SelectedItem raises SelectionChanged when the item differs,
		/// which writes the list's own instance back into SelectedColor and runs this method once
		/// more for the same name.
		/// </summary>
		private void UpdateSelectedColor(ColorPickerItemModel selectedColor)
		{
			var previousSelection = _colorPickerList.FirstOrDefault(c => c.IsSelected);
			if (previousSelection != null)
			{
				previousSelection.IsSelected = false;
			}

			if (selectedColor == null)
			{
				return;
			}

			var updatedSelection = _colorPickerList.FirstOrDefault(c => c.ColorName == selectedColor.ColorName);
			if (updatedSelection != null)
			{
				updatedSelection.IsSelected = true;
			}
			;
			// Reads the flag back rather than using updatedSelection, so an unmatched name leaves
			// SelectedItem null.
			if (ListView != null && ListView.ItemsSource != null)
			{
				var item = _colorPickerList.FirstOrDefault(c => c.IsSelected);
				ListView.SelectedItem = item;
			}
		}

		#region Control Methods

		private void AttachToVisualTree()
		{
			AttachContainerPanel();
			AttachListView();
			AttachCollapseButton();
			AttachExpandButton();

		}

		private void AttachContainerPanel()
		{
			var containerPanel = GetTemplateChild(RELATIVE_PANEL_TEMPLATE_PART_NAME) as RelativePanel;
			if (containerPanel != null)
			{
				ContainerPanel = containerPanel;
			}
		}

		private void AttachListView()
		{
			var listView = GetTemplateChild(LIST_VIEW_TEMPLATE_PART_NAME) as ListView;

			if (listView != null)
			{
				ListView = listView;
				listView.ItemsSource = _colorPickerList;
			}
		}


		/// <summary>
		/// Only added items are read, so a deselection with no new pick keeps SelectedColor
		/// unchanged.
		/// </summary>
		private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var selectedColorItem = e.AddedItems.FirstOrDefault() as ColorPickerItemModel;
			if (selectedColorItem != null)
			{
				SelectedColor = selectedColorItem;
			}
		}

		private void AttachCollapseButton()
		{
            var collapseButtonBorder = GetTemplateChild(COLLAPSE_BUTTON_BORDER) as Border;
            if (collapseButtonBorder != null)
            {
                CollapseButtonBorder = collapseButtonBorder;
            }

            var collapseButton = GetTemplateChild(COLLAPSE_BUTTON_TEMPLATE_PART_NAME) as Button;
            if (collapseButton != null)
            {
                CollapseButton = collapseButton;
                CollapseButton.Click += CollapseButton_Click;
            }
		}

		private void CollapseButton_Click(object sender, RoutedEventArgs e)
		{
			LoadCollapsedMode();
		}

		private void AttachExpandButton()
		{
            var expandButtonBorder = GetTemplateChild(EXPAND_BUTTON_BORDER) as Border;
            if (expandButtonBorder != null)
            {
                ExpandButtonBorder = expandButtonBorder;
            }
            var expandButton = GetTemplateChild(EXPAND_BUTTON_TEMPLATE_PART_NAME) as Button;

			if (expandButton != null)
			{
				ExpandButton = expandButton;
				ExpandButton.Click += ExpandButton_Click;
			}

		}


		private void ExpandButton_Click(object sender, RoutedEventArgs e)
		{
			LoadExpandedMode();
		}
    

		/// <summary>
		/// OrderByDescending on a bool puts the flagged item first and, being a stable sort, keeps
		/// the others in map order. The result is materialized, so the ListView gets a fixed list
		/// of the same item instances.
		/// </summary>
		private void LoadExpandedMode()
		{
			ExpandButtonBorder.Visibility = Visibility.Collapsed;
			CollapseButtonBorder.Visibility = Visibility.Visible;

			var sorted = _colorPickerList
				.OrderByDescending(t => t.IsSelected)
				.ToList();

			var selectedColor = sorted.FirstOrDefault(t => t.IsSelected);

			ListView.ItemsSource = sorted;
			if (selectedColor != null)
			{
				_colorPickerList.FirstOrDefault(t => t.ColorName == selectedColor.ColorName).IsSelected = true;
			}

			RefreshSelectedColor();
		}

		private void LoadCollapsedMode()
		{
			CollapseButtonBorder.Visibility = Visibility.Collapsed;
			ExpandButtonBorder.Visibility = Visibility.Visible;

			// Take keeps MaxColorCountInARow items with the selected one first. For example, with
			// Teal selected and the default of 5, the row is Teal, Orange, DarkRed, Yellow, Green.
			// The query stays lazy, so it is evaluated again each time it is enumerated.
			var collapsedItems = _colorPickerList
				.OrderByDescending(t => t.IsSelected)
				.Take(MaxColorCountInARow);

			var selectedColor = collapsedItems.FirstOrDefault(t => t.IsSelected);

			ListView.ItemsSource = collapsedItems;
			if (selectedColor != null)
			{
				_colorPickerList.FirstOrDefault(t => t.ColorName == selectedColor.ColorName).IsSelected = true;
			}

			RefreshSelectedColor();
		}
        /// <summary>
        /// Copies the flagged item into SelectedColor; when no item is flagged, the property keeps
        /// its current value.
        /// </summary>
        private void RefreshSelectedColor()
        {

			var selectedColor = _colorPickerList.FirstOrDefault(c => c.IsSelected);
			if (selectedColor != null)
			{
				SelectedColor = selectedColor;
			}
		}

        /// <summary>
        /// Does nothing until both border parts exist. OnLoaded calls it after the template has
        /// been applied, so an IsExpanderVisible value set earlier is picked up there.
        /// </summary>
        private void LoadExpander()
        {
            if (CollapseButtonBorder == null || ExpandButtonBorder == null)
            {
                return;
            }
            if (IsExpanderVisible)
            {
                LoadCollapsedMode();
            }
            else
            {
                CollapseButtonBorder.Visibility = Visibility.Collapsed;
                ExpandButtonBorder.Visibility = Visibility.Collapsed;
                if (ListView != null)
                {
                    ListView.ItemsSource = _colorPickerList;
                }
            }
        }
        /// <summary>
        /// Sizes swatches from the container. With a 250 by 250 panel and 5 per row, the 25 items
        /// give 5 rows, so each item and both button borders become 50 by 50. MinHeight fills the
        /// panel only when the expander is hidden, since collapsed mode shows a single row.
        /// </summary>
        private void SetColorItemSize()
        {

			if (ContainerPanel == null || ContainerPanel.ActualWidth == 0 || ContainerPanel.ActualHeight == 0 || _isColorItemSizeSet)
			{
				return;
			}
			ListView.MinWidth = ContainerPanel.ActualWidth;
			if (!IsExpanderVisible)
			{
				ListView.MinHeight = ContainerPanel.ActualHeight;
			}

			double width = 0;
			double height = 0;
			width = ContainerPanel.ActualWidth / MaxColorCountInARow;
			// Integer division, so an item count that is not a multiple of MaxColorCountInARow
			// rounds the row count down.
			var colorRowCount = _colorPickerList.Count() / MaxColorCountInARow;
			height = ContainerPanel.ActualHeight / colorRowCount;

			// The wrap grid sits inside the ListView's items panel, so it is found by searching
			// the ListView's children by name rather than through GetTemplateChild.
			ItemsWrapGrid = Utility.ViewUtils.FindChildControl<ItemsWrapGrid>(ListView, WRAP_GRID_TEMPLATE_PART_NAME);
			if (ItemsWrapGrid != null)
			{
				ItemsWrapGrid.MaximumRowsOrColumns = MaxColorCountInARow;
				ItemsWrapGrid.ItemWidth = width;
				ItemsWrapGrid.ItemHeight = height;
			}
			if (ExpandButtonBorder != null)
			{
				ExpandButtonBorder.Width = width;
				ExpandButtonBorder.Height = height;
			}
			if (CollapseButtonBorder != null)
			{
				CollapseButtonBorder.Width = width;
				CollapseButtonBorder.Height = height;
			}


			_isColorItemSizeSet = true;
		}

		#endregion
	}

	/// <summary>
	/// Gives a selected item SelectedItemDataTemplate and any other item ItemDataTemplate, and
	/// reapplies itself when that item's IsSelected changes.
	/// </summary>
	public class ColorPickerDataTemplateSelector : DataTemplateSelector
	{
		public DataTemplate ItemDataTemplate { get; set; }

		public DataTemplate SelectedItemDataTemplate { get; set; }

		protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
		{
			var colorSwatchModel = item as ColorPickerItemModel;
			if (item == null)
			{
				return ItemDataTemplate;
			}

			// One-shot handler: on the first IsSelected change it unsubscribes, then resets the
			// container's ContentTemplateSelector to null and back. That makes the item choose a
			// template again, which runs this method and subscribes afresh.
			global::System.ComponentModel.PropertyChangedEventHandler isSelectedChanged = null;
			isSelectedChanged = (object o, global::System.ComponentModel.PropertyChangedEventArgs args) => {
				if (args.PropertyName == nameof(ColorPickerItemModel.IsSelected))
				{
					colorSwatchModel.PropertyChanged -= isSelectedChanged;
					ListViewItem listViewItem = (ListViewItem) container;
					listViewItem.ContentTemplateSelector = null;
					listViewItem.ContentTemplateSelector = this;
				}
				return;
			};

			colorSwatchModel.PropertyChanged += isSelectedChanged;

			if (colorSwatchModel == null)
			{
				return ItemDataTemplate;
			}

			if (colorSwatchModel.IsSelected)
			{
				return SelectedItemDataTemplate;
			}

			return ItemDataTemplate;
		}
	}
}
