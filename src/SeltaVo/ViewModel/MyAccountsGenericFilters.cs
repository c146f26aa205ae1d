/*
 * Builds expression trees that filter and sort rows of type T for the My Accounts list. Public Add
 * overloads resolve a dotted field path through field metadata, convert the comparison text into
 * typed values or display strings, and hand them to private Add overloads. Those compare either a
 * property reached from the row or the row's DisplayColumnFields entry for the column key. Each
 * criterion is ANDed into the shared _bodyFilter, so repeated calls narrow one filter.
 * GetSortExpression picks a string or typed sort key, and the typed path stores null tests that
 * the two sort getters return.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq.Expressions;
using System.Reflection;
using System.Linq;
using SeltaVo.Model;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Common.Localization;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using SeltaVo.Metadata;
using SeltaVo.Localization;
using SeltaVo.Service;
using System.Globalization;

namespace SeltaVo.ViewModel
{
    /// <summary>
    /// Custom filter and sort expressions for the My Accounts list
    /// </summary>
    public class MyAccountsGenericFilters<T> : GenericFilters<T>
    {
        /// <summary>
        /// Predicate body that is true when a custom field read through CustomFields is null. It is
        /// set only by the typed operator Add, joined with the filter built up to that point, and
        /// each such call replaces it. GetEqualNullExpression wraps it into a lambda.
        /// </summary>
        private Expression _bodyFilterEqualNull;
        /// <summary>
        /// Not-null test on the object that holds a non-string sort key. It is written by
        /// GetSortExpressionByNonStringType and read back by GetSortNotNullExpression, so it
        /// reflects the most recent GetSortExpression call that reached a child account, TSF or
        /// three-segment relation path.
        /// </summary>
        private Expression _sortNotNull;
        /// <summary>
        /// Matching equals-null test on the same object. It is left at its previous value when a
        /// sort resolves to a string sort or to the None filter type.
        /// </summary>
        private Expression _sortNull;

        /// <summary>
        /// Resolved once per instance from the service locator while the object is constructed, so
        /// the locator must be configured before any filter object is created. Every path lookup in
        /// the Add and sort methods goes through this provider.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public MyAccountsGenericFilters() : base() { }

        /// <summary>
        /// Gets equal null filter expression
        /// </summary>
        /// <returns></returns>
        public Expression<Func<T, bool>> GetEqualNullExpression()
        {
            // Null means no typed Add call has produced a custom-field null test on this instance,
            // so the caller gets no predicate at all rather than one built from an empty body.
            if (_bodyFilterEqualNull == null)
                return null;
            // Uses the same parameter expression as the main filter, so both lambdas can be
            // applied to the same rows.
            return Expression.Lambda<Func<T, bool>>(_bodyFilterEqualNull, _paramExp);
        }

        #region Add methods
        /// <summary>
        /// Public entry point for operator filters. fieldName is a dotted path matched against
        /// metadata in this order: a relationship path from the child account, a
        /// childaccount_tsf__v field, a product_metrics__v field, and otherwise a child account
        /// field. comparisonValue may hold several values separated by ',,'. A path that metadata
        /// does not resolve adds nothing and raises nothing.
        /// </summary>
        public void Add(string colKey, string fieldName, ExpressionType comparisonOperator, string comparisonValue, bool isHiddenCriteriaColumn)
        {
            // The operator check runs outside the try block. An unsupported operator such as
            // ExpressionType.Add therefore throws NotSupportedException to the caller instead of
            // being logged and ignored.
            switch (comparisonOperator)
            {
                case ExpressionType.Equal:
                case ExpressionType.GreaterThan:
                case ExpressionType.GreaterThanOrEqual:
                case ExpressionType.LessThan:
                case ExpressionType.LessThanOrEqual:
                case ExpressionType.NotEqual:
                    break;
                default:
                    throw new NotSupportedException($"Operator {comparisonOperator.ToString()} is not supported in MyAccountsGenericFilters.Add");
            }

            // From here on, any exception, including one from the metadata lookups, is logged with
            // Logger.Critical and not rethrown. A bad path or value therefore leaves the caller
            // with no sign that the criterion was not added.
            try
            {
                if (!string.IsNullOrEmpty(fieldName))
                {
                    // For example, 'a.b.c' splits into three segments. A name without dots gives a
                    // one-element array, which fails every test below except the final child
                    // account branch.
                    string[] parts = fieldName.Split('.');
                    if (parts != null && parts.Length > 0)
                    {
                        // A first segment that passes the relationship-suffix check names a lookup
                        // on child_account__v. At least one more segment is needed to name the
                        // target field.
                        if (ConstantsAPI.EndsWithRelationshipSuffix(parts[0]) && parts.Length > 1)
                        {
                            // Takes the first child_account__v field whose outbound relationship
                            // name equals the first segment and that references another object. If
                            // no such field exists, the whole path is dropped silently.
                            global::Metadata.SeltaVo.Metadata.VaultObject.Field refField = _metadataProvider.GetObjectFields("child_account__v").Where(x => (x.RelationshipOutboundName == parts[0]) && (!string.IsNullOrEmpty(x.ReferenceTo))).FirstOrDefault();
                            if (refField != null)
                            {
                                // Three or more segments with a relationship-suffixed second
                                // segment mean a field on a child object of the referenced object
                                // (Parent_Relation_Child). Otherwise the second segment is read as
                                // a field of account__v.
                                if (ConstantsAPI.EndsWithRelationshipSuffix(parts[1]) && parts.Length > 2)
                                {
                                    // Looks up the child relationship named by the second segment
                                    // on the object that refField references. The null-conditional
                                    // operators turn a missing describe result or relationship
                                    // list into a skipped filter instead of an exception.
                                    global::Metadata.SeltaVo.Metadata.VaultObject.ChildRelationship childRelationship = _metadataProvider.GetDescribeObjectResult(refField.ReferenceTo)?.ChildRelationships?.Where(x => x.Name == parts[1]).FirstOrDefault();
                                    if (childRelationship != null)
                                    {
                                        // The third segment is resolved on the child
                                        // relationship's object, and its metadata type decides how
                                        // the comparison text is converted.
                                        global::Metadata.SeltaVo.Metadata.VaultObject.Field field = _metadataProvider.GetObjectField(parts[2], childRelationship.ChildObject, true);
                                        if (field != null)
                                        {
                                            bool useDisplayColumns = false;
                                            // useDisplayColumns comes back true for text-like
                                            // fields unless the column is a hidden criteria
                                            // column. It decides between a typed comparison on the
                                            // row's objects and a string comparison on
                                            // DisplayColumnFields[colKey].
                                            List<object> convertedValues = ConvertComparisonValue(comparisonValue, field, isHiddenCriteriaColumn, out useDisplayColumns);
                                            Add(colKey, fieldName, comparisonOperator, convertedValues, MyAccountsFilterType.Parent_Relation_Child, useDisplayColumns);
                                        }
                                    }
                                }
                                else
                                {
                                    // Two-segment relationship paths, and longer ones whose second
                                    // segment fails the suffix check, take the field from
                                    // account__v. The private Add later reaches it through the
                                    // row's first-segment object and that object's account__v
                                    // property.
                                    global::Metadata.SeltaVo.Metadata.VaultObject.Field field = _metadataProvider.GetObjectField(parts[1], "account__v", true);
                                    if (field != null)
                                    {
                                        bool useDisplayColumns = false;
                                        List<object> convertedValues = ConvertComparisonValue(comparisonValue, field, isHiddenCriteriaColumn, out useDisplayColumns);
                                        // fieldName is passed on unchanged. The private Add takes
                                        // its first segment as the row property and its second as
                                        // the account field.
                                        Add(colKey, fieldName, comparisonOperator, convertedValues, MyAccountsFilterType.Parent_Relation, useDisplayColumns);
                                    }
                                }
                            }
                        }
                        else if (parts[0] == "childaccount_tsf__v" && parts.Length == 2)
                        {
                            // Exactly two segments starting with childaccount_tsf__v; the second
                            // segment is a field of that object.
                            global::Metadata.SeltaVo.Metadata.VaultObject.Field field = _metadataProvider.GetObjectField(parts[1], "childaccount_tsf__v", true);
                            if (field != null)
                            {
                                bool useDisplayColumns = false;
                                List<object> convertedValues = ConvertComparisonValue(comparisonValue, field, isHiddenCriteriaColumn, out useDisplayColumns);
                                // The unchanged name, for example 'childaccount_tsf__v.f', is read
                                // by the private Add as row.childaccount_tsf__v.f or, failing
                                // that, through GetFieldAccessExpression.
                                Add(colKey, fieldName, comparisonOperator, convertedValues, MyAccountsFilterType.ChildAccount_TSF_vod, useDisplayColumns);
                            }
                        }
                        else if (parts[0] == "product_metrics__v" && parts.Length > 2)
                        {
                            // product_metrics__v paths need a third segment, which the private Add
                            // uses as the key into the row's product metrics dictionary. The
                            // second segment is the metric field looked up here.
                            global::Metadata.SeltaVo.Metadata.VaultObject.Field field = _metadataProvider.GetObjectField(parts[1], "product_metrics__v", true);
                            if (field != null)
                            {
                                bool useDisplayColumns = false;
                                // Passing true forces typed conversion, with Boolean values parsed
                                // by ValueToBoolean, and keeps useDisplayColumns false. Together
                                // with the false on the next line, product metrics filters never
                                // fall back to DisplayColumnFields.
                                List<object> convertedValues = ConvertComparisonValue(comparisonValue, field, true, out useDisplayColumns);
                                Add(colKey, fieldName, comparisonOperator, convertedValues, MyAccountsFilterType.Product_Metrics_vod, false);
                            }
                        }
                        else
                        {
                            //If the parent isn't in the format of __r or __vr, we assume it is a child account field
                            global::Metadata.SeltaVo.Metadata.VaultObject.Field field = _metadataProvider.GetObjectField(parts[0], "child_account__v", true);
                            if (field != null)
                            {
                                bool useDisplayColumns = false;
                                List<object> convertedValues = ConvertComparisonValue(comparisonValue, field, isHiddenCriteriaColumn, out useDisplayColumns);
                                // The child_account__v prefix gives the private Add an
                                // object.field pair. For example, 'name__v' becomes
                                // 'child_account__v.name__v' and is read from
                                // row.child_account__v.
                                Add(colKey, "child_account__v." + fieldName, comparisonOperator, convertedValues, MyAccountsFilterType.Child_Account_vod, useDisplayColumns);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, so the stack trace of the failed metadata
                // lookup or conversion is not kept.
                Logger.Critical("Add method in MyAccountsGenericFilters", ex.Message);
            }
        }

        /// <summary>
        /// The function will set the filter params
        /// </summary>
        /// <param name="colKey">column key</param>
        /// <param name="fieldName">Field to be used in the filter</param>
        /// <param name="comparisonValue">Value to be used in the filter</param>
        /// <param name="methodName">methodName to be used in the filter</param>
        public void Add(string colKey, string fieldName, string comparisonValue, string methodName, bool isHiddenCriteriaColumn)
        {
            // Callers may pass only these five method names. The ordering names such as
            // GreaterThan reach the private method-name Add only through the typed operator Add,
            // which reroutes string values there. The check sits outside the try, so a rejected
            // name throws to the caller.
            if (methodName != "Contains" && methodName != "StartsWith" && methodName != "NotContain" && methodName != "Excludes" && methodName != "Includes")
            {
                throw new NotSupportedException($"Operator {methodName} is not supported in MyAccountsGenericFilters.Add");
            }

            // Path resolution follows the operator overload branch for branch. Only the final
            // private Add differs: it builds string method calls instead of binary operators.
            try
            {
                if (!string.IsNullOrEmpty(fieldName))
                {
                    string[] parts = fieldName.Split('.');
                    if (parts != null && parts.Length > 0)
                    {
                        if (ConstantsAPI.EndsWithRelationshipSuffix(parts[0]) && parts.Length > 1)
                        {
                            global::Metadata.SeltaVo.Metadata.VaultObject.Field refField = _metadataProvider.GetObjectFields("child_account__v").Where(x => (x.RelationshipOutboundName == parts[0]) && (!string.IsNullOrEmpty(x.ReferenceTo))).FirstOrDefault();
                            if (refField != null)
                            {
                                if (ConstantsAPI.EndsWithRelationshipSuffix(parts[1]) && parts.Length > 2)
                                {
                                    global::Metadata.SeltaVo.Metadata.VaultObject.ChildRelationship childRelationship = _metadataProvider.GetDescribeObjectResult(refField.ReferenceTo).ChildRelationships.Where(x => x.Name == parts[1]).FirstOrDefault();
                                    if (childRelationship != null)
                                    {
                                        // GetFieldDefn is called with the object name first and
                                        // the field name second. This is the reverse of the
                                        // argument order of the GetObjectField calls in the other
                                        // branches.
                                        global::Metadata.SeltaVo.Metadata.VaultObject.Field field = _metadataProvider.GetFieldDefn(childRelationship.ChildObject, parts[2], true);
                                        if (field != null)
                                        {
                                            bool useDisplayColumns = false;
                                            List<object> convertedValues = ConvertComparisonValue(comparisonValue, field, isHiddenCriteriaColumn, out useDisplayColumns);
                                            Add(colKey, fieldName, convertedValues, methodName, MyAccountsFilterType.Parent_Relation_Child, useDisplayColumns);
                                        }
                                    }
                                }
                                else
                                {
                                    global::Metadata.SeltaVo.Metadata.VaultObject.Field field = _metadataProvider.GetObjectField(parts[1], "account__v", true);
                                    if (field != null)
                                    {
                                        bool useDisplayColumns = false;
                                        List<object> convertedValues = ConvertComparisonValue(comparisonValue, field, isHiddenCriteriaColumn, out useDisplayColumns);
                                        Add(colKey, fieldName, convertedValues, methodName, MyAccountsFilterType.Parent_Relation, useDisplayColumns);
                                    }
                                }
                            }
                        }
                        else if (parts[0] == "childaccount_tsf__v" && parts.Length == 2)
                        {
                            global::Metadata.SeltaVo.Metadata.VaultObject.Field field = _metadataProvider.GetObjectField(parts[1], "childaccount_tsf__v", true);
                            if (field != null)
                            {
                                bool useDisplayColumns = false;
                                List<object> convertedValues = ConvertComparisonValue(comparisonValue, field, isHiddenCriteriaColumn, out useDisplayColumns);
                                Add(colKey, fieldName, convertedValues, methodName, MyAccountsFilterType.ChildAccount_TSF_vod, useDisplayColumns);
                            }
                        }
                        else if (parts[0] == "product_metrics__v" && parts.Length > 2)
                        {
                            global::Metadata.SeltaVo.Metadata.VaultObject.Field field = _metadataProvider.GetObjectField(parts[1], "product_metrics__v", true);
                            if (field != null)
                            {
                                bool useDisplayColumns = false;
                                // As in the operator overload, product metrics values are always
                                // converted as typed values and compared against the row's own
                                // objects, never against display strings.
                                List<object> convertedValues = ConvertComparisonValue(comparisonValue, field, true, out useDisplayColumns);
                                Add(colKey, fieldName, convertedValues, methodName, MyAccountsFilterType.Product_Metrics_vod, false);
                            }
                        }
                        else
                        {
                            global::Metadata.SeltaVo.Metadata.VaultObject.Field field = _metadataProvider.GetObjectField(parts[0], "child_account__v", true);
                            if (field != null)
                            {
                                bool useDisplayColumns = false;
                                List<object> convertedValues = ConvertComparisonValue(comparisonValue, field, isHiddenCriteriaColumn, out useDisplayColumns);
                                // With the same prefix, a StartsWith filter on 'name__v' ends as a
                                // StartsWith call on the child account's name__v property or on
                                // its custom field value.
                                Add(colKey, "child_account__v." + fieldName, convertedValues, methodName, MyAccountsFilterType.Child_Account_vod, useDisplayColumns);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Critical("Add method in MyAccountsGenericFilters", ex.Message);
            }
        }

        /// <summary>
        /// Splits the raw comparison text on ',,' and converts each piece according to the field's
        /// metadata type. For example, 'A,,B' yields two entries. The out flag reports whether the
        /// entries are display strings to compare against DisplayColumnFields or typed values to
        /// compare against the row's properties.
        /// </summary>
        private List<object> ConvertComparisonValue(string valueString, global::Metadata.SeltaVo.Metadata.VaultObject.Field field, bool isHiddenCriteriaColumn, out bool useDisplayColumns)
        {
            List<object> retval = new List<object>();
            useDisplayColumns = false;
            // Null or empty input returns null rather than an empty list. Both routing Add
            // overloads treat null as "add nothing".
            if (string.IsNullOrEmpty(valueString))
            {
                return null;   
            }
            try
            {
                // StringSplitOptions.None keeps empty pieces, so 'A,,' gives 'A' and an empty
                // string, and the empty piece is converted like any other value.
                string[] comparisonValues = valueString.Split(new string[] { ",," }, StringSplitOptions.None);
                if (comparisonValues != null && comparisonValues.Length > 0)
                {
                    foreach (string value in comparisonValues)
                    {
                        string convertedValue = value;
                        // Date and DateTime fields share one conversion,
                        // LocalizationUtils.TargetStringToSourceDate with the invariant culture.
                        if (field.Type == global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.Date || field.Type == global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.DateTime)
                        {
                            retval.Add(LocalizationUtils.TargetStringToSourceDate(convertedValue, CultureInfo.InvariantCulture));
                        }
                        else if (field.Type == global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.Number)
                        {
                            bool isNegativeValue = false;
                            if (field.IsCurrency)
                            {
                                //When convert back to source format, the negative currency value will be at the beginning of the value. For example: "-$100"
                                string regroupedValue = convertedValue.Trim();
                                // A currency value in parentheses is treated as negative. For
                                // example, '(100)' is reduced to '100' with isNegativeValue set,
                                // and the sign is applied after parsing. The Length > 2 test
                                // leaves '()' untouched.
                                if (regroupedValue.StartsWith("(") && regroupedValue.EndsWith(")") && regroupedValue.Length > 2)
                                {
                                    convertedValue = regroupedValue.Substring(1, regroupedValue.Length - 2);
                                    isNegativeValue = true;
                                }
                            }
                            // Scale 0 means a whole number, parsed as Int64. Any other scale is
                            // parsed as a decimal with that scale.
                            if (field.Scale == 0)
                            {
                                //1) Validate int(1) or bigint(21474836470) has converted for currency field
                                //2) The below is to validate MaxInt issue happen on WindowsMobile(32 bits)
                                var result = field.IsCurrency ? ValueFormatter.ValueToInt64(convertedValue, CultureInfo.InvariantCulture) : ValueFormatter.ValueToInt64ForCurrencyField(convertedValue, CultureInfo.InvariantCulture);
                                if (result != null)
                                {
                                    if (field.IsCurrency && isNegativeValue)
                                        result = -result;

                                    // Precision 9 or less is narrowed to int, and larger
                                    // precisions keep the Int64 result. The value's runtime type
                                    // later selects the nullable type the field accessor is
                                    // converted to, so '123' with precision 9 compares as int? and
                                    // with precision 18 as long?.
                                    if (field.Precision <= 9)
                                    {
                                        retval.Add((int)result);
                                    }
                                    else
                                    {
                                        retval.Add(result);
                                    }
                                }
                                else
                                {
                                    // A null parse result is added as it is.
                                    retval.Add(result);
                                }
                            }
                            else
                            {
                                var result = field.IsCurrency ? ValueFormatter.ValueToDecimal(convertedValue, CultureInfo.InvariantCulture, field.Scale) : ValueFormatter.ValueToDecimalForCurrencyField(convertedValue, CultureInfo.InvariantCulture, field.Scale);
                                // The sign taken from parentheses is applied only to currency
                                // fields and only when parsing succeeded.
                                if (result != null && field.IsCurrency && isNegativeValue)
                                    result = -result;
                                retval.Add(result);
                            }
                        }
                        else if (field.Type == global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.Boolean)
                        {
                            // Hidden criteria columns compare the typed boolean. Visible columns
                            // compare display text, normalised to 'True' or 'False' whatever the
                            // case of the input.
                            if (isHiddenCriteriaColumn)
                            {
                                retval.Add(ValueFormatter.ValueToBoolean(convertedValue));
                            }
                            else
                            {
                                // Text other than true or false, in any case, adds no entry, but
                                // useDisplayColumns is still set to true below.
                                if (convertedValue.ToUpper() == "TRUE")
                                    retval.Add("True");
                                else if (convertedValue.ToUpper() == "FALSE")
                                    retval.Add("False");
                                useDisplayColumns = true;
                            }
                        }
                        else if (field.Type == global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.Picklist && field.Multivalue)
                        {
                            // Multi-value picklist text is kept raw and leaves useDisplayColumns
                            // as it was. It is therefore matched against the field itself, where
                            // Includes and Excludes look for it between ';' separators.
                            retval.Add(convertedValue);
                        }
                        else
                        {
                            //For other field type, variable: useDisplayColumns should be true, to retrieve the data from DataEntryDisplayREsults.DisplayColumnFields.
                            retval.Add(convertedValue);
                            useDisplayColumns = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure partway through keeps the values converted so far. The partial list is
                // returned, not null.
                Logger.Critical("ConvertComparisonValue method in MyAccountsGenericFilters", ex.Message);
            }
            // Hidden criteria columns always use typed comparison and override any true set in the
            // loop. The flag is one value for the whole list, so a single text piece sets it for
            // every entry.
            if (isHiddenCriteriaColumn)
                useDisplayColumns = false;
            return retval;
        }

        /// <summary>
        /// Routes the converted values: typed values go to the field-based Add, and display strings
        /// go to the DisplayColumnFields Add keyed by colKey. A null or empty list adds nothing.
        /// </summary>
        private void Add(string colKey, string fieldName, ExpressionType comparisonOperator, List<object> comparisonValues, MyAccountsFilterType filterType, bool useDisplayColumns)
        {
            if (comparisonValues != null && comparisonValues.Count > 0)
            {
                if (!useDisplayColumns)
                    Add(fieldName, comparisonOperator, comparisonValues, filterType);
                else
                {
                    // The display path is taken only when the first value is a string. All entries
                    // are then cast to string for the dictionary comparison.
                    if (comparisonValues.FirstOrDefault().GetType() == typeof(string))
                    {
                        var newComparisonValues = comparisonValues.Select(x => (string)x).ToList();
                        Add(colKey, comparisonOperator, newComparisonValues);
                    }
                }
            }
        }

        /// <summary>
        /// Same routing as the operator overload, for method-name filters.
        /// </summary>
        private void Add(string colKey, string fieldName, List<object> comparisonValues, string methodName, MyAccountsFilterType filterType, bool useDisplayColumns)
        {
            if (comparisonValues != null && comparisonValues.Count > 0)
            {
                if (!useDisplayColumns)
                    Add(fieldName, comparisonValues, methodName, filterType);
                else
                {
                    if (comparisonValues.FirstOrDefault().GetType() == typeof(string))
                    {
                        var newComparisonValues = comparisonValues.Select(x => (string)x).ToList();
                        Add(colKey, newComparisonValues, methodName);
                    }
                }
            }
        }

        /// <summary>
        /// Compares the row's DisplayColumnFields entry for colKey with each value. For example,
        /// colKey 'a.b', Equal and values 'X' and 'Y' add DisplayColumnFields.ContainsKey('a.b')
        /// &amp;&amp; (DisplayColumnFields['a.b'] == 'X' || DisplayColumnFields['a.b'] == 'Y') to
        /// the filter.
        /// </summary>
        private void Add(string colKey, ExpressionType comparisonOperator, List<string> comparisonValues)
        {
            if (comparisonValues == null)
                return;
            try
            {
                //Validate if the DisplayColumnFields collection has the key
                if (!string.IsNullOrEmpty(colKey) && colKey.Contains('.'))
                {
                    // A null colKey or one without a dot adds nothing. T must expose a
                    // DisplayColumnFields property; otherwise Expression.Property throws, and the
                    // catch logs it.
                    Expression nameProperty = Expression.Property(_paramExp, "DisplayColumnFields");
                    Expression constant = Expression.Constant(colKey, typeof(string));
                    // The ContainsKey test is ANDed in before the indexer is used. AndAlso
                    // short-circuits left to right, so the lookup is never evaluated for rows that
                    // lack the column.
                    MethodInfo method = typeof(IDictionary<string, string>).GetMethod("ContainsKey", new Type[] { typeof(string) });
                    Expression containsKeyMethod = Expression.Call(nameProperty, method, constant);
                    // The first criterion starts the body, and later ones are ANDed onto it, so
                    // successive Add calls narrow the same filter.
                    if (_bodyFilter == null)
                        _bodyFilter = containsKeyMethod;
                    else
                        _bodyFilter = Expression.AndAlso(_bodyFilter, containsKeyMethod);

                    // From here on, nameProperty is the string DisplayColumnFields[colKey].
                    nameProperty = Expression.MakeIndex(nameProperty, typeof(IDictionary<string, string>).GetProperty("Item"), new[] { Expression.Constant(colKey) });
                    BinaryExpression finalExp = null;
                    foreach (var val in comparisonValues)
                    {
                        // Each value becomes a string constant, compared with the entry through
                        // the chosen operator.
                        Expression cosntant = Expression.Constant(val, val.GetType());
                        BinaryExpression exp = Expression.MakeBinary(comparisonOperator, nameProperty, cosntant);
                        if (finalExp == null)
                        {
                            finalExp = exp;
                            continue;
                        }
                        // Equal joins the values with OrElse, so any one of them matches. Other
                        // operators join with AndAlso, so NotEqual with 'X' and 'Y' requires the
                        // entry to differ from both.
                        if (comparisonOperator == ExpressionType.Equal)
                            finalExp = Expression.OrElse(finalExp, exp);
                        else
                            finalExp = Expression.AndAlso(finalExp, exp);
                    }

                    // The joined comparison is ANDed after the ContainsKey test, so earlier
                    // criteria, the key test and the comparison must all hold.
                    if (_bodyFilter == null)
                        _bodyFilter = finalExp;
                    else
                        _bodyFilter = Expression.AndAlso(_bodyFilter, finalExp);
                }
            }
            catch (Exception ex)
            {
                Logger.Critical("Add private method in MyAccountsGenericFilters", ex.Message);
            }
        }

        /// <summary>
        /// Method-name counterpart over DisplayColumnFields[colKey]: each value becomes a string
        /// method call on the entry. Contains and StartsWith join values with OrElse. NotContain
        /// calls Contains, negates it and joins with AndAlso, so values 'X' and 'Y' keep only rows
        /// whose entry contains neither.
        /// </summary>
        private void Add(string colKey, List<string> comparisonValues, string methodName)
        {
            if (comparisonValues == null)
                return;
            try
            {
                //Validate if the DisplayColumnFields collection has the key
                if (!string.IsNullOrEmpty(colKey) && colKey.Contains('.'))
                {
                    Expression nameProperty = Expression.Property(_paramExp, "DisplayColumnFields");
                    Expression constant = Expression.Constant(colKey, typeof(string));
                    MethodInfo method = typeof(IDictionary<string, string>).GetMethod("ContainsKey", new Type[] { typeof(string) });
                    Expression containsKeyMethod = Expression.Call(nameProperty, method, constant);
                    if (_bodyFilter == null)
                        _bodyFilter = containsKeyMethod;
                    else
                        _bodyFilter = Expression.AndAlso(_bodyFilter, containsKeyMethod);

                    nameProperty = Expression.MakeIndex(nameProperty, typeof(IDictionary<string, string>).GetProperty("Item"), new[] { Expression.Constant(colKey) });
                    Expression finalExp = null;
                    foreach (var val in comparisonValues)
                    {
                        Expression cosntant = Expression.Constant(val, val.GetType());
                        // NotContain has no string method of its own, so Contains is looked up
                        // here and negated below.
                        MethodInfo containsMethod = typeof(string).GetMethod(methodName == "NotContain" ? "Contains" : methodName, new Type[] { typeof(string) });
                        Expression compareMethod = Expression.Call(nameProperty, containsMethod, cosntant);
                        if (methodName == "NotContain")
                            compareMethod = Expression.Not(compareMethod);
                        if (finalExp == null)
                        {
                            finalExp = compareMethod;
                            continue;
                        }
                        if (methodName == "Contains" || methodName == "StartsWith")
                            finalExp = Expression.OrElse(finalExp, compareMethod);
                        else
                            finalExp = Expression.AndAlso(finalExp, compareMethod);
                    }

                    if (_bodyFilter == null)
                        _bodyFilter = finalExp;
                    else
                        _bodyFilter = Expression.AndAlso(_bodyFilter, finalExp);
                }
            }
            catch (Exception ex)
            {
                Logger.Critical("Add private method in MyAccountsGenericFilters", ex.Message);
            }
        }

        /// <summary>
        /// Typed comparison against a property reached from the row. fieldName is object.field,
        /// plus a third segment for relationship and product metrics paths, and the first segment
        /// must be a property of T. The accessor is built per filter type, then each value is
        /// compared, and the result is ANDed into the filter with the guards that make the accessor
        /// evaluable.
        /// </summary>
        private void Add(string fieldName, ExpressionType comparisonOperator, List<object> comparisonValues, MyAccountsFilterType filterType)
        {
            if (comparisonValues == null)
                return;
            try
            {
                // The string type has no ordering operators, so string values with ordering
                // operators go to the method-name Add instead. That overload calls the StringUtils
                // method of the same name, for example StringUtils.GreaterThan(field, value).
                if (comparisonValues.Count > 0 && comparisonValues[0].GetType() == typeof(string))
                {
                    if (comparisonOperator == ExpressionType.LessThan ||
                        comparisonOperator == ExpressionType.LessThanOrEqual ||
                        comparisonOperator == ExpressionType.GreaterThan ||
                        comparisonOperator == ExpressionType.GreaterThanOrEqual)
                    {
                        Add(fieldName, comparisonValues, comparisonOperator.ToString(), filterType);
                        return;
                    }
                }

                // Every name the public overloads pass here contains a dot. Relationship, TSF and
                // product metrics paths are dotted already, and plain child account names are
                // prefixed.
                if (!string.IsNullOrEmpty(fieldName) && fieldName.Contains('.'))
                {
                    string[] parts = fieldName.Split('.');
                    string objectName = parts[0], fieldApiName = parts[1];
                    Expression nameProperty = Expression.Property(_paramExp, objectName);

                    // The row's first-segment object must be non-null. This test is ANDed into the
                    // filter before any member of that object is read.
                    Expression nameNotNullExpression = Expression.NotEqual(nameProperty, Expression.Constant(null, typeof(object)));

                    Expression hasValueExp = null;
                    Expression nullCheckExp = null;
                    Expression equalNullExp = null;
                    BinaryExpression referencesNotHaveKeyExp = null;
                    Expression referenceValue = null;
                    Expression containsKeyVal = null;
                    if (_bodyFilter == null)
                        _bodyFilter = nameNotNullExpression;
                    else
                        _bodyFilter = Expression.AndAlso(_bodyFilter, nameNotNullExpression);
                    // Each case turns nameProperty, the first-segment object, into an accessor for
                    // the target field. A case may also set guard expressions that are applied
                    // after the loop.
                    switch (filterType)
                    {
                        case MyAccountsFilterType.Child_Account_vod:
                        case MyAccountsFilterType.ChildAccount_TSF_vod:
                            // Expression.Property throws ArgumentException when the static type
                            // has no such property. The catch then builds the accessor from
                            // metadata through GetFieldAccessExpression with the concrete model
                            // type, which may end in a CustomFields entry.
                            try
                            {
                                //The field access is not set as a relationship field; this is required
                                //in order to make use of filter for more meaningful things like Account Name.
                                nameProperty = Expression.Property(nameProperty, fieldApiName);
                            }
                            catch
                            {
                                string objName = filterType == MyAccountsFilterType.Child_Account_vod ? "child_account__v" : "childaccount_tsf__v";
                                Type type = filterType == MyAccountsFilterType.Child_Account_vod ? typeof(MChildAccount) : typeof(MChildAccountTSF);
                                nameProperty = GetFieldAccessExpression(nameProperty, objName,
                                    //pass in the actual MChildAccount type instead of SeltaVo.Model.SObject as user came
                                    //from the view (that is, you're getting SObject and user wants the actual type)
                                    type,
                                    //Also special consideration is that child_account__v requires
                                    //the relationship be __r, but for the child table we can just pass straight field name
                                    //along without modification.
                                    fieldApiName,  //given by user from view
                                    comparisonValues[0].GetType(), //analyze comparison values to see what field access code should be
                                    out hasValueExp,
                                    out nullCheckExp,
                                    out equalNullExp);
                            }
                            break;
                        case MyAccountsFilterType.Parent_Relation:
                            {
                                //Format account as account__v relationship
                                nameProperty = Expression.Property(nameProperty, "account__v");
                                // For example, 'rel.f' reads row.rel.account__v and then f on
                                // MAccount: as a property, as the Name of a reference, or as a
                                // CustomFields entry.
                                nameProperty = GetFieldAccessExpression(nameProperty, "account__v", typeof(MAccount), fieldApiName, comparisonValues[0].GetType(), out hasValueExp, out nullCheckExp, out equalNullExp);
                            }
                            break;
                        case MyAccountsFilterType.Parent_Relation_Child:
                            {
                                // parts[2] is the field on the child object. parts[1], the
                                // relationship, is renamed below to the property that holds that
                                // object.
                                string fieldRelaName = parts[2];
                                // The relationship name is turned into the member name. For
                                // example, "address__vr" becomes "address__v".
                                fieldApiName = fieldApiName.Replace("__vr", "__v");
                                nameProperty = Expression.Property(nameProperty, fieldApiName);
                                // The child object itself must be non-null. This test is ANDed
                                // into the filter before its field is read.
                                Expression fieldIsNotNull = Expression.NotEqual(nameProperty, Expression.Constant(null, typeof(object)));
                                if (_bodyFilter == null)
                                    _bodyFilter = fieldIsNotNull;
                                else
                                    _bodyFilter = Expression.AndAlso(_bodyFilter, fieldIsNotNull);
                                Type type = null;
                                // Only these four member names map to a model type. Any other
                                // leaves type null, and GetFieldAccessExpression then returns the
                                // object expression unchanged.
                                switch (fieldApiName)
                                {
                                    case "address__v":
                                        type = typeof(MAddress);
                                        break;
                                    case "tsf__v":
                                        type = typeof(MTSF);
                                        break;
                                    case "object_type__v":
                                        type = typeof(MObjectType);
                                        break;
                                    case "product_metrics__v":
                                        type = typeof(MProductMetrics);
                                        break;

                                }
                                nameProperty = GetFieldAccessExpression(nameProperty, fieldApiName, type, fieldRelaName, comparisonValues[0].GetType(), out hasValueExp, out nullCheckExp, out equalNullExp);
                                break;
                            }
                        case MyAccountsFilterType.Product_Metrics_vod:
                            // For example, 'product_metrics__v.m.K' reads
                            // row.product_metrics__v['K'].m when MProductMetrics has a property m,
                            // and its CustomFields['m'] otherwise. containsKeyVal guards the
                            // dictionary lookup and is placed ahead of the comparison after the
                            // loop.
                            if (parts.Length > 2)
                            {
                                Expression constant = Expression.Constant(parts[2], typeof(string));
                                MethodInfo method = typeof(IDictionary<string, MProductMetrics>).GetMethod("ContainsKey", new Type[] { typeof(string) });
                                containsKeyVal = Expression.Call(nameProperty, method, constant);
                                nameProperty = Expression.MakeIndex(nameProperty, typeof(IDictionary<string, MProductMetrics>).GetProperty("Item"), new[] { Expression.Constant(parts[2]) });
                                // GetRuntimeProperty finds public properties, including inherited
                                // ones. Any other name falls back to the CustomFields dictionary.
                                if (typeof(MProductMetrics).GetRuntimeProperty(parts[1]) != null)
                                {
                                    nameProperty = Expression.Property(nameProperty, parts[1]);
                                }
                                else
                                {
                                    nameProperty = Expression.Property(nameProperty, "CustomFields");
                                    nameProperty = Expression.MakeIndex(nameProperty, typeof(IDictionary<string, object>).GetProperty("Item"), new[] { Expression.Constant(parts[1]) });
                                }
                            }
                            break;
                        default:
                            break;
                    }

                    // Builds one comparison per value. The accessor is converted to the nullable
                    // form of the value's type (int becomes int?, DateTime becomes DateTime?), and
                    // strings and other types are converted to their own type.
                    BinaryExpression finalExp = null;
                    foreach (var val in comparisonValues)
                    {
                        var type = val.GetType();
                        Type finalType = null;
                        //Only when type is not string type
                        if (type == typeof(DateTime))
                            finalType = typeof(Nullable<DateTime>);
                        else if (type == typeof(Int16))
                            finalType = typeof(Nullable<Int16>);
                        else if (type == typeof(Int32))
                            finalType = typeof(Nullable<Int32>);
                        else if (type == typeof(Int64))
                            finalType = typeof(Nullable<Int64>);
                        else if (type == typeof(double))
                            finalType = typeof(Nullable<double>);
                        else if (type == typeof(decimal))
                            finalType = typeof(Nullable<decimal>);
                        else if (type == typeof(bool))
                            finalType = typeof(Nullable<bool>);
                        else
                            finalType = type;
                        // nameProperty is reassigned on every pass. From the second value on, the
                        // accessor already unwrapped by the previous pass is converted again, and
                        // each pass adds another HasValue test.
                        nameProperty = Expression.Convert(nameProperty, finalType);
                        Expression cosntant = Expression.Constant(val, val.GetType());
                        // For NotEqual, an equals-null test on the converted accessor is kept so
                        // that rows whose value is null can also pass.
                        if (comparisonOperator == ExpressionType.NotEqual)//in case of comparator is NotEqual, we need to add <=> equal Null
                        {
                            referenceValue = Expression.Equal(nameProperty, Expression.Constant(null, typeof(object)));
                        }
                        try
                        {
                            // Nullable types expose HasValue. The test is collected in hasValueExp
                            // and the comparison then reads Value, so a null never reaches the
                            // operator. For DateTime values only the stored side is truncated to
                            // its Date, so a stored 15:30 value equals a filter value at midnight
                            // on the same day.
                            if (finalType.GetProperty("HasValue") != null)
                            {
                                if (hasValueExp == null)
                                    hasValueExp = Expression.Property(nameProperty, "HasValue");
                                else
                                    hasValueExp = Expression.AndAlso(hasValueExp, Expression.Property(nameProperty, "HasValue"));
                                nameProperty = Expression.Property(nameProperty, "Value");
                            }
                            if (type == typeof(DateTime))
                                nameProperty = Expression.Property(nameProperty, "Date");
                        }
                        catch
                        {

                        }

                        // For example, Equal with int values 5 and 7 gives x == 5 || x == 7.
                        // GreaterThan with the same values gives x > 5 && x > 7, which the larger
                        // value decides.
                        BinaryExpression exp = Expression.MakeBinary(comparisonOperator, nameProperty, cosntant);
                        if (finalExp == null)
                        {
                            finalExp = exp;
                            continue;
                        }
                        if (comparisonOperator == ExpressionType.Equal)
                            finalExp = Expression.OrElse(finalExp, exp);
                        else
                            finalExp = Expression.AndAlso(finalExp, exp);
                    }
                    if (_bodyFilter == null)
                    {
                        _bodyFilter = finalExp;
                        if (equalNullExp != null)
                            _bodyFilterEqualNull = equalNullExp;
                    }
                    else
                    {
                        // The equals-null predicate is stored together with the filter built so
                        // far and exposed by GetEqualNullExpression. It describes rows whose
                        // custom field is null, which the main filter drops through its HasValue
                        // or not-null guard.
                        if (equalNullExp != null)
                            _bodyFilterEqualNull = Expression.AndAlso(_bodyFilter, equalNullExp);
                        if (referencesNotHaveKeyExp != null)
                            _bodyFilter = Expression.AndAlso(_bodyFilter, referencesNotHaveKeyExp);
                        // Guards precede the comparison in one AndAlso chain, for example
                        // ContainsKey(key) && HasValue && comparison. The dictionary indexer and
                        // Value are therefore evaluated only when they can succeed.
                        if (hasValueExp != null)
                        {
                            if (containsKeyVal != null)
                                hasValueExp = Expression.AndAlso(containsKeyVal, hasValueExp);
                            finalExp = Expression.AndAlso(hasValueExp, finalExp);
                        }
                        else if (containsKeyVal != null)
                            finalExp = Expression.AndAlso(containsKeyVal, finalExp);
                        // The References or CustomFields guards from GetFieldAccessExpression are
                        // ANDed onto the filter ahead of the comparison.
                        if (nullCheckExp != null)
                            _bodyFilter = Expression.AndAlso(_bodyFilter, nullCheckExp);
                        // With NotEqual, the guarded comparison is ORed with the equals-null test,
                        // giving (HasValue && x != 5) || x == null, so rows without a value are
                        // kept.
                        if (comparisonOperator == ExpressionType.NotEqual && referenceValue != null)//in case of comparator is NotEqual, we need to add <=> equal Null
                        {
                            finalExp = Expression.OrElse(finalExp, referenceValue);
                        }
                        _bodyFilter = Expression.AndAlso(_bodyFilter, finalExp);
                    }

                }
            }
            catch (Exception ex)
            {
                Logger.Critical("Add private method in MyAccountsGenericFilters", ex.Message);
            }
        }

        /// <summary>
        /// Method-name comparison against a property reached from the row. The accessor and guards
        /// are built exactly as in the typed operator Add. methodName is one of the five accepted
        /// text methods or an ordering name rerouted from the operator Add.
        /// </summary>
        private void Add(string fieldName, List<object> comparisonValues, string methodName, MyAccountsFilterType filterType)
        {
            if (comparisonValues == null)
                return;

            try
            {
                if (!string.IsNullOrEmpty(fieldName) && fieldName.Contains('.'))
                {
                    string[] parts = fieldName.Split('.');
                    string objectName = parts[0], fieldApiName = parts[1];
                    Expression nameProperty = Expression.Property(_paramExp, objectName);

                    Expression nameNotNullExpression = Expression.NotEqual(nameProperty, Expression.Constant(null, typeof(object)));

                    Expression hasValueExp = null;
                    Expression nullCheckExp = null;
                    Expression equalNullExp = null;
                    BinaryExpression referencesNotHaveKeyExp = null;
                    Expression containsKeyVal = null;
                    if (_bodyFilter == null)
                        _bodyFilter = nameNotNullExpression;
                    else
                        _bodyFilter = Expression.AndAlso(_bodyFilter, nameNotNullExpression);
                    switch (filterType)
                    {
                        case MyAccountsFilterType.Child_Account_vod:
                        case MyAccountsFilterType.ChildAccount_TSF_vod:
                            try
                            {
                                //The field access is not set as a relationship field; this is required
                                //in order to make use of filter for more meaningful things like Account Name.
                                nameProperty = Expression.Property(nameProperty, fieldApiName);
                            }
                            catch
                            {
                                string objName = filterType == MyAccountsFilterType.Child_Account_vod ? "child_account__v" : "childaccount_tsf__v";
                                Type type = filterType == MyAccountsFilterType.Child_Account_vod ? typeof(MChildAccount) : typeof(MChildAccountTSF);
                                nameProperty = GetFieldAccessExpression(nameProperty, objName,
                                    //pass in the actual MChildAccount type instead of SeltaVo.Model.SObject as user came
                                    //from the view (that is, you're getting SObject and user wants the actual type)
                                    type,
                                    //Also special consideration is that child_account__v requires
                                    //the relationship be __r, but for the child table we can just pass straight field name
                                    //along without modification.
                                    fieldApiName,  //given by user from view
                                    comparisonValues[0].GetType(), //analyze comparison values to see what field access code should be
                                    out hasValueExp,
                                    out nullCheckExp,
                                    out equalNullExp);
                            }
                            break;
                        case MyAccountsFilterType.Parent_Relation:
                            {
                                //Format account as account__v relationship
                                nameProperty = Expression.Property(nameProperty, "account__v");
                                nameProperty = GetFieldAccessExpression(nameProperty, "account__v", typeof(MAccount), fieldApiName, comparisonValues[0].GetType(), out hasValueExp, out nullCheckExp, out equalNullExp);
                            }
                            break;
                        case MyAccountsFilterType.Parent_Relation_Child:
                            {
                                string fieldRelaName = parts[2];
                                fieldApiName = fieldApiName.Replace("__vr", "__v");
                                nameProperty = Expression.Property(nameProperty, fieldApiName);
                                Expression fieldIsNotNull = Expression.NotEqual(nameProperty, Expression.Constant(null, typeof(object)));
                                if (_bodyFilter == null)
                                    _bodyFilter = fieldIsNotNull;
                                else
                                    _bodyFilter = Expression.AndAlso(_bodyFilter, fieldIsNotNull);
                                Type type = null;
                                switch (fieldApiName)
                                {
                                    case "address__v":
                                        type = typeof(MAddress);
                                        break;
                                    case "tsf__v":
                                        type = typeof(MTSF);
                                        break;
                                    case "object_type__v":
                                        type = typeof(MObjectType);
                                        break;
                                    case "product_metrics__v":
                                        type = typeof(MProductMetrics);
                                        break;

                                }
                                nameProperty = GetFieldAccessExpression(nameProperty, fieldApiName, type, fieldRelaName, comparisonValues[0].GetType(), out hasValueExp, out nullCheckExp, out equalNullExp);
                                break;
                            }
                        case MyAccountsFilterType.Product_Metrics_vod:
                            if (parts.Length > 2)
                            {
                                Expression constant = Expression.Constant(parts[2], typeof(string));
                                MethodInfo method = typeof(IDictionary<string, MProductMetrics>).GetMethod("ContainsKey", new Type[] { typeof(string) });
                                containsKeyVal = Expression.Call(nameProperty, method, constant);
                                nameProperty = Expression.MakeIndex(nameProperty, typeof(IDictionary<string, MProductMetrics>).GetProperty("Item"), new[] { Expression.Constant(parts[2]) });
                                if (typeof(MProductMetrics).GetRuntimeProperty(parts[1]) != null)
                                {
                                    nameProperty = Expression.Property(nameProperty, parts[1]);
                                }
                                else
                                {
                                    nameProperty = Expression.Property(nameProperty, "CustomFields");
                                    nameProperty = Expression.MakeIndex(nameProperty, typeof(IDictionary<string, object>).GetProperty("Item"), new[] { Expression.Constant(parts[1]) });
                                }
                            }
                            break;
                        default:
                            break;
                    }
                    Expression finalExp = null;
                    foreach (var val in comparisonValues)
                    {
                        // Includes and Excludes are handled in the else branch. Every other name
                        // becomes a single method call per value.
                        if ("Includes" != methodName && "Excludes" != methodName)//we don't need to add the new methods <Includes> as IndexOf in CompareMethod
                        {
                            Expression cosntant = Expression.Constant(val, val.GetType());
                            MethodInfo containsMethod = typeof(string).GetMethod(methodName == "NotContain" ? "Contains" : methodName, new Type[] { typeof(string) });
                            Expression compareMethod = null;
                            // A name with no one-string overload on string, such as GreaterThan,
                            // is looked up as a static two-string method on StringUtils and called
                            // with the accessor and the value.
                            if (containsMethod == null)
                            {
                                if ("GreaterThan" == methodName || "GreaterThanOrEqual" == methodName ||
                                        "LessThan" == methodName || "LessThanOrEqual" == methodName)
                                {
                                    containsMethod = typeof(Tortenex.CrmDesktop.Common.Utilities.StringUtils).GetMethod(methodName, new Type[] { typeof(string), typeof(string) });
                                    compareMethod = Expression.Call(containsMethod, nameProperty, cosntant);
                                }
                            }
                            else
                                compareMethod = Expression.Call(nameProperty, containsMethod, cosntant);

                            if (methodName == "NotContain")
                                compareMethod = Expression.Not(compareMethod);
                            if (finalExp == null)
                            {
                                finalExp = compareMethod;
                                continue;
                            }
                            // Contains and StartsWith join values with OrElse. NotContain and the
                            // ordering names join with AndAlso.
                            if (methodName == "Contains" || methodName == "StartsWith")
                                finalExp = Expression.OrElse(finalExp, compareMethod);
                            else
                                finalExp = Expression.AndAlso(finalExp, compareMethod);
                        }
                        else
                        {
                            // Builds the four ways a value can appear as a whole entry in a
                            // ';'-separated list: the entire text, the first entry, a middle entry
                            // or the last entry. For example, 'B' against stored 'A;B;C' matches
                            // through Contains(';B;'), while stored 'AB;C' matches none of the
                            // four.
                            string[] inludesOrExcludesValue = new string[4];
                            inludesOrExcludesValue[0] = val.ToString();
                            inludesOrExcludesValue[1] = (val + ";");
                            inludesOrExcludesValue[2] = (";" + val + ";");
                            inludesOrExcludesValue[3] = (";" + val);
                            Expression includesOrExcludersFinalExp = null;
                            for (int i = 0; i < 4; i++)
                            {
                                Expression includesOrExcludersExpression = null;
                                Expression cosntant = Expression.Constant(inludesOrExcludesValue[i], inludesOrExcludesValue[i].GetType());
                                if (i == 0)
                                {
                                    //Initialize Method
                                    includesOrExcludersExpression = Expression.Call(nameProperty, typeof(string).GetMethod("Equals", new Type[] { typeof(string) }), cosntant);
                                }
                                else if (i == 1)
                                {
                                    //Initialize Method
                                    includesOrExcludersExpression = Expression.Call(nameProperty, typeof(string).GetMethod("StartsWith", new Type[] { typeof(string) }), cosntant);
                                }
                                else if (i == 2)
                                {
                                    //Initialize Method
                                    includesOrExcludersExpression = Expression.Call(nameProperty, typeof(string).GetMethod("Contains", new Type[] { typeof(string) }), cosntant);

                                }
                                else if (i == 3)
                                {
                                    //Initialize Method
                                    includesOrExcludersExpression = Expression.Call(nameProperty, typeof(string).GetMethod("EndsWith", new Type[] { typeof(string) }), cosntant);
                                }


                                if (includesOrExcludersFinalExp == null)
                                {
                                    includesOrExcludersFinalExp = includesOrExcludersExpression;
                                    continue;
                                }

                                includesOrExcludersFinalExp = Expression.OrElse(includesOrExcludersFinalExp, includesOrExcludersExpression);

                            }

                            // Several Includes or Excludes values join with OrElse, so the row
                            // matches when it holds any of them.
                            if (finalExp == null)
                            {
                                finalExp = includesOrExcludersFinalExp;
                                continue;
                            }
                            finalExp = Expression.OrElse(finalExp, includesOrExcludersFinalExp);
                        }
                    }
                    //we do need reverse condition in this method if 'methodName = Excludes'
                    if (finalExp != null && "Excludes" == methodName)
                    {
                        // Excludes negates the whole OR, so a row passes only when it holds none
                        // of the values.
                        finalExp = Expression.Not(finalExp);
                    }

                    if (_bodyFilter == null)
                        _bodyFilter = finalExp;
                    else
                    {
                        if (referencesNotHaveKeyExp != null)
                            _bodyFilter = Expression.AndAlso(_bodyFilter, referencesNotHaveKeyExp);

                        // Unlike the operator Add, HasValue, with any ContainsKey test in front of
                        // it, is ANDed onto the filter itself. A ContainsKey test on its own is
                        // prepended to the comparison instead.
                        if (hasValueExp != null)
                        {
                            if (containsKeyVal != null)
                                hasValueExp = Expression.AndAlso(containsKeyVal, hasValueExp);
                            _bodyFilter = Expression.AndAlso(_bodyFilter, hasValueExp);
                        }
                        else if (containsKeyVal != null)
                            finalExp = Expression.AndAlso(containsKeyVal, finalExp);

                        // Reference and custom-field guards are ANDed in before the comparison, so
                        // the comparison is reached only when the accessor can be evaluated.
                        if (nullCheckExp != null)
                            _bodyFilter = Expression.AndAlso(_bodyFilter, nullCheckExp);

                        _bodyFilter = Expression.AndAlso(_bodyFilter, finalExp);
                    }


                }
            }
            catch (Exception ex)
            {
                Logger.Critical("Add private method in MyAccountsGenericFilters", ex.Message);
            }
        }

        #endregion

        /// <summary>
        /// Builds an accessor for field on an object of the given model type, starting from the
        /// expression for that object. The out parameters return guards that the caller must AND in
        /// ahead of the accessor: hasValue for nullable custom values, nullCheck for references and
        /// non-nullable custom values, and equalNull for a null custom field.
        /// </summary>
        private Expression GetFieldAccessExpression(Expression fieldAccess, string objectName, Type type, string field, Type comparisonValueType, out Expression hasValue, out Expression nullCheck, out Expression equalNull)
        {
            hasValue = null;
            nullCheck = null;
            equalNull = null;
            // If any input is missing, including a null type, the starting expression is returned
            // unchanged and all guards stay null.
            if (fieldAccess != null && type != null && !string.IsNullOrEmpty(field) && comparisonValueType != null)
            {
                PropertyInfo fieldProperty = type.GetRuntimeProperty(field);
                bool isReferenceField = false;
                string referenceName = string.Empty;
                //Be compatible to the scenario that generic prop didn't include fields used for object relationship. such as Intrested_Indications__v -> Intrested_Indication__v.Speciality_Name__v
                global::Metadata.SeltaVo.Metadata.VaultObject.Field fieldMeta = _metadataProvider.GetFieldDefn(objectName, field, true);
                // Metadata marks a field as a reference when it has both an outbound relationship
                // name and a target object. That name becomes the key into the References
                // dictionary.
                if (fieldMeta != null && !string.IsNullOrEmpty(fieldMeta.RelationshipOutboundName) && !string.IsNullOrEmpty(fieldMeta.ReferenceTo))
                {
                    isReferenceField = true;
                    referenceName = fieldMeta.RelationshipOutboundName;
                }
                //If the property is a member of the type, which is most likely to be the
                //case since we've hard-coded which tables we use for data entry...
                if (fieldProperty != null)
                {
                    // A plain property that is not a reference is read directly.
                    if (!isReferenceField)
                        fieldAccess = Expression.Property(fieldAccess, field);
                    //Special case Object Type here
                    //when object Type is join with object Name and by objectType to get the first object name
                    else if (objectName == "account__v" && field.ToUpper() == "object_type__v".ToUpper())
                    {
                        // On account__v, object_type__v is read as its own property even though
                        // metadata marks it as a reference. The field name is compared without
                        // regard to case.
                        fieldAccess = Expression.Property(fieldAccess, field);
                    }
                    else
                    {
                        //Read the references defined on this objectType
                        fieldAccess = Expression.Property(fieldAccess, "References");
                        // References must be non-null and must hold the relationship key. The
                        // caller ANDs this test ahead of the comparison, so the indexer is never
                        // evaluated for a missing key.
                        nullCheck = Expression.NotEqual(fieldAccess, Expression.Constant(null, typeof(object)));

                        Expression constant = Expression.Constant(referenceName, typeof(string));
                        MethodInfo method = typeof(IDictionary<string, SObject>).GetMethod("ContainsKey", new Type[] { typeof(string) });
                        Expression containsKeyVal = Expression.Call(fieldAccess, method, constant);
                        nullCheck = Expression.AndAlso(nullCheck, containsKeyVal);

                        // For example, a reference with outbound name 'r' is compared through
                        // References['r'].Name.
                        fieldAccess = Expression.MakeIndex(fieldAccess, typeof(IDictionary<string, SObject>).GetProperty("Item"), new[] { Expression.Constant(referenceName) });
                        //instead of using primary_parent with hidden column, directly use name
                        fieldAccess = Expression.Property(fieldAccess, "Name");
                    }
                }
                else
                {
                    //Custom Fields Properties
                    fieldAccess = Expression.Property(fieldAccess, "CustomFields");
                    Expression constant = Expression.Constant(0, typeof(int));
                    Expression keysCount = Expression.Property(Expression.Property(fieldAccess, "Keys"), "Count");
                    Expression totalElementCheckExp = Expression.MakeBinary(ExpressionType.GreaterThan, keysCount, constant);

                    // The CustomFields value is read as object, and equalNull is true for rows
                    // where it is null.
                    fieldAccess = Expression.MakeIndex(fieldAccess, typeof(IDictionary<string, object>).GetProperty("Item"), new[] { Expression.Constant(field) });
                    equalNull = Expression.Equal(fieldAccess, Expression.Constant(null, typeof(object)));

                    //If we're custom, assume nullable so that sort works
                    Type nullableType = null;
                    if (comparisonValueType == typeof(DateTime))
                        nullableType = typeof(Nullable<DateTime>);
                    else if (comparisonValueType == typeof(Int16))
                        nullableType = typeof(Nullable<Int16>);
                    else if (comparisonValueType == typeof(Int32))
                        nullableType = typeof(Nullable<Int32>);
                    else if (comparisonValueType == typeof(Int64))
                        nullableType = typeof(Nullable<Int64>);
                    else if (comparisonValueType == typeof(double))
                        nullableType = typeof(Nullable<double>);
                    else if (comparisonValueType == typeof(decimal))
                        nullableType = typeof(Nullable<decimal>);
                    else if (comparisonValueType == typeof(bool))
                        nullableType = typeof(Nullable<bool>);
                    else
                        nullableType = comparisonValueType;

                    // For example, an int comparison value turns CustomFields['f'] into
                    // (int?)CustomFields['f'], which is then split into HasValue and Value. For a
                    // string value the conversion is a plain cast. Because string has no HasValue,
                    // Expression.Property throws and the catch sets nullCheck to a not-null test
                    // instead.
                    fieldAccess = Expression.Convert(fieldAccess, nullableType);
                    try
                    {
                        hasValue = Expression.Property(fieldAccess, "HasValue");
                        fieldAccess = Expression.Property(fieldAccess, "Value");
                    }
                    catch
                    {
                        nullCheck = Expression.NotEqual(fieldAccess, Expression.Constant(null, typeof(object)));
                    }
                }
            }

            return fieldAccess;
        }

        #region GetSortExpression

        /// <summary>
        /// Chooses the sort key for fieldName. Paths resolve against metadata as in the Add
        /// overloads, except that relationship paths need three segments. Date, DateTime and Number
        /// fields get a typed key read through the row's objects; every other type sorts on the
        /// DisplayColumnFields string stored under fieldName. An unresolved path returns null with
        /// isSortingString false.
        /// </summary>
        public Expression<Func<T, object>> GetSortExpression(string fieldName, out bool isSortingString)
        {
            if (!string.IsNullOrEmpty(fieldName))
            {
                string[] parts = fieldName.Split('.');
                if (parts != null && parts.Length > 0)
                {
                    if (ConstantsAPI.EndsWithRelationshipSuffix(parts[0]) && parts.Length > 1)
                    {
                        // As in the filters, the first segment must match an outbound relationship
                        // of child_account__v before its second and third segments are looked up.
                        var refField = _metadataProvider.GetObjectFields("child_account__v").Where(x => (x.RelationshipOutboundName == parts[0]) && (!string.IsNullOrEmpty(x.ReferenceTo))).FirstOrDefault();
                        if (refField != null)
                        {
                            if (parts.Length > 2)
                            {
                                // Both branches look up parts[2] on the object named by parts[1].
                                // The non-string builder tells account__v paths apart on its own.
                                if (parts[1] != "account__v")
                                {
                                    global::Metadata.SeltaVo.Metadata.VaultObject.Field fieldDefn = _metadataProvider.GetFieldDefn(parts[1], parts[2], true);
                                    if (fieldDefn != null)
                                    {
                                        isSortingString = IsSortingString(fieldDefn);
                                        if (isSortingString)
                                            return GetSortExpressionByStringType(fieldName);
                                        return GetSortExpressionByNonStringType(fieldName);
                                    }
                                }
                                else
                                {
                                    global::Metadata.SeltaVo.Metadata.VaultObject.Field fieldDefn = _metadataProvider.GetFieldDefn(parts[1], parts[2], true);
                                    if (fieldDefn != null)
                                    {
                                        isSortingString = IsSortingString(fieldDefn);
                                        if (isSortingString)
                                            return GetSortExpressionByStringType(fieldName);
                                        return GetSortExpressionByNonStringType(fieldName);
                                    }
                                }
                            }
                        }
                    }
                    else if (parts[0] == "childaccount_tsf__v" && parts.Length == 2)
                    {
                        // Exactly two segments starting with childaccount_tsf__v resolve to that
                        // object's field.
                        global::Metadata.SeltaVo.Metadata.VaultObject.Field fieldDefn = _metadataProvider.GetFieldDefn("childaccount_tsf__v", parts[1], true);
                        if (fieldDefn != null)
                        {
                            isSortingString = IsSortingString(fieldDefn);
                            if (isSortingString)
                                return GetSortExpressionByStringType(fieldName);
                            return GetSortExpressionByNonStringType(fieldName);
                        }
                    }
                    else
                    {
                        // A plain name such as 'name__v' is a child account field. Any other
                        // dotted path not matched above is looked up by its first segment only.
                        global::Metadata.SeltaVo.Metadata.VaultObject.Field fieldDefn = _metadataProvider.GetFieldDefn("child_account__v", parts[0], true);
                        if (fieldDefn != null)
                        {
                            isSortingString = IsSortingString(fieldDefn);
                            if (isSortingString)
                                return GetSortExpressionByStringType(fieldName);
                            return GetSortExpressionByNonStringType(fieldName);
                        }
                    }
                }
            }
            isSortingString = false;
            return null;
        }

        /// <summary>
        /// Only Date, DateTime and Number fields sort by their typed value. Every other field type,
        /// including Boolean and picklists, sorts as display text.
        /// </summary>
        private bool IsSortingString(global::Metadata.SeltaVo.Metadata.VaultObject.Field field)
        {
            bool sortingString = false;
            switch (field.Type)
            {
                case global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.Date:
                case global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.DateTime:
                case global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.Number:
                    sortingString = false;
                    break;
                default:
                    sortingString = true;
                    break;
            }
            return sortingString;
        }

        private Expression<Func<T, object>> GetSortExpressionByStringType(string colKey)
        {
            Expression<Func<T, object>> retExpression = null;
            try
            {
                if (!string.IsNullOrEmpty(colKey))
                {
                    // For example, fieldName 'a.b' sorts by row.DisplayColumnFields['a.b'], read
                    // without the ContainsKey test that the filters add.
                    retExpression = Expression.Lambda<Func<T, object>>(Expression.MakeIndex(
                            Expression.Property(_paramExp, "DisplayColumnFields"),
                            typeof(IDictionary<string, string>).GetProperty("Item"),
                            new[] { Expression.Constant(colKey) }), _paramExp);
                }
            }
            catch (Exception ex)
            {
                Logger.Critical("GetSortExpression method in MyAccountsGenericFilters", ex.Message);
            }
            return retExpression;
        }

        /// <summary>
        /// Rebuilds the filter type from the path, then builds a boxed accessor for the sort key.
        /// Child account and TSF paths read a property of the row's object. Relation paths read
        /// parts[2] on the object reached by row.parts[0].parts[1], whose model type is chosen by
        /// parts[1]. The null tests on the object holding the key are recorded along the way.
        /// </summary>
        private Expression<Func<T, object>> GetSortExpressionByNonStringType(string fieldName)
        {
            Expression<Func<T, object>> retExpression = null;
            Expression firstExpression = null;
            try
            {
                if (!string.IsNullOrEmpty(fieldName))
                {
                    MyAccountsFilterType filterType = MyAccountsFilterType.None;
                    string[] parts = fieldName.Split('.');
                    if (parts != null && parts.Length > 0)
                    {
                        if (ConstantsAPI.EndsWithRelationshipSuffix(parts[0]) && parts.Length > 1)
                        {
                            var refField = _metadataProvider.GetObjectFields("child_account__v").Where(x => (x.RelationshipOutboundName == parts[0]) && (!string.IsNullOrEmpty(x.ReferenceTo))).FirstOrDefault();
                            if (refField != null && parts.Length > 2)
                            {
                                if (parts[1] != "account__v")
                                {
                                    // With any object other than account__v, a field known to
                                    // metadata makes the path Parent_Relation_Child, whose key is
                                    // built like the account__v case.
                                    global::Metadata.SeltaVo.Metadata.VaultObject.Field fieldDefn = _metadataProvider.GetFieldDefn(parts[1], parts[2], true);
                                    if (fieldDefn != null)
                                    {
                                        filterType = MyAccountsFilterType.Parent_Relation_Child;
                                    }
                                }
                                else
                                {
                                    global::Metadata.SeltaVo.Metadata.VaultObject.Field fieldDefn = _metadataProvider.GetFieldDefn(parts[1], parts[2], true);
                                    if (fieldDefn != null)
                                    {

                                        //handle primary_parent separately but retain Parent_Relation for Account all other columns / fields
                                        if (parts[2] != "primary_parent__v")
                                        {
                                            // account__v fields stay Parent_Relation except
                                            // primary_parent__v. That field gets its own type so
                                            // that its key becomes the referenced parent's Name.
                                            filterType = MyAccountsFilterType.Parent_Relation;
                                        }
                                        else
                                        {
                                            filterType = MyAccountsFilterType.Parent_Relation_Parent;
                                        }
                                    }
                                }
                            }
                        }
                        else if (parts[0] == "childaccount_tsf__v" && parts.Length == 2)
                        {
                            global::Metadata.SeltaVo.Metadata.VaultObject.Field fieldDefn = _metadataProvider.GetFieldDefn("childaccount_tsf__v", parts[1], true);
                            if (fieldDefn != null)
                            {
                                filterType = MyAccountsFilterType.ChildAccount_TSF_vod;
                            }
                        }
                        else
                        {
                            global::Metadata.SeltaVo.Metadata.VaultObject.Field fieldDefn = _metadataProvider.GetFieldDefn("child_account__v", parts[0], true);
                            if (fieldDefn != null)
                            {
                                filterType = MyAccountsFilterType.Child_Account_vod;
                            }
                        }
                    }

                    // The first segment (or the child account object for a child account field) is
                    // read from the row. For the None filter type, this bare property is the sort key.
                    firstExpression = Expression.Property(_paramExp, filterType == MyAccountsFilterType.Child_Account_vod ? "child_account__v" : parts[0]);

                    if (filterType == MyAccountsFilterType.Child_Account_vod 
                        || filterType == MyAccountsFilterType.ChildAccount_TSF_vod)
                    {
                        if (firstExpression != null)
                        {
                            // These tests replace any stored by an earlier call, and
                            // GetSortNotNullExpression and GetSortNullExpression return them.
                            _sortNotNull = Expression.NotEqual(firstExpression, Expression.Constant(null, typeof(object)));
                            _sortNull = Expression.Equal(firstExpression, Expression.Constant(null, typeof(object)));
                        }
                        // For example, 'name__v' sorts by (object)row.child_account__v.name__v,
                        // and 'childaccount_tsf__v.f' by (object)row.childaccount_tsf__v.f. Boxing
                        // lets value-typed keys fit Func<T, object>.
                        firstExpression = Expression.Convert(Expression.Property(firstExpression, filterType == MyAccountsFilterType.Child_Account_vod ? parts[0] : parts[1]), typeof(object));
                    }
                    else if(filterType == MyAccountsFilterType.Parent_Relation 
                        || filterType == MyAccountsFilterType.Parent_Relation_Child
                        || filterType == MyAccountsFilterType.Parent_Relation_Parent)
                    {
                        // Relation paths with fewer than three segments keep row.parts[0] as the
                        // key.
                        if (parts != null && parts.Length > 2)
                        {
                            firstExpression = Expression.Property(firstExpression, parts[1]);
                            if (firstExpression != null)
                            {
                                _sortNotNull = Expression.NotEqual(firstExpression, Expression.Constant(null, typeof(object)));
                                _sortNull = Expression.Equal(firstExpression, Expression.Constant(null, typeof(object)));
                            }

                            var fieldName1 = parts[2];
                            Type sortType = null;

                            // Only these member names map to a model type. Any other keeps
                            // row.parts[0].parts[1] as the key.
                            switch (parts[1])
                            {
                                case "account__v":
                                    sortType = typeof(MAccount);
                                    break;
                                case "address__v":
                                    sortType = typeof(MAddress);
                                    break;
                                case "tsf__v":
                                    sortType = typeof(MTSF);
                                    break;
                                case "object_type__v":
                                    sortType = typeof(MObjectType);
                                    break;
                                case "product_metrics__v":
                                    sortType = typeof(MProductMetrics);
                                    break;
                            }

                            if (sortType != null)
                            {
                                // For primary_parent__v the existence check is made on
                                // formatted_name__v, while the key read below is
                                // References['primary_parent__vr'].Name.
                                var isProperty = sortType.GetRuntimeProperty(parts[2] != "primary_parent__v" ? fieldName1 : "formatted_name__v") != null;
                                if (isProperty)
                                {
                                    if (parts[2] != "primary_parent__v")
                                    {
                                        firstExpression = Expression.Convert(Expression.Property(firstExpression, fieldName1), typeof(object));
                                    }
                                    else
                                    {
                                        // The key is the Name of the entry stored under
                                        // 'primary_parent__vr', read without a ContainsKey test.
                                        firstExpression = Expression.Property(firstExpression, "References");
                                        firstExpression = Expression.MakeIndex(firstExpression, typeof(IDictionary<string, SObject>).GetProperty("Item"), new[] { Expression.Constant("primary_parent__vr") });
                                        firstExpression = Expression.Property(firstExpression, "Name");
                                    }
                                }
                                else
                                {
                                    // A field the model type does not expose is read from
                                    // CustomFields as object, with no key test.
                                    firstExpression = Expression.Property(firstExpression, "CustomFields");
                                    firstExpression = Expression.MakeIndex(firstExpression, typeof(IDictionary<string, object>).GetProperty("Item"), new[] { Expression.Constant(fieldName1) });
                                }
                            }
                        }
                    }
                    retExpression = Expression.Lambda<Func<T, object>>(firstExpression, _paramExp);
                }
            }
            catch (Exception ex)
            {
                Logger.Critical("GetSortExpression method in MyAccountsGenericFilters", ex.Message);
            }
            return retExpression;
        }

        /// <summary>
        /// Gets sort not null expression
        /// </summary>
        /// <returns></returns>
        public Expression<Func<T, bool>> GetSortNotNullExpression()
        {
            // Stays null until a non-string sort on a child account, TSF or three-segment relation
            // path has run on this instance.
            if (_sortNotNull == null)
                return null;

            return Expression.Lambda<Func<T, bool>>(_sortNotNull, _paramExp);
        }

        /// <summary>
        /// Gets sort null expression
        /// </summary>
        /// <returns></returns>
        public Expression<Func<T, bool>> GetSortNullExpression()
        {
            // Set together with the not-null test by the same sort paths, so the two getters
            // return null or a predicate at the same times.
            if (_sortNull == null)
                return null;

            return Expression.Lambda<Func<T, bool>>(_sortNull, _paramExp);
        }

        #endregion


        /// <summary>
        /// Filter kinds that the Add and sort paths branch on. Parent_Relation_Parent is produced
        /// only by the sort path, for primary_parent__v. None is the sort path's starting value and
        /// remains when metadata resolves nothing.
        /// </summary>
        private enum MyAccountsFilterType
        {
            Child_Account_vod,
            ChildAccount_TSF_vod,
            Product_Metrics_vod,
            Parent_Relation,
            Parent_Relation_Child,
            Parent_Relation_Parent,
            None
        }
    }
}
