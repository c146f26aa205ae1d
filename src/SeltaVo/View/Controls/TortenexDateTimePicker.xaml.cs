/*
 * Shows a nullable date, time or date-time as text on a button and lets the user change it through
 * a flyout popup. Clicking the button builds a TortenexDateTimePopup seeded from the current Date.
 * Saving or cancelling in the popup closes the flyout. A saved value may first pass through
 * CallBack, which can veto it, and then ConfirmationMessageFunc, which can require a warning to be
 * accepted. Every change to Date runs UpdateDisplayValue, which reformats the button text and, by
 * comparing against lastDate, raises the change events and DateChangedCommand.
 */
using System;
using System.Windows.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using SeltaVo.Localization;
using Tortenex.CrmDesktop.Views.Controls;
using Tortenex.CrmDesktop.Views.Controls.DesignSystem;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.View.Controls
{
    public sealed partial class TortenexDateTimePicker : UserControl
    {
        public static readonly DependencyProperty DateTimeEntryModeProperty =
            DependencyProperty.Register(
                "DateTimeEntryMode",
                typeof(DateTimeEntryMode),
                typeof(TortenexDateTimePicker),
                new PropertyMetadata(DateTimeEntryMode.DateTime));

        /// <summary>
        /// Date is the one property with a change callback, so every assignment that changes it,
        /// whether from a binding, the popup or Close, reaches UpdateDisplayValue.
        /// </summary>
        public static readonly DependencyProperty DateProperty =
            DependencyProperty.Register(
                "Date",
                typeof(DateTime?),
                typeof(TortenexDateTimePicker),
                new PropertyMetadata(null, OnDateChanged));

        public static DependencyProperty DateChangedCommandProperty =
            DependencyProperty.Register("DateChangedCommand", typeof(ICommand), typeof(TortenexDateTimePicker), new PropertyMetadata(null));

        public static DependencyProperty DateChangedCommandParameterProperty =
            DependencyProperty.Register("DateChangedCommandParameter", typeof(object), typeof(TortenexDateTimePicker), new PropertyMetadata(null));

        public static DependencyProperty FlyoutClosedCommandProperty =
            DependencyProperty.Register("FlyoutClosedCommand", typeof(ICommand), typeof(TortenexDateTimePicker), new PropertyMetadata(null));

        public static DependencyProperty FlyoutClosedCommandParameterProperty =
            DependencyProperty.Register("FlyoutClosedCommandParameter", typeof(object), typeof(TortenexDateTimePicker), new PropertyMetadata(null));

        /// <summary>
        /// Copied onto each popup as it is created; the picker's own display text does not read it.
        /// </summary>
        public static readonly DependencyProperty TimeZoneOverrideProperty =
            DependencyProperty.Register(
                "TimeZoneOverride",
                typeof(string),
                typeof(TortenexDateTimePicker),
                new PropertyMetadata(null));

        /// <summary>
        /// Read only when a popup is built, so a change takes effect the next time the flyout
        /// opens.
        /// </summary>
        public static readonly DependencyProperty AllowClearProperty =
            DependencyProperty.Register(
                "AllowClear",
                typeof(bool),
                typeof(TortenexDateTimePicker),
                new PropertyMetadata(true /* default is to display the 'Clear' button */));

        /// <summary>
        /// When true, DateTime mode leaves off the time-zone suffix even if LocalizationUtils says
        /// zones should be shown.
        /// </summary>
        public static readonly DependencyProperty DisableTimeZoneDisplayProperty =
            DependencyProperty.Register(
                "DisableTimeZoneDisplay",
                typeof(bool),
                typeof(TortenexDateTimePicker),
                new PropertyMetadata(false));

        public Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton DateTimeButton
        {
            get
            {
                return DTButton;
            }
        }

        /// <summary>
        /// Date value seen by the previous UpdateDisplayValue call; the next call compares against
        /// it to decide whether anything changed.
        /// </summary>
        internal System.Nullable<DateTime> lastDate;

        /// <summary>
        /// Optional: given the chosen date (DateTime.MinValue when cleared), returns the warning to
        /// show before saving, or null to save at once.
        /// </summary>
        public Func<DateTime, TortenexWarningContentHolder> ConfirmationMessageFunc;
        /// <summary>
        /// Optional hook run with the chosen value before saving; returning true discards the value
        /// and leaves Date as it was.
        /// </summary>
        public Func<System.Nullable<DateTime>, bool> CallBack;

        private TortenexDateTimePopup _popup;
        /// <summary>
        /// False until the first UpdateDisplayValue call or saved popup value; while it is false,
        /// Date_Changed is not raised.
        /// </summary>
        private bool _dateInitialized;

        public TortenexDateTimePicker()
        {
            InitializeComponent();
            // Releases the popup when the flyout closes, so each click builds a fresh one from the
            // current Date.
            flyDatePicker.Closed +=
                OnDatePickFlyoutClosed;
        }

        public TortenexDateTimePicker(DateTimeEntryMode dateTimeEntryMode)
        {
            DateTimeEntryMode = dateTimeEntryMode;
            FontSize = 14;
            InitializeComponent();
        }

        public DateTimeEntryMode DateTimeEntryMode
        {
            get
            {
                return (DateTimeEntryMode)GetValue(DateTimeEntryModeProperty);
            }

            set
            {
                SetValue(DateTimeEntryModeProperty, value);
            }
        }

        public DateTime? Date
        {
            get
            {
                return (DateTime?)GetValue(DateProperty);
            }

            set
            {
                SetValue(DateProperty, value);
            }
        }


        public ICommand DateChangedCommand
        {
            get
            {
                return (ICommand)GetValue(DateChangedCommandProperty);
            }
            set
            {
                SetValue(DateChangedCommandProperty, value);
            }
        }

        public object DateChangedCommandParameter
        {
            get
            {
                return GetValue(DateChangedCommandParameterProperty);
            }
            set
            {
                SetValue(DateChangedCommandParameterProperty, value);
            }
        }

        public ICommand FlyoutClosedCommand
        {
            get
            {
                return (ICommand)GetValue(FlyoutClosedCommandProperty);
            }
            set
            {
                SetValue(FlyoutClosedCommandProperty, value);
            }
        }

        public object FlyoutClosedCommandParameter
        {
            get
            {
                return GetValue(FlyoutClosedCommandParameterProperty);
            }
            set
            {
                SetValue(FlyoutClosedCommandParameterProperty, value);
            }
        }

        public string TimeZoneOverride
        {
            get
            {
                return (string)GetValue(TimeZoneOverrideProperty);
            }
            set
            {
                SetValue(TimeZoneOverrideProperty, value);
            }
        }

        public bool AllowClear
        {
            get
            {
                return (bool)GetValue(AllowClearProperty);
            }
            set
            {
                SetValue(AllowClearProperty, value);
            }
        }

        public bool DisableTimeZoneDisplay
        {
            get
            {
                return (bool)GetValue(DisableTimeZoneDisplayProperty);
            }
            set
            {
                SetValue(DisableTimeZoneDisplayProperty, value);
            }
        }

        private static void OnDateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            TortenexDateTimePicker picker = o as TortenexDateTimePicker;

            if (picker != null)
            {
                picker.UpdateDisplayValue();
            }
        }

        /// <summary>
        /// Date_Changed fires only for changes after the first update, whereas Date_Changed2 fires
        /// for every change, including the first value set.
        /// </summary>
        public event EventHandler Date_Changed;

        public event EventHandler Date_Changed2;

        public void UpdateDisplayValue()
        {
            //  update the display value.  
            //
            SetDisplayTextFromSelectedDate();
            // Example: with lastDate null, setting Date to 1 March makes isAltered true. If
            // _dateInitialized is still false, only Date_Changed2 and the command fire. Calling
            // again with the same 1 March later fires nothing.
            bool isAltered = (!Date.Equals(lastDate));

            // fire an event
            if (_dateInitialized)
            {
                if (!Date.Equals(lastDate))
                {
                    Date_Changed?.Invoke(this, new EventArgs());
                }
            }

            // The flag and lastDate are updated after Date_Changed but before Date_Changed2 and
            // the command run, so those later handlers already see lastDate equal to Date.
            _dateInitialized = true;
            lastDate = Date;
            if (isAltered)
            {
                Date_Changed2?.Invoke(this, new EventArgs());
            }

            if (isAltered && DateChangedCommand != null && DateChangedCommand.CanExecute(DateChangedCommandParameter))
            {
                DateChangedCommand.Execute(DateChangedCommandParameter);
            }
        }

        private void SetDisplayTextFromSelectedDate()
        {
            //  exit if no date is selected.
            //
            if (IsDateTimeDefaultOrNull(Date))
            {
                DTButton.Text = string.Empty;
                return;
            }

            //  Get the display in the format the control is configured to use (date, time, or date/time).
            //
            switch (DateTimeEntryMode)
            {
                // DateTime mode uses the "g" format, then appends ", " and the short zone name
                // unless DisableTimeZoneDisplay is set or ShouldDisplayTimeZone returns false.
                // Date mode uses "d", Time mode passes the nullable Date to TimeToString, and any
                // other mode leaves the previous text in place.
                case DateTimeEntryMode.DateTime:
                    var stringValue = LocalizationUtils.DateToString(Date.Value, "g");
                    if (!DisableTimeZoneDisplay &&
                        LocalizationUtils.ShouldDisplayTimeZone())
                    {
                        stringValue += ", " + LocalizationUtils.TimeZoneShortName(Date.Value);
                    }

                    DTButton.Text = stringValue;
                    break;

                case DateTimeEntryMode.Date:
                    DTButton.Text = LocalizationUtils.DateToString(Date.Value, "d");
                    break;

                case DateTimeEntryMode.Time:
                    DTButton.Text = LocalizationUtils.TimeToString(Date);
                    break;

                default:
                    break;
            }
        }

        public string DateTimeDisplayString
        {
            get
            {
                // Returns an empty string before InitializeComponent has created DTButton.
                if (DTButton == null)
                {
                    return string.Empty;
                }
                return DTButton?.Text ?? string.Empty;
            }
        }

        private void OnDatePickFlyoutClosed(object sender, object e)
        {
            flyDatePicker.Content = null;
            _popup = null;
        }

        private void Control_Clicked(object sender, RoutedEventArgs e)
        {
            // An empty Date opens the popup at DateTime.Now; the popup reports back through the
            // save and cancel handlers passed here.
            _popup = new TortenexDateTimePopup(IsDateTimeDefaultOrNull(Date) ? DateTime.Now : Date.Value, DateTimeEntryMode, AllowClear, TortenexDateTimePopup_ValueSaved, TortenexDateTimePopup_Cancel);
            _popup.TimeZoneOverride = TimeZoneOverride;
            flyDatePicker.Content = _popup;
        }

        private bool IsDateTimeDefaultOrNull(DateTime? dt)
        {
            // DateTime.MinValue is treated like null, so it serves as the cleared value throughout
            // the control, including an empty button text.
            return (!dt.HasValue || dt.Value == DateTime.MinValue);
        }

        /// <summary>
        /// Holds one pending date and applies it to the picker only after the user accepts a
        /// warning.
        /// </summary>
        public class ConfirmThenSave
        {
            private TortenexDateTimePicker _picker;
            private TortenexWarningContentHolder _warningContentHolder;

            private System.Nullable<DateTime> _target;

            public ConfirmThenSave(TortenexDateTimePicker picker, TortenexWarningContentHolder warningContentHolder)
            {
                _warningContentHolder = warningContentHolder;
                _picker = picker;
            }

            /// <summary>
            /// With no warning content, or no element to anchor the warning to, the date is saved
            /// immediately without asking.
            /// </summary>
            public void ConfirmToSave(System.Nullable<DateTime> target, UIElement ui)
            {
                _target = target;

                if (_warningContentHolder == null || null == ui)
                {
                    ConfirmedAction(null, null);
                    return;
                }

                // Accepting runs ConfirmedAction, which assigns the stored target to Date;
                // cancelling runs CancelAction, which leaves Date as it was.
                var w = new TortenexWarning(
                    _warningContentHolder,
                    ConfirmedAction,
                    CancelAction,
                    null,
                    true);
                w.Show(ui);
            }

            private void ConfirmedAction(object s, RoutedEventArgs e)
            {
                DoSave();
            }
            private void CancelAction(object s, RoutedEventArgs e)
            {
            }

            private void DoSave()
            {
                _picker.Date = _target;
            }

            private void ClosePickerFlyout()
            {
                _picker.CloseFlyout();
            }
        }

        /// <summary>
        /// Returns null, meaning save without asking, when no ConfirmationMessageFunc is set, when
        /// it returns null, or when it throws.
        /// </summary>
        private ConfirmThenSave AnyConfirmationFunc(System.Nullable<DateTime> dateTime)
        {
            ConfirmThenSave ret = null;
            try
            {
                if (ConfirmationMessageFunc != null)
                {
                    // A cleared value is passed as DateTime.MinValue because the function takes a
                    // non-nullable DateTime.
                    var dt = dateTime != null ? (DateTime)dateTime : DateTime.MinValue;
                    var warningContentHolder = ConfirmationMessageFunc(dt);
                    if (warningContentHolder != null)
                    {
                        ret = new ConfirmThenSave(this, warningContentHolder);
                    }
                }
            }
            catch (Exception)
            {
                ret = null;
            }
            return ret;
        }

        private void TortenexDateTimePopup_Cancel(object sender, EventArgs e)
        {
            CloseFlyout();
        }

        private void TortenexDateTimePopup_ValueSaved(object sender, EventArgsExtField e)
        {
            // The flyout is closed first, so FlyoutClosed and its command run before the new value
            // is applied or confirmed.
            CloseFlyout();
            _dateInitialized = true;

            var dateTimePopup = sender as TortenexDateTimePopup;
            if (dateTimePopup == null)
            {
                return;
            }

            // A true from CallBack stops here; with no CallBack set, the value goes on to the
            // confirmation check.
            bool reset = (CallBack != null) ? CallBack(dateTimePopup.ChangedDateValue) : false;
            if (reset)
            {
                //  user has cancelled setting the date
                //
                return;
            }

            var confirmation = AnyConfirmationFunc(dateTimePopup.ChangedDateValue);
            if (confirmation == null)
            {
                //  just save the changed value, no confirmation
                //
                Date = dateTimePopup.ChangedDateValue;
                return;
            }

            //  confirm before saving the changed value
            //
            {
                // The warning is anchored to the popup's time section; if that element is null, no
                // warning is shown and Date keeps its old value.
                var frame = dateTimePopup?.TimeSectionGridElement;
                if (frame != null)
                {
                    confirmation.ConfirmToSave(dateTimePopup.ChangedDateValue, frame);
                }
            }
        }

        private void CloseFlyout()
        {
            if (flyDatePicker != null)
            {
                flyDatePicker.Hide();
            }

            // FlyoutClosed is raised on every close, whether after a cancel or a save, and
            // FlyoutClosedCommand runs only when its CanExecute allows.
            FlyoutClosed?.Invoke(this, new EventArgs());
            if (FlyoutClosedCommand != null && FlyoutClosedCommand.CanExecute(FlyoutClosedCommandParameter))
            {
                FlyoutClosedCommand.Execute(FlyoutClosedCommandParameter);
            }
        }

        /// <summary>
        /// Lets outside code end editing. With bSave, the given date is assigned, which updates the
        /// text and raises the change notifications; the flyout then closes either way.
        /// </summary>
        public void Close(bool bSave, DateTime date)
        {
            if (bSave)
            {
                Date = date;
            }
            CloseFlyout();
        }

        public event EventHandler FlyoutClosed;
    }
}
