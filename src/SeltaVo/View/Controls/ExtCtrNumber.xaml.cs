/*
 * A numeric keypad control that edits a number through on-screen buttons and keyboard
 * accelerators, writing each keystroke into a target TextBlock: one field, or a boxes field and a
 * cases field in CaseBox mode. Every button handler builds a candidate string and passes it to
 * SetTextValue, which applies the digit and scale limits, writes the text and flags an edit.
 * Enter, add-and-close and MoveButtonClicked call UpdateValueNumber, which parses the text into
 * ValueNumber, sets change flags on ProxyExtField and forwards the value through
 * SetExtFieldDataValue. mainKeypad_Loaded must run before any key, since it picks the first target
 * and wires the taps that later switch targets.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Tortenex.CrmDesktop.Common.Localization;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel.OrderManagement.OrderLine;
using static SeltaVo.Utils.AppMessage;

namespace SeltaVo.View.Controls;

public sealed partial class ExtCtrNumber : UserControl
{
    public static readonly DependencyProperty LabelTitleProperty =
        DependencyProperty.Register("LabelTitle", typeof(string), typeof(ExtCtrNumber), new PropertyMetadata(""));

    /// <summary>
    /// Default Decimal. The keypad type decides which text blocks UpdateValueNumber and
    /// hasDifferentEntry read, and which length or scale checks SetTextValue applies.
    /// </summary>
    public static readonly DependencyProperty KeypadTypeProperty = DependencyProperty.Register(
        "KeypadType",
        typeof(ExtCtrNumberType),
        typeof(ExtCtrNumber),
        new PropertyMetadata(ExtCtrNumberType.Decimal));

    public static readonly DependencyProperty AllowNegativeNumberProperty =
        DependencyProperty.Register("AllowNegativeNumber", typeof(bool), typeof(ExtCtrNumber),
            new PropertyMetadata(true));

    public static readonly DependencyProperty ShowIncButtonsProperty =
        DependencyProperty.Register("ShowIncButtons", typeof(bool), typeof(ExtCtrNumber), new PropertyMetadata(true));

    /// <summary>
    /// When used by a call sample, the text is rewritten directly whenever ValueNumber changes.
    /// </summary>
    public static readonly DependencyProperty ValueNumberProperty = DependencyProperty.Register("ValueNumber",
        typeof(decimal?), typeof(ExtCtrNumber), new PropertyMetadata(null,
            (d, _) => { ((ExtCtrNumber)d).UpdateForSample(); }));

    /// <summary>
    /// Default 10. It is the divisor when mainKeypad_Loaded splits ValueNumber into cases and
    /// boxes, and the multiplier when UpdateValueNumber and hasDifferentEntry rebuild the total.
    /// </summary>
    public static readonly DependencyProperty ValueBoxPerCaseProperty =
        DependencyProperty.Register("ValueBoxPerCase", typeof(int), typeof(ExtCtrNumber), new PropertyMetadata(10));

    public static readonly DependencyProperty ValueBoxProperty =
        DependencyProperty.Register("ValueBox", typeof(decimal), typeof(ExtCtrNumber), new PropertyMetadata(10));

    public static readonly DependencyProperty ValueCaseProperty =
        DependencyProperty.Register("ValueCase", typeof(decimal), typeof(ExtCtrNumber), new PropertyMetadata(10));

    public static readonly DependencyProperty LabelCaseProperty =
        DependencyProperty.Register("LabelCase", typeof(string), typeof(ExtCtrNumber), new PropertyMetadata(""));

    public static readonly DependencyProperty LabelCaseSecondaryProperty = DependencyProperty.Register(
        "LabelCaseSecondary", typeof(string), typeof(ExtCtrNumber), new PropertyMetadata(""));

    public static readonly DependencyProperty LabelBoxProperty =
        DependencyProperty.Register("LabelBox", typeof(string), typeof(ExtCtrNumber), new PropertyMetadata(""));

    /// <summary>
    /// The TextBlock that key presses edit. It is null until mainKeypad_Loaded assigns it, and
    /// SetFocus replaces it on each tap.
    /// </summary>
    public static readonly DependencyProperty KeypadTargetControlProperty = DependencyProperty.Register(
        "KeypadTargetControl", typeof(TextBlock), typeof(ExtCtrNumber), new PropertyMetadata(null));

    /// <summary>
    /// Optional bound field. When set, UpdateValueNumber records IsChanged and IsValueChanged on it
    /// and writes the committed value into it. Its BoxesEnabled flag decides the CaseBox layout and
    /// focus styling.
    /// </summary>
    public static readonly DependencyProperty ProxyExtFieldProperty =
        DependencyProperty.Register("ProxyExtField", typeof(ExtField), typeof(ExtCtrNumber), new PropertyMetadata(null));

    /// <summary>
    /// A change reruns SetAddAndCloseButtonVisibility, so the add-and-close row follows the mode
    /// without waiting for a reload.
    /// </summary>
    public static readonly DependencyProperty IsDeliveryWizardModeProperty = DependencyProperty.Register(
        "IsDeliveryWizardMode", typeof(bool), typeof(ExtCtrNumber),
        new PropertyMetadata(false, (d, _) => ((ExtCtrNumber)d).UpdateOnIsDeliveryWizardMode()));

    /// <summary>
    /// When true, SetTextValue commits every accepted keystroke through UpdateValueNumber(false).
    /// EventValueChanged is not raised on that path.
    /// </summary>
    private bool _updateValueNumberImmediately;
    public bool IsUsedByCallSample;
    /// <summary>
    /// Turns on the integer-digit and decimal-place checks in SetTextValue. These checks apply only
    /// to Decimal and Currency keypads.
    /// </summary>
    public bool RespectScaleWhenInput;
    /// <summary>
    /// Decimal places passed to ValueFormatter.ValueToDecimal. With RespectScaleWhenInput, it is
    /// also the largest number of digits allowed after the separator.
    /// </summary>
    private int scale;
    /// <summary>
    /// Set by SetTextValue on any accepted edit and cleared by SetFocus. When set,
    /// UpdateValueNumber commits even if the parsed number equals ValueNumber, and
    /// hasDifferentEntry returns true.
    /// </summary>
    private bool KeypadTargetControlChanged;
    /// <summary>
    /// Armed by SetFocus and consumed by TextMinusSelected, so the first key after a focus change
    /// replaces the text instead of appending to it.
    /// </summary>
    private bool _IsSelected;

    /// <summary>
    /// Read once when the instance is built, so a later culture change is not seen here.
    /// ParseNumberString, by contrast, reads the culture on each call.
    /// </summary>
    private readonly string strDecimal = LocalizationUtils.Culture.NumberFormat.NumberDecimalSeparator;
    private readonly string strDecimalZero = LocalizationUtils.Culture.NumberFormat.NumberDecimalSeparator + "00";

    /// <summary>
    /// For Integer and CaseBox keypads this is a character limit on the text. With
    /// RespectScaleWhenInput it is the total digit budget shared by the integer and decimal parts.
    /// </summary>
    private int maxdigits = 18;

    public ExtCtrNumber()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Localized caption for the add-and-close button, with "Add &amp; Close" used when the catalog
    /// has no entry.
    /// </summary>
    public string AddAndCloseLabel =>
        MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OM_OM_AUTO_CLOSE_ENTRY_PANEL,
            MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT, "Add & Close");

    /// <summary>
    /// The shorter overloads fill in defaultQty 0, boxPerCase 0 and allowNegativeNumber true, and
    /// then call the full overload.
    /// </summary>
    public static Popup GetNumberPadPopup(string title, ExtCtrNumberType typeKeypad,
        EventHandler<EventArgsExtField> eventValueChanged)
    {
        return GetNumberPadPopup(title, typeKeypad, 0, 0, eventValueChanged);
    }

    public static Popup GetNumberPadPopup(string title, ExtCtrNumberType typeKeypad, decimal defaultQty,
        EventHandler<EventArgsExtField> eventValueChanged)
    {
        return GetNumberPadPopup(title, typeKeypad, defaultQty, 0, eventValueChanged);
    }

    public static Popup GetNumberPadPopup(string title, ExtCtrNumberType typeKeypad, decimal defaultQty,
        int boxPerCase,
        EventHandler<EventArgsExtField> eventValueChanged)
    {
        return GetNumberPadPopup(title, typeKeypad, defaultQty, boxPerCase, eventValueChanged, true);
    }

    public static Popup GetNumberPadPopup(string title, ExtCtrNumberType typeKeypad,
        decimal defaultQty, int boxPerCase, EventHandler<EventArgsExtField> eventValueChanged,
        bool allowNegativeNumber)
    {
        // ValueNumber is set from defaultQty, so it is never null for a keypad built here. The box
        // and case labels are fixed text, and the case label shows the boxPerCase given.
        var numberPad = new ExtCtrNumber
        {
            LabelTitle = title,
            KeypadType = typeKeypad,
            ValueNumber = defaultQty,
            ValueBoxPerCase = boxPerCase,
            AllowNegativeNumber = allowNegativeNumber,
            LabelBox = "Boxes",
            LabelCase = $"Cases ({boxPerCase} per case)"
        };
        // The popup is a square, a third of the smaller window side, clamped to 340–600. For
        // example, a 1920×1080 window gives 360.
        double minSize = Math.Min(Math.Min(App.Window.Bounds.Width, App.Window.Bounds.Height) / 3, 600);
        if (minSize < 340)
        {
            minSize = 340;
        }

        numberPad.Width = minSize;
        numberPad.Height = minSize;
        numberPad.Margin = new Thickness(5);
        // A null handler is allowed. The handler receives EventArgsExtField built from
        // ProxyExtField, which this factory does not set.
        if (eventValueChanged != null)
        {
            numberPad.EventValueChanged += eventValueChanged;
        }
        // Frames the keypad with a black border on a white background inside the popup.
        var theBorder = new Border
        {
            BorderBrush = ColorUtils.ColorBlack,
            BorderThickness = new Thickness(1),
            Background = ColorUtils.ColorWhite
        };
        theBorder.Child = numberPad;
        // Centred in the window. A light dismiss closes it without committing the value.
        return new Popup
        {
            XamlRoot = App.XamlRoot,
            VerticalOffset = (App.Window.Bounds.Height - minSize) / 2,
            HorizontalOffset = (App.Window.Bounds.Width - minSize) / 2,
            IsLightDismissEnabled = true,
            Child = theBorder
        };
    }

    public bool UpdateValueNumberImmediately
    {
        get => _updateValueNumberImmediately;
        set => _updateValueNumberImmediately = value;
    }

    public string LabelDecimal => strDecimal;

    public string LabelDecimalZero => strDecimalZero;

    public string LabelTitle
    {
        get => (string)GetValue(LabelTitleProperty);
        set => SetValue(LabelTitleProperty, value);
    }

    public bool HasTitle => !string.IsNullOrEmpty(LabelTitle);

    public ExtCtrNumberType KeypadType
    {
        get => (ExtCtrNumberType)GetValue(KeypadTypeProperty);
        set => SetValue(KeypadTypeProperty, value);
    }

    public bool AllowNegativeNumber
    {
        get => (bool)GetValue(AllowNegativeNumberProperty);
        set => SetValue(AllowNegativeNumberProperty, value);
    }

    public bool ShowIncButtons
    {
        get => (bool)GetValue(ShowIncButtonsProperty);
        set => SetValue(ShowIncButtonsProperty, value);
    }

    public bool IsKeypadTypeInteger => KeypadType.Equals(ExtCtrNumberType.Integer);

    public bool IsKeypadTypeDecimal => KeypadType.Equals(ExtCtrNumberType.Decimal);

    public bool IsKeypadTypeCurrency => KeypadType.Equals(ExtCtrNumberType.Currency);

    public bool IsKeypadTypeCaseBox => KeypadType.Equals(ExtCtrNumberType.CaseBox);

    /// <summary>
    /// True for every keypad type except CaseBox, which uses the two-field layout.
    /// </summary>
    public bool IsSingleTextBox => !IsKeypadTypeCaseBox;

    public bool AllowDecimal => !IsKeypadTypeInteger;

    public decimal? ValueNumber
    {
        get => GetValue(ValueNumberProperty) as decimal?;
        set => SetValue(ValueNumberProperty, value);
    }

    /// <summary>
    /// Runs on every ValueNumber change but acts only when IsUsedByCallSample is set. A null value
    /// clears tbSingle.
    /// </summary>
    private void UpdateForSample()
    {
        if (IsUsedByCallSample)
        {
            tbSingle.Text = !ValueNumber.HasValue ? string.Empty : ValueNumber.ToString();
        }
    }

    public int ValueBoxPerCase
    {
        get => (int)GetValue(ValueBoxPerCaseProperty);
        set => SetValue(ValueBoxPerCaseProperty, value);
    }

    public decimal ValueBox
    {
        get => (decimal)GetValue(ValueBoxProperty);
        set => SetValue(ValueBoxProperty, value);
    }

    public decimal ValueCase
    {
        get => (decimal)GetValue(ValueCaseProperty);
        set => SetValue(ValueCaseProperty, value);
    }

    public string LabelCase
    {
        get => (string)GetValue(LabelCaseProperty);
        set => SetValue(LabelCaseProperty, value);
    }

    public string LabelCaseSecondary
    {
        get => (string)GetValue(LabelCaseSecondaryProperty);
        set => SetValue(LabelCaseSecondaryProperty, value);
    }

    public string LabelBox
    {
        get => (string)GetValue(LabelBoxProperty);
        set => SetValue(LabelBoxProperty, value);
    }

    public TextBlock KeypadTargetControl
    {
        get => (TextBlock)GetValue(KeypadTargetControlProperty);
        set => SetValue(KeypadTargetControlProperty, value);
    }

    public ExtField ProxyExtField
    {
        get => (ExtField)GetValue(ProxyExtFieldProperty);
        set => SetValue(ProxyExtFieldProperty, value);
    }

    public bool IsDeliveryWizardMode
    {
        get => (bool)GetValue(IsDeliveryWizardModeProperty);
        set => SetValue(IsDeliveryWizardModeProperty, value);
    }

    private void UpdateOnIsDeliveryWizardMode()
    {
        SetAddAndCloseButtonVisibility();
    }

    /// <summary>
    /// A plain property with no change callback. SetAddAndCloseButtonVisibility sees a new value
    /// only on Loaded or when IsDeliveryWizardMode changes.
    /// </summary>
    public bool IsDeliverySplit { get; set; }

    /// <summary>
    /// A plain property backed by a field, with no change notification. Set it before input starts.
    /// </summary>
    public int Scale
    {
        get => scale;
        set => scale = value;
    }

    public int MaxDigits
    {
        get => maxdigits;
        set => maxdigits = value;
    }

    /// <summary>
    /// Writes val into ProxyExtField, converted to the CLR type the field already holds, and does
    /// nothing when no field is bound. val is ValueNumber, either a boxed decimal or null. For
    /// example, an empty field whose definition has scale 0 and precision 8 takes the int branch.
    /// Scale 0 with precision 12 takes the long branch, and scale 2 with precision 12 takes the
    /// decimal branch.
    /// </summary>
    private void SetExtFieldDataValue(object val, bool fromEnter)
    {
        if (ProxyExtField != null)
        {
            var defnField = ProxyExtField.ProxyTortenexPageField.VMField.DescribeControl.DefnField;
            var isNumberFieldType = defnField.IsNumberFieldType;
            // A non-nillable number field given null falls back to 0, so that a non-nullable model
            // property never receives null.
            if (val == null && isNumberFieldType && !defnField.Nillable)
            {
                // When the model type cannot be resolved, val stays null and is written as null.
                var modelType = SObjectBuilder.GetModelType(ProxyExtField.ProxyTortenexPageField.VMField.DescribeControl
                    .ObjectName);
                if (modelType != null)
                {
                    var propertyInfo = modelType.GetRuntimeProperty(defnField.Name);
                    if (propertyInfo != null)
                    {
                        if (propertyInfo.PropertyType.GetTypeInfo().IsValueType &&
                            Nullable.GetUnderlyingType(propertyInfo.PropertyType) == null)
                        {
                            //Value type should be not null in Model no matter the field nullable value in server side.
                            val = 0;
                        }
                    }
                    else if (!defnField.Nillable)
                    {
                        val = 0;
                    }
                }
            }

            // & binds tighter than ||, so this reads IsChanged || (AllowValueChangedWithoutChange
            // && fromEnter).
            var allowEventIfNoChange = ProxyExtField.IsChanged ||
                                       ProxyExtField.AllowValueChangedWithoutChange & fromEnter;

            // The type already in the field decides the conversion. When the field is empty, the
            // field definition decides: scale 0 with precision below 10 gives int, scale 0
            // otherwise gives long, and precision below 15 gives decimal.
            if (ProxyExtField.Value is int || (ProxyExtField.Value == null && isNumberFieldType && defnField.Scale == 0 && defnField.Precision < 10))
            {
                var valueToInteger = ExtField.ObjToInteger(val);
                // Values outside the int range are stored as 0 rather than overflowing.
                if (valueToInteger > int.MaxValue || valueToInteger < int.MinValue)
                {
                    valueToInteger = 0;
                }

                ProxyExtField.SetValue(valueToInteger, true, allowEventIfNoChange, fromEnter);
            }
            else if (ProxyExtField.Value is long || (ProxyExtField.Value == null && isNumberFieldType && defnField.Scale == 0))
            {
                // The long branch converts with the same ObjToInteger call as the int branch, but
                // without the int range check.
                ProxyExtField.SetValue(ExtField.ObjToInteger(val), true, allowEventIfNoChange, fromEnter);
            }
            else if(ProxyExtField.Value is decimal || (ProxyExtField.Value == null && isNumberFieldType && defnField.Precision < 15))
            {
                ProxyExtField.SetValue(ExtField.ObjToDecimal(val, ProxyExtField.ProxyTortenexPageField), true, allowEventIfNoChange,
                    fromEnter);
            }
            else
            {
                // Non-number fields, or number fields of precision 15 or more, receive the value
                // unconverted.
                ProxyExtField.SetValue(val, true, allowEventIfNoChange, fromEnter);
            }
        }
    }

    /// <summary>
    /// Runs when the control enters the visual tree. It takes focus, splits a CaseBox value into
    /// its two fields, wires tap handlers and picks the first target field. It then lays out the
    /// add-and-close row and arms the first target so the first key replaces its text.
    /// </summary>
    private void mainKeypad_Loaded(object sender, RoutedEventArgs e)
    {
        Focus(FocusState.Programmatic);
        if (KeypadType == ExtCtrNumberType.CaseBox)
        {
            if (!ValueNumber.HasValue)
            {
                ValueCase = 0;
                ValueBox = 0;
            }
            else
            {
                // The total count is split into whole cases and leftover boxes. For example, 25
                // with ValueBoxPerCase 10 gives 2 cases and 5 boxes. ValueBoxPerCase must be
                // non-zero here, or the decimal division throws.
                ValueCase = Math.Truncate(ValueNumber.Value / ValueBoxPerCase);
                // A negative total gives negative parts. For example, -25 with 10 per case gives
                // -2 cases and -5 boxes, because both Truncate and % round toward zero.
                ValueBox = ValueNumber.Value % ValueBoxPerCase;
            }
        }

        if (IsSingleTextBox)
        {
            // handledEventsToo is true, so taps still arrive when the TextBlock's event was
            // already handled.
            tbSingle.AddHandler(UIElement.TappedEvent, new TappedEventHandler(NumSingle_Tapped), true);
            // A single-field keypad has exactly one possible target.
            KeypadTargetControl = tbSingle;
        }
        else if (ProxyExtField != null)
        {
            if (ProxyExtField.BoxesEnabled)
            {
                tbDouble1.AddHandler(UIElement.TappedEvent, new TappedEventHandler(NumDouble1_Tapped), true);
                tbDouble2.AddHandler(UIElement.TappedEvent, new TappedEventHandler(NumDouble2_Tapped), true);
                // tbDouble1 holds the boxes and tbDouble2 the cases, which is the order
                // UpdateValueNumber reads them in. With boxes enabled, the boxes field is focused
                // first.
                KeypadTargetControl = tbDouble1;
            }
            else
            {
                tbDouble2.AddHandler(UIElement.TappedEvent, new TappedEventHandler(NumDouble2_Tapped), true);
                // With boxes disabled, the box panel is greyed out and ignores taps, so only cases
                // can be edited.
                panelDouble1.IsHitTestVisible = false;
                panelDouble1.Background = Application.Current.Resources["LineGrey"] as Brush;
                tbDouble1.Foreground = Application.Current.Resources["WarmGrey"] as Brush;
                lblDouble1.Foreground = Application.Current.Resources["DarkLineGrey"] as Brush;
                KeypadTargetControl = tbDouble2;
            }
        }
        else
        {
            // Without a bound field, the layout is the same as with boxes enabled.
            tbDouble1.AddHandler(UIElement.TappedEvent, new TappedEventHandler(NumDouble1_Tapped), true);
            tbDouble2.AddHandler(UIElement.TappedEvent, new TappedEventHandler(NumDouble2_Tapped), true);
            KeypadTargetControl = tbDouble1;
        }

        // The visibility check depends on DataContext, so it is repeated here in addition to the
        // IsDeliveryWizardMode callback.
        SetAddAndCloseButtonVisibility();
        SetFocus(KeypadTargetControl);
        // 個数減らすボタン 初期制御（VMOrderLinePageOrder）
        if (DataContext is VMOrderLine && ProxyExtField != null && !ProxyExtField.BoxesEnabled && "Exf-quantity__v".Equals(ProxyExtField.Name))
        {
            // The decrease button starts disabled when the quantity is already 0 or less.
            if (GetKeypadTargetControlValue() > 0)
            {
                btnDecrease.IsEnabled = true;
            }
            else
            {
                btnDecrease.IsEnabled = false;
            }
        }
    }

    /// <summary>
    /// The add-and-close row takes space only for an order line that is outside the delivery wizard
    /// and not a delivery split. Otherwise its row height is 0.
    /// </summary>
    private void SetAddAndCloseButtonVisibility()
    {
        // 配送右パネルの場合自動決済ボタンを非表示
        if (DataContext is VMOrderLine && !IsDeliveryWizardMode && !IsDeliverySplit)
        {
            btnAddAndClose.Visibility = Visibility.Visible;
            addAndCloseRow.Height = new GridLength(1, GridUnitType.Star);
            // NaN width lets the button size itself to the cells it spans.
            btnAddAndClose.Width = double.NaN;
            Grid.SetColumn(btnAddAndClose, 0);
            // The button spans columns 0 through 6.
            Grid.SetColumnSpan(btnAddAndClose, 7);
            // In every branch the four number rows share equal star heights. When the
            // add-and-close row is collapsed to 0, its space goes to them.
            numberRow1.Height = numberRow2.Height = numberRow3.Height = numberRow4.Height =
                new GridLength(1, GridUnitType.Star);
        }
        else if (DataContext is VMOrderLine && IsDeliveryWizardMode && !IsDeliverySplit)
        {
            btnAddAndClose.Visibility = Visibility.Collapsed;
            btnAddAndClose.Width = double.NaN;
            addAndCloseRow.Height = new GridLength(0);
            numberRow1.Height = numberRow2.Height = numberRow3.Height = numberRow4.Height =
                new GridLength(1, GridUnitType.Star);
        }
        else
        {
            btnAddAndClose.Visibility = Visibility.Collapsed;
            btnAddAndClose.Width = double.NaN;
            addAndCloseRow.Height = new GridLength(0);
            numberRow1.Height = numberRow2.Height = numberRow3.Height = numberRow4.Height =
                new GridLength(1, GridUnitType.Star);
        }
    }

    /// <summary>
    /// The button caption is the text to insert. A sender that is not a Button gives an empty
    /// string, so that press appends nothing.
    /// </summary>
    private string GetButtonText(object sender)
    {
        var thisButton = sender as Button;
        if (thisButton != null)
        {
            return thisButton.Content.ToString();
        }

        return "";
    }

    /// <summary>
    /// Every edit path goes through here. A rejected value returns early, leaving the text and the
    /// edit flag unchanged. _IsSelected has already been cleared by TextMinusSelected by then, so
    /// the next key appends to the old text.
    /// </summary>
    private void SetTextValue(string newValue)
    {
        // Decimal and Currency keypads get no length limit here unless RespectScaleWhenInput is
        // set.
        if (IsKeypadTypeInteger || IsKeypadTypeCaseBox)
        {
            // Length includes a leading minus sign, so a negative number may be one character
            // longer. For example, with MaxDigits 18, a 19-character input is rejected unless it
            // contains '-'.
            if (newValue.Length > MaxDigits)
            {
                if (newValue.IndexOf('-') < 0)
                {
                    return;
                }

                if (newValue.Length > MaxDigits + 1)
                {
                    return;
                }
            }
        }

        if (IsKeypadTypeCurrency || IsKeypadTypeDecimal)
        {
            if (RespectScaleWhenInput)
            {
                // For example, MaxDigits 18 with Scale 2 allows 16 integer digits. A leading sign
                // is stripped before counting.
                var maxDigitIntegerPart = MaxDigits - Scale;
                
                // The sign is always the first character, because ProcessInputSign prepends it.
                // Removing one character is therefore enough.
                var text = newValue.IndexOf('-') >= 0 ? newValue.Substring(1, newValue.Length - 1) : newValue;
                var valueInteger = string.Empty;
                var valueDecimal = string.Empty;
                if (text.Length > 0)
                {
                    // For example, with ',' as the separator, "123,45" splits into "123" and
                    // ",45".
                    var cursorPos = text.IndexOf(strDecimal);
                    if (cursorPos >= 0)
                    {
                        valueInteger = text.Substring(0, cursorPos);
                        valueDecimal = text.Substring(cursorPos, text.Length - valueInteger.Length);
                    }
                    else
                    {
                        valueInteger = text;
                    }

                    if (valueInteger.Length > maxDigitIntegerPart)
                    {
                        return;
                    }

                    

                    // valueDecimal keeps the separator as its first character, hence the -1. With
                    // Scale 2, ",25" passes and ",255" is rejected (using ',' as the separator).
                    if (valueDecimal.Length - 1 > Scale)
                    {
                        return;
                    }
                }
            }
        }

        // A null value writes nothing, but the edit flag below is still set.
        if (KeypadTargetControl != null && newValue != null)
        {
            KeypadTargetControl.Text = newValue;
        }

        // Marks that the text was edited. SetFocus clears it.
        KeypadTargetControlChanged = true;

        // In immediate mode, every keystroke is pushed to the bound field without an enter.
        if (_updateValueNumberImmediately)
        {
            UpdateValueNumber(false);
        }
    }

    /// <summary>
    /// Needs a non-null KeypadTargetControl.
    /// </summary>
    private bool IsNegative => KeypadTargetControl.Text.IndexOf('-') >= 0;

    private string TextMinusSelected
    {
        get
        {
            // After a field gains focus, the first key replaces the whole text instead of
            // appending. Reading this property clears the flag, so it reports the selection only
            // once.
            if (_IsSelected)
            {
                _IsSelected = false;
                return string.Empty;
            }

            if (KeypadTargetControl == null)
            {
                return string.Empty;
            }

            return KeypadTargetControl.Text;
        }
    }

    private void Button_Number_Click(object sender, RoutedEventArgs e)
    {
        Focus(FocusState.Programmatic);
        // After a focus change the first digit replaces the text. For example, a field showing 25
        // is tapped and 7 is pressed, giving 7. Pressing 3 next gives 73.
        ProcessInputNumber(GetButtonText(sender));
    }

    private void ProcessInputNumber(string newChar)
    {
        SetTextValue(TextMinusSelected + newChar);
    }

    private void Button_Decimal_Click(object sender, RoutedEventArgs e)
    {
        ProcessInputDecimal(GetButtonText(sender));
    }

    /// <summary>
    /// The button caption is ignored, and the culture separator is always inserted. After a focus
    /// change, pressing it replaces the text with the separator alone, which ParseNumberString
    /// later reads as 0 followed by the decimal part.
    /// </summary>
    private void ProcessInputDecimal(string newChar)
    {
        var currText = TextMinusSelected;
        // Only one decimal separator is allowed. A second press is ignored.
        var pos = currText.LastIndexOf(strDecimal);
        if (pos < 0)
        {
            SetTextValue(currText + strDecimal);
        }
    }

    private void Button_DecimalZeros_Click(object sender, RoutedEventArgs e)
    {
        ProcessInputDecimalZeros(GetButtonText(sender));
    }

    /// <summary>
    /// The caption is not used to build the result. With RespectScaleWhenInput and Scale 1, "12,5"
    /// would become "12,00" and is rejected, so the text stays "12,5".
    /// </summary>
    private void ProcessInputDecimalZeros(string newChar)
    {
        // A trailing decimal part is replaced by the separator plus "00"; a number with no decimal
        // part has it appended.
        var zerotext = newChar.Substring(0, 1);
        var currText = TextMinusSelected;
        var pos = currText.LastIndexOf(strDecimal);
        if (pos < 0)
        {
            currText += strDecimalZero;
        }
        else
        {
            currText = currText.Substring(0, pos) + strDecimalZero;
        }

        SetTextValue(currText);
    }

    private void Button_Sign_Click(object sender, RoutedEventArgs e)
    {
        ProcessInputSign();
    }

    /// <summary>
    /// Reads the text directly rather than through TextMinusSelected, so a pending selection stays
    /// armed and the next digit still replaces the whole text, sign included.
    /// </summary>
    private void ProcessInputSign()
    {
        var newValue = KeypadTargetControl.Text;
        if (IsNegative)
        {
            // Removes the first character, which is the minus sign.
            SetTextValue(newValue.Substring(1));
        }
        else
        {
            // On empty text this gives "-", which ParseNumberString turns into null.
            newValue = "-" + newValue;
            SetTextValue(newValue);
        }
    }

    private void Button_Back_Click(object sender, RoutedEventArgs e)
    {
        ProcessInputBack();
    }

    /// <summary>
    /// With a selection pending, back clears the whole text. Otherwise it drops one character, so
    /// "-5" becomes "-" and then "".
    /// </summary>
    private void ProcessInputBack()
    {
        if (_IsSelected)
        {
            SetTextValue(TextMinusSelected);
        }
        else
        {
            var val = TextMinusSelected;
            if (val.Length > 0)
            {
                val = val.Substring(0, val.Length - 1);
                SetTextValue(val);
            }
        }
    }

    /// <summary>
    /// Raised after each commit from CompleteEnter and MoveButtonClicked, including when the value
    /// is unchanged. It is not raised by immediate-mode keystrokes.
    /// </summary>
    public event EventHandler<EventArgsExtField> EventValueChanged;

    private void RaiseEventValueChanged()
    {
        EventValueChanged?.Invoke(this, new EventArgsExtField(ProxyExtField));
    }

    public void Button_Enter_Click(object sender, RoutedEventArgs e)
    {
        CompleteEnter();
    }

    /// <summary>
    /// The value is committed before the close message is sent, so listeners see the final value.
    /// </summary>
    public void Button_AddClose_Click(object sender, RoutedEventArgs e)
    {
        CompleteEnter();

        // Sends a message carrying true after the commit.
        ExtCtrNumberAddAndCloseMessage.Send(new BoolMessage(true));
    }

    /// <summary>
    /// Without a bound field, the change check is off, so ValueNumber is always reassigned. Both
    /// branches raise EventValueChanged afterwards.
    /// </summary>
    private void CompleteEnter()
    {
        if (ProxyExtField != null)
        {
            // Change detection is skipped when the field accepts value events without a change.
            UpdateValueNumber(true, !ProxyExtField.AllowValueChangedWithoutChange);
            RaiseEventValueChanged();
        }
        else
        {
            UpdateValueNumber(true);
            RaiseEventValueChanged();
        }
    }

    /// <summary>
    /// Commits without the enter flag and always with the change check. SetExtFieldDataValue's
    /// allow-event value therefore rests on IsChanged alone.
    /// </summary>
    public void MoveButtonClicked()
    {
        UpdateValueNumber(false, true);
        RaiseEventValueChanged();
    }

    /// <summary>
    /// Normalizes keypad text before conversion. Using '.' as the separator: "-.5" becomes "-0.5",
    /// ".5" becomes "0.5", "12." becomes "12". Empty text and a lone "-" give null.
    /// </summary>
    public static string ParseNumberString(string text)
    {
        var decSeparater = LocalizationUtils.Culture.NumberFormat.NumberDecimalSeparator;
        // Only ordinary spaces are removed. For example, "1 000" becomes "1000".
        text = text.Replace(" ", string.Empty);
        if (string.IsNullOrEmpty(text) || text.Equals("-"))
        {
            return null;
        }

        if (text.StartsWith($"-{decSeparater}"))
        {
            text = text.Replace(($"-{decSeparater}"), $"-0{decSeparater}");
        }

        if (text.StartsWith(decSeparater))
        {
            text = $"0{text}";
        }

        if (text.EndsWith(decSeparater))
        {
            // Replace removes every separator, not just the trailing one. The keypad only ever
            // lets one separator into the text.
            text = text.Replace(decSeparater, "");
        }

        return text;
    }

    /// <summary>
    /// Parses the current text according to the keypad type. When a field is bound, it sets
    /// IsValueChanged by comparing with the old ValueNumber, where null and a value count as
    /// different. With checkForChange, an equal value and no edit since the last focus keep
    /// ValueNumber and reset IsChanged. Otherwise ValueNumber is reassigned. For example,
    /// ValueNumber 5 with untouched text "5" gives IsChanged false. Typing "05" instead sets the
    /// edit flag, so IsChanged stays true and IsValueChanged is false.
    /// </summary>
    private void UpdateValueNumber(bool fromEnter, bool checkForChange = false)
    {
        if (ProxyExtField != null)
        {
            // Marked changed up front. The checkForChange branches below may reset it when nothing
            // differs.
            ProxyExtField.IsChanged = true;
        }

        decimal? num = null;
        switch (KeypadType)
        {
            case ExtCtrNumberType.Integer:
                // Always reads tbSingle, whatever the current target. Empty text gives null, so
                // ValueNumber becomes null.
                var valueToLong = ValueFormatter.ValueToLong(ParseNumberString(tbSingle.Text));
                
                if (ProxyExtField != null)
                {
                    var oldValue = ValueNumber;
                    // The long? result is widened to decimal? so it can be compared with
                    // ValueNumber.
                    var newValue = valueToLong.HasValue ? (decimal?)valueToLong.GetValueOrDefault() : (decimal?)default;
                    ProxyExtField.IsValueChanged = !(oldValue.GetValueOrDefault() == newValue.GetValueOrDefault() &&
                                                     oldValue.HasValue == newValue.HasValue);
                }

                if (checkForChange)
                {
                    var oldValue = ValueNumber;
                    var newValue = valueToLong.HasValue ? (decimal?)valueToLong.GetValueOrDefault() : (decimal?)default;
                    if (oldValue.GetValueOrDefault() == newValue.GetValueOrDefault() &&
                        oldValue.HasValue == newValue.HasValue && !KeypadTargetControlChanged && ProxyExtField != null)
                    {
                        ProxyExtField.IsChanged = false;
                    }
                    else
                    {
                        ValueNumber = valueToLong.HasValue ? (decimal?)valueToLong.GetValueOrDefault() : (decimal?)default;
                    }
                }
                else
                {
                    ValueNumber = valueToLong.HasValue ? (decimal?)valueToLong.GetValueOrDefault() : (decimal?)default;
                }

                break;

            case ExtCtrNumberType.Decimal:
                num = ValueFormatter.ValueToDecimal(ParseNumberString(tbSingle.Text), Scale);
                if (ProxyExtField != null)
                {
                    var oldValue = ValueNumber;
                    ProxyExtField.IsValueChanged = !(oldValue.GetValueOrDefault() == num.GetValueOrDefault() &&
                                                     oldValue.HasValue == num.HasValue);
                }

                if (checkForChange)
                {
                    var oldValue = ValueNumber;
                    if (oldValue.GetValueOrDefault() == num.GetValueOrDefault() &&
                        oldValue.HasValue == num.HasValue && !KeypadTargetControlChanged && ProxyExtField != null)
                    {
                        ProxyExtField.IsChanged = false;
                    }
                    else
                    {
                        ValueNumber = num;
                    }
                }
                else
                {
                    ValueNumber = num;
                }

                break;

            case ExtCtrNumberType.Currency:
                // Currency is handled the same way as Decimal.
                num = ValueFormatter.ValueToDecimal(ParseNumberString(tbSingle.Text), Scale);
                if (ProxyExtField != null)
                {
                    var oldValue = ValueNumber;
                    ProxyExtField.IsValueChanged = !(oldValue.GetValueOrDefault() == num.GetValueOrDefault() &&
                                                     oldValue.HasValue == num.HasValue);
                }

                if (checkForChange)
                {
                    var oldValue = ValueNumber;
                    if (oldValue.GetValueOrDefault() == num.GetValueOrDefault() &&
                        oldValue.HasValue == num.HasValue && !KeypadTargetControlChanged && ProxyExtField != null)
                    {
                        ProxyExtField.IsChanged = false;
                    }
                    else
                    {
                        ValueNumber = num;
                    }
                }
                else
                {
                    ValueNumber = num;
                }

                break;

            case ExtCtrNumberType.CaseBox:

                // When boxes are disabled, the data context can ask for the box part to be forced
                // to 0. The property is looked up by name through reflection, so renaming it on
                // the view model silently disables this.
                if (ProxyExtField != null && !ProxyExtField.BoxesEnabled)
                {
                    // VMOrderLine
                    var pi = DataContext?.GetType()
                        .GetRuntimeProperty("ShowValueBoxZeroWhenDisabled");
                    if (pi != null && (bool)pi.GetValue(DataContext))
                    {
                        // The forced "0" also appears in the boxes field on screen.
                        tbDouble1.Text = "0";
                    }
                }

                var valueBox = ValueFormatter.ValueToLong(ParseNumberString(tbDouble1.Text), 0);
                var valueCase = ValueFormatter.ValueToInt(ParseNumberString(tbDouble2.Text), 0);
                // The reverse of the split in mainKeypad_Loaded. For example, 3 cases at 12 per
                // case plus 4 boxes gives 40. Empty box or case text counts as 0.
                var newValueCount = valueCase * ValueBoxPerCase + valueBox;
                if (ProxyExtField != null)
                {
                    var oldValue = ValueNumber;
                    // newValueCount is never null, so a null old value always counts as changed.
                    ProxyExtField.IsValueChanged = !(oldValue.GetValueOrDefault() == newValueCount &&
                                                     oldValue.HasValue);
                }

                if (checkForChange)
                {
                    var oldValue = ValueNumber;
                    if (oldValue.GetValueOrDefault() == newValueCount &&
                        oldValue.HasValue && !KeypadTargetControlChanged && ProxyExtField != null)
                    {
                        ProxyExtField.IsChanged = false;
                    }
                    else
                    {
                        ValueNumber = newValueCount;
                    }
                }
                else
                {
                    ValueNumber = newValueCount;
                }

                break;
        }

        // Runs on every path, including when the value is unchanged and IsChanged was just reset
        // to false, so the bound field always receives the current ValueNumber.
        SetExtFieldDataValue(ValueNumber, fromEnter);
    }

    /// <summary>
    /// Parses the same way UpdateValueNumber does but writes nothing. It reports whether a commit
    /// would carry something new. For example, ValueNumber null with untouched empty text gives
    /// false, and untouched "0" also gives false.
    /// </summary>
    public bool hasDifferentEntry()
    {
        decimal? num = null;
        switch (KeypadType)
        {
            case ExtCtrNumberType.Integer:
                var text = ParseNumberString(tbSingle.Text);
                // Unlike UpdateValueNumber, the Integer case passes a default of 0 here.
                num = ValueFormatter.ValueToLong(text, 0);
                break;
            case ExtCtrNumberType.Decimal:
                num = ValueFormatter.ValueToDecimal(ParseNumberString(tbSingle.Text), Scale);
                break;

            case ExtCtrNumberType.Currency:
                num = ValueFormatter.ValueToDecimal(ParseNumberString(tbSingle.Text), Scale);
                break;

            case ExtCtrNumberType.CaseBox:
                var valueBox = ValueFormatter.ValueToLong(ParseNumberString(tbDouble1.Text), 0);
                var valueCase = ValueFormatter.ValueToInt(ParseNumberString(tbDouble2.Text), 0);
                num = valueCase * ValueBoxPerCase + valueBox;
                break;
        }

        // Any keypad edit since the last focus counts as a different entry, even if the number
        // ends up equal.
        if (KeypadTargetControlChanged)
        {
            return true;
        }

        // Null and 0 compare as equal here.
        return (num ?? default(decimal)) != (ValueNumber ?? default(decimal));
    }

    /// <summary>
    /// Makes tb the target and arms replace-on-next-key. For the two CaseBox fields it also swaps
    /// the highlight: b is true when the boxes field gains focus. For tbSingle, only the target and
    /// flags change.
    /// </summary>
    private void SetFocus(TextBlock tb)
    {
        if (tb == null)
        {
            return;
        }

        if (tb == tbDouble1 || tb == tbDouble2)
        {
            bool b;
            if (tb is { Name: nameof(tbDouble1) })
            {
                b = true;
            }
            else
            {
                b = false;
            }

            // The box panel keeps its disabled styling when boxes are off.
            if (ProxyExtField == null || ProxyExtField.BoxesEnabled)
            {
                SetVisualDoublePanel(panelDouble1, b);
                SetVisualDoubleLabel(lblDouble1, b);
                SetVisualDoubleLabel(tbDouble1, b);
            }


            SetVisualDoublePanel(panelDouble2, !b);
            SetVisualDoubleLabel(lblDouble2, !b);
            SetVisualDoubleLabel(lblDouble2_s, !b);
            SetVisualDoubleLabel(tbDouble2, !b);

            // Plus and minus buttons are shown only while the cases field is focused.
            ShowIncButtons = !b;
        }

        KeypadTargetControl = tb;
        _IsSelected = true;
        // Resetting this after focus means hasDifferentEntry and checkForChange see only edits
        // made in the newly focused field.
        KeypadTargetControlChanged = false;
    }

    /// <summary>
    /// A focused panel uses the app's AccentFillColorDefaultBrush resource, and an unfocused one is
    /// white.
    /// </summary>
    private void SetVisualDoublePanel(StackPanel panel, bool hasFocus)
    {
        panel.Background = hasFocus
            ? Application.Current.Resources["AccentFillColorDefaultBrush"] as
                SolidColorBrush
            : ColorUtils.ColorWhite;
    }

    private void SetVisualDoubleLabel(TextBlock label, bool hasFocus)
    {
        label.Foreground = hasFocus ? ColorUtils.ColorWhite : ColorUtils.ColorBlack;
    }

    private void SetVisualDoubleTextBoX(TextBox tbx, bool hasFocus)
    {
        tbx.Foreground = hasFocus ? ColorUtils.ColorWhite : ColorUtils.ColorBlack;
    }

    private void NumSingle_Tapped(object sender, TappedRoutedEventArgs e)
    {
        SetFocus(tbSingle);
    }

    private void NumDouble1_Tapped(object sender, TappedRoutedEventArgs e)
    {
        SetFocus(tbDouble1);
    }

    private void NumDouble2_Tapped(object sender, TappedRoutedEventArgs e)
    {
        SetFocus(tbDouble2);
    }

    /// <summary>
    /// Increments the whole-number value of the target text. Text that does not parse as a whole
    /// number counts as 0, so "2,5" becomes "1". SetTextValue may still reject the result if it is
    /// too long.
    /// </summary>
    private void btnIncrese_Click(object sender, RoutedEventArgs e)
    {
        var value = GetKeypadTargetControlValue();
        SetTextValue($"{value + 1}");
        // Any increment leaves a positive value, so decrease becomes available again.
        btnDecrease.IsEnabled = true;
    }

    /// <summary>
    /// For example, 1 writes 0 and disables the button. At 0 the result -1 is not written, and the
    /// button stays disabled.
    /// </summary>
    private void btnDecrease_Click(object sender, RoutedEventArgs e)
    {
        var value = GetKeypadTargetControlValue();
        value--;
        // Decrement stops at 0. The button is disabled once the value reaches 0.
        if (value >= 0)
        {
            SetTextValue($"{value}");
        }

        if (value > 0)
        {
            btnDecrease.IsEnabled = true;
        }
        else
        {
            btnDecrease.IsEnabled = false;
        }
    }

    private long GetKeypadTargetControlValue()
    {
        long result = 0;
        // Text that is not a whole number, such as a decimal or a lone "-", counts as 0.
        _ = long.TryParse(KeypadTargetControl?.Text, out result);
        return result;
    }

    private async void KeyboardAccelerator_OnInvoked(KeyboardAccelerator sender,
        KeyboardAcceleratorInvokedEventArgs args)
    {
        // args.Element is the element the accelerator belongs to. Accelerators on elements other
        // than buttons are ignored.
        var button = args.Element as Button;
        if (button != null)
        {
            Focus(FocusState.Programmatic);
            VisualStateManager.GoToState(button, "Pressed", false);
            // A short pressed-state flash gives visual feedback for keyboard shortcuts, since the
            // accelerator does not animate the button itself.
            await Task.Delay(50);
            VisualStateManager.GoToState(button, "Normal", false);
        }
    }

    /// <summary>
    /// Nested inside the control, so outside code refers to it as ExtCtrNumber.ExtCtrNumberType.
    /// Decimal and Currency are parsed the same way. Integer parses whole numbers, and CaseBox
    /// combines the cases and boxes fields into one count.
    /// </summary>
    public enum ExtCtrNumberType
    {
        Integer,
        Decimal,
        Currency,
        CaseBox
    }
}
