/*
 * Models one line of a data change request: external and internal field names, old, new and final
 * values with localized copies, and the line's result and error. Each of these setters raises a
 * property change only when the value differs. DisplayValue prefers final_value__v and falls back
 * to new_value__v. FormattedDisplayValue then formats that value through the field metadata of the
 * object named in SObjectRefName. The members after the region are plain and raise no
 * notification.
 */
using Newtonsoft.Json;
using SeltaVo.Settings;

namespace SeltaVo.Model.Network
{
	public class MDataChangeRequestLine : SObject
	{
		/// <summary>
		/// These four status strings are shared by all instances. They are static fields rather
		/// than constants, so callers read them at run time instead of having them inlined.
		/// </summary>
		public static string changeAccepted = "change_accepted__v";
		public static string changeAlreadyApplied = "change_alreadyapplied__v";
		public static string changeModified = "change_modified__v";
		public static string changeRejected = "change_rejected__v";

		public MDataChangeRequestLine () : base()
		{
			this.SObjName = DATA_CHANGE_REQUEST_LINE.OBJECT_NAME.NAME;
		}

		#region Properties
		private string _DCR_request;
		public string data_change_request__v
		{
			get
			{
				return this._DCR_request;
			}
			set
			{
				if (_DCR_request != value)
				{
					_DCR_request = value;
					RaisePropertyChanged(DATA_CHANGE_REQUEST_LINE.DATA_CHANGE_REQUEST.NAME);
				}
			}
		}

		/// <summary>
		/// The names of any API Network field (this for sending the data etc)
		/// </summary>
		private string _externalFieldAPIName;
		public string external_field_api_name__v
		{
			get
			{
				return this._externalFieldAPIName;
			}
			set
			{
				if (_externalFieldAPIName != value)
				{
					_externalFieldAPIName = value;
					RaisePropertyChanged(DATA_CHANGE_REQUEST_LINE.EXTERNAL_FIELD_API_NAME.NAME);
				}
			}
		}

		/// <summary>
		/// The names of any CRM(or network) field (this for view logic etc)
		/// </summary>
		private string _fieldAPIName;
		public string field_api_name__v
		{
			get
			{
				return this._fieldAPIName;
			}
			set
			{
				if (_fieldAPIName != value)
				{
					_fieldAPIName = value;
					RaisePropertyChanged(DATA_CHANGE_REQUEST_LINE.FIELD_API_NAME.NAME);
				}
			}
		}

		private string _fieldName;
		public string field_name__v
		{
			get
			{
				return this._fieldName;
			}
			set
			{
				if (_fieldName != value)
				{
					_fieldName = value;
					RaisePropertyChanged(DATA_CHANGE_REQUEST_LINE.FIELD_NAME.NAME);
				}
			}
		}

		private string _finalValue;
		public string final_value__v
		{
			get
			{
				return this._finalValue;
			}
			set
			{
				if (_finalValue != value)
				{
					_finalValue = value;
					RaisePropertyChanged(DATA_CHANGE_REQUEST_LINE.FINAL_VALUE.NAME);
				}
			}
		}

		private string _newValue;
		public string new_value__v
		{
			get
			{
				return this._newValue;
			}
			set
			{
				if (_newValue != value)
				{
					_newValue = value;
					RaisePropertyChanged(DATA_CHANGE_REQUEST_LINE.NEW_VALUE.NAME);
				}
			}
		}

		private string _oldValue;
		public string old_value__v
		{
			get
			{
				return this._oldValue;
			}
			set
			{
				if (_oldValue != value)
				{
					_oldValue = value;
					RaisePropertyChanged(DATA_CHANGE_REQUEST_LINE.OLD_VALUE.NAME);
				}
			}
		}

		/// <summary>
		/// For example, a final value of "" with a new value of "ABC" gives "ABC", and a final
		/// value of "XYZ" gives "XYZ" whatever the new value is. When both are null, the result is
		/// null.
		/// </summary>
		public string DisplayValue
		{
			get
			{
				// SR5 - use the new value if the final value is empty - this can happen especially if the DCR was recalled
				if (!string.IsNullOrEmpty(final_value__v)) return final_value__v;
				else return new_value__v;
			}
		}

		/// <summary>
		/// Formatting happens only when SObjectRefName is set, the display value is non-empty and
		/// the metadata lookup finds field_api_name__v on that object. In every other case the raw
		/// DisplayValue is returned unchanged.
		/// </summary>
		public string FormattedDisplayValue
		{
			get
			{
				if (!string.IsNullOrEmpty(SObjectRefName))
				{
					var @field = MetadataProvider.GetObjectField(field_api_name__v, this.SObjectRefName, true);
					if (!string.IsNullOrEmpty(DisplayValue) && @field != null)
						return Localization.ValueFormatterAPI.ValueToFormatString(DisplayValue, @field, Localization.LocalizationUtils.Culture);
				}

				return DisplayValue;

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
					RaisePropertyChanged(DATA_CHANGE_REQUEST_LINE.RESOLUTION_NOTE.NAME);
				}
			}
		}

		private string _result;
		public string result__v
		{
			get
			{
				return this._result;
			}
			set
			{
				if (_result != value)
				{
					_result = value;
					RaisePropertyChanged(DATA_CHANGE_REQUEST_LINE.RESULT.NAME);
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
					RaisePropertyChanged(DATA_CHANGE_REQUEST_LINE.ERROR.NAME);
				}
			}
		}

		private string _newLocalizedValue;
		public string new_localized_value__v
		{
			get
			{
				return this._newLocalizedValue;
			}
			set
			{
				if (_newLocalizedValue != value)
				{
					_newLocalizedValue = value;
					RaisePropertyChanged(DATA_CHANGE_REQUEST_LINE.NEW_LOCALIZED_VALUE.NAME);
				}
			}
		}

		private string _oldLocalizedValue;
		public string old_localized_value__v
		{
			get
			{
				return this._oldLocalizedValue;
			}
			set
			{
				if (_oldLocalizedValue != value)
				{
					_oldLocalizedValue = value;
					RaisePropertyChanged(DATA_CHANGE_REQUEST_LINE.OLD_LOCALIZED_VALUE.NAME);
				}
			}
		}

		private string _finalLocalizedValue;
		public string final_localized_value__v
		{
			get
			{
				return this._finalLocalizedValue;
			}
			set
			{
				if (_finalLocalizedValue != value)
				{
					_finalLocalizedValue = value;
					RaisePropertyChanged(DATA_CHANGE_REQUEST_LINE.FINAL_LOCALIZED_VALUE.NAME);
				}
			}
		}
		#endregion

		/// <summary>
		/// Names the object whose metadata FormattedDisplayValue looks up; when it is null or
		/// empty, values are shown unformatted.
		/// </summary>
		public string SObjectRefName { get; set; }

		public bool HasPending { get; set; }

		/// <summary>
		/// A public field rather than a property, so it has no accessor and raises no change
		/// notification.
		/// </summary>
		public bool IncludeInNotes;

		public bool IsOdd { get; set; }

		/// <summary>
		/// Looked up in the message catalog on every read; nothing on the line affects the text.
		/// </summary>
		public string DCRPendingMessage
		{
			get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_DCR_DCR_EXIST, MessageCatalogConstants.MSG_CAT_DCR, MessageCatalogConstants.MSG_DEF_DCR_PENDING); }
		}
	}
}
