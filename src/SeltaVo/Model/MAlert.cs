using System;

namespace SeltaVo.Model
{
    /// <summary>
    /// Represents an alert that is stored in the alert__v object.
    /// </summary>
    public class MAlert : SObject
    {

        /// <summary>
        /// Values stored in priority__v. The setter does not restrict priority to these constants.
        /// </summary>
        public const string AlertPriorityNormal = "normal__v";
        public const string AlertPriorityImportant = "important__v";
        public const string AlertPriorityUrgent = "urgent__v";

        private bool _mayEdit;
        private bool _isLocked;
        private string _alert_text__v;
        private string _priority__v;
        private string _link_reference__v;
        private string _link_reference_long__v;
        private bool _dismissible__v;
        private DateTime? _activation_date__v;
        private DateTime? _expiration_date__v;

        public MAlert() : base()
        {
            this.SObjName = "alert__v";
        }

        /// <summary>
        /// boolean indicating if this alert can be edited. </summary>
        public bool MayEdit
        {
            get
            {
                return this._mayEdit;
            }
            set
            {
                // SetProperty handles the change check and notification, unlike the hand-written
                // setters in the other models.
                base.SetProperty<bool>(ref this._mayEdit, value, "MayEdit");
            }
        }

        /// <summary>
        /// Boolean indicating if this alert is locked. </summary>
        public bool IsLocked
        {
            get
            {
                return this._isLocked;
            }
            set
            {
                base.SetProperty<bool>(ref this._isLocked, value, "IsLocked");
            }
        }

        /// <summary>
        /// Gets or sets the alert_text__v property. </summary>
        /// <returns> the text of the alert. </returns>
        public string alert_text__v
        {
            get { return this._alert_text__v; }
            set
            {
                base.SetProperty<string>(ref this._alert_text__v, value, "alert_text__v");
            }
        }

        /// <summary>
        /// Gets or sets the priority__v property. </summary>
        /// <returns> the priority of the alert. </returns>
        public string priority__v
        {
            get { return this._priority__v; }
            set
            {
                base.SetProperty<string>(ref this._priority__v, value, "priority__v");
            }
        }

        /// <summary>
        /// Gets or sets the link_reference__v property. </summary>
        public string link_reference__v
        {
            get { return this._link_reference__v; }
            set
            {
                base.SetProperty<string>(ref this._link_reference__v, value, "link_reference__v");
            }
        }

        /// <summary>
        /// Gets or sets the link_reference_long__v property. </summary>
        public string link_reference_long__v
        {
            get { return this._link_reference_long__v; }
            set
            {
                base.SetProperty<string>(ref this._link_reference_long__v, value, "link_reference_long__v");
            }
        }

        /// <summary>
        /// Gets or sets the dismissible__v property.
        /// </summary>
        public bool dismissible__v
        {
            get { return this._dismissible__v; }
            set
            {
                base.SetProperty<bool>(ref this._dismissible__v, value, "dismissible__v");
            }
        }

        /// <summary>
        /// Null means no activation date is set. Nothing in this class compares these dates or
        /// enforces activation before expiration.
        /// </summary>
        public DateTime? activation_date__v
        {
            get
            {
                return this._activation_date__v;
            }
            set
            {
                base.SetProperty<DateTime?>(ref this._activation_date__v, value, "activation_date__v");
            }
        }

        public DateTime? expiration_date__v
        {
            get
            {
                return this._expiration_date__v;
            }
            set
            {
                base.SetProperty<DateTime?>(ref this._expiration_date__v, value, "expiration_date__v");
            }
        }
    }
}
