/*
 * Creates or updates records for the createRecord and updateRecord JavaScript calls. RunRequest
 * picks the action from Command. Each action checks the request, turns the incoming Fields into
 * typed values keyed by vault field names, saves through the data service, writes an activity log
 * entry, returns a JSON success callback and triggers an auto send. Any failure records an error
 * and runs the error callback instead. validateCreateRecordRequest stores the record type that
 * CreateRecord then uses, so validation must run first. For myinsights_data__v creates,
 * html_report__v must reach the fields, and StampHTMLReportId can supply it when called before
 * CreateRecord.
 */
using Metadata.SeltaVo.Metadata.VaultObject;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Localization;
using Tortenex.CrmDesktop.Common.Localization;
using System.Globalization;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Utilities;
using MelneDor.Common.Applications.Interfaces;

namespace SeltaVo.Utils.JavaScriptHandler
{
    public class MyInsightsCreateUpdateJavaScriptHelpers : MyInsightsJavaScriptHelpers2
    {
        /// <summary>
        /// Resolved from the service locator when the helper is constructed. It supplies record
        /// types, the modified-by field definition and the current user id.
        /// </summary>
        private readonly Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();
        /// <summary>
        /// Invalid stands for any Command other than the two function names; RunRequest then does
        /// nothing.
        /// </summary>
        protected enum MyInsightsCreateUpdateActionType { CreateRecord, UpdateRecord, Invalid }
        public const string CREATE_RECORD_FUNCTION_NAME = "createRecord";
        public const string UPDATE_RECORD_FUNCTION_NAME = "updateRecord";

        // Supported fieldTypes (vault types: whole numbers, int or long, are Number fields, text areas LongText)
        private readonly List<FieldType> _validCreateUpdateFieldTypes = new List<FieldType>()
        {
            FieldType.String,
            FieldType.Boolean,
            FieldType.Number,
            FieldType.Number,
            FieldType.Date,
            FieldType.DateTime,
            FieldType.Number,
            FieldType.LongText,
        };

        //Params
        private const string RECORD_TYPE_ID_PARAM_NAME = "object_type__v";
        /// <summary>
        /// When the base gives a null or empty name, requests target myinsights_data__v.
        /// </summary>
        public override string ObjectName
        {
            get
            {
                var objName = base.ObjectName;
                return string.IsNullOrEmpty(objName) ? "myinsights_data__v" : objName;
            }
        }

        /// <summary>
        /// False when the helpers manager or the data service is null. CreateRecord and
        /// UpdateRecord then return without any callback, not even an error one.
        /// </summary>
        private readonly bool _isValidConfig;

        //Translator
        private readonly ICcmTranslator _ccmTranslator;
        /// <summary>
        /// Null means not yet computed. After the first read the value is cached, so later changes
        /// to ObjectName are not picked up. With no translator, or a null translation, the value is
        /// ObjectName unchanged.
        /// </summary>
        private string _translatedObjectName;
        public string TranslatedObjectName
        {
            get
            {
                // Only check CCM and translate if ObjectName has value.
                if (_translatedObjectName == null && ObjectName.IsSomething(true))
                {
                    _translatedObjectName = _ccmTranslator?.ObjectToVault(ObjectName) ?? ObjectName;
                }
                return _translatedObjectName;
            }
        }

        /// <summary>
        /// Read from the object_type__v request field; null when absent. An empty value makes
        /// create validation fall back to the default object type.
        /// </summary>
        public string RecordTypeId
        {
            get { return getFieldValue(RECORD_TYPE_ID_PARAM_NAME)?.ToString(); }
        }

        /// <summary>
        /// Taken from the payload's "id" key rather than from Fields. getSobject matches it against
        /// both id and mobile_id__v.
        /// </summary>
        public string RecordId
        {
            get { return getPayloadValue("id")?.ToString(); }
        }

        /// <summary>
        /// For myinsights_data__v, each of these must be creatable or create validation fails with
        /// INVALID_TARGET_FIELD.
        /// </summary>
        private readonly List<string> _requiredMyInsightsDataFields = new List<string>()
        {
            "html_report__v",
            "mobile_id__v"
        };

        // Input fields that are not allowed (system fields)
        private readonly HashSet<string> _invalidInputFields = new HashSet<string>()
        {
            "id",
            "MayEdit",
            "modified_by__v",
            "modified_date__v",
            "last_device__v",
            "mobile_last_modified_datetime__v",
            "created_by__v",
            "created_date__v",
            "mobile_created_datetime__v",
            "ownerid__v",
            "IsDeleted",
            "IsLocked",
            "SystemModstamp",
            "unlock__v"
        };

        /// <summary>
        /// ccmTranslator may be null, in which case object and field names pass through
        /// untranslated.
        /// </summary>
        public MyInsightsCreateUpdateJavaScriptHelpers(
            System.Collections.Generic.Dictionary<string, object> requestPayload,
            IJavaScriptHelpersManager javaScriptHelpersManager,
            SeltaVo.Repository.IDataService dataSrc,
            ICcmTranslator ccmTranslator)
        {
            _requestPayload = requestPayload;
            _javaScriptHelpersManager = javaScriptHelpersManager;
            _dataSrc = dataSrc;
            _isValidConfig = _javaScriptHelpersManager != null && _dataSrc != null;

            _ccmTranslator = ccmTranslator;
        }

        /// <summary>
        /// Both actions finish their work synchronously before this returns.
        /// </summary>
        public override Task RunRequest()
        {
            switch (getActionType())
            {
                case MyInsightsCreateUpdateActionType.CreateRecord:
                    {
                        CreateRecord();
                        break;
                    }
                case MyInsightsCreateUpdateActionType.UpdateRecord:
                    {
                        UpdateRecord();
                        break;
                    }
                default:
                    {
                        break;
                    }
            }

            return null;
        }

        /// <summary>
        /// An empty id leaves everything unchanged. Otherwise ReportId is always set and later
        /// passed to the activity log. html_report__v is written only on a create for
        /// myinsights_data__v.
        /// </summary>
        public void StampHTMLReportId(string htmlReportId, ICcmTranslator ccmTranslator)
        {
            if (!string.IsNullOrEmpty(htmlReportId))
            {
                if ("myinsights_data__v" == TranslatedObjectName && MyInsightsCreateUpdateActionType.CreateRecord == getActionType())
                {
                    // Saves report Id to html_report__v field
                    setFieldValue("html_report__v", htmlReportId);
                }
                ReportId = htmlReportId;
            }
        }

        /// <summary>
        /// The match is case-sensitive and a null Command counts as empty, so "CreateRecord" or
        /// null both give Invalid.
        /// </summary>
        protected MyInsightsCreateUpdateActionType getActionType()
        {
            switch (Command ?? string.Empty)
            {
                case CREATE_RECORD_FUNCTION_NAME:
                    {
                        return MyInsightsCreateUpdateActionType.CreateRecord;
                    }
                case UPDATE_RECORD_FUNCTION_NAME:
                    {
                        return MyInsightsCreateUpdateActionType.UpdateRecord;
                    }
                default:
                    {
                        return MyInsightsCreateUpdateActionType.Invalid;
                    }
            }
        }

        /// <summary>
        /// Executes CreateRecord JavaScript Function.
        /// </summary>
        public void CreateRecord()
        {
            // Order matters: validation sets _recordTypeToCreate, field conversion follows, and
            // the save and callbacks come last.
            try
            {
                if (!_isValidConfig) { return; }
                // Validation returns false with an error set, and the error callback runs only
                // when one was recorded.
                if (!validateCreateRecordRequest())
                {
                    if (isError())
                    {
                        runErrorCallBack(_javaScriptHelpersManager);
                    }
                    return;
                }

                // A null result means a field failed conversion and an error was already recorded.
                var fields = getCreateUpdateRecordFields(MyInsightsCreateUpdateActionType.CreateRecord);
                if (fields == null)
                {
                    if (isError())
                    {
                        runErrorCallBack(_javaScriptHelpersManager);
                    }
                    return;
                }
                else if ("myinsights_data__v" == TranslatedObjectName &&
                    (!fields.ContainsKey("html_report__v") || string.IsNullOrEmpty(fields["html_report__v"].ToString())))
                {
                    // For myinsights_data__v, a missing or empty html_report__v blocks the create
                    // even when every other field converted.
                    setError(JavaScriptHandlerError.MISSING_RECORD_FIELD, new[] { CREATE_RECORD_FUNCTION_NAME, "html_report__v", getRequestPayloadString() }, null, null);
                    runErrorCallBack(_javaScriptHelpersManager);
                    return;
                }

                // The new id is used as-is for myinsights_data__v. For other objects
                // createNewRecord replaces it, through ref, with the builder's mobile id, so the
                // response reports the id that was saved.
                var mobileId = SeltaVo.Model.SObject.GetNewMobileID();
                if (!createNewRecord(fields, _dataSrc, _recordTypeToCreate.Id, TranslatedObjectName, ReportId, ref mobileId))
                {
                    setError(JavaScriptHandlerError.INVALID_FUNCTION_CALL, new[] { CREATE_RECORD_FUNCTION_NAME, getRequestPayloadString() }, null, null);
                    runErrorCallBack(_javaScriptHelpersManager);
                    return;
                }
                // The success JSON carries the mobile id, and the auto send is triggered only
                // after a successful save.
                RunCallBack(buildSuccessResponse(mobileId, MyInsightsCreateUpdateActionType.CreateRecord), _javaScriptHelpersManager);
                SeltaVo.Sync.RealTimeSyncUtils.TriggerAutoSend();
            }
            catch(Exception e)
            {
                // Any exception, including one thrown during conversion or save, is logged and
                // reported as INVALID_FUNCTION_CALL.
                SeltaVo.Service.Logger.WriteException(nameof(CreateRecord), e);
                setError(JavaScriptHandlerError.INVALID_FUNCTION_CALL, new[] { CREATE_RECORD_FUNCTION_NAME, getRequestPayloadString() }, null, null);
                runErrorCallBack(_javaScriptHelpersManager);
            }
        }

        /// <summary>
        /// Every field must pass or the whole call fails. The first problem sets its error and
        /// returns null, so callers get either all converted values or none. An empty Fields gives
        /// an empty dictionary. Keys in the result are the field definition names, not the input
        /// names.
        /// </summary>
        private Dictionary<string, object> getCreateUpdateRecordFields(MyInsightsCreateUpdateActionType type)
        {
            Dictionary<string, object> retFields = new();
            var executedFunctionName = type == MyInsightsCreateUpdateActionType.CreateRecord ? CREATE_RECORD_FUNCTION_NAME : UPDATE_RECORD_FUNCTION_NAME;

            // System fields are filtered here on the raw input key and again below on the
            // translated name, so a system field is dropped under either spelling.
            foreach (var kvpField in Fields.Where(x => !_invalidInputFields.Contains(x.Key)))
            {
                // Translation is keyed by ObjectName, while the definition lookup below uses
                // TranslatedObjectName.
                string vaultFieldName = _ccmTranslator?.FieldToVault(ObjectName, kvpField.Key) ?? kvpField.Key;
                if (_invalidInputFields.Contains(vaultFieldName))
                { continue; }

                // Skip Default Record Type Id param, defaults will be handled in CreateRecord
                if (RECORD_TYPE_ID_PARAM_NAME.Equals(vaultFieldName) &&
                    type == MyInsightsCreateUpdateActionType.CreateRecord)
                {
                    // On update, object_type__v is treated like any other field and must be
                    // editable.
                    continue;
                }

                var fieldDefn = getFieldDefn(TranslatedObjectName, vaultFieldName);

                // An unknown field is reported like one that is not creatable or editable. For
                // example, a read-only field on update gives INVALID_TARGET_FIELD.
                if (fieldDefn == null ||
                   (type == MyInsightsCreateUpdateActionType.CreateRecord && !fieldDefn.Creatable) ||
                   (type == MyInsightsCreateUpdateActionType.UpdateRecord && !fieldDefn.Editable))
                {
                    setError(JavaScriptHandlerError.INVALID_TARGET_FIELD, new[] { executedFunctionName, kvpField.Key }, null, null);
                    return null;
                }

                // Only String, Boolean, Number, Date, DateTime and LongText fields are accepted.
                if (!_validCreateUpdateFieldTypes.Contains(fieldDefn.Type))
                {
                    setError(JavaScriptHandlerError.UNSUPPORTED_FIELD_TYPE, new[] { executedFunctionName, ObjectName, kvpField.Key }, null, null);
                    return null;
                }
                else if ("myinsights_modified_by__v" == vaultFieldName)
                {
                    // myinsights_modified_by__v cannot come from input; the save methods set it
                    // themselves when the field is editable.
                    setError(JavaScriptHandlerError.UNSUPPORTED_FIELD_TYPE, new[] { executedFunctionName, ObjectName, kvpField.Key }, null, null);
                    return null;
                }
                else if (kvpField.Value == null && !fieldDefn.Nillable)
                {
                    // Null is accepted only for nillable fields.
                    setError(JavaScriptHandlerError.UNSUPPORTED_NULL_OPERATION, new[] { executedFunctionName, ObjectName, kvpField.Key }, null, null);
                    return null;
                }
                else if (TranslatedObjectName == "myinsights_data__v" && "html_report__v" == vaultFieldName && string.IsNullOrEmpty(Convert.ToString(kvpField.Value)))
                {
                    // On myinsights_data__v, html_report__v rejects null or empty text even if the
                    // field is nillable.
                    setError(JavaScriptHandlerError.UNSUPPORTED_NULL_OPERATION, new[] { executedFunctionName, "html_report__v", getRequestPayloadString() }, null, null);
                    return null;
                }

                // Nulls are stored without conversion, so the switch below never sees a null
                // value.
                if (kvpField.Value == null)
                {
                    // Dictionary.Add throws if two inputs resolve to the same definition name. The
                    // action's catch then reports INVALID_FUNCTION_CALL.
                    retFields.Add(fieldDefn.Name, null);
                    continue;
                }

                switch (fieldDefn.Type)
                {
                    // boolean - Requires "true" or "false" values
                    case FieldType.Boolean:
                        {
                            if (kvpField.Value != null)
                            {
                                // Only a bool or the words true or false in any case are accepted,
                                // so "1" or "yes" give INVALID_VALUE_FOR_FIELD.
                                var val = getBooleanFieldValue(kvpField.Value);
                                if (val != null)
                                { retFields.Add(fieldDefn.Name, val.Value); }
                                else
                                {
                                    setError(JavaScriptHandlerError.INVALID_VALUE_FOR_FIELD, new[] { executedFunctionName, ObjectName, kvpField.Key }, null, null);
                                    return null;
                                }
                            }
                            else
                            {
                                retFields.Add(fieldDefn.Name, null);
                            }
                            break;
                        }

                    // Date
                    case FieldType.Date:
                    case FieldType.DateTime:
                        {
                            // Date and DateTime fields both parse through the same date helper,
                            // and a null result rejects the value.
                            var val = LocalizationUtils.getDateFromString(kvpField.Value.ToString());
                            if (val == null)
                            {
                                setError(JavaScriptHandlerError.INVALID_VALUE_FOR_FIELD, new[] { executedFunctionName, ObjectName, kvpField.Key }, null, null);
                                return null;
                            }

                            retFields.Add(fieldDefn.Name, val);
                            break;
                        }

                    // Int / Long / Number
                    case FieldType.Number:
                        {
                            // For an Int32 field, int.TryParse uses integer styles and the current
                            // culture, so "42" passes while "42.0" is rejected.
                            if (fieldDefn.IsIntegralType)
                            {
                                if (fieldDefn.IsSystemInt32)
                                {
                                    if (int.TryParse(kvpField.Value.ToString(), out var intVal))
                                    {
                                        retFields.Add(fieldDefn.Name, intVal);
                                    }
                                    else
                                    {
                                        setError(JavaScriptHandlerError.INVALID_VALUE_FOR_FIELD, new[] { executedFunctionName, ObjectName, kvpField.Key }, null, null);
                                        return null;
                                    }
                                }
                                else
                                {
                                    // A decimal input such as "12.7" goes through ValueToDecimal
                                    // and Decimal.ToInt64, which truncates it to 12. A value that
                                    // fits neither type is rejected, as for an Int32 field.
                                    long? val = ValueFormatter.ValueToInt64(kvpField.Value, CultureInfo.InvariantCulture);
                                    if (val == null)
                                    {
                                        var decVal = ValueFormatter.ValueToDecimal(kvpField.Value, CultureInfo.InvariantCulture, fieldDefn.Scale);
                                        if (decVal != null)
                                        {
                                            // The decimal fallback accepts inputs the Int64 parse
                                            // refused. The decimal is parsed with the field's
                                            // Scale.
                                            val = Decimal.ToInt64(decVal.Value);
                                        }
                                        else
                                        {
                                            setError(JavaScriptHandlerError.INVALID_VALUE_FOR_FIELD, new[] { executedFunctionName, ObjectName, kvpField.Key }, null, null);
                                            return null;
                                        }
                                    }

                                    // Up to 9 digits always fits in an int, whose maximum has 10
                                    // digits, so such fields get an int and wider ones a long. For
                                    // example, precision 9 with 123456789 stores an int.
                                    if (fieldDefn.Precision <= 9 && val != null)
                                    {
                                        retFields.Add(fieldDefn.Name, (int)val);
                                    }
                                    else
                                    {
                                        retFields.Add(fieldDefn.Name, val);
                                    }
                                }
                            }
                            else if (decimal.TryParse(kvpField.Value.ToString(), NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out decimal decVal))
                            {
                                // For non-integral numbers, only a decimal point and a leading
                                // sign are allowed, with the invariant culture: "-3.5" passes,
                                // while "1,000", "1e3" and " 5" are rejected.
                                retFields.Add(fieldDefn.Name, decVal);
                            }
                            else
                            {
                                setError(JavaScriptHandlerError.INVALID_VALUE_FOR_FIELD, new[] { executedFunctionName, ObjectName, kvpField.Key }, null, null);
                                return null;
                            }
                            break;
                        }

                    // Prefer having both String and Text case in the same case statement.
                    case FieldType.String:
                    case FieldType.LongText:
                        {
                            // The value must already be a string; a JSON number such as 5 sent to
                            // a text field is rejected rather than converted.
                            if (!(kvpField.Value is string))
                            {
                                setError(JavaScriptHandlerError.INVALID_VALUE_FOR_FIELD, new[] { executedFunctionName, ObjectName, kvpField.Key }, null, null);
                                return null;
                            }
                            retFields.Add(fieldDefn.Name, kvpField.Value.ToString());
                            break;
                        }

                    default:
                        {
                            if (fieldDefn.MaxLength < kvpField.Value.ToString().Length)
                            {
                                setError(JavaScriptHandlerError.MAX_LENGTH_EXCEEDED, new[] { executedFunctionName, ObjectName, kvpField.Key }, null, null);
                                return null;
                            }
                            else
                            {
                                // Add others as is
                                retFields.Add(fieldDefn.Name, kvpField.Value.ToString());
                            }
                            break;
                        }
                }
            }
            return retFields;
        }

        /// <summary>
        /// Set by validateCreateRecordRequest and read by CreateRecord; it keeps its value between
        /// calls on the same instance.
        /// </summary>
        private ObjectType _recordTypeToCreate;
        /// <summary>
        /// Checks run in a fixed order: payload, object name, creatable object, required fields,
        /// record type. The first failure sets its own error and returns false.
        /// </summary>
        private bool validateCreateRecordRequest()
        {
            if (_requestPayload == null || _requestPayload.Keys.Count == 0)
            {
                setError(JavaScriptHandlerError.INVALID_FUNCTION_CALL, new[] { CREATE_RECORD_FUNCTION_NAME, getRequestPayloadString() }, null, null);
                return false;
            }
            if (string.IsNullOrEmpty(TranslatedObjectName))
            {
                setError(JavaScriptHandlerError.MISSING_RECORD_FIELD, new[] { CREATE_RECORD_FUNCTION_NAME, OBJECT_FIELD_NAME, getRequestPayloadString() }, null, null);
                return false;
            }

            // This check uses the translated name, but the error reports the untranslated
            // ObjectName.
            if (!isObjectCreateable(TranslatedObjectName))
            {
                setError(JavaScriptHandlerError.OBJECT_NOT_CREATEABLE, new[] { CREATE_RECORD_FUNCTION_NAME, ObjectName }, null, null);
                return false;
            }

            // Only myinsights_data__v has required fields, so for other objects this list is
            // always empty.
            var reqFieldsNonCreateable = getNonCreateableRequiredFields(TranslatedObjectName);
            if (reqFieldsNonCreateable.Count > 0)
            {
                setError(JavaScriptHandlerError.INVALID_TARGET_FIELD, new[] { CREATE_RECORD_FUNCTION_NAME, string.Join(',', reqFieldsNonCreateable) }, null, null);
                return false;
            }

            // With no object_type__v, the object's default type is used; otherwise the type is
            // looked up by id for the translated object.
            if (string.IsNullOrEmpty(RecordTypeId))
            {
                _recordTypeToCreate = _metadataProvider.GetDefaultObjectType(TranslatedObjectName, true);
            }
            else
            {
                _recordTypeToCreate = _metadataProvider.GetObjectTypeById(RecordTypeId, TranslatedObjectName, Tortenex.CrmDesktop.Common.Interfaces.Core.ObjectTypeFilter.IgnoreAttemptingToModifyDefaultObjectType);
            }

            // A type that is missing, unavailable or has no id fails with INVALID_RECORD_ID,
            // reporting its id or an empty string.
            if (_recordTypeToCreate == null || !_recordTypeToCreate.Available || string.IsNullOrEmpty(_recordTypeToCreate.Id))
            {
                setError(JavaScriptHandlerError.INVALID_RECORD_ID, new[] { CREATE_RECORD_FUNCTION_NAME, _recordTypeToCreate?.Id ?? string.Empty }, null, null);
                return false;
            }

            return true;
        }

        /// <summary>
        /// A myinsights_data__v record is built directly, with the given mobileId as both id and
        /// mobile_id__v and a generated name. Other objects come from SObjectBuilder, whose mobile
        /// id is copied back to the caller.
        /// </summary>
        private bool createNewRecord(Dictionary<string, object> fieldValues, SeltaVo.Repository.IDataService dataService, string recordTypeId, string objName, string reportId, ref string mobileId)
        {
            SeltaVo.Model.SObject sob;
            if (TranslatedObjectName == "myinsights_data__v")
            {
                sob = new SeltaVo.Model.MMyInsightsData
                {
                    SObjName = objName,
                    IsNew_vod = true,
                    object_type__v = recordTypeId,
                    mobile_id__v = mobileId,
                    id = mobileId
                };
                sob.name__v = sob.GetNewName();
            }
            else
            {
                sob = SeltaVo.Model.SObjectBuilder.CreateNewInstance(TranslatedObjectName, recordTypeId);
                mobileId = sob.mobile_id__v;
            }

            // Input values are copied onto the new record. The modified-by key is skipped here and
            // set below only when its field is editable.
            foreach (var kvp in fieldValues)
            {
                if (kvp.Key == "myinsights_modified_by__v")
                {
                    continue;
                }
                sob.SetValue(kvp.Key, kvp.Value);
            }

            // NOTE: If modified by field exists in field schema and is editable set modified by value.
            var modifiedByField = _metadataProvider.GetObjectField("myinsights_modified_by__v", objName, true);
            if (modifiedByField is not null && modifiedByField.Editable)
            {
                sob.SetValue("myinsights_modified_by__v", _metadataProvider.GetUserInfo().userId);
            }

            // The activity log is written only when Save reports success, and that result is
            // returned unchanged.
            var res = dataService.Save(sob);
            if (res)
            {
                SeltaVo.Service.ActivityLog.updateActionLog("MyInsights", objName, "Data Modified", "Create", mobileId, reportId, null, null, SeltaVo.Service.ActivityLog.logid.noId);
            }
            return res;
        }

        /// <summary>
        /// An empty object name gives an empty list. Otherwise the list holds each required
        /// myinsights_data__v field that is not creatable.
        /// </summary>
        private List<string> getNonCreateableRequiredFields(string objName)
        {
            var ret = new List<string>();
            if (string.IsNullOrEmpty(objName))
            {
                return ret;
            }

            if (objName == "myinsights_data__v")
            {
                foreach (var reqField in _requiredMyInsightsDataFields)
                {
                    if (!isFieldCreateable(TranslatedObjectName, reqField))
                    {
                        ret.Add(reqField);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// The case-insensitive word check comes before bool.TryParse because TryParse alone also
        /// accepts surrounding whitespace. For example, " true " is rejected here but would parse
        /// on its own.
        /// </summary>
        private bool? getBooleanFieldValue(object val)
        {
            if (val == null)
            { return null; }

            if (val is bool)
            { return (bool)val; }

            if (val is string && !string.IsNullOrEmpty(val.ToString()))
            {
                if ((StringUtils.IsStringsEqualCaseInsensitive("true", val.ToString())
                    || StringUtils.IsStringsEqualCaseInsensitive("false", val.ToString())) && bool.TryParse(val.ToString(), out bool b))
                {
                    return b;
                }
            }

            return null;
        }

        /// <summary>
        /// For example, a create with MessageId 7 serializes success true, messageId 7 and a data
        /// object holding the id. An update has no data object, and a null mobile id becomes an
        /// empty string.
        /// </summary>
        private string buildSuccessResponse(string mobileId, MyInsightsCreateUpdateActionType type)
        {
            var ret = new Dictionary<string, object>
            {
                { "success", true }
            };

            if (MessageId != null)
            {
                ret.Add("messageId", MessageId.Value);
            }

            if (type == MyInsightsCreateUpdateActionType.CreateRecord)
            {
                var data = new Dictionary<string, object>
                {
                    { "id", mobileId ?? string.Empty }
                };
                ret.Add(RESPONSE_DATA_HEADER_ARG_NAME, data);
            }

            return JsonConvert.SerializeObject(ret);
        }

        /// <summary>
        /// Executes UpdateRecord JavaScript API
        /// </summary>
        public void UpdateRecord()
        {
            // Same sequence as CreateRecord. Field conversion runs before the record lookup, so a
            // bad field is reported even when the id matches nothing.
            try
            {
                if (!_isValidConfig) { return; }
                if (!validateUpdateRecordRequest())
                {
                    if (isError())
                    {
                        runErrorCallBack(_javaScriptHelpersManager);
                    }
                    return;
                }

                var fields = getCreateUpdateRecordFields(MyInsightsCreateUpdateActionType.UpdateRecord);
                if (fields == null)
                {
                    if (isError())
                    {
                        runErrorCallBack(_javaScriptHelpersManager);
                    }
                    return;
                }

                // The record is looked up only after validation has confirmed that RecordId is not
                // empty.
                var sObj = getSobject(RecordId);
                if (sObj == null)
                {
                    setError(JavaScriptHandlerError.INVALID_RECORD_ID, new[] { UPDATE_RECORD_FUNCTION_NAME, RecordId ?? string.Empty }, null, null);
                    runErrorCallBack(_javaScriptHelpersManager);
                    return;
                }

                if (!updateRecord(fields, _dataSrc, sObj, ReportId))
                {
                    setError(JavaScriptHandlerError.INVALID_FUNCTION_CALL, new[] { UPDATE_RECORD_FUNCTION_NAME, getRequestPayloadString() }, null, null);
                    runErrorCallBack(_javaScriptHelpersManager);
                    return;
                }

                RunCallBack(buildSuccessResponse(null, MyInsightsCreateUpdateActionType.UpdateRecord), _javaScriptHelpersManager);
                SeltaVo.Sync.RealTimeSyncUtils.TriggerAutoSend();
            }
            catch (Exception e)
            {
                SeltaVo.Service.Logger.WriteException(nameof(UpdateRecord), e);
                setError(JavaScriptHandlerError.INVALID_FUNCTION_CALL, new[] { UPDATE_RECORD_FUNCTION_NAME, getRequestPayloadString() }, null, null);
                runErrorCallBack(_javaScriptHelpersManager);
            }
        }

        /// <summary>
        /// Overwrites the shared data source's object name and where clause, so these settings stay
        /// on _dataSrc after the call.
        /// </summary>
        private SeltaVo.Model.SObject getSobject(string id)
        {
            if (string.IsNullOrEmpty(id)) { return null; }

            _dataSrc.ObjectName = TranslatedObjectName;
            // Single quotes are doubled so the id stays inside the quoted literal. For example,
            // a'b becomes 'a''b'. The same value is compared with both id and mobile_id__v.
            _dataSrc.WhereClause = string.Format("{0} = '{1}' OR {2} = '{1}'", "id", id.Replace("'", "''"), "mobile_id__v");
            _dataSrc.Execute(true);
            var sObjs = _dataSrc.GetSObjects();

            // Exactly one match is required. Zero matches, or several, return null and lead to
            // INVALID_RECORD_ID.
            if (sObjs != null && sObjs.Count == 1)
            {
                return sObjs.FirstOrDefault();
            }

            return null;
        }

        /// <summary>
        /// Checks run in a fixed order: payload, object name, updateable object, record id. A
        /// non-updateable object is reported with the OBJECT_NOT_CREATEABLE code.
        /// </summary>
        private bool validateUpdateRecordRequest()
        {
            if (_requestPayload == null || _requestPayload.Keys.Count == 0)
            {
                setError(JavaScriptHandlerError.INVALID_FUNCTION_CALL, new[] { UPDATE_RECORD_FUNCTION_NAME, getRequestPayloadString() }, null, null);
                return false;
            }
            if (string.IsNullOrEmpty(TranslatedObjectName))
            {
                setError(JavaScriptHandlerError.MISSING_RECORD_FIELD, new[] { UPDATE_RECORD_FUNCTION_NAME, OBJECT_FIELD_NAME, getRequestPayloadString() }, null, null);
                return false;
            }

            if (!isObjectUpdateable(TranslatedObjectName))
            {
                setError(JavaScriptHandlerError.OBJECT_NOT_CREATEABLE, new[] { UPDATE_RECORD_FUNCTION_NAME, ObjectName }, null, null);
                return false;
            }

            if (string.IsNullOrEmpty(RecordId))
            {
                setError(JavaScriptHandlerError.MISSING_RECORD_FIELD, new[] { UPDATE_RECORD_FUNCTION_NAME, "id", RecordId ?? string.Empty }, null, null);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Null input returns false. An empty field set returns true without saving, so the caller
        /// still sends a success callback.
        /// </summary>
        private bool updateRecord(Dictionary<string, object> fieldValues, SeltaVo.Repository.IDataService dataService, SeltaVo.Model.SObject sObj, string reportId)
        {
            if (fieldValues == null || sObj == null)
            {
                return false;
            }
            if (fieldValues.Count == 0)
            {
                return true;
            }
            // SelectFields is replaced with a fresh set that collects each field name written
            // below, plus modified-by when it is set.
            dataService.SelectFields = new HashSet<string>();

            foreach (var kvp in fieldValues)
            {
                if (kvp.Key == "myinsights_modified_by__v")
                {
                    continue;
                }
                sObj.SetValue(kvp.Key, kvp.Value);
                dataService.SelectFields.Add(kvp.Key);
            }

            // NOTE: If modified by field exists in field schema and is editable set modified by value.
            var modifiedByField = _metadataProvider.GetObjectField("myinsights_modified_by__v", sObj.SObjName, true);
            if (modifiedByField is not null && modifiedByField.Editable)
            {
                sObj.SetValue("myinsights_modified_by__v", _metadataProvider.GetUserInfo().userId);
                dataService.SelectFields.Add("myinsights_modified_by__v");
            }

            var res = dataService.Save(sObj);
            if (res)
            {
                // The log entry uses the record's id, which may be the server id or the mobile id
                // depending on which one matched.
                SeltaVo.Service.ActivityLog.updateActionLog("MyInsights", sObj.SObjName, "Data Modified", "Update", sObj.id, reportId, null, null, SeltaVo.Service.ActivityLog.logid.noId);
            }
            return res;
        }
    }
}
