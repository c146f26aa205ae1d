/*
 * Models an event configuration with a start date, an end date and an event type, bound to
 * em_event_configuration__v in the constructor. IEMEventConfiguration exposes the raw values plus
 * text forms, with the date strings produced by LocalizationUtils.DateToString. The DateOnly forms
 * exist only on the class.
 */
using System.Linq.Expressions;
using SeltaVo.Localization;

namespace SeltaVo.Model.EM
{
    public interface IEMEventConfiguration : IEMObjectResponding
    {
        DateTime start_date__v { get; }

        DateTime end_date__v { get;}

        String event_type__v { get; }

        string EventType { get; }
        string StartDateString { get; }
        string EndDateString { get; }
    }

    public class MEMEventConfiguration : MEMObject, IEMEventConfiguration
    {
        public MEMEventConfiguration() : base()
        {
            this.SObjName = "em_event_configuration__v";
        }

        #region Event Configuration

        /// <summary>
        /// The default start is the latest possible date and the default end is the earliest. An
        /// unset configuration therefore has its start after its end, so a check start &lt;= d
        /// &lt;= end is false for every date d.
        /// </summary>
        private DateTime _start_date__v = DateTime.MaxValue;
        public DateTime start_date__v
        {
            get => _start_date__v;
            set => base.SetProperty(ref _start_date__v, value);
        }

        private DateTime _end_date__v = DateTime.MinValue;
        public DateTime end_date__v
        {
            get => _end_date__v;
            set => base.SetProperty(ref _end_date__v, value);
        }

        private string _event_type__v = String.Empty;
        public string event_type__v
        {
            get => _event_type__v;
            set => base.SetProperty(ref _event_type__v, value);
        }

        #endregion

        /// <summary>
        /// DateOnly.FromDateTime keeps the calendar day and drops the time of day.
        /// </summary>
        public DateOnly StartDateOnly => DateOnly.FromDateTime(this.start_date__v);

        public DateOnly EndDateOnly => DateOnly.FromDateTime(this.end_date__v);

        public string EventType => this.event_type__v;

        public string StartDateString => LocalizationUtils.DateToString(this.start_date__v);

        public string EndDateString => LocalizationUtils.DateToString(this.end_date__v);
    }
}
