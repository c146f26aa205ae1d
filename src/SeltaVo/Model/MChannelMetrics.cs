/*
 * Represents one channel_metrics__v record as an SObject whose string and date properties all
 * route their writes through the base SetProperty helper.
 */
using System;
using SeltaVo.Model;

namespace SeltaVo.Model
{
    public class MChannelMetrics : SObject
    {
        public MChannelMetrics()
        {
            // Every instance is tied to channel_metrics__v at construction.
            this.SObjName = "channel_metrics__v";
        }

        #region Properties

        private string _account__v;

        public string account__v
        {
            get => _account__v;
            // The backing field goes by ref so SetProperty can assign it in place; any change
            // check and notification happen in that base method, not in this class.
            set => this.SetProperty(ref _account__v, value);
        }

        private string _channel_source__v;

        public string channel_source__v
        {
            get => _channel_source__v;
            set => this.SetProperty(ref _channel_source__v, value);
        }

        private string _channel_value__v;

        public string channel_value__v
        {
            get => _channel_value__v;
            set => this.SetProperty(ref _channel_value__v, value);
        }

        private string _email_activity__v;

        public string email_activity__v
        {
            get => _email_activity__v;
            set => this.SetProperty(ref _email_activity__v, value);
        }

        private string _email_delivery_error__v;

        public string email_delivery_error__v
        {
            get => _email_delivery_error__v;
            set => this.SetProperty(ref _email_delivery_error__v, value);
        }

        /// <summary>
        /// An ordinary string property here, written through the same helper as the others.
        /// </summary>
        private string _external_id__v;

        public string external_id__v
        {
            get => _external_id__v;
            set => this.SetProperty(ref _external_id__v, value);
        }

        /// <summary>
        /// Nullable, so a record with no error date keeps null rather than DateTime.MinValue.
        /// </summary>
        private DateTime? _last_email_error_date__v;

        public DateTime? last_email_error_date__v
        {
            get => _last_email_error_date__v;
            set => this.SetProperty(ref _last_email_error_date__v, value);
        }
        #endregion
    }
}
