/*
 * A templated spin-box control that holds a nullable decimal Value and keeps it in step with the
 * text of an input box. Typed text goes through UpdateValueFromText, which parses it with the
 * formatting culture, scales percent input, then rounds and clamps it before assigning Value.
 * Every Value change raises ValueChanged and, unless the change started inside a sync step,
 * rewrites the text through UpdateTextFromValue. While the box has focus it shows a plain editable
 * number; otherwise it shows number, currency or percent formatting. Out-of-range, over-precise or
 * unparseable input shows a timed error teaching tip. The _isUpdating flag stops the two sync
 * directions from re-entering each other. Nothing is synced until OnApplyTemplate has found the
 * input box.
 */
using System.Globalization;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Utilities;
using Windows.System;
using SeltaVo.Localization;

namespace SeltaVo.View.Controls;

/// <summary>
/// OnApplyTemplate looks these four parts up by name; a part missing from the template is left null
/// and its wiring is skipped.
/// </summary>
[TemplatePart(Name = "UpSpinButton", Type = typeof(RepeatButton))]
[TemplatePart(Name = "DownSpinButton", Type = typeof(RepeatButton))]
[TemplatePart(Name = "InputBox", Type = typeof(TortenexTextBox))]
[TemplatePart(Name = "ErrorTeachingTip", Type = typeof(TeachingTip))]
public class NumericControl : Control
{
    private RepeatButton _upButton;
    private RepeatButton _downButton;
    private TortenexTextBox _inputBox;
    private TeachingTip _errorTeachingTip;
    /// <summary>
    /// Set while a sync method writes Value or text, so the Value callback and the property
    /// callbacks don't start a second sync in the middle of one.
    /// </summary>
    private bool _isUpdating;
    /// <summary>
    /// Cancels the pending five-second auto-close of the error tip, either when a newer message
    /// replaces it or when the tip is closed.
    /// </summary>
    private CancellationTokenSource? _errorTeachingTipCts;

    /// <summary>
    /// Every change is routed to ValuePropertyChangedCallBack, which notifies listeners and
    /// refreshes the text.
    /// </summary>
    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register(nameof(Value), typeof(decimal), typeof(NumericControl),
            new PropertyMetadata(null, ValuePropertyChangedCallBack));

    public static readonly DependencyProperty SmallChangeProperty =
        DependencyProperty.Register(nameof(SmallChange), typeof(decimal), typeof(NumericControl),
            new PropertyMetadata(1m));

    public static readonly DependencyProperty LargeChangeProperty =
        DependencyProperty.Register(nameof(LargeChange), typeof(decimal), typeof(NumericControl),
            new PropertyMetadata(10m));

    public static readonly DependencyProperty MinimumProperty =
        DependencyProperty.Register(nameof(Minimum), typeof(decimal), typeof(NumericControl),
            new PropertyMetadata(decimal.MinValue));

    public static readonly DependencyProperty MaximumProperty =
        DependencyProperty.Register(nameof(Maximum), typeof(decimal), typeof(NumericControl),
            new PropertyMetadata(decimal.MaxValue));

    /// <summary>
    /// Selects the display form. In Percent mode it also makes parsed and stepped input count in
    /// percentage points while Value keeps the fraction.
    /// </summary>
    public static readonly DependencyProperty NumericControlTextFormattingProperty =
        DependencyProperty.Register(nameof(NumericControlTextFormatting),
            typeof(NumericControlTextFormatting), typeof(NumericControl),
            new PropertyMetadata(NumericControlTextFormatting.Default, OnTextNumberFormatPropertyChanged));

    /// <summary>
    /// When this is null, every formatting and parsing step falls back to
    /// LocalizationUtils.Culture.
    /// </summary>
    public static readonly DependencyProperty FormattingCultureProperty =
        DependencyProperty.Register(nameof(FormattingCulture), typeof(CultureInfo), typeof(NumericControl),
            new PropertyMetadata(null, OnTextCulturePropertyChanged));
    
    public static readonly DependencyProperty MinimumDecimalPlacesProperty =
        DependencyProperty.Register(nameof(MinimumDecimalPlaces), typeof(int), typeof(NumericControl),
            new PropertyMetadata(0, OnMinimumDecimalPlacesPropertyChanged));
    
    /// <summary>
    /// The rounding limit RoundAndClampValue applies to every committed value; it is also the
    /// precision used for the bounds in range messages.
    /// </summary>
    public static readonly DependencyProperty MaximumDecimalPlacesProperty =
        DependencyProperty.Register(nameof(MaximumDecimalPlaces), typeof(int), typeof(NumericControl),
            new PropertyMetadata(9, OnMaximumDecimalPlacesPropertyChanged));
    
    public static readonly DependencyProperty FieldLabelProperty =
        DependencyProperty.Register(nameof(FieldLabel), typeof(string), typeof(NumericControl),
            new PropertyMetadata(string.Empty));

    /// <summary>
    /// Decides which message appears when rounding drops digits: the decimal-places message, or the
    /// range message when false.
    /// </summary>
    public static readonly DependencyProperty ShowDecimalErrorProperty =
        DependencyProperty.Register(nameof(ShowDecimalError), typeof(bool), typeof(NumericControl),
            new PropertyMetadata(true));
    
    // ReSharper disable once InconsistentNaming
    private static void ValuePropertyChangedCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is NumericControl control)
        {
            // Raised for every change, including those made from typing or stepping, with the new
            // value passed as the sender argument.
            control.ValueChanged?.Invoke(e.NewValue, EventArgs.Empty);
            // A change made by UpdateValueFromText is skipped here because that method rewrites
            // the text itself once Value is final.
            if (!control._isUpdating)
            {
                control.UpdateTextFromValue();
            }
        }
    }
    
    public decimal? Value
    {
        get => (decimal?) GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }
    
    public decimal SmallChange
    {
        get => (decimal) GetValue(SmallChangeProperty);
        set => SetValue(SmallChangeProperty, value);
    }
    
    public decimal LargeChange
    {
        get => (decimal) GetValue(LargeChangeProperty);
        set => SetValue(LargeChangeProperty, value);
    }
    
    public decimal Minimum
    {
        get => (decimal) GetValue(MinimumProperty);
        set => SetValue(MinimumProperty, value);
    }

    public decimal Maximum
    {
        get => (decimal) GetValue(MaximumProperty);
        set => SetValue(MaximumProperty, value);
    }
    
    public NumericControlTextFormatting NumericControlTextFormatting
    {
        get => (NumericControlTextFormatting) GetValue(NumericControlTextFormattingProperty);
        set => SetValue(NumericControlTextFormattingProperty, value);
    }

    public CultureInfo FormattingCulture
    {
        get => (CultureInfo) GetValue(FormattingCultureProperty);
        set => SetValue(FormattingCultureProperty, value);
    }
    
    public int MinimumDecimalPlaces
    {
        get => (int) GetValue(MinimumDecimalPlacesProperty);
        set => SetValue(MinimumDecimalPlacesProperty, value);
    }
    
    public int MaximumDecimalPlaces
    {
        get => (int) GetValue(MaximumDecimalPlacesProperty);
        set => SetValue(MaximumDecimalPlacesProperty, value);
    }

    public string FieldLabel
    {
        get => (string) GetValue(FieldLabelProperty);
        set => SetValue(FieldLabelProperty, value);
    }

    public bool ShowDecimalError
    {
        get => (bool) GetValue(ShowDecimalErrorProperty);
        set => SetValue(ShowDecimalErrorProperty, value);
    }

    public event EventHandler ValueChanged;

    public NumericControl()
    {
        this.DefaultStyleKey = typeof(NumericControl);
    }

    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        // Handlers are detached from the previous template's parts so that applying a template
        // again doesn't leave double subscriptions.
        if (_inputBox is not null)
        {
            _inputBox.LostFocus -= OnInputBoxLostFocus;
            _inputBox.GotFocus -= OnInputBoxGotFocus;
        }

        // PreviewKeyDown is hooked on the control itself, so the keys are seen wherever focus is
        // inside it, the spin buttons included.
        PreviewKeyDown -= OnInputBoxKeyDown;
        
        if (_upButton is not null)
        {
            _upButton.Click -= OnUpButtonClick;
        }
        
        if (_downButton is not null)
        {
            _downButton.Click -= OnDownButtonClick;
        }

        if (_errorTeachingTip is not null)
        {
            _errorTeachingTip.Closed -= ErrorTeachingTipOnClosed;
        }
        
        _upButton = GetTemplateChild("UpSpinButton") as RepeatButton;
        _downButton = GetTemplateChild("DownSpinButton") as RepeatButton;
        _inputBox = GetTemplateChild("InputBox") as TortenexTextBox;
        _errorTeachingTip = GetTemplateChild("ErrorTeachingTip") as TeachingTip;


        if (_inputBox is not null)
        {
            _inputBox.LostFocus += OnInputBoxLostFocus;
            _inputBox.GotFocus += OnInputBoxGotFocus;
        }
            
        PreviewKeyDown += OnInputBoxKeyDown;
        
        // Shows any Value that was set before the template was applied.
        UpdateTextFromValue();
        
        if (_upButton is not null)
        {
            _upButton.Click += OnUpButtonClick;
        }
        
        if (_downButton is not null)
        {
            _downButton.Click += OnDownButtonClick;
        }

        if (_errorTeachingTip is not null)
        {
            // The tip is anchored to the whole control rather than to the input box.
            _errorTeachingTip.Target = this;
            _errorTeachingTip.Closed += ErrorTeachingTipOnClosed;
        }
    }

    private void ErrorTeachingTipOnClosed(TeachingTip sender, TeachingTipClosedEventArgs args)
    {
        // Cancelling ends the pending delay in ShowErrorTeachingTip, so a tip the user closed is
        // not touched again by the timer.
        _errorTeachingTipCts?.Cancel();
    }

    private static void OnMaximumDecimalPlacesPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is NumericControl control && !control._isUpdating)
        {
            // The new rounding limit is applied to Value at once: editable text is reparsed, while
            // formatted display text is left alone and Value itself is rounded.
            if (control._inputBox is not null && control._inputBox.FocusState != FocusState.Unfocused)
            {
                control.UpdateValueFromText();
            }
            else
            {
                if (control.Value.HasValue)
                {
                    // Assigning Value already refreshes the text through its callback; the call
                    // below formats again so the new limit shows even when rounding left Value
                    // unchanged.
                    control.Value = control.RoundAndClampValue(control.Value.Value);
                }
                control.UpdateTextFromValue();
            }
        }
    }
    
    private static void OnTextCulturePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is NumericControl control && !control._isUpdating)
        {
            control.UpdateTextFromValue();
        }
    }
    
    private static void OnTextNumberFormatPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not NumericControl control || control._isUpdating)
        {
            return;
        }
        
        control.UpdateTextFromValue();
    }
    
    private static void OnMinimumDecimalPlacesPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is NumericControl control && !control._isUpdating)
        {
            control.UpdateTextFromValue();
        }
    }
    
    private void OnInputBoxLostFocus(object sender, RoutedEventArgs e)
    {
        // Try to update Value based on InputBox.Text,
        // update InputBox.Text from Value
        UpdateValueFromText();
    }
    
    private void OnInputBoxGotFocus(object sender, RoutedEventArgs e)
    {
        // Focus switches the text to the editable form and selects all of it, so typing replaces
        // the whole number.
        UpdateTextFromValue(true);
    }

    private void OnInputBoxKeyDown(object sender, KeyRoutedEventArgs e)
    {
        // Try to update Value based on InputBox.Text,
        // update InputBox.Text from Value
        if (e.Key == VirtualKey.Enter)
        {
            UpdateValueFromText();
            e.Handled = true;
        }
        else if (e.Key == VirtualKey.Up)
        {
            DoChange(SmallChange);
            e.Handled = true;
        }
        else if (e.Key == VirtualKey.Down)
        {
            DoChange(-SmallChange);
            e.Handled = true;
        }
        else if (e.Key == VirtualKey.PageUp)
        {
            DoChange(LargeChange);
            e.Handled = true;
        }
        else if (e.Key == VirtualKey.PageDown)
        {
            DoChange(-LargeChange);
            e.Handled = true;
        }
    }
    
    private void OnUpButtonClick(object sender, RoutedEventArgs e)
    {
        DoChange(SmallChange);
    }
    
    private void OnDownButtonClick(object sender, RoutedEventArgs e)
    {
        DoChange(-SmallChange);
    }

    private void DoChange(decimal amount)
    {
        // Typed but uncommitted text is committed first, so the step applies to what the user sees
        // rather than to an older Value.
        if (_inputBox!.FocusState != FocusState.Unfocused)
        {
            UpdateValueFromText();
        }
        
        // A null Value counts as 0. In Percent mode the amount is in percentage points, so with
        // Value 0.25 (shown as 25%) and SmallChange 1 the result is 0.26.
        Value = RoundAndClampValue((Value ?? 0) + (NumericControlTextFormatting == NumericControlTextFormatting.Percent ? amount / 100 : amount));
    }

    private void UpdateValueFromText()
    {
        if (_isUpdating || _inputBox is null)
        {
            return;
        }
        // The flag goes up before Value is written, so the Value callback won't overwrite the text
        // mid-parse.
        _isUpdating = true;

        var culture = FormattingCulture ?? LocalizationUtils.Culture;
        if (_inputBox.Text.IsNothing())
        {
            // Empty input clears Value without any range check, and no error is shown.
            Value = null;
        }
        else if (decimal.TryParse(_inputBox.Text, NumberStyles.Any, culture, out var newDecimalValue))
        {
            if (NumericControlTextFormatting == NumericControlTextFormatting.Percent)
            {
                // Typed digits are percentage points: "25" is stored as 0.25.
                newDecimalValue /= 100;
            }
            
            Value = RoundAndClampValue(newDecimalValue);
        }
        else
        {
            // Unparseable text leaves Value unchanged and shows the range message; the text is
            // then restored from Value below.
            ShowErrorTeachingTip(GetMinMaxErrorMessage());
        }

        _isUpdating = false;
        // The flag is cleared first because UpdateTextFromValue manages it itself. This rewrites
        // the typed text in canonical form, for example "7.50" becomes "7.5" with no minimum
        // decimal places.
        UpdateTextFromValue();
    }
    
    private void UpdateTextFromValue(bool fromFocus = false)
    {
        if (_inputBox is null)
        {
            return;
        }
        _isUpdating = true;

        if (!Value.HasValue)
        {
            _inputBox.Text = string.Empty;
            _isUpdating = false;
            return;
        }
        
        string formattedValue;
        var culture = FormattingCulture ?? LocalizationUtils.Culture;
        // The editable form has no group separators, and in Percent mode it shows the value times
        // 100, so 0.255 becomes "25.5". This is what UpdateValueFromText parses back.
        if (_inputBox.FocusState != FocusState.Unfocused)
        {
            formattedValue = FormatDecimalString(Value.Value, MinimumDecimalPlaces, MaximumDecimalPlaces, culture,
                NumericControlTextFormatting == NumericControlTextFormatting.Percent ? 100 : 1, false);
        }
        else
        {
            // For currency, the number of decimals is the value's real decimal count held between
            // the minimum and maximum places. For example, 12.5 with limits 0 and 9 uses "C1",
            // giving "$12.5" in en-US.
            formattedValue = NumericControlTextFormatting switch
            {
                NumericControlTextFormatting.Currency => Value.Value.ToString($"C{Math.Max(MinimumDecimalPlaces, Math.Min(MaximumDecimalPlaces, GetDecimalPlaces(Value.Value)))}", culture),
                NumericControlTextFormatting.Percent => FormatPercentString(Value.Value, MinimumDecimalPlaces, MaximumDecimalPlaces, culture),

                _ => FormatDecimalString(Value.Value, MinimumDecimalPlaces, MaximumDecimalPlaces, culture)
            };
        }
        
        _inputBox.Text = formattedValue;
        if (fromFocus)
        {
            _inputBox.SelectAll();
        }
        else
        {
            // After a write that didn't come from focus, the caret goes to the end of the new
            // text.
            _inputBox?.Select(formattedValue.Length, 0);
        }
            

        _isUpdating = false;
    }

    /// <summary>
    /// Counts the fewest places at which rounding leaves the value unchanged, so trailing zeros
    /// don't count. For 1.250, rounding to 0 gives 1 and to 1 gives 1.2, but to 2 gives 1.25, which
    /// equals 1.250, so the result is 2.
    /// </summary>
    private static int GetDecimalPlaces(decimal value)
    {
        var places = 0;
        while (value != decimal.Round(value, places))
        {
            places++;
        }
        return places;
    }

    /// <summary>
    /// The value is multiplied by 100 and its absolute value is formatted with group separators;
    /// then the culture's percent pattern places the sign and the symbol. Because the custom format
    /// uses the number decimal separator, a cloned NumberFormatInfo takes the percent decimal
    /// separator in its place.
    /// </summary>
    private string FormatPercentString(decimal value, int minimumDecimalDigits, int maximumDecimalDigits,
        CultureInfo culture)
    {
        var numberFormatInfo = (NumberFormatInfo) culture.NumberFormat.Clone();
        numberFormatInfo.NumberDecimalSeparator = numberFormatInfo.PercentDecimalSeparator;
        // The decimal part has only optional digits, so the minimum count only decides whether a
        // decimal part exists at all. For example, 0.1234 with maximum 2 formats as "12.34".
        var twoDigits = $".{new string('#', maximumDecimalDigits)}";
        var valueFormatString =
            $"#,0{(maximumDecimalDigits + minimumDecimalDigits > 0 ? twoDigits : "")}"; // "#,0.##";
        
        // The sign is left off here because the pattern chosen below places it.
        var numberValueAsString = Math.Abs(value * 100).ToString(valueFormatString, numberFormatInfo);
        
        string percentValuePattern;
        // Negative values use PercentNegativePattern. The `when value < 0m` cases are checked
        // first, so an unlisted negative pattern falls back to "-n%" and an unlisted positive one
        // to "n%".
        switch (value >= 0 ? numberFormatInfo.PercentPositivePattern : numberFormatInfo.PercentNegativePattern)
        {
            case 0 when value < 0m: // 0: -n %
                percentValuePattern = "-{0} %";
                break;
            case 1 when value < 0m: //1: -n%
                percentValuePattern = "-{0}%";
                break;
            case 2 when value < 0m: //2: -%n
                percentValuePattern = "%-{0}";
                break;
            case 3 when value < 0m: //3: %-n
                percentValuePattern = "%{0}-";
                break;
            case var _ when value < 0m: // Fallback to: -n%
                percentValuePattern = "-{0}%";
                break;
            case 0: // 0: n %
                percentValuePattern = "{0} %";
                break;
            case 1: // 1: n%
                percentValuePattern = "{0}%";
                break;
            case 2: // 2: %n
                percentValuePattern = "%{0}";
                break;
            case 3: // 3: % n
                percentValuePattern = "% {0}";
                break;
            default: // Fallback to: n%
                percentValuePattern = "{0}%";
                break;
        }

        // The patterns are written with a literal '%', which is then swapped for the culture's
        // symbol; the formatted number itself holds no '%'.
        return string.Format(percentValuePattern, numberValueAsString).Replace("%", numberFormatInfo.PercentSymbol);
    }
    
    /// <summary>
    /// Builds a custom pattern: the minimum count of required '0' digits, then optional '#' digits
    /// up to the maximum. For example, minimum 2 and maximum 4 give "#,0.00##", so 3.1 becomes
    /// "3.10" and 3.14159 becomes "3.1416". Editable text passes magnifiedFactor 100 for percent
    /// and turns separators off.
    /// </summary>
    private string FormatDecimalString(decimal value, int minimumDecimalDigits, int maximumDecimalDigits,
        CultureInfo culture, int magnifiedFactor = 1, bool showSeparators = true)
    {
        var numberFormatInfo = (NumberFormatInfo) culture.NumberFormat.Clone();
        
        decimal numberValue = value * magnifiedFactor;
        
        var formatPattern = showSeparators ? "#,0" : "0";
        var minimumDecimalDigitsPattern = new string('0', minimumDecimalDigits); 
        var maximumDecimalDigitsPattern = new string('#', Math.Max(0, maximumDecimalDigits - minimumDecimalDigits));
        // With both counts at 0, the pattern has no decimal part and the value is rounded to a
        // whole number.
        formatPattern = minimumDecimalDigits + maximumDecimalDigits > 0 ? formatPattern + $".{minimumDecimalDigitsPattern}{maximumDecimalDigitsPattern}" : formatPattern;
        
        // Negative numbers get their sign from the culture's NumberNegativePattern, for example
        // parentheses for pattern 0, instead of the plain leading minus a custom format gives.
        if (value < 0)
        {
            var numberValueAsString = Math.Abs(numberValue).ToString(formatPattern, numberFormatInfo);
            string decimalValuePattern;
            switch (value < 0 ? numberFormatInfo.NumberNegativePattern : numberFormatInfo.NumberNegativePattern)
            {
                case 0: // 0: (n)
                    decimalValuePattern = $"({numberValueAsString})";
                    break;
                case 1: // 1: -n or -$n
                    decimalValuePattern = $"-{numberValueAsString}";
                    break;
                case 2: //2: - n or - $n
                    decimalValuePattern = $"- {numberValueAsString}";
                    break;
                case 3: //3: n- or $n-
                    decimalValuePattern = $"{numberValueAsString}-";
                    break;
                case 4: //4: n -  or $n -
                    decimalValuePattern = $"{numberValueAsString} -";
                    break;
                default: // Fallback to: -n or -$n
                    decimalValuePattern = $"-{numberValueAsString}";
                    break;
            }
            return decimalValuePattern;
        }
        
        return numberValue.ToString(formatPattern, numberFormatInfo);
    }
    
    /// <summary>
    /// Rounds to MaximumDecimalPlaces away from zero, then clamps into Minimum to Maximum; the
    /// caller assigns the result. For example, with 2 places 1.005 becomes 1.01 and shows the
    /// decimal message; with range 0 to 100, 150 becomes 100 and shows the range message.
    /// </summary>
    private decimal RoundAndClampValue(decimal value)
    {
        var decimalErrorMessage = string.Empty;
        
        // Rounding comes before clamping, so the check below can tell a clamp apart from a pure
        // rounding change.
        var roundedValue = decimal.Round(value, MaximumDecimalPlaces, MidpointRounding.AwayFromZero);
        var clampedValue = Math.Max(Minimum, Math.Min(Maximum, roundedValue));
        if (clampedValue != roundedValue)
        {
            decimalErrorMessage = GetMinMaxErrorMessage();
        }
        else if (roundedValue != value)
        {
            // The place count is formatted with "N0" in the application culture before it is put
            // into the message.
            decimalErrorMessage = ShowDecimalError ? VaultCrmCommonMessageManager.GetValidateDecimalPlacesMessage.Invoke(MaximumDecimalPlaces.ToString("N0", LocalizationUtils.Culture)) : GetMinMaxErrorMessage();
        }
        if (_errorTeachingTip is not null && decimalErrorMessage.IsSomething())
        {
            ShowErrorTeachingTip(decimalErrorMessage);
        }
        return clampedValue;
    }

    /// <summary>
    /// Both bounds are formatted with MaximumDecimalPlaces as the minimum and maximum decimal
    /// count, so every allowed place is shown. The result is combined with FieldLabel into the
    /// validation message.
    /// </summary>
    private string GetMinMaxErrorMessage()
    {
        var culture = FormattingCulture ?? LocalizationUtils.Culture;
        
        var minString = NumericControlTextFormatting switch
        {
            NumericControlTextFormatting.Currency => Minimum.ToString($"C{MaximumDecimalPlaces}", culture),
            NumericControlTextFormatting.Percent => FormatPercentString(Minimum, MaximumDecimalPlaces, MaximumDecimalPlaces, culture),

            _ => FormatDecimalString(Minimum, MaximumDecimalPlaces, MaximumDecimalPlaces, culture)
        };
        
        var maxString = NumericControlTextFormatting switch
        {
            NumericControlTextFormatting.Currency => Maximum.ToString($"C{MaximumDecimalPlaces}", culture),
            NumericControlTextFormatting.Percent => FormatPercentString(Maximum, MaximumDecimalPlaces, MaximumDecimalPlaces, culture),

            _ => FormatDecimalString(Maximum, MaximumDecimalPlaces, MaximumDecimalPlaces, culture)
        };
        
        return VaultCrmCommonMessageManager.GetNumberValueValidationMessage.Invoke(minString, maxString, FieldLabel);
    }

    /// <summary>
    /// Runs on the UI thread through DispatcherHelper. The tip shows the message, and after 5000 ms
    /// it closes and clears the subtitle, unless cancellation cut the wait short. The callers don't
    /// await it.
    /// </summary>
    private async Task ShowErrorTeachingTip(string message)
    {
        if (_errorTeachingTip is null)
        {
            return;
        }
        await DispatcherHelper.CheckBeginInvokeOnUiAsync(async () =>
        {
            // The older timer is cancelled before it is replaced, so it cannot close a tip that
            // now shows a newer message.
            _errorTeachingTipCts?.Cancel();
            _errorTeachingTipCts = new CancellationTokenSource();
            
            try
            {
                _errorTeachingTip.Subtitle = message;
                _errorTeachingTip.IsOpen = true;
                await Task.Delay(5000, _errorTeachingTipCts.Token);
                _errorTeachingTip.Subtitle = string.Empty;
                _errorTeachingTip.IsOpen = false;
            }
            catch (TaskCanceledException)
            {
                // ignored
            }
        });
    }
}
