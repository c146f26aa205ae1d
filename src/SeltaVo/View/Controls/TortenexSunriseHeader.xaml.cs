/*
 * A sortable, selectable header control: dependency properties carry the header text, subheader,
 * select checkbox, sort arrows, command and padding, and the change callbacks push values straight
 * into the named XAML elements btnHeader, headerGrid, header, subheader, imgUp and imgDown.
 * Tapping the header button runs the HeaderClick delegate if one is set, and otherwise runs
 * HeaderCommand with HeaderCommandParameter. Taps on the checkbox are marked handled so they do
 * not also count as header taps. The HeaderTextblockLoaded delegate is hooked to the header text
 * block while the control is loading and unhooked on unload.
 */
namespace SeltaVo.View.Controls;

using System;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;

public sealed partial class TortenexSunriseHeader : UserControl
{
	public static readonly DependencyProperty ShowSelectCheckBoxProperty = DependencyProperty.Register(
		nameof(ShowSelectCheckBox),
		typeof(bool),
		typeof(TortenexSunriseHeader),
		new PropertyMetadata(false));

	/// <summary>
	/// Nullable so the checkbox can show a third, indeterminate state; the default is false, not
	/// null.
	/// </summary>
	public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
		nameof(IsSelected),
		typeof(bool?),
		typeof(TortenexSunriseHeader),
		new PropertyMetadata(false, OnIsSelectedChanged));

	/// <summary>
	/// Change callbacks run only when the value actually changes, so with the default Left the
	/// named elements keep their XAML settings until another alignment is assigned.
	/// </summary>
	public static readonly DependencyProperty HeaderHorizontalContentAlignmentProperty = DependencyProperty.Register(
		nameof(HeaderHorizontalContentAlignment),
		typeof(HorizontalAlignment),
		typeof(TortenexSunriseHeader),
		new PropertyMetadata(HorizontalAlignment.Left, (d, _) => ((TortenexSunriseHeader)d).UpdateOnHeaderHorizontalContentAlignment()));

	public static readonly DependencyProperty ShowHeaderProperty = DependencyProperty.Register(
		nameof(ShowHeader),
		typeof(bool),
		typeof(TortenexSunriseHeader),
		new PropertyMetadata(true));

	public static readonly DependencyProperty SubHeaderProperty = DependencyProperty.Register(
		nameof(SubHeader),
		typeof(string),
		typeof(TortenexSunriseHeader),
		new PropertyMetadata(string.Empty));

	public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
		nameof(Header),
		typeof(string),
		typeof(TortenexSunriseHeader),
		new PropertyMetadata(string.Empty));

	public static readonly DependencyProperty ShowSortUpProperty = DependencyProperty.Register(
		nameof(ShowSortUp),
		typeof(bool),
		typeof(TortenexSunriseHeader),
		new PropertyMetadata(false, (d, _) => ((TortenexSunriseHeader)d).UpdateOnShowSortUp()));

	public static readonly DependencyProperty ShowSortDownProperty = DependencyProperty.Register(
		nameof(ShowSortDown),
		typeof(bool),
		typeof(TortenexSunriseHeader),
		new PropertyMetadata(false, (d, _) => ((TortenexSunriseHeader)d).UpdateOnShowSortDown()));

	public static readonly DependencyProperty HeaderCommandProperty = DependencyProperty.Register(
		nameof(HeaderCommand),
		typeof(RelayCommand<object>),
		typeof(TortenexSunriseHeader),
		new PropertyMetadata(null));

	public static readonly DependencyProperty HeaderCommandParameterProperty = DependencyProperty.Register(
		nameof(HeaderCommandParameter),
		typeof(object),
		typeof(TortenexSunriseHeader),
		new PropertyMetadata(null));

	public static readonly DependencyProperty HeaderPaddingProperty = DependencyProperty.Register(
		nameof(HeaderPadding),
		typeof(Thickness),
		typeof(TortenexSunriseHeader),
		new PropertyMetadata(new Thickness(16d, 0d, 16d, 0d)));

	public static readonly DependencyProperty HeaderNameProperty = DependencyProperty.Register(
		nameof(HeaderName),
		typeof(string),
		typeof(TortenexSunriseHeader),
		new PropertyMetadata(string.Empty));

	/// <summary>
	/// Plain backing field rather than a dependency property, so Wrap cannot be bound or styled.
	/// </summary>
	private bool _wrap;

	public TortenexSunriseHeader()
	{
		InitializeComponent();
	}

	public bool ShowSelectCheckBox
	{
		get => (bool)this.GetValue(ShowSelectCheckBoxProperty);
		set => this.SetValue(ShowSelectCheckBoxProperty, value);
	}

	/// <summary>
	/// Raised on every change of IsSelected, including changes to null; handlers get no value and
	/// must read IsSelected themselves.
	/// </summary>
	public event EventHandler? IsSelectedChanged;

	public bool? IsSelected
	{
		get => (bool?)this.GetValue(IsSelectedProperty);
		set => this.SetValue(IsSelectedProperty, value);
	}

	private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		if (d is TortenexSunriseHeader control)
		{
			control.IsSelectedChanged?.Invoke(control, EventArgs.Empty);
		}
	}

	public HorizontalAlignment HeaderHorizontalContentAlignment
	{
		get => (HorizontalAlignment)this.GetValue(HeaderHorizontalContentAlignmentProperty);
		set => this.SetValue(HeaderHorizontalContentAlignmentProperty, value);
	}

	private void UpdateOnHeaderHorizontalContentAlignment()
	{
		// The chained assignment gives the button content and the header grid the same alignment.
		this.btnHeader.HorizontalContentAlignment = this.headerGrid.HorizontalAlignment = this.HeaderHorizontalContentAlignment;

		// Only Left and Right set the text alignment; Center or Stretch leave header and subheader
		// with whatever TextAlignment they had before.
		if (this.HeaderHorizontalContentAlignment == HorizontalAlignment.Left)
		{
			this.header.TextAlignment = this.subheader.TextAlignment = TextAlignment.Left;
		}
		else if (this.HeaderHorizontalContentAlignment == HorizontalAlignment.Right)
		{
			this.header.TextAlignment = this.subheader.TextAlignment = TextAlignment.Right;
		}
	}

	public bool ShowHeader
	{
		get => (bool)this.GetValue(ShowHeaderProperty);
		set => this.SetValue(ShowHeaderProperty, value);
	}

	public string SubHeader
	{
		get => (string)this.GetValue(SubHeaderProperty);
		set => this.SetValue(SubHeaderProperty, value);
	}

	public string Header
	{
		get => (string)this.GetValue(HeaderProperty);
		set => this.SetValue(HeaderProperty, value);
	}

	public bool ShowSortUp
	{
		get => (bool)this.GetValue(ShowSortUpProperty);
		set => this.SetValue(ShowSortUpProperty, value);
	}

	private void UpdateOnShowSortUp()
	{
		// Only the up arrow's own visibility depends on ShowSortUp, but the margin below is
		// computed from both sort flags.
		this.imgUp.Visibility = this.ShowSortUp ? Visibility.Visible : Visibility.Collapsed;
		// The 28 right margin leaves room for the arrow icons. With Right alignment it drops to 0
		// once neither arrow shows, so the text sits flush right; with any other alignment it
		// stays 28. For example, Right with ShowSortUp true gives 28, and Right with both flags
		// false gives 0. The margin is not recomputed when only the alignment changes.
		if (this.HeaderHorizontalContentAlignment == HorizontalAlignment.Right)
		{
			if (this.ShowSortUp || this.ShowSortDown)
			{
				this.header.Margin = new Thickness(0, 0, 28, 0);
			}
			else
			{
				this.header.Margin = new Thickness(0, 0, 0, 0);
			}
		}
		else
		{
			this.header.Margin = new Thickness(0, 0, 28, 0);
		}
	}

	public bool ShowSortDown
	{
		get => (bool)this.GetValue(ShowSortDownProperty);
		set => this.SetValue(ShowSortDownProperty, value);
	}

	private void UpdateOnShowSortDown()
	{
		// Shares the margin rule with UpdateOnShowSortUp, so whichever sort flag changes last sets
		// the margin from both flags together.
		this.imgDown.Visibility = this.ShowSortDown ? Visibility.Visible : Visibility.Collapsed;
		if (this.HeaderHorizontalContentAlignment == HorizontalAlignment.Right)
		{
			if (this.ShowSortUp || this.ShowSortDown)
			{
				this.header.Margin = new Thickness(0, 0, 28, 0);
			}
			else
			{
				this.header.Margin = new Thickness(0, 0, 0, 0);
			}
		}
		else
		{
			this.header.Margin = new Thickness(0, 0, 28, 0);
		}
	}

	public RelayCommand<object> HeaderCommand
	{
		get => (RelayCommand<object>)this.GetValue(HeaderCommandProperty);
		set => this.SetValue(HeaderCommandProperty, value);
	}

	public object HeaderCommandParameter
	{
		get => this.GetValue(HeaderCommandParameterProperty);
		set => this.SetValue(HeaderCommandParameterProperty, value);
	}

	public Thickness HeaderPadding
	{
		get => (Thickness)this.GetValue(HeaderPaddingProperty);
		set => this.SetValue(HeaderPaddingProperty, value);
	}

	/// <summary>
	/// Exposes the inner text block so callers can reach it directly, for example to measure it or
	/// set a style on it.
	/// </summary>
	public TextBlock HeaderTextBlock => this.header;

	public bool Wrap
	{
		get => this._wrap;
		set
		{
			// The style is reapplied on every set, even when the value has not changed.
			this._wrap = value;

			if (this._wrap)
			{
				// Both styles come from this control's own Resources; the cast yields null if the
				// entry is not a Style.
				this.header.Style = this.Resources["SunriseHeaderWrapStyle"] as Style;
			}
			else
			{
				this.header.Style = this.Resources["SunriseHeaderNoWrapStyle"] as Style;
			}
		}
	}

	/// <summary>
	/// Not a dependency property: it reads and writes mainGrid's margin directly, so it cannot be
	/// bound.
	/// </summary>
	public Thickness HeaderMargin
	{
		get => this.mainGrid.Margin;
		set => this.mainGrid.Margin = value;
	}

	/// <summary>
	/// A single delegate, not an event. When it is set it takes precedence over HeaderCommand.
	/// </summary>
	public RoutedEventHandler HeaderClick { get; set; }

	public RoutedEventHandler HeaderTextblockLoaded { get; set; }

	public string HeaderName
	{
		get => (string)this.GetValue(HeaderNameProperty);
		set => this.SetValue(HeaderNameProperty, value);
	}

	/// <summary>
	/// Pairs with the Loading handler, so a control that is unloaded and loaded again does not
	/// attach the delegate twice.
	/// </summary>
	private void sunriseHeader_Unloaded(object sender, RoutedEventArgs e)
	{
		if (this.HeaderTextblockLoaded != null)
		{
			this.header.Loaded -= this.HeaderTextblockLoaded;
		}
	}

	private void sunriseHeader_Loading(FrameworkElement sender, object args)
	{
		if (this.HeaderTextblockLoaded != null)
		{
			this.header.Loaded += this.HeaderTextblockLoaded;
		}
	}

	/// <summary>
	/// HeaderClick wins outright; the command runs only when no click delegate is set and
	/// CanExecute accepts the same parameter that Execute will receive.
	/// </summary>
	private void BtnHeader_Tapped(object sender, TappedRoutedEventArgs e)
	{
		if (this.HeaderClick != null)
		{
			this.HeaderClick(sender, e);
		}
		else if (this.HeaderCommand != null && this.HeaderCommand.CanExecute(this.HeaderCommandParameter))
		{
			this.HeaderCommand.Execute(this.HeaderCommandParameter);
		}
	}

	private void SelectionCheckBox_Tapped(object sender, TappedRoutedEventArgs e)
	{
		// Prevent the tap event from bubbling to the button when checkbox is clicked
		e.Handled = true;
	}
}
