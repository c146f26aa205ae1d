/*
 * Holds one Task record as bindable properties, with string fields defaulting to empty and most
 * setters notifying only on change. Completion is judged by comparing Status with a completed
 * value read once from the Task Status picklist metadata, falling back to the Completed constant.
 * Overdue and current flags compare ActivityDate with today's date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Metadata.SeltaVo.Metadata;

namespace SeltaVo.Model
{
	public class MTask : SObject
	{
		/// <summary>
		/// These are the status text values. Only Status_Completed is used in this class, as the
		/// name sought in the picklist and as the fallback.
		/// </summary>
		public const string Status_NotStarted = "Not Started";
		public const string Status_InProgress = "In Progress";
		public const string Status_Completed = "Completed";
		public const string Status_Waiting = "Waiting on someone else";
		public const string Status_Deferred = "Deferred";

		private string _subject = string.Empty;
		private string _description = string.Empty;
		private string _whoId = string.Empty;
		private string _whatId = string.Empty;
		private string _accountId = string.Empty;
		private DateTime? _activityDate;
		private string _status = string.Empty;
		private string _priority;
		private string _followup_activity_type__v = string.Empty;

		private string _relatedObject;
		private string _contactAccountId;
		private string _whoName;
		private string _whatName;
		private string _ownerName;
		private string _completedStatusValue;

        public MTask()
        {
			SObjName = "Task";
        }
        
		public string Subject
		{
			get { return _subject; }
			set
			{
				if (_subject != value)
				{
					_subject = value;
					RaisePropertyChanged("Subject");
				}
			}
		}
		public string Description
		{
			get { return _description; }
			set
			{
				if (_description != value)
				{
					_description = value;
					RaisePropertyChanged("Description");
				}
			}
		}
		public string WhoId
		{
			get { return _whoId; }
			// This setter has no equality check, so every assignment raises WhoId, even when the
			// value is the same.
			set
			{
				_whoId = value;
				RaisePropertyChanged("WhoId");
			}
		}
		public string WhatId
		{
			get { return _whatId; }
			set
			{
				if (_whatId != value)
				{
					_whatId = value;
					RaisePropertyChanged("WhatId");
				}
			}
		}
		public string AccountId
		{
			get { return _accountId; }
			set
			{
				if (_accountId != value)
				{
					_accountId = value;
					RaisePropertyChanged("AccountId");
				}
			}
		}
		public DateTime? ActivityDate
		{
			get { return _activityDate; }
			set
			{
				if (_activityDate != value)
				{
					_activityDate = value;
					RaisePropertyChanged("ActivityDate");
				}
			}
		}
		public string Status
		{
			get { return _status; }
			set
			{
				if (_status != value)
				{
					_status = value;
					RaisePropertyChanged("Status");
				}
			}
		}
		public string Priority
		{
			get { return _priority; }
			set
			{
				if (_priority != value)
				{
					_priority = value;
					RaisePropertyChanged("Priority");
				}
			}
		}
		public string followup_activity_type__v
		{
			get { return _followup_activity_type__v; }
			set
			{
				if (_followup_activity_type__v != value)
				{
					_followup_activity_type__v = value;
					RaisePropertyChanged("followup_activity_type__v");
				}
			}
		}

		public string RelatedObject
		{
			get { return _relatedObject; }
			set
			{
				if (_relatedObject != value)
				{
					_relatedObject = value;
					RaisePropertyChanged("RelatedObject");
				}
			}
		}
		public string ContactAccountId
		{
			get { return _contactAccountId; }
			set
			{
				if (_contactAccountId != value)
				{
					_contactAccountId = value;
					RaisePropertyChanged("ContactAccountId");
				}
			}
		}
		public string WhoName
		{
			get { return _whoName; }
			set
			{
				if (_whoName != value)
				{
					_whoName = value;
					RaisePropertyChanged("WhoName");
				}
			}
		}
		public string WhatName
		{
			get { return _whatName; }
			set
			{
				if (_whatName != value)
				{
					_whatName = value;
					RaisePropertyChanged("WhatName");
				}
			}
		}
		public string OwnerName
		{
			get { return _ownerName; }
			set
			{
				if (_ownerName != value)
				{
					_ownerName = value;
					RaisePropertyChanged("OwnerName");
				}
			}
		}

		/// <summary>
		/// A missing ActivityDate reads as DateTime.MinValue, so an undated task that is not
		/// completed counts as overdue, never current.
		/// </summary>
		public DateTime ActivityDateValue
		{
			get
			{
				if (ActivityDate.HasValue)
					return ActivityDate.Value;
				return DateTime.MinValue;
			}
		}
		/// <summary>
		/// This compares against DateTime.Today, which is local midnight: a task dated today is
		/// current and one dated yesterday is overdue. Completed tasks are neither.
		/// </summary>
		public bool IsStatusOverDue
		{
			get { return !IsStatusCompleted && ActivityDateValue < DateTime.Today; }
		}
		public bool IsStatusCurrent
		{
			get { return !IsStatusCompleted && ActivityDateValue >= DateTime.Today; }
		}

		public bool IsStatusCompleted
		{
			get { return Status == CompletedStatusValue; }
		}

		/// <summary>
		/// The field names are kept in a shared static set that uses the default case-sensitive
		/// string comparer.
		/// </summary>
		public static ISet<string> TaskFields = new HashSet<string>
		{
			"id",
			"followup_activity_type__v",
			"ownerid__v",
			"WhoId",
			"WhatId",
			"ActivityDate",
			"Subject",
			"Status",
			"Description",
			"AccountId",
		};

		public bool IsReferringToConnectedSObject
		{
			get { return false; }
		}

		/// <summary>
		/// The value is looked up by the name Completed among the active picklist values of the
		/// Task Status field; if the field or value is missing, the constant is used. The result is
		/// cached in _completedStatusValue after the first read and, since it is never empty
		/// afterwards, the lookup runs only once.
		/// </summary>
		private string CompletedStatusValue
		{
			get
			{
				if (string.IsNullOrEmpty(_completedStatusValue))
				{
					var completedValue = MetadataProvider.GetObjectField("Status", "Task")?.ActivePicklistValues
						.FirstOrDefault(x => x.Name == Status_Completed);

					_completedStatusValue = string.IsNullOrEmpty(completedValue?.Name) ? Status_Completed : completedValue.Name;
				}

				return _completedStatusValue;
			}
		}

		/// <summary>
		/// This goes through the Status setter, so a Status change notification is raised when the
		/// task was not already completed.
		/// </summary>
		public void SetStatusToCompleted()
		{
			Status = CompletedStatusValue;
		}
	}
}
