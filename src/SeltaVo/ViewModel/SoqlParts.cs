/*
 * Parses a SOQL-style SELECT statement into an object name, a relationship name, a rewritten where
 * clause and a metadata-checked column set. It also builds a child SoqlParts for each parent
 * relationship the columns reference. The constructor does all parsing, asking IMetadataProvider
 * to resolve the object, keep only existing fields and find lookups. GetDataService then builds an
 * IDataService: it adds columns some objects always need, fills territory and owner placeholders,
 * rewrites null, equality and multi-picklist tests, and attaches each child's service as a parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.ViewModel
{
    public class SoqlParts
    {
        /// <summary>
        /// WHERE and FROM markers carry spaces on both sides, so they match only as separate words.
        /// All three are searched case-insensitively.
        /// </summary>
        private const string PartSelect = "SELECT ";
        private const string PartWhere = " WHERE ";
        private const string PartFrom = " FROM ";
        /// <summary>
        /// Territory placeholder, filled from the view definition's territory list in
        /// GetDataService.
        /// </summary>
        private const string PartTerr = ":territory__v";
        /// <summary>
        /// Without a territory list, the exact text " In (:territory__v)" becomes " Like ('%')", a
        /// pattern matching any non-null value. Other spacing or casing of the placeholder is not
        /// replaced.
        /// </summary>
        private const string PartTerrIn = " In (:territory__v)";
        private const string PartTerrInReplacement = " Like ('%')";
        private const string PartIncludesWithSpace = " includes ";
        private const string PartExcludesWithSpace = " excludes ";

        /// <summary>
        /// Resolved from the service locator when each instance is constructed, child parts
        /// included, so the locator must be configured first.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public string ObjectName { get; set; }
        public string RelationName { get; set; }
        public string WhereClause { get; set; } = string.Empty;
        /// <summary>
        /// Filled at the end of the constructor with the columns that exist on ObjectName, in their
        /// original spelling.
        /// </summary>
        public HashSet<string> ListColumns { get; set; } = new HashSet<string>();
        /// <summary>
        /// Child parts, at most one per parent relationship, each parsed from "Select id, Name From
        /// &lt;relationship&gt;".
        /// </summary>
        public List<SoqlParts> ListReferences { get; set; } = new List<SoqlParts>();

        /// <summary>
        /// Puts single quotes around bare ISO-8601 dates and date-times (with optional fraction and
        /// zone) so they become string literals, then converts escaped quotes. For example, a bare
        /// yyyy-MM-dd value after "&gt; " is wrapped in quotes, while one already preceded by a
        /// quote is copied unchanged.
        /// </summary>
        string FixDateWhereClause(string whereClause)
        {
            if (string.IsNullOrEmpty(whereClause)) return whereClause;

            System.Text.RegularExpressions.MatchCollection matchCollection =
                System.Text.RegularExpressions.Regex.Matches(whereClause, @"\d\d\d\d-\d\d-\d\d(T\d\d:\d\d:\d\d(\.\d+)?(Z|[+-]\d\d:?\d\d)?)?");
            // With no date match, the clause still goes through quote conversion, so both return
            // paths escape the same way.
            if (matchCollection.Count == 0) return EscapeSoqlSingleQuoteToSQLString(whereClause);

            int lastIndex = 0;
            StringBuilder strBuilder = new StringBuilder();
            foreach (System.Text.RegularExpressions.Match matched in matchCollection)
            {
                // Copies the text between the previous match and this one, then the match itself.
                // The tail after the last match is appended after the loop.
                string prefix = whereClause.Substring(lastIndex, matched.Index - lastIndex);
                lastIndex = matched.Index + matched.Length;
                strBuilder.Append(prefix);
                // A match preceded by a single quote is taken as already quoted. A match at the
                // very start of the clause is also copied unquoted, because there is no character
                // before it to test.
                if (matched.Index > 0 && whereClause[matched.Index - 1] != '\'')
                {
                    strBuilder.Append($"'{matched.Value}'");
                }
                else
                {
                    strBuilder.Append(matched.Value);
                }
            }
            strBuilder.Append(whereClause.Substring(lastIndex));

            return EscapeSoqlSingleQuoteToSQLString(strBuilder.ToString());
        }

        /// <summary>
        /// Turns backslash-escaped quotes into doubled quotes, e.g. it\'s becomes it''s. A clause
        /// without \' is returned as it is.
        /// </summary>
        string EscapeSoqlSingleQuoteToSQLString(string whereClause)
        {
            if (!string.IsNullOrEmpty(whereClause))
            {
                if (whereClause.Contains("\\'"))
                {
                    return whereClause.Replace("\\'", "''");
                }
            }
            return whereClause;
        }


        /// <summary>
        /// Wraps both operands of each &lt;, &lt;=, &gt; or &gt;= comparison in date(), datetime()
        /// or a cast to integer or double, picked by the metadata type of the left-hand field, so
        /// the comparison is made on typed values. Equality tests, unknown fields and other field
        /// types are copied unchanged.
        /// </summary>
        string FixDataTypeInWhereClause(string whereClause, string objectName)
        {
            if (string.IsNullOrEmpty(whereClause) || string.IsNullOrEmpty(objectName)) return whereClause;

            // Exits early when no operator appears, or when the first one is at position 0.
            if (whereClause.IndexOfAny(new char[] { '<', '>', '=' }) <= 0)
                return whereClause;

            // One match is one comparison: a left operand with no whitespace or '(', an operator,
            // and a right operand with no whitespace or ')'. Parentheses around a condition
            // therefore stay outside the match.
            string expression = @"[^\s(]+\s*(<=?|>=?|=)\s*[^\s)]+";

            System.Text.RegularExpressions.MatchCollection matchCollection =
                System.Text.RegularExpressions.Regex.Matches(whereClause, expression);
            if (matchCollection.Count == 0)   // [^\s(]+\s*(<=?|>=?|=)\s*[^\s)]+    'Goal' = enterprise_id__v)
                return whereClause;

            int lastIndex = 0;
            StringBuilder strBuilder = new StringBuilder();
            foreach (System.Text.RegularExpressions.Match matched in matchCollection)
            {
                string prefix = whereClause.Substring(lastIndex, matched.Index - lastIndex);
                lastIndex = matched.Index + matched.Length;
                strBuilder.Append(prefix);

                string expressionPart = matched.Value;

                string operatorPart = string.Empty;
                // The operator is read from the matched text, two-character forms first, not from
                // the regex group. The greedy left operand can take the '>' of "x>=5", which
                // leaves only '=' in the group.
                if (expressionPart.Contains("<="))
                    operatorPart = "<=";
                else if (expressionPart.Contains(">="))
                    operatorPart = ">=";
                else if (expressionPart.Contains("<"))
                    operatorPart = "<";
                else if (expressionPart.Contains(">"))
                    operatorPart = ">";
                else if (expressionPart.Contains("="))
                    operatorPart = "=";
                else
                    continue;

                if (operatorPart  != "=")
                {
                    // Splitting on the operator must yield exactly two operands. If the value
                    // itself contains the operator, the comparison is kept as written.
                    string[] operands = expressionPart.Split(new string[] { operatorPart }, StringSplitOptions.RemoveEmptyEntries);
                    if (operands != null && operands.Length == 2)
                    {
                        string fieldName = operands[0].Trim();
                        string fieldValue = operands[1].Trim();

                        // The left operand is looked up as a field of objectName. A literal or an
                        // unknown name yields null, and the original text is kept.
                        Field field = _metadataProvider.GetObjectField(fieldName, objectName, true);
                        if (field != null)
                        {
                            switch (field.Type)
                            {
                                case FieldType.Date:
                                    strBuilder.Append("date(").Append(fieldName).Append(") ").Append(operatorPart).Append(" date(").Append(fieldValue).Append(") ");
                                    break;
                                case FieldType.DateTime:
                                    strBuilder.Append("datetime(").Append(fieldName).Append(") ").Append(operatorPart).Append(" datetime(").Append(fieldValue).Append(") ");
                                    break;
                                case FieldType.Number:
                                    // A number field is cast to integer when backed by Int32 and
                                    // to double otherwise. For example, "x__v > 5" on a non-Int32
                                    // field becomes "cast(x__v as double) > cast(5 as double) ";
                                    // every rewritten comparison ends with a space.
                                    strBuilder.Append(field.IsSystemInt32 ? $"cast({fieldName} as integer) " : $"cast({fieldName} as double) ");
                                    strBuilder.Append(operatorPart).Append(field.IsSystemInt32 ? $" cast({fieldValue} as integer) " : $" cast({fieldValue} as double) ");
                                    break;
                                default:
                                    strBuilder.Append(matched.Value);
                                    break;
                            }
                        }
                        else
                            strBuilder.Append(matched.Value);
                    }
                    else
                        strBuilder.Append(matched.Value);
                }
                else
                    strBuilder.Append(matched.Value);
            }
            strBuilder.Append(whereClause.Substring(lastIndex));

            return strBuilder.ToString();
        }

        /// <summary>
        /// For account__v, tsf__v, address__v and product_metrics__v, the select list is a new set
        /// holding ListColumns plus the fields those objects always need. Any other object gets
        /// ListColumns with nothing added. The where clause then goes through placeholder filling
        /// and rewrites, and each child in ListReferences is built recursively.
        /// </summary>
        public IDataService GetDataService(AccountViewDefn viewDfn)
        {
            IDataService dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = ObjectName;
            if (ObjectName.Equals("account__v"))
            {
                bool isDoNotCallExist = false;
                dataService.SelectFields = new HashSet<string>();
                foreach (String column in this.ListColumns)
                {
                    dataService.SelectFields.Add(column);
                    // This is a substring test, so any column containing do_not_call__v, such as a
                    // relationship path ending in it, counts as already present.
                    if(column.Contains("do_not_call__v"))
                    {
                        isDoNotCallExist = true;
                    }
                }
                // kol_cda__v, do_not_call__v and the MAccount field sets are added whatever the
                // view selects. AcctEmailFields is merged only when it is not null.
                if (!dataService.SelectFields.Contains("kol_cda__v"))
                {
                    dataService.SelectFields.Add("kol_cda__v");
                }
                if (!isDoNotCallExist)
                {
                    dataService.SelectFields.Add("do_not_call__v");
                }
                dataService.SelectFields.UnionWith(MAccount.OrderTypeFields);
                dataService.SelectFields.UnionWith(MAccount.MyAccountsClassicViewFields);
                if (MAccount.AcctEmailFields != null)
                {
                    dataService.SelectFields.UnionWith(MAccount.AcctEmailFields);
                }
            }
            else if (ObjectName.Equals("tsf__v"))
            {
                bool territNameExists = false;
                bool adressExists = false;
                dataService.SelectFields = new HashSet<string>();

                // tsf__v rows always carry the territory name and address__v, again tested by
                // substring.
                string territoryNameField = "territory_name__v";
                foreach (String column in this.ListColumns)
                {
                    dataService.SelectFields.Add(column);
                    if (column.Contains(territoryNameField))
                    {
                        territNameExists = true;
                    }
                    if (column.Contains("address__v"))
                    {
                        adressExists = true;
                    }
                }
                if (!territNameExists)
                {
                    dataService.SelectFields.Add(territoryNameField);
                }
                if (!adressExists)
                {
                    dataService.SelectFields.Add("address__v");
                }
            }
            else if (ObjectName.Equals("address__v"))
            {
                // address__v rows always carry primary_cda__v and
                // MAddress.MyAccountsClassicViewFields, plus AddrEmailFields when that set is not
                // null.
                bool fieldExist = false;
                dataService.SelectFields = new HashSet<string>();
                foreach (String column in this.ListColumns)
                {
                    dataService.SelectFields.Add(column);
                    if (column.Contains("primary_cda__v"))
                    {
                        fieldExist = true;
                    }
                }
                if (!fieldExist)
                {
                    dataService.SelectFields.Add("primary_cda__v");
                }
                dataService.SelectFields.UnionWith(MAddress.MyAccountsClassicViewFields);
                if (MAddress.AddrEmailFields != null)
                {
                    dataService.SelectFields.UnionWith(MAddress.AddrEmailFields);
                }
            }
            else if (ObjectName.Equals("product_metrics__v"))
            {
                // product_metrics__v rows always carry products__v and detail_group__v, and
                // modified_date__v is added unconditionally.
                bool isProductsColumnExist = false;
                bool isDetailGroupColumnExist = false;

                dataService.SelectFields = new HashSet<string>();
                string productsField = "products__v";
                string detailGroupField = "detail_group__v";
                foreach (String column in this.ListColumns)
                {
                    dataService.SelectFields.Add(column);
                    if (column.Contains(productsField))
                    {
                        isProductsColumnExist = true;
                    }
                    if (column.Contains(detailGroupField))
                    {
                        isDetailGroupColumnExist = true;
                    }
                }
                if (!isProductsColumnExist)
                {
                    dataService.SelectFields.Add(productsField);
                }

                if (!isDetailGroupColumnExist)
                {
                    dataService.SelectFields.Add(detailGroupField);
                }

                dataService.SelectFields.Add("modified_date__v");
            }
            else
            {
                dataService.SelectFields = this.ListColumns;
            }

            // The order of rewrites matters. Placeholders are filled first, so an inserted owner
            // test becomes a like test along with every other " = '". "!= null" must become IS NOT
            // NULL before bare " null" turns into ''. The multi-picklist expansion runs last, so
            // the exact-match " = '" terms it produces stay equality tests.
            if (!string.IsNullOrEmpty(WhereClause))
            {
                string expression = WhereClause;
                if (expression.IndexOf(PartTerr) >= 0)
                {
                    // With no view definition, the placeholder is handled as an empty territory
                    // list.
                    if (viewDfn != null && !string.IsNullOrEmpty(viewDfn.QueryTerrList))
                    {
                        // Every occurrence of the placeholder text is replaced by the view's
                        // territory list.
                        expression = expression.Replace(PartTerr, viewDfn.QueryTerrList);
                    }
                    else
                    {
                        expression = expression.Replace(PartTerrIn, PartTerrInReplacement);
                    }
                }

                if (expression.Contains(":ownerid__v"))
                {
                    // The current user's id is quoted, with any single quotes in it doubled. A
                    // null id becomes an empty quoted string.
                    expression = expression.Replace(":ownerid__v", "'" + _metadataProvider.GetUserInfo().userId?.Replace("'", "''") + "'");
                }
                else if (ObjectName.Equals("account__v") && viewDfn != null && viewDfn.ShouldSearchAccountsUserOwn)
                {
                    // Views limited to the user's own accounts get an owner test appended, but
                    // only when the clause has no owner placeholder of its own.
                    expression = expression + " and ownerid__v = '" + _metadataProvider.GetUserInfo().userId?.Replace("'", "''") + "'";
                }
                expression = expression.Replace("!= null", " IS NOT NULL");
                expression = Utils.MyAccountsUtils.ReplaceEqualNullStringInWhereClause(expression);
                // A lower-case " null" left after the two null rewrites becomes an empty string
                // literal. IS NOT NULL is untouched because Replace is case-sensitive.
                expression = expression.Replace(" null", " ''");
                // Every " = '" string equality, including an appended owner test, becomes a like
                // test.
                expression = expression.Replace(" = '", " like '");
                expression = ProcessMultiPicklistWhereClause(expression);
                dataService.WhereClause = expression;
            }
            else if (ObjectName.Equals("account__v") && viewDfn != null && viewDfn.ShouldSearchAccountsUserOwn)
            {
                // With no where clause, an own-accounts view still filters by owner. This path
                // skips the rewrites above, so the test stays an equality.
                dataService.WhereClause = "ownerid__v = '" + _metadataProvider.GetUserInfo().userId?.Replace("'", "''") + "'";
            }

            foreach (var item in ListReferences)
            {
                // Children receive the same view definition, and each is attached as a parent
                // under its RelationName.
                IDataService dataServiceChild = item.GetDataService(viewDfn);
                if (dataServiceChild != null)
                {
                    dataService.AddParent(item.RelationName, dataServiceChild);
                }
            }
            return dataService;
        }

        public IDataService GetDataServcieForChildAccount(AccountViewDefn viewDfn)
        {
            return DataServiceFactory.GetInstance();
        }

        /// <summary>
        /// Expands "field includes (values)" and "field excludes (values)" into plain comparisons
        /// against a semicolon-separated list. For includes ('a') on x__v, the result is " (x__v =
        /// 'a' OR x__v LIKE 'a;%' OR x__v LIKE '%;a;%' OR x__v LIKE '%;a') " followed by the rest
        /// of the clause. Excludes wraps the same group in (NOT ...), and several values are joined
        /// with OR.
        /// </summary>
        string ProcessMultiPicklistWhereClause(string whereClause)
        {
            string[] operators = { PartIncludesWithSpace, PartExcludesWithSpace };
            foreach (string op in operators)
            {
                bool isExcludes = op.Equals(PartExcludesWithSpace);
                // Each pass rewrites one occurrence, and the loop ends once the operator is gone.
                // If the operator occurs more than once, Split yields over two parts and the
                // clause is left unexpanded.
                while (whereClause.IndexOf(op) >= 0)
                {
                    string[] parts = whereClause.Split(new string[] { op }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length != 2) break;
                    string[] prefixParts = GetMultiPicklistClausePrefixParts(parts[0]);
                    string[] postfixParts = GetMultiPicklistClausePostfixParts(parts[1]);
                    // Stops without change when no field name or no parenthesised value list can
                    // be found.
                    if (string.IsNullOrEmpty(prefixParts[1]) || string.IsNullOrEmpty(postfixParts[0])) break;
                    string[] values = postfixParts[0].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(v => v.Trim()).ToArray();
                    if (values.Length == 0) break;

                    StringBuilder strBuilder = new StringBuilder();
                    strBuilder.Append(prefixParts[0]);
                    if (isExcludes)
                    {
                        strBuilder.Append(" (NOT ");
                    }
                    strBuilder.Append(" (");

                    bool isFirst = true;
                    foreach (string valueStr in values)
                    {
                        string underQuotesValue = string.Empty;
                        // A value in single quotes loses only its outer quotes; an unquoted value
                        // has all its quotes removed.
                        if (valueStr.StartsWith("'") && valueStr.EndsWith("'"))
                            underQuotesValue = valueStr.Substring(1, valueStr.Length - 2);
                        else
                            underQuotesValue = valueStr.Replace("'", "");

                        if (!isFirst) strBuilder.Append(" OR ");
                        isFirst = false;
                        strBuilder.Append($"{prefixParts[1]} = '{underQuotesValue}' OR {prefixParts[1]} LIKE '{underQuotesValue};%' OR {prefixParts[1]} LIKE '%;{underQuotesValue};%' OR {prefixParts[1]} LIKE '%;{underQuotesValue}'");
                    }
                    strBuilder.Append(")");

                    if (isExcludes)
                    {
                        strBuilder.Append(")");
                    }
                    strBuilder.Append(" ");
                    strBuilder.Append(postfixParts[1]);
                    whereClause = strBuilder.ToString();
                }
            }

            return whereClause;
        }

        /// <summary>
        /// Splits the text before the operator at its last space: the final word is the field name
        /// and the rest is the preceding clause. For example, "a = 1 and x__v" gives "a = 1 and"
        /// and "x__v".
        /// </summary>
        string[] GetMultiPicklistClausePrefixParts(string component)
        {
            string[] result = { "", "" };

            component = component.Trim();
            var pos = component.LastIndexOf(' ');
            if (pos >= 0)
            {
                result[0] = component.Substring(0, pos).Trim();
                result[1] = component.Substring(pos + 1).Trim();
            }
            else
                result[1] = component;

            return result;
        }

        /// <summary>
        /// Splits the text after the operator into the value list inside the leading parentheses
        /// and the remainder after the first ')'. Text that does not start with '(' or has no ')'
        /// counts wholly as remainder with an empty value list, which makes the caller stop. "()"
        /// also gives an empty list.
        /// </summary>
        string[] GetMultiPicklistClausePostfixParts(string component)
        {
            string[] result = { "", "" };

            component = component.Trim();
            var pos = component.IndexOf(')');
            if (string.IsNullOrEmpty(component) || component[0] != '(' || pos < 0)
            {
                result[1] = component;
            }
            else
            {
                if (pos > 1)
                {
                    result[0] = component.Substring(1, pos - 1).Trim();
                }
                result[1] = component.Substring(pos + 1).Trim();
            }

            return result;
        }

        /// <summary>
        /// Parses in stages: drop everything up to SELECT, split off the where clause at the first
        /// WHERE, split off the FROM target, resolve ObjectName, rewrite typed comparisons, then
        /// collect and validate columns. objName and relName seed the names, but the FROM target
        /// can replace them.
        /// </summary>
        public SoqlParts(string soql, string[] extraColumns, string objName = null, string relName = null)
        {
            soql = soql.Trim();

            this.ObjectName = objName;
            this.RelationName = relName;

            int indexSelect = soql.IndexOf(PartSelect, StringComparison.CurrentCultureIgnoreCase);
            // Without SELECT, the part keeps only the given names and has no columns, where clause
            // or children.
            if (indexSelect < 0) return;

            soql = soql.Substring(indexSelect + PartSelect.Length).Trim();
            int indexWhere = soql.IndexOf(PartWhere, StringComparison.CurrentCultureIgnoreCase);
            if (indexWhere >= 0)
            {
                string whereClause = soql.Substring(indexWhere + PartWhere.Length).Trim() + " ";
                // Unquoting and then requoting leaves both true and 'true' quoted exactly once;
                // false gets the same treatment.
                whereClause = whereClause.Replace("'true'", "true").Replace("true", "'true'");
                whereClause = whereClause.Replace("'false'", "false").Replace("false", "'false'");
                WhereClause = FixDateWhereClause(whereClause);
                soql = soql.Substring(0, indexWhere).Trim();
            }

            int PartFromIndex = soql.IndexOf(PartFrom, StringComparison.CurrentCultureIgnoreCase);
            string partFrom = "";
            if (PartFromIndex >= 0)
            {
                partFrom = soql.Substring(PartFromIndex + PartFrom.Length).Trim();
                soql = soql.Substring(0, PartFromIndex).Trim();
                // Only account__v is taken directly as the object. Any other target becomes
                // RelationName and is resolved through account__v fields with a matching outbound
                // relationship name, where the last match wins. If ObjectName is still empty, a
                // relationship suffix is converted to the field suffix, or else the target itself
                // is used.
                if (partFrom.Equals("account__v"))
                {
                    ObjectName = partFrom;
                }
                else
                {
                    RelationName = partFrom;
                    IEnumerable<Field> fields = _metadataProvider.GetObjectFields("account__v");
                    foreach (Field field in fields)
                    {
                        if (field.RelationshipOutboundName == RelationName && !string.IsNullOrEmpty(field.ReferenceTo))
                        {
                            ObjectName = field.ReferenceTo;
                        }
                    }
                    if (string.IsNullOrEmpty(ObjectName))
                    {
                        if (ConstantsAPI.EndsWithRelationshipSuffix(partFrom))
                        {
                            ObjectName = ApiNameSuffixHelper.ConvertRelationshipToFieldSuffix(partFrom);
                        }
                        else
                        {
                            ObjectName = partFrom;
                        }
                    }
                }
            }

            // Without a resolved object, no columns or children are collected.
            if (string.IsNullOrEmpty(ObjectName))
                return;

            // Rewriting typed comparisons needs the object so that field types can be looked up.
            if (!string.IsNullOrEmpty(ObjectName) && !string.IsNullOrEmpty(WhereClause))
            {
                // Convert to proper type
                WhereClause = FixDataTypeInWhereClause(WhereClause.Trim(), ObjectName);
            }

            // Keys are upper-cased names, so a column repeated in different casing is kept once,
            // in the spelling seen first.
            Dictionary<string, string> dictList = new Dictionary<string, string>();

            string[] indivColumns = soql.Split(',');
            // Columns come from the select list, then extraColumns (null is skipped), then id and
            // name__v, so every part requests those two when they exist. account__v also requests
            // four more account fields.
            List<string[]> columnsColSoql = new List<string[]>() { indivColumns, extraColumns, new string[] { "id", "name__v" } };

            if ("account__v" == ObjectName)
            {
                columnsColSoql.Add(new string[] { "formatted_name__v", "furigana__v", "ispersonaccount__v", "approved_email_opt_type__v" });
            }

            foreach (var columns in columnsColSoql)
            {
                if (columns == null || columns.Length == 0) continue;

                foreach (var column in columns)
                {
                    string val = column.Trim();
                    if (string.IsNullOrEmpty(val)) continue;
                    // toLabel(x) is unwrapped to x by dropping the 8-character prefix and the
                    // final ')'. The prefix check is case-sensitive.
                    if (val.StartsWith("toLabel("))
                        val = val.Substring(8, val.Length - 9);
                    if (!dictList.ContainsKey(val.ToUpper()))
                    {
                        // A column is kept only when metadata reports it on ObjectName.
                        if (_metadataProvider.DoesFieldExist(ObjectName, val))
                        {
                            dictList.Add(val.ToUpper(), val);

                            Field field = _metadataProvider.GetFieldDefn(ObjectName, val, true);
                            // A lookup field that has a relationship name and a target object adds
                            // one child part for that relationship, unless one already exists.
                            if (field != null
                                && !string.IsNullOrEmpty(field.RelationshipOutboundName)
                                && !string.IsNullOrEmpty(field.ReferenceTo)
                                && FindByRelationName(ListReferences, field.RelationshipOutboundName) == null)
                            {
                                string refObjectName = string.Empty;
                                if ("ownerid__v" == field.Name && string.Equals(field.ReferenceTo, "user__sys"))
                                {
                                    refObjectName = "user__sys";
                                }
                                else
                                {
                                    refObjectName = field.ReferenceTo;
                                }
                                // The child parses "Select id, Name From <relationship>". Its
                                // constructor can replace refObjectName with the target of a
                                // matching account__v relationship.
                                this.ListReferences.Add(new SoqlParts("Select id, Name From " + field.RelationshipOutboundName, null, refObjectName, field.RelationshipOutboundName));
                            }
                        }
                        else
                        {
                            // check this column are a parent field
                            string[] parts = val.Split('.');
                            // A dotted column such as rel.col is not kept itself. If rel is an
                            // outbound relationship of ObjectName, a child for that relationship
                            // is added instead, and it queries only its id and name columns.
                            // Segments after the second are ignored.
                            if (parts.Length > 1)
                            {
                                // relation name, are outboundname
                                string refRelName = parts[0];
                                string refColName = parts[1];

                                // find the reference object
                                if (!string.IsNullOrEmpty(refRelName) && !string.IsNullOrEmpty(refColName))
                                {
                                    foreach (Field field in _metadataProvider.GetObjectFields(ObjectName))
                                    {
                                        if (field.RelationshipOutboundName == refRelName)
                                        {
                                            if (FindByRelationName(this.ListReferences, field.RelationshipOutboundName) == null)
                                            {
                                                string refObjectName = string.Empty;
                                                if ("ownerid__v" == field.Name && string.Equals(field.ReferenceTo, "user__sys"))
                                                {
                                                    refObjectName = "user__sys";
                                                }
                                                else
                                                {
                                                    refObjectName = field.ReferenceTo;
                                                }
                                                // if the reference object is found, we added into the retrieve list
                                                this.ListReferences.Add(new SoqlParts("Select id, Name From " + refRelName, null, refObjectName, field.RelationshipOutboundName));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // ListColumns receives the original spellings from the dictionary; as a set, it has no
            // order guarantee.
            foreach (KeyValuePair<string, string> pair in dictList)
            {
                this.ListColumns.Add(pair.Value);
            }
        }

        /// <summary>
        /// Returns the first part whose ObjectName equals objName exactly, or null. A null or empty
        /// objName always yields null, and null entries are skipped.
        /// </summary>
        public static SoqlParts FindByObjectName(List<SoqlParts> list, string objName)
        {
            SoqlParts ele = null;
            foreach (var item in list)
            {
                if (!string.IsNullOrEmpty(objName))
                {
                    if (objName == item?.ObjectName)
                    {
                        ele = item;
                        break;
                    }
                }
            }
            return ele;
        }

        /// <summary>
        /// Same lookup by RelationName. The constructor uses it to avoid adding two children for
        /// one relationship.
        /// </summary>
        public static SoqlParts FindByRelationName(List<SoqlParts> list, string relName)
        {
            SoqlParts ele = null;
            foreach (var item in list)
            {
                if (!string.IsNullOrEmpty(relName))
                {
                    if (relName == item?.RelationName)
                    {
                        ele = item;
                        break;
                    }
                }
            }
            return ele;
        }

    }
}
