/*
 * Answers a web view's query for Account_Sales_Summary_Insights rows from the local analytics
 * database and sends the result back as JSON through a callback. QueryRecord validates the sort,
 * where clause, selected fields and required objects. It then parses the where clause into a
 * WhereClauseData and finds active data map templates matching its scale and data type, along with
 * their moved-to-production analytics files. It reads the rows of each file's st_ tables into
 * SalesData and expands each row's bucket columns into one dated entry per bucket inside the date
 * range. Entries are filtered by the special fields, sorted by _sortData, limited and serialized.
 * Failures are recorded through setError and reported with runErrorCallBack; _sortData and
 * _validAccts are instance state filled during a call and read by later steps.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml.Controls;
using Newtonsoft.Json;
using SeltaVo.Database;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using Tortenex.CrmDesktop.Common.Utilities;

namespace SeltaVo.Utils.JavaScriptHandler
{
    /// <summary>
    /// Uses setError, isError, runErrorCallBack, RunCallBack, getFieldDefn and related members
    /// inherited from MyInsightsJavaScriptHelpers. Every parseSort call appends to _sortData and no
    /// method in this class clears it, so an instance keeps sort entries and cached accounts across
    /// calls.
    /// </summary>
    public class AnalyticsJavaScriptHelpers : MyInsightsJavaScriptHelpers
    {
        /// <summary>
        /// List of required select fields to be returned in response.
        /// </summary>
        private readonly List<string> _defaultSelectFields = new List<string>() { "account_id__v", "Market_Id_vod__c", "market__v", "Product_Group_Id_vod__c", "product_group__v", "sales_date__v", "Sales_Data_vod__c"};
        /// <summary>
        /// A where-clause condition on one of these names goes into SpecialFields instead of
        /// CustomFields. It is then checked in memory against the built entries rather than sent to
        /// SQL, and doesFieldExist reports these names as existing for any object.
        /// </summary>
        private readonly List<string> _selectableSpecialFields = new List<string>() { "account_id__v", "sales_date__v", "Sales_Data_vod__c", "Market_Id_vod__c", "Product_Group_Id_vod__c"};
        /// <summary>
        /// isValidObjects checks these in list order and reports only the first missing one, with
        /// error 1011.
        /// </summary>
        private readonly List<string> _requiredObjects = new List<string>() { "sales_transaction__v", "analytics_files__v", "data_map_template__v", "analytics_markets__v", "analytics_product_group__v"};
        /// <summary>
        /// The only two scale values processWhereClause accepts, once quotes are stripped, compared
        /// case-insensitively; getB1Date and getBucketDate treat every scale other than this one as
        /// monthly.
        /// </summary>
        public const string SCALE_WEEK = "Week_vod";
        public const string SCALE_MONTH = "Month_vod";
        private const string RECORD_COUNT_FIELDNAME = "record_count";
        private const string SORT_DESCENDING = "desc";
        private const string SORT_ASCENDING = "asc";
        private const string B1_FIELDNAME = "b1__v";
        /// <summary>
        /// Bucket number 3 gives the column name "b3__v"; with a second column set, numbers run
        /// past the bucket count, so bucket 13 reads "b13__v".
        /// </summary>
        private const string BUCKET_FIELDNAME_FORMAT = "b{0}__v";
        private const string WEEK_SCALE_DATE_FORMAT = "yyyy-MM-dd";
        /// <summary>
        /// Second format accepted for startDate and endDate besides DATE_RETURN_FORMAT; a value in
        /// this form parses to the first day of that month.
        /// </summary>
        private const string MONTH_SCALE_DATE_FORMAT = "yyyy-MM";

        /// <summary>
        /// Format to return dates
        /// </summary>
        private const string DATE_RETURN_FORMAT = "yyyy-MM-dd";
        private const string SCALE_FIELDNAME = "scale";
        private const string DATATYPE_FIELDNAME = "dataType";
        private const string STARTDATE_FIELDNAME = "startDate";
        private const string ENDDATE_FIELDNAME = "endDate";
        /// <summary>
        /// Column of each st_ row holding the key that is matched against the account__v id__v or
        /// id2__v values, both when filtering by account and when resolving account_id__v in the
        /// response.
        /// </summary>
        private const string ANALYTICS_TABLE_ID_FIELDNAME = "id__v";
        private const string ANALYTICS_FILE_STATUS_MOVED_TO_PRODUCTION = "Moved_To_Production_vod";
        /// <summary>
        /// Table name for a data map template that is not split by market; getSalesData reads it
        /// when it exists, and also reads the single-market table built from the file's market when
        /// that one exists.
        /// </summary>
        private const string MULTI_MARKET_TABLE_FORMAT = "st_{0}_";
        private const string SINGLE_MARKET_TABLE_FORMAT = "st_{0}_{1}";

        /// <summary>
        /// List of sorting information to use when building response.
        /// </summary>
        protected List<SortClauseData> _sortData = new List<SortClauseData>();

        /// <summary>
        /// Computed once, the first time a where clause with account_id__v is built, then reused
        /// for later files. verifyPDRPOptOut narrows it to accounts that are not opted out.
        /// </summary>
        protected IEnumerable<MAccount> _validAccts;

        /// <summary>
        /// Does nothing when the request has no callBack key. All other keys are optional at this
        /// point, but the where clause must be present and carry scale and dataType for the query
        /// to succeed.
        /// </summary>
        public void QueryRecord(Dictionary<string, object> values, string cmdName, WebView2 webview)
        {
            if (values.ContainsKey("callBack"))
            {
                string callBack = values["callBack"].ToString();
                // Mapped through GetRealSobjectName; empty when the request has no objectName,
                // which then only matters for the queryobject check below.
                string objectName = values.ContainsKey("objectName") ? GetRealSobjectName(values["objectName"].ToString()) : String.Empty;
                string whereClause = values.ContainsKey("where") ? JavaScriptHelpers.GetWhereClause(values["where"].ToString()) : String.Empty;
                IEnumerable<string> fields = GetSelectFields(values);
                // Absent or non-numeric limits become 0, and buildResponse applies a limit only
                // when it is above 0.
                int limit = values.ContainsKey("limit") ? getLimit(values["limit"].ToString()) : 0;

                // The || chain stops at the first failure, so only that check's error is reported.
                // parseSort runs first and has already appended any valid sort entries when a
                // later check fails.
                if (!parseSort(values.ContainsKey("sort") ? values["sort"].ToString() : String.Empty) || 
                    !isValidWhereClause(whereClause) ||
                    !isValidSelectFields(fields) ||
                    !isValidObjects())
                {
                    runErrorCallBack(webview, callBack);
                    return;
                }

                // Only the queryobject command checks the object name; its failure goes out
                // through RunCallBack with error 1010 and the object name as the message argument.
                if (cmdName == "queryobject" && !IsValidQueryRecordsObject(objectName))
                {
                    RunCallBack(webview, callBack, GetFailJsonResponse(GetErrorMsg("1010",
                        new string[] { objectName }), "1010"));
                    return;
                }

                if (!String.IsNullOrEmpty(whereClause))
                {
                    WhereClauseData clauseData = processWhereClause(whereClause);

                    // Rejects a clause missing scale or dataType, one that repeats a date, scale
                    // or dataType condition, or one holding an invalid value, each with its own
                    // error code.
                    if (!isValidWhereClauseData(clauseData))
                    {
                        runErrorCallBack(webview, callBack);
                        return;
                    }

                    // Returns an empty list both when no template matches and when the lookup
                    // throws, and both cases end in error 1070 below.
                    IEnumerable<string> dataMapTemplateIds = getDataMapTemplateIds(clauseData);

                    // It is ok for dataMapTemplateIds to be empty, but we should always set the error if there was any.
                    if (dataMapTemplateIds != null && dataMapTemplateIds.Count() > 0)
                    {
                        IEnumerable<SObject> analyticsFiles = getAnalyticsFiles(dataMapTemplateIds);

                        // getSalesData sets an error itself when no row is read or a query fails.
                        IEnumerable<SalesData> salesData = getSalesData(analyticsFiles, clauseData);

                        // A non-empty row list goes to buildResponse; a null response means no
                        // entry survived filtering and bucket expansion, or building threw, and
                        // both become error 1070.
                        if (salesData != null && salesData.Count() > 0)
                        {
                            string response = buildResponse(salesData, fields, limit, clauseData);
                            if (!String.IsNullOrEmpty(response))
                            {
                                RunCallBack(webview, callBack, response);
                            }
                            else
                            {
                                setError(1070);
                                runErrorCallBack(webview, callBack);
                            }
                            return;
                        }
                        else if (isError())
                        {
                            // When no rows came back and isError reports nothing, the method ends
                            // without calling back.
                            runErrorCallBack(webview, callBack);
                            return;
                        }

                    }
                    else
                    {
                        // No matching active template for the requested scale and data type.
                        setError(1070);
                        runErrorCallBack(webview, callBack);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// List of supported fields for analytics
        /// </summary>
        public class WhereClauseData
        {
            /// <summary>
            /// Joined unescaped into regex alternations and matched case-insensitively. For
            /// "&lt;=", the regex first tries "&lt;", the lookahead then fails on "=", and it
            /// backtracks to "&lt;=".
            /// </summary>
            public static readonly List<string> SupportedOperators = new List<string>() { "=", "like", ">", "<", "<=", ">=", "<>", "between", "in" };
            /// <summary>
            /// The value must begin with one of these characters right after the operator and
            /// optional spaces. In "x &gt; 5" the operator has no match, so that condition is
            /// dropped without an error.
            /// </summary>
            public static readonly List<string> ValidCharsAfterPredicate = new List<string>() { @"'", @"""", @"{", @"(" };

            /// <summary>
            /// Item1 holds the trimmed value text, quotes included, and Item2 the trimmed operator.
            /// The custom dictionary compares keys case-sensitively, while the special one ignores
            /// case.
            /// </summary>
            private Dictionary<string, Tuple<object, string>> _customFields;
            private Dictionary<string, Tuple<object, string>> _standardFields;
            /// <summary>
            /// Set when scale, dataType, startDate or endDate appears a second time; the first
            /// value is kept.
            /// </summary>
            public Boolean HasDuplicatedFields; // startDate, endDate, dataType, scale
            /// <summary>
            /// Set for a scale other than the two known values or not compared with "=", a dataType
            /// not wrapped in one pair of matching quotes, or a date that fits neither accepted
            /// format.
            /// </summary>
            public Boolean ContainsInvalidValues;
            /// <summary>
            /// Scale and DataType keep their quotes as written; bucket code strips them with Trim,
            /// while getDataMapTemplateIds pastes them as they are.
            /// </summary>
            public String Scale;
            public String DataType;
            /// <summary>
            /// StartDate and EndDate hold the parsed dates; the operator written with them is not
            /// kept, so each acts as a range bound whatever operator was used.
            /// </summary>
            public DateTime? StartDate;
            public DateTime? EndDate;

            /// <summary>
            /// Custom fields filter to add to the where clause of sales data
            /// </summary>
            public Dictionary<string, Tuple<object, string>> CustomFields
            {
                // Created on first access, so callers can read or add without a null check.
                get
                {
                    if (_customFields == null)
                    {
                        _customFields = new Dictionary<string, Tuple<object, string>>();
                    }
                    return _customFields;
                }
            }

            /// <summary>
            /// Standard fields filter to apply to results (not to the where clause of sales data)
            /// </summary>
            public Dictionary<string, Tuple<object, string>> SpecialFields
            {
                get
                {
                    if (_standardFields == null)
                    {
                        // The case-insensitive comparer lets ContainsKey("account_id__v") find the
                        // key however the caller capitalized it.
                        _standardFields = new Dictionary<string, Tuple<object, string>>(StringComparer.CurrentCultureIgnoreCase);
                    }
                    return _standardFields;
                }
            }

            /// <summary>
            /// Trim removes every leading and trailing quote of either kind, so "'A9'" gives "A9".
            /// Values that are not strings come back unchanged.
            /// </summary>
            public static object GetSpecialFieldValue(Tuple<object, string> specialField)
            {
                if (specialField.Item1 is string)
                {
                    return (specialField.Item1 as string).Trim('\'', '"');
                }
                return specialField.Item1;
            }
        }

        /// <summary>
        /// List of supported sort fields.
        /// </summary>
        public class SortClauseData
        {
            /// <summary>
            /// Member names are lowercase so they line up with the "asc" and "desc" tokens
            /// parseSort accepts.
            /// </summary>
            public enum SortDirectionOptions
            {
                asc,
                desc
            }

            public string FieldName;
            public SortDirectionOptions SortDirection;
        }

        /// <summary>
        /// This class contains the sales data.
        /// </summary>
        public class SalesData
        {
            /// <summary>
            /// DataDate, Scale, NumBuckets and SecondColumn are copied from the analytics file onto
            /// every row read from its tables; NumBuckets stays -1 when the file's bucket count
            /// could not be read.
            /// </summary>
            public DateTime? DataDate;
            public string Scale;
            public int NumBuckets;
            public string SecondColumn;

            /// <summary>
            /// Holds one st_ row keyed by column name. The case-insensitive comparer lets lookups
            /// such as "b1__v" or "market__v" work whatever case the table uses.
            /// </summary>
            Dictionary<string, object> _data;
            public Dictionary<string, object> Data
            {
                get
                {
                    if (_data == null)
                    {
                        _data = new Dictionary<string, object>(StringComparer.CurrentCultureIgnoreCase);
                    }
                    return _data;
                }
            }
        }
        /// <summary>
        /// Only the Account_Sales_Summary_Insights name, compared case-insensitively, has a label;
        /// any other name returns an empty string.
        /// </summary>
        public static string GetObjectLabel(string objName, bool plural)
        {
            if (StringUtils.IsStringsEqualCaseInsensitive("Account_Sales_Summary_Insights", objName))
            {
                return MessageManager.getMessageCatalogWithDefault("ACCOUNT_SALES_SUMMARY_INSIGHTS", MessageCatalogConstants.MSG_CAT_SALESDATA, "Account Sales Summary");
            }
            return String.Empty;
        }

        /// <summary>
        /// Returns null for an empty name or when the metadata lacks the backing field. The
        /// response and where-clause pseudo fields map either to a field of another object or to a
        /// message catalog entry with an English default.
        /// </summary>
        public string GetFieldLabel(string fieldName)
        {
            if (String.IsNullOrEmpty(fieldName))
            {
                return null;
            }

            // account_id__v, Market_Id_vod__c and Product_Group_Id_vod__c take the label of the id
            // field of account__v, analytics_markets__v and analytics_product_group__v
            // respectively.
            if (StringUtils.IsStringsEqualCaseInsensitive(fieldName, "account_id__v"))
            {
                Field idField = getFieldDefn("account__v", RESPONSE_DATA_ID_ARG_NAME);
                if (idField == null)
                {
                    return null;
                }
                return idField.Label;
            }
            
            if (StringUtils.IsStringsEqualCaseInsensitive(fieldName, "market__v"))
            {
                Field mktField = getFieldDefn("sales_transaction__v", "market__v");
                if (mktField == null)
                {
                    return null;
                }
                return mktField.Label;
            }

            if (StringUtils.IsStringsEqualCaseInsensitive(fieldName, "Market_Id_vod__c"))
            {
                Field mktIdField = getFieldDefn("analytics_markets__v", RESPONSE_DATA_ID_ARG_NAME);
                if (mktIdField == null)
                {
                    return null;
                }
                return mktIdField.Label;
            }

            if (StringUtils.IsStringsEqualCaseInsensitive(fieldName, "product_group__v"))
            {
                Field prdGrpField = getFieldDefn("sales_transaction__v", "product_group__v");
                if (prdGrpField == null)
                {
                    return null;
                }
                return prdGrpField.Label;
            }

            if (StringUtils.IsStringsEqualCaseInsensitive(fieldName, "Product_Group_Id_vod__c"))
            {
                Field prdIdField = getFieldDefn("analytics_product_group__v", RESPONSE_DATA_ID_ARG_NAME);
                if (prdIdField == null)
                {
                    return null;
                }
                return prdIdField.Label;
            }

            // Sales_Data_vod__c and sales_date__v exist only in the built response, so their
            // labels come from the message catalog rather than metadata.
            if (StringUtils.IsStringsEqualCaseInsensitive(fieldName, "Sales_Data_vod__c"))
            {
                return MessageManager.getMessageCatalogWithDefault("SALES_DATA", MessageCatalogConstants.MSG_CAT_SALESDATA, "Sales Data");
            }

            if (StringUtils.IsStringsEqualCaseInsensitive(fieldName, "sales_date__v"))
            {
                return MessageManager.getMessageCatalogWithDefault("SALES_DATE", MessageCatalogConstants.MSG_CAT_SALESDATA, "Sales Date");
            }

            // The where-only pseudo fields startDate, endDate, dataType and scale get catalog
            // labels as well.
            if (StringUtils.IsStringsEqualCaseInsensitive(fieldName, STARTDATE_FIELDNAME))
            {
                return MessageManager.getMessageCatalogWithDefault("START_DATE", MessageCatalogConstants.MSG_CAT_SALESDATA, "Start Date");
            }

            if (StringUtils.IsStringsEqualCaseInsensitive(fieldName, ENDDATE_FIELDNAME))
            {
                return MessageManager.getMessageCatalogWithDefault("END_DATE", MessageCatalogConstants.MSG_CAT_SALESDATA, "End Date");
            }

            if (StringUtils.IsStringsEqualCaseInsensitive(fieldName, DATATYPE_FIELDNAME))
            {
                return MessageManager.getMessageCatalogWithDefault("DATA_TYPE", MessageCatalogConstants.MSG_CAT_SALESDATA, "Data Type");
            }

            if (StringUtils.IsStringsEqualCaseInsensitive(fieldName, SCALE_FIELDNAME))
            {
                return MessageManager.getMessageCatalogWithDefault("SCALE", MessageCatalogConstants.MSG_CAT_SALESDATA, "Scale");
            }


            // Any other name is treated as a sales_transaction__v field.
            Field fld = getFieldDefn("sales_transaction__v", fieldName);
            if (fld == null)
            {
                return null;
            }
            return fld.Label;
        }

        /// <summary>
        /// Returns null for an empty clause. It splits the clause at each "and &lt;word&gt;
        /// &lt;operator&gt;" boundary, then splits each piece into field, operator and value.
        /// Scale, dataType and the dates go into typed members; the rest go into SpecialFields or
        /// CustomFields.
        /// </summary>
        protected WhereClauseData processWhereClause(string whereClause)
        {
            if (String.IsNullOrEmpty(whereClause))
                return null;

            WhereClauseData clauseData = new WhereClauseData();
            // First, get all the pieces from the where clause.
            List<string> whereClausePieces = new List<string>();
            // The match marks where the next condition starts. For "scale = 'Week_vod' AND
            // dataType = 'X'" it matches at " AND dataType =", giving pieces "scale = 'Week_vod'"
            // and, after getWhereClausePiece strips the leading and, "dataType = 'X'".
            Regex regEx = new Regex(String.Format(@"\s*[aA][nN][dD]\s*\w*\s*({0})", String.Join("|", WhereClauseData.SupportedOperators)), RegexOptions.IgnoreCase);
            MatchCollection matches = regEx.Matches(whereClause);
            int startIndex = 0;
            foreach (Match m in matches)
            {
                // The match text itself is not consumed; the next piece starts at the match index
                // and getWhereClausePiece removes its leading "and".
                string txt = getWhereClausePiece(whereClause, startIndex, m.Index);
                if (!String.IsNullOrEmpty(txt))
                {
                    whereClausePieces.Add(txt);
                }

                // Update startIndex
                startIndex = m.Index;
            }

            // Takes the text after the last boundary, or the whole clause when there was no
            // boundary.
            if (startIndex < whereClause.Length)
            {
                string txt = getWhereClausePiece(whereClause, startIndex, whereClause.Length);
                if (!String.IsNullOrEmpty(txt))
                {
                    whereClausePieces.Add(txt);
                }
            }

            // Now process each piece and build where clause data.
            Regex predicateRegEx = new Regex(String.Format(@"(\s*({0})\s*){1}",
                String.Join("|", WhereClauseData.SupportedOperators),
                String.Format(@"(?=[{0}])", String.Join(String.Empty, WhereClauseData.ValidCharsAfterPredicate))), 
                RegexOptions.IgnoreCase);

            // The predicate regex matches an operator with surrounding spaces only when a quote,
            // brace or parenthesis follows. Its index splits the piece, so "startDate >= '…'"
            // yields field "startDate", operator " >= " and a value starting at the quote.
            foreach (string part in whereClausePieces)
            {
                MatchCollection predicateMatches = predicateRegEx.Matches(part);
                // A piece with no operator match, more than one match, or an operator at its very
                // start is dropped without an error.
                if (predicateMatches.Count == 1 && predicateMatches[0].Index > 0 && predicateMatches[0].Length > 0)
                {
                    string fieldPredicate = part.Substring(predicateMatches[0].Index, predicateMatches[0].Length);
                    string fld = part.Substring(0, predicateMatches[0].Index);
                    string value = part.Substring(predicateMatches[0].Index + predicateMatches[0].Length);

                    if (!String.IsNullOrEmpty(fieldPredicate) && 
                        !String.IsNullOrEmpty(fld) && 
                        !String.IsNullOrEmpty(value))
                    {
                        if (StringUtils.IsStringsEqualCaseInsensitive(SCALE_FIELDNAME, fld))
                        {
                            if (String.IsNullOrEmpty(clauseData.Scale))
                            {
                                // The scale is valid only as Week_vod or Month_vod, quotes
                                // stripped and compared case-insensitively, with "=" as its
                                // operator; otherwise the value is kept and flagged invalid.
                                clauseData.Scale = value.Trim();
                                if (!(isWeekScale(clauseData.Scale.Trim('\'', '"')) ||
                                    isMonthScale(clauseData.Scale.Trim('\'', '"'))) ||
                                    !"=".Equals(fieldPredicate.Trim()))
                                {
                                    clauseData.ContainsInvalidValues = true;
                                }
                            }
                            else
                            {
                                clauseData.HasDuplicatedFields = true; // Scale field cannot have more than 1 entry.
                            }
                        }
                        else if (StringUtils.IsStringsEqualCaseInsensitive(DATATYPE_FIELDNAME, fld))
                        {
                            if (String.IsNullOrEmpty(clauseData.DataType))
                            {
                                clauseData.DataType = value.Trim();
                                // Requires one quoted text with matching quotes and no quote
                                // inside: "'X'" passes, while "X" or "'X\"" is flagged invalid.
                                // The operator is not checked here.
                                if (!Regex.IsMatch(clauseData.DataType, @"^(['""])[^'""]*\1$"))
                                {
                                    clauseData.ContainsInvalidValues = true;
                                }
                            }
                            else
                            {
                                clauseData.HasDuplicatedFields = true; // DataType field cannot have more than 1 entry.
                            }
                        }
                        else if (StringUtils.IsStringsEqualCaseInsensitive(STARTDATE_FIELDNAME, fld))
                        {
                            if (clauseData.StartDate.HasValue)
                            {
                                clauseData.HasDuplicatedFields = true;
                            }
                            else
                            {
                                DateTime temp = new DateTime();
                                // Quotes and spaces are stripped first. "yyyy-MM-dd" is tried
                                // before "yyyy-MM", so a full date keeps its day and a month-only
                                // value gives the 1st.
                                if (DateTime.TryParseExact(value.Trim(new char[] { '\'', '"' }).Trim(), DATE_RETURN_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out temp) ||
                                   DateTime.TryParseExact(value.Trim(new char[] { '\'', '"' }).Trim(), MONTH_SCALE_DATE_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out temp))
                                {
                                    clauseData.StartDate = temp;
                                }
                                else
                                {
                                    clauseData.ContainsInvalidValues = true;
                                }
                            }
                        }
                        else if (StringUtils.IsStringsEqualCaseInsensitive(ENDDATE_FIELDNAME, fld))
                        {
                            if (clauseData.EndDate.HasValue)
                            {
                                clauseData.HasDuplicatedFields = true;
                            }
                            else
                            {
                                DateTime temp = new DateTime();
                                if (DateTime.TryParseExact(value.Trim(new char[] { '\'', '"' }).Trim(), DATE_RETURN_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out temp) ||
                                   DateTime.TryParseExact(value.Trim(new char[] { '\'', '"' }).Trim(), MONTH_SCALE_DATE_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out temp))
                                {
                                    clauseData.EndDate = temp;
                                }
                                else
                                {
                                    clauseData.ContainsInvalidValues = true;
                                }
                            }
                        }
                        else if (_selectableSpecialFields.Any(x => StringUtils.IsStringsEqualCaseInsensitive(x, fld)))
                        {
                            // Dictionary.Add throws ArgumentException on a second condition for
                            // the same field. Nothing in this class catches it, so the exception
                            // leaves QueryRecord.
                            clauseData.SpecialFields.Add(fld.Trim(), new Tuple<object, string>(value.Trim(), fieldPredicate.Trim()));
                        }
                        else
                        {
                            // Any other field becomes a SQL condition in
                            // buildSalesDataWhereClause, which checks first that it exists on
                            // sales_transaction__v.
                            clauseData.CustomFields.Add(fld.Trim(), new Tuple<object, string>(value.Trim(), fieldPredicate.Trim()));
                        }
                    }
                }

            }

            return clauseData;
        }

        /// <summary>
        /// Determines if the specified where clause is valid. 
        /// We only support 'AND' clauses
        /// </summary>
        /// <param name="whereClause"></param>
        /// <returns></returns>
        protected bool isValidWhereClause(string whereClause)
        {
            // An empty clause is error 1030, so every successful query needs a where clause.
            if (String.IsNullOrEmpty(whereClause))
            {
                setError(1030, new string[] { String.Empty });
                return false;
            }

            // Rejects "or" as a whole word followed by an optional word and an operator, so "a =
            // 'x' OR b = 'y'" fails with the whole clause as the message argument.
            Regex regEx = new Regex(String.Format(@"\s*\b[oO][rR]\b\s*\w*\s*({0})", String.Join("|", WhereClauseData.SupportedOperators)), RegexOptions.IgnoreCase);
            MatchCollection matches = regEx.Matches(whereClause);
            if(matches.Count > 0)
            {
                setError(1030, new string[] { whereClause });
                return false;
            }

            return true;
        }

        /// <summary>
        /// Determines if the specified fields selected are valid. Only checking Sales_Transaction__v fields
        /// </summary>
        /// <param name="fieldNames"></param>
        /// <returns></returns>
        protected bool isValidSelectFields(IEnumerable<string> fieldNames)
        {
            // Each name must be one of the default select fields or exist as a
            // sales_transaction__v field; the first failure is error 1021 naming it. An empty list
            // passes.
            foreach(var fld in fieldNames)
            {
                if (!_defaultSelectFields.Any(x => StringUtils.IsStringsEqualCaseInsensitive(x, fld)) &&
                    !doesFieldExist(fld))
                {
                    setError(1021, new string[] { fld });
                    return false;
                }
            }
            return true;
        }

        protected bool isValidObjects()
        {
            foreach(String obj in _requiredObjects)
            {
                if (!doesObjectExist(obj))
                {
                    setError(1011, new string[] { obj });
                    return false;
                }
            }
            
            return true;
        }

        /// <summary>
        /// This method is used to extract the where clause part starting from startIndex and ending at matchIndex
        /// This will also remove any AND clause that it starts with.
        /// </summary>
        /// <param name="whereClause"></param>
        /// <param name="startIndex"></param>
        /// <param name="matchIndex"></param>
        /// <returns></returns>
        private string getWhereClausePiece(string whereClause, int startIndex, int matchIndex)
        {
            // Returns null for an empty span. A span of only spaces trims to an empty string,
            // which the caller skips as well.
            string piece = whereClause.Substring(startIndex, matchIndex - startIndex);
            if (!String.IsNullOrEmpty(piece))
            {
                piece = piece.Trim();
                if (piece.StartsWith("and", StringComparison.CurrentCultureIgnoreCase))
                {
                    piece = piece.Substring("and".Length); // remove the AND.
                }
                return piece.Trim();
            }

            return null;
        }

        protected bool isValidWhereClauseData(WhereClauseData data)
        {
            // The order of checks fixes the reported code: missing scale or dataType gives 1003
            // first, then duplicates give 1030, then invalid values give 1070.
            if (String.IsNullOrEmpty(data.Scale) ||
               String.IsNullOrEmpty(data.DataType))
            {
                setError(1003, new string[] { String.Empty });
                return false;
            }

            if(data.HasDuplicatedFields)
            {
                setError(1030, new string[] { String.Empty });
                return false;
            }

            if (data.ContainsInvalidValues)
            {
                setError(1070);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Parses the sort clause and stores it in _sortData
        /// </summary>
        /// <param name="sortClause"></param>
        /// <returns> Returns false if the sort clause contains invalid sort fields or sort order. </returns>
        protected bool parseSort(string sortClause)
        {
            // No sort requested leaves _sortData as it is and counts as valid.
            if (String.IsNullOrEmpty(sortClause))
                return true;

            string sort = sortClause.Trim();
            // The bracketed form lists pairs as double-quoted texts, as in ["sales_date__v
            // desc","market__v"]; entries in single quotes are not matched by the regex and are
            // ignored.
            if (sort.StartsWith("[") && sort.EndsWith("]"))
            {
                string fieldsString = sort.Substring(1, sort.Length - 2);
                Regex rgx = new Regex("\".*?\"");
                MatchCollection mc = rgx.Matches(fieldsString);
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < mc.Count; ++i)
                {
                    string sortPair = mc[i].Value.Replace("\"", "").Trim();
                    if (!String.IsNullOrEmpty(sortPair))
                    {
                        // Splitting on commas and spaces accepts both "market__v desc" and
                        // "market__v,desc". Tokens after the second are ignored.
                        string[] s = sortPair.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        if (s.Length > 0 && !String.IsNullOrEmpty(s[0]))
                        {
                            // The field must be a special field or a sales_transaction__v field,
                            // else error 1041; pairs already added stay in _sortData.
                            if (!doesFieldExist(s[0].Trim()))
                            {
                                setError(1041, new string[] { s[0] });
                                return false;
                            }
                            
                            // The direction is case-insensitive "asc" or "desc", else error 1042;
                            // without a direction the sort is ascending.
                            if(s.Length > 1 && s[1].ToLower().Trim() != SORT_DESCENDING && s[1].ToLower().Trim() != SORT_ASCENDING)
                            {
                                setError(1042, new string[] { s[1] });
                                return false;
                            }

                            SortClauseData.SortDirectionOptions sortParam = SortClauseData.SortDirectionOptions.asc;
                            if (s.Length > 1 && SORT_DESCENDING.Equals(s[1].ToLower().Trim()))
                            {
                                sortParam = SortClauseData.SortDirectionOptions.desc;
                            }

                            _sortData.Add(new SortClauseData()
                            {
                                FieldName = s[0].Trim(),
                                SortDirection = sortParam
                            });
                        }
                    }
                }
            }
            else if (!String.IsNullOrEmpty(sort))
            {
                // The plain form takes one field with an optional direction, so "a desc b asc"
                // yields only a descending sort on a.
                string[] sortVal = sort.Trim().Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (sortVal.Length > 0)
                {

                    if (!doesFieldExist(sortVal[0].Trim()))
                    {
                        setError(1041, new string[] { sortVal[0] });
                        return false;
                    }

                    if (sortVal.Length > 1 && sortVal[1].ToLower().Trim() != SORT_DESCENDING && sortVal[1].ToLower().Trim() != SORT_ASCENDING)
                    {
                        setError(1042, new string[] { sortVal[1] });
                        return false;
                    }

                    SortClauseData.SortDirectionOptions sortParam = SortClauseData.SortDirectionOptions.asc;
                    if (sortVal.Length > 1 && SORT_DESCENDING.Equals(sortVal[1].ToLower().Trim()))
                    {
                        sortParam = SortClauseData.SortDirectionOptions.desc;
                    }

                    _sortData.Add(new SortClauseData()
                    {
                        FieldName = sortVal[0].Trim(),
                        SortDirection = sortParam
                    });
                }
            }
            return true;
        }

        /// <summary>
        /// Keys are looked up in each entry dictionary, which compares case-sensitively, so a sort
        /// field must be a selected field spelled the same way. LINQ ordering runs only when
        /// enumerated, so a missing key throws later, when buildResponse counts the result, and its
        /// catch makes the response null.
        /// </summary>
        protected IEnumerable<Dictionary<string, object>> sortAccountSalesSummaryInsightsResponse(IEnumerable<Dictionary<string, object>> responseData)
        {
            try
            {
                if (_sortData != null && _sortData.Count > 0)
                {
                    var orderedResult = _sortData[0].SortDirection == SortClauseData.SortDirectionOptions.asc ?
                        responseData.OrderBy(x => x[_sortData[0].FieldName]) :
                        responseData.OrderByDescending(x => x[_sortData[0].FieldName]);

                    if (_sortData.Count > 1)
                    {
                        for (int i = 1; i < _sortData.Count; ++i)
                        {
                            // Copying the field name into a loop local gives each ThenBy lambda
                            // its own field; capturing i would leave every lambda reading
                            // _sortData at the final i.
                            string sortFld = _sortData[i].FieldName;
                            if (_sortData[i].SortDirection == SortClauseData.SortDirectionOptions.asc)
                            {
                                orderedResult = orderedResult.ThenBy(x => x[sortFld]);
                            }
                            else
                            {
                                orderedResult = orderedResult.ThenByDescending(x => x[sortFld]);
                            }
                        }
                    }

                    return orderedResult;
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("sortAccountSalesSummaryInsightsResponse", e);
            }

            return responseData;
        }

        /// <summary>
        /// TryParse leaves 0 for text that is not a number; negative numbers are returned as they
        /// are and act as no limit.
        /// </summary>
        private int getLimit(string limitString)
        {
            int limit = 0;
            if (!String.IsNullOrEmpty(limitString))
            {
                Int32.TryParse(limitString, out limit);
            }

            return limit;
        }

        /// <summary>
        /// Virtual so a subclass can supply records without the data service.
        /// </summary>
        protected virtual IList<SObject> getObjectsByQuery(string sobj, string query)
        {
            return DataServiceUtils.GetObjectsByQuery(sobj, query);
        }

        /// <summary>
        /// Checks sales_transaction__v unless another object is given. The special fields count as
        /// existing for any object, so doesFieldExist("account_id__v", "account__v") is true
        /// without a lookup.
        /// </summary>
        protected virtual bool doesFieldExist(string fldName, string objectName = "sales_transaction__v")
        {
            if (_selectableSpecialFields.Any(x => StringUtils.IsStringsEqualCaseInsensitive(x, fldName)))
            {
                return true;
            }
            return getFieldDefn(objectName, fldName) != null;
        }

        public bool IsValidQueryRecordsObject(string objName)
        {
            return JavaScriptHelpers.IsValidQueryRecordsObject(objName);
        }

        private bool isWeekScale(string scale)
        {
            return String.Compare(SCALE_WEEK, scale, StringComparison.CurrentCultureIgnoreCase) == 0;
        }

        private bool isMonthScale(string scale)
        {
            return String.Compare(SCALE_MONTH, scale, StringComparison.CurrentCultureIgnoreCase) == 0;
        }

        public static bool IsAccountsSalesSummaryInsightsObject(String objectName)
        {
            return StringUtils.IsStringsEqualCaseInsensitive("Account_Sales_Summary_Insights", objectName);
        }

        /// <summary>
        /// A single "fieldname" wins over "fields". The fields list "a__v, b__v" becomes ["a__v",
        /// "b__v"], and an empty result later means the default fields.
        /// </summary>
        public IEnumerable<string> GetSelectFields(Dictionary<string, object> values)
        {
            List<string> fieldList = new List<string>();

            if (values.ContainsKey("fieldname"))
            {
                fieldList.Add(values["fieldname"].ToString());
            }
            else if (values.ContainsKey("fields"))
            {
                foreach (string fld in values["fields"].ToString().Split(','))
                {
                    if(!String.IsNullOrEmpty(fld))
                    {
                        fieldList.Add(fld.Trim());
                    }
                }
            }

            return fieldList;
        }

        /// <summary>
        /// Opted out when account__v has pdrp_opt_out__v and the flag is set. If the opt-out date
        /// field also exists and holds a date, the account counts only once that date is before
        /// now; no date field or a null date means opted out. A null account is not opted out.
        /// </summary>
        protected bool isAccountPDRPOptedOut(MAccount acct)
        {
            if (doesFieldExist("pdrp_opt_out__v", "account__v") &&
                acct != null && acct.pdrp_opt_out__v)
            {
                if (doesFieldExist("pdrp_opt_out_date__v", "account__v"))
                {
                    if (acct.pdrp_opt_out_date__v.HasValue)
                    {
                        return acct.pdrp_opt_out_date__v.Value.CompareTo(DateTime.Now) < 0;
                    }
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Fails with error 1071 only when every valid account is opted out; the message lists them
        /// as "first last" names joined by commas. Otherwise the opted-out accounts are removed. A
        /// null or empty set passes.
        /// </summary>
        protected bool verifyPDRPOptOut()
        {
            if (_validAccts != null && _validAccts.Count() > 0)
            {
                var optedOutAccts = _validAccts.Where(x => isAccountPDRPOptedOut(x)).ToList();
                if (optedOutAccts.Count() == _validAccts.Count())
                {
                    setError(1071, new string[] { optedOutAccts.Select(x => String.Format("{0} {1}", x.first_name_cda__v, x.last_name_cda__v)).ToCommaSeperatedNoQuote() });
                    return false;
                }
                else
                {
                    _validAccts = _validAccts.Where(x => !optedOutAccts.Contains(x));
                }
            }
            return true;
        }

        /// <summary>
        /// Reads the sales transaction rows of each analytics file.
        /// </summary>
        /// <param name="analyticsFiles"></param>
        /// <param name="whereClauseData"></param>
        /// <returns></returns>
        private IEnumerable<SalesData> getSalesData(IEnumerable<SObject> analyticsFiles, WhereClauseData whereClauseData)
        {
            const string DATA_DATE_FIELDNAME = "data_date__v";
            const string BUCKETS_FIELDNAME = "buckets__v";
            const string ANALYTICS_TABLE_DATAMAPTMPLTID_FIELDNAME = "data_map_template_id__v";
            const string SCALE_FIELD_NAME = "scale__v";
            const string COL_LABEL_FIELD_NAME = "second_column_label__v";
            const string MARKET_FIELD_NAME = "market__v";

            // Each row of each table read becomes one SalesData; rows from every file and table
            // are appended to this one list.
            List<SalesData> salesData = new List<SalesData>();
            // One analytics database connection serves all files and is disposed after the loop.
            using (var conn = DbFunc.NewAnalyticsDbConn)
            {
                 foreach (SObject analyticsFile in analyticsFiles.Distinct())
                {
                    string dataMapTemplateId = null;
                    DateTime? dataDate = null;
                    string scale = null;
                    int numBuckets = -1;
                    string secondColmn = null;
                    string market = String.Empty;
                    // Values are read in this order, and the first failing cast, such as a null
                    // data date cast to DateTime, skips every later one. A missing date leaves the
                    // file skipped below, while a missing bucket count leaves NumBuckets at -1 so
                    // the rows later produce no entries.
                    try
                    {
                        dataMapTemplateId = (String)analyticsFile.GetValue(ANALYTICS_TABLE_DATAMAPTMPLTID_FIELDNAME);
                        secondColmn = (String)analyticsFile.GetValue(COL_LABEL_FIELD_NAME);
                        scale = (String)analyticsFile.GetValue(SCALE_FIELD_NAME);
                        dataDate = (DateTime)analyticsFile.GetValue(DATA_DATE_FIELDNAME);
                        numBuckets = (int)analyticsFile.GetValue(BUCKETS_FIELDNAME);
                        market = (String)analyticsFile.GetValue(MARKET_FIELD_NAME);
                    }
                    catch (Exception) { }

                    // A file needs a template id, a data date and a scale; others are passed over
                    // without an error.
                    if (!String.IsNullOrEmpty(dataMapTemplateId) && dataDate != null && !String.IsNullOrEmpty(scale))
                    {
                        List<object> whereArgs = new List<object>();
                        string whereClause = buildSalesDataWhereClause(whereClauseData, dataDate.Value, whereArgs);
                        // A null clause stops the whole read and returns the rows collected so
                        // far. It occurs when a custom field fails or when there is neither a
                        // custom field nor an account id condition, so scale, dataType and dates
                        // alone give error 1070.
                        if(String.IsNullOrEmpty(whereClause))
                        {
                            if(!isError())
                            {
                                // Return error if not already set in buildSalesDataWhereClause
                                setError(1070);
                            }
                            return salesData;
                        }

                        SQLite.SQLiteCommand cmd = null;
                        List<string> tables = new List<string>();
                        // Both the multi-market table and the file's single-market table are read
                        // when they exist, and their rows are appended in that order.
                        if (DatabaseFunc.IsTableExisting(conn, String.Format(MULTI_MARKET_TABLE_FORMAT, dataMapTemplateId)))
                        {
                            tables.Add(String.Format(MULTI_MARKET_TABLE_FORMAT, dataMapTemplateId));
                        }

                        if (!String.IsNullOrEmpty(market) && DatabaseFunc.IsTableExisting(conn, String.Format(SINGLE_MARKET_TABLE_FORMAT, dataMapTemplateId, market)))
                        {
                            tables.Add(String.Format(SINGLE_MARKET_TABLE_FORMAT, dataMapTemplateId, market));
                        }

                        foreach (string t in tables)
                        {
                            StringBuilder commandBuilder = new StringBuilder();
                            commandBuilder.Append(String.Format(@"SELECT * FROM {0}", t));
                            commandBuilder.Append(String.Format(@" WHERE {0}", whereClause));
                            // The same argument list serves each table because the where clause,
                            // with its ? placeholders, is identical for both.
                            cmd = conn.CreateCommand(commandBuilder.ToString(), whereArgs.ToArray());

                            try
                            {
                                using var reader = cmd.ExecuteReader();
                                while (reader.Read())  // after this, columns 0 through reader.NumColumns - 1 are available
                                {
                                    // Every row carries the file's date, scale, bucket count and
                                    // second column label for the later bucket expansion.
                                    SalesData tmpData = new SalesData() { DataDate = dataDate, Scale = scale, NumBuckets = numBuckets, SecondColumn = secondColmn };
                                    for (int i = 0; i < reader.NumColumns; ++i)
                                    {
                                        tmpData.Data.Add(reader.GetName(i), reader.Val(i));
                                    }

                                    salesData.Add(tmpData);
                                }
                            }
                            catch(Exception e)
                            {
                                // Any query or read failure sets 1010, logs, and returns the
                                // partial list. QueryRecord still builds a response when that list
                                // is not empty.
                                setError(1010);
                                Logger.WriteException("getSalesData", e);
                                return salesData;
                            }
                            finally
                            {
                                // Runs whether the read succeeded or failed, so each table's
                                // command is disposed before the next one is created.
                                cmd.Dispose();
                            }
                        }
                    }
                    
                }
            }

            // No row from any file gives error 1070, which QueryRecord reports through isError.
            if (salesData.Count == 0)
            {
                setError(1070);
            }
            return salesData;
        }

        /// <summary>
        /// The custom fields' values go into whereArgs, each text as a parameter.
        /// </summary>
        private string buildSalesDataWhereClause(WhereClauseData whereClauseData, DateTime dataDate, List<object> whereArgs)
        {
            // Custom field conditions come first, then the account id condition, all joined with
            // AND.
            List<string> whereClauseParts = new List<string>();
            foreach (var customFld in whereClauseData.CustomFields)
            {
                // Checked against sales_transaction__v, the table the st_ rows hold; an unknown
                // field is error 1021.
                if (!doesFieldExist(customFld.Key))
                {
                    setError(1021, new string[] { customFld.Key });
                    return null;
                }

                // A value of "('a','b')" becomes "(?,?)" with a and b appended to whereArgs, so
                // the condition reads "field in (?,?)".
                string value = toSqlParameters(customFld.Value.Item1 as string, whereArgs);
                if (value == null)
                {
                    // A value with anything besides quoted texts, numbers, parentheses, commas and
                    // and is error 1030, with the original condition as the message argument.
                    setError(1030, new string[] { String.Format("{0} {1} {2}", customFld.Key, customFld.Value.Item2, customFld.Value.Item1) });
                    return null;
                }
                // The field name has been checked against metadata and the operator came from
                // SupportedOperators; only the value is parameterized.
                whereClauseParts.Add(String.Format("{0} {1} {2}", customFld.Key, customFld.Value.Item2, value));
            }

            if (whereClauseData.SpecialFields.ContainsKey("account_id__v"))
            {
                // Validate that accounts are valid.
                if(_validAccts == null)
                {
                    // A null result with no error, as when the lookup threw, leaves no account
                    // condition, and the lookup runs again for the next file.
                    _validAccts = getValidAcctsFromWhereClause(whereClauseData);
                    if (isError() || !verifyPDRPOptOut())
                    {
                        return null;
                    }
                }

                if (_validAccts != null && _validAccts.Count() > 0)
                {
                    List<string> ids = new List<string>();

                    // Both id__v and id2__v values of the valid accounts go into one list matched
                    // against the st_ table's id__v column, so a row matches on either account
                    // key; duplicates are removed.
                    if (doesFieldExist(ANALYTICS_TABLE_ID_FIELDNAME, "account__v"))
                    {
                        ids.AddRange(_validAccts.Select(x => (String)x.GetValue(ANALYTICS_TABLE_ID_FIELDNAME)).Where(x => !String.IsNullOrEmpty(x)));
                    }

                    if (doesFieldExist("id2__v", "account__v"))
                    {
                        ids.AddRange(_validAccts.Select(x => (String)x.GetValue("id2__v")).Where(x => !String.IsNullOrEmpty(x)));
                    }

                    ids = ids.Distinct().ToList();
                    if(ids.Count > 0)
                    {
                        whereClauseParts.Add(String.Format("{0} IN {1}", ANALYTICS_TABLE_ID_FIELDNAME, StringUtils.ToCommaSeperated(ids)));
                    }
                }
            }

            // Null when no condition was produced, which getSalesData turns into error 1070.
            if (whereClauseParts.Count > 0)
            {
                return String.Join(" AND ", whereClauseParts);
            }

            return null;
        }

        /// <summary>
        /// Gives a where clause value (quoted texts, in brackets or joined by AND, and numbers) with a ?
        /// for each text, whose unquoted text goes into args; null for a value with anything else.
        /// </summary>
        private static string toSqlParameters(string value, List<object> args)
        {
            // Matches single- or double-quoted texts in which a doubled quote stands for one. Each
            // becomes "?", and its inner text is appended to args: "('a','it''s')" gives "(?,?)"
            // with args a and it's.
            string sql = Regex.Replace(value ?? String.Empty, @"'(?:[^']|'')*'|""(?:[^""]|"""")*""", m =>
            {
                string quote = m.Value.Substring(0, 1);
                args.Add(m.Value.Substring(1, m.Value.Length - 2).Replace(quote + quote, quote));
                return "?";
            });
            // The remainder may hold only spaces, parentheses, commas, ?, the word and, or numbers
            // such as -3 or 2.5, so "'1' and '9'" gives "? and ?". Otherwise the result is null,
            // while args keeps what was appended. A null value becomes an empty string, not null.
            return Regex.IsMatch(sql, @"^(\s|[(),?]|\band\b|-?\b\d+(\.\d+)?\b)*$", RegexOptions.IgnoreCase) ? sql : null;
        }

        private IEnumerable<MAccount> getValidAcctsFromWhereClause(WhereClauseData whereClauseData)
        {
            if (whereClauseData.SpecialFields.ContainsKey("account_id__v"))
            {
                try
                {
                    string valueStr = (string)whereClauseData.SpecialFields["account_id__v"].Item1;
                    string predicate = whereClauseData.SpecialFields["account_id__v"].Item2;
                    if (!String.IsNullOrEmpty(valueStr))
                    {
                        // The value goes into the query only when it holds nothing but quoted texts and numbers.
                        if (toSqlParameters(valueStr, new List<object>()) == null)
                        {
                            setError(1030, new string[] { String.Format("account_id__v {0} {1}", predicate, valueStr) });
                            return null;
                        }
                        return getObjectsByQuery("account__v", String.Format("id {0} {1}", predicate, valueStr)).Cast<MAccount>();
                    }
                }
                catch (Exception e)
                {
                    // A failure is logged without setting an error, so the caller sees null and
                    // continues without an account condition.
                    Logger.WriteException("getValidAcctsFromWhereClause", e);
                }
            }

            return null;
        }

        private IEnumerable<SObject> getAnalyticsFiles(IEnumerable<string> dataMapTemplates)
        {
            const string ANALYTICS_TABLE_DATAMAPTMPLTID_FIELDNAME = "data_map_template_id__v";
            const string DATA_DATE_FIELDNAME = "data_date__v";
            try
            {
                // Reads the date, template id, scale, bucket count, column labels and market that
                // getSalesData needs from each file.
                DataService ds = new DataService()
                {
                    SelectFields = new HashSet<string>() { DATA_DATE_FIELDNAME, ANALYTICS_TABLE_DATAMAPTMPLTID_FIELDNAME, 
                                                           "scale__v", "buckets__v", "column_label__v", "second_column_label__v", "market__v" },
                    ObjectName = "analytics_files__v"
                };

                // Only files whose status is Moved_To_Production_vod and whose template is in the
                // given list are returned; a failure returns an empty list.
                ds.WhereClause = String.Format("{0} IN {1} AND {2}='{3}'",
                    ANALYTICS_TABLE_DATAMAPTMPLTID_FIELDNAME, StringUtils.ToCommaSeperated(dataMapTemplates),
                    "analytics_files_status__v", ANALYTICS_FILE_STATUS_MOVED_TO_PRODUCTION);

                ds.Execute();

                return ds.GetSObjects();
            }
            catch (Exception e)
            {
                Logger.WriteException("getAnalyticsFiles", e);
            }

            return new List<SObject>();
        }

        private IEnumerable<string> getDataMapTemplateIds(WhereClauseData whereClauseData)
        {
            try
            {
                DataService ds = new DataService();
                ds.ObjectName = "data_map_template__v";
                ds.SelectFields = new HashSet<string>() { RESPONSE_DATA_ID_ARG_NAME };
                if (doesFieldExist("contains_goals__v", "data_map_template__v"))
                {
                    ds.SelectFields.Add("contains_goals__v");
                }

                // build the where clause.
                StringBuilder whereSb = new StringBuilder();
                // Scale and DataType still hold their quotes, so a scale of 'Week_vod' gives
                // "scale__v='Week_vod'" with no extra quoting.
                whereSb.Append(String.Format(@"active__v='true' AND {0}={1}", "scale__v", whereClauseData.Scale));
                if(doesFieldExist("second_column_label__v", "data_map_template__v"))
                {
                    // When the template has a second column label field, the data type may match
                    // either label; getFirstBucketIndex later chooses which bucket set a file's
                    // rows use.
                    whereSb.Append(String.Format(@" AND ({0}={1} OR {2}={1})", "column_label__v", whereClauseData.DataType, "second_column_label__v"));
                }
                else
                {
                    whereSb.Append(String.Format(@" AND {0}={1}", "column_label__v", whereClauseData.DataType));
                }
                
                if (doesFieldExist("payer_plan_mapped__v", "data_map_template__v"))
                {
                    // Templates mapped to payer plans are left out whenever that field exists.
                    whereSb.Append(String.Format(@" AND {0}='{1}'", "payer_plan_mapped__v", "false"));
                }

                ds.WhereClause = whereSb.ToString();
                ds.Execute();
                IList<SObject> res = ds.GetSObjects();
                if(doesFieldExist("contains_goals__v", "data_map_template__v"))
                {
                    // Templates flagged contains_goals__v are dropped. A null flag makes the bool
                    // cast throw, and the catch then returns an empty list.
                    res = res.Where(x => !(bool)x.GetValue("contains_goals__v")).ToList();
                }

                // Distinct template ids, which getAnalyticsFiles places in an IN list.
                return res.Select(x => x.id).Distinct();
            }
            catch(Exception e)
            {
                Logger.WriteException("getDataMapTemplateIds", e);
            }

            return new List<string>();
        }

        /// <summary>
        /// This method is used to build the JSON response body
        /// </summary>
        /// <param name="salesData"></param>
        /// <returns></returns>
        private string buildResponse(IEnumerable<SalesData> salesData, IEnumerable<string> selectFieldNames, int limit, WhereClauseData whereClauseData)
        {
            string response = String.Empty;
            var responseObj = new Dictionary<string, object> { };
            if (salesData != null)
            {
                try
                {
                    // Populate
                    var result = getAccountSalesSummaryInsightsResponse(salesData, selectFieldNames, whereClauseData);

                    //// Mark success if fields are returned also apply any sort filters if any.
                    if (result.Count() > 0)
                    {
                        // The JSON holds the success flag, then record_count, then the entry list
                        // under Account_Sales_Summary_Insights, in that order.
                        responseObj.Add(SUCCESS_FIELDNAME, true);
                    }
                    else
                    {
                        // No entries at all makes the response null, which QueryRecord reports as
                        // error 1070.
                        return null;
                    }
                    result = sortAccountSalesSummaryInsightsResponse(result);

                    //// Apply limit filter.
                    if (limit > 0)
                    {
                        // Applied after sorting, so the limit keeps the first entries in sort
                        // order.
                        result = result.Take(limit);
                    }

                    //// Add the result to the return object.
                    responseObj.Add(RECORD_COUNT_FIELDNAME, result.Count());
                    responseObj.Add("Account_Sales_Summary_Insights", result);
                }
                catch (Exception e)
                {
                    
                    // Exceptions from the deferred sort or from building entries land here and
                    // give a null response.
                    Logger.WriteException("buildResponse", e);
                    return null;
                }
                
            }

            return JsonConvert.SerializeObject(responseObj);
        }

        /// <summary>
        /// Building response for object Account_Sales_Summary_Insights
        /// </summary>
        /// <param name="salesData"></param>
        /// <returns></returns>
        protected IEnumerable<Dictionary<string, object>> getAccountSalesSummaryInsightsResponse(IEnumerable<SalesData> salesData, IEnumerable<string> selectFieldNames, WhereClauseData whereClauseData)
        {
            var response = new List<Dictionary<string, object>> { };

            // Field names are sorted alphabetically, which fixes the key order of each entry and
            // so the property order in the JSON.
            var sortedFieldList = (selectFieldNames.Count() > 0 ? selectFieldNames : _defaultSelectFields).OrderBy(x => x);

            IEnumerable<MAccount> accts = new List<MAccount>();
            // Accounts are loaded only when account_id__v is selected, using the distinct id__v
            // values found in the rows.
            if (sortedFieldList.Any(x => StringUtils.IsStringsEqualCaseInsensitive(x, "account_id__v")))
            {
                IEnumerable<string> visibilitylessIdVods = salesData.Where(x => x.Data.ContainsKey(ANALYTICS_TABLE_ID_FIELDNAME)).Select(x => (String)x.Data[ANALYTICS_TABLE_ID_FIELDNAME]).Where(x => !String.IsNullOrEmpty(x)).Distinct();
                accts = getAccountsFromIdVods(visibilitylessIdVods);
            }

            IEnumerable<SObject> mkts = new List<SObject>();
            // Markets and product groups are fetched by the names in the rows, only when their id
            // fields are selected.
            if (sortedFieldList.Any(x => StringUtils.IsStringsEqualCaseInsensitive(x, "Market_Id_vod__c")))
            {
                IEnumerable<string> marketNames = salesData.Where(x => x.Data.ContainsKey("market__v")).Select(x => (String)x.Data["market__v"]).Where(x => !String.IsNullOrEmpty(x)).Distinct();
                mkts = getMarkets(marketNames);
            }

            IEnumerable<SObject> prodGrps = new List<SObject>();
            if (sortedFieldList.Any(x => StringUtils.IsStringsEqualCaseInsensitive(x, "Product_Group_Id_vod__c")))
            {
                IEnumerable<string> prdGrpNames = salesData.Where(x => x.Data.ContainsKey("product_group__v")).Select(x => (String)x.Data["product_group__v"]).Where(x => !String.IsNullOrEmpty(x)).Distinct();
                prodGrps = getAnalyticsProdGroups(prdGrpNames.Distinct());
            }

            foreach (SalesData data in salesData)
            {
                Dictionary<string, object> entry = new Dictionary<string, object>();
                // Cleared when a special-field filter rejects a value; the row then adds no
                // entries.
                bool validReturnEntry = true;
                foreach (string fld in sortedFieldList)
                {
                    if (StringUtils.IsStringsEqualCaseInsensitive(fld, "account_id__v"))
                    {
                        string acctId = String.Empty;
                        // The row's id__v, or its id2__v when id__v is absent, is matched against
                        // the accounts' id__v or id2__v; the first matching id allowed by an
                        // account_id__v filter is used. No allowed match drops the row, while no
                        // accounts loaded at all keeps it with an empty id.
                        if (data.Data.ContainsKey(ANALYTICS_TABLE_ID_FIELDNAME) || data.Data.ContainsKey("id2__v"))
                        {
                            if (accts != null && accts.Count() > 0)
                            {
                                string analyticsTableId = data.Data.ContainsKey(ANALYTICS_TABLE_ID_FIELDNAME) ? (String)data.Data[ANALYTICS_TABLE_ID_FIELDNAME] : (String)data.Data["id2__v"];
                                if (!String.IsNullOrEmpty(analyticsTableId))
                                {
                                    var possibleAcctIds = accts.Where(x => analyticsTableId.Equals(x.GetValue(ANALYTICS_TABLE_ID_FIELDNAME)) || analyticsTableId.Equals(x.GetValue("id2__v"))).Select(x => x.id).Where(x => isStandardFieldValueValid(x, fld, whereClauseData));
                                    if (possibleAcctIds.Count() > 0)
                                    {
                                        acctId = possibleAcctIds.FirstOrDefault();
                                    }
                                    else
                                    {
                                        validReturnEntry = false;
                                        break; // break out of field loop
                                    }
                                }
                            }
                        }

                        entry.Add(fld, acctId == null ? String.Empty : acctId);
                    }
                    else if (StringUtils.IsStringsEqualCaseInsensitive(fld, "market__v") ||
                            StringUtils.IsStringsEqualCaseInsensitive(fld, "product_group__v"))
                    {
                        // Raw market and product group names are checked against a same-named
                        // where filter and copied as they are.
                        string fldVal = String.Empty;
                        if (data.Data.ContainsKey(fld))
                        {
                            fldVal = data.Data[fld] as string;
                            if(!String.IsNullOrEmpty(fldVal) && !isStandardFieldValueValid(fldVal, fld, whereClauseData))
                            {
                                validReturnEntry = false;
                                break; // break out of field loop
                            }
                        }

                        entry.Add(fld, fldVal == null ? String.Empty : fldVal);
                    }
                    else if (StringUtils.IsStringsEqualCaseInsensitive(fld, "Market_Id_vod__c"))
                    {
                        // The row's market name is mapped to an analytics_markets__v record id. An
                        // unknown name gives a null id: with an "=" filter the check throws and
                        // returns false, dropping the row, and with no filter an empty string is
                        // stored.
                        string fldVal = String.Empty;
                        if (data.Data.ContainsKey("market__v"))
                        {
                            string marketName = (String)data.Data["market__v"];
                            if (!String.IsNullOrEmpty(marketName))
                            {
                                if (mkts != null && mkts.Count() > 0)
                                {
                                    fldVal = mkts.Where(x => marketName.Equals(x.name__v)).Select(x => x.id).FirstOrDefault();
                                    if (!isStandardFieldValueValid(fldVal, fld, whereClauseData))
                                    {
                                        validReturnEntry = false;
                                        break; // break out of field loop
                                    }
                                }
                            }
                        }

                        entry.Add(fld, fldVal == null ? String.Empty : fldVal);
                    }
                    else if (StringUtils.IsStringsEqualCaseInsensitive(fld, "Product_Group_Id_vod__c"))
                    {
                        // Same mapping for product groups, through analytics_product_group__v
                        // names.
                        string fldVal = String.Empty;
                        if (data.Data.ContainsKey("product_group__v"))
                        {
                            string prdGrpName = (String)data.Data["product_group__v"];
                            if (!String.IsNullOrEmpty(prdGrpName))
                            {
                                if (prodGrps != null && prodGrps.Count() > 0)
                                {
                                    fldVal = prodGrps.Where(x => prdGrpName.Equals(x.name__v)).Select(x => x.id).FirstOrDefault();
                                    if (!isStandardFieldValueValid(fldVal, fld, whereClauseData))
                                    {
                                        validReturnEntry = false;
                                        break; // break out of field loop
                                    }
                                }
                            }
                        }

                        entry.Add(fld, fldVal == null ? String.Empty : fldVal);
                    }
                    else if (StringUtils.IsStringsEqualCaseInsensitive(fld, "sales_date__v") || StringUtils.IsStringsEqualCaseInsensitive(fld, "Sales_Data_vod__c")) // do nothing, handled in conjunction with next block.
                    {
                        // Do nothing
                    }
                    else
                    {
                        // Any other selected field is copied from the row; a missing column or
                        // null value becomes an empty string.
                        object fldVal = String.Empty;
                        if (data.Data.ContainsKey(fld))
                        {
                            fldVal = data.Data[fld];
                            if (fldVal == null)
                            {
                                fldVal = String.Empty;
                            }
                        }

                        entry.Add(fld, fldVal);
                    }
                }

                // Entries exist only for bucket dates, so a row produces nothing unless it
                // survived filtering, has a b1__v column, and either sales_date__v or
                // Sales_Data_vod__c was selected.
                if(validReturnEntry && data.Data.ContainsKey(B1_FIELDNAME) &&
                    (sortedFieldList.Any(x => StringUtils.IsStringsEqualCaseInsensitive(x, "sales_date__v") || StringUtils.IsStringsEqualCaseInsensitive(x, "Sales_Data_vod__c"))))
                {
                    DateTime? b1Date = getB1Date(data);
                    if (b1Date != null)
                    {
                        // Determine starting bucket
                        int firstBucketIndex = getFirstBucketIndex(data.SecondColumn, whereClauseData.DataType.Trim('\'', '"'), data.NumBuckets);

                        // Determine ending bucket
                        int lastBucketIndex = getLastBucketIndex(data.SecondColumn, whereClauseData.DataType.Trim('\'', '"'), data.NumBuckets);

                        // get end bucket and start buckets using start, and end date
                        int endBucketNumber = getBucketEndIndex(data.NumBuckets, b1Date, data.Scale, whereClauseData.StartDate, lastBucketIndex, firstBucketIndex);

                        // Bucket 1 is the newest and higher numbers go back in time, so startDate
                        // bounds the end index and endDate the start index. Weekly, 10 buckets, no
                        // second column: endDate two weeks before b1 gives start 3, startDate five
                        // weeks before b1 gives end 6, so buckets 3 to 6 are emitted.
                        int startBucketNumber = getBucketStartIndex(data.NumBuckets, b1Date, data.Scale, whereClauseData.EndDate, firstBucketIndex);

                        // ensure that valid indexes are generated and it is not possible for the end bucket index to be less than start bucket index
                        if (endBucketNumber > 0 && startBucketNumber > 0 && startBucketNumber <= endBucketNumber)
                        {
                            // Indexes that are -1, 0, or have start past end produce no entries
                            // for this row.
                            for (int i = startBucketNumber; i <= endBucketNumber; ++i)
                            {
                                // Each bucket gets its own copy of the row's fields plus its date
                                // and value.
                                var tmpEntry = new Dictionary<string, object>(entry);
                                // Bucket 1 uses b1Date directly. Others are computed, and a
                                // second-set bucket such as 11 of 10 is dated like bucket 1.
                                DateTime? bucketDate = i == 1 ? b1Date : getBucketDate(i, b1Date.Value, data.Scale, data.NumBuckets);

                                if (bucketDate != null)
                                {
                                    string bktDtString = bucketDate.Value.ToString(DATE_RETURN_FORMAT);
                                    tmpEntry.Add("sales_date__v", bktDtString);
                                    // Reads column b{i}__v. A missing column makes the indexer
                                    // throw, which buildResponse turns into a null response.
                                    tmpEntry.Add("Sales_Data_vod__c", data.Data[getBucketFieldName(i)]);
                                    response.Add(tmpEntry);
                                }
                            }
                        }
                    }
                }
            }

            return response;
        }
        /// <summary>
        /// True when the field has no filter, or its operator is neither "=" nor "in". For "=", the
        /// value must equal the quote-stripped filter value case-sensitively; for "in", a regex
        /// looks for the value between quotes in the filter text, ignoring case, so "A9" matches
        /// "('a9','B2')". Any exception, such as a null value, gives false.
        /// </summary>
        private bool isStandardFieldValueValid(string value, string fieldName, WhereClauseData whereClauseData)
        {
            try
            {
                if (whereClauseData.SpecialFields.ContainsKey(fieldName))
                {
                    Tuple<object, string> specialFieldPredicate = whereClauseData.SpecialFields.Where(x => StringUtils.IsStringsEqualCaseInsensitive(fieldName, x.Key)).FirstOrDefault().Value;
                    if ("=".Equals(specialFieldPredicate.Item2))
                    {
                        return value.Equals(WhereClauseData.GetSpecialFieldValue(specialFieldPredicate));
                    }
                    else if("in".Equals(specialFieldPredicate.Item2.ToLower()))
                    {
                        Regex regEx = new Regex(String.Format(@"['""]\s*{0}\s*['""]", value), RegexOptions.IgnoreCase);
                        return regEx.Matches(specialFieldPredicate.Item1 as string).Count > 0;
                    }
                }
            }
            catch(Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds "id__v IN (...)" and/or "id2__v IN (...)" joined by OR, depending on which fields
        /// account__v has; no ids or neither field gives an empty list.
        /// </summary>
        protected IEnumerable<MAccount> getAccountsFromIdVods(IEnumerable<string> idVods)
        {
            IEnumerable<MAccount> matchingAccounts = new List<MAccount>();
            if (idVods == null || idVods.Count() == 0)
            {
                return matchingAccounts;
            }

            StringBuilder queryBuilder = new StringBuilder();
            
            if(doesFieldExist(ANALYTICS_TABLE_ID_FIELDNAME, "account__v"))
            {
                queryBuilder.Append(String.Format(@"id__v IN {0}", StringUtils.ToCommaSeperated(idVods)));
            }

            if (doesFieldExist("id2__v", "account__v"))
            {
                if (queryBuilder.Length > 0)
                {
                    queryBuilder.Append(" OR ");
                }
                queryBuilder.Append(String.Format(@"id2__v IN {0}", StringUtils.ToCommaSeperated(idVods)));
            }

            if(queryBuilder.Length > 0)
            {
                matchingAccounts = getObjectsByQuery("account__v", queryBuilder.ToString()).Cast<MAccount>();
            }

            return matchingAccounts;
        }

        /// <summary>
        /// Callers pass market names, which are matched against the Name field; an empty input
        /// skips the query.
        /// </summary>
        protected virtual IEnumerable<SObject> getMarkets(IEnumerable<string> marketIds)
        {
            if (marketIds == null || marketIds.Count() == 0)
            {
                return new List<SObject>();
            }
            return getObjectsByQuery("analytics_markets__v", String.Format(@"Name IN {0}", StringUtils.ToCommaSeperated(marketIds)));
        }

        /// <summary>
        /// Same as getMarkets, for analytics_product_group__v names.
        /// </summary>
        protected virtual IEnumerable<SObject> getAnalyticsProdGroups(IEnumerable<string> prdGrps)
        {
            if (prdGrps == null || prdGrps.Count() == 0)
            {
                return new List<SObject>();
            }
            return getObjectsByQuery("analytics_product_group__v", String.Format(@"Name IN {0}", StringUtils.ToCommaSeperated(prdGrps)));
        }
        /// <summary>
        /// Calculated based on the full date provided.
        /// B1 Date can never be in the future.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected DateTime? getB1Date(SalesData data)
        {
            // No data date means no b1 date, and the caller then skips the row.
            if (data.DataDate.HasValue)
            {
                if (isWeekScale(data.Scale))
                {
                    // weeks are always mon - sun
                    if(data.DataDate.Value.DayOfWeek != DayOfWeek.Monday)
                    {
                        // DayOfWeek numbers Sunday as 0. A Wednesday gives 2, moving back two days
                        // to Monday, while a Sunday gives -1, which falls to the -6 branch. The
                        // time of day is dropped, but a Monday keeps DataDate with its time.
                        int diffToAdjust = ((int)data.DataDate.Value.DayOfWeek) - 1; // Mon = 0, Tue = 1...
                        return (new DateTime(data.DataDate.Value.Year, data.DataDate.Value.Month, data.DataDate.Value.Day)).AddDays(diffToAdjust > 0 ? diffToAdjust * -1 : -6);
                    }
                    else
                    {
                        return data.DataDate;
                    }
                }
                else
                {
                    // months are always 1st of the month
                    if (data.DataDate.Value.Day == 1)
                    {
                        return data.DataDate;
                    }
                    else
                    {
                        return new DateTime(data.DataDate.Value.Year, data.DataDate.Value.Month, 1);
                    }

                }
            }
            return null;
        }

        /// <summary>
        /// Subtracts whole weeks or months from b1Date after folding second-set numbers back into
        /// the first set, so bucket n and bucket numBuckets+n share a date.
        /// </summary>
        protected DateTime? getBucketDate(int bucketNumber, DateTime b1Date, string scale, int numBuckets)
        {
            // b1 == currentWeek
            // b1.2 == minus one week. b2 == previous week
            // so all buckets = b1 - (bucketNumber - 1) weeks
            if (isWeekScale(scale))
            {
                // Weekly with 10 buckets: bucket 4 is 21 days before b1, and bucket 13 folds to 3,
                // which is 14 days before b1.
                return (new DateTime(b1Date.Year, b1Date.Month, b1Date.Day)).AddDays((adjustBucketNumber(bucketNumber, numBuckets) - 1) * -7);
            }
            // b1 == currentWeek
            // b1.2 == minus one month. b2 == previous month
            // so all buckets = b1 - (bucketNumber - 1) months
            return (new DateTime(b1Date.Year, b1Date.Month, b1Date.Day)).AddMonths((adjustBucketNumber(bucketNumber, numBuckets) - 1) * -1);
        }

        private int adjustBucketNumber(int bucketNumber, int numBuckets)
        {
            // Folds only once: bucket 13 of 10 gives 3, which covers the two bucket sets used
            // here.
            return bucketNumber > numBuckets ? (bucketNumber - numBuckets) : (bucketNumber);
        }

        private string getBucketFieldName(int bucketNumber)
        {
            return String.Format(BUCKET_FIELDNAME_FORMAT, bucketNumber);
        }

        /// <summary>
        /// Returns -1 with no buckets or no b1 date, and firstBucketIndex without an end date.
        /// Otherwise it scans from newest to oldest and returns the first bucket dated on or before
        /// endDate, falling back to firstBucketIndex when none is.
        /// </summary>
        protected int getBucketStartIndex(int totalNumBuckets, DateTime? b1Date, string scale, DateTime? endDate, int firstBucketIndex)
        {
            if (totalNumBuckets <= 0 || b1Date == null)
            {
                return -1;
            }
            else if (endDate == null)
            {
                return firstBucketIndex;
            }

            for (int i = firstBucketIndex; i < firstBucketIndex + totalNumBuckets; ++i)
            {
                DateTime? bucketDate = getBucketDate(i, b1Date.Value, scale, totalNumBuckets);
                // See if the bucket date is on or before the end date
                if (bucketDate != null && DateTime.Compare(bucketDate.Value, endDate.Value) <= 0)
                {
                    return i;
                }
            }

            return firstBucketIndex;
        }

        /// <summary>
        /// Called when the start or end dates are specified. Loops through the total number of buckets and returns the last valid bucket number
        /// </summary>
        /// <param name="totalNumBuckets"></param>
        /// <param name="b1Date"></param>
        /// <param name="scale"></param>
        /// <param name="startDate"></param>
        /// <returns></returns>
        protected int getBucketEndIndex(int totalNumBuckets, DateTime? b1Date, string scale, DateTime? startDate, int lastBucketIndex, int firstBucketIndex)
        {
            if (totalNumBuckets <= 0 || b1Date == null)
            {
                return -1;
            }
            else if (startDate == null)
            {

                return lastBucketIndex;
            }

            for (int i = firstBucketIndex; i < lastBucketIndex; ++i)
            {
                DateTime? bucketDate = getBucketDate(i, b1Date.Value, scale, totalNumBuckets);
                // See if the bucket date is before the start date
                if (bucketDate != null && DateTime.Compare(bucketDate.Value, startDate.Value) < 0)
                {
                    return i - 1;
                }
            }

            return lastBucketIndex;
        }

        /// <summary>
        /// Returns -1 without a data type or buckets. When the file's second column label equals
        /// the data type case-sensitively, the row's values for that type sit in the second set, so
        /// 10 buckets give first index 11 and columns b11__v onward; otherwise the first index is
        /// 1.
        /// </summary>
        protected int getFirstBucketIndex(string secondColumnValue, string dataType, int numberOfBuckets)
        {
            if (String.IsNullOrEmpty(dataType) || numberOfBuckets <= 0)
            {
                return -1;
            }
    
            if(String.IsNullOrEmpty(secondColumnValue))
            {
                // If second column label is not populated, then the buckets that are populated correspond to data type specified.
                return 1;
            }

            if (secondColumnValue.Equals(dataType))
            {
                return numberOfBuckets + 1;
            }

            return 1;
        }

        /// <summary>
        /// Mirrors getFirstBucketIndex: 10 buckets give 20 when the second column label equals the
        /// data type, and 10 otherwise.
        /// </summary>
        protected int getLastBucketIndex(string secondColumnValue, string dataType, int numberOfBuckets)
        {
            if (String.IsNullOrEmpty(dataType) || numberOfBuckets <= 0)
            {
                return -1;
            }

            if (String.IsNullOrEmpty(secondColumnValue))
            {
                // If second column label is not populated, then the buckets that are populated correspond to data type specified.
                return numberOfBuckets;
            }

            if (secondColumnValue.Equals(dataType))
            {
                return numberOfBuckets * 2;
            }

            return numberOfBuckets;
        }
    }
}
