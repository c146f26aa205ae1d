/*
 * Answers a record query from a WebView2 page: it reads the page's arguments, translates object
 * and field names through the ICcmTranslator, checks them against the repository's object
 * description, builds an SQL-style SELECT, runs it, and sends the JSON result to a JavaScript
 * callback named by the page. Failures found here are sent to the same callback as an error JSON
 * built by HelperResult, and QueryRecord then returns 0. On success it returns the row count.
 * HelperResult<T> carries either a result or a preformatted error message, and HasError is derived
 * from that message. Instance resolves INitroJavascriptHelpers from the service locator on first
 * use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using CommonServiceLocator;
using Microsoft.UI.Xaml.Controls;
using Tortenex.CrmDesktop.Common.Utilities;
using MelneDor.Common.Applications.Interfaces;
using SeltaVo.Sync.Nitro;

namespace SeltaVo.Utils.JavaScriptHandler
{
    public class NitroJavaScriptHelpers : INitroJavascriptHelpers
    {
        private readonly INitroDbRepository _nitroDbRepository;

        /// <summary>
        /// Lazy&lt;T&gt; with its default mode resolves the container once, on the first read of
        /// Instance, even when several threads read it at the same time.
        /// </summary>
        private static readonly Lazy<INitroJavascriptHelpers> lazy = new Lazy<INitroJavascriptHelpers>(() => ServiceLocator.Current.GetInstance<INitroJavascriptHelpers>());

        public static INitroJavascriptHelpers Instance { get { return lazy.Value; } }

        /// <summary>
        /// Key of the boolean flag at the top of every success response.
        /// </summary>
        private const string SUCCESS_FIELD_NAME = "success";
        public NitroJavaScriptHelpers(INitroDbRepository nitroDbRepository)
        {
            _nitroDbRepository = nitroDbRepository;
        }

         /// <summary>
         /// The steps run in a fixed order: read arguments, validate the object, then the fields,
         /// then the sort, then query. Each later step relies on an earlier one, since field checks
         /// need the object description. A return of 0 also happens when the query succeeds with no
         /// rows, so the count alone does not tell success from failure.
         /// </summary>
         public int QueryRecord(Dictionary<string, object> argValues, ICcmTranslator ccmTranslator, WebView2 webView)
        {
            
            // With no callback name there is no way to answer the page, so the request is dropped
            // without a response.
            if (!argValues.TryGetValue("callBack", out var callBackDic))
            {
                return 0;
            }

            var callBack = callBackDic.ToString();
            #region get arg values pass in java script.
            string objectName;
            if (argValues.TryGetValue("objectName", out var objectNameDic))
            {
                objectName = objectNameDic.ToString();
            }
            else
            {
                objectName = string.Empty;
            }
            var nitroObjectName = ccmTranslator.ObjectToVault(objectName);
            // Passed to the where-clause translation so it knows whether the page's object name
            // differs from the stored name.
            var isObjChanged = objectName != nitroObjectName; 
            // where value. 
            var whereClause = string.Empty;
            if (argValues.TryGetValue("where", out var whereDic))
            {
                var whereClauseResult = JavaScriptHelpers.GetTranslatedWhereClause(isObjChanged, ccmTranslator, callBack, whereDic?.ToString(), nitroObjectName, "queryVDSRecord", webView);
                if (whereClauseResult.success)
                {
                    whereClause = whereClauseResult.whereClause;
                }
                else
                {
                    // The translation has already answered the page with its error.
                    return 0;
                }
            }
            // sort by clause.
            var sortByValue = string.Empty;
            if (argValues.TryGetValue("sort", out var sortDic))
            {
                sortByValue = sortDic.ToString();
            }
            // limit value
            var limit = 0;
            // A non-numeric or non-positive limit ends up as no LIMIT clause at all (see GetLimit
            // and GetNitroData).
            if (argValues.TryGetValue("limit", out var limitDic))
            {
                limit = GetLimit(limitDic.ToString());
            }
            // Materialized once so that field validation and the SELECT use the same list; an
            // empty list means SELECT *.
            var selectFields = GetSelectFields(argValues, objectName, ccmTranslator).ToList();
            #endregion

            #region validation for the parameter values
            // object
            var validateObjectResult = ValidateObject(nitroObjectName);
            if (validateObjectResult.HasError)
            {
                JavaScriptHelpers.RunCallBack(webView, callBack, validateObjectResult.ErrorMessage);
                return 0;
            }
            // fields
            var validateFieldsResult = ValidateFields(validateObjectResult.Result, selectFields);
            if (validateFieldsResult.HasError)
            {
                JavaScriptHelpers.RunCallBack(webView, callBack, validateFieldsResult.ErrorMessage);
                return 0;
            }
            // sort
            var validateAndParseOrderByClauseResult = ValidateAndParseOrderByClause(nitroObjectName, sortByValue, ccmTranslator);
            if (validateAndParseOrderByClauseResult.HasError)
            {
                JavaScriptHelpers.RunCallBack(webView, callBack, validateAndParseOrderByClauseResult.ErrorMessage);
                return 0;
            }
            #endregion

            #region nitro data search
            var nitroDataResult = GetNitroData(nitroObjectName, whereClause, validateAndParseOrderByClauseResult.Result, limit, selectFields);
            if (nitroDataResult.HasError)
            {
                JavaScriptHelpers.RunCallBack(webView, callBack, nitroDataResult.ErrorMessage);
                return 0;
            }
            // The rows are keyed by the name the page sent, not the translated one, so the page
            // finds them under its own name.
            JavaScriptHelpers.RunCallBack(webView, callBack, SerializeToJsonStringResponse(objectName, nitroDataResult.Result));
            return nitroDataResult.Result.Count;
            #endregion
        }

        /// <summary>
        /// Builds and runs the query text. Example: no fields, where "x = 1", order " ORDER BY a
        /// desc", limit 10 gives "SELECT * FROM Obj WHERE x = 1  ORDER BY a COLLATE NOCASE desc
        /// LIMIT 10". The double space comes from the leading space already in the order clause.
        /// </summary>
        private HelperResult<List<Dictionary<string, object>>> GetNitroData(string objectName, string whereClause, string orderByValue, int limit, List<string> fieldNames)
        {
            var sb = new StringBuilder();
            if (fieldNames is { Count: > 0 })
            {
                sb.Append($"SELECT {StringUtils.ToCommaSeperatedNoQuote(fieldNames)} FROM {objectName}");
            }
            else
            {
                sb.Append($"SELECT * FROM {objectName}");
            }
            if (!string.IsNullOrEmpty(whereClause))
            {
                sb.Append($" WHERE {whereClause}");
            }

            if (!string.IsNullOrEmpty(orderByValue))
            {
                sb.Append($" {orderByValue}");
            }

            // With only a where clause the regex finds no direction and the collation is appended
            // at the end, so it binds to the last term of the where clause. With several sort
            // terms only the final direction is matched, so the collation lands on the last sort
            // field.
            if (!string.IsNullOrEmpty(whereClause) || !string.IsNullOrEmpty(orderByValue))
            {
                // A sort direction closes the ORDER BY term, so the collation goes before it.
                var direction = Regex.Match(orderByValue, @"\s+(asc|desc)$", RegexOptions.IgnoreCase);
                sb.Insert(sb.Length - (direction.Success ? direction.Length : 0), " COLLATE NOCASE");
            }

            if (limit > 0)
            {
                sb.Append($" LIMIT {limit}");
            }

            var data = _nitroDbRepository.QueryNitroData(sb.ToString());
            // Only a null from the repository counts as a failure; an empty list is a success with
            // zero rows.
            return data != null ? HelperResult<List<Dictionary<string, object>>>.CreateResult(data) : HelperResult<List<Dictionary<string, object>>>.CreateError((int)NitroErrorCode.RecordSearchError);
        }

        /// <summary>
        /// Produces {"success":true,"record_count":n,"&lt;objectName&gt;":[rows]}. If objectName
        /// equals one of the two fixed keys, the collection initializer's Add throws on the
        /// duplicate key.
        /// </summary>
        private static string SerializeToJsonStringResponse(string objectName, IReadOnlyCollection<Dictionary<string, object>> data)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(
                    new Dictionary<string, object>
                    {
                        {SUCCESS_FIELD_NAME, true},
                        {"record_count", data.Count()},
                        {objectName, data}
                    });
        }

        /// <summary>
        /// A missing description is the only failure here, and the error message is formatted with
        /// the object name.
        /// </summary>
        private HelperResult<DescribeNitroObject> ValidateObject(string objectName)
        {
            var describeNitroObject = _nitroDbRepository.GetDescribeNitroObject(objectName);
            return describeNitroObject != null ? HelperResult<DescribeNitroObject>.CreateResult(describeNitroObject) : HelperResult<DescribeNitroObject>.CreateError((int)NitroErrorCode.InvalidObjectNameForSearch, new [] { objectName });
        }

        /// <summary>
        /// Collects every unknown field before failing, so the error lists all of them at once. An
        /// empty field list passes.
        /// </summary>
        private HelperResult ValidateFields(DescribeNitroObject describeNitroObject, IEnumerable<string> fieldNames)
        {
            var invalidFieldNames = fieldNames.Where(fieldName => !_nitroDbRepository.DoesNitroFieldExist(describeNitroObject, fieldName))
                .ToList();
            return invalidFieldNames.Count > 0 ?
                HelperResult.CreateError((int)NitroErrorCode.InvalidFieldsSelectForSearch, invalidFieldNames.ToArray()) :
                HelperResult.CreateSuccess();
        }

        /// <summary>
        /// Accepts two forms. A bracketed list of quoted entries, such as ["Name desc","Age"],
        /// becomes " ORDER BY N desc, A", where N and A are the translated names. A bare string,
        /// such as "Name desc" or "Name,desc", uses only its first two parts. The direction keeps
        /// the caller's spelling, so "DESC" stays uppercase.
        /// </summary>
        private HelperResult<string> ValidateAndParseOrderByClause(string objectName, string sortVal, ICcmTranslator ccmTranslator)
        {
            var orderByClauseParsed = string.Empty;
            if (string.IsNullOrEmpty(sortVal))
            {
                return HelperResult<string>.CreateResult(orderByClauseParsed);
            }

            sortVal = sortVal.Trim();
            // Looked up by the translated name; QueryRecord has already confirmed this object
            // exists.
            var describeNitroObject = _nitroDbRepository.GetDescribeNitroObject(objectName);
            if (sortVal.StartsWith("[") && sortVal.EndsWith("]"))
            {
                var sortValWithNoBracket = sortVal.Substring(1, sortVal.Length - 2);
                // The lazy quantifier makes each quoted entry a separate match instead of one
                // match spanning from the first quote to the last.
                var regex = new Regex("\".*?\"");
                var matches = regex.Matches(sortValWithNoBracket);
                var allSortParsed = new StringBuilder();
                for (var matchIndex = 0; matchIndex < matches.Count; matchIndex++)
                {
                    var sortField = matches[matchIndex].Value.Replace("\"", "").Trim();
                    if (!string.IsNullOrEmpty(sortField))
                    {
                        // Splitting on both comma and space lets "Name desc" and "Name,desc" parse
                        // the same way; parts after the second are ignored.
                        var sortFieldParts = sortField.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        if (sortFieldParts.Length != 0)
                        {
                            if (string.IsNullOrEmpty(sortFieldParts[0]))
                            {
                                continue;
                            }

                            var fieldParsed = ccmTranslator.FieldToVault(objectName, sortFieldParts[0].Trim());
                            if (!_nitroDbRepository.DoesNitroFieldExist(describeNitroObject, fieldParsed))
                            {
                                return HelperResult<string>.CreateError((int)NitroErrorCode.InvalidFieldsOrderForSearch, new [] { sortFieldParts[0] });
                            }

                            // Only the direction word is checked, case-insensitively; a missing
                            // direction leaves the database default.
                            if (sortFieldParts.Length > 1 && sortFieldParts[1].ToLower().Trim() != "desc" &&
                                sortFieldParts[1].ToLower().Trim() != "asc")
                            {
                                return HelperResult<string>.CreateError((int)NitroErrorCode.InvalidOrderTypeInOrderByForSearch, new [] { sortFieldParts[1] });
                            }

                            // Only the checked field and direction go into the ORDER BY, as for an unbracketed sort.
                            sortField = sortFieldParts.Length > 1 ? fieldParsed + " " + sortFieldParts[1] : fieldParsed;
                        }
                        // Joins entries with ", " so the final clause lists every sort key in the
                        // order the page gave.
                        if (allSortParsed.Length > 0)
                        {
                            allSortParsed.Append(", ");
                        }
                        allSortParsed.Append(sortField.Replace(',', ' '));
                    }
                }

                // A bracketed list with no quoted entries yields no ORDER BY rather than an error.
                if (allSortParsed.Length > 0)
                {
                    orderByClauseParsed += " ORDER BY " + allSortParsed;
                }
            }
            else if (!string.IsNullOrEmpty(sortVal))
            {
                var sortValParts = sortVal.Trim().Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (sortValParts.Length != 0)
                {
                    var fieldParsed = ccmTranslator.FieldToVault(objectName, sortValParts[0].Trim());
                    if (!_nitroDbRepository.DoesNitroFieldExist(describeNitroObject, fieldParsed))
                    {
                        return HelperResult<string>.CreateError((int)NitroErrorCode.InvalidFieldsOrderForSearch, new [] { sortValParts[0] });
                    }

                    if (sortValParts.Length > 1 && sortValParts[1].ToLower().Trim() != "desc" &&
                        sortValParts[1].ToLower().Trim() != "asc")
                    {
                        return HelperResult<string>.CreateError((int)NitroErrorCode.InvalidOrderTypeInOrderByForSearch, new [] { sortValParts[1] });
                    }

                    orderByClauseParsed += sortValParts.Length > 1
                        ? " ORDER BY " + fieldParsed + " " + sortValParts[1]
                        : " ORDER BY " + fieldParsed;
                }
            }

            return HelperResult<string>.CreateResult(orderByClauseParsed);
        }

        /// <summary>
        /// A single "fieldname" argument takes precedence, and "fields" is read only when it is
        /// absent. Entries in "fields" are comma-separated, trimmed and translated, and empty
        /// entries are skipped.
        /// </summary>
        private static IEnumerable<string> GetSelectFields(IReadOnlyDictionary<string, object> argValues, string objectName, ICcmTranslator ccmTranslator)
        {
            var resultFields = new List<string>();
            if (argValues.TryGetValue("fieldname", out var fieldNameDic))
            {
                resultFields.Add(ccmTranslator.FieldToVault(objectName, fieldNameDic.ToString()));
            }
            else if (argValues.TryGetValue("fields", out var fieldsDic))
            {
                var fields = fieldsDic.ToString().Split(',');
                resultFields.AddRange(from fld in fields where !string.IsNullOrEmpty(fld) select ccmTranslator.FieldToVault(objectName, fld.Trim()));
            }
            return resultFields;
        }

        /// <summary>
        /// Unparsable text leaves 0 because TryParse writes 0 on failure. For example, "abc" gives
        /// 0, while "-5" gives -5, which GetNitroData ignores because it adds LIMIT only above
        /// zero.
        /// </summary>
        private static int GetLimit(string limitString)
        {
            var limit = 0;
            if (!string.IsNullOrEmpty(limitString))
            {
                int.TryParse(limitString, out limit);
            }
            return limit;
        }

        /// <summary>
        /// Success-or-failure result with no payload. A success sets Result to true through the
        /// base constructor. CreateError hides the base method with new so callers get this
        /// non-generic type back.
        /// </summary>
        public class HelperResult : HelperResult<bool>
        {
            public static HelperResult CreateSuccess()
            {
                return new HelperResult();
            }

            public new static HelperResult CreateError(int errorCode, string[] errorArgs = null, string errorMessage = null)
            {
                return new HelperResult(errorCode, errorArgs, errorMessage);
            }

            private HelperResult() : base(true) { }

            private HelperResult(int errorCode, string[] errorArgs, string errorMessage) : base(errorCode, errorArgs, errorMessage) { }
        }
        /// <summary>
        /// Either Result or the error fields are set, never both, and which one depends on the
        /// factory used.
        /// </summary>
        public class HelperResult<T>
        {
            public static HelperResult<T> CreateResult(T result)
            {
                return new HelperResult<T>(result);
            }

            public static HelperResult<T> CreateError(int errorCode, string[] errorArgs = null, string errorMessage = null)
            {
                return new HelperResult<T>(errorCode, errorArgs, errorMessage);
            }

            protected HelperResult(T result)
            {
                Result = result;
            }

            /// <summary>
            /// An explicit message is used as-is. Otherwise the code is padded to four digits for
            /// the message lookup (12 becomes "0012"), while the JSON carries the plain "12".
            /// Missing args default to a single empty string so the message template always has an
            /// argument.
            /// </summary>
            protected HelperResult(int errorCode, string[] errorArgs, string errorMessage)
            {
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    ErrorMessage = errorMessage;
                }
                else
                {
                    errorArgs ??= new[] { string.Empty };
                    ErrorMessage = JavaScriptHelpers.GetFailJsonResponse(JavaScriptHelpers.GetErrorMsg(errorCode.ToString("D4"), errorArgs), errorCode.ToString(), null);
                }

                ErrorCode = errorCode;
            }

            /// <summary>
            /// Successes never set ErrorMessage, so HasError depends only on whether an error
            /// message was built.
            /// </summary>
            public bool HasError => !string.IsNullOrEmpty(ErrorMessage);

            public string ErrorMessage { get; }

            public int ErrorCode { get; }

            public T Result { get; }
        }
    }
}
