/*
 * A table cell control for account profiling that shows or edits one value in one of five modes:
 * read-only text, popup, text box, check box or picklist combo box. Mode decides which of the
 * Uses* flags is true, and a change of Mode raises PropertyChanged for all four flags. On Loaded,
 * BuildControl starts editing for the current mode. Each editor writes Value and DisplayValue
 * back, and finishing an edit raises EditingCompleted: the text box losing focus, the drop-down
 * closing or the shared popup flyout closing. Popup mode hosts a number keypad or a date picker
 * inside that one flyout.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Settings;
using SeltaVo.View.Controls;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.AccountProfiling;

namespace SeltaVo.View.AccountProfiling;

public sealed partial class ProfilingCellControl : UserControl, INotifyPropertyChanged
{
    /// <summary>
    /// One flyout is reused for every popup edit. Its Closed handler, wired in the constructor,
    /// raises EditingCompleted, so hiding it from a Done or save handler ends the edit.
    /// </summary>
    private readonly Flyout _editFlyout = new Flyout();
    /// <summary>
    /// Set around the programmatic SelectedValue assignment in BuildControl, so
    /// CellComboBox_SelectionChanged does not rewrite Value and DisplayValue while the cell is
    /// being set up.
    /// </summary>
    private bool _suppressChange;

    #region Dependency Properties

    /// <summary>
    /// Shown in read-only and popup modes, and also parsed as the starting number or date when the
    /// popup opens.
    /// </summary>
    public static readonly DependencyProperty DisplayValueProperty =
        DependencyProperty.Register(
            nameof(DisplayValue),
            typeof(string),
            typeof(ProfilingCellControl),
            new PropertyMetadata(null));

    public string DisplayValue
    {
        get { return (string)GetValue(DisplayValueProperty); }
        set { SetValue(DisplayValueProperty, value); }
    }

    /// <summary>
    /// Raw cell value. Its change callback raises PropertyChanged for HasChanged, which compares it
    /// against OriginalValue.
    /// </summary>
    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register(
            nameof(Value),
            typeof(object),
            typeof(ProfilingCellControl),
            new PropertyMetadata(null, OnValueChanged));

    public object Value
    {
        get { return GetValue(ValueProperty); }
        set { SetValue(ValueProperty, value); }
    }

    /// <summary>
    /// Digit limit passed to the number keypad. For integral cells with no Value, it also picks the
    /// numeric type in GetNumericType; the default of 18 gives long.
    /// </summary>
    public static readonly DependencyProperty MaxDigitsProperty =
        DependencyProperty.Register(
            nameof(MaxDigits),
            typeof(int),
            typeof(ProfilingCellControl),
            new PropertyMetadata(18));

    public int MaxDigits
    {
        get { return (int)GetValue(MaxDigitsProperty); }
        set { SetValue(MaxDigitsProperty, value); }
    }

    public static readonly DependencyProperty OriginalValueProperty =
        DependencyProperty.Register(
            nameof(OriginalValue),
            typeof(object),
            typeof(ProfilingCellControl),
            new PropertyMetadata(null));

    public object OriginalValue
    {
        get { return GetValue(OriginalValueProperty); }
        set { SetValue(OriginalValueProperty, value); }
    }

    public static readonly DependencyProperty HasErrorProperty =
        DependencyProperty.Register(
            nameof(HasError),
            typeof(bool),
            typeof(ProfilingCellControl),
            new PropertyMetadata(false));

    public bool HasError
    {
        get { return (bool)GetValue(HasErrorProperty); }
        set { SetValue(HasErrorProperty, value); }
    }

    public static readonly DependencyProperty IsProductMetricsProperty =
        DependencyProperty.Register(
            nameof(IsProductMetrics),
            typeof(bool),
            typeof(ProfilingCellControl),
            new PropertyMetadata(false, OnIsProductMetricsChanged));

    public bool IsProductMetrics
    {
        get { return (bool)GetValue(IsProductMetricsProperty); }
        set { SetValue(IsProductMetricsProperty, value); }
    }

    /// <summary>
    /// Decimal places for the keypad. A value of 0 makes IsIntegralType true.
    /// </summary>
    public static readonly DependencyProperty ScaleProperty =
        DependencyProperty.Register(
            nameof(Scale),
            typeof(int),
            typeof(ProfilingCellControl),
            new PropertyMetadata(0));

    public int Scale
    {
        get { return (int)GetValue(ScaleProperty); }
        set { SetValue(ScaleProperty, value); }
    }

    public bool IsIntegralType => Scale == 0;

    public static readonly DependencyProperty IsCurrencyProperty =
        DependencyProperty.Register(
            nameof(IsCurrency),
            typeof(bool),
            typeof(ProfilingCellControl),
            new PropertyMetadata(false));

    public bool IsCurrency
    {
        get { return (bool)GetValue(IsCurrencyProperty); }
        set { SetValue(IsCurrencyProperty, value); }
    }

    public static readonly DependencyProperty FieldTypeProperty =
        DependencyProperty.Register(
            nameof(FieldType),
            typeof(FieldType),
            typeof(ProfilingCellControl),
            new PropertyMetadata(FieldType.String));

    public FieldType FieldType
    {
        get { return (FieldType)GetValue(FieldTypeProperty); }
        set { SetValue(FieldTypeProperty, value); }
    }

    public static readonly DependencyProperty ModeProperty =
        DependencyProperty.Register(
            nameof(Mode),
            typeof(ProfilingCellMode),
            typeof(ProfilingCellControl),
            new PropertyMetadata(ProfilingCellMode.ReadOnly, OnModeChanged));

    public ProfilingCellMode Mode
    {
        get { return (ProfilingCellMode)GetValue(ModeProperty); }
        set { SetValue(ModeProperty, value); }
    }

    public static readonly DependencyProperty PicklistEntriesProperty =
        DependencyProperty.Register(
            nameof(PicklistEntries),
            typeof(IEnumerable<VMProfilingPicklistEntry>),
            typeof(ProfilingCellControl),
            new PropertyMetadata(null));

    public IEnumerable<VMProfilingPicklistEntry> PicklistEntries
    {
        get { return (IEnumerable<VMProfilingPicklistEntry>)GetValue(PicklistEntriesProperty); }
        set { SetValue(PicklistEntriesProperty, value); }
    }

    #endregion

    #region Computed Properties

    /// <summary>
    /// Uses object.Equals, so the boxed types must match as well as the numbers: an OriginalValue
    /// of int 5 against a Value of long 5 counts as changed.
    /// </summary>
    public bool HasChanged => !Equals(OriginalValue, Value);

    public bool UsesTextBox => Mode == ProfilingCellMode.Text;

    /// <summary>
    /// Popup mode also shows plain text; its editing happens in the flyout, which a tap or the load
    /// step opens.
    /// </summary>
    public bool UsesTextBlock => Mode is ProfilingCellMode.ReadOnly or ProfilingCellMode.Popup;

    public bool UsesCheckBox => Mode == ProfilingCellMode.Boolean;

    public bool UsesPicklist => Mode == ProfilingCellMode.Picklist;

    #endregion

    #region Property Changed Callbacks

    private static void OnModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = (ProfilingCellControl)d;
        control.NotifyPropertyChanged(nameof(UsesTextBox));
        control.NotifyPropertyChanged(nameof(UsesTextBlock));
        control.NotifyPropertyChanged(nameof(UsesCheckBox));
        control.NotifyPropertyChanged(nameof(UsesPicklist));
    }

    private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = (ProfilingCellControl)d;
        control.NotifyPropertyChanged(nameof(HasChanged));
    }

    private static void OnIsProductMetricsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Picks the item template from the control's own resources by IsProductMetrics. If the key
        // is missing or is not a DataTemplate, the combo box keeps its current template.
        var control = d as ProfilingCellControl;
        var templateKey = control?.IsProductMetrics == true
            ? "ProductMetricsPicklistItemTemplate"
            : "PicklistItemTemplate";
        if (control.Resources.TryGetValue(templateKey, out var resource) &&
            resource is DataTemplate template)
        {
            control.CellComboBox.ItemTemplate = template;
        }
    }

    #endregion

    public ProfilingCellControl()
    {
        _editFlyout.AreOpenCloseAnimationsEnabled = false;
        InitializeComponent();
        // Starts editing once the control is loaded, reading Mode and Value as they stand at that
        // point.
        Loaded += (_, _) => BuildControl();
        _editFlyout.Closed += (_, _) => EditingCompleted?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Puts the cell into its editing state for the current Mode. ReadOnly and Text need nothing
    /// here.
    /// </summary>
    private void BuildControl()
    {
        switch (Mode)
        {
            case ProfilingCellMode.Popup:
                ShowEditFlyout();
                break;
            case ProfilingCellMode.Boolean:
                // Loading a Boolean cell flips it: a Value of true becomes false, and anything
                // else (false, null or a non-bool) becomes true. The result is written back to
                // Value at once.
                bool checkBoxValue = Value is true;
                CellCheckBox.IsChecked = !checkBoxValue;
                Value = CellCheckBox.IsChecked ?? false;
                break;
            case ProfilingCellMode.Picklist:
                _suppressChange = true;
                CellComboBox.SelectedValue = Value;
                _suppressChange = false;
                // The drop-down opens as soon as the cell loads, and closing it raises
                // EditingCompleted through CellComboBox_DropDownClosed.
                CellComboBox.IsDropDownOpen = true;
                break;
        }
    }

    /// <summary>
    /// Builds an editor for FieldType. Any type other than Number, Date and DateTime leaves
    /// customControl null, so no flyout is shown.
    /// </summary>
    private void ShowEditFlyout()
    {
        UIElement customControl = null;
        if (FieldType == FieldType.Number)
        {
            var vm = new VMGeneralQuantityControl();
            vm.MaxDigits = MaxDigits;
            vm.Scale = Scale;
            // A null or unparsable DisplayValue leaves currentValue at 0, so the keypad starts at
            // 0.
            Decimal.TryParse(DisplayValue, out decimal currentValue);

            vm.CaseCalculatorText =
                MessageManager.getMessageCatalogWithDefault("QTY", "SAMPLES_MGMT", "Quantity");
            // Currency is checked before scale, so a currency cell with Scale 0 still gets the
            // currency keypad rather than the integer one.
            if (IsCurrency)
                vm.KeypadType = ExtCtrNumber.ExtCtrNumberType.Currency;
            else if (IsIntegralType)
                vm.KeypadType = ExtCtrNumber.ExtCtrNumberType.Integer;
            else
                vm.KeypadType = ExtCtrNumber.ExtCtrNumberType.Decimal;

            vm.ValueNumber = currentValue;
            var control = new GeneralQuantityControl(vm, null);
            // NumberControl_DoneClick writes the entered number back and hides the flyout.
            control.OnDoneClicked += NumberControl_DoneClick;
            customControl = control;
        }
        else if (FieldType == FieldType.Date)
        {
            // Falls back to the current date and time when DisplayValue does not parse.
            // DateTime.TryParse uses the current culture.
            DateTime currentValue = DateTime.Now;
            if (DateTime.TryParse(DisplayValue, out var parsedValue))
            {
                currentValue = parsedValue;
            }

            customControl = new TortenexDateTimePopup(
                currentValue,
                Tortenex.CrmDesktop.Views.Controls.DateTimeEntryMode.Date,
                true,
                DatePopup_ValueSaved,
                null);
        }
        else if (FieldType == FieldType.DateTime)
        {
            DateTime currentValue = DateTime.Now;
            if (DateTime.TryParse(DisplayValue, out var parsedValue))
            {
                currentValue = parsedValue;
            }

            customControl = new TortenexDateTimePopup(
                currentValue,
                Tortenex.CrmDesktop.Views.Controls.DateTimeEntryMode.DateTime,
                true,
                DatePopup_ValueSaved,
                null);
        }

        if (customControl != null)
        {
            _editFlyout.Content = customControl;
            _editFlyout.FlyoutPresenterStyle = (Style)Microsoft.UI.Xaml.Application.Current.Resources["SunriseFlyoutStyle"];
            _editFlyout.Placement = FlyoutPlacementMode.Bottom;
            // The flyout is anchored below this cell.
            _editFlyout.ShowAt(this);
        }
    }

    /// <summary>
    /// Each tap in Popup mode reopens the flyout, and taps in ReadOnly mode are ignored.
    /// </summary>
    private void CellTextBlock_Tapped(object sender, TappedRoutedEventArgs e)
    {
        if (Mode == ProfilingCellMode.Popup)
        {
            ShowEditFlyout();
        }
    }

    private void CellCheckBox_Toggled(object sender, RoutedEventArgs e)
    {
        // An indeterminate (null) check state is stored as false. DisplayValue becomes "True" or
        // "False" from bool.ToString.
        Value = CellCheckBox.IsChecked ?? false;
        DisplayValue = Value.ToString();
    }

    #region ComboBox Events

    private void CellComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Ignores the selection change caused by BuildControl's preselection.
        if (_suppressChange) return;
        // A null selection, or an item of another type, leaves Value and DisplayValue as they
        // were.
        if (CellComboBox.SelectedItem is VMProfilingPicklistEntry entry)
        {
            Value = entry.Entry.Value;
            DisplayValue = entry.Entry.Label;
        }
    }

    public event EventHandler EditingCompleted;

    #endregion

    #region Property Changed

    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// Used for the computed properties, which are not dependency properties and so raise no change
    /// notice of their own.
    /// </summary>
    private void NotifyPropertyChanged(string propertyName)
    {
        if (PropertyChanged != null)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    #endregion

    private void CellTextBox_LostFocus(object sender, RoutedEventArgs e)
    {
        // Text is already written on every keystroke by CellTextBox_TextChanged, so losing focus
        // only signals that editing is complete.
        EditingCompleted?.Invoke(this, EventArgs.Empty);
    }

    private void CellComboBox_DropDownClosed(object sender, object e)
    {
        EditingCompleted?.Invoke(this, EventArgs.Empty);
    }

    private void NumberControl_DoneClick(object sender, EventArgs e)
    {
        var customControl = sender as GeneralQuantityControl;
        if (customControl?.NumberPad?.ValueNumber != null)
        {
            var value = customControl.NumberPad.ValueNumber.Value;
            // Keeps the runtime type Value already has, and falls back to GetNumericType when
            // Value is null. For example, an int Value of 3 and a keypad result of 7.5m give int
            // 8, because Convert rounds a decimal to the nearest even integer.
            var type = Value?.GetType() ?? GetNumericType();
            Value = Convert.ChangeType(value, type);
            DisplayValue = Value.ToString();
        }
        // The flyout hides even when the keypad has no value, and its Closed handler then raises
        // EditingCompleted.
        _editFlyout.Hide();
    }

    /// <summary>
    /// With MaxDigits 9 this gives int; with 10 or more it gives long, since int's maximum,
    /// 2,147,483,647, already has ten digits.
    /// </summary>
    private Type GetNumericType()
    {
        if (IsIntegralType)
        {
            return (MaxDigits > 9) ? typeof(long) : typeof(int);
        }

        return typeof(decimal);
    }

    private void DatePopup_ValueSaved(object sender, EventArgsExtField e)
    {
        var popup = (TortenexDateTimePopup)sender;
        // Stores the popup's DateTime as Value, then hides the flyout, which ends the edit.
        Value = popup.SelectedDate;
        _editFlyout.Hide();
    }

    private void CellTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        var textBox = sender as TextBox;
        if (textBox != null)
        {
            // Value becomes the raw text string, replacing whatever type it held before.
            Value = textBox.Text;
            DisplayValue = textBox.Text;
        }
    }
}
