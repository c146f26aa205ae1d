/*
 * A dropdown picker: pressing the toggle button opens a flyout whose ListView is fed from
 * ItemsSource. Items whose property named by IsHeaderMemberPath is true act as group headers: they
 * get their own template, take no hits or focus, and are bounced back if selected. Picking a
 * regular item sets SelectedItem, hides the flyout and raises SelectionChanged, and each
 * SelectedItem change refreshes the button text. The converter and the template selector call back
 * into the control's reflection helpers. The _isProgrammaticSelection flag marks list selections
 * made from code so they are not taken as user picks.
 */
using System;
using System.Reflection;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;

namespace SeltaVo.View.Controls.SchedulerSidebar;

public class ValuePickerWithGroupsSelectionChangedEventArgs(object? oldItem, object? newItem) : EventArgs
{
	public object? OldItem { get; } = oldItem;
	public object? NewItem { get; } = newItem;
}

public sealed partial class ValuePickerWithGroupsUserControl : UserControl
{
	public static readonly DependencyProperty ItemsSourceProperty =
		DependencyProperty.Register(nameof(ItemsSource), typeof(object), typeof(ValuePickerWithGroupsUserControl),
			new PropertyMetadata(null, OnItemsSourceChanged));

	public object? ItemsSource
	{
		get => GetValue(ItemsSourceProperty);
		set => SetValue(ItemsSourceProperty, value);
	}

	public static readonly DependencyProperty DisplayMemberPathProperty =
		DependencyProperty.Register(nameof(DisplayMemberPath), typeof(string), typeof(ValuePickerWithGroupsUserControl),
			new PropertyMetadata(null));

	public string DisplayMemberPath
	{
		get => (string)GetValue(DisplayMemberPathProperty);
		set => SetValue(DisplayMemberPathProperty, value);
	}

	public static readonly DependencyProperty SelectedTextPathProperty =
		DependencyProperty.Register(nameof(SelectedTextPath), typeof(string), typeof(ValuePickerWithGroupsUserControl),
			new PropertyMetadata(null));

	public string SelectedTextPath
	{
		get => (string)GetValue(SelectedTextPathProperty);
		set => SetValue(SelectedTextPathProperty, value);
	}

	/// <summary>
	/// Items need a public property with this name that returns the boolean true to count as
	/// headers; if the property is missing or holds any other value, the item is a normal item.
	/// </summary>
	public static readonly DependencyProperty IsHeaderMemberPathProperty =
		DependencyProperty.Register(nameof(IsHeaderMemberPath), typeof(string), typeof(ValuePickerWithGroupsUserControl),
			new PropertyMetadata("IsHeader"));

	public string IsHeaderMemberPath
	{
		get => (string)GetValue(IsHeaderMemberPathProperty);
		set => SetValue(IsHeaderMemberPathProperty, value);
	}

	public static readonly DependencyProperty SelectedItemProperty =
		DependencyProperty.Register(nameof(SelectedItem), typeof(object), typeof(ValuePickerWithGroupsUserControl),
			new PropertyMetadata(null, OnSelectedItemChanged));

	public object? SelectedItem
	{
		get => GetValue(SelectedItemProperty);
		set => SetValue(SelectedItemProperty, value);
	}

	public static readonly DependencyProperty PlaceholderTextProperty =
		DependencyProperty.Register(nameof(PlaceholderText), typeof(string), typeof(ValuePickerWithGroupsUserControl),
			new PropertyMetadata(string.Empty, OnPlaceholderTextChanged));

	public string PlaceholderText
	{
		get => (string)GetValue(PlaceholderTextProperty);
		set => SetValue(PlaceholderTextProperty, value);
	}

	public event EventHandler<ValuePickerWithGroupsSelectionChangedEventArgs>? SelectionChanged;
	public event EventHandler? DropDownOpened;
	public event EventHandler? DropDownClosed;

	/// <summary>
	/// Set only around code-driven writes to PART_ListView.SelectedItem, so it covers only
	/// selection handlers that run during that assignment.
	/// </summary>
	private bool _isProgrammaticSelection;

	public ValuePickerWithGroupsUserControl()
	{
		InitializeComponent();
		// Passing true for handledEventsToo lets this handler run even after the ToggleButton has
		// marked the press handled; the handler then marks it handled itself.
		PART_ToggleButton.AddHandler(UIElement.PointerPressedEvent, new PointerEventHandler(OnToggleButtonPointerPressed), true);
		// The converter is a XAML resource, so it gets its owner here; without that link it
		// returns empty text for every item.
		if (PART_ListView.Resources["DisplayTextConverter"] is DisplayTextConverter converter)
		{
			converter.Owner = this;
		}
		PART_ListView.ItemTemplateSelector = new HeaderAwareTemplateSelector(this)
		{
			HeaderTemplate = (DataTemplate)PART_ListView.Resources["HeaderItemTemplate"],
			ItemTemplate = (DataTemplate)PART_ListView.Resources["NormalItemTemplate"],
		};
		// SelectedItem is still null here, so the button starts out showing PlaceholderText, which
		// is empty by default.
		UpdateButtonDisplay();
	}

	private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		((ValuePickerWithGroupsUserControl)d).PART_ListView.ItemsSource = e.NewValue;
	}

	private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		((ValuePickerWithGroupsUserControl)d).UpdateButtonDisplay();
	}

	private static void OnPlaceholderTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		((ValuePickerWithGroupsUserControl)d).UpdateButtonDisplay();
	}

	private void OnToggleButtonPointerPressed(object sender, PointerRoutedEventArgs e)
	{
		if (!PART_Flyout.IsOpen)
		{
			// The tooltip is closed first so it does not stay over the opening flyout; a press
			// while the flyout is open only marks the event handled.
			if (ToolTipService.GetToolTip(PART_ToggleButton) is ToolTip toolTip)
			{
				toolTip.IsOpen = false;
			}
			PART_Flyout.XamlRoot = XamlRoot;
			PART_Flyout.ShowAt(PART_ToggleButton);
		}
		e.Handled = true;
	}

	private void OnFlyoutOpened(object? sender, object e)
	{
		if (PART_Flyout.Content is FrameworkElement content)
		{
			// The list is made at least as wide as the button.
			content.MinWidth = PART_ToggleButton.ActualWidth;
		}

		// The list selection is synced on a later dispatch rather than inside this handler, with
		// the flag set so the sync is not reported as a pick.
		DispatcherQueue.TryEnqueue(() =>
		{
			_isProgrammaticSelection = true;
			PART_ListView.SelectedItem = SelectedItem;
			_isProgrammaticSelection = false;
		});
		DropDownOpened?.Invoke(this, EventArgs.Empty);
	}

	private void OnFlyoutClosed(object? sender, object e)
	{
		DropDownClosed?.Invoke(this, EventArgs.Empty);
	}

	private void OnContainerContentChanging(ListViewBase sender, ContainerContentChangingEventArgs args)
	{
		if (args.Item is null || args.ItemContainer is not ListViewItem lvi)
		{
			return;
		}
		bool isHeader = IsHeaderItem(args.Item);
		// Both properties are set in each direction because containers are reused, so a container
		// that held a header must be made interactive again.
		lvi.IsHitTestVisible = !isHeader;
		lvi.IsTabStop = !isHeader;
	}

	private void OnListViewSelectionChanged(object? sender, SelectionChangedEventArgs e)
	{
		if (_isProgrammaticSelection)
		{
			return;
		}

		var newItem = PART_ListView.SelectedItem;
		// A cleared list selection leaves SelectedItem unchanged.
		if (newItem is null)
		{
			return;
		}

		if (IsHeaderItem(newItem))
		{
			// A header that became selected, for example through the keyboard, is replaced by the
			// current SelectedItem without raising any event.
			_isProgrammaticSelection = true;
			PART_ListView.SelectedItem = SelectedItem;
			_isProgrammaticSelection = false;
			return;
		}

		var oldItem = SelectedItem;
		// Picking the item that is already selected only closes the flyout and raises no
		// SelectionChanged.
		if (Equals(oldItem, newItem))
		{
			PART_Flyout.Hide();
			return;
		}

		// Setting SelectedItem runs OnSelectedItemChanged, so the button text is updated before
		// listeners hear of the change.
		SelectedItem = newItem;
		PART_Flyout.Hide();
		SelectionChanged?.Invoke(this, new ValuePickerWithGroupsSelectionChangedEventArgs(oldItem, newItem));
	}

	private void UpdateButtonDisplay()
	{
		if (SelectedItem is null)
		{
			PART_SelectionText.Text = PlaceholderText;
			PART_SelectionText.Foreground = (Microsoft.UI.Xaml.Media.Brush)Application.Current.Resources["TextFillColorTertiaryBrush"];
			ToolTipService.SetToolTip(PART_ToggleButton, null);
		}
		else
		{
			// SelectedTextPath takes priority. For example, if SelectedTextPath is empty and
			// DisplayMemberPath is "Name", the button shows the item's Name property.
			var path = string.IsNullOrEmpty(SelectedTextPath) ? DisplayMemberPath : SelectedTextPath;
			PART_SelectionText.Text = GetDisplayText(SelectedItem, path);
			PART_SelectionText.Foreground = (Microsoft.UI.Xaml.Media.Brush)Application.Current.Resources["TextFillColorPrimaryBrush"];
			// The tooltip is cleared now and set again on a later dispatch, so IsTextTrimmed is
			// read after the text change has been processed; the full text appears as a tooltip
			// only when it is trimmed.
			ToolTipService.SetToolTip(PART_ToggleButton, null);
			DispatcherQueue.TryEnqueue(() =>
				ToolTipService.SetToolTip(PART_ToggleButton, PART_SelectionText.IsTextTrimmed ? PART_SelectionText.Text : null));
		}
	}

	internal bool IsHeaderItem(object item)
	{
		// Public properties are looked up by name through reflection; callers pass non-null items,
		// because GetType on null would throw.
		var value = item.GetType().GetProperty(IsHeaderMemberPath)?.GetValue(item);
		return value is true;
	}

	internal string GetDisplayText(object item, string path)
	{
		if (!string.IsNullOrEmpty(path))
		{
			var prop = item.GetType().GetProperty(path);
			if (prop != null)
			{
				// A property whose value is null yields an empty string. A path that names no
				// property falls through to the item's ToString.
				return prop.GetValue(item)?.ToString() ?? string.Empty;
			}
		}
		return item.ToString() ?? string.Empty;
	}
}

public sealed class DisplayTextConverter : IValueConverter
{
	public ValuePickerWithGroupsUserControl? Owner { get; set; }

	public object Convert(object value, Type targetType, object parameter, string language)
	{
		if (value is null || Owner is null)
		{
			return string.Empty;
		}
		var text = Owner.GetDisplayText(value, Owner.DisplayMemberPath);
		// The converter parameter "upper" gives the text in invariant uppercase, for example
		// "Morning" becomes "MORNING"; any other parameter leaves the text unchanged.
		return parameter is string str && str == "upper" ? text.ToUpperInvariant() : text;
	}

	public object ConvertBack(object value, Type targetType, object parameter, string language)
	{
		// Display text binds one way only.
		throw new NotSupportedException();
	}
}

public sealed class HeaderAwareTemplateSelector(ValuePickerWithGroupsUserControl owner) : DataTemplateSelector
{
	private readonly ValuePickerWithGroupsUserControl _owner = owner;

	public DataTemplate HeaderTemplate { get; set; } = null!;
	public DataTemplate ItemTemplate { get; set; } = null!;

	protected override DataTemplate SelectTemplateCore(object item)
	{
		// Null items and non-header items get ItemTemplate.
		if (item is null || !_owner.IsHeaderItem(item))
		{
			return ItemTemplate;
		}
		return HeaderTemplate;
	}

	protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
	{
		return SelectTemplateCore(item);
	}
}
