using System;

namespace SeltaVo.Model
{
    /// <summary>
    /// Represents an alert_user_action__v record.
    /// </summary>
    public class MAlertUserAction : SObject
    {

        private bool _mayEdit;
        private bool _isLocked;
        private string _alert__v;
        private string _external_id__v;
        private string _user__v;
        private bool _dismissed__v;

        public MAlertUserAction() : base()
        {
            this.SObjName = "alert_user_action__v";
        }

        /// <summary>
        /// boolean indicating if this record can be edited. </summary>
        public bool MayEdit
        {
            get
            {
                return this._mayEdit;
            }
            set
            {
                if (this._mayEdit != value)
                {
                    this._mayEdit = value;
                    RaisePropertyChanged("MayEdit");
                }
            }
        }

        /// <summary>
        /// Boolean indicating if this record is locked. </summary>
        public bool IsLocked
        {
            get
            {
                return this._isLocked;
            }
            set
            {
                if (this._isLocked != value)
                {
                    this._isLocked = value;
                    RaisePropertyChanged("IsLocked");
                }
            }
        }

        /// <summary>
        /// Gets or sets the alert__v property. </summary>
        /// <returns> the alert in relationship to which this alert_user_action__v has meaning. </returns>
        public string alert__v
        {
            get { return this._alert__v; }
            set
            {
                if (this._alert__v != value)
                {
                    this._alert__v = value;
                    RaisePropertyChanged("alert__v");
                }
            }
        }

        /// <summary>
        /// Gets or sets the external_id__v property.
        /// </summary>
        public string external_id__v
        {
            get { return this._external_id__v; }
            set
            {
                if (this._external_id__v != value)
                {
                    this._external_id__v = value;
                    RaisePropertyChanged("external_id__v");
                }
            }
        }

        /// <summary>
        /// Gets or sets the user__v property.
        /// </summary>
        /// <returns>The Id of the user whose actions are described by this record.</returns>
        public string user__v
        {
            get { return this._user__v; }
            set
            {
                if (this._user__v != value)
                {
                    this._user__v = value;
                    RaisePropertyChanged("user__v");
                }
            }
        }

        /// <summary>
        /// Gets or sets the dismissed__v property.
        /// </summary>
        /// <returns>Indicates whether the user has dismissed the alert.</returns>
        public bool dismissed__v
        {
            get { return this._dismissed__v; }
            set
            {
                if (this._dismissed__v != value)
                {
                    this._dismissed__v = value;
                    RaisePropertyChanged("dismissed__v");
                }
            }
        }

    }
}
