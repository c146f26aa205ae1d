/*
 * Turns requests posted by an HTML report page hosted in a WebView2 into app actions: creating a
 * new record, opening an existing one, or a smart-linking step that launches presentation media or
 * acts on a suggestion. Each public entry point (NewRecord, ViewRecord, SmartLinking) first stores
 * the web view, then parseRequest pulls the object name, fields JSON, target array, callback name
 * and smart-link action and options out of the raw text into instance fields. validateRequest then
 * checks that state against whitelists and required-field sets, and the handler builds a view
 * model and navigates, or runs the page's error or success callback. Because the parsed state
 * lives on the instance, parseRequest must run before validateRequest and the handler steps, and
 * overlapping requests on one instance would overwrite each other's state. Suggestion results
 * arrive later through RunSmartLinkCallback, which depends on _webView and _callBack still holding
 * this request's values.
 */
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;
using SeltaVo.ViewModel.MyInsights;
using MelneDor.Common.Applications.Interfaces;
using Tortenex.CrmDesktop.Common.CustomAppActions;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Services.Interfaces;

namespace SeltaVo.Utils.JavaScriptHandler
{
    /// <summary>
    /// Errors follow one pattern throughout: a check calls setError with a numeric code and returns
    /// false, and each caller sets its own generic code only when isError shows nothing was
    /// recorded yet, so the most specific code reaches the page.
    /// </summary>
    public class MyInsightsLinkingJavaScriptHelpers : MyInsightsJavaScriptHelpers
    {
        /// <summary>
        /// Argument names searched for in the raw request text, as in "fields({...})" and
        /// "target([...])"; matching ignores case.
        /// </summary>
        public const string FIELDS_ARG_NAME = "fields";
        public const string TARGET_ARG_NAME = "target";

        /// <summary>
        /// Keys read from the fields JSON or the smart-linking payload, all looked up without
        /// regard to case; ACCOUNT_PARAM also serves as the object name for account lookups and as
        /// the key in new-record view model parameters.
        /// </summary>
        public const string ACCOUNT_PARAM = "account__v";
        public const string RECORD_ID_PARAM = "id";
        public const string RECORD_TYPE_PARAM = "object_type__v";
        public const string OBJECT_PARAM = "object";
        public const string ACTION_PARAM = "action";
        public const string OPTIONS_PARAM = "options";

        /// <summary>
        /// Members of the smart-linking "options" value: prefill carries values such as the call
        /// object, record carries the target record.
        /// </summary>
        public const string OPTIONS_PREFILL_MEMBER_NAME = "prefill";
        public const string OPTIONS_RECORD_MEMBER_NAME = "record";

        /// <summary>
        /// The only action strings validateRequest accepts for smart linking;
        /// getSmartLinkingActionType maps them to SmartLinkingActions without regard to case.
        /// </summary>
        public const string LAUNCH_ACTION_NAME = "launch";
        public const string EXECUTE_ACTION_NAME = "execute";
        public const string COMPLETE_ACTION_NAME = "complete";
        public const string DISMISS_ACTION_NAME = "dismiss";

        // Temp, until migration of Live data (from legacy names to Api names)
        private const string LEGACY_CALL_OBJECT = "Call2_vod__c";
        /// <summary>
        /// Each legacy name is only consulted when the lookup by the matching API-style key gives
        /// null.
        /// </summary>
        private const string LEGACY_ACCOUNT_FIELD = "Account_vod__c";
        private const string LEGACY_PRESENTATION_ID_FIELD = "Presentation_Id_vod__c";
        private const string LEGACY_KEY_MESSAGE_OBJECT = "Key_Message_vod__c";
        private const string LEGACY_MEDIA_FILE_NAME_FIELD = "Media_File_Name_vod__c";
        private const string LEGACY_RECORD_ID_PARAM = "Id";
        private const string LEGACY_RECORD_TYPE_PARAM = "RecordTypeId";

        /// <summary>
        /// One entry of the "target" array in a view request; ViewRecord compares each non-empty id
        /// in it against the account's HTML reports, and the JsonProperty names map both API-style
        /// and legacy keys.
        /// </summary>
        private class TargetIdCollection
        {
            [JsonProperty("id")]
            public string Id { get; set; }
            [JsonProperty("external_id__v")]
            public string ExternalId { get; set; }
            [JsonProperty("studio_id__v")]
            public string StudioId { get; set; }
            [JsonProperty("External_Id_vod__c")]
            public string LegacyExternalId { get; set; }
            [JsonProperty("Studio_Id_vod__c")]
            public string LegacyStudioId { get; set; }
        }

        /// <summary>
        /// Chooses which regular expressions parseRequest applies and which branch validateRequest
        /// and isAllRequiredFieldsDefined take.
        /// </summary>
        public enum LinkingActions
        {
            Create,
            View,
            SmartLinking
        }

        /// <summary>
        /// Unknown stands for a missing or unrecognised action string; runSuggestions refuses it.
        /// </summary>
        public enum SmartLinkingActions
        {
            Unknown,
            Launch,
            Execute,
            Complete,
            Dismiss
        }

        /// <summary>
        /// Worked out by getSmartLinkingType from the object API name and the action; SmartLinking
        /// does nothing further for Unknown.
        /// </summary>
        public enum SmartLinkingTypes
        {
            Unknown,
            LaunchMedia,
            Suggestions
        }

        /// <summary>
        /// Objects that NewRecord may create; names are compared without regard to case, and
        /// getObjectApiName uses these spellings to normalise the requested name.
        /// </summary>
        protected static HashSet<string> _createObjectWhiteList = new HashSet<string> { "call2__v", "order__v", "inventory_monitoring__v", "medical_insight__v", "medical_inquiry__v", "sent_email__v"};
        /// <summary>
        /// Objects that ViewRecord may open; custom objects ending in "__c" but not "_vod__c" are
        /// accepted as well through isCustomNonTortenexObject.
        /// </summary>
        private static HashSet<string> _viewObjectWhiteList = new HashSet<string> { "account__v", "order__v", "inventory_monitoring__v", "account_plan__v", "plan_tactic__v", "account_tactic__v", "call_objective__v", "medical_event__v", "call2__v", "survey_target__v", "medical_insight__v", "medical_inquiry__v", "sent_email__v", "action_item__v", "swot__v", "goal__v"};
        private static HashSet<string> _smartLinkingActions = new HashSet<string> { LAUNCH_ACTION_NAME, EXECUTE_ACTION_NAME, COMPLETE_ACTION_NAME, DISMISS_ACTION_NAME };
        /// <summary>
        /// Entry points from which any linking request is refused, with code 1406 for create and
        /// 1506 otherwise.
        /// </summary>
        private static HashSet<EntryPoints> _invalidEntryPoints = new HashSet<EntryPoints> { EntryPoints.Orders, EntryPoints.Inventory_Monitoring};

        /// <summary>
        /// Field keys that a create request must contain, checked against the translated field
        /// names.
        /// </summary>
        private static HashSet<string> _newObjectRequiredFields = new HashSet<string> { ACCOUNT_PARAM };
        /// <summary>
        /// Field keys that a view request must contain; the check ignores case.
        /// </summary>
        private static HashSet<string> _viewRecordRequiredFields = new HashSet<string> { RECORD_ID_PARAM };

        /// <summary>
        /// Each tuple is (API-style object key, legacy key); a required prefill member counts as
        /// present when either key gives a value, and Suggestions maps to an empty set, so it
        /// requires nothing.
        /// </summary>
        private static Dictionary<SmartLinkingTypes, HashSet<(string, string)>> _smartLinkingRequiredPreFillFields = new Dictionary<SmartLinkingTypes, HashSet<(string, string)>>
        {
            {SmartLinkingTypes.LaunchMedia,
                new HashSet<(string,string)>
                {
                    ("call2__v",LEGACY_CALL_OBJECT)
                }
            },
            {SmartLinkingTypes.Suggestions,
                new HashSet<(string,string)>
                {
                }
            }
        };
        /// <summary>
        /// Besides required fields, the only keys a create request may carry; any other key makes
        /// validateRequest fail with code 1425.
        /// </summary>
        private static HashSet<string> _newObjectOptionalFields = new HashSet<string> { RECORD_TYPE_PARAM };
        /// <summary>
        /// Objects created without an account: they skip the required-field check and the account
        /// check in NewRecord.
        /// </summary>
        private static HashSet<string> _objectsWithNoRequiredFields = new HashSet<string> { "medical_insight__v" };
        /// <summary>
        /// Objects whose record type is worked out by getRecordTypeId instead of being offered in
        /// the record type selector.
        /// </summary>
        private static HashSet<string> _objectsWithDefaultRecordType = new HashSet<string> { "order__v", "call2__v", "inventory_monitoring__v", "sent_email__v" };
        /// <summary>
        /// Objects for which an empty record type is accepted when no record type argument was
        /// given.
        /// </summary>
        protected static HashSet<string> _objectsWithNoRecordTypeNeeded = new HashSet<string> { "inventory_monitoring__v" };
        /// <summary>
        /// Extra optional fields per object, appended to _newObjectOptionalFields by
        /// getOptionalFields.
        /// </summary>
        private static Dictionary<string, HashSet<string>> _newObjectSpecificOptionalFields = new Dictionary<string, HashSet<string>>
        {
            {
                "sent_email__v",
                new HashSet<string> {
                    "approved_email_template__v",
                    "email_fragments__v"
                }
            }
        };
         /// <summary>
         /// Objects whose record type is fixed, ignoring any type the request names; for
         /// sent_email__v it is the type whose Api_Name__v is myinsights__v.
         /// </summary>
         private static HashSet<string> _objectsWithMandatoryRecordType = new HashSet<string> { "sent_email__v" };

        /// <summary>
        /// Filled on first use through the NavigationService property.
        /// </summary>
        private SeltaVo.Service.INavigationService _navigationService;
        /// <summary>
        /// Web view of the request being handled; RunSmartLinkCallback needs it to reach the page,
        /// and the RunCallBack overrides clear it.
        /// </summary>
        private WebView2 _webView;

        public Action<SmartLinkCallbackResult> SmartLinkSuggestionCallbackAction;
        /// <summary>
        /// Resolves the navigation service on first read and keeps it for later reads.
        /// </summary>
        protected SeltaVo.Service.INavigationService NavigationService
        {
            get
            {
                if (_navigationService == null)
                {
                    _navigationService = getNavigationService();
                }
                return _navigationService;
            }
        }

        /// <summary>
        /// Resolved once when the instance is constructed and used for user info, default record
        /// types and report type names.
        /// </summary>
        readonly Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();
        /// <summary>
        /// Translator passed to validateRequest for smart-linking requests, whose names are checked
        /// as given.
        /// </summary>
        readonly ICcmTranslator _identityCcmTranslator = new IdentityCcmTranslator();

        public MyInsightsLinkingJavaScriptHelpers()
        {
        }

        /// <summary>
        /// The entry point is later checked against _invalidEntryPoints and the report is passed to
        /// the logging calls.
        /// </summary>
        public MyInsightsLinkingJavaScriptHelpers(EntryPoints entryPoint, SeltaVo.Model.MHTMLReport htmlReport) : base(entryPoint, htmlReport)
        {
        }

        /// <summary>
        /// Object name after ObjectToVault translation; empty or null when the request named none.
        /// </summary>
        protected string _objectName;
        /// <summary>
        /// Same name spelled as in the matching whitelist when it is listed there, otherwise
        /// unchanged.
        /// </summary>
        protected string _objectApiName;
        /// <summary>
        /// For create and view, the fields JSON (keys translated on create); for smart linking, the
        /// whole payload object.
        /// </summary>
        protected JObject _fields;
        protected JArray _target;
        /// <summary>
        /// Name of the page's JavaScript callback, taken from the text after the last "})".
        /// </summary>
        protected string _callBack;

        protected string _action;
        protected JToken _options;
        protected JObject _preFill;
        protected JObject _record;

        /// <summary>
        /// Fills the instance fields from the raw request: the callback name first, then either the
        /// object, fields and target arguments or the smart-linking payload. It returns false only
        /// on empty input or when an exception is thrown; when a pattern does not match, its field
        /// is just left unset and validateRequest reports what is missing.
        /// </summary>
        protected bool parseRequest(string request, LinkingActions action)
        {
            try
            {
                if (string.IsNullOrEmpty(request)) { return false; }
                // Inserts an empty "fields({})" when the fields argument holds no JSON, so the
                // fields pattern below still finds an object.
                request = prepRequestForParse(request);

                Regex r = new Regex(@"[}]\s*[)]\s*(.*?)\s*[(]", RegexOptions.IgnoreCase); //Identify the CallBack function (example: "webkit.messageHandlers.myInsightsNewRecord.postMessage({...}),CALLBACK_FUNCTION()" ==> r will hold CALLBACK_FUNCTION)
                MatchCollection matches = r.Matches(request);
                // The last match is used, so the callback named after the final "})" wins; for
                // "...postMessage({...}),onDone(x)" the group is ",onDone" and trimming commas
                // leaves "onDone".
                if (matches.Count > 0 && matches[matches.Count - 1].Groups.Count == 2)
                {
                    _callBack = matches[matches.Count - 1].Groups[1].Value;
                    if (!string.IsNullOrEmpty(_callBack))
                    {
                        _callBack = _callBack.Trim().Trim(',');
                    }
                }

                switch (action)
                {
                    case LinkingActions.Create:
                    case LinkingActions.View:
                        // For create the pattern looks for "newRecord(", for view "viewRecord(";
                        // group 2 is the text up to the first ")", so "viewRecord(account__v)"
                        // gives "account__v".
                        Regex normalObjRegEx = new Regex(string.Format("({0})\\s*[(]\\s*(.*?)\\s*[)]", (action == MyInsightsLinkingJavaScriptHelpers.LinkingActions.Create ? "newRecord" : "viewRecord")), RegexOptions.IgnoreCase); //Identify the name of the object (example: "webkit.messageHandlers.myInsightsViewRecord.postMessage({...}),CALLBACK_FUNCTION(calltype__v)" ==> normalObjRegEx will hold object name: calltype__v)
                        Regex fieldsRegEx = new Regex(string.Format("({0})\\s*[(]\\s*(.*?)\\s*[)]", FIELDS_ARG_NAME), RegexOptions.IgnoreCase); //Identify the FIELDS value (FIELDS value is always a JSON) (example:"webkit.messageHandlers.myInsightsNewRecord.postMessage({...}),CALLBACK_FUNCTION(calltype__v, FIELDS({...}))" ==> fieldsRegEx will hold the JSON object: {...})
                        Regex targetRegEx = new Regex(string.Format("({0})\\s*[(]\\s*(.*?)\\s*[)]", TARGET_ARG_NAME), RegexOptions.IgnoreCase); //Identify the TARGET value (TARGET value is always a JSON) (example:"webkit.messageHandlers.myInsightsNewRecord.postMessage({...}),CALLBACK_FUNCTION(calltype__v, TARGET({...}))" ==> targetRegEx will hold the JSON object: {...})

                        MatchCollection objectMatches = normalObjRegEx.Matches(request);
                        MatchCollection fieldMatches = fieldsRegEx.Matches(request);
                        MatchCollection targetMatches = targetRegEx.Matches(request);

                        // Exactly one match is required; zero or several matches leave the object
                        // name unset.
                        if (objectMatches.Count == 1 && objectMatches[0].Groups.Count == 3)
                        {
                            // Runs before setFields because setFields translates the field keys
                            // for the object name set here.
                            setObjectName(objectMatches[0].Groups[2].Value, action);
                        }
                        if (fieldMatches.Count == 1 && fieldMatches[0].Groups.Count == 3)
                        {
                            setFields(fieldMatches[0].Groups[2].Value, action);
                        }
                        if (targetMatches.Count == 1 && targetMatches[0].Groups.Count == 3)
                        {
                            // The target value must be a JSON array; an object here fails the cast
                            // and the exception makes parseRequest return false.
                            _target = (JArray)JsonConvert.DeserializeObject(targetMatches[0].Groups[2].Value); //deserialization of "{...}" to JObject
                        }

                        break;
                    case LinkingActions.SmartLinking:
                        // The pattern is anchored at both ends: the request must start with
                        // "tortenex:smartLinking(" and end with "),name(arg)". Group 2 is
                        // everything between them, taken greedily so nested parentheses in the
                        // JSON stay inside it.
                        Regex smartLinkingRegEx = new Regex(@"(^tortenex:smartLinking\s*[(]\s*)(.*)([)]\s*,\s*\w*\s*[(]\s*\w*\s*[)]\z)", RegexOptions.IgnoreCase); //Identify the FIELDS value (FIELDS value is always a JSON) (example:"webkit.messageHandlers.smartLinking.postMessage("tortenex:smartLinking({...}),CALLBACK_FUNCTION(calltype__v))" ==> fieldsRegEx will hold the JSON object: {...})
                        MatchCollection smartLinkingMatches = smartLinkingRegEx.Matches(request);

                        if (smartLinkingMatches != null && smartLinkingMatches.Count == 1 && smartLinkingMatches[0].Groups.Count == 4)
                        {
                            // The whole payload becomes _fields, and the object, action and
                            // options members are then read from it.
                            _fields = (JObject)JsonConvert.DeserializeObject(smartLinkingMatches[0].Groups[2].Value.Trim()); //deserialization of "{...}" to JObject

                            setObjectName(_fields.GetValue(OBJECT_PARAM, StringComparison.CurrentCultureIgnoreCase).Value<string>(), action);
                            _action = _fields.GetValue(ACTION_PARAM, StringComparison.CurrentCultureIgnoreCase).Value<string>();
                            _options = _fields.GetValue(OPTIONS_PARAM, StringComparison.CurrentCultureIgnoreCase);
                            // Options may be a JSON object or a string holding JSON;
                            // getValueFromJsonObject parses the string form before reading prefill
                            // and record.
                            if (_options != null)
                            {
                                _preFill = (JObject) getValueFromJsonObject(OPTIONS_PREFILL_MEMBER_NAME, _options);
                                _record = (JObject) getValueFromJsonObject(OPTIONS_RECORD_MEMBER_NAME, _options);
                            }

                        }
                        break;
                }
                
                // Reached even when no pattern matched; missing parts are left for validateRequest
                // to report.
                return true;
            }
            catch(Exception ex)
            {
                SeltaVo.Service.Logger.WriteException("parseRequest", ex);
                return false;
            }
        }

        //Adding the "options" object parameter completing request if needed.
        protected string prepRequestForParse(string request)
        {
            if (string.IsNullOrEmpty(request)) { return request; }
            try
            {
                /*
                 * If 'Options' object is missing: add it to the request.
                 * Example: webkit.messageHandlers.myInsightsViewRecord.postMessage(Presentation), onClmPresentationComplete)
                 * -> webkit.messageHandlers.myInsightsViewRecord.postMessage(Presentation, fields({})), onClmPresentationComplete)
                 */
                Regex viewRecordMissingOptionsRegEx = new Regex(string.Format("({0}|{1})[(]\\w*[)]\\s*,(\\s*{2}\\s*[(]\\s*\\w*[)])", "newRecord", "viewRecord", FIELDS_ARG_NAME), RegexOptions.IgnoreCase); //example (for View action): webkit.messageHandlers.myInsightsViewRecord.postMessage({...}),CALLBACK_FUNCTION ==> request will be altered to: webkit.messageHandlers.myInsightsViewRecord.postMessage({...}, fields({})),CALLBACK_FUNCTION)
                MatchCollection matches = viewRecordMissingOptionsRegEx.Matches(request);
                if (matches.Count == 1 && matches[0].Groups.Count == 3)
                {
                    // The fields call is rebuilt with an empty object:
                    // "viewRecord(account__v),fields()" becomes
                    // "viewRecord(account__v),fields({})", and any spaces at the start of group 2
                    // are dropped.
                    return string.Concat(new List<string>
                        {
                            request.Substring(0, matches[0].Groups[2].Index),
                            FIELDS_ARG_NAME,
                            "({})",
                            request.Substring(matches[0].Groups[2].Index + matches[0].Groups[2].Length)
                        }
                    );
                }
            }
            catch (Exception ex)
            {
                // On any failure the request is passed on unchanged.
                SeltaVo.Service.Logger.WriteException("prepRequestForParse", ex);
            }
            return request;
        }

        /// <summary>
        /// Handles a smart-linking request: parse, validate with the identity translator, then
        /// dispatch on getSmartLinkingType. The web view is stored first so that suggestion results
        /// arriving later through RunSmartLinkCallback can reach the page; for an Unknown type no
        /// callback is run.
        /// </summary>
        public void SmartLinking(string request, WebView2 webView)
        {
            _webView = webView;
            if (!parseRequest(request, LinkingActions.SmartLinking))
            {
                // Parsing failed, so only the generic code 0 with the request text is reported.
                setError(0, new string[] { "smartLinking", request }, null, null);
                runErrorCallBack(webView, _callBack);
                return;
            }

            try
            {
                if (!validateRequest(request, LinkingActions.SmartLinking, _identityCcmTranslator))
                {
                    if (!isError())
                    {
                        setError(0, new string[] { "smartLinking", request }, null, null);
                    }
                    runErrorCallBack(webView, _callBack);
                    return;
                }
                switch (getSmartLinkingType())
                {
                    case SmartLinkingTypes.LaunchMedia:
                        // The call object is read from prefill under call2__v, then the legacy
                        // key; a value that is not a JSON object gives null and is reported as a
                        // missing account.
                        JObject callObj = (getValueFromJsonObject("call2__v", _preFill) ??
                                           getValueFromJsonObject(LEGACY_CALL_OBJECT, _preFill)) as JObject;

                        if (callObj == null)
                        {
                            setError(2, new string[] { "smartLinking", ACCOUNT_PARAM, request }, null, null);
                            runErrorCallBack(webView, _callBack);
                            return;
                        }
                        // The account id comes from inside the call object, not from the top-level
                        // fields.
                        string acctId = (string)(getValueFromJsonObject(ACCOUNT_PARAM, callObj) ?? getValueFromJsonObject(LEGACY_ACCOUNT_FIELD, callObj));
                        string presId = null;
                        string keyMsgId = null;
                        // Record is optional here; without it presentation and key message ids
                        // stay null and LaunchMedia relies on the account id.
                        if (_record != null)
                        {
                            presId = (string)(getValueFromJsonObject("presentation_id__v", _record) ?? getValueFromJsonObject(LEGACY_PRESENTATION_ID_FIELD, _record));
                            // The key message is a nested object; its media file name is what is
                            // passed on as the key message id.
                            JObject keyMsgObj = (JObject)(getValueFromJsonObject("key_message__v", _record) ?? getValueFromJsonObject(LEGACY_KEY_MESSAGE_OBJECT, _record));
                            keyMsgId = (string)(getValueFromJsonObject("media_file_name__v", keyMsgObj) ?? getValueFromJsonObject(LEGACY_MEDIA_FILE_NAME_FIELD, keyMsgObj));
                        }

                        // LaunchMedia returns false only when none of the three ids has a value.
                        if (!LaunchMedia(acctId, presId, keyMsgId, request))
                        {
                            if (!isError())
                            {
                                setError(0, new string[] { "smartLinking", request }, null, null);
                            }
                            runErrorCallBack(webView, _callBack);
                            return;
                        }
                        // Success is reported as soon as the media action has been handed to
                        // IAppInitService.
                        runSuccessCallBack(webView, _callBack);

                        break;
                    case SmartLinkingTypes.Suggestions:
                        string recordId = (string)getValueFromJsonObject(RECORD_ID_PARAM, _record);
                        if (string.IsNullOrEmpty(recordId))
                        {
                            recordId = (string)getValueFromJsonObject(LEGACY_RECORD_ID_PARAM, _record);
                            if (string.IsNullOrEmpty(recordId))
                            {
                                setError(2, new string[] { "smartLinking", "id", request }, null, null);
                                runErrorCallBack(webView, _callBack);
                                return;
                            }
                        }
                        
                        // On success nothing is sent back here: Execute, Complete and Dismiss pass
                        // RunSmartLinkCallback to SuggestionUtils, which reports the result to the
                        // page later, while Launch passes no callback.
                        if (!runSuggestions(recordId, getSmartLinkingActionType()))
                        {
                            if (!isError())
                            {
                                setError(0, new string[] { "smartLinking", request }, null, null);
                            }
                            runErrorCallBack(webView, _callBack);
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                SeltaVo.Service.Logger.WriteException("SmartLinking", e);
                // Any exception is logged and reported with the generic code 0 and the request
                // text only.
                setError(0, new string[] { request }, null, null);
                runErrorCallBack(webView, _callBack);
            }
        }

        /// <summary>
        /// Clearing _webView after the base callback makes any later RunSmartLinkCallback return
        /// without doing anything until a new request stores a web view.
        /// </summary>
        public override void RunCallBack(string callBackArg, IJavaScriptHelpersManager javaScriptHelpersManager)
        {
            base.RunCallBack(callBackArg, javaScriptHelpersManager);
            _webView = null; // Reset after all actions such as RunSmartLinkCallback are completed
        }

        /// <summary>
        /// Same reset as the other overloads, after the callback named by callBackFunctionname has
        /// run.
        /// </summary>
        public override void RunCallBack(string callBackFunctionname, string callBackArg, IJavaScriptHelpersManager javaScriptHelpersManager)
        {
            base.RunCallBack(callBackFunctionname, callBackArg, javaScriptHelpersManager);
            _webView = null; // Reset after all actions such as RunSmartLinkCallback are completed
        }

        /// <summary>
        /// RunSmartLinkCallback goes through this overload, so once one smart-link result has been
        /// delivered the web view is cleared and further results for the same request are dropped.
        /// </summary>
        public override void RunCallBack(WebView2 webView, string callBackFunctionname, string callBackArg)
        {
            base.RunCallBack(webView, callBackFunctionname, callBackArg);
            _webView = null; // Reset after all actions such as RunSmartLinkCallback are completed
        }

        /// <summary>
        /// Maps the action to the SuggestionUtils call for the suggestion id; an empty id or
        /// Unknown action returns false so SmartLinking reports an error.
        /// </summary>
        private bool runSuggestions(string id, SmartLinkingActions action)
        {
            if (string.IsNullOrEmpty(id) || action == SmartLinkingActions.Unknown)
            {
                return false;
            }
            if (action == SmartLinkingActions.Execute)
            {
                return SuggestionUtils.ExecuteSmartLinkSuggestion(id, RunSmartLinkCallback);
            }
            if (action == SmartLinkingActions.Complete)
            {
                return SuggestionUtils.CompleteSmartLinkSuggestion(id, RunSmartLinkCallback);
            }
            if (action == SmartLinkingActions.Dismiss)
            {
                return SuggestionUtils.DismissSmartLinkSuggestion(id, RunSmartLinkCallback);
            }
            if (action == SmartLinkingActions.Launch)
            {
                return SuggestionUtils.LauchSmartLinkSuggestion(id);
            }

            return false;
        }

        /// <summary>
        /// Starts the presentation through IAppInitService with a ClmMediaCustomAppAction targeting
        /// Live and PresentNextMessage, passing the current user id, or null when no user info is
        /// available. It proceeds when at least one of the account, presentation or key message ids
        /// is not IsNothing, and returns false otherwise.
        /// </summary>
        private bool LaunchMedia(string acctId, string presId, string keyMsgId, string request)
        {
            if (!acctId.IsNothing() || !presId.IsNothing() || !keyMsgId.IsNothing())
            {
                ServiceLocator.Current.GetInstance<IAppInitService>().ExecuteClmMediaAction(new ClmMediaCustomAppAction(CustomAppActionTarget.Live, CustomAppActionCommand.PresentNextMessage, _metadataProvider.GetUserInfo()?.userId, presId, acctId, keyMsgId));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sends a SmartLinkCallbackResult to the page's callback as JSON. It returns quietly when
        /// the web view has already been cleared, no callback name was parsed, or the result is
        /// null.
        /// </summary>
        public void RunSmartLinkCallback(SmartLinkCallbackResult result)
        {
            if (_webView == null || string.IsNullOrEmpty(_callBack) || result == null)
            {
                return;
            }
            
            // Properties left null, such as ErrorCode on a success result, are left out of the
            // JSON handed to the page.
            var jsonSerializerSettings = new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore
            };

            var serializedSmartLinkResult = JsonConvert.SerializeObject(result, jsonSerializerSettings);
            RunCallBack(_webView, _callBack, serializedSmartLinkResult);
        }
        /// <summary>
        /// Handles a create request: parse, validate with the caller's translator, check the
        /// account, then either open the record type selector or go straight to goToNewRecord.
        /// Success is never reported from here directly; goToNewRecord reports it through
        /// smartLinkCallback, which ends in RunSmartLinkCallback and the page's callback.
        /// </summary>
        public void NewRecord(string request, WebView2 webview, ICcmTranslator ccmTranslator)
        {
            _webView = webview;
            // The return value is not checked; an incomplete parse is caught by validateRequest
            // below.
            parseRequest(request, LinkingActions.Create);
            Action<SmartLinkCallbackResult> smartLinkCallback = RunSmartLinkCallback; //For Suggestion Smart Links only
            try
            {
                if (!validateRequest(request, LinkingActions.Create, ccmTranslator))
                {
                    if (!isError())
                    {
                        setError(1400, new string[] { request }, null, null);
                    }
                    runErrorCallBack(webview, _callBack);
                    return;
                }

                //Get Account
                string acctId = (string)(getOptionalFieldValue(ACCOUNT_PARAM) ?? getOptionalFieldValue(LEGACY_ACCOUNT_FIELD));
                SeltaVo.Model.MAccount acct = (SeltaVo.Model.MAccount)getRequestedSObject(acctId, ACCOUNT_PARAM);

                // Translated again with the caller's translator; setObjectName used the one from
                // the service locator.
                string objName = ccmTranslator.ObjectToVault(_objectName);

                // Objects in _objectsWithNoRequiredFields skip this check; for the rest a null
                // account fails without a code of its own, so 1422 is reported.
                if (isAccountrequired(objName) && !isAccountValid(acct, objName))
                {
                    if (!isError())
                    {
                        setError(1422, null, null, null);
                    }
                    runErrorCallBack(webview, _callBack);
                    return;
                }

                // Record type from the fields under object_type__v, then RecordTypeId; an empty
                // value leads to the selector or to a default type.
                string recordType = (string)(getOptionalFieldValue(RECORD_TYPE_PARAM) ?? getOptionalFieldValue(LEGACY_RECORD_TYPE_PARAM));
                // goToNewRecord is handed over so that a type picked in the selector dialog
                // continues along the same path as a direct create.
                VMMyInsightsRecordTypeSelector vmMyInsightsRecordTypeSelector = new VMMyInsightsRecordTypeSelector(
                                            acctId, objName, request,
                                            goToNewRecord, //Callback after record passed all checks
                                            smartLinkCallback
                                        );
                // Loads the creatable record types; getValidRecordTypes and showRecordTypeSelector
                // read them back from this view model.
                vmMyInsightsRecordTypeSelector.InitRecordTypes(objName, ObjectTypeFilter.Creatable);
                // The selector is only considered when the request named no record type and the
                // object is not one whose type is worked out in code.
                if (string.IsNullOrEmpty(recordType) && shouldShowRecordTypeSelector(objName))
                {
                    //Show record type selector only when objectModel has RecordTypes
                    if (!showRecordTypeSelector(acctId, vmMyInsightsRecordTypeSelector, request, smartLinkCallback)) //There is only one object record type => this record type is selected; in all other cases the fun (if returns true) does not trigger the action so we return
                    {
                        // showRecordTypeSelector returns false only when there are no types and no
                        // default type, after setting code 1424.
                        runErrorCallBack(webview, _callBack);
                        return;
                    }
                }
                else //No record Types
                {
                    // Reached when a record type was given, or when the object is in
                    // _objectsWithDefaultRecordType; a record type that does not resolve fails
                    // with 1422 unless isValidNewRecordRecType allows an empty one.
                    string recordTypeId = getRecordTypeId(recordType, objName, acct, vmMyInsightsRecordTypeSelector);
                    if(!isValidNewRecordRecType(recordTypeId, recordType, objName))
                    {
                        setError(1422, null, null, null);
                        runErrorCallBack(webview, _callBack);
                        return;
                    }
                    goToNewRecord(acctId, objName, recordTypeId, request, smartLinkCallback);
                }
            }
            catch (Exception e)
            {
                SeltaVo.Service.Logger.WriteException("NewRecord", e);
                setError(1400, new string[] { request }, null, null);
                runErrorCallBack(webview, _callBack);
            }
        }

        /// <summary>
        /// Opens the new record: sent emails go to the approved-email page, every other object gets
        /// a new view model and navigation. The outcome is then passed to smartLinkCallback,
        /// success after navigation or code 1400 with its message after an exception.
        /// </summary>
        private void goToNewRecord(string acctId, string objectName, string recordTypeId, string request, Action<SmartLinkCallbackResult> smartLinkCallback)
        {
            try
            {
                // Logged before any view is built, so a failure afterwards is still logged as a
                // new-record attempt.
                logNewRecord(objectName, _htmlReport);

                if (objectName == "sent_email__v")
                {
                    string approvedEmailTemplateApiName = (string)(getOptionalFieldValue("approved_email_template__v"));
                    object emailBodyBlocks = getOptionalFieldValue("email_fragments__v");

                    List<string> emailFragments = null;
                    // getValueFromJsonToken turns a JSON array into List<string>, so an array of
                    // fragments arrives here; ["a", "", " b"] becomes ["a", "b"].
                    var l = emailBodyBlocks as List<string>;
                    if (l != null)
                    {
                        // handle case where its a string[]
                        emailFragments = l.Where(x => !string.IsNullOrEmpty(x)).Select(x => x.Trim()).ToList();
                    }
                    else
                    {
                        // handle case where its a comma separated string.
                        string commaSeparatedEmailBodyBlocks = emailBodyBlocks as string;
                        if (commaSeparatedEmailBodyBlocks != null && !string.IsNullOrEmpty(commaSeparatedEmailBodyBlocks) )
                        {
                            // A comma-separated string is split and trimmed: "a, b" gives ["a",
                            // "b"], while "a,,b" keeps an empty middle entry.
                            emailFragments = commaSeparatedEmailBodyBlocks.Split(',').Select(x => x.Trim()).ToList();
                        }
                    }

                    // The account is looked up again by id, so a null or empty id gives a null
                    // account for the email view model.
                    var acct = (SeltaVo.Model.MAccount)getRequestedSObject(acctId, ACCOUNT_PARAM);

                    SeltaVo.ViewModel.Email.MyInsightsSendEmail vmSentEmail = new SeltaVo.ViewModel.Email.MyInsightsSendEmail(acct, approvedEmailTemplateApiName, emailFragments);
                    vmSentEmail.ToApprovedEmailPage();
                }
                else
                {
                    // Holds the account id and, for medical insights, today's date.
                    Dictionary<string, object> param = buildVmParams(acctId, objectName);

                    //Create Vm & navigate
                    SeltaVo.ViewModel.VMBase vmBase = createNewVm(objectName, recordTypeId, param);
                    navigateToRecord(objectName, vmBase);
                }

                // Suggestions - Use case when new record (call/survey) is created from suggestion: Call callback when created successfully
                if (smartLinkCallback != null)
                {
                    smartLinkCallback(new SmartLinkCallbackResult { IsSuccess = true });
                }
            }
            catch (Exception e)
            {
                // Suggestions - Use case when new record (call/survey) is created from suggestion: Call callback with the exception error code
                if (smartLinkCallback != null)
                {
                    // The code and message match what NewRecord reports for a failed create.
                    var smartLinkCallbackResult = new SmartLinkCallbackResult
                    {
                        ErrorCode = "1400",
                        IsSuccess = false,
                        ErrorMessage = JavaScriptHelpers.GetErrorMsg("1400", new string[] { request })
                    };
                    smartLinkCallback(smartLinkCallbackResult);
                }
                SeltaVo.Service.Logger.WriteException("goToNewRecord", e);
            }
        }

        /// <summary>
        /// Handles a view request: parse, validate, load the record, and for an account optionally
        /// find a named HTML report in the target list. When a matching report can be opened
        /// through the account's sunrisebar command, that report is shown and success is sent at
        /// once; otherwise the record's own view is opened.
        /// </summary>
        public void ViewRecord(string request, WebView2 webview, ICcmTranslator ccmTranslator)
        {
            _webView = webview;
            parseRequest(request, LinkingActions.View);
            try
            {
                SeltaVo.Model.MHTMLReport targetReport = null;
                if (!validateRequest(request, LinkingActions.View, ccmTranslator))
                {
                    if (!isError())
                    {
                        setError(1500, new string[] { request }, null, null);
                    }
                    runErrorCallBack(webview, _callBack);
                    return;
                }
                //Get Record
                string recordId = (_fields.GetValue(RECORD_ID_PARAM, StringComparison.CurrentCultureIgnoreCase) ?? _fields.GetValue(LEGACY_RECORD_ID_PARAM, StringComparison.CurrentCultureIgnoreCase))?.Value<string>() ?? string.Empty;
                // When the translator gives null, the whitelist spelling of the requested name is
                // used.
                string objName = ccmTranslator.ObjectToVault(_objectApiName) ?? _objectApiName;

                SeltaVo.Model.SObject recordObj = getRequestedSObject(recordId, objName);
                if (recordObj == null)
                {
                    setError(1522, null, null, null);
                    runErrorCallBack(webview, _callBack);
                    return;
                }

                // Target reports are only looked for when the record is an account.
                SeltaVo.Model.MAccount acct = recordObj as SeltaVo.Model.MAccount;
                if (acct != null)
                {
                    List<TargetIdCollection> targetIds;
                    try
                    {
                        // Any failure converting the target array gives an empty list, so the
                        // account is still opened without a report.
                        targetIds = (_target != null) ? _target.ToObject<List<TargetIdCollection>>() : new List<TargetIdCollection>();
                    }
                    catch
                    {
                        targetIds = new List<TargetIdCollection>();
                    }

                    if (targetIds.Any())
                    {
                        // Reports of the three report types are loaded for the account's object
                        // type.
                        List<SeltaVo.Model.MHTMLReport> accProfileOverride = SeltaVo.Repository.RepoHTMLReports.GetReportsForType(SeltaVo.Repository.HTMLReportTypes.account_profile_override__v, recordObj.object_type__v);
                        List<SeltaVo.Model.MHTMLReport> accReport = SeltaVo.Repository.RepoHTMLReports.GetReportsForType(SeltaVo.Repository.HTMLReportTypes.account_reports__v, recordObj.object_type__v);
                        List<SeltaVo.Model.MHTMLReport> kolProfile = SeltaVo.Repository.RepoHTMLReports.GetReportsForType(SeltaVo.Repository.HTMLReportTypes.kol_profile__v, recordObj.object_type__v);
                        // Report order within one target entry is custom reports, then profile
                        // override, then KOL profile, and the first report matching any given id
                        // wins; target entries are tried in array order and the first entry with a
                        // match ends the search.
                        IEnumerable<SeltaVo.Model.MHTMLReport> accountReports = accReport.Concat(accProfileOverride).Concat(kolProfile);

                        foreach (var targetIdCollection in targetIds)
                        {
                            // Only ids the target entry actually gives are compared, so a report
                            // with no external id never matches a target that also lacks it.
                            targetReport = accountReports.FirstOrDefault(accountReport =>
                                    (!string.IsNullOrEmpty(targetIdCollection.Id) && string.Equals(accountReport.id, targetIdCollection.Id, StringComparison.OrdinalIgnoreCase))
                                    || (!string.IsNullOrEmpty(targetIdCollection.ExternalId) && string.Equals(accountReport.external_id__v, targetIdCollection.ExternalId, StringComparison.OrdinalIgnoreCase))
                                    || (!string.IsNullOrEmpty(targetIdCollection.LegacyExternalId) && string.Equals(accountReport.external_id__v, targetIdCollection.LegacyExternalId, StringComparison.OrdinalIgnoreCase))
                                    || (!string.IsNullOrEmpty(targetIdCollection.StudioId) && string.Equals(accountReport.studio_id__v, targetIdCollection.StudioId, StringComparison.OrdinalIgnoreCase))
                                    || (!string.IsNullOrEmpty(targetIdCollection.LegacyStudioId) && string.Equals(accountReport.studio_id__v, targetIdCollection.LegacyStudioId, StringComparison.OrdinalIgnoreCase))
                            );
                            if (targetReport != null)
                            {
                                break;
                            }
                        }
                    }
                }

                //Create vm & navigate
                SeltaVo.ViewModel.VMBase vmBase = createViewVm(objName, recordObj);
                if (vmBase == null)
                {
                    setError(1500, new string[] { request }, null, null);
                    runErrorCallBack(webview, _callBack);
                    return;
                }
                // Logged with the requested object name and the loaded record's id.
                logViewRecord(_objectApiName, _htmlReport, recordObj.id);

                if (targetReport != null)
                {
                    if (vmBase is SeltaVo.ViewModel.VMAccountDetail vmAcctDetail)
                    {
                        vmAcctDetail.AccountSunrisebar.AccountId = recordObj.id;

                        System.Windows.Input.ICommand command = null;
                        // The report's object type id is resolved to its API name under
                        // html_report__v to pick the sunrisebar command for that report type.
                        switch(_metadataProvider.GetObjectTypeApiNameById(targetReport.object_type__v, "html_report__v"))
                        {
                            case "account_profile_override__v":
                                command = vmAcctDetail.AccountSunrisebar.Commandviewaccountprofileoverride__v;
                                break;
                            case "account_reports__v":
                                command = vmAcctDetail.AccountSunrisebar.Commandcustom_reports__v;
                                break;
                            case "kol_profile__v":
                                command = vmAcctDetail.AccountSunrisebar.Commandkolprofile__v;
                                break;
                        }

                        if (command is not null)
                        {
                            var switchToReport = new SeltaVo.ViewModel.OrderManagement.OrderReport(targetReport);
                            // When there is no command or it cannot execute, control falls through
                            // to normal account navigation below.
                            if (command.CanExecute(switchToReport))
                            {
                                command.Execute(new SeltaVo.ViewModel.OrderManagement.OrderReport(targetReport));

                                // The cached account sunrisebar is fetched for this account and
                                // the report's header selected by name.
                                var accountSunrisebar = SeltaVo.View.Utility.SunrisebarUtils.GetSunrisebar(SeltaVo.View.Utility.CachedSunrisebarType.AccountDetail, acct?.object_type__v, acct?.id, acct?.kol_cda__v);
                                accountSunrisebar.SelectHeaderByName(targetReport.Name);

                                runSuccessCallBack(webview, _callBack);
                                return;
                            }
                        }
                    }
                }
                navigateToRecord(objName, vmBase);
                runSuccessCallBack(webview, _callBack);
            }
            catch (Exception e)
            {
                SeltaVo.Service.Logger.WriteException("ViewRecord", e);
                setError(1500, new string[] { request }, null, null);
                runErrorCallBack(webview, _callBack);
            }

        }

        /// <summary>
        /// Checks run in a fixed order and the first failure sets its code and returns false:
        /// object name, entry point, callback and fields, then per-action checks, then required
        /// fields. Create, view and smart linking each use their own code range, for example 1402,
        /// 1502 or 2 for a missing object.
        /// </summary>
        protected bool validateRequest(string request, LinkingActions action, ICcmTranslator ccmTranslator)
        {
            string translatedObjectName = ccmTranslator.ObjectToVault(_objectName); // Must be in Vault unified nomenclature
            // Field keys are translated per object so the required and unsupported checks compare
            // against the same naming as the whitelists.
            List<string> translatedFields = _fields.ToObject<Dictionary<string, JToken>>().Keys.Select(k => ccmTranslator.FieldToVault(translatedObjectName, k)).ToList(); // Must be in Vault unified nomenclature

            if (string.IsNullOrEmpty(translatedObjectName))
            {
                switch (action)
                {
                    case LinkingActions.Create:
                        setError(1402, new string[] { request }, null, null);
                        break;
                    case LinkingActions.View:
                        setError(1502, new string[] { request }, null, null);
                        break;
                    default:
                        setError(2, new string[] { "smartLinking", OBJECT_PARAM, request }, null, null);
                        break;
                }
                return false;
            }

            if (_invalidEntryPoints.Contains(_entryPoint))
            {
                setError(action == LinkingActions.Create ? 1406 : 1506, new string[] { _entryPoint.ToString() }, null, null);
                return false;
            }

            // A missing callback counts as invalid because without it neither error nor success
            // can be reported to the page.
            if (string.IsNullOrEmpty(_callBack) || _fields == null)
            {
                switch (action)
                {
                    case LinkingActions.Create:
                        setError(1400, new string[] { request }, null, null);
                        break;
                    case LinkingActions.View:
                        setError(1500, new string[] { request }, null, null);
                        break;
                    default:
                        setError(0, new string[] { "smartLinking", request }, null, null);
                        break;
                }
                return false;
            }

            switch (action)
            {
                case LinkingActions.Create:
                    if (!isValidCreateObject(translatedObjectName))
                    {
                        return false;
                    }
                    // Any field that is neither required nor optional for the object is reported;
                    // for example account__v, approved_email_template__v and foo on sent_email__v
                    // gives code 1425 with "foo".
                    IEnumerable<string> unSupportedFields = getUnSupportedFields(translatedObjectName, translatedFields);
                    if (unSupportedFields != null && unSupportedFields.Count() > 0)
                    {
                        setError(1425, new string[] { "newRecord", string.Join(";", unSupportedFields) }, null, null);
                        return false;
                    }
                    break;
                case LinkingActions.View:
                    if (!isValidViewObject(translatedObjectName))
                    {
                        return false;
                    }
                    break;
                case LinkingActions.SmartLinking:
                    if (string.IsNullOrEmpty(_action))
                    {
                        setError(2, new string[] { "smartLinking", ACTION_PARAM, request }, null, null);
                        return false;
                    }
                    // The action must be one of launch, execute, complete or dismiss, in any case.
                    if (!_smartLinkingActions.Any(x => StringUtils.IsStringsEqualCaseInsensitive(x, _action)))
                    {
                        setError(0, new string[] { "smartLinking", request }, null, null);
                        return false;
                    }
                    if (_options == null)
                    {
                        setError(2, new string[] { "smartLinking", OPTIONS_PARAM, request }, null, null);
                        return false;
                    }
                    // Presentations need prefill, which holds the call object; suggestions need
                    // record, which holds the suggestion id.
                    if (_preFill == null && StringUtils.IsStringsEqualCaseInsensitive("clm_presentation__v", translatedObjectName))
                    {
                        setError(2, new string[] { "smartLinking", OPTIONS_PREFILL_MEMBER_NAME, request }, null, null);
                        return false;
                    }
                    if (_record == null && StringUtils.IsStringsEqualCaseInsensitive("suggestion__v", translatedObjectName))
                    {
                        setError(2, new string[] { "smartLinking", OPTIONS_RECORD_MEMBER_NAME, request }, null, null);
                        return false;
                    }
                    break;
            }

            // isAllRequiredFieldsDefined sets its own code when a named field is missing; the
            // codes here cover the case where it returned false without one, such as an empty
            // object name.
            if (!isAllRequiredFieldsDefined(action, translatedFields))
            {
                if (!isError())
                {
                    switch (action)
                    {
                        case LinkingActions.Create:
                            setError(1404, new string[] { string.Empty } /*set below*/ , null, null);
                            break;
                        case LinkingActions.View:
                            setError(1504, new string[] { string.Empty } /*set below*/ , null, null);
                            break;
                        default:
                            setError(0, new string[] { "smartLinking", request }, null, null);
                            break;
                    }
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Accepts the object only when it is whitelisted, exists and is creatable. Orders also
        /// need order line to exist and be creatable, and sent emails need the approved-email entry
        /// point allowed and sending possible; each of those failures gives 1411, and a name off
        /// the whitelist gives 1410.
        /// </summary>
        protected bool isValidCreateObject(string objName)
        {
            foreach (string wlo in _createObjectWhiteList)
            {
                if (StringUtils.IsStringsEqualCaseInsensitive(objName, wlo))
                {
                    if (doesObjectExist(wlo) && isObjectCreateable(wlo))
                    {
                        if (StringUtils.IsStringsEqualCaseInsensitive(objName, "order__v"))
                        {
                            if (!doesObjectExist("order_line__v") || !isObjectCreateable("order_line__v"))
                            {
                                setError(1411, new string[] { "order_line__v" }, null, null);
                                return false;
                            }
                        }
                        else if (StringUtils.IsStringsEqualCaseInsensitive(objName, "sent_email__v"))
                        {
                            if (!ApprovedEmailUtils.IsEntryPointAllowed(ApprovedEmailEntryPoint.MyInsights) || !ApprovedEmailUtils.IsAbleToSendEmail())
                            {
                                setError(1411, new string[] { "sent_email__v" }, null, null);
                                return false;
                            }
                        }
                        return true;
                    }
                    else
                    {
                        setError(1411, new string[] { objName }, null, null);
                        return false;
                    }
                }
            }

            setError(1410, new string[] { objName }, null, null);
            return false;
        }

        /// <summary>
        /// Accepts a whitelisted object, or a custom object when no whitelist entry matches, as
        /// long as it exists: 1511 when it does not exist, 1510 when it is neither whitelisted nor
        /// custom.
        /// </summary>
        protected bool isValidViewObject(string objName)
        {
            string supportedApiObjName = null;
            foreach (string wlo in _viewObjectWhiteList)
            {
                if (StringUtils.IsStringsEqualCaseInsensitive(objName, wlo))
                {
                    supportedApiObjName = wlo;
                    break;
                }
            }
            if (string.IsNullOrEmpty(supportedApiObjName) && isCustomNonTortenexObject(objName))
            {
                supportedApiObjName = objName;
            }

            if (!string.IsNullOrEmpty(supportedApiObjName))
            {
                if (doesObjectExist(supportedApiObjName))
                {
                    return true;
                }
                else
                {
                    setError(1511, new string[] { objName }, null, null);
                    return false;
                }
            }

            setError(1510, new string[] { objName }, null, null);
            return false;
        }

        /// <summary>
        /// Case is ignored and surrounding spaces trimmed: "My_Obj__c" is accepted, while
        /// "foo_vod__c" and "account__v" are not.
        /// </summary>
        protected bool isCustomNonTortenexObject(string objName)
        {
            // For ViewRecord only
            if (string.IsNullOrEmpty(objName))
            {
                return false;
            }

            // Only allow custom objects that don't end with _vod__c, since they could conflict with Tortenex objects.
            if (objName.ToLower().Trim().EndsWith("__c") &&
               !objName.ToLower().Trim().EndsWith("_vod__c"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false without an error code when no object name was parsed, so the caller sets
        /// its generic one. Create needs account__v among the translated keys, compared with exact
        /// case, unless the object needs no fields; view needs id in any case; smart linking needs
        /// every prefill member listed for its type, under either the API-style or the legacy key.
        /// </summary>
        protected bool isAllRequiredFieldsDefined(LinkingActions action, IEnumerable<string> translatedFields)
        {
            if (string.IsNullOrEmpty(_objectName))
            {
                return false;
            }
            switch (action)
            {
                case LinkingActions.Create:
                    if (_objectsWithNoRequiredFields.Contains(_objectApiName))
                    {
                        return true;
                    }
                    foreach(string rqfld in _newObjectRequiredFields)
                    {
                        if(!translatedFields.Contains(rqfld))
                        {
                            setError(1404, new string[] { rqfld }, null, null);
                            return false;
                        }
                    }
                    break;
                case LinkingActions.View:
                    foreach (string fld in _viewRecordRequiredFields)
                    {
                        if(!translatedFields.Any(f => string.Equals(f, fld, StringComparison.OrdinalIgnoreCase)))  // Case Insensitive
                        {
                            setError(1504, new string[] { fld }, null, null);
                            return false;
                        }
                    }
                    break;
                case LinkingActions.SmartLinking:
                    // Unknown has no entry in the table, so this check passes for it.
                    if (_smartLinkingRequiredPreFillFields.ContainsKey(getSmartLinkingType()))
                    {
                        foreach(var fld  in _smartLinkingRequiredPreFillFields[getSmartLinkingType()])
                        {
                            if(getValueFromJsonObject(fld.Item1, _preFill) == null && getValueFromJsonObject(fld.Item2, _preFill) == null)
                            {
                                setError(2, new string[] { "smartLinking", fld.Item1, string.Empty }, null, null);
                                return false;
                            }
                        }
                    }
                    break;
                default:
                    break;
            }

            return true;
        }

        /// <summary>
        /// Objects that need no fields also need no account: medical_insight__v passes without one.
        /// </summary>
        protected bool isAccountrequired(string objName)
        {
            return !_objectsWithNoRequiredFields.Contains(objName);
        }
        /// <summary>
        /// A null account fails without setting a code. Calls need an account that is not
        /// do-not-call, orders a default order type, inventory monitoring permission to create one,
        /// all failing with 1405; any other object passes with any account.
        /// </summary>
        protected bool isAccountValid(SeltaVo.Model.MAccount acct, string objName)
        {
            if(acct == null)
            {
                return false;
            }
            if (StringUtils.IsStringsEqualCaseInsensitive("call2__v", objName))
            {
                if (acct.IsDoNotCallWithRecordTypeChecking())
                {
                    setError(1405, null, null, null);
                    return false;
                }
            }
            else if (StringUtils.IsStringsEqualCaseInsensitive("order__v", objName))
            {
                if (acct.DefaultOrderType == null)
                {
                    setError(1405, null, null, null);
                    return false;
                }
            }
            else if (StringUtils.IsStringsEqualCaseInsensitive("inventory_monitoring__v", objName))
            {
                if (!acct.CanNewInventoryMonitoring())
                {
                    setError(1405, null, null, null);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Accepts any resolved id; with none it accepts only objects that need no record type when
        /// the request gave no type either. For inventory_monitoring__v with no argument and no
        /// default IM type this returns true, but an argument that matched nothing returns false.
        /// </summary>
        protected bool isValidNewRecordRecType(string recordTypeId, string recordTypeIdArg, string objectName)
        {
            if(string.IsNullOrEmpty(recordTypeId))
            {
                if (_objectsWithNoRecordTypeNeeded.Contains(objectName) && string.IsNullOrEmpty(recordTypeIdArg))
                {
                    return true;
                }
                return false;
            }
            return true;
        }
        /// <summary>
        /// Examples: order__v with no type gives the account's default order type id; call2__v with
        /// " T1 " matches "T1" among the account's allowed call types; sent_email__v always gives
        /// its myinsights__v type; any other object matches the trimmed argument against the
        /// selector's types and gives null for an empty argument.
        /// </summary>
        protected string getRecordTypeId(string recordType, string objectName, SeltaVo.Model.MAccount acct, VMMyInsightsRecordTypeSelector vmMyInsightsRecordTypeSelector)
        {
            // 1a. recordType is null or empty
            // 1b. IMs/Orders: Use the acct's DefaultImType/DefaultOrderType 
            // 1c. Calls/Surveys: Use the default record type from the record type tree 
            // *if recordType is null or empty, there's no need to check 1 but to return a valid value

            // 2a. recordType is not null or empty, but contains only white spaces => return null
            // 2b. Apply Trim() on recordType and get valid record type (valid means available under acct's IM types): 
            //     If found return this recordType value, otherwise return null
            if (string.IsNullOrEmpty(objectName))
            {
                return null;
            }

            // Null here, such as an order with no account, means no record type can be resolved.
            IEnumerable<SeltaVo.Model.MObjectType> recordTypes = getValidRecordTypes(objectName, acct, vmMyInsightsRecordTypeSelector);
            if(recordTypes == null)
            {
                return null;
            }

            if (_objectsWithDefaultRecordType.Contains(objectName))
            {
                if (_objectsWithMandatoryRecordType.Contains(objectName))
                {
                    if(objectName == "sent_email__v")
                    {
                        return recordTypes.Where(x => StringUtils.IsStringsEqualCaseInsensitive("myinsights__v", x.Api_Name__v)).Select(x => x.id).FirstOrDefault();
                    }
                    return null;
                }

                // For order, call and inventory monitoring a null account always ends in null.
                if (acct != null)
                {
                    if (string.IsNullOrEmpty(recordType))
                    {
                        switch (objectName)
                        {
                            case "order__v":
                                if (acct.DefaultOrderType == null)
                                {
                                    return null;
                                }
                                return acct.DefaultOrderType.id;
                            case "call2__v":
                                return _metadataProvider.GetDefaultCallObjectTypeId(acct.object_type__v);
                            case "inventory_monitoring__v":
                                if (acct.DefaultImType != null)
                                {
                                    return acct.DefaultImType.id;
                                }
                                return null;
                        }
                    }
                    else
                    {
                        List<SeltaVo.Model.MObjectType> validRecordTypes = null;
                        switch (objectName)
                        {
                            case "order__v":
                                validRecordTypes = acct.OrderTypes.ToList();
                                break;
                            case "call2__v":
                                validRecordTypes = _metadataProvider.GetAllowedCallObjectTypes(acct.object_type__v).Select(objectType => (SeltaVo.Model.MObjectType)objectType).ToList();
                                break;
                            case "inventory_monitoring__v":
                                validRecordTypes = acct.IMTypes.ToList();
                                break;
                            default:
                                validRecordTypes = recordTypes?.ToList();
                                break;
                        }

                        if (validRecordTypes != null)
                        {
                            // The trimmed argument is compared with type ids without regard to
                            // case, but the stored id is returned with its own casing.
                            return validRecordTypes.Where(x => StringUtils.IsStringsEqualCaseInsensitive(recordType.Trim(), x.id)).Select(x => x.id).FirstOrDefault();
                        }
                    }
                }
                return null;
            }
            if (string.IsNullOrEmpty(recordType) || recordTypes == null)
            {
                return null;
            }
            return recordTypes.Where(x => StringUtils.IsStringsEqualCaseInsensitive(recordType.Trim(), x.id)).Select(x => x.id).FirstOrDefault();
        }
   
        /// <summary>
        /// Orders and inventory monitoring take their types from the account, calls from the
        /// metadata provider for the account's object type, and any other object from the
        /// selector's loaded types, so InitRecordTypes must run first for those.
        /// </summary>
        protected IEnumerable<SeltaVo.Model.MObjectType> getValidRecordTypes(string objectName, SeltaVo.Model.MAccount acct, VMMyInsightsRecordTypeSelector vmMyInsightsRecordTypeSelector)
        {
            if(string.IsNullOrEmpty(objectName))
            {
                return null;
            }
            switch (objectName)
            {
                case "order__v":
                    if (acct == null)
                    {
                        return null;
                    }
                    return acct.OrderTypes;
                case "call2__v":
                    return _metadataProvider.GetAllowedCallObjectTypes(acct.object_type__v)
                        .Select(objectType => (SeltaVo.Model.MObjectType)objectType);
                case "inventory_monitoring__v":
                    if (acct == null)
                    {
                        return null;
                    }
                    return acct.IMTypes;
                default:
                    return vmMyInsightsRecordTypeSelector.ObjectTypes;
            }
        }

        /// <summary>
        /// Reads a top-level member of _fields without regard to case, converted by
        /// getValueFromJsonToken; null when absent.
        /// </summary>
        protected object getOptionalFieldValue(string fieldName)
        {
            return getValueFromJsonObject(fieldName, _fields);
        }

        /// <summary>
        /// For a JSON object the member is found without regard to case and converted. For any
        /// other token the token's value is taken, and if it is a string it is parsed as JSON and
        /// the member read from that; a string that is not valid JSON gives null.
        /// </summary>
        private object getValueFromJsonObject(string fieldName, JToken obj)
        {
            if (string.IsNullOrEmpty(fieldName) || obj == null)
            {
                return null;
            }
            object retVal = null;
            JToken jtokenValue = null;
            if (obj is JObject)
            {
                (obj as JObject).TryGetValue(fieldName, StringComparison.CurrentCultureIgnoreCase, out jtokenValue);
                if (jtokenValue != null)
                {
                    retVal = getValueFromJsonToken(jtokenValue);
                }
            }
            else
            {
                retVal = getValueFromJsonToken(obj);
                if (retVal is string)
                {
                    try
                    {
                        JObject parsedObj = JsonConvert.DeserializeObject(retVal as string) as JObject;
                        if (parsedObj != null)
                        {
                            parsedObj.TryGetValue(fieldName, StringComparison.CurrentCultureIgnoreCase, out jtokenValue);
                            retVal = getValueFromJsonToken(jtokenValue);
                        }
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Conversion used by every field read: objects stay JObject, arrays become
        /// List&lt;string&gt; of their element values, booleans become bool, and anything else,
        /// numbers included, is returned as a string.
        /// </summary>
        private object getValueFromJsonToken(JToken val)
        {
            object retVal = null;
            if (val != null)
            {
                switch (val.Type)
                {
                    case JTokenType.Object:
                        return val as JObject;
                    case JTokenType.Array:
                        retVal = val.Values<string>().ToList();
                        break;
                    case JTokenType.Boolean:
                        retVal = val.Value<bool>();
                        break;
                    default:
                        retVal = val.Value<string>();
                        break;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Yields every field that is neither required nor optional for the requested object; the
        /// result is lazy and is evaluated when validateRequest counts it.
        /// </summary>
        protected IEnumerable<string> getUnSupportedFields(string objectName, IEnumerable<string> fields)
        {
            if (fields == null)
            {
                return null;
            }
            return fields.Where(fld => !_newObjectRequiredFields.Contains(fld) && !getOptionalFields().Contains(fld));
        }

        /// <summary>
        /// For sent_email__v this gives object_type__v, approved_email_template__v and
        /// email_fragments__v; for other objects only object_type__v.
        /// </summary>
        private IEnumerable<string> getOptionalFields() 
        { 
            if(!string.IsNullOrEmpty(_objectApiName) && _newObjectSpecificOptionalFields.ContainsKey(_objectApiName))
            {
                return _newObjectOptionalFields.Concat(_newObjectSpecificOptionalFields[_objectApiName]);
            }
            return _newObjectOptionalFields;
        }

        /// <summary>
        /// Uses the translator from the service locator, not the caller's; the API name is
        /// normalised against the create whitelist for create and the view whitelist otherwise, so
        /// "Order__V" on create becomes "order__v".
        /// </summary>
        private void setObjectName(string objName, LinkingActions action)
        {
            string translatedObjectName = ServiceLocator.Current.GetInstance<ICcmTranslator>().ObjectToVault(objName); // Must be in Vault unified nomenclature
    _objectName = translatedObjectName;
            _objectApiName = getObjectApiName(translatedObjectName, action);
        }

        /// <summary>
        /// The fields text must be a JSON object. Only for create are keys renamed to their
        /// translated field names, keeping a key as given when the translator returns null; the
        /// values are carried over unchanged.
        /// </summary>
        private void setFields(string fieldsJson, LinkingActions action)
        {
            _fields = (JObject)JsonConvert.DeserializeObject(fieldsJson); //deserialization of "{...}" to JObject
            if (_fields == null || string.IsNullOrEmpty(_objectName) || action != LinkingActions.Create)
            {
                return;
            }
            ICcmTranslator identityCcmTranslator = ServiceLocator.Current.GetInstance<ICcmTranslator>();
            JObject vaultFieldsToSet = new JObject();
            foreach (JProperty property in _fields.Properties()) 
            {
                string vaultPropertyName = identityCcmTranslator.FieldToVault(_objectName, property.Name) ?? property.Name;
                vaultFieldsToSet[vaultPropertyName] = property.Value;
            }
            _fields = vaultFieldsToSet;
        }

        /// <summary>
        /// Gives the whitelist spelling of a listed name, or the name unchanged when it is not
        /// listed or empty.
        /// </summary>
        protected string getObjectApiName(string objName, LinkingActions action)
        {
            if(string.IsNullOrEmpty(objName))
            {
                return objName;
            }
            foreach (string wlo in action == LinkingActions.Create ? _createObjectWhiteList : _viewObjectWhiteList)
            {
                if (StringUtils.IsStringsEqualCaseInsensitive(objName, wlo))
                {
                    return wlo;
                }
            }
            return objName;
        }

        /// <summary>
        /// Null for an empty id; otherwise the repository lookup by object name and id.
        /// </summary>
        protected SeltaVo.Model.SObject getRequestedSObject(string id, string objName)
        {
            if(string.IsNullOrEmpty(id))
            {
                return null;
            }
            return SeltaVo.Repository.DataServiceUtils.GetObjectFromId(objName, id);
        }

        protected SeltaVo.Service.INavigationService getNavigationService()
        {
            return ServiceLocator.Current.GetInstance<SeltaVo.Service.INavigationService>();
        }

        /// <summary>
        /// Fallback type for objects with no selectable record types, looked up by the normalised
        /// API name.
        /// </summary>
        protected string getDefaultRecordTypeId()
        {
            return _metadataProvider.GetDefaultObjectTypeId(_objectApiName, true);
        }
        /// <summary>
        /// For acctId "A1" and medical_insight__v this gives account__v = "A1" and date__v = today;
        /// the object name comparison is case-sensitive.
        /// </summary>
        protected Dictionary<string, object> buildVmParams(string acctId, string objectName)
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            if (!string.IsNullOrEmpty(acctId))
            {
                param.Add(ACCOUNT_PARAM, acctId);
            }

            if ("medical_insight__v".Equals(objectName))
            {
                // MyInsights does not send a date value
                param.Add("date__v", DateTime.Today.Date);
            }

            return param;
        }
        /// <summary>
        /// Builds a view model in the New state with no record id.
        /// </summary>
        protected SeltaVo.ViewModel.VMBase createNewVm(string objName, string recordTypeId, Dictionary<string, object> param)
        {
            return ServiceLocator.Current.GetInstance<SeltaVo.ViewModel.Interfaces.IViewModelBuilder>().CreateInstance(null /*id*/, objName, recordTypeId, Metadata.eObjectState.New /*state*/, param);
        }
        /// <summary>
        /// Account plans get their display name from the record's name__v; other objects get no
        /// parameters.
        /// </summary>
        protected SeltaVo.ViewModel.VMBase createViewVm(string objName, SeltaVo.Model.SObject obj)
        {
            Dictionary<string, object> param = null;
            if (StringUtils.IsStringsEqualCaseInsensitive("account_plan__v", objName))
            {
                param = new Dictionary<string, object>()
                {
                    { "DisplayObjectName", obj.name__v }
                };
            }

            return ServiceLocator.Current.GetInstance<SeltaVo.ViewModel.Interfaces.IViewModelBuilder>().CreateInstance(obj.id, objName, obj.object_type__v, Metadata.eObjectState.View, param);
        }
        /// <summary>
        /// Does nothing for a null view model or empty name. Coaching report surveys open through
        /// the coaching reports command, other surveys through the survey execution page, sent
        /// emails through an activity details view model built from the reloaded record, and
        /// everything else through navigation by object name.
        /// </summary>
        protected void navigateToRecord(string objName, SeltaVo.ViewModel.VMBase vm)
        {
            if (vm == null || string.IsNullOrEmpty(objName))
            {
                return;
            }
            switch (objName)
            {
                case "survey_target__v":
                    SeltaVo.Model.MSurveyTarget survey = (SeltaVo.Model.MSurveyTarget) vm.Model;

                    if (survey.RecordTypeName == "coaching_report__v")
                    {
                        SeltaVo.ViewModel.CoachingReports.VMAdvCoachingReportsPage.CommandView.Execute(survey);
                    }
                    else
                    {
                        ServiceLocator.Current.GetInstance<SeltaVo.Service.INavigationService>().Navigate("SurveyTargetExecutionPage", vm.Model);
                    }
                    break;
                case "sent_email__v":
                    var sentEmail = new SeltaVo.ViewModel.Account.Overview.VMActivityDetails(SeltaVo.Repository.DataServiceUtils.GetObjectFromId("sent_email__v", vm.Model.id), false);
                    sentEmail.NavigateCommand.Execute(false);
                    break;
                default:
                    NavigationService.Navigate(objName, vm);
                    break;
            }
        }

        /// <summary>
        /// LaunchMedia needs clm_presentation__v together with the launch action; suggestion__v
        /// maps to Suggestions for any action, and all other combinations give Unknown.
        /// </summary>
        protected SmartLinkingTypes getSmartLinkingType()
        {
            if (StringUtils.IsStringsEqualCaseInsensitive("clm_presentation__v", _objectApiName) && getSmartLinkingActionType() == SmartLinkingActions.Launch)
            {
                return SmartLinkingTypes.LaunchMedia;
            }
            if (StringUtils.IsStringsEqualCaseInsensitive("suggestion__v", _objectApiName))
            {
                return SmartLinkingTypes.Suggestions;
            }
            return SmartLinkingTypes.Unknown;
        }

        protected SmartLinkingActions getSmartLinkingActionType()
        {
            if (string.IsNullOrEmpty(_action))
            {
                return SmartLinkingActions.Unknown;
            }
            if (StringUtils.IsStringsEqualCaseInsensitive(LAUNCH_ACTION_NAME, _action))
            {          
                return SmartLinkingActions.Launch;
            }
            if (StringUtils.IsStringsEqualCaseInsensitive(EXECUTE_ACTION_NAME, _action))
            {              
                return SmartLinkingActions.Execute;
            }
            if (StringUtils.IsStringsEqualCaseInsensitive(COMPLETE_ACTION_NAME, _action))
            {              
                return SmartLinkingActions.Complete;
            }
            if (StringUtils.IsStringsEqualCaseInsensitive(DISMISS_ACTION_NAME, _action))
            {              
                return SmartLinkingActions.Dismiss;
            }

            return SmartLinkingActions.Unknown;
        }

        /// <summary>
        /// Virtual so derived helpers can log view requests their own way.
        /// </summary>
        protected virtual void logViewRecord(string objName, SeltaVo.Model.MHTMLReport htmlReport, string viewObjId)
        {
            HTMLReportsUtils.LogMyInsightsLinkingViewRecord(objName, htmlReport, viewObjId);
        }

        protected virtual void logNewRecord(string objName, SeltaVo.Model.MHTMLReport htmlReport)
        {
            HTMLReportsUtils.LogMyInsightsLinkingNewRecord(objName, htmlReport);
        }

        /// <summary>
        /// Objects whose record type is worked out in code never show the selector.
        /// </summary>
        protected bool shouldShowRecordTypeSelector(string objName) //MyInsights specific used also in derived classes
        {
            return !_objectsWithDefaultRecordType.Contains(objName);
        }

        /// <summary>
        /// With no record types it falls back to the object's default type, failing with 1424 when
        /// there is none; with exactly one type it uses it; with several it opens the selector
        /// dialog, whose choice later reaches goToNewRecord. It returns false only in the 1424
        /// case.
        /// </summary>
        private bool showRecordTypeSelector(string acctId, VMMyInsightsRecordTypeSelector vmMyInsightsRecordTypeSelector, string request, Action<SmartLinkCallbackResult> smartLinkCallback)
        {
            if (!vmMyInsightsRecordTypeSelector.HasObjectTypes)
            {
                string recordTypeId = getDefaultRecordTypeId();
                if (string.IsNullOrEmpty(recordTypeId))
                {
                    setError(1424, null, null, null);
                    return false;
                }
                goToNewRecord(acctId, vmMyInsightsRecordTypeSelector.ObjectName, recordTypeId, request, smartLinkCallback);
            }
            else if (vmMyInsightsRecordTypeSelector.ObjectTypes.Count == 1)
            {
                // only one, so use it
                goToNewRecord(acctId, vmMyInsightsRecordTypeSelector.ObjectName, vmMyInsightsRecordTypeSelector.ObjectTypes.FirstOrDefault().id, request, smartLinkCallback
                    );
            }
            else
            {
                SeltaVo.View.MyInsights.MyInsightsRecordTypeSelector recordTypeSelector = new SeltaVo.View.MyInsights.MyInsightsRecordTypeSelector();
                recordTypeSelector.DataContext = vmMyInsightsRecordTypeSelector;
                vmMyInsightsRecordTypeSelector.Open();
            }

            return true;
        }
    }
}
