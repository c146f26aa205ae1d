/*
 * Builds a display string for an MMedicalEvent's date range. The start and the end are each
 * resolved to a DateTime, formatted through LocalizationUtils.DateToString, and then joined. When
 * the EM local-time switch is on and the event has both a date and a local time, the date and the
 * local time of day are combined. Otherwise the stored time field is used, with the date alone as
 * the fallback. A missing start gives an empty string, and a missing end or one that matches the
 * start shows only the start.
 */
using Microsoft.UI.Xaml.Data;
using System;
using System.Globalization;
using SeltaVo.ConnectedMode;
using SeltaVo.Localization;
using SeltaVo.Model;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// This converter takes in the MedicalEvent and then merges the text of the 
    /// starting and ending date times into a single string. If the dates are the same
    /// they are just merged. If the dates are different they are merged along with a " - "
    /// with a new line.
    /// </summary>
    public sealed class MedicalEventMergeStartEndDateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string culture)
        {
            if (!(value is MMedicalEvent))
            {
                return string.Empty;
            }
            else
            {
                MMedicalEvent medicalEvent = value as MMedicalEvent;
                // The cloned culture is used only for values that carry a time; date-only values
                // are formatted with LocalizationUtils.Culture itself.
                CultureInfo language = LocalizationUtils.Culture?.Clone() as CultureInfo;
                string startDateText = GetStartDateText(medicalEvent, language);
                string endDateText = GetEndDateText(medicalEvent, language);

                // Equality is checked on the formatted text, so two different instants that format
                // the same way still show as the start alone.
                return string.IsNullOrEmpty(startDateText)
                           ? string.Empty
                           : string.IsNullOrEmpty(endDateText) || startDateText == endDateText
                                          ? startDateText
                                          : startDateText + " - " + Environment.NewLine + endDateText;
            }
        }

        /// <summary>
        /// When no time field is set, dateTime can only have come from start_date__v, so
        /// start_date__v.Value is non-null whenever this branch is reached.
        /// </summary>
        private string GetStartDateText(MMedicalEvent medicalEvent, CultureInfo cultureInfo)
        {
            DateTime? dateTime = GetStartDateTime(medicalEvent);
            return dateTime.HasValue
                        ? HasStartTimeValue(medicalEvent)
                               ? LocalizationUtils.DateToString(dateTime.Value, cultureInfo)
                               : LocalizationUtils.DateToString(medicalEvent.start_date__v.Value, LocalizationUtils.Culture)
                        : string.Empty;
        }

        private string GetEndDateText(MMedicalEvent medicalEvent, CultureInfo cultureInfo)
        {
            DateTime? dateTime = GetEndDateTime(medicalEvent);
            return dateTime.HasValue
                        ? HasEndTimeValue(medicalEvent)
                               ? LocalizationUtils.DateToString(dateTime.Value, cultureInfo)
                               : LocalizationUtils.DateToString(medicalEvent.end_date__v.Value, LocalizationUtils.Culture)
                        : string.Empty;
        }

        /// <summary>
        /// A time counts as present when either start_time__v or start_time_local__v is set,
        /// whatever the local-time switch says.
        /// </summary>
        private bool HasStartTimeValue(MMedicalEvent medicalEvent)
        {
            return medicalEvent.start_time__v != null
                        ? true
                        : medicalEvent.start_time_local__v != null
                               ? true
                               : false;
        }

        /// <summary>
        /// This applies the same rule to end_time__v and end_time_local__v.
        /// </summary>
        private bool HasEndTimeValue(MMedicalEvent medicalEvent)
        {
            return medicalEvent.end_time__v != null
                        ? true
                        : medicalEvent.end_time_local__v != null
                               ? true
                               : false;
        }

        private DateTime? GetStartDateTime(MMedicalEvent medicalEvent)
        {
            if (EMSwitchManager.Instance.DisplayLocalTimeIsEnabled())
            {
                DateTime? date = medicalEvent.start_date__v;
                DateTime? time = medicalEvent.start_time_local__v;
                if (date.HasValue && time.HasValue)
                {
                    // This keeps only the calendar day of start_date__v and adds the time of day
                    // from start_time_local__v; for example, a 09:30 local time gives the start
                    // date at 09:30, discarding any time component start_date__v carried.
                    return date.Value.Date.Add(time.Value.TimeOfDay);
                }
            }

            // With the switch off, or with either local part missing, start_time__v wins and
            // start_date__v is the fallback; if both are null the result is null and the text is
            // empty.
            return medicalEvent.start_time__v ?? medicalEvent.start_date__v;
        }

        private DateTime? GetEndDateTime(MMedicalEvent medicalEvent)
        {
            if (EMSwitchManager.Instance.DisplayLocalTimeIsEnabled())
            {
                DateTime? date = medicalEvent.end_date__v;
                DateTime? time = medicalEvent.end_time_local__v;
                if (date.HasValue && time.HasValue)
                {
                    // The end is resolved the same way as the start, from the end date and end
                    // local time.
                    return date.Value.Date.Add(time.Value.TimeOfDay);
                }
            }

            // If both end fields are null, the end text is empty and the converter shows the start
            // alone.
            return medicalEvent.end_time__v ?? medicalEvent.end_date__v;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string culture)
        {
            return null;
        }
    }
}
