/*
 * Serves two page script metadata calls, getAvailableObjects and getObjectMetadata, whose request
 * text is parsed with regular expressions rather than as JSON. parseRequest stores the callback
 * name and, for object metadata, the object name in shared fields. The public methods then query
 * the metadata provider and turn vault names into Salesforce-side names through the translator.
 * They pass a serialized JSON reply to RunCallBack on the given WebView2. Failures go through
 * setError followed by runErrorCallBack, which needs a callback name to have been parsed first.
 */
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml.Controls;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using MelneDor.Common.Applications.Interfaces;
using SeltaVo.Service;

namespace SeltaVo.Utils.JavaScriptHandler
{
    public class MyInsightsMetadataJavaScriptHelpers : MyInsightsJavaScriptHelpers
    {
        #region 

        /// <summary>
        /// Selects which function name parseRequest searches for and whether it also extracts an
        /// object name.
        /// </summary>
        public enum Actions
        { 
            GetAvailableObjects,
            GetObjectMetadata
        };

        /// <summary>
        /// Resolved from the service locator when the instance is built, so the locator must be
        /// configured before construction.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        #endregion

        #region Constructor
        public MyInsightsMetadataJavaScriptHelpers()
        {
        }
        #endregion

        #region Protected methods
        private const string FIELDNAME_KEY = "name";
        private const string OBJECTNAME_KEY = "object"; // Sample Data "Object": "Account".
        private const string FIELDS_KEY = "fields";
        private const string FIELD_DATATYPE_KEY = "dataType";
        /// <summary>
        /// Both fields carry parse results from parseRequest to the public methods. They are not
        /// cleared between calls, so a pattern that fails to match leaves the value from an earlier
        /// call on the same instance.
        /// </summary>
        protected string _callBack;
        protected string _objectName;

        protected void parseRequest(string request, MyInsightsMetadataJavaScriptHelpers.Actions action)
        {
            // A null or empty request leaves both parse fields as they were.
            if (string.IsNullOrEmpty(request))
            {
                return;
            }

            string actName = action == Actions.GetAvailableObjects ? "getAvailableObjects" : "getObjectMetadata";

            if (action == Actions.GetObjectMetadata)
            {
                // Captures the text between the call's opening parenthesis and the first closing
                // one, with surrounding spaces dropped, and uses it only when exactly one call
                // appears; for example getObjectMetadata( Account ), cb( yields Account.
                Regex regEx = new Regex(string.Format(@"({0})\s*[(]\s*(.*?)\s*[)]", actName), RegexOptions.IgnoreCase);
                var match = regEx.Matches(request);
                if (match.Count == 1 && match[0].Groups.Count == 3)
                {
                    setObjectName(match[0].Groups[2].Value);
                }
            }

            // Takes the callback name from the last match: the text after the closing parenthesis
            // and an optional comma, up to the next opening parenthesis. The argument must be word
            // characters only, so a quoted object name yields no callback; for example
            // getAvailableObjects(), myCb( captures " myCb", which is trimmed to myCb.
            Regex reg = new Regex(string.Format(@"{0}[(]\s*\w*\s*[)]\s*,?(.*?)\s*[(]", actName), RegexOptions.IgnoreCase);
            var matches = reg.Matches(request);
            if (matches.Count > 0 && matches[matches.Count - 1].Groups.Count == 2)
            {
                _callBack = matches[matches.Count - 1].Groups[1].Value;
                _callBack = !string.IsNullOrEmpty(_callBack) ? _callBack.Trim() : _callBack;
            }
        }

        private void setObjectName(string objName)
        {
            if (string.IsNullOrEmpty(objName))
            {
                return;
            }
            _objectName = objName.Trim();
        }

        /// <summary>
        /// Copies the provider's object names into a new list; being virtual, a derived class can
        /// replace the source.
        /// </summary>
        protected virtual List<string> getSObjectNames()
        {
            return _metadataProvider.GetObjectNames().ToList();
        }

        /// <summary>
        /// Returns an empty string when objects is null. Otherwise the names are sorted in their
        /// vault form and translated, and each becomes a JSON key whose value is an empty object.
        /// Two names that translate to the same key make Dictionary.Add throw.
        /// </summary>
        protected string buildAvailableObjectsResponse(IReadOnlyList<string> objects, ICcmTranslator ccmTranslator)
        {
            var strResponse = string.Empty;

            if (objects != null)
            {
                var dic = new Dictionary<string, object>();
                dic.Add(SUCCESS_FIELDNAME, true);

                var objectNameMap = new Dictionary<string, object>();
                foreach (var name in objects.OrderBy(x => x))
                {
                    objectNameMap.Add(ccmTranslator.ObjectToSalesforce(name), new object());
                }
                dic.Add(RESPONSE_DATA_HEADER_ARG_NAME, objectNameMap);

                strResponse = JsonConvert.SerializeObject(dic);
            }

            return strResponse;
        }

        /// <summary>
        /// Returns an empty string for a null description. The object entry holds _objectName as
        /// the script sent it, not desc.Name. Fields are sorted by vault name and translated
        /// together with the object's vault name, and the translator's out list is not used.
        /// </summary>
        protected string buildObjectMetadataResponse(DescribeObjectResult desc, ICcmTranslator ccmTranslator)
        {
            string strResponse = string.Empty;
            if (desc != null)
            {
                var dic = new Dictionary<string, object>();
                dic.Add(SUCCESS_FIELDNAME, true);

                var objectmetadataDescription = new Dictionary<string, object>();
                var fieldMetadataList = new List<object>();

                objectmetadataDescription.Add(OBJECTNAME_KEY, _objectName);

                foreach (var fld in desc.Fields.OrderBy(x => x.Name))
                {
                    var fieldMetadata = new Dictionary<string, object>();

                    IList<string> tss;
                    fieldMetadata.Add(FIELDNAME_KEY, ccmTranslator.FieldToSalesforce(desc.Name, fld.Name, out tss));
                    fieldMetadata.Add(FIELD_DATATYPE_KEY, getFieldDataType(fld));
                    fieldMetadataList.Add(fieldMetadata);
                }

                objectmetadataDescription.Add(FIELDS_KEY, fieldMetadataList);
                dic.Add(RESPONSE_DATA_HEADER_ARG_NAME, objectmetadataDescription);

                strResponse = JsonConvert.SerializeObject(dic);
            }
            return strResponse;
        }
        #endregion

        #region Public functions.
        public void GetAvailableObjects(string request, WebView2 webview, ICcmTranslator ccmTranslator)
        {
            try
            {
                parseRequest(request, MyInsightsMetadataJavaScriptHelpers.Actions.GetAvailableObjects);

                // Without a callback name there is nowhere to send a reply or an error, so the
                // call returns silently.
                if (String.IsNullOrEmpty(_callBack))
                {
                    return;
                }
                var objectNames = _metadataProvider.GetObjectNames();

                RunCallBack(webview, _callBack, buildAvailableObjectsResponse(objectNames, ccmTranslator));
            }
            catch (Exception ex)
            {
                Logger.WriteException("GetAvailableObjects", ex);
                // An error callback goes out only when both a callback name and the request text
                // exist.
                if (!String.IsNullOrEmpty(_callBack) && !String.IsNullOrEmpty(request))
                {
                    setError((int)CustomErrorHandler.CallBackStatus.JsExcetpionErr,
                             new string[] { "getAvailableObjects", request }, null, null);
                    runErrorCallBack(webview, _callBack);
                }
            }
        }

        public void GetObjectMetadata(string request, WebView2 webview, ICcmTranslator ccmTranslator)
        {
            try
            {
                parseRequest(request, MyInsightsMetadataJavaScriptHelpers.Actions.GetObjectMetadata);
                if (String.IsNullOrEmpty(_callBack))
                {
                    return;
                }
                // A callback with no object name is reported to the script as an invalid argument.
                if (String.IsNullOrEmpty(_objectName))
                {
                    setError((int)CustomErrorHandler.CallBackStatus.JsInvaidArgumentErr,
                               new string[] { "getObjectMetadata", OBJECTNAME_KEY, request }, null, null);
                    runErrorCallBack(webview, _callBack);
                    return;
                }

                // Maps the Salesforce-side name to the vault name, keeping the given name when no
                // translator is passed or the translator returns null.
                var objectname = ccmTranslator?.ObjectToVault(_objectName) ?? _objectName;

                var objMetaData = _metadataProvider.GetDescribeObjectResult(objectname);
                if (objMetaData != null)
                {
                    RunCallBack(webview, _callBack, buildObjectMetadataResponse(objMetaData, ccmTranslator));
                }
                else
                {
                    // An unknown object is reported with the name exactly as the script sent it.
                    setError((int)CustomErrorHandler.CallBackStatus.JsInvalidSObjectName,
                             new string[] { "getObjectMetadata", _objectName }, null, null);
                    runErrorCallBack(webview, _callBack);
                }
                
            }
            catch (Exception ex)
            {
                Logger.WriteException("GetObjectMetadata", ex);
                if (!String.IsNullOrEmpty(_callBack) && !String.IsNullOrEmpty(request))
                {
                    setError((int)CustomErrorHandler.CallBackStatus.JsExcetpionErr,
                             new string[] { "getObjectMetadata", request }, null, null);
                    runErrorCallBack(webview, _callBack);
                }
            }
        }
        #endregion

        /// <summary>
        /// Uses the field type enum member's name with underscores removed, so a member named A_B
        /// becomes AB.
        /// </summary>
        private string getFieldDataType(Field field)
        {
            return field.Type.ToString().Replace("_", string.Empty);
        }
    }
}
