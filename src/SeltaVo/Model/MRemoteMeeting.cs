/*
 * Remote meeting record mapped to "remote_meeting__v": the meeting id, name and password,
 * scheduling, description, Teams and Zoom join data, and dial-in numbers. Older setters compare
 * inline before raising RaisePropertyChanged; newer ones use SetProperty. Two fields, the
 * attendance report status and the latest start datetime, also expose their metadata Field
 * definition, read lazily from MetadataProvider and cached, plus an Updatable flag taken from that
 * definition's Editable. These helper members are marked [SQLite.Ignore] so they are not mapped to
 * table columns.
 */
using System;
using Metadata.SeltaVo.Metadata.VaultObject;
using SQLite;

namespace SeltaVo.Model
{
    public class MRemoteMeeting : SObject
    {
        private String _meeting_id__v;
        private String _meeting_name__v;
        private String _meeting_password__v;
        private Boolean _scheduled__v;
        private System.DateTime? _scheduled_datetime__v;
        private String _description__v;
        private String _attendance_report_process_status__v;
        /// <summary>
        /// Cached metadata definition; it stays null until the first read finds one.
        /// </summary>
        private Field _attendance_Report_Process_Status_vod_fld;
        /// <summary>
        /// Only holds the last value computed by AttendanceReportProcessStatusUpdatable, which
        /// recomputes it on every get.
        /// </summary>
        private Boolean _attendanceReportStatusUpdatable;
        private System.DateTime? _latest_meeting_start_datetime__v;
        private Field _latest_Meeting_Start_Datetime_vod_fld;
        private Boolean _latestMeetingStartDatetimeUpdatable;
        private String _ms_teams_meeting_external_id__v;
        private String _ms_teams_meeting_link__v;
        private String _zoom_join_token__v;
        private Boolean _allow_for_joining_via_zoom__v;
        private String _vexternal_id__v;
        private String _dial_in_numbers__v;

        public MRemoteMeeting()
        {
            this.SObjName = "remote_meeting__v";
        }

        #region ExposedProperties
        public String meeting_id__v
        {
            get { return _meeting_id__v; }
            set { if (_meeting_id__v != value) { _meeting_id__v = value; RaisePropertyChanged("meeting_id__v"); } }
        }
        public String meeting_name__v
        {
            get { return _meeting_name__v; }
            set { if (_meeting_name__v != value) { _meeting_name__v = value; RaisePropertyChanged("meeting_name__v"); } }
        }
        public String meeting_password__v
        {
            get { return _meeting_password__v; }
            set { SetProperty(ref _meeting_password__v, value); }
        }
        public Boolean scheduled__v
        {
            get { return _scheduled__v; }
            set { if (_scheduled__v != value) { _scheduled__v = value; RaisePropertyChanged("scheduled__v"); } }
        }
        public System.DateTime? scheduled_datetime__v
        {
            get { return _scheduled_datetime__v; }
            set { if (_scheduled_datetime__v != value) { _scheduled_datetime__v = value; RaisePropertyChanged("scheduled_datetime__v"); } }
        }
        public String description__v
        {
            get { return _description__v; }
            set { if (_description__v != value) { _description__v = value; RaisePropertyChanged("description__v"); } }
        }
        public String attendance_report_process_status__v
        {
            get { return _attendance_report_process_status__v; }
            set { if (_attendance_report_process_status__v != value) { _attendance_report_process_status__v = value; RaisePropertyChanged("attendance_report_process_status__v"); } }
        }
        /// <summary>
        /// Ignored by SQLite because a Field definition is metadata, not stored data for the row.
        /// </summary>
        [SQLite.Ignore]
        public Field Attendance_Report_Process_Status_vod_fld
        {
            get
            {
                // The lookup runs only while the cache is null. If it returns null, the next read
                // tries again, so the definition is found once metadata becomes available.
                if (_attendance_Report_Process_Status_vod_fld == null)
                {
                    _attendance_Report_Process_Status_vod_fld =
                        MetadataProvider.GetFieldDefn("remote_meeting__v", "attendance_report_process_status__v", true);
                }
                return _attendance_Report_Process_Status_vod_fld;
            }
        }

        /// <summary>
        /// True only when the field definition exists and is Editable. A missing definition gives
        /// false, so the status is treated as read-only.
        /// </summary>
        [SQLite.Ignore]
        public Boolean AttendanceReportProcessStatusUpdatable
        {
            get
            {
                // Re-evaluated on each read, so a change to the definition's Editable shows up
                // right away.
                if (Attendance_Report_Process_Status_vod_fld != null && Attendance_Report_Process_Status_vod_fld.Editable)
                {
                    _attendanceReportStatusUpdatable = true;
                }
                else
                {
                    _attendanceReportStatusUpdatable = false;
                }

                return _attendanceReportStatusUpdatable;
            }
        }

        public System.DateTime? latest_meeting_start_datetime__v
        {
            get { return _latest_meeting_start_datetime__v; }
            set { if (_latest_meeting_start_datetime__v != value) { _latest_meeting_start_datetime__v = value; RaisePropertyChanged("latest_meeting_start_datetime__v"); } }
        }
        /// <summary>
        /// Lazily fetched and cached like the attendance status definition, with the same retry on
        /// a null lookup.
        /// </summary>
        [SQLite.Ignore]
        public Field Latest_Meeting_Start_Datetime_vod_fld
        {
            get
            {
                if (_latest_Meeting_Start_Datetime_vod_fld == null)
                {
                    _latest_Meeting_Start_Datetime_vod_fld =
                        MetadataProvider.GetFieldDefn("remote_meeting__v", "latest_meeting_start_datetime__v", true);
                }
                return _latest_Meeting_Start_Datetime_vod_fld;
            }
        }

        /// <summary>
        /// True only when the latest-start definition exists and is Editable; otherwise false.
        /// </summary>
        [SQLite.Ignore]
        public Boolean LatestMeetingStartDatetimeUpdatable
        {
            get
            {
                // Computed fresh on each get; the backing field keeps only the latest result.
                if (Latest_Meeting_Start_Datetime_vod_fld != null && Latest_Meeting_Start_Datetime_vod_fld.Editable)
                {
                    _latestMeetingStartDatetimeUpdatable = true;
                }
                else
                {
                    _latestMeetingStartDatetimeUpdatable = false;
                }

                return _latestMeetingStartDatetimeUpdatable;
            }
        }

        public String ms_teams_meeting_external_id__v
        {
            get { return _ms_teams_meeting_external_id__v; }
            set { SetProperty(ref _ms_teams_meeting_external_id__v, value); }
        }
        public String ms_teams_meeting_link__v
        {
            get { return _ms_teams_meeting_link__v; }
            set { SetProperty(ref _ms_teams_meeting_link__v, value); }
        }
        public String zoom_join_token__v
        {
            get { return _zoom_join_token__v; }
            set { SetProperty(ref _zoom_join_token__v, value); }
        }
        public Boolean allow_for_joining_via_zoom__v
        {
            get { return _allow_for_joining_via_zoom__v; }
            set { SetProperty(ref _allow_for_joining_via_zoom__v, value); }
        }
        public String vexternal_id__v
        {
            get { return _vexternal_id__v; }
            set { SetProperty(ref _vexternal_id__v, value); }
        }
        public String dial_in_numbers__v
        {
            get { return _dial_in_numbers__v; }
            set { SetProperty(ref _dial_in_numbers__v, value); }
        }
        #endregion

        /// <summary>
        /// Bulk setter that only sets if a change is detected.  Returns true if a change was detected.
        /// </summary>
        public Boolean SetScheduledAndScheduledDateTime(Boolean scheduled, System.DateTime? scheduledDateTime)
        {
            // Each setter still raises its own notification. Example: scheduled false→true with an
            // unchanged datetime sets only scheduled__v, raises one notification and returns true;
            // equal inputs change nothing and return false.
            Boolean changeFound = false;
            if (this.scheduled__v != scheduled)
            {
                this.scheduled__v = scheduled;
                changeFound = true;
            }
            // Lifted nullable comparison, so null against null counts as unchanged and null
            // against a date counts as changed.
            if (this.scheduled_datetime__v != scheduledDateTime)
            {
                this.scheduled_datetime__v = scheduledDateTime;
                changeFound = true;
            }
            return changeFound;
        }
    }
}
