/*
 * Holds one survey target record as bindable properties. Each setter stores its field and raises a
 * change notification named after it, either with an inline check or through SetProperty. Several
 * read-only properties derive UI state from those fields. IsAlert and the view and edit mode flags
 * read the status fields and IsUpdateModeActive, while AccountRecordTypeId,
 * HasSavedPicklistRecordTypeValue and RecordTypeName look data up through DataServiceUtils or
 * MetadataProvider on first read and cache it. Cloning leaves out the status field, and opening
 * the record from a related list hands it to a helper resolved from the service locator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Metadata.SeltaVo.Metadata;
using SQLite;
using SeltaVo.Repository;
using SeltaVo.Utils;

namespace SeltaVo.Model
{
	public class MSurveyTarget : SObject
	{
		private string _account;
		private string _user;
		private string _accountTypes;
		private string _accountDisplayName;
		private string _call2;
		private string _call2Id;
		private string _channels;
		private bool _noAutoAssign;
		private bool _anonymousResponse;
		/// <summary>
		/// The dates are nullable, so an unset date stays null instead of reading as
		/// DateTime.MinValue.
		/// </summary>
		private DateTime? _endDate;
		private DateTime? _reviewDate;
		private DateTime? _recalled_datetime__v;
		private DateTime? _sent_to_employee_datetime__v;
		private DateTime? _completed_datetime__v;
		private DateTime? _submitted_datetime__v;
		private string _entityReferenceId;
		private string _externalId;
		private string _employee;
		private string _frequency;
		private string _language;
		private bool _lock;
		private string _notCompleted;
		private string _region;
		private long? _score;
		private string _segment;
		private DateTime? _startDate;
		private string _survey_target_status__v;
		private string _ownerId;
		private string _survey;
		private string _report_status__v;
		private string _territory;
		private string _territories;
		private string _coach;
		private string _employee_comment__v;
		private string _enable_employee_comment__v;
		private string _product;
		private string _detailGroup;
		private string _targetType;

        public MSurveyTarget()
        {
			// This is the object API name for this record type; it is the same literal the
			// metadata lookups below pass for this object.
			SObjName = "survey_target__v";
        }
        
		public SurveyTargetType SurveyTargetType { get; set; }

		public string account__v
		{
			get { return _account; }
			set
			{
				// Because of the inequality check, assigning the value already held raises no
				// notification.
				if(_account != value)
				{
					_account = value;
					RaisePropertyChanged("account__v");
				}
			}
		}
		public string user__v
		{
			get { return _user; }
			set
			{
				if(_user != value)
				{
					_user = value;
					RaisePropertyChanged("user__v");
				}
			}
		}
		public string account_types__v
		{
			get { return _accountTypes; }
			set
			{
				if(_accountTypes != value)
				{
					_accountTypes = value;
					RaisePropertyChanged("account_types__v");
				}
			}
		}
		public string account_display_name__v
		{
			get { return _accountDisplayName; }
			set
			{
				if(_accountDisplayName != value)
				{
					_accountDisplayName = value;
					RaisePropertyChanged("account_display_name__v");
				}
			}
		}
		/// <summary>
		/// These setters go through SetProperty instead of the inline compare-and-notify used by
		/// most other properties here.
		/// </summary>
		public string call2__v
		{
			get { return _call2; }
			set { SetProperty(ref _call2, value); }
		}
		public string call2_id__v
		{
			get { return _call2Id; }
			set { SetProperty(ref _call2Id, value); }
		}
		public string channels__v
		{
			get { return _channels; }
			set
			{
				if(_channels != value)
				{
					_channels = value;
					RaisePropertyChanged("channels__v");
				}
			}
		}
		public bool no_autoassign__v
		{
			get { return _noAutoAssign; }
			set
			{
				if(_noAutoAssign != value)
				{
					_noAutoAssign = value;
					RaisePropertyChanged("no_autoassign__v");
				}
			}
		}
		public bool anonymous_response__v
		{
			get { return _anonymousResponse; }
			set { SetProperty(ref _anonymousResponse, value); }
		}
		public DateTime? end_date__v
		{
			get { return _endDate; }
			set
			{
				if(_endDate != value)
				{
					_endDate = value;
					RaisePropertyChanged("end_date__v");
				}
			}
		}
		public DateTime? review_date__v
		{
			get { return _reviewDate; }
			set
			{
				if(_reviewDate != value)
				{
					_reviewDate = value;
					RaisePropertyChanged("review_date__v");
				}
			}
		}
		public DateTime? recalled_datetime__v
		{
			get { return _recalled_datetime__v; }
			set
			{
				if(_recalled_datetime__v != value)
				{
					_recalled_datetime__v = value;
					RaisePropertyChanged("recalled_datetime__v");
				}
			}
		}
		public DateTime? sent_to_employee_datetime__v
		{
			get { return _sent_to_employee_datetime__v; }
			set
			{
				if(_sent_to_employee_datetime__v != value)
				{
					_sent_to_employee_datetime__v = value;
					RaisePropertyChanged("sent_to_employee_datetime__v");
				}
			}
		}
		public DateTime? completed_datetime__v
		{
			get { return _completed_datetime__v; }
			set
			{
				if(_completed_datetime__v != value)
				{
					_completed_datetime__v = value;
					RaisePropertyChanged("completed_datetime__v");
				}
			}
		}
		public DateTime? submitted_datetime__v
		{
			get { return _submitted_datetime__v; }
			set
			{
				if(_submitted_datetime__v != value)
				{
					_submitted_datetime__v = value;
					RaisePropertyChanged("submitted_datetime__v");
				}
			}
		}
		public string entity_reference_id__v
		{
			get { return _entityReferenceId; }
			set
			{
				if(_entityReferenceId != value)
				{
					_entityReferenceId = value;
					RaisePropertyChanged("entity_reference_id__v");
				}
			}
		}
		public string external_id__v
		{
			get { return _externalId; }
			set
			{
				if(_externalId != value)
				{
					_externalId = value;
					RaisePropertyChanged("external_id__v");
				}
			}
		}
		public string employee__v
		{
			get { return _employee; }
			set
			{
				if(_employee != value)
				{
					_employee = value;
					RaisePropertyChanged("employee__v");
				}
			}
		}
		public string frequency__v
		{
			get { return _frequency; }
			set
			{
				if(_frequency != value)
				{
					_frequency = value;
					RaisePropertyChanged("frequency__v");
				}
			}
		}
		public string language__v
		{
			get { return _language; }
			set
			{
				if(_language != value)
				{
					_language = value;
					RaisePropertyChanged("language__v");
				}
			}
		}
		public bool lock__v
		{
			get { return _lock; }
			set
			{
				if(_lock != value)
				{
					_lock = value;
					RaisePropertyChanged("lock__v");
				}
			}
		}
		public string not_completed__v
		{
			get { return _notCompleted; }
			set
			{
				if(_notCompleted != value)
				{
					_notCompleted = value;
					RaisePropertyChanged("not_completed__v");
				}
			}
		}
		public string region__v
		{
			get { return _region; }
			set
			{
				if(_region != value)
				{
					_region = value;
					RaisePropertyChanged("region__v");
				}
			}
		}
		public long? score__v
		{
			get { return _score; }
			set { SetProperty(ref _score, value); }
		}
		public string segment__v
		{
			get { return _segment; }
			set
			{
				if(_segment != value)
				{
					_segment = value;
					RaisePropertyChanged("segment__v");
				}
			}
		}
		public DateTime? start_date__v
		{
			get { return _startDate; }
			set
			{
				if(_startDate != value)
				{
					_startDate = value;
					RaisePropertyChanged("start_date__v");
				}
			}
		}
		public string survey_target_status__v
		{
			get { return _survey_target_status__v; }
			set
			{
				if (_survey_target_status__v != value)
				{
					_survey_target_status__v = value;
					RaisePropertyChanged("survey_target_status__v");
				}
			}
		}

		public string ownerid__v
		{
			get { return _ownerId; }
			set { SetProperty(ref _ownerId, value); }
		}
		public string survey__v
		{
			get { return _survey; }
			set
			{
				if(_survey != value)
				{
					_survey = value;
					RaisePropertyChanged("survey__v");
				}
			}
		}
		public string report_status__v
		{
			get { return _report_status__v; }
			set
			{
				if(_report_status__v != value)
				{
					_report_status__v = value;
					RaisePropertyChanged("report_status__v");
					// IsAlert is computed from report_status__v, so bound views are told to
					// re-read it whenever the report status changes.
					RaisePropertyChanged("IsAlert");
				}
			}
		}
		public string territory__v
		{
			get { return _territory; }
			set
			{
				if(_territory != value)
				{
					_territory = value;
					RaisePropertyChanged("territory__v");
				}
			}
		}
		public string territories__v
		{
			get { return _territories; }
			set
			{
				if(_territories != value)
				{
					_territories = value;
					RaisePropertyChanged("territories__v");
				}
			}
		}
		public string coach__v
		{
			get { return _coach; }
			set
			{
				if(_coach != value)
				{
					_coach = value;
					RaisePropertyChanged("coach__v");
				}
			}
		}
		public string employee_comment__v
		{
			get { return _employee_comment__v; }
			set
			{
				if (_employee_comment__v != value)
				{
					_employee_comment__v = value;
					RaisePropertyChanged("employee_comment__v");
				}
			}
		}
		public string enable_employee_comment__v
		{
			get { return _enable_employee_comment__v; }
			set
			{
				if (_enable_employee_comment__v != value)
				{
					_enable_employee_comment__v = value;
					RaisePropertyChanged("enable_employee_comment__v");
				}
			}
		}
		public string product__v
		{
			get { return _product; }
			set
			{
				if (_product != value)
				{
					_product = value;
					RaisePropertyChanged("product__v");
				}
			}
		}
		public string detail_group__v
		{
			get { return _detailGroup; }
			set { SetProperty(ref _detailGroup, value); }
		}
		public string target_type__v
		{
			get { return _targetType; }
			set { SetProperty(ref _targetType, value); }
		}

		private bool _isAlert;
		/// <summary>
		/// This is true only when three things hold: the record's object_type__v is the Id of the
		/// coaching_report__v type for survey_target__v, employee__v equals the current user's id,
		/// and report_status__v is anything other than completed__v. If that object type is missing
		/// from metadata, the result is false. When no user info is available, the id compares as
		/// null, so only a null employee__v matches.
		/// </summary>
		public bool IsAlert
		{
			get
			{
				var objectType = MetadataProvider.GetObjectTypeByApiName("coaching_report__v", "survey_target__v");

				if (objectType == null) return false;

				return object_type__v == objectType.Id
					   && employee__v == MetadataProvider.GetUserInfo()?.userId
					   && report_status__v != "completed__v";
			}
			set
			{
				if (_isAlert != value)
				{
					_isAlert = value;
					RaisePropertyChanged("IsAlert");
				}
			}
		}

		/// <summary>
		/// Update mode wins: while IsUpdateModeActive is set, this is false whatever the status.
		/// Otherwise it is true only for submitted__v and late_submission__v; saved__v, for
		/// example, gives false here and true in isEditMode.
		/// </summary>
		public bool isViewMode
		{
			get
			{
				if (IsUpdateModeActive) return false;
				if (survey_target_status__v == "submitted__v" || survey_target_status__v == "late_submission__v") return true;

				return false;
			}
		}
		/// <summary>
		/// This is true for saved__v, development__v or pending__v, or for any status while
		/// IsUpdateModeActive is set. At most one of this and isViewMode is true, and with update
		/// mode off a status such as null or an unlisted value makes both false.
		/// </summary>
		public bool isEditMode
		{
			get
			{
				if (survey_target_status__v == "saved__v" || survey_target_status__v == "development__v" || survey_target_status__v == "pending__v") return true;
				if (IsUpdateModeActive) return true;

				return false;
			}
		}

		private bool _hasError;
		public bool HasError
		{
			get { return _hasError; }
			set { _hasError = value; }
		}

		public bool HasWarning;

		private string _accountRecordTypeId;
		/// <summary>
		/// The value is loaded on first read by fetching the account named by account__v,
		/// requesting only object_type__v. If no MAccount comes back, string.Empty is cached so the
		/// lookup is not repeated. The value is computed once per instance from whatever account__v
		/// holds at that first read.
		/// </summary>
		public string AccountRecordTypeId 
		{ 
			get 
			{
				if (_accountRecordTypeId == null)
				{
					var account = DataServiceUtils.GetObjectFromId("account__v", account__v,  new HashSet<string>{"object_type__v"}) as MAccount;
					_accountRecordTypeId = account != null ? account.object_type__v : string.Empty;
				}
				return _accountRecordTypeId;
			}
		}

		private bool? _hasSavedPicklistRecordTypeValue;
		/// <summary>
		/// This reports whether the survey_target_status__v picklist for this record's object type
		/// offers saved__v. It is computed on the first read and kept for the instance's lifetime.
		/// </summary>
		public bool HasSavedPicklistRecordTypeValue
		{
			get
			{
			if (_hasSavedPicklistRecordTypeValue == null)
			{
				_hasSavedPicklistRecordTypeValue = MetadataProvider.GetPicklistEntries("survey_target__v", "survey_target_status__v", object_type__v).Any(i => i.Name == "saved__v");
			}
			return _hasSavedPicklistRecordTypeValue.Value;
			}
		}

		private bool _isUpdateModeActive;
		/// <summary>
		/// It is stored without change notification, so flipping it alters isViewMode and
		/// isEditMode but bound views are not told about either.
		/// </summary>
		public bool IsUpdateModeActive
		{
			get { return _isUpdateModeActive; }
			set { _isUpdateModeActive = value; }
		}
		private string _UpdateResponseSurveyTargetReference;

		public string UpdateResponseSurveyTargetReference
		{
			get { return _UpdateResponseSurveyTargetReference; }
			set { _UpdateResponseSurveyTargetReference = value; }
		}

		private string _recordTypeName;
		public string RecordTypeName
		{
			get
			{
				// The ??= assignment stores only a non-null result, so if the metadata lookup by
				// object_type__v returns null it is tried again on the next read.
				_recordTypeName ??= MetadataProvider.GetObjectTypeApiNameById(object_type__v, "survey_target__v");
				return _recordTypeName;
			} 
		}

		private string _suggestion__v;
		/// <summary>
		/// Unlike most setters here, this one raises the notification on every assignment,
		/// including when the value is unchanged.
		/// </summary>
		public string suggestion__v
		{
			get
			{
				return _suggestion__v;
			}
			set
			{
				_suggestion__v = value;
				RaisePropertyChanged("suggestion__v");
			}
		}
		/// <summary>
		/// Adds survey_target_status__v to the base set of fields skipped when cloning, so a copy
		/// does not carry over the original's status.
		/// </summary>
		public override HashSet<string> FieldsToNotClone
		{
			get
			{
				HashSet<string> fields = base.FieldsToNotClone;
				fields.Add("survey_target_status__v");
				return fields;
			}
		}
		/// <summary>
		/// Opening this record from a related list delegates to whichever IViewSurveyTargetHelper
		/// the service locator resolves, passing this instance.
		/// </summary>
		protected override void ViewRLItem()
		{
			CommonServiceLocator.ServiceLocator.Current.GetInstance<IViewSurveyTargetHelper>().ViewSurveyTarget(this);
		}
	}
}
