using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Extensions;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Utilities;
using CommonServiceLocator;
using Microsoft.UI.Xaml.Controls;
using Metadata.SeltaVo.Metadata.VaultObject;
using SQLite;
using MelneDor.Common.Applications.Interfaces;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Validation;
using Microsoft.Web.WebView2.Core;
using Windows.Globalization;
using Windows.Data.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SeltaVo.Utils.JavaScriptHandler
{
    /** 
     * This class contains the helper methods for the JavaScriptHandler functions.
     */
    public static class JavaScriptHelpers
    {
        public static String CREATE_RECORDS_ON_EXIT_FUNCTION_NAME = "com_tortenex_clm_createRecordsOnExit";
        public static String UPDATE_RECORDS_ON_EXIT_FUNCTION_NAME = "com_tortenex_clm_updateRecordsOnExit ";
        public static String UPDATE_CURRENT_RECORDS_ON_EXIT_FUNCTION_NAME = "com_tortenex_clm_updateCurrentRecordsOnExit ";
        private const string WEBVIEW2_POSTMESSAGE_FUNCTION_NAME = "window.chrome.webview.postMessage";
        private const string WEBVIEW_POSTMESSAGE_FUNCTION_NAME = "window.external.notify";
        private const string SUCCESS_JSON_KEY = "success";
        public const string COMMAND_KEY = "command";
        public const string COMMAND_SUCCESS_VALUE = "queryReturn";
        private const string DATE_ONLY_FORMAT = "yyyy-MM-dd";
        private static IMetadataProvider MetadataProvider
        {
            get { return ServiceLocator.Current.GetInstance<IMetadataProvider>(); }
        }
        private static IMetadataDbService MetadataDbService
        {
            get { return ServiceLocator.Current.GetInstance<IMetadataDbService>(); }
        }

        /// <summary>
        /// Runs a function in a web page.
        /// </summary>
        public static async Task<string> runScript(WebView2 webView, string functionName, string args)
        {
            if (webView != null && functionName != null)
            {
                try
                {
                    functionName = functionName.Trim();
                    return await webView.ExecuteScriptAsync(functionName);
                }
                catch (Exception ex)
                {
                }
            }
            return null;
        }

        /// <summary>
        /// Runs the call-back function in the given WebView. The function, also known as the called-back function, is expected to have one argument, which is specified by the "callBackArg" parameter. 
        /// \n If the webView or callBackFunctionName parameter is null then the function will return with no action taken.
        /// </summary>
        /// <param name="callBackFunctionName">Name of the function.</param>
        /// <param name="callBackArg">The argument that is passed to the function.</param>
        public static async void RunCallBack(WebView2 webView, String callBackFunctionName, String callBackArg)
        {
            if (webView != null && callBackFunctionName != null)
            {
                try
                {
                    callBackFunctionName = callBackFunctionName.Trim();
                    var args = "postMessage".Equals(callBackFunctionName) ? 
                        new String[] {callBackArg, "*"} : new String[] {callBackArg};
                    await webView.ExecuteScriptFunctionAsync(callBackFunctionName, args);
                }
                catch (Exception exc)
                {
                    Logger.WriteException("RunCallBack", exc);
                }
            }
        }

        /// <summary>
        /// Runs the call-back function in the given WebView. The function, also known as the called-back function, is expected to have one argument, which is specified by the "callBackArgStringBuilder" parameter. 
        /// If an OutOfMemoryException is thrown, the function will be called with a fail JSON response from GetFailJsonResponse.
        /// If the webView or callBackFunctionName parameter is null then the function will return with no action taken.
        /// </summary>
        /// <param name="callBackFunctionName">Name of the function.</param>
        /// <param name="callBackArgStringBuilder">The argument that is passed to the function in the form of a StringBuilder.</param>
        public static async void RunCallBack(WebView2 webView, String callBackFunctionName, StringBuilder callBackArgStringBuilder)
        {
            if (webView != null && callBackFunctionName != null)
            {
                IEnumerable<String> args = null;
                try
                {
                    callBackFunctionName = callBackFunctionName.Trim();
                    var callBackArg = callBackArgStringBuilder.ToString();
                    args = "postMessage".Equals(callBackFunctionName) ? 
                        new String[] { callBackArg, "*" } : new String[] {callBackArg};
                    callBackArg = null;
                    callBackArgStringBuilder = null;
                    
                    await webView.ExecuteScriptFunctionAsync(callBackFunctionName, args.ToArray());
                }
                catch (OutOfMemoryException outofMemExc)
                {
                    args = null;
                    String strFailResult = GetFailJsonResponse(outofMemExc.Message, ApiJsError.JS_ERR_QUERY_RESULTS_TOO_LARGE);
                    RunCallBack(webView, callBackFunctionName, strFailResult);
                }
                catch (Exception exc)
                {
                    Logger.WriteException("RunCallBack", exc);
                }
            }
        }

        /// <summary>
        /// Gets the name of the API cmd from the given string. The string gets searched starting at the given index.
        /// </summary>
        /// <param name="source">The string to search.</param>
        /// <param name="startIndex">The index to start searching the source string from.</param>
        /// <returns>API command name.</returns>
        public static String GetApiCmdName(String source, int startIndex)
        {
            String apiCmdName = null;
            int index = source.IndexOf("(", startIndex);

            if (index >= 0)
            {
                int firstIndex = source.LastIndexOf(":", index);

                if (firstIndex >= 0)
                {
                    firstIndex++;
                    apiCmdName = source.Substring(firstIndex, index - firstIndex);

                    if (!String.IsNullOrEmpty(apiCmdName))
                    {
                        apiCmdName = apiCmdName.Trim();
                    }
                }
            }

            return apiCmdName;
        }

        /// <summary>
        /// Parses the ApiCmds from the given string. The string gets searched starting at the given index. Both the 
        /// argument names and argument values are captured and returned in a dictionary.
        /// </summary>
        /// <param name="source">The string to search.</param>
        /// <param name="startIndex">The index to start searching the source string from.</param>
        /// <param name="apiCmdName">The name of the API cmd.</param>
        /// <returns>Dictionary with arg name and arg value as a key-value pair.</returns>
        public static Dictionary<String, Object> ParseApiCmd(String source, int startIndex, String apiCmdName)
        {
            Dictionary<string, Object> apiCmds = new Dictionary<string, Object>();
            int lastSourceIndex = startIndex;
            var objName = GetApiObjectName(ParseValue(source, startIndex, "(", ")"));
            lastSourceIndex = source.IndexOf(")", lastSourceIndex);
            lastSourceIndex = source.IndexOf(',', lastSourceIndex);
            bool flag = true;

            do
            {
                var argName = string.Empty;
                argName = ParseValue(source, lastSourceIndex, ",", "(");

                lastSourceIndex += argName.Length;
                String argValue2 = null;

                if (!string.IsNullOrEmpty(argName) && "where".Equals(argName.ToLower()))
                {
                    argValue2 = ParseWhereClause(source);
                }
                else
                {
                    argValue2 = ParseValue(source, lastSourceIndex, "(", ")");
                }

                lastSourceIndex = source.IndexOf(',', lastSourceIndex + argValue2.Length);

                if (lastSourceIndex < 0)
                {
                    if ("callback".Equals(argName))
                    {
                        apiCmds.Add("callBack", argValue2);
                    }
                    else
                    {
                        apiCmds.Add("callBack", argName);
                    }

                    flag = false;
                }
                else
                {
                    if ("updateCurrentRecord".Equals(argName))
                    {
                        apiCmds.Add(argName, string.Empty);
                    }
                    else if (!string.IsNullOrEmpty(argName) && !string.IsNullOrEmpty(argValue2))
                    {
                        apiCmds.Add(argName.ToLower().Trim(), argValue2);
                    }
                }
            }
            while (flag);

            if ("launchApprovedEmail".IsSameAs(apiCmdName))
            {
                if (!string.IsNullOrEmpty(objName))
                {
                    var emailInfo = objName.Split(',');

                    if (emailInfo != null && emailInfo.Count() >= 2)
                    {
                        apiCmds.Add("emailTemplate", emailInfo[0].Trim());

                        List<string> emailFragments = new List<string>();

                        for (int i = 1; i < emailInfo.Count(); i++)
                        {
                            if (!string.IsNullOrEmpty(emailInfo[i].Trim()))
                            {
                                emailFragments.Add(emailInfo[i].Trim());
                            }
                        }

                        if (emailFragments.Count > 0)
                        {
                            apiCmds.Add("emailFragments", emailFragments);
                        }
                    }
                }
            }
            else if ("launchSelector".IsSameAs(apiCmdName))
            {
                if (!string.IsNullOrEmpty(objName))
                {
                    // Prep the data for deserialization by adding a root member object that contains a presentations array.
                    var jObject = JObject.Parse("{\"presentations\":" + objName + "}");

                    List<KeyValuePair<string, List<string>>> presentationList = new List<KeyValuePair<string, List<string>>>();

                    foreach (var item in jObject)
                    {
                        // Each presentation is its own array in the root presentations object returned by the JS command.
                        // This will ignore the root object and empty arrays.
                        if (item.Value is JArray)
                        {
                            var parentArray = item.Value as JArray;

                            if (parentArray != null)
                            {
                                // Process the presentations array containing one or more presentation arrays.
                                foreach(var childItem in parentArray.Children().Where(x => x is JObject))
                                {
                                    // While each item can only have one child, iterate through each item so it can be cast correctly and work with the required structures.
                                    var childArray = childItem.ToObject<Dictionary<string, object>>();

                                    var childArrayKey = childArray.FirstOrDefault().Key;

                                    if (!string.IsNullOrEmpty(childArrayKey))
                                    {
                                        var childKVP = new KeyValuePair<string, List<string>>(childArrayKey, new List<string>());

                                        // Process slides for the current presentation.
                                        foreach (var slideValue in (childArray.FirstOrDefault().Value as JArray).Children().Where(x => x is JValue && !string.IsNullOrEmpty((string)(x as JValue).Value)))
                                        {
                                            childKVP.Value.Add(((string)(slideValue as JValue).Value).Trim());
                                        }

                                        presentationList.Add(childKVP);
                                    }
                                }
                            }
                        }
                    }

                    apiCmds.Add("presentationSlides", presentationList);
                }
            }
            else if ("request".IsSameAs(apiCmdName))
            {
                try
                {
                    var request = JsonConvert.DeserializeObject<Dictionary<string, Object>>(objName);

                    if (request != null)
                    {
                        if (apiCmds.ContainsKey("callBack"))
                        {
                            request.TryAdd("callBack", apiCmds["callBack"]);
                        }
                        request.TryAdd(COMMAND_KEY, apiCmdName);
                    }
                    apiCmds = request;
                }
                catch
                {
                    // If the request object could not be deserialized, continue to use the original API command parsing.
                }
            }
            else
            {
                apiCmds.Add("objectName", objName);
            }

            return apiCmds;
        }

        /// <summary>
        /// Parses the API where clause.
        /// </summary>
        /// <param name="source">The source from which to obtain the where clause.</param>
        /// <returns>String containing the where clause.</returns>
        public static String ParseWhereClause(String source)
        {
            String apiWhere = null;

            try
            {
                Match startMatch = Regex.Match(source, @"where\s*\(", RegexOptions.IgnoreCase);

                if (startMatch.Success)
                {
                    source = source.Substring(startMatch.Index);

                    Match indexToInsertWhere = Regex.Match(source, @"\(");
                    Match wherePostKeyword = Regex.Match(source, @"\)\s*,");
                    
                    if (wherePostKeyword.Success && wherePostKeyword.Index > indexToInsertWhere.Index)
                    {
                        apiWhere = source.Substring(indexToInsertWhere.Index + 1, wherePostKeyword.Index - indexToInsertWhere.Index - 1);

                        // Clean in{a,b} clause
                        Match inMatch = Regex.Match(apiWhere, @"in\s*\{", RegexOptions.IgnoreCase);

                        if (inMatch.Success)
                        {
                            String apiWhereNew = Regex.Replace(apiWhere, @"in\s*\{", "IN (", RegexOptions.IgnoreCase);
                            
                            MatchCollection closedBraceMatches = Regex.Matches(apiWhereNew, @"\}");
                            
                            if (closedBraceMatches.Count > 0)
                            {
                                // iterate though closed brace matches 
                                apiWhere = apiWhereNew;

                                foreach (Match match in closedBraceMatches)
                                {
                                    if (match.Success && match.Index > inMatch.Index)
                                    {
                                        apiWhere = apiWhere.Substring(0, match.Index) + ")" + apiWhereNew.Substring(match.Index + 1);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.WriteException("ParseWhereClause", exc);
            }

            return apiWhere;
        }
        
        /// <summary>
        /// Parses the value enclosed by the given prefix and postfix.
        /// </summary>
        /// <param name="source">The string to extract the value from.</param>
        /// <param name="startIndex">The index from which to search.</param>
        /// <param name="prefix">The prefix.</param>
        /// <param name="postfix">The postfix.</param>
        /// <returns>Parsed value.</returns>
        public static String ParseValue(String source, int startIndex, String prefix, String postfix)
        {
            String parsedValue = null;
            int index = source.IndexOf(postfix, startIndex);
            
            // take nested parenthesis of value({when}) out of it
            int valueParenStartIndex = -1;
            int valueParenEndIndex = -1;

            if (source.Contains("value({") && source.Contains("}),"))
            {
                valueParenStartIndex = source.IndexOf("value({");
                valueParenStartIndex += "value(".Length;

                valueParenEndIndex = source.IndexOf("}),", valueParenStartIndex);
            }
            else if (source.Contains("value(") && source.Contains("),"))
            {
                valueParenStartIndex = source.IndexOf("value(");
                valueParenStartIndex += "value(".Length;

                valueParenEndIndex = source.IndexOf("),", valueParenStartIndex);
            }
            
            if (index > 0 && index > valueParenStartIndex && index < valueParenEndIndex)
            {
                // skip past the nested parenthesis
                do
                {
                    index++;
                    
                    index = source.IndexOf(postfix, index);
                }

                while (index > valueParenStartIndex && index < valueParenEndIndex && index >= 0);
            }

            if (index >= 0)
            {
                int lastIndex = source.LastIndexOf(prefix, index);

                // take nested parenthesis of value({when}) out of it
                if (valueParenStartIndex > 0 && lastIndex > valueParenStartIndex && lastIndex < valueParenEndIndex)
                {
                    // skip past the nested parenthesis
                    do
                    {
                        lastIndex--;

                        lastIndex = source.LastIndexOf(prefix, lastIndex);
                    }

                    while (lastIndex > valueParenStartIndex && lastIndex < valueParenEndIndex && lastIndex >= 0);
                }

                if (lastIndex >= 0)
                {
                    lastIndex += prefix.Length;

                    parsedValue = source.Substring(lastIndex, index - lastIndex);
                }
            }

            return parsedValue;
        }
        
        /// <summary>
        /// Parse the JavaScript onExit function result to remove invalid JSON formatting. This method will produce a list of String values that should contain
        /// well formed JSON objects without "objName:" prefixes.
        /// </summary>
        /// <param name="result">The result to parse</param>
        /// <returns>List of objects</returns>
        public static List<string> ParseOnExitResult(string result)
        {
            List<string> parsedObjects = new List<string>();

            try
            {
                if (!string.IsNullOrEmpty(result))
                {
                    // Group(1) matches the closing punctuation right after the created record is closed, but before the next object is declared, and
                    // captures the location of that punctuation.
                    Regex regex = new Regex(@"[)]\s*(;)");
                    int start = 0;

                    foreach (Match match in regex.Matches(result))
                    {
                        if (match.Groups.Count == 2)
                        {
                            // Capture a string of the object result, including the closing parenthesis directly preceding the semi-colon.
                            parsedObjects.Add(result.Substring(start, match.Groups[1].Index - start));

                            // Update to index to capture the objName prefix of the next object in the list.
                            start = match.Groups[1].Index + 1;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.WriteException("ParseOnExitResult", exc);
            }

            return parsedObjects;
        }

        /// <summary>
        /// Gets in the JSON format the success response of the content of the Dictionary.
        /// </summary>
        /// <param name="values">Values to return in the response.</param>
        /// <returns>The success response in JSON format.</returns>
        public static String GetSuccessJsonResponse(Dictionary<string, string> values)
        {
            JsonObject jsonObj = new JsonObject { { SUCCESS_JSON_KEY, JsonValue.CreateBooleanValue(true) } };

            foreach (var kvp in values)
            {
                jsonObj.Add(kvp.Key, JsonValue.CreateStringValue(kvp.Value));
            }

            return jsonObj.Stringify();
        }

        /// <summary>
        /// Gets in the JSON format the failure response.
        /// </summary>
        /// <param name="msg">The failure message.</param>
        /// <param name="errorCode">The error code.</param>
        /// <returns>The fail JSON response.</returns>
        public static String GetFailJsonResponse(String msg, String errorCode, Dictionary<String, object> additionalValues = null)
        {
            JsonObject jsonObj = new JsonObject { { SUCCESS_JSON_KEY, JsonValue.CreateBooleanValue(false) }, { "code", JsonValue.CreateStringValue(errorCode) }, { "message", JsonValue.CreateStringValue(msg) } };
            if (additionalValues!=null)
            {
                foreach (KeyValuePair<string,Object> p in additionalValues)
                {
                    if (p.Value.GetType().Name=="Boolean")
                    {
                        jsonObj.Add(p.Key, JsonValue.CreateBooleanValue((bool)p.Value));
                    }else
                    {
                        jsonObj.Add(p.Key, JsonValue.CreateStringValue(p.Value.ToString()));
                    }
                }
            }
            return jsonObj.Stringify();
        }

        /// <summary>
        /// Gets the error message using the specified error code and arguments.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        /// <param name="args">Arguments used in the error message.</param>
        /// <returns>The formatted error message.</returns>
        public static String GetErrorMsg(String errorCode, String[] args)
        {
            String errorMsg;

            switch (errorCode)
            {
                case ApiJsError.JS_ERR_GENERAL:
                    errorMsg = args[0] + " request failed: " + args[1];
                    break;
                case ApiJsError.JS_ERR_NO_CALLBACK:
                    errorMsg = args[0] + " called with no callback method: " + args[1];
                    break;
                case ApiJsError.JS_ERR_MISSING_PARAM:
                    errorMsg = args[0] + " called with no " + args[1] + ": " + args[2];
                    break;
                case ApiJsError.JS_ERR_TIMEOUT:
                    errorMsg = "Timeout value exceeded";
                    break;
                case ApiJsError.JS_ERR_BAD_PARAM:
                    errorMsg = args[0] + " called with invalid parameter " + args[1] + ": " + args[2];
                    break;
                case ApiJsError.JS_ERR_UNSUPPORTED_OBJECT:
                    errorMsg = args[0] + " called with an unsupported object: " + args[1];
                    break;
                case ApiJsError.JS_ERR_OBJECT_NOT_ACCESSIBLE:
                    errorMsg = args[0] + " called with an object that cannot be accessed: " + args[1];
                    break;
                case ApiJsError.JS_ERR_UNSUPPORTED_PREVIEW:
                    errorMsg = args[0] + " called with object which is not available in preview mode: " + args[1];
                    break;
                case ApiJsError.JS_ERR_NO_CURRENT_RECORD:
                    errorMsg = args[0] + " called with object that has no current record: " + args[1];
                    break;
                case ApiJsError.JS_ERR_UNSUPPORTED_FIELD:
                    errorMsg = args[0] + " called with field data type that is not supported: " + args[1] + "." + args[2];
                    break;
                case ApiJsError.JS_ERR_UNSUPPORTED_FIELD_TYPE:
                    errorMsg = args[0] + " called with field type that is not supported: " + args[1] + "." + args[2];
                    break;
                case ApiJsError.JS_ERR_DATA_TOO_LONG:
                    errorMsg = args[0] + " attempted to insert a value that exceeds the maximum length defined by the field constraints: " + args[1] + "." + args[2];
                    break;
                case ApiJsError.JS_ERR_VALUE_INVALID:
                    errorMsg = args[0] + " attempted to insert a value that is of an invalid type or format into: " + args[1] + "." + args[2];
                    break;
                case ApiJsError.JS_ERR_NOT_ACCESSIBLE_FIELDS:
                    errorMsg = args[0] + " called with fields that cannot be accessed: " + args[1];
                    break;
                case ApiJsError.JS_ERR_NOT_DATE_FIELD:
                    errorMsg = args[0] + " called with field that is not of type date or datetime: " + args[1];
                    break;
                case ApiJsError.JS_ERR_NOT_PICKLIST_FIELD:
                    errorMsg = args[0] + " called with field that is not of type picklist or multiselect picklist: " + args[1];
                    break;
                case ApiJsError.JS_ERR_ID_NOT_ACCESSIBLE:
                    errorMsg = args[0] + " called with a record id that cannot be accessed: " + args[1];
                    break;
                case ApiJsError.JS_ERR_INVALID_DATE_TIME_FORMAT:
                    errorMsg = args[0] + " called with an invalid date/datetime value: " + args[1] + ". Date/Datetime format must be YYYY-MM-DD or YYYY-MM-DDThh:mm:ss.sssZ";
                    break;
                case ApiJsError.JS_ERR_NOT_ACCESSIBLE:
                    errorMsg = "No Access Granted";
                    break;
                case ApiJsError.JS_ERR_LOCATION_NOT_AVAILABLE:
                    errorMsg = "Location Unavailable";
                    break;
                case ApiJsError.JS_ERR_NO_SESSION_ID:
                    errorMsg = "Unable to obtain valid Session ID";
                    break;
                case ApiJsError.QUERY_RECORDS_OBJECT_INACCESSIBLE:
                    errorMsg = "queryObject called with an object that cannot be accessed: " + args[0];
                    break;
                case ApiJsError.NO_INTERNET_CONNECTION:
                    errorMsg = "No Internet connection. Unable to validate Session ID";
                    break;
                case ApiJsError.JS_ERR_FIELDS_NOT_SAVABLE:
                    errorMsg = "saveObject called with field(s) that cannot be accessed: " + args[0];
                    break;
                case ApiJsError.QUERY_RECORDS_FAILED:
                    errorMsg = args[0] + " request (" + args[1] + ") failed";
                    break;
                
                case ApiJsError.JS_ERR_CONNECT_MISSING_PARAMS:
                    errorMsg = "Required parameters not defined: <account, scale, dataType>";
                    break;
                case ApiJsError.QUERY_RECORDS_INVALID_OBJECT:
                    errorMsg = "queryObject called with an unsupported object: " + args[0];
                    break;
                case ApiJsError.QUERY_RECORDS_FIELDS_INACCESSIBLE:
                    errorMsg = "queryObject called with field that cannot be accessed: " + args[0];
                    break;
                case ApiJsError.QUERY_RECORDS_INVALID_WHERE_CLAUSE:
                    errorMsg = "queryObject called with invalid WHERE clause: " + args[0];
                    break;
                case ApiJsError.QUERY_RECORDS_INVALID_SORT_FIELD:
                    errorMsg = "queryObject called with a sort field that cannot be accessed: " + args[0];
                    break;
                case ApiJsError.QUERY_RECORDS_INVALID_SORT_ORDER:
                    errorMsg = "queryObject called with an invalid sort order: " + args[0];
                    break;
                                    
                case ApiJsError.JS_ERR_NO_TABLE:
                    errorMsg = "No table exists for the parameters specified.";
                    break;
                
                case ApiJsError.JS_ERR_ACCT_PDRP_NOT_ACCESSIBLE:
                    errorMsg = "Sales data for the account(s) cannot be accessed due to PDRP Opt Out program: " + args[0] + ".";
                    break;
                case ApiJsError.GET_DATA_FOR_OBJECT_INVALID_OBJECT:
                    errorMsg = "getDataForObject called with an unsupported object: " + args[0];
                    break;
                case ApiJsError.GET_DATA_FOR_OBJECT_INACCESSIBLE:
                    errorMsg = "getDataForObject called with an object that cannot be accessed: " + args[0];
                    break;
                    
                case ApiJsError.GET_DATA_FOR_OBJECT_UNSUPPORTED_PREVIEW:
                    errorMsg = "getDataForObject called with object which is not available in preview mode:  " + args[0];
                    break;
                case ApiJsError.JS_ERR_GET_DATA_FOR_OBJECT_INACCESSIBLE_FIELDS:
                    errorMsg = "getDataForObject called with field that cannot be accessed: " + args[0];
                    break;
                case ApiJsError.JS_ERR_GET_DATA_FOR_OBJECT_INACCESSIBLE_RECORDIDS:
                    errorMsg = "getDataForObject called with an record ID that cannot be accessed: " + args[0];
                    break;
                    
                case ApiJsError.SAVE_OBJECT_FAILED:
                    errorMsg = "saveObject request \"" + args[0] + "\" failed: " + args[1] + " ";
                    break;
                
                case ApiJsError.JS_ERR_SAVE_OBJECT_INACCESSIBLE_IDNUMBER:
                    errorMsg = " saveObject called with an IdNumber that cannot be accessed: " + args[0];
                    break;

                case ApiJsError.JS_ERR_SAVE_OBJECT_INVALID_DATE_TIME_FORMAT:
                    errorMsg = " saveObject called with an invalid date/datetime value. Field(Value): " + args[0] + "(" + args[1] + ") Date/Datetime format must be YYYY-MM-DD or YYYY-MM-DDThh:mm:ss.sssZ";
                    break;

                case ApiJsError.LAUNCH_APPROVED_EMAIL_NO_ACCOUNT:
                    errorMsg = "launchApprovedEmail called with no account: " + args[0];
                    break;

                case ApiJsError.NEW_RECORD_FAILED:
                    errorMsg = "newRecord request failed: \"" + args[0] + "\"";
                    break;
                
                case ApiJsError.NEW_RECORD_NO_OBJECT:
                    errorMsg = "newRecord called with no object: " + args[0];
                    break;
             
                case ApiJsError.JS_ERR_NEW_RECORD_MISSING_PARAM:
                    errorMsg = "newRecord called with a missing required field: " + args[0];
                    break;

                case ApiJsError.JS_ERR_NEW_RECORD_NOT_CREATABLE:
                    errorMsg = "newRecord called with an object that cannot create new record: " + args[0];
                    break;

                case ApiJsError.NEW_RECORD_NOT_PERMITTED:
                    errorMsg = "newRecord not permitted from " + args[0];
                    break;

                case ApiJsError.JS_ERR_NEW_RECORD_INVALID_OBJECT:
                    errorMsg = "newRecord called with an unsupported object: " + args[0];
                    break;

                case ApiJsError.JS_ERR_NEW_RECORD_OBJECT_INACCESSIBLE:
                    errorMsg = "newRecord called with an object that cannot be accessed: " + args[0];
                    break;

                case ApiJsError.JS_ERR_NEW_RECORD_FIELD_INACCESSIBLE:
                    errorMsg = "newRecord called with a field that cannot be accessed: " + args[0];
                    break;

                case ApiJsError.JS_ERR_NEW_RECORD_RECORD_NOT_FOUND:
                    errorMsg = "newRecord called with a recordId that does not exist " + args[0];
                    break;
                
                case ApiJsError.JS_ERR_NEW_RECORD_RECORD_TYPE_NOT_FOUND:
                    errorMsg = "newRecord called with a record type that is not valid";
                    break;
                
                case ApiJsError.JS_ERR_UNSUPPORTED_FIELD_NAMES:
                    errorMsg = args[0] + " called with unsupported fields " + args[1];
                    break;
                
                case ApiJsError.VIEW_RECORD_FAILED:
                    errorMsg = "viewRecord  request failed: \"" + args[0] + "\"";
                    break;
                
                case ApiJsError.VIEW_RECORD_NO_OBJECT:
                    errorMsg = "viewRecord called with no object: \"" + args[0] + "\"";
                    break;
                
                case ApiJsError.JS_ERR_VIEW_RECORD_MISSING_PARAM:
                    errorMsg = "viewRecord called with a missing required field: " + args[0];
                    break;
                
                case ApiJsError.JS_ERR_VIEW_RECORD_NOT_CREATABLE:
                    errorMsg = "viewRecord called with an object that cannot view new record: " + args[0];
                    break;
                
                case ApiJsError.VIEW_RECORD_NOT_PERMITTED:
                    errorMsg = "viewRecord not permitted from " + args[0];
                    break;
                
                case ApiJsError.JS_ERR_VIEW_RECORD_INVALID_OBJECT:
                    errorMsg = "viewRecord called with an unsupported object: " + args[0];
                    break;
                
                case ApiJsError.JS_ERR_VIEW_RECORD_OBJECT_INACCESSIBLE:
                    errorMsg = "viewRecord called with an object that cannot be accessed: " + args[0];
                    break;
                
                case ApiJsError.JS_ERR_VIEW_RECORD_FIELD_INACCESSIBLE:
                    errorMsg = "viewRecord called with a field that cannot be accessed: " + args[0];
                    break;

                case ApiJsError.JS_ERR_VIEW_RECORD_RECORD_NOT_FOUND:
                    errorMsg = "viewRecord called with a recordId that does not exist";
                    break;

                case ApiJsError.JS_ERR_QUERY_RESULTS_TOO_LARGE:
                    errorMsg = args[0] ?? "";
                    break;
                default:
                    errorMsg = string.Empty;
                    break;
            }

            return errorMsg;
        }

        /// <summary>
        /// Returns General Error JSON Response
        /// </summary>
        /// <param name="functionName">Function Name of where error took place</param>
        /// <param name="request">Request made prior to the error</param>
        /// <returns>A Json Response representing a failure</returns>
        public static String GetGeneralRequestFailedJSON(String functionName, String request)
        {
            return GetFailJsonResponse(GetErrorMsg(ApiJsError.JS_ERR_GENERAL, new string[] { functionName, request }), ApiJsError.JS_ERR_GENERAL, null);
        }

        /// <summary>
        /// Returns No Callback Error JSON Response
        /// </summary>
        /// <param name="functionName">Function Name of where error took place</param>
        /// <param name="request">Request made prior to the error</param>
        /// <returns>A Json Response representing a failure</returns>
        public static String GetNoCallBackJSON(String functionName, String request)
        {
            return GetFailJsonResponse(GetErrorMsg(ApiJsError.JS_ERR_NO_CALLBACK, new string[] { functionName, request }), ApiJsError.JS_ERR_NO_CALLBACK, null);
        }

        /// <summary>
        /// Returns Missing Parameter Error JSON Response
        /// </summary>
        /// <param name="functionName">Function Name of where error took place</param>
        /// <param name="parameter">The parameter that did not exist</param>
        /// <param name="request">Request made prior to the error</param>
        /// <returns>A Json Response representing a failure</returns>
        public static String GetMissingParameterJSON(String functionName, String parameter, String request)
        {
            return GetFailJsonResponse(GetErrorMsg(ApiJsError.JS_ERR_MISSING_PARAM, new string[] { functionName, parameter, request }), ApiJsError.JS_ERR_MISSING_PARAM, null);
        }
    
        /// <summary>
        /// Returns Unsupported Object Error JSON Response
        /// </summary>
        /// <param name="functionName">Function Name of where error took place</param>
        /// <param name="objectName">The object that was not supported</param>
        /// <returns>A Json Response representing a failure</returns>
        public static String GetUnsupportedObjectJSON(String functionName, String objectName)
        {
            return GetFailJsonResponse(GetErrorMsg(ApiJsError.JS_ERR_UNSUPPORTED_OBJECT, new string[] { functionName, objectName }), ApiJsError.JS_ERR_UNSUPPORTED_OBJECT, null);
        }

        /// <summary>
        /// Returns Object Not Accesible Error JSON Response
        /// </summary>
        /// <param name="functionName">Function Name of where error took place</param>
        /// <param name="objectName">The object that was not accessible</param>
        /// <returns>A Json Response representing a failure</returns>
        public static String GetObjectNotAccesibleJSON(String functionName, String objectName)
        {
            return GetFailJsonResponse(GetErrorMsg(ApiJsError.JS_ERR_OBJECT_NOT_ACCESSIBLE, new string[] { functionName, objectName }), ApiJsError.JS_ERR_OBJECT_NOT_ACCESSIBLE, null);
        }

        /// <summary>
        /// Returns Unsupported  in Preview Error JSON Response
        /// </summary>
        /// <param name="functionName">Function Name of where error took place</param>
        /// <param name="objectName">The object that was not accesible in preview mode</param>
        /// <returns>A Json Response representing a failure</returns>
        public static String GetUnsupportedPreviewJSON(String functionName, String objectName)
        {
            return GetFailJsonResponse(GetErrorMsg(ApiJsError.JS_ERR_UNSUPPORTED_PREVIEW, new string[] { functionName, objectName }), ApiJsError.JS_ERR_UNSUPPORTED_PREVIEW, null);
        }

        /// <summary>
        /// Returns No Current Record Error JSON Response
        /// </summary>
        /// <param name="functionName">Function Name of where error took place</param>
        /// <param name="objectName">The object in which no current record existed</param>
        /// <returns>A Json Response representing a failure</returns>
        public static String GetNoCurrentRecordJSON(String functionName, String objectName)
        {
            return GetFailJsonResponse(GetErrorMsg(ApiJsError.JS_ERR_NO_CURRENT_RECORD, new string[] { functionName, objectName }), ApiJsError.JS_ERR_NO_CURRENT_RECORD, null);
        }

        /// <summary>
        /// Returns Bad Fields Names Error JSON Response
        /// </summary>
        /// <param name="functionName">Function Name of where error took place</param>
        /// <param name="badFields">Fields that are bad</param>
        /// <returns>A Json Response representing a failure</returns>
        public static String GetBadFieldNamesJSON(String functionName, IEnumerable<String> badFields)
        {
            var stringBadFields = StringUtils.ToCommaSeperated(badFields);
            return GetFailJsonResponse(GetErrorMsg(ApiJsError.JS_ERR_NOT_ACCESSIBLE_FIELDS, new string[] { functionName, stringBadFields }), ApiJsError.JS_ERR_NOT_ACCESSIBLE_FIELDS, null);
        }

        /// <summary>
        /// Returns Not Date Field Error JSON Response
        /// </summary>
        /// <param name="functionName">Function Name of where error took place</param>
        /// <param name="fieldName">Field not of type date</param>
        /// <returns>A Json Response representing a failure</returns>
        public static String GetNotDateFieldJSON(String functionName, String fieldName)
        {
            return GetFailJsonResponse(GetErrorMsg(ApiJsError.JS_ERR_NOT_DATE_FIELD, new string[] { functionName, fieldName }), ApiJsError.JS_ERR_NOT_DATE_FIELD, null);
        }

        /// <summary>
        /// Returns Not Picklist Field Error JSON Response
        /// </summary>
        /// <param name="functionName">Function Name of where error took place</param>
        /// <param name="fieldName">Field not of type picklist</param>
        /// <returns>A Json Response representing a failure</returns>
        public static String GetNotPicklistFieldJSON(String functionName, String fieldName)
        {
            return GetFailJsonResponse(GetErrorMsg(ApiJsError.JS_ERR_NOT_PICKLIST_FIELD, new string[] { functionName, fieldName }), ApiJsError.JS_ERR_NOT_PICKLIST_FIELD, null);
        }

        /// <summary>
        /// Returns Invalid ID Error JSON Response
        /// </summary>
        /// <param name="functionName">Function Name of where error took place</param>
        /// <param name="ID">The record id that could not be retrieved</param>
        /// <returns>A Json Response representing a failure</returns>
        public static String GetInvalidIDJSON(String functionName, String ID)
        {
            return GetFailJsonResponse(GetErrorMsg(ApiJsError.JS_ERR_ID_NOT_ACCESSIBLE, new string[] { functionName, ID }), ApiJsError.JS_ERR_ID_NOT_ACCESSIBLE, null);
        }

        /// <summary>
        /// Returns Invalid Date Time Format  Error JSON Response
        /// </summary>
        /// <param name="functionName">Function Name of where error took place</param>
        /// <param name="dateTimeString">The date time string the failed to be parsed</param>
        /// <returns>A Json Response representing a failure</returns>
        public static String GetInvalidDateTimeFormatJSON(String functionName, String dateTimeString)
        {
            return GetFailJsonResponse(GetErrorMsg(ApiJsError.JS_ERR_INVALID_DATE_TIME_FORMAT, new string[] { functionName, dateTimeString }), ApiJsError.JS_ERR_INVALID_DATE_TIME_FORMAT, null);
        }
        
        public static string GetFormattedReturnObjectName(string objName, bool useOriginalName, bool fromCRM)
        {
            string retObjName = objName;

            if (!string.IsNullOrEmpty(objName) && !useOriginalName)
            {
                if (fromCRM)
                {
                    switch (objName)
                    {
                        case TortenexObject.TSF:
                            retObjName = "TSF";
                            break;
                        case TortenexObject.ADDRESS:
                            retObjName = "Address";
                            break;
                        case TortenexObject.CALL_OLD:
                            retObjName = "Call";
                            break;
                        case TortenexObject.KEYMESSAGE:
                            retObjName = "KeyMessage";
                            break;
                        case TortenexObject.PRESENTATION:
                            retObjName = "Presentation";
                            break;
                        case TortenexObject.HTMLREPORT:
                            retObjName = "HTMLReport";
                            break;
                        case TortenexObject.CALL_OBJECTIVE:
                            retObjName = "CallObjective";
                            break;
                        case TortenexObject.ACCOUNT_PLAN:
                            retObjName = "AccountPlan";
                            break;
                    }
                }
                else
                {
                    switch (objName)
                    {
                        case TortenexObject.TSF:
                            retObjName = "TSF";
                            break;
                        case TortenexObject.CALL_OLD:
                            retObjName = "Call";
                            break;
                        case TortenexObject.ORDER:
                            retObjName = "Order";
                            break;
                        case TortenexObject.HTMLREPORT:
                            retObjName = "HTMLReport";
                            break;
                        case TortenexObject.ACCOUNT_PLAN:
                            retObjName = "AccountPlan";
                            break;
                        case TortenexObject.INVENTORY_MONITORING:
                            retObjName = "InventoryMonitoring";
                            break;
                    }
                }
            }

            return retObjName;
        }
        
        /// <summary>
        /// Gets the formatted Name of the field (if the field does not exist, returns the given field name)
        /// </summary>
        /// <param name="fldName">name of the field</param>
        /// <param name="ObjectName">The object name</param>
        /// <returns>formatted Name of the field</returns>
        public static string GetFieldName(string fldName, string ObjectName)
        {
            global::Metadata.SeltaVo.Metadata.VaultObject.Field fieldDefn = MetadataProvider.GetFieldDefn(ObjectName, fldName.Trim(), false);
            
            if (fieldDefn == null)
            {
                if (fldName.ToLower().Equals("id"))
                {
                    return "id";
                }
                
                return fldName;
            }

            return fieldDefn.Name;
        }

        public static Boolean IsValidQueryRecordsObject(String objectName)
        {
            //removing implementation in favor of server side validation
            return true;
        }

        public static Boolean IsValidCurrentObject(String objectName, Boolean fromCRM)
        {
            if (fromCRM)
            {
                switch (objectName)
                {
                    case TortenexObject.ACCOUNT:
                    case TortenexObject.ADDRESS:
                    case TortenexObject.CALL_OLD:
                    case TortenexObject.USER:
                    case TortenexObject.TSF:
                    case TortenexObject.KEYMESSAGE:
                    case TortenexObject.PRESENTATION:
                    case TortenexObject.CALL_OBJECTIVE:
                    case TortenexObject.ACCOUNT_PLAN:
                        return true;
                    default:
                        return false;
                }
            }

            switch (objectName)
            {
                case TortenexObject.ACCOUNT:
                case TortenexObject.CALL_OLD:
                case TortenexObject.ORDER:
                case TortenexObject.USER:
                case TortenexObject.TSF:
                case TortenexObject.HTMLREPORT:
                case TortenexObject.ACCOUNT_PLAN:
                case TortenexObject.INVENTORY_MONITORING:
                    return true;
                default:
                    return false;
            }
        }
        
        /// <summary>
        /// Gets the formatted value.
        /// </summary>
        /// <param name="fieldName">Name of the field.</param>
        /// <param name="objectName">Name of the object.</param>
        /// <param name="originalFieldName">Name of the original field.</param>
        /// <param name="value">The value to format.</param>
        /// <param name="cmdOptions">The command options.</param>
        /// <returns>The formatted value</returns>
        public static object GetFormattedResult(String fieldName, string objectName, string originalFieldName, object value, Dictionary<string, Object> cmdOptions)
        {
            if (originalFieldName == TortenexObject.CURRENCY_ISO_CODE)
            {
                var currencyCode = value as string;
                if (currencyCode != null)
                {
                    // lookup currency iso code name in CurrencyIsoCode table.
                    return MetadataProvider.GetCurrencyIsoCode(currencyCode);
                }
            }

            if (cmdOptions.ContainsKey(ApiJsKeys.GET_UTC_DATETIME) && cmdOptions[ApiJsKeys.GET_UTC_DATETIME].ToString() == ApiJsValues.TRUE &&
                objectName != null && value != null)
            {
                var fieldDefn = MetadataProvider.GetFieldDefn(objectName, fieldName, true);
                var retrieveUTC = fieldDefn != null && (fieldDefn.Type == FieldType.Date || fieldDefn.Type == FieldType.DateTime);
                
                if (retrieveUTC)
                {
                    if (value.ToString() == string.Empty) 
                        return string.Empty;

                    var dateTime = new DateTime();
                    DateTime.TryParse(value.ToString(), out dateTime);
                    
                    string strUTCDateTime = null;
                    if (fieldDefn.Type == FieldType.DateTime)
                    {
                        strUTCDateTime = GetUtcFormattedDate(dateTime);
                    }
                    else
                    {
                        strUTCDateTime = LocalizationUtils.DateToString(dateTime);
                    }

                    if (!string.IsNullOrEmpty(strUTCDateTime))
                        return strUTCDateTime;
                }
            }

            return value;
        }

        /// <summary>
        /// Gets and copies the PicklistValueLabels from the database to a json string, which is then copied to the given webView.
        /// </summary>
        /// <param name="request">The API request that triggered this command.</param>
        /// <param name="argValues">The command args in a dictionary lookup.</param>
        /// <param name="ccmTranslator">The CCM translator.</param>
        /// <param name="webView">The webview.</param>
        public static void GetPicklistValueLabels(String request, Dictionary<string, Object> argValues, ICcmTranslator ccmTranslator, WebView2 webView)
        {
            Object callBackObj = null;

            // First check for a callback, return if we don't have one
            if (!argValues.TryGetValue(ApiJsKeys.CALL_BACK, out callBackObj) || callBackObj == null)
            {
                return;
            }

            // Convert it into a string for ease of use
            var callBack = callBackObj.ToString();

            // Get the parameters from the api request string.
            Object objectNameObj = null;
            if (!argValues.TryGetValue(ApiJsKeys.OBJECT_NAME, out objectNameObj) || objectNameObj == null)
            {
                RunCallBack(webView, callBack, GetMissingParameterJSON(ApiJsValues.GET_PICKLIST_VALUE_LABELS, ApiJsKeys.OBJECT_NAME, request));
                return;
            }

            Object fieldObj = null;
            if (!argValues.TryGetValue(ApiJsKeys.FIELD, out fieldObj) || fieldObj == null)
            {
                RunCallBack(webView, callBack, GetMissingParameterJSON(ApiJsValues.GET_PICKLIST_VALUE_LABELS, ApiJsKeys.FIELD, request));
                return;
            }

            var objectName = GetApiObjectName(objectNameObj.ToString());
            var vaultObjectName = ccmTranslator.ObjectToVault(objectName);

            // It's invalid if the object doesn't exist
            var metadataProvider = MetadataProvider;
            if (metadataProvider.GetDescribeObjectResult(vaultObjectName) == null)
            {
                RunCallBack(webView, callBack, GetObjectNotAccesibleJSON(ApiJsValues.GET_PICKLIST_VALUE_LABELS, objectName));
                return;
            }

            var fieldName = fieldObj.ToString();
            var vaultFieldName = ccmTranslator.FieldToVault(objectName, fieldName);
            var fieldDefinition = metadataProvider.GetObjectField(vaultFieldName, vaultObjectName, true);

            // Return an error if the field doesn't exist
            if (fieldDefinition == null)
            {
                RunCallBack(webView, callBack, GetBadFieldNamesJSON(ApiJsValues.GET_PICKLIST_VALUE_LABELS, new String[] { fieldName }));
                return;
            }

            // Return an error if it's not a picklist
            if (fieldDefinition.Type != FieldType.Picklist)
            {
                RunCallBack(webView, callBack, GetNotPicklistFieldJSON(ApiJsValues.GET_PICKLIST_VALUE_LABELS, fieldName));
                return;
            }

            // Create the translation string.
            var translation = string.Empty;
            if (ccmTranslator.TranslatesFromSfdc)
            {   // This returns a simple objectname(apiname)->fieldname(apiname)->picklist value (apiname) -> label 
                // Inactive picklist values are not returned.
                System.Collections.Generic.Dictionary<string, string> transformedPicklistEntries =
                    new System.Collections.Generic.Dictionary<string, string>();
                foreach (PicklistEntry pe in fieldDefinition.ActivePicklistValues)
                {
                    string translatedPicklistValue = ccmTranslator.PicklistValueToSalesforce(vaultObjectName,
                        vaultFieldName, pe.Name);
                    string picklistLabel = pe.Label == null || pe.Label.Length == 0 ? translatedPicklistValue : pe.Label;
                    transformedPicklistEntries[translatedPicklistValue] = picklistLabel;
                }
                var apiresult = new Dictionary<string, object>
                {
                    { SUCCESS_JSON_KEY, true },
                    { objectName, new Dictionary<string, object>
                        {
                            {fieldName, transformedPicklistEntries }
                        }
                    },
                    {
                        COMMAND_KEY, COMMAND_SUCCESS_VALUE
                    }
                };
                translation = JsonConvert.SerializeObject(apiresult);
            }
            else
            {
                var fieldResult = new Dictionary<string, List<PicklistValueResponse>>
                    {
                        
                        {fieldName, fieldDefinition.ActivePicklistValues.Select(
                            pickVal => new PicklistValueResponse()
                                     {
                                         Name = pickVal.Name,
                                         Label = pickVal.Label.IsSomething() ? pickVal.Label : pickVal.Name,
                                         IsActive = pickVal.Active
                                     }
                            ).ToList()}
                                                                
                    };
                var apiresult = new Dictionary<string, object>
                    {
                        { objectName, fieldResult },
                        { SUCCESS_JSON_KEY, true },
                        { COMMAND_KEY, COMMAND_SUCCESS_VALUE }
                    };
                
                translation = JsonConvert.SerializeObject(apiresult);
            }
            // Copy the json string to the webView.
            RunCallBack(webView, callBack, translation); 
        }

        /// <summary>
        /// Gets and copies the ObjectLabels from the database to a json string, which is then copied to the given webView.
        /// </summary>
        /// <param name="request">The API request that triggered this command.</param>
        /// <param name="argValues">The command args.</param>
        /// <param name="ccmTranslator">The CCM translator.</param>
        /// <param name="webView">The webView.</param>
        public static void GetObjectLabels(String request, Dictionary<string, Object> argValues, ICcmTranslator ccmTranslator, WebView2 webView)
        {
            Object callBackObj = null;
            // First check for a callback, return if we don't have one
            if (!argValues.TryGetValue(ApiJsKeys.CALL_BACK, out callBackObj))
            {
                return;
            }
            
            // Convert it into a string for ease of use
            var callBack = callBackObj.ToString();
            Object objectNameObj = null;
            if (!argValues.TryGetValue(ApiJsKeys.OBJECT_NAME, out objectNameObj) || objectNameObj == null)
            {
                RunCallBack(webView, callBack, GetMissingParameterJSON(ApiJsValues.GET_OBJECT_LABELS, ApiJsKeys.OBJECT_NAME, request));
                return;
            }
            
            // Obects names come in as [apiname1,apiname2,...]
            String [] objectNames = objectNameObj.ToString().Replace("[", "").Replace("]", "").Replace("\"", "").Split(',');
            var returnResult = new StringBuilder();
            
            returnResult.AppendFormat("{{\"success\":true");

            // Now were gonna iterate and get the object result for each object input in the array.
            foreach (String objectName in objectNames)
            {
                var apiObjectName = GetApiObjectName(objectName.Trim());
                var vaultObjectName = ccmTranslator.ObjectToVault(apiObjectName);
                var metadataProvider = MetadataProvider;
                var objDefn = metadataProvider.GetDescribeObjectResult(vaultObjectName);

                // It's invalid if the object doesn't exist
                var label = string.Empty;
                var labelPlural = string.Empty;
                if (objDefn == null)
                {
                    // if well known object, the only situation where GetDescribeObjectResult would not describe it would 
                    // be if PDRP not allowed to invoke these objects.  Fall back to labels supplied at DDL time of table.
                    if (AnalyticsJavaScriptHelpers.IsAccountsSalesSummaryInsightsObject(apiObjectName))
                    {
                        label = AnalyticsJavaScriptHelpers.GetObjectLabel(apiObjectName, false);
                        labelPlural = AnalyticsJavaScriptHelpers.GetObjectLabel(apiObjectName, true);
                    }
                    else
                    {
                        RunCallBack(webView, callBack, GetObjectNotAccesibleJSON(ApiJsValues.GET_OBJECT_LABELS, apiObjectName));
                        return;
                    }
                }
                else
                {
                    label = objDefn.Label;
                    labelPlural = objDefn.LabelPlural;
                }

                returnResult.Append($",\"{SObjectBuilder.GetRealSobjectName(apiObjectName)}\":[{{\"singular\":\"{label}\",\"plural\":\"{labelPlural}\"}}]");
            }
            returnResult.Append("}");
            
            // Copy the json string to the webView.
            RunCallBack(webView, callBack, returnResult.ToString());
            
            return;
        }

        /// <summary>
        /// Gets and copies the FieldLabels from the database to a json string, which is then copied to the given webView.
        /// </summary>
        /// <param name="request">The API request that triggered this command.</param>
        /// <param name="argValues">The command args.</param>
        /// <param name="ccmTranslator">The CCM translator.</param>
        /// <param name="webView">The webView.</param>
        public static void GetFieldLabel(String request, Dictionary<string, Object> argValues, ICcmTranslator ccmTranslator, WebView2 webView)
        {
            Object callBackObj = null;

            // First check for a callback, return if we don't have one
            if (!argValues.TryGetValue(ApiJsKeys.CALL_BACK, out callBackObj))
            {
                return;
            }

            // Convert it into a string for ease of use
            var callBack = callBackObj.ToString();

            // Get the parameters from the api request string.
            Object objectNameObj = null;
            if (!argValues.TryGetValue(ApiJsKeys.OBJECT_NAME, out objectNameObj) || objectNameObj == null)
            {
                RunCallBack(webView, callBack, GetMissingParameterJSON(ApiJsValues.GET_FIELD_LABEL, ApiJsKeys.OBJECT_NAME, request));
                return;
            }

            Object fieldNamesObj = null;
            if (!argValues.TryGetValue(ApiJsKeys.FIELDS, out fieldNamesObj) || fieldNamesObj == null)
            {
                RunCallBack(webView, callBack, GetMissingParameterJSON(ApiJsValues.GET_FIELD_LABEL, ApiJsKeys.FIELDS, request));
                return;
            }

            var metadataProvider = MetadataProvider;

        var objectName = GetApiObjectName(objectNameObj.ToString());
            var vaultObjectName = ccmTranslator.ObjectToVault(objectName);
            AnalyticsJavaScriptHelpers dataObjAccess = null;

            if (AnalyticsJavaScriptHelpers.IsAccountsSalesSummaryInsightsObject(objectName))
            {
                dataObjAccess = new AnalyticsJavaScriptHelpers();
            }
            else
            {
                // It's invalid if the object doesn't exist
                if (metadataProvider.GetDescribeObjectResult(vaultObjectName) == null)
                {
                    RunCallBack(webView, callBack, GetObjectNotAccesibleJSON(ApiJsValues.GET_FIELD_LABEL, objectName));
                    return;
                }
            }

            var retResult = new Dictionary<string, object>();
            var fieldErrorList = new List<String>();

            // Fieldnames come in as [apiname1,apiname2,...]
            String[] fieldNames = fieldNamesObj.ToString().Replace("[", "").Replace("]", "").Replace("\"", "").Split(',');

            foreach (string fldName in fieldNames)
            {
                if (string.IsNullOrEmpty(fldName))
                    continue;

                var fieldName = ccmTranslator.FieldToVault(objectName, fldName);

                // It's invalid if the field doesn't exist
                var fieldDefinition = metadataProvider.GetObjectField(fieldName, vaultObjectName, true);
                string label = string.Empty;

                if (fieldDefinition == null)
                {
                    if (AnalyticsJavaScriptHelpers.IsAccountsSalesSummaryInsightsObject(objectName))
                    {
                        label = dataObjAccess?.GetFieldLabel(FixIdFieldName(fldName));
                        if (label == null)
                        {
                            fieldErrorList.Add(fldName);
                            continue;
                        }
                    }
                    else
                    {
                        fieldErrorList.Add(fldName);
                        continue;
                    }
                }
                else
                {
                    label = fieldDefinition.Label;
                }

                retResult.Add(fldName, label);
            }

            // Return an error message with the list of invalid fields.
            if (fieldErrorList.Any())
            {
                RunCallBack(webView, callBack, GetBadFieldNamesJSON(ApiJsValues.GET_FIELD_LABEL, fieldErrorList));
                return;
            }

            var retDictionary = new Dictionary<string, object>
                        {
                            { SUCCESS_JSON_KEY, true } ,
                            { objectName, retResult }
                        };

            // Copy the json string to the webView.
            RunCallBack(webView, callBack, JsonConvert.SerializeObject(retDictionary));
        }

        /// <summary>
        /// Gets and copies the data from the database to a json string, which is then copied to the given webView.
        /// </summary>
        /// <param name="request">The API request that triggered this command.</param>
        /// <param name="argValues">The command args.</param>
        /// <param name="ccmTranslator">The CCM translator.</param>
        /// <param name="webView">The webView.</param>
        public static void GetDataForCurrentObject(String request, Dictionary<string, Object> argValues, ICcmTranslator ccmTranslator, WebView2 webView, SObject currentObject)
        {
            if (currentObject == null || webView == null)
                return;

            Object callBackObj = null;
            // First check for a callback, return if we don't have one
            if (!argValues.TryGetValue(ApiJsKeys.CALL_BACK, out callBackObj))
            {
                return;
            }

            // Convert it into a string for ease of use
            var callBack = callBackObj.ToString();

            Object objectNameObj = null;
            if (!argValues.TryGetValue(ApiJsKeys.OBJECT_NAME, out objectNameObj) || objectNameObj == null)
            {
                RunCallBack(webView, callBack, GetMissingParameterJSON(ApiJsValues.GET_DATA_FOR_OBJECT, ApiJsKeys.OBJECT_NAME, request));
                return;
            }

            Object fieldNameObj = null;
            if (!argValues.TryGetValue(ApiJsKeys.FIELD_NAME, out fieldNameObj) || fieldNameObj == null)
            {
                RunCallBack(webView, callBack, GetMissingParameterJSON(ApiJsValues.GET_DATA_FOR_OBJECT, ApiJsKeys.FIELD_NAME, request));
                return;
            }

            var objectName = GetApiObjectName(objectNameObj.ToString());
            var vaultObjectName = ccmTranslator.ObjectToVault(objectName);
            var fieldName = fieldNameObj.ToString();
            var vaultFieldName = ccmTranslator.FieldToVault(objectName, fieldName);
            var metadataProvider = MetadataProvider;

            // It's invalid if the object doesn't exist
            if (metadataProvider.GetDescribeObjectResult(vaultObjectName) == null)
            {
                RunCallBack(webView, callBack, GetFailJsonResponse(GetErrorMsg(ApiJsError.GET_DATA_FOR_OBJECT_INACCESSIBLE, new string[] { objectName }), ApiJsError.GET_DATA_FOR_OBJECT_INACCESSIBLE));
                return;
            }

            // its invalid if the object name is not current  object, user or account
            if (!IsValidCurrentObject(vaultObjectName, false))
            {
                RunCallBack(webView, callBack, GetFailJsonResponse(GetErrorMsg(ApiJsError.GET_DATA_FOR_OBJECT_INVALID_OBJECT, new string[] { objectName }), ApiJsError.GET_DATA_FOR_OBJECT_INVALID_OBJECT));
                return;
            }

            SObject refObj = null;
            bool flag = false;
            global::Metadata.SeltaVo.Metadata.VaultObject.Field fieldDefn;
            object ret;

            // Get the reference object
            if (vaultObjectName == currentObject.SObjName)
            {
                refObj = currentObject;
            }
            else
            {
                // Parent object relationship is Parent__r
                var parentObjectReference = ApiNameSuffixHelper.ConvertToStandardRelationshipSuffix(vaultObjectName);
                SObject value = null;

                if (currentObject.References.TryGetValue(parentObjectReference, out value))
                {
                    refObj = value;
                }
                else
                {
                    var childObjectReferenceInParentObj = ApiNameSuffixHelper.ConvertToStandardVaultSuffix(vaultObjectName);
                    if (metadataProvider.DoesFieldExist(currentObject.SObjName, childObjectReferenceInParentObj))
                    {
                        var id = currentObject.GetValue(childObjectReferenceInParentObj);

                        if (!String.IsNullOrEmpty(id?.ToString()))
                        {
                            refObj = SObjectBuilder.CreateInstance(vaultObjectName);
                            refObj.id = id.ToString();
                            flag = true;
                        }
                    }
                }
            }

            fieldDefn = metadataProvider.GetObjectField(vaultFieldName, vaultObjectName, false);

            if (fieldDefn == null)
            {
                RunCallBack(webView, callBack, GetFailJsonResponse(GetErrorMsg(ApiJsError.JS_ERR_GET_DATA_FOR_OBJECT_INACCESSIBLE_FIELDS, new string[] { fieldName }), ApiJsError.JS_ERR_GET_DATA_FOR_OBJECT_INACCESSIBLE_FIELDS));
                return;
            }

            // If no reference object was found, then we'll create a fake object so we can get a default value if available.
            if (refObj == null)
            {
                refObj = SObjectBuilder.CreateInstance(vaultObjectName);
                flag = true;
            }

            // now we found the reference object, get the field value from the object
            ret = ValidationHelpers.GetValueFromSobj(false, refObj, FixIdFieldName(vaultFieldName), flag);

            ret = GetFormattedResult(vaultFieldName, vaultObjectName, fieldName, ret, argValues);
            if (fieldDefn != null && (fieldDefn.Type == FieldType.Date) && (ret is DateTime))
            {
                DateTime dtValue = (DateTime)ret;
                ret = dtValue.ToString(DATE_ONLY_FORMAT);
            }

            var fieldResult = new Dictionary<string, Object> { { fieldName, ret } };
            var formattedObjectName = GetFormattedReturnObjectName(objectName, false, false);
            var formattedReturnResult = new Dictionary<string, Object>
                                {
                                    { SUCCESS_JSON_KEY, true },
                                    { TortenexObject.RECORD_COUNT, 1 },
                                    { formattedObjectName, fieldResult },
                                    { COMMAND_KEY, COMMAND_SUCCESS_VALUE}
                                };

            if (!String.Equals(formattedObjectName, objectName))
            {
                formattedReturnResult[objectName] = fieldResult;
            }

            var formattedReturnJson = JsonConvert.SerializeObject(formattedReturnResult);

            // Copy the json string to the webView.
            RunCallBack(webView, callBack, formattedReturnJson);
        }
        
        /// <summary>
        /// Queries the database and format the results for sending back to the web page. Returns an int with the number of records found.
        /// </summary>
        /// <param name="argValues">The command args.</param>
        /// <param name="cmdName">Name of the command.</param>
        /// <param name="webView">The webView.</param>
        /// <param name="currentObj">The current object.</param>
        /// <param name="request">The API request that triggered this command.</param>
        /// <param name="dbExcludeClause">The database exclude clause.</param>
        /// <param name="ccmTranslator">The CCM translator.</param>
        /// <param name="alternateConnection">The alternate connection.</param>
        /// <returns>The number of records found.</returns>
        public static int QueryRecord(Dictionary<string, Object> argValues, string cmdName, WebView2 webView, SObject currentObj,
            string request, string dbExcludeClause, ICcmTranslator ccmTranslator, SQLiteConnectionWithLock alternateConnection = null)
        {
            var count = 0;
            object objectNameArg;
            object callback;
            if (!argValues.TryGetValue(ApiJsKeys.OBJECT_NAME, out objectNameArg) || 
                !argValues.TryGetValue(ApiJsKeys.CALL_BACK, out callback))
            {
                return count;
            }

            // Convert it into a string for ease of use
            var originalObjectName = objectNameArg.ToString();
            var vaultObjectName = ccmTranslator.ObjectToVault(originalObjectName);
            var isCcmTranslatingObject = !originalObjectName.Equals(vaultObjectName);
            var callBack = callback.ToString();
            var jsonResult = string.Empty;
            if (!DoesTableExist(vaultObjectName))
            {
                if (AnalyticsJavaScriptHelpers.IsAccountsSalesSummaryInsightsObject(originalObjectName))
                {
                    new AnalyticsJavaScriptHelpers().QueryRecord(argValues, cmdName, webView);
                }
                else
                {
                    var errcode = (cmdName == ApiJsValues.QUERY_RECORDS ? ApiJsError.QUERY_RECORDS_OBJECT_INACCESSIBLE : ApiJsError.GET_DATA_FOR_OBJECT_INACCESSIBLE);
                    RunCallBack(webView, callBack, GetFailJsonResponse(GetErrorMsg(errcode, new string[] { originalObjectName }), errcode));
                }
                return count;
            }

            string errorCode = null;
            var errorMsg = string.Empty;
            var whereClause = string.Empty;
            var orderByClause = string.Empty;
            var objectId = string.Empty;
            var recordLimit = 0;
            var metadataProvider = MetadataProvider;

            // get id to search for
            Object objId;
            if (argValues.TryGetValue(ApiJsKeys.OBJ_ID, out objId))
            {
                objectId = objId.ToString();
            }
                       
            // check if queryObject is called
            if (cmdName == ApiJsValues.QUERY_RECORDS && !IsValidQueryRecordsObject(vaultObjectName))
            {
                errorCode = ApiJsError.QUERY_RECORDS_INVALID_OBJECT;
                RunCallBack(webView, callBack, GetFailJsonResponse(GetErrorMsg(errorCode, new string[] { originalObjectName }), errorCode));
                return count;
            }

            Object whereArg; 
            if (argValues.TryGetValue(ApiJsKeys.WHERE, out whereArg))
            {
                // first check global where clause
                // where clause formed like the following:
                // (Indv_Account_Lookup_vod__r.Payment_Payee_Name_vod__c = 'CLINIC 4' OR Organization_Account_Lookup_vod__r.Payment_Payee_Name_vod__c =  'CLINIC 4')
                var (success, strWhere) = GetTranslatedWhereClause(isCcmTranslatingObject, ccmTranslator, callBack, whereArg.ToString(), vaultObjectName,  cmdName, webView);
                if (!success)
                {
                    return count;
                }
                whereClause = strWhere;
            }

            Object sortOrderArg; 
            if (argValues.TryGetValue(ApiJsKeys.SORT, out sortOrderArg))
            {
                var sortOrderTrimmed = sortOrderArg.ToString()?.Trim() ?? string.Empty;
                // sort: "[\"contact_last_name_vod__c, asc\", \"contact_first_name_vod__c\"]"
                if (sortOrderTrimmed.StartsWith("[") && sortOrderTrimmed.EndsWith("]"))
                {
                    var sortOrderValue = sortOrderTrimmed.Substring(1, sortOrderTrimmed.Length - 2); //trim [ ]
                    var regex = new Regex("\".*?\""); 
                    var matches = regex.Matches(sortOrderValue);
                    var sortBuilder = new StringBuilder();
                    foreach (var match in matches)
                    {
                        var currentOrderBy = ((Match)match).Value.Replace("\"", string.Empty).Trim();
                        if (!string.IsNullOrEmpty(currentOrderBy))
                        {
                            var currentSortTokens = currentOrderBy.Split(new char[] { ',' , ' '}, StringSplitOptions.RemoveEmptyEntries);
                            if (currentSortTokens.Any())
                            {
                                if (string.IsNullOrEmpty(currentSortTokens.First()))
                                {
                                    continue;
                                }
                                var translatedFieldName = ccmTranslator.FieldToVault(originalObjectName, currentSortTokens.First().Trim());
                                var field = metadataProvider.GetFieldDefn(vaultObjectName, translatedFieldName);
                                if (field == null)
                                {
                                    errorCode = ApiJsError.QUERY_RECORDS_INVALID_SORT_FIELD;
                                    RunCallBack(webView, callBack, GetFailJsonResponse(GetErrorMsg(errorCode, new string[] { currentSortTokens.First() }), errorCode));
                                    return count;
                                }

                                if (currentSortTokens.Length > 1 && currentSortTokens[1].ToLower().Trim() != ApiJsValues.DESC 
                                                                 && currentSortTokens[1].ToLower().Trim() != ApiJsValues.ASC)
                                {
                                    errorCode = ApiJsError.QUERY_RECORDS_INVALID_SORT_ORDER;
                                    RunCallBack(webView, callBack, GetFailJsonResponse(GetErrorMsg(errorCode, new string[] { currentSortTokens[1] }), errorCode));
                                    return count;
                                }
                                currentOrderBy = currentOrderBy.Replace(currentSortTokens.First(), translatedFieldName);
                            }
                            if (sortBuilder.Length > 0)
                            {
                                sortBuilder.Append(", ");
                            }
                            sortBuilder.Append(currentOrderBy.Replace(',', ' '));
                        }
                    }

                    if (sortBuilder.Length > 0)
                    {
                        orderByClause = $" ORDER BY {sortBuilder}";
                    }
                }
                else  // old unquoted parameter. Likely not used since above syntax has existed for many years but guard against simple case where sort is passed as a single value string like: sort: "contact_first_name_vod__c"
                {
                    var sortClause = sortOrderTrimmed.Trim().Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (sortClause.Length > 0)
                    {
                        var ccmTranslatedFieldName = ccmTranslator.FieldToVault(originalObjectName, sortClause[0].Trim());
                        var field = metadataProvider.GetFieldDefn(vaultObjectName, ccmTranslatedFieldName);
                        if (field == null)
                        {
                            errorCode = ApiJsError.QUERY_RECORDS_INVALID_SORT_FIELD;
                            RunCallBack(webView, callBack, GetFailJsonResponse(GetErrorMsg(errorCode, new string[] { sortClause[0] }), errorCode));
                            return count;
                        }

                        if (sortClause.Length > 1 && sortClause[1].ToLower().Trim() != ApiJsValues.DESC && sortClause[1].ToLower().Trim() != ApiJsValues.ASC)
                        {
                            errorCode = ApiJsError.QUERY_RECORDS_INVALID_SORT_ORDER;
                            RunCallBack(webView, callBack, GetFailJsonResponse(GetErrorMsg(errorCode, new string[] { sortClause[1] }), errorCode));
                            return count;
                        }

                        if (sortClause.Length > 1)
                        {
                            orderByClause += " ORDER BY " + ccmTranslatedFieldName + " " + sortClause[1];
                        }
                        else
                        {
                            orderByClause += " ORDER BY " + ccmTranslatedFieldName;
                        }
                    }
                }
            }

            Object limitArg;
            if (argValues.TryGetValue(ApiJsKeys.LIMIT, out limitArg))
            {
                var limit  = limitArg.ToString();
                if (!string.IsNullOrEmpty(limit))
                {
                    int.TryParse(limit, out recordLimit);
                }
            }

            // Second most frequently used syntax involves subset of column names (as opposed to select * from table)
            // make List of field names

            // last argument is someone need only one field.  In this case, just gimme field but we use same data structure
            var hasFieldName = argValues.ContainsKey(ApiJsKeys.FIELD_NAME) || argValues.ContainsKey(ApiJsKeys.FIELDS);
            var fieldNames = new List<String>();
            var translatedFieldNames = new List<String>();
            // check if fields match existing metadata
            if (metadataProvider.GetDescribeObjectResult(vaultObjectName) == null)
            {
                // If a source object requests data from a target object via query, then the target object must be accesible from the source object. 
                // Otherwise if the object is not accessible, return an error message
                errorCode = cmdName == ApiJsValues.QUERY_RECORDS ? ApiJsError.QUERY_RECORDS_FIELDS_INACCESSIBLE : ApiJsError.JS_ERR_GET_DATA_FOR_OBJECT_INACCESSIBLE_FIELDS;
                errorMsg = GetErrorMsg(errorCode, new string[] { vaultObjectName });
                jsonResult = null;
            }
            else
            {
                Object oFieldNameArg;
                if (argValues.TryGetValue(ApiJsKeys.FIELD_NAME, out oFieldNameArg))
                {
                    var fieldNameArg = oFieldNameArg?.ToString()?.Trim() ?? string.Empty;
                    var ccmTranslatedFieldName = ccmTranslator.FieldToVault(originalObjectName, fieldNameArg);
                    var field = metadataProvider.GetObjectField(ccmTranslatedFieldName, vaultObjectName, false);
                    if (field == null)
                    {
                        errorCode = cmdName == ApiJsValues.QUERY_RECORDS ? ApiJsError.QUERY_RECORDS_FIELDS_INACCESSIBLE : ApiJsError.JS_ERR_GET_DATA_FOR_OBJECT_INACCESSIBLE_FIELDS;
                        errorMsg = GetErrorMsg(errorCode, new string[] { fieldNameArg });
                        jsonResult = null;
                    }
                    else
                    {
                        translatedFieldNames.Add(ccmTranslatedFieldName);
                        fieldNames.Add(fieldNameArg); //the column names are queried from the table with vaultfieldname to use as return name
                    }
                }
                else
                {
                    Object fieldsArg;
                    if (argValues.TryGetValue(ApiJsKeys.FIELDS, out fieldsArg))
                    {
                        String[] fields = fieldsArg.ToString()?.Split(',');
                        if (fields != null)
                        {
                            foreach (String field in fields)
                            {
                                if (!string.IsNullOrEmpty(field))
                                {
                                    var ccmTranslatedFieldName = ccmTranslator.FieldToVault(originalObjectName, field.Trim());
                                    var metadataField = metadataProvider.GetObjectField(ccmTranslatedFieldName, vaultObjectName, false);
                                    if (metadataField == null)
                                    {
                                        errorCode = cmdName == ApiJsValues.QUERY_RECORDS
                                            ? ApiJsError.QUERY_RECORDS_FIELDS_INACCESSIBLE
                                            : ApiJsError.JS_ERR_GET_DATA_FOR_OBJECT_INACCESSIBLE_FIELDS;
                                        errorMsg = GetErrorMsg(errorCode, new string[] {field.Trim()});
                                        jsonResult = null;
                                        break;
                                    }

                                    translatedFieldNames.Add(ccmTranslatedFieldName);
                                    fieldNames.Add(field.Trim());
                                }
                            }
                        }
                    }
                    else
                    {
                        errorCode = ApiJsError.JS_ERR_GET_DATA_FOR_OBJECT_INACCESSIBLE_RECORDIDS;
                        errorMsg = GetErrorMsg(errorCode, new string[] { String.IsNullOrEmpty(objectId) ? String.Empty : objectId });
                        jsonResult = null;
                    }
                }
            }

            if (String.IsNullOrEmpty(errorCode))
            {
                var shouldTranslateObjectTypes = isCcmTranslatingObject && vaultObjectName.IsSameAs(TortenexObject.OBJECT_TYPE) &&
                                                 translatedFieldNames.Contains(TortenexField.API_NAME) &&
                                                 metadataProvider.GetObjectField(TortenexField.OBJECT_NAME, vaultObjectName, false) != null;

                var dbFieldNames = translatedFieldNames;
                if (shouldTranslateObjectTypes && !translatedFieldNames.Contains(TortenexField.OBJECT_NAME))
                {
                    dbFieldNames = new List<string>(translatedFieldNames) { TortenexField.OBJECT_NAME };
                }

                var rawResults = QueryRawDatabase(vaultObjectName, dbFieldNames, whereClause,
                     orderByClause, recordLimit, currentObj, dbExcludeClause, alternateConnection);

                if (rawResults.HasResult)
                {
                    count = rawResults.Values.Count;

                    var jsonObject = new List<Dictionary<String, Object>>();
                    for (var row = 0; row < rawResults.Values.Count; row++)
                    {
                        var recordObject = new Dictionary<String, Object>();
                        for (var colIndex = 0; colIndex < fieldNames.Count(); colIndex++)
                        {
                            Object data = null;
                            var returnName = fieldNames[colIndex];  //the returned key name uses the API name the  caller typed in.  Handy for when we eventually go all the way back to mobie API names, etc.
                            var translatedFieldName = translatedFieldNames[colIndex];
                            global::Metadata.SeltaVo.Metadata.VaultObject.Field currentField = null;
                            try
                            {  // translate to something easy to take in mobile.
                                currentField =
                                    rawResults.RetrievableFields.FirstOrDefault(x => x.Name == translatedFieldName);

                                int resultIndex =
                                    currentField == null ? -1 : rawResults.RetrievableFields.IndexOf(currentField);
                                if (resultIndex >= 0)
                                {
                                    data = rawResults.Values[row][resultIndex];
                                }
                            }
                            catch (Exception e)
                            {
                            }

                            if (data == null)
                            {
                                data = string.Empty;
                            }
                            else if (currentField != null && currentField.Type == FieldType.Date && data is DateTime)
                            {
                                data = ((DateTime)data).ToString(DATE_ONLY_FORMAT);
                            }
                            else if (data is DateTime dtValue)
                            {
                                if (cmdName == ApiJsValues.QUERY_RECORDS) //date values on queryObject call made should be returned in utc format
                                {
                                    data = GetUtcFormattedDate(dtValue) ?? string.Empty;
                                }
                            }

                            if (isCcmTranslatingObject)
                            {
                                if (currentField != null && currentField.Type == FieldType.Picklist)
                                {
                                    data = ccmTranslator.PicklistValueToSalesforce(vaultObjectName, currentField.Name, data?.ToString());
                                }
                                else if (shouldTranslateObjectTypes && translatedFieldName.IsSameAs(TortenexField.API_NAME))
                                {
                                    var objectNameField = rawResults.RetrievableFields.FirstOrDefault(x => x.Name == TortenexField.OBJECT_NAME);
                                    var index = objectNameField == null ? -1 : rawResults.RetrievableFields.IndexOf(objectNameField);
                                    if (index >= 0)
                                    {
                                        var objectName = rawResults.Values[row][index]?.ToString();
                                        data = ccmTranslator.ObjectTypeToSalesforce(objectName, data.ToString());
                                    }
                                }
                            }

                            data = GetFormattedResult(translatedFieldName, vaultObjectName, returnName, data, argValues);
                            recordObject[returnName] = data;
                        }

                        if (!hasFieldName || !string.IsNullOrEmpty(errorMsg))
                        {
                            break;
                        }
                        // format the return json
                        if (recordObject.Keys.Count() > 0)
                        {
                            jsonObject.Add(recordObject);
                        }
                    }
                    var returnDictionary = new Dictionary<string, object>
                        {
                            { SUCCESS_JSON_KEY, true } ,
                            { TortenexObject.RECORD_COUNT, rawResults.Values.Count },
                            { originalObjectName, jsonObject },
                            { COMMAND_KEY, COMMAND_SUCCESS_VALUE}
                        };
                    jsonResult = JsonConvert.SerializeObject(returnDictionary);
                }
                else
                {
                    errorCode = ApiJsError.QUERY_RECORDS_FAILED;
                    errorMsg = GetErrorMsg(errorCode, new string[] { cmdName, request });
                    jsonResult = null;
                }
            }

            // Copy the JSON string to the webView
            RunCallBack(webView, callBack, string.IsNullOrEmpty(jsonResult) ? GetFailJsonResponse(errorMsg, errorCode) : jsonResult);

            return count;
            
        }

        /// <summary>
        /// Gets the supported picklist and record type ids and copies it to a JSON string bundle that is then copied to the given webView.
        /// </summary>
        /// <param name="request">The API request that triggered this command.</param>
        /// <param name="argValues">The command args.</param>
        /// <param name="commandName">The CLM command that triggered this method call (to determine the return values).</param>
        /// <param name="ccmTranslator">The CCM translator.</param>
        /// <param name="webView">The webView.</param>
        public static void GetObjectTypes(String request, Dictionary<string, Object> argValues, string commandName, ICcmTranslator ccmTranslator, WebView2 webView)
        {
            var success = false;
            var objectTypesList = new List<ObjectType>();
            String objectName = null;
            String callBack = null;

            try
            {
                Object oCallback;

                // First check for a callback, or save to return early with a failure.
                if (!argValues.TryGetValue(ApiJsKeys.CALL_BACK, out oCallback))
                {
                    return;
                }
                callBack = oCallback.ToString();

                Object oObjectName;
                if (!argValues.TryGetValue(ApiJsKeys.OBJECT_NAME, out oObjectName) || oObjectName == null)
                {
                    RunCallBack(webView, callBack, GetMissingParameterJSON(commandName, ApiJsKeys.OBJECT_NAME, request));
                    return;
                }
                var originalObjectName = oObjectName.ToString();

                // Convert to the Vault object name, and initialize the return value.
                objectName = ccmTranslator.ObjectToVault(originalObjectName);
                var metadataProvider = MetadataProvider;

                // Make sure the object exists and is currently supported. Else, return a failure
                if (metadataProvider.GetDescribeObjectResult(objectName) == null)
                {
                    RunCallBack(webView, callBack, GetObjectNotAccesibleJSON(commandName, originalObjectName));
                    return;
                }

                // Get the types.
                objectTypesList = metadataProvider
                                    .GetObjectTypes(objectName)
                                    .Where(ot => ot.IsActive).ToList();

                // If we did not encounter an exception, this is a success.
                success = true;
            }
            catch (Exception e)
            {
                success = false;
                objectTypesList = new List<ObjectType>();
                Logger.WriteException(nameof(JavaScriptHelpers), e);
            }

            var retResult = new Dictionary<string, Object>
            {
                { SUCCESS_JSON_KEY, success }
            };
            
            if (objectName.IsSomething())
            {
                // Convert to a simple dictionary format expected by clients. The overhead of the description is intentionally ignored.
                retResult[objectName] =
                    objectTypesList.Select( ot => new ObjectTypeResponse()
                        {
                            Id = ot.Id,
                            Name = ot.ApiName,
                            IsActive = ot.IsActive,
                            Label = ot.Label,
                        });
            }

            // Convert to a JSON text format and copy to the webView
            var retJson = JsonConvert.SerializeObject(retResult);
            RunCallBack(webView, callBack, retJson);
        }

        /// <summary>
        /// Gets and copies the Record Type Id to Labels from the database to a json string, which is then copied to the given webView.
        /// </summary>
        /// <param name="request">The API request that triggered this command.</param>
        /// <param name="argValues">The command args.</param>
        /// <param name="commandName">The CLM command that triggered this method call (to determine the return values).</param>
        /// <param name="ccmTranslator">The CCM translator.</param>
        /// <param name="webView">The webView.</param>
        public static void GetRecordTypeLabels(String request, Dictionary<string, Object> argValues, string commandName, ICcmTranslator ccmTranslator, WebView2 webView)
        {
            try
            {
                Object oCallback;

                // First check for a callback, or save to return early with a failure.
                if (!argValues.TryGetValue(ApiJsKeys.CALL_BACK, out oCallback))
                {
                    return;
                }

                var callBack = oCallback.ToString();

                Object oObjectName;
                if (!argValues.TryGetValue(ApiJsKeys.OBJECT_NAME, out oObjectName) || oObjectName == null)
                {
                    RunCallBack(webView, callBack, GetMissingParameterJSON(commandName, ApiJsKeys.OBJECT_NAME, request));
                    return;
                }

                var originalObjectName = oObjectName.ToString();

                // Convert to the Vault object name, and initialize the return value.
                var objectName = ccmTranslator.ObjectToVault(originalObjectName);
                var metadataProvider = MetadataProvider;

                // Make sure the object exists and is currently supported. Else, return a failure
                if (metadataProvider.GetDescribeObjectResult(objectName) == null)
                {
                    RunCallBack(webView, callBack, GetObjectNotAccesibleJSON(commandName, originalObjectName));
                    return;
                }

                // Get the types.
                var recordTypeMetadata = metadataProvider.GetObjectTypes(objectName).ToDictionarySafe(i => i.Id, i => i);
                
                var recordTypeRes = new StringBuilder();
                recordTypeRes.Append("{\"").Append(SUCCESS_JSON_KEY).Append("\":true,\"command\":\"queryReturn\",\"").Append(originalObjectName).Append("\":{");

                if (recordTypeMetadata != null && recordTypeMetadata.Any())
                {
                    var first = true;
                    // Iterate through to get the id's supported in combination with labels'
                    foreach (var recordType in recordTypeMetadata.Where(x => x.Value.Active))
                    {
                        // Get the label and converted type ID
                        var typeLabel = recordType.Value.Label;
                        var typeId = ccmTranslator.ObjectTypeToSalesforce(objectName, recordType.Value.ApiName);

                        // Ignore in entries with null or empty type ids, or labels.
                        if (!string.IsNullOrEmpty(typeLabel) && !string.IsNullOrEmpty(typeId))
                        {
                            // Add a separating comma unless its the first entry.
                            if (first)
                            {
                                first = false;
                            }
                            else
                            {
                                recordTypeRes.Append(",");
                            }

                            recordTypeRes.Append("\"").Append(typeId).Append("\":\"").Append(typeLabel).Append("\"");
                        }
                    }
                }

                // Need a trailing brace.
                recordTypeRes.Append("}}");

                // Copy the json string to the webView.
                if (recordTypeRes != null)
                {
                    RunCallBack(webView, callBack, recordTypeRes.ToString());
                }
            }
            catch (Exception e)
            {
                Logger.WriteException(commandName, e);
            }
        }

        #region Helpers

        public static string FixWhereClauseId(string str)
        {
            // The DB stores Id as lower case.
            return str.Replace("IdNumber", "id");
        }

        public static string FixWhereClauseBoolean(string str, string objectName)
        {
            var result = str;
            var booleanValues = new[] { Constants.StringBooleanValues.True, Constants.StringBooleanValues.False };

            foreach (var booleanValue in booleanValues)
            {
                var booleanValueRegex = $@"(?<!['""])\b{booleanValue}\b(?!['""])";
                var booleanValueWithQuotes = "'" + booleanValue + "'";
                result = Regex.Replace(result, booleanValueRegex, booleanValueWithQuotes, RegexOptions.IgnoreCase);
            }

            // implicit conversion to string boolean for having boolean metadata type fields compared correctly to  1 and 0
            var booleanFieldValueRegex = new Regex(@"\b(\w+)\s*(=|!=|<>)\s*([01])\b");
            result = booleanFieldValueRegex.Replace(result, match =>
            {
                var fieldName = match.Groups[1].Value;
                var op = match.Groups[2].Value;
                var value = match.Groups[3].Value;

                var fieldDefn = MetadataProvider.GetObjectField(fieldName, objectName, true);
                if (fieldDefn != null && fieldDefn.Type == FieldType.Boolean)
                {
                    string quotedValue = value == "1" ? "'true'" : "'false'";
                    return $"{fieldName} {op} {quotedValue}";
                }
                return match.Value;
            });

            return result;
        }

        public static string FixIdFieldName(string fieldName)
        {
            return "ID".Equals(fieldName) ? "id" : fieldName;
        }

        public static string GetUtcFormattedDate(DateTime dateTime)
        {
            try
            {
                return LocalizationUtils.DatetimeToString(dateTime, CultureInfo.InvariantCulture, true);
            }
            catch (Exception exception)
            {
                return null;
            }
        }

        public static async Task EnableWebview2(WebView2 webview2)
        {
            if (webview2.CoreWebView2 != null)
            {
                webview2.CoreWebView2.Profile.PreferredColorScheme = CoreWebView2PreferredColorScheme.Light;

                // Webview2 does not currently have a window.external.notify equal to prior webview. Force backwards compatibility by adding a new script
                // to execute on document creation, that sets window.external.notify to proxy to window.chrome.webview.postMessage. This is technically a patch
                // until all callbacks and commands are updated, but this should provide reasonable security since we are assigning the notify callback in
                // webview2 as a copy of its own builtin postMessage method that has presumably been evaluated for security issues.
                // This part needs to run in both local and engage.
                await webview2.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync("eval(\"" + WEBVIEW_POSTMESSAGE_FUNCTION_NAME + " = function(request) " +
                                                                                             "{ " + WEBVIEW2_POSTMESSAGE_FUNCTION_NAME + "(request); " +
                                                                                             "};\")");
            }
        }

        public static bool DoesTableExist(string objectName)
        {
            return MetadataDbService.DoesTableExist(objectName);
        }

        public static (bool success,string whereClause) GetTranslatedWhereClause(bool shouldTranslate, ICcmTranslator ccmTranslator, string callback,
            string whereClauseFromQuery, string objectName, string cmdName, WebView2 webView)
        {
            if (whereClauseFromQuery.IsNothing())
            {
                return (true, whereClauseFromQuery);
            }

            var success = true;
            var whereClause = whereClauseFromQuery;
            if (shouldTranslate)
            {    // this translates outbound content
                var where = CcmTranslateWhereClause(ccmTranslator,callback, whereClauseFromQuery, objectName, cmdName, webView);
                success = where.success;
                whereClause = where.whereClause;
            }
            whereClause = GetWhereClause(whereClause);

            return (success, whereClause); 
        }

        public static string GetWhereClause(string whereClauseFromQuery)
        {
            if (whereClauseFromQuery.IsNothing())
            {
                return whereClauseFromQuery;
            }
            // Remove a leading "where" keyword
            var whereClause = whereClauseFromQuery;
            if (whereClause.StartsWith("where", StringComparison.OrdinalIgnoreCase))
            {
                whereClause = whereClause.Substring("where".Length);
            }

            return whereClause;
        }

        private static (bool success, string whereClause) CcmTranslateWhereClause(ICcmTranslator ccmTranslator, string callback,
            string whereClause, string objectName, string cmdName, WebView2 webView)
        {
            // Using the same translator and based on the whereClause and objectname provided to us,
            // do whatever translation is needed.

            if (string.IsNullOrWhiteSpace(whereClause) || string.IsNullOrWhiteSpace(objectName))
            {
                return (true, string.Empty);
            }

            StringBuilder translatedWhereSB = new StringBuilder(); // Resulting translated whereClause string
            StringBuilder currentTokenSB = new StringBuilder();  // Current token built from INPUT characters. Holds information regarding a field or value.

            // Processing state. Used to flag next literal token scanned from INPUT stream as a value related to the preceding field token.
            // this allows us to translate picklist values later in case the processed literal happens to be a picklist type field.
            var lastReservedKeyword = string.Empty;
            var lastField = string.Empty;
            var lastTranslatedField = string.Empty; // Translated field name which forms the tranlsated where clause string  

            bool ProcessToken()
            {
                if (currentTokenSB.Length == 0)
                {
                    return true;
                }

                var currentToken = currentTokenSB.ToString();

                // Process the current token to determine what tyype or role it plays in the supplied expression
                if (IsReservedKeyword(currentToken))
                {
                    // This is reserved keyword that syntax expert needs to establish that this ccm will directly translate into the system.   
                    translatedWhereSB.Append(currentToken);
                    lastReservedKeyword = currentToken;
                }
                else if (IsField(currentToken))
                {
                    // This thing is not enclosed by apostrophes or quotation marks and appears to be a field name of some object sitting in the input stream of tokens
                    lastField = currentToken;
                    var translatedField = ccmTranslator.FieldToVault(objectName, currentToken);
                    translatedWhereSB.Append(translatedField);
                    lastTranslatedField = translatedField;
                }
                else if (IsStringValue(currentToken))
                {
                    // The thing in the input stream is a quoted (or possibly partialy quoted) string which needs to remain so to be eventually passed on to sqlite.
                    // Remove the priming and trailing apostophes or quotes if any
                    var translatedValue = currentToken;

                    // Check if this value represents a value of restricted type.  If so we may need to do some special conversion 
                    if (!string.IsNullOrWhiteSpace(lastTranslatedField))
                    {
                        // Get the field information for the restriced type value.
                        var lastTranslatedFieldInfo = MetadataProvider.GetObjectField(lastTranslatedField, objectName, true);
                        if (lastTranslatedFieldInfo == null)
                        {
                            // Relatively unlikely. Nevertheless, since need to have this info. We have fields taht do not exist via field to vault and touch this code path.
                            if (MetadataProvider.GetDescribeObjectResult(objectName) == null)
                            {
                                RunCallBack(webView, callback, GetFailJsonResponse(GetErrorMsg(ApiJsError.JS_ERR_GET_DATA_FOR_OBJECT_INACCESSIBLE_FIELDS, new string[] { lastField }),ApiJsError.JS_ERR_GET_DATA_FOR_OBJECT_INACCESSIBLE_FIELDS));
                            }
                            else
                            {
                                RunCallBack(webView, callback, GetFailJsonResponse(GetErrorMsg("11", new string[] { cmdName, objectName}), "11"));
                            }
                            return false;
                        }

                        // Check for picklist, if so apply picklist to vault, else check for objecttype field since object types always refers to a reference object
                        var translatedQuotedValue = currentToken;
                        translatedValue = currentToken.Trim('\'', '"');

                        if (lastTranslatedFieldInfo.Type == FieldType.Picklist)
                        {
                            translatedValue = ccmTranslator.PicklistValueToVault(objectName, lastTranslatedField, translatedValue);
                        }
                        else  if (lastTranslatedFieldInfo.Name.IsSameAs(TortenexField.OBJECT_NAME))
                        {
                            translatedValue = ccmTranslator.ObjectToVault(translatedValue);
                        }
                        // put the single quotes back
                        translatedValue = translatedValue != null ? "'" + translatedValue + "'" : translatedQuotedValue;
                    }

                    translatedWhereSB.Append(translatedValue);
                }
                else
                {
                    // Stuff that we are not 100% sure about (since due to the rest of the where clause syntax can span multiple characters), we let continue and pass directly
                    translatedWhereSB.Append(currentToken);
                }

                currentTokenSB.Clear();  // Ready to process a new token

                return true;
            }
            
            // Read each character in the string
            for (int i = 0; i < whereClause.Length; i++)
            {
                var c = whereClause[i];

                if (IsTokenChar(c) || IsPartialStringValue(currentTokenSB.ToString()))
                {
                    // This character is not a reserved character. Contacenate to the current token and do not translate
                    currentTokenSB.Append(c);
                }
                else
                {
                    // We have now read the end of the current token. Process it
                    if (!ProcessToken())
                    {
                        return (false, string.Empty);
                    }

                    // Now this character is either a white space or exists for syntax that is passed through directly such as between a comma or parenthesis
                    translatedWhereSB.Append(c);
                }
            }

            // Since the last token may not be followed by a seperating token on the INPUT stream, we need to process it.
            if (!ProcessToken())
            {
                return (false, string.Empty);
            }

            // We exited read loop. Return the result.
            if (translatedWhereSB.Length > 0)
            {
                return (true, translatedWhereSB.ToString());
            }
            return (true, string.Empty);

            // Text of delegates defined for readability
            bool IsTokenChar(char ch)
            {
                return Char.IsLetterOrDigit(ch) || IsCharQuote(ch) || ch == '_' || ch == '.';
            }

            bool IsReservedKeyword(string str)
            {
                return str.IsSameAs("where") || str.IsSameAs("and") || str.IsSameAs("or") || str.IsSameAs("between") || str.IsSameAs("like") ||
                       str.IsSameAs("in") || str.IsSameAs("contains") || str.IsSameAs("true") || str.IsSameAs("false") || str.IsSameAs("null");
            }

            bool IsField(string token)
            {
                return token.All(ch => char.IsLetterOrDigit(ch) || ch == '_') && token.Any(char.IsLetter);
            }

            bool IsStringValue(string token)
            {
                return token.Length > 2 && IsCharQuote(token.First()) && IsCharQuote(token.Last());
            }

            bool IsPartialStringValue(string token)
            {
                // some developers seem to be calling SQLite functions that use % as a wildcard character like lower % % lower and break the quote count
                // This will only trigger if count > 0 and only if it is the first character of the token.
                return token.Length > 0 && IsCharQuote(token.First()) && token.Where(IsCharQuote).Count() == 1;
            }

            bool IsCharQuote(char ch)
            {
                return ch == '"' || ch == '\'';
            }
        }

        /// <summary>
        /// Gets the api (mobile) object name from either a "given" object name or an API object name.
        /// </summary>
        /// <param name="objName">The object name.</param>
        /// <returns>The api (mobile) object name.</returns>
        private static String GetApiObjectName(String objName)
        {
            if (string.IsNullOrEmpty(objName))
            {
                return objName;
            }

            String objectName;

            switch (objName.ToLower().Trim())
            {
                case "tsf":
                    objectName = TortenexObject.TSF;
                    break;
                case "address":
                    objectName = TortenexObject.ADDRESS;
                    break;
                case "call":
                    objectName = TortenexObject.CALL_OLD;
                    break;
                case "presentation":
                    objectName = TortenexObject.PRESENTATION;
                    break;
                case "keymessage":
                    objectName = TortenexObject.KEYMESSAGE;
                    break;
                case "order":
                    objectName = TortenexObject.ORDER;
                    break;
                case "callobjective":
                    objectName = TortenexObject.CALL_OBJECTIVE;
                    break;
                case "htmlreport":
                    objectName = TortenexObject.HTMLREPORT;
                    break;
                case "accountplan":
                    objectName = TortenexObject.ACCOUNT_PLAN;
                    break;
                case "inventorymonitoring":
                    objectName = TortenexObject.INVENTORY_MONITORING;
                    break;
                case "group1":
                    objectName = TortenexObject.GROUP;
                    break;
                default:
                    objectName = objName;
                    break;
            }

            return objectName;
        }
        
        /// <summary>
        /// Queries the database and return the raw results in the form of a RawResults instance.
        /// </summary>
        /// <param name="objectName">Name of the object.</param>
        /// <param name="fieldNames">The field names.</param>
        /// <param name="whereClause">The where clause.</param>
        /// <param name="orderByClause">The order by clause.</param>
        /// <param name="recordLimit">The record limit.</param>
        /// <param name="currentObj">The current object.</param>
        /// <param name="dbExcludeClause">The database exclude clause.</param>
        /// <param name="alternateConnection">The alternate connection.</param>
        /// <returns></returns>
        private static RawResults QueryRawDatabase(string objectName, List<String> fieldNames, string whereClause,
            string orderByClause, int recordLimit, SObject currentObj, string dbExcludeClause,
            SQLiteConnectionWithLock alternateConnection = null)
        {
            RawResults returnData = new RawResults();

            // Get the result.
            DataService service = new DataService();
            service.ObjectName = objectName;
            service.SelectFields = new HashSet<string>();
            service.OrderByClause = orderByClause;
            
            // Only add non-empty field names to the collection.
            foreach (string fieldName in fieldNames)
            {
                if (!string.IsNullOrEmpty(fieldName))
                {
                    service.SelectFields.Add(GetFieldName(fieldName, objectName));
                }
            }
            var newWhereClause = FixWhereClauseId(FixWhereClauseBoolean(whereClause, objectName));
            service.WhereClause = newWhereClause;
            
            if (alternateConnection != null)
            {
                var origSQConnection = service.SQLConnection;

                service.SQLConnection = alternateConnection;
                RawResults alternateConnectionRawResults = service.GetRawSQLResults();

                if (!alternateConnectionRawResults.Success)
                {
                    returnData.Error = alternateConnectionRawResults.Error;
                    returnData.RetrievableFields = service.RetrievableFields.ToList();
                    return returnData;
                }

                // exclude the object for which the JavaScript API call request was initiated.
                // i.e. where reason <> 'Sales_Visit_vod' or id <> xyz or record_type <> <...>
                var currentObjectWhereClause = newWhereClause;

                if (objectName == currentObj.SObjName)
                {
                    currentObjectWhereClause = "id <> '" + currentObj.id + "' ";
                }
                else
                {
                    // check if the current object is referenced by a field of the object being queried.
                    // This is for queries on child objects which have the parent ref.
                    var referenceFieldName = currentObj.SObjName;
                    var referenceField = MetadataProvider.GetFieldDefn(objectName, referenceFieldName, true);
                    if (referenceField != null)
                    {
                        currentObjectWhereClause = referenceFieldName + " <> '" + currentObj.id + "' ";
                    }
                }

                // If we're ALSO excluding the object the JavaScript API call (created) then we need to include this object as well.
                if (!String.IsNullOrEmpty(newWhereClause))
                {
                    currentObjectWhereClause = currentObjectWhereClause + " AND " + newWhereClause;
                }

                if (!string.IsNullOrEmpty(dbExcludeClause))
                {
                    currentObjectWhereClause = String.IsNullOrEmpty(currentObjectWhereClause) ? dbExcludeClause : currentObjectWhereClause + " AND " + dbExcludeClause;
                }

                service.SQLConnection = origSQConnection;
                service.WhereClause = currentObjectWhereClause;

                RawResults primaryRawResults = service.GetRawSQLResults();

                returnData.Values = alternateConnectionRawResults.HasResult || primaryRawResults.HasResult ? new List<object[]>() : null;
                
                if (alternateConnectionRawResults.HasResult)
                {
                    returnData.Values.AddRange(alternateConnectionRawResults.Values);
                }

                if (primaryRawResults.HasResult)
                {
                    returnData.Values.AddRange(primaryRawResults.Values);
                }
                
                returnData.Error = primaryRawResults.Success ? string.Empty : primaryRawResults.Error;
            }
            else
            {
                RawResults primaryRawResults = service.GetRawSQLResults();

                returnData.Values = primaryRawResults.Success ? primaryRawResults.Values.ToList() : null;
                returnData.Error = primaryRawResults.Success ? string.Empty : primaryRawResults.Error;
            }

            if (recordLimit > 0 && returnData.HasResult && returnData.Values.Count > recordLimit)
            {
                returnData.Values.RemoveRange(recordLimit, returnData.Values.Count - recordLimit);
            }
            returnData.RetrievableFields = service.RetrievableFields.ToList();
            return returnData;
        }

        private class ObjectTypeResponse
        {
            [JsonProperty("id")]
            public string Id { get; set; }
            [JsonProperty("name")]
            public string Name { get; set; }
            [JsonProperty("label")]
            public string Label { get; set; }
            [JsonProperty("isActive")]
            public bool IsActive { get; set; }
        }

        private class PicklistValueResponse
        {
            [JsonProperty("label")]
            public string Label { get; set; }
            [JsonProperty("name")]
            public string Name { get; set; }
            [JsonProperty("isActive")]
            public bool IsActive { get; set; }
        }
        #endregion
    }
}
