using AutoMapper;
using SQLite;
using System;
using System.Collections.Generic;
using SeltaVo.Repository;
using ColumnAttribute = SeltaVo.Model.Schema.ColumnAttribute;
using IgnoreAttribute = SeltaVo.Model.Schema.IgnoreAttribute;

namespace SeltaVo.Model
{
    /// <summary>
    /// Medical event; IsLocked and existing call reports or signatures decide whether it may be
    /// edited.
    /// </summary>
    public class MMedicalEvent : SObject
    {
        public const string OBJECTNAME = "medical_event__v";
        public const string NAME = "name__v";
        public const string DESCRIPTION = "description__v";
        public const string STARTDATE = "start_date__v";
        public const string ENDDATE = "end_date__v";
        public const string STARTTIME = "start_time__v";
        public const string ENDTIME = "end_time__v";
        public const string LOCATION = "location__v";
        public const string EVENTTYPE = "event_type__v";
        public const string ACCOUNT = "account__v";
        public const string ADDRESS = "address__v";
        public const string OWNERID = "ownerid__v";
        public const string OBJECTTYPE = "object_type__v";

        public MMedicalEvent()
        {
            SObjName = "medical_event__v";
        }

        #region Mapped Fields
        // do not place any more DB fields.
        private System.Nullable<System.DateTime> _start_date__v = default(System.Nullable<System.DateTime>);
        /// <summary>
        /// Start date of the event, in the user's time zone at the time of the event creation.  Also used for filters.
        /// </summary>
        [Column("start_date__v", TypeName = nameof(ColumnType.DATE))]
        public System.Nullable<System.DateTime> start_date__v
        {
            get { return _start_date__v; }
            set { SetProperty(ref _start_date__v, value); }
        }

        private System.Nullable<System.DateTime> _end_date__v = default(System.Nullable<System.DateTime>);
        /// <summary>
        /// End date of the event, in the user's time zone at the time of the event creation.  Also used for filters.
        /// </summary>
        [Column("end_date__v", TypeName = nameof(ColumnType.DATE))]
        public System.Nullable<System.DateTime> end_date__v
        {
            get { return _end_date__v; }
            set { SetProperty(ref _end_date__v, value); }
        }

        private System.Nullable<System.DateTime> _start_time_local__v = default(System.Nullable<System.DateTime>);
        /// <summary>
        /// Starting time of the event in the user’s time zone at the time of the event creation.
        /// </summary>
        [Column("start_time_local__v", TypeName = nameof(ColumnType.DATE))]
        public System.Nullable<System.DateTime> start_time_local__v
        {
            get { return _start_time_local__v; }
            set { SetProperty(ref _start_time_local__v, value); }
        }

        private System.Nullable<System.DateTime> _end_time_local__v = default(System.Nullable<System.DateTime>);
        /// <summary>
        /// Ending time of the event in the user’s time zone at the time of the event creation.
        /// </summary>
        [Column("end_time_local__v", TypeName = nameof(ColumnType.DATE))]
        public System.Nullable<System.DateTime> end_time_local__v
        {
            get { return _end_time_local__v; }
            set { SetProperty(ref _end_time_local__v, value); }
        }

        /// <summary>
        /// Start time can be null.
        /// </summary>
        private System.Nullable<System.DateTime> _start_time__v = default(System.Nullable<System.DateTime>);
        [Column("start_time__v", TypeName = nameof(ColumnType.TIME_UTC))]
        public System.Nullable<System.DateTime> start_time__v
        {
            get { return _start_time__v; }
            set { SetProperty(ref _start_time__v, value); }
        }

        /// <summary>
        /// End time can be null.
        /// </summary>
        private System.Nullable<System.DateTime> _end_time__v;
        [Column("end_time__v", TypeName = nameof(ColumnType.TIME_UTC))]
        public System.Nullable<System.DateTime> end_time__v
        {
            get { return _end_time__v; }
            set { SetProperty(ref _end_time__v, value); }
        }

        private string _description__v = default(string);
        [Column("description__v", TypeName = nameof(ColumnType.STRING))]
        public string description__v
        {
            get { return _description__v; }
            set { SetProperty(ref _description__v, value); }
        }

        private string _account__v = default(string);

        [Column("account__v", TypeName = nameof(ColumnType.REFMD))]
        [Reference(ReferenceId = "account__vr", TargetObjectName = "account__v", RefType = ReferenceType.Master)]
        public string account__v
        {
            get { return _account__v; }
            set { SetProperty(ref _account__v, value); }
        }

        private string _address__v = default(string);

        [Column("address__v", TypeName = nameof(ColumnType.REFMD))]
        [Reference(ReferenceId = "address__vr", TargetObjectName = "address__v", RefType = ReferenceType.Master)]
        public string address__v
        {
            get { return _address__v; }
            set { SetProperty(ref _address__v, value); }
        }

        private string _location = default(string);

        [Column("location__v", TypeName = nameof(ColumnType.REFMD))]
        [Reference(ReferenceId = "location__vr", TargetObjectName = "location__v", RefType = ReferenceType.Master)]
        public string location__v
        {
            get { return _location; }
            set { SetProperty(ref _location, value); }
        }

        private string _em_event__v = default(string);
        [Column("em_event__v", TypeName = nameof(ColumnType.REFERENCE))]
        [Reference(ReferenceId = "em_event__vr", RefType = ReferenceType.Soft, TargetObjectName = "em_event__v")]
        public string em_event__v
        {
            get { return _em_event__v; }
            set
            {
                SetProperty(ref this._em_event__v, value);
            }
        }

        private string _eventType = default(string);
        [Column("event_type__v", TypeName = nameof(ColumnType.PICKLIST))]
        public string event_type__v
        {
            get { return _eventType; }
            set
            {
                SetProperty(ref this._eventType, value);
            }
        }

        private string _walk_in_fields__v = default(string);
        [Column("walk_in_fields__v", TypeName = nameof(ColumnType.STRING))]
        public string walk_in_fields__v
        {
            get { return _walk_in_fields__v; }
            set
            {
                SetProperty(ref this._walk_in_fields__v, value);
            }
        }

        private string _event_display_name__v = default(string);
        [Column("event_display_name__v", TypeName = nameof(ColumnType.STRING))]
        public string event_display_name__v
        {
            get { return _event_display_name__v; }
            set
            {
                SetProperty(ref this._event_display_name__v, value);
            }
        }

        /// <summary>
        /// Set from outside after loading; a locked event is never editable, whatever the base
        /// rules say.
        /// </summary>
        private bool _isLocked = default(bool);
        /// <summary>
        /// Never persisted, this is used in other queries and display to note whether this event can be edited.
        /// </summary>
        [Ignore]
        public bool IsLocked
        {
            get { return _isLocked; }
            set { SetProperty(ref _isLocked, value); }
        }

		/// <summary>
		/// Starts as an empty string rather than null so filters compare without a null check.
		/// </summary>
		private string _primaryProduct = string.Empty;
		/// <summary>
		/// used for filters.   Internal use only.
		/// Value: primary product or product collateral name
		/// </summary>
		[Column("primary_product__v", TypeName = nameof(ColumnType.STRING))]
        public string primary_product__v
        {
            get { return _primaryProduct; }
            set
            {
                SetProperty(ref _primaryProduct, value);
            }
        }

        private string _secondaryProduct = string.Empty;
		/// <summary>
		/// used for filters.   Internal use only.
		/// Value: secondary product or product collateral name
		/// </summary>
		[Column("secondary_product__v", TypeName = nameof(ColumnType.STRING))]
        public string secondary_product__v
        {
            get { return _secondaryProduct; }
            set
            {
                SetProperty(ref _secondaryProduct, value);
            }
        }

        private string _account_attendee_fields__v = default(string);
        /// <summary>
        /// Persisted for sync.  Used to determine whether to include attendee fields for event creation
        /// </summary>
        [Column("account_attendee_fields__v", TypeName = nameof(ColumnType.STRING))]
        public string account_attendee_fields__v
        {
            get { return _account_attendee_fields__v; }
            set
            {
                SetProperty(ref _account_attendee_fields__v, value);
            }
        }

        private string _contact_attendee_fields__v = default(string);
        /// <summary>
        /// Persisted for sync.  Used to determine whether to include attendee fields for event creation
        /// </summary>
        [Column("contact_attendee_fields__v", TypeName = nameof(ColumnType.STRING))]
        public string contact_attendee_fields__v
        {
            get { return _contact_attendee_fields__v; }
            set
            {
                SetProperty(ref _contact_attendee_fields__v, value);
            }
        }

        private string _user_attendee_fields__v = default(string);
        /// <summary>
        /// Persisted for sync.  Used to determine whether to include attendee fields for event creation
        /// </summary>
        [Column("user_attendee_fields__v", TypeName = nameof(ColumnType.STRING))]
        public string user_attendee_fields__v
        {
            get { return _user_attendee_fields__v; }
            set
            {
                SetProperty(ref _user_attendee_fields__v, value);
            }
        }

        private bool _failed_expense__v = default(bool);
        [Column("failed_expense__v", TypeName = nameof(ColumnType.BOOLEAN))]
        public bool failed_expense__v
        {
            get { return _failed_expense__v; }
            set
            {
                SetProperty(ref _failed_expense__v, value);
            }
        }

        private string _status__v = default(string);
        [Column("status__v", TypeName = nameof(ColumnType.PICKLIST))]
        public string status__v
        {
            get { return _status__v; }
            set
            {
                SetProperty(ref _status__v, value);
            }
        }

        #endregion
        #region Not Mapped Fields
        /// <summary>
        /// Used to display date times differently in the UI
        /// </summary>
        public bool UseStartTime
        {
            get
            {
                // DateTime.MinValue is treated as no time set, the same as null.
                if (this.start_time__v.HasValue && this.start_time__v.Value != DateTime.MinValue)
                {
                    return true;
                }
                return false;
            }
        }

        public bool UseEndTime
        {
            get
            {
                if (this.end_time__v.HasValue && this.end_time__v.Value != DateTime.MinValue)
                {
                    return true;
                }
                return false;
            }
        }
        #endregion

        public override bool IsDeleteable()
        {
            return false;
        }

        /// <summary>
        /// Lock is checked first; only an unlocked event falls through to the base rules.
        /// </summary>
        public override bool IsEditable()
        {
            if (IsLocked)
            {
                return false;
            }

            return base.IsEditable();
        }

        /// <summary>
        /// Returns true if any call report refers to this event.
        /// </summary>
        /// <returns></returns>
        public bool IsCallAssociated()
        {
            // Any failure reports no linked call, which lets the edit go ahead.
            try
            {
                var dataService = DataServiceFactory.GetInstance();
                dataService.ObjectName = "call2__v";
                dataService.SelectFields = new HashSet<string>() { "name__v" };
                // Single quotes in the id are doubled so the id stays one SQL string literal.
                dataService.WhereClause = $"medical_event__v = '{id?.Replace("'", "''")}'";
                dataService.Execute(true);
                return dataService.GetSObjects().Count > 0;
            }
            catch (Exception)
            {
                // something went wrong while checking, just allow the edit
            }
            return false;
        }

        /// <summary>
        /// Returns true if any event attendee has a signature.
        /// </summary>
        /// <returns></returns>
        public bool IsAttendeeSigned()
        {
            var childrenDataService = DataServiceFactory.GetInstance();
            childrenDataService.ObjectName = "event_attendee__v";
            childrenDataService.SelectFields = new HashSet<string>() { "signature_datetime__v" };
            childrenDataService.WhereClause = $"medical_event__v = '{id?.Replace("'", "''")}'";
            childrenDataService.Execute(true);
            foreach (var obj in childrenDataService.GetSObjects())
            {
                // Assumes every returned record is an MEventAttendee; any other type throws here.
                if ((obj as MEventAttendee).signature_datetime__v.HasValue)
                {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Status is left out of clones so a copied event does not take over the source event's
        /// status.
        /// </summary>
        public override HashSet<string> FieldsToNotClone
        {
            get
            {
                var fieldToNotClone = base.FieldsToNotClone;
                fieldToNotClone.Add("status__v");
                return fieldToNotClone;
            }
        }
    }
}
