/*
 * Defines the bindable surface of a numeric keypad control: dependency properties for the keypad
 * type, the entered values, labels, digit limits and delivery modes, plus read-only flags derived
 * from KeypadType. The keypad type decides the layout. Integer, Decimal and Currency use a single
 * value box, while CaseBox carries separate ValueCase and ValueBox values with ValueBoxPerCase
 * alongside them. Changes to KeypadType, ValueBoxPerCase, ValueBox and ValueCase go through their
 * change callbacks, and a change to either Scale or MaxDigits calls SetMaxDigits on the instance.
 * Localized labels are read from the message catalog each time they are read.
 */
namespace SeltaVo.View.Controls
{
    using System;
    using System.Reactive.Disposables;
    using CommunityToolkit.WinUI.Collections;
    using Microsoft.Graphics.Display;
    using Microsoft.UI;
    using Microsoft.UI.Composition;
    using Microsoft.UI.Dispatching;
    using Microsoft.UI.Input;
    using Microsoft.UI.Text;
    using Microsoft.UI.Xaml;
    using Microsoft.UI.Xaml.Automation;
    using Microsoft.UI.Xaml.Automation.Peers;
    using Microsoft.UI.Xaml.Controls;
    using Microsoft.UI.Xaml.Controls.Primitives;
    using Microsoft.UI.Xaml.Data;
    using Microsoft.UI.Xaml.Input;
    using Microsoft.UI.Xaml.Media;
    using Microsoft.UI.Xaml.Media.Animation;
    using SeltaVo.Model;
    using SeltaVo.View.Utility;
    using Microsoft.Graphics.Canvas;
    using Windows.Graphics.Printing;

    public sealed partial class ExtCtrNumber : ExtControlBase
    {
        /// <summary>
        /// A plain CLR property, not a dependency property, so XAML can set it but a binding cannot
        /// target it; it defaults to false.
        /// </summary>
        public bool UpdateValueNumberImmediately { get; set; } = false;
        #region Localized Label
        /// <summary>
        /// Reads the decimal separator label from the message catalog on every access, so a
        /// language change shows up on the next read.
        /// </summary>
        public string LabelDecimal { get => TortenexMessages.Dot; }
        /// <summary>
        /// Localized decimal-zero label, also read from the message catalog on every access.
        /// </summary>
        public string LabelDecimalZero { get => TortenexMessages.ExtFLD_NUMBER_KEYPAD_TITLE_DECIMAL_ZERO; }
        #endregion

 #region Dependency Properties

        /// <summary>
        /// Default is null, so a keypad with no title set shows no title text.
        /// </summary>
        public static readonly DependencyProperty LabelTitleProperty =
            DependencyProperty.Register(
                nameof(LabelTitle),
                typeof(string),
                typeof(ExtCtrNumber),
                new PropertyMetadata(default(string)));

        public string LabelTitle
        {
            get { return (string)GetValue(LabelTitleProperty); }
            set { SetValue(LabelTitleProperty, value); }
        }

        public static readonly DependencyProperty HasTitleProperty =
            DependencyProperty.Register(
                nameof(HasTitle),
                typeof(bool),
                typeof(ExtCtrNumber),
                new PropertyMetadata(default(bool)));

        /// <summary>
        /// There is no public setter: the value changes only through SetValue or a binding on
        /// HasTitleProperty, and it starts as false.
        /// </summary>
        public bool HasTitle
        {
            get { return (bool)GetValue(HasTitleProperty); }
        }

        /// <summary>
        /// Registered with OnKeypadTypePropertyChanged, so each change of keypad type runs that
        /// callback; the default is the zero value of ExtCtrNumberType.
        /// </summary>
        public static readonly DependencyProperty KeypadTypeProperty =
            DependencyProperty.Register(nameof(KeypadType), typeof(ExtCtrNumberType), typeof(ExtCtrNumber), new PropertyMetadata(default(ExtCtrNumberType), OnKeypadTypePropertyChanged));

        public ExtCtrNumberType KeypadType
        {
            get { return (ExtCtrNumberType)GetValue(KeypadTypeProperty); }
            set { SetValue(KeypadTypeProperty, value); }
        }

        /// <summary>
        /// Defaults to false, so negative input is off unless a caller turns it on.
        /// </summary>
        public static readonly DependencyProperty AllowNegativeNumberProperty =
            DependencyProperty.Register(
                                    nameof(AllowNegativeNumber),
                                    typeof(bool),
                                    typeof(ExtCtrNumber),
                                    new PropertyMetadata(default(bool)));

        public bool AllowNegativeNumber
        {
            get { return (bool)GetValue(AllowNegativeNumberProperty); }
            set { SetValue(AllowNegativeNumberProperty, value); }
        }

        /// <summary>
        /// Defaults to false.
        /// </summary>
        public static readonly DependencyProperty ShowIncButtonsProperty =
                DependencyProperty.Register(
                    nameof(ShowIncButtons),
                    typeof(bool),
                    typeof(ExtCtrNumber),
                    new PropertyMetadata(default(bool)));

        public bool ShowIncButtons
        {
            get { return (bool)GetValue(ShowIncButtonsProperty); }
            set { SetValue(ShowIncButtonsProperty, value); }
        }

        /// <summary>
        /// These four flags are recomputed from KeypadType on every read and are mutually
        /// exclusive, because each compares against a different enum value.
        /// </summary>
        public bool IsKeypadTypeInteger
        {
            get => KeypadType == ExtCtrNumberType.Integer;
        }

        public bool IsKeypadTypeDecimal
        {
            get => KeypadType == ExtCtrNumberType.Decimal;
        }

        public bool IsKeypadTypeCurrency
        {
            get => KeypadType == ExtCtrNumberType.Currency;
        }

        public bool IsKeypadTypeCaseBox
        {
            get => KeypadType == ExtCtrNumberType.CaseBox;
        }

        /// <summary>
        /// True for Currency, Decimal and Integer; CaseBox, and any other ExtCtrNumberType value,
        /// gives false.
        /// </summary>
        public bool IsSingleTextBox
        {
            get => IsKeypadTypeCurrency || IsKeypadTypeDecimal || IsKeypadTypeInteger;
        }

        /// <summary>
        /// Only Currency and Decimal accept a fractional part; Integer and CaseBox do not.
        /// </summary>
        public bool AllowDecimal
        {
            get => KeypadType == ExtCtrNumberType.Currency || KeypadType == ExtCtrNumberType.Decimal;
        }

        /// <summary>
        /// Registered with OnValueBoxPerCasePropertyChanged; defaults to 0.
        /// </summary>
        public static readonly DependencyProperty ValueBoxPerCaseProperty =
            DependencyProperty.Register(
                nameof(ValueBoxPerCase),
                typeof(int),
                typeof(ExtCtrNumber),
                new PropertyMetadata(default(int), OnValueBoxPerCasePropertyChanged));

        public int ValueBoxPerCase
        {
            get { return (int)GetValue(ValueBoxPerCaseProperty); }
            set { SetValue(ValueBoxPerCaseProperty, value); }
        }

        /// <summary>
        /// The default is the decimal literal 0.0M because a dependency property's default must
        /// match its registered type; a double 0.0 would not match decimal.
        /// </summary>
        public static readonly DependencyProperty ValueBoxProperty =
            DependencyProperty.Register(
                    nameof(ValueBox),
                    typeof(decimal),
                    typeof(ExtCtrNumber),
                    new PropertyMetadata(0.0M, OnValueBoxPropertyChanged));

        /// <summary>
        /// Registered with OnValueBoxPropertyChanged, so each new value runs that callback.
        /// </summary>
        public decimal ValueBox
        {
            get { return (decimal)GetValue(ValueBoxProperty); }
            set { SetValue(ValueBoxProperty, value); }
        }

        /// <summary>
        /// Uses the same decimal default as ValueBox and runs OnValueCasePropertyChanged when the
        /// value changes.
        /// </summary>
        public static readonly DependencyProperty ValueCaseProperty =
            DependencyProperty.Register(
                    nameof(ValueCase),
                    typeof(decimal),
                    typeof(ExtCtrNumber),
                    new PropertyMetadata(0.0M, OnValueCasePropertyChanged));

        public decimal ValueCase
        {
            get { return (decimal)GetValue(ValueCaseProperty); }
            set { SetValue(ValueCaseProperty, value); }
        }

        public static readonly DependencyProperty LabelCaseProperty =
            DependencyProperty.Register(
                nameof(LabelCase),
                typeof(string),
                typeof(ExtCtrNumber),
                new PropertyMetadata(default(string)));

        public string LabelCase
        {
            get { return (string)GetValue(LabelCaseProperty); }
            set { SetValue(LabelCaseProperty, value); }
        }

        public static readonly DependencyProperty LabelCaseSecondaryProperty =
            DependencyProperty.Register(
                nameof(LabelCaseSecondary),
                typeof(string),
                typeof(ExtCtrNumber),
                new PropertyMetadata(default(string)));

        public string LabelCaseSecondary
        {
            get { return (string)GetValue(LabelCaseSecondaryProperty); }
            set { SetValue(LabelCaseSecondaryProperty, value); }
        }

        public static readonly DependencyProperty LabelBoxProperty =
            DependencyProperty.Register(
                nameof(LabelBox),
                typeof(string),
                typeof(ExtCtrNumber),
                new PropertyMetadata(default(string)));

        public string LabelBox
        {
            get { return (string)GetValue(LabelBoxProperty); }
            set { SetValue(LabelBoxProperty, value); }
        }

        /// <summary>
        /// Holds a reference to a TextBlock, default null; the property only stores it.
        /// </summary>
        public static readonly DependencyProperty KeypadTargetControlProperty =
            DependencyProperty.Register(
                nameof(KeypadTargetControl),
                typeof(Microsoft.UI.Xaml.Controls.TextBlock),
                typeof(ExtCtrNumber),
                new PropertyMetadata(default(Microsoft.UI.Xaml.Controls.TextBlock)));

        public Microsoft.UI.Xaml.Controls.TextBlock KeypadTargetControl
        {
            get { return (Microsoft.UI.Xaml.Controls.TextBlock)GetValue(KeypadTargetControlProperty); }
            set { SetValue(KeypadTargetControlProperty, value); }
        }

        public ExtField ProxyExtField
        {
            get { return (ExtField)GetValue(ProxyExtFieldProperty); }
            set { SetValue(ProxyExtFieldProperty, value); }
        }

        /// <summary>
        /// The wrapper reads IsDeliveryWizardModeProperty, which is declared below it. This is fine
        /// because the static field is set when the type initializes, before any instance exists.
        /// </summary>
        public bool IsDeliveryWizardMode
        {
            get { return (bool)GetValue(IsDeliveryWizardModeProperty); }
            set { SetValue(IsDeliveryWizardModeProperty, value); }
        }

        public static readonly DependencyProperty IsDeliveryWizardModeProperty =
            DependencyProperty.Register(
                nameof(IsDeliveryWizardMode),
                typeof(bool),
                typeof(ExtCtrNumber),
                new PropertyMetadata(default(bool)));

        /// <summary>
        /// Same pattern as IsDeliveryWizardMode: a bool dependency property, default false, with
        /// its field declared after the wrapper.
        /// </summary>
        public bool IsDeliverySplit
        {
            get { return (bool)GetValue(IsDeliverySplitProperty); }
            set { SetValue(IsDeliverySplitProperty, value); }
        }

        public static readonly DependencyProperty IsDeliverySplitProperty =
            DependencyProperty.Register(
                nameof(IsDeliverySplit),
                typeof(bool),
                typeof(ExtCtrNumber),
                new PropertyMetadata(default(bool)));

        /// <summary>
        /// Both Scale and MaxDigits use an inline callback that casts the sender to ExtCtrNumber
        /// and calls SetMaxDigits, so changing either one reruns the same routine; both default to
        /// 0.
        /// </summary>
        public static readonly DependencyProperty ScaleProperty =
            DependencyProperty.Register(
                nameof(Scale),
                typeof(int),
                typeof(ExtCtrNumber),
                new PropertyMetadata(0, (obj, e) => ((ExtCtrNumber)obj).SetMaxDigits()));

        public int Scale
        {
            get { return (int)GetValue(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }

        public static readonly DependencyProperty MaxDigitsProperty =
            DependencyProperty.Register(
                nameof(MaxDigits),
                typeof(int),
                typeof(ExtCtrNumber),
                new PropertyMetadata(0, (obj, e) => ((ExtCtrNumber)obj).SetMaxDigits()));
        public int MaxDigits
        {
            get { return (int)GetValue(MaxDigitsProperty); }
            set { SetValue(MaxDigitsProperty, value); }
        }
        #endregion
    }
}
