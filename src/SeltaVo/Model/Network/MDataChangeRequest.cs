/*
 * Models a data change request record whose setters raise a property change only when the stored
 * value changes. The constructor starts each instance as submitted__v and copies the login user's
 * country code into country_mapping__v, or puts a localized mismatch message into error__v when
 * that code is empty. It then reads the customer master mode from the account settings service.
 * Two computed properties build display text on each read: a response-time message from the
 * created and response dates, and a notification title from the account name, picklist labels and
 * the object type label.
 */
using CommonServiceLocator;
using Metadata;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using SeltaVo.Common;
using SeltaVo.Database;
using SeltaVo.Settings;
using SeltaVo.Utils;

namespace SeltaVo.Model.Network
{
	public class MDataChangeRequest : SObject
	{
		public MDataChangeRequest() : base()
		{
			this.SObjName = DATA_CHANGE_REQUEST.OBJECT_NAME.NAME;

			this.data_change_request_status__v = "submitted__v";

			// A null country code is not equal to string.Empty, so it takes this branch and leaves
			// country_mapping__v null. Only an exactly empty code takes the error branch, which
			// leaves country_mapping__v unset.
			if (MUser.LoginUser.country_code__v != string.Empty)
			{
				this.country_mapping__v = MUser.LoginUser.country_code__v;
			}
			else
			{
				// The request is still constructed; the mismatch is only recorded as text in
				// error__v.
				this.error__v = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_NETWORK_MAPPING_MISMATCH, MessageCatalogConstants.MSG_CAT_NETWORK, "Network Mapping Mismatch");
			}

			// network_customer_master_mode__v - from settings essentially
			var tortenexAccSettingsProvider = ServiceLocator.Current.GetInstance<ITortenexAccountSettingsProvider>();
			// A missing NetworkSettings yields mode 0. The backing field already starts at 0, so
			// assigning 0 raises no property change, while any other value does.
			this.network_customer_master_mode__v = tortenexAccSettingsProvider.NetworkSettings?.network_customer_master_mode__v ?? 0;
		}

		#region Properties

		private string _acctExternalID;
		public string account_external_id__v
		{
			get
			{
				return this._acctExternalID;
			}
			set
			{
				if (_acctExternalID != value)
				{
					_acctExternalID = value;
					RaisePropertyChanged(DATA_CHANGE_REQUEST.ACCOUNT_EXTERNAL_ID.NAME);
				}
			}
		}

		/// <summary>
		/// Starts as empty, and the setter turns null into empty, so account__v never returns null.
		/// </summary>
		private string _account = string.Empty;
		public string account__v
		{
			get
			{
				return this._account;
			}
			set
			{
				// A value longer than 18 characters is discarded unless
				// MAccount.CreateAccountObject is true. With the flag false, an 18-character id is
				// kept but a 36-character one becomes empty, which raises a change only if the
				// field was not already empty.
				if (value == null || (value.Length > 18 && !MAccount.CreateAccountObject))
				{
					value = string.Empty;
				}

				if (_account != value)
				{
					_account = value;
					RaisePropertyChanged(DATA_CHANGE_REQUEST.ACCOUNT.NAME);
				}
			}
		}

		private string _addrExternalID;
		public string address_external_id__v
		{
			get
			{
				return this._addrExternalID;
			}
			set
			{
				if (_addrExternalID != value)
				{
					_addrExternalID = value;
					RaisePropertyChanged(DATA_CHANGE_REQUEST.ADDRESS_EXTERNAL_ID.NAME);
				}
			}
		}

		/// <summary>
		/// There is no initializer, so address__v is null until first assigned; after any
		/// assignment the setter's coercion keeps it non-null.
		/// </summary>
		private string _address;
		public string address__v
		{
			get
			{
				return this._address;
			}
			set
			{
				// Same length rule as account__v, gated by MAddress.CreateAddressObject instead.
				if (value == null || (value.Length > 18 && !MAddress.CreateAddressObject))
				{
					value = string.Empty;
				}

				if (_address != value)
				{
					_address = value;
					RaisePropertyChanged(DATA_CHANGE_REQUEST.ADDRESS.NAME);
				}
			}
		}

		private string _childAccount;
		public string child_account__v
		{
			get
			{
				return this._childAccount;
			}
			set
			{
				if (_childAccount != value)
				{
					_childAccount = value;
					RaisePropertyChanged(DATA_CHANGE_REQUEST.CHILD_ACCOUNT.NAME);
				}
			}
		}

		private string _childAcctExternalID;
		public string child_account_external_id__v
		{
			get
			{
				return this._childAcctExternalID;
			}
			set
			{
				if (_childAcctExternalID != value)
				{
					_childAcctExternalID = value;
					RaisePropertyChanged(DATA_CHANGE_REQUEST.CHILD_ACCOUNT_EXTERNAL_ID.NAME);
				}
			}
		}

		private string _DCRExternalID;
		public string dcr_external_id__v
		{
			get
			{
				return this._DCRExternalID;
			}
			set
			{
				if (_DCRExternalID != value)
				{
					_DCRExternalID = value;
					RaisePropertyChanged(DATA_CHANGE_REQUEST.DCR_EXTERNAL_ID.NAME);
				}
			}
		}

		private string _externalStatus;
		public string external_status__v
		{
			get
			{
				return this._externalStatus;
			}
			set
			{
				if (_externalStatus != value)
				{
					_externalStatus = value;
					RaisePropertyChanged(DATA_CHANGE_REQUEST.EXTERNAL_STATUS.NAME);
				}
			}
		}

		private string _notes;
		public string notes__v
		{
			get
			{
				return this._notes;
			}
			set
			{
				if (_notes != value)
				{
					_notes = value;
					RaisePropertyChanged(DATA_CHANGE_REQUEST.NOTES.NAME);
				}
			}
		}

		private string _parentDCR;
		public string parent_data_change_request__v
		{
			get
			{
				return this._parentDCR;
			}
			set
			{
				if (_parentDCR != value)
				{
					_parentDCR = value;
					RaisePropertyChanged(DATA_CHANGE_REQUEST.PARENT_DCR.NAME);
				}
			}
		}

		private string _resolutionNote;
		public string resolution_note__v
		{
			get
			{
				return this._resolutionNote;
			}
			set
			{
				if (_resolutionNote != value)
				{
					_resolutionNote = value;
					RaisePropertyChanged(DATA_CHANGE_REQUEST.RESOLUTION_NOTE.NAME);
				}
			}
		}

		private DateTime? _responseDatetime;
		public DateTime? response_datetime__v
		{
			get
			{
				return this._responseDatetime;
			}
			set
			{
				if (_responseDatetime != value)
				{
					_responseDatetime = value;
					RaisePropertyChanged(DATA_CHANGE_REQUEST.RESPONSE_DATETIME.NAME);
				}
			}
		}

        /// <summary>
        /// Rebuilt on each read, and minutes are dropped. For example, 2 days 5 hours 40 minutes
        /// reads as 2 days, 5 hours, and 3 hours 10 minutes reads as 3 hours. Anything under 2
        /// hours, such as 40 minutes or 1 hour 50, is shown as 1 hour.
        /// </summary>
        public string DCRResponseTimeMsg
        {
            get
            {
                if (!response_datetime__v.HasValue) return string.Empty;

                // Response Time = Response DateTime, DCR Created Date   
                var timeDif = response_datetime__v.Value.Subtract(created_date__v);

                StringBuilder timeStr = new StringBuilder();
                if (timeDif.Days > 0)
                {
                    timeStr.Append(timeDif.Days).Append(" ").Append(MessageManager.getMessageCatalog("DAYS", "Scheduler", new string[] { "Days" }));
                    timeStr.Append(", ");
                    timeStr.Append(timeDif.Hours).Append(" ").Append(MessageManager.getMessageCatalog("HOURS", "Scheduler", new string[] { "Hours" }));
                }
                else
                {
                    if (timeDif.Hours > 1)
                    {
                        timeStr.Append(timeDif.Hours).Append(" ").Append(MessageManager.getMessageCatalog("HOURS", "Scheduler", new string[] { "Hours" }));
                    }
                    else
                    {
                        timeStr.Append(1).Append(" ").Append(MessageManager.getMessageCatalog("HOURS", "Scheduler", new string[] { "Hours" }));
                    }
                }
                // The joined duration text fills the first slot of the response-time message, and
                // the second slot is passed as empty.
                return MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_NETWORK_DCR_RESPONSE_TIME, "Network", new string[] { timeStr.ToString(), "" });
            }
        }


        private DateTime? _sentDateTime;
		public DateTime? sent_datetime__v
		{
			get
			{
				return this._sentDateTime;
			}
			set
			{
				if (_sentDateTime != value)
				{
					_sentDateTime = value;
					RaisePropertyChanged(DATA_CHANGE_REQUEST.SENT_DATETIME.NAME);
				}
			}
		}

		private string _status;
		public string data_change_request_status__v
		{
			get
			{
				return this._status;
			}
			set
			{
				if (_status != value)
				{
					_status = value;
					RaisePropertyChanged(DATA_CHANGE_REQUEST.STATUS.NAME);
				}
			}
		}

		private string _type;
		public string type__v
		{
			get
			{
				return this._type;
			}
			set
			{
				if (_type != value)
				{
					_type = value;
					RaisePropertyChanged(DATA_CHANGE_REQUEST.TYPE.NAME);
				}
			}
		}

		private string _countryMapping;
		public string country_mapping__v
		{
			get
			{
				return this._countryMapping;
			}
			set
			{
				if (_countryMapping != value)
				{
					_countryMapping = value;
					RaisePropertyChanged(DATA_CHANGE_REQUEST.COUNTRY_MAPPING.NAME);
				}
			}
		}

		private string _error;
		public string error__v
		{
			get
			{
				return this._error;
			}
			set
			{
				if (_error != value)
				{
					_error = value;
					RaisePropertyChanged(DATA_CHANGE_REQUEST.ERROR.NAME);
				}
			}
		}

		/// <summary>
		/// Plain auto-properties: unlike the fields above, setting these raises no property change.
		/// </summary>
		public string result__v { get; set; }

		public string network_session_id__v { get; set; }

		/// <summary>
		/// Computed on every read, so each read takes a pooled connection lock and does several
		/// metadata and catalog lookups.
		/// </summary>
		public string HPTitle
		{
			get
			{
				string objAccName;
				SQLite.SQLiteConnectionWithLock conn = DbFunc.NewPooledConn;
				// The lock is disposed at the end of the using block, so it is held only while the
				// account name is formatted, not during the metadata lookups below.
				using (conn.Lock(false))
				{
					objAccName = AccountNameHelpers.GetFormattedName(this.account__v, conn);
				}

				string objType = MetadataProvider.GetPicklistLabel(this.external_status__v, DATA_CHANGE_REQUEST.OBJECT_NAME.NAME, DATA_CHANGE_REQUEST.EXTERNAL_STATUS.NAME);
				string resultState = MetadataProvider.GetPicklistLabel(this.result__v, DATA_CHANGE_REQUEST.OBJECT_NAME.NAME, DATA_CHANGE_REQUEST.RESULT.NAME);

				// The trimming runs twice so it can strip a colon, space, colon tail. Text such as
				// "A: B: :" becomes "A: B: " after the first TrimEnd, "A: B:" after the second
				// Trim, and "A: B" after the last TrimEnd.
				return MessageManager.getMessageCatalog(
					MessageCatalogConstants.MSG_DCR_NOTIFICATION_TITLE, 
					"Network", 
					new string[] 
						{
							MetadataProvider.GetObjectTypeLabelById(this.object_type__v, this.SObjName, ObjectTypeFilter.All), 
							objAccName, 
							objType, 
							resultState
						}).Trim().TrimEnd(':').Trim().TrimEnd(':');
			}
		}

		private int _networkCustomerMasterMode;
		public int network_customer_master_mode__v
		{
			get
			{
				return _networkCustomerMasterMode;
			}
			set
			{
				if (_networkCustomerMasterMode != value)
				{
					_networkCustomerMasterMode = value;
					RaisePropertyChanged(DATA_CHANGE_REQUEST.NETWORK_CUSTOMER_MASTER_MODE.NAME);
				}
			}
		}
		#endregion

		/// <summary>
		/// Starts from the base class's set and adds the status field name. HashSet.Add ignores a
		/// duplicate, so the result is the same if the base set already holds it.
		/// </summary>
		public override HashSet<string> FieldsToNotClone
		{
			get
			{
				HashSet<string> fieldsToNotClone = base.FieldsToNotClone;
				fieldsToNotClone.Add(DATA_CHANGE_REQUEST.STATUS.NAME);
				return fieldsToNotClone;
			}
		}


		/// <summary>
		/// Public, static and mutable, so it is shared by all instances. Each of the three keys
		/// maps to an identical string, so a lookup returns its own key, and any other key is
		/// absent.
		/// </summary>
		public static Dictionary<string, string> ObjectToDCRRecordType = new Dictionary<string, string>()
		{
			// CRM Object: DCR Record Type (requestTypes__c)
			{"account__v", "account__v"},
			{"address__v", "address__v"},
			{"child_account__v", "child_account__v"}  
		};

		/// <summary>
		/// Holds the same three identity pairs as ObjectToDCRRecordType. The two maps stay inverse
		/// of each other only while both are edited together.
		/// </summary>
		public static Dictionary<string, string> DCRRecordTypeToObject = new Dictionary<string, string>()
		{
			// CRM Object: DCR Record Type (requestTypes__c)
			{"account__v", "account__v"},
			{"address__v", "address__v"},
			{"child_account__v", "child_account__v"}
		};
	}
}
