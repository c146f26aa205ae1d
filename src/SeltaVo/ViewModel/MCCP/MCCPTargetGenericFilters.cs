/*
 * Builds LINQ expression trees over items of type T from dotted field paths such as Parent.Member
 * or Parent.CustomFields["key"], optionally reading one element of the parent list chosen by
 * productIndex. The two Add overloads turn a path plus a value into a binary comparison or a
 * string method call. Each ANDs its result, after its null, key and HasValue guards, into the
 * inherited _bodyFilter, so successive calls build one combined predicate over the shared
 * parameter _paramExp. GetSortExpression builds object-typed key selectors on the same parameter
 * and passes picklist fields through GetPickListFieldExpression, which looks the field up in
 * metadata. The two product-metrics methods return standalone key-exists and key-missing
 * predicates, and errors are caught, logged by the Add and sort methods, with null returned by the
 * sort and metric methods.
 */
using Metadata.SeltaVo.Metadata.VaultObject;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Localization;
using SeltaVo.Model.MCCP;
using SeltaVo.Service;

namespace SeltaVo.ViewModel.MCCP
{
    /// <summary>
    /// Extends GenericFilters&lt;T&gt; with path handling. Every method except
    /// GetPickListFieldExpression splits a dotted field name and starts from the inherited
    /// parameter _paramExp at the member named by the first segment.
    /// </summary>
    public class MCCPTargetGenericFilters<T> : GenericFilters<T>
    {
        /// <summary>
        /// Looked up from the service locator as each instance is created, and used only by
        /// GetPickListFieldExpression to fetch field definitions.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();
        /// <summary>
        /// Fields read as Nullable&lt;T&gt; properties. When the segment after the dot is in this
        /// list, the Add overloads add a not-null check and work on .Value. The match is exact and
        /// case-sensitive.
        /// </summary>
        private static readonly IList<string> _nullableFields = new List<string>()
         {
            "channel_attainment__v",
            "product_attainment__v",
            "team_channel_attainment__v",
            "team_product_attainment__v",
            "detail_priority__v",
            "last_calculated__v",
            "product_actual_activity__v",
            "product_activity_goal__v",
            "product_activity_max__v",
            "product_activity_remaining__v",
            "product_interactions_actual__v",
            "product_interactions_earned__v",
            "product_interactions_goal__v",
            "zvod_last_activity_date__v",
            "team_product_actual_activity__v",
            "team_product_activity_goal__v",
            "team_product_activity_max__v",
            "team_product_activity_remaining__v",
            "team_product_interactions_actual__v",
            "team_product_interactions_earned__v",
            "team_product_interactions_goal__v",
            "zvod_team_last_activity_date__v",
            "channel_activity_actual__v",
            "channel_activity_goal__v",
            "channel_activity_max__v",
            "channel_activity_remaining__v",
            "channel_interactions_actual__v",
            "channel_interactions_earned__v",
            "channel_interactions_goal__v",
            "team_channel_activity_actual__v",
            "team_channel_activity_goal__v",
            "team_channel_activity_max__v",
            "team_channel_activity_remaining__v",
            "team_channel_interactions_actual__v",
            "team_channel_interactions_earned__v",
            "team_channel_interactions_goal__v"
        };

        /// <summary>
        /// Sets nothing itself; _paramExp and _bodyFilter used below come from
        /// GenericFilters&lt;T&gt;.
        /// </summary>
        public MCCPTargetGenericFilters()
        {

        }
        /// <summary>
        /// Builds one comparison on the field path and ANDs it, with its guard checks, into
        /// _bodyFilter. A name with no dot adds nothing. comparisonValueType stands in for the
        /// value's type when comparisonValue is null, and productIndex &gt;= 0 selects one element
        /// of the parent list.
        /// </summary>
        public void Add(string fieldName, ExpressionType comparisonOperator, object comparisonValue, Type comparisonValueType, int productIndex)
        {
            try
            {
                // Only the six relational operators are accepted, and ordering operators also need
                // a non-null value. For example, GreaterThan with null throws here, the outer
                // catch logs it, and nothing is added to the filter.
                switch (comparisonOperator)
                {
                    case ExpressionType.Equal:
                    case ExpressionType.GreaterThan:
                    case ExpressionType.GreaterThanOrEqual:
                    case ExpressionType.LessThan:
                    case ExpressionType.LessThanOrEqual:
                    case ExpressionType.NotEqual:
                        if (comparisonValue != null || comparisonOperator == ExpressionType.Equal || comparisonOperator == ExpressionType.NotEqual)
                        {
                            break;
                        }
                        else
                        {
                            throw new NotSupportedException(string.Format("Operator {0} is not supported in MCCPTargetGenericFilters.Add for comparing null value", comparisonOperator.ToString()));
                        }
                    default:
                        throw new NotSupportedException(string.Format("Operator {0} is not supported in MCCPTargetGenericFilters.Add", comparisonOperator.ToString()));
                }

                // The constant takes the value's runtime type, so 5 becomes an int constant and
                // the field side must end with the same type for MakeBinary. A null starts as an
                // object-typed constant and may be retyped further down.
                Expression constLeft = comparisonValue == null ? Expression.Constant(null, typeof(object)) : Expression.Constant(comparisonValue, comparisonValue.GetType());
                if (!String.IsNullOrEmpty(fieldName) && fieldName.Contains('.'))
                {
                    string fullFieldName = fieldName;
                    // Only the first two dot-separated parts are used: for
                    // MCCPProducts.CustomFields["x"], firstParam is MCCPProducts and fieldName
                    // becomes CustomFields["x"].
                    string[] fieldSplit = fieldName.Split('.');
                    string firstParam = fieldSplit[0];
                    fieldName = fieldSplit[1];
                    // Expression.Property throws if the first part is not a property of T, which
                    // reaches the outer catch before _bodyFilter is touched.
                    Expression targetProp = Expression.Property(_paramExp, firstParam);

                    // Despite its name this is a not-null test on the parent member. AndAlso
                    // evaluates left to right, so putting it first keeps the later member accesses
                    // from running on a null parent.
                    Expression targetIsNull = Expression.NotEqual(targetProp, Expression.Constant(null, typeof(object)));

                    // The result of our expression to be AND'd into our overall filter body (if it exists)
                    Expression prodIsNull = null;
                    // These hold guard checks made while resolving the field, which are ANDed in
                    // ahead of the comparison; each stays null when its branch does not apply.
                    Expression dateHasValueExp = null;
                    Expression productCustomFieldMethodExp = null;
                    Expression productContainsCustomFieldKeyExp = null;
                    // _bodyFilter changes here, before the comparison is built, so if a later step
                    // throws and is logged, this parent check remains in the filter.
                    if (_bodyFilter == null)
                        _bodyFilter = targetIsNull;
                    else
                    {
                        _bodyFilter = Expression.AndAlso(_bodyFilter, targetIsNull);
                    }

                    //if productIndex >= 0, it means target has a list of products and the user has specified to filter by
                    //a particular product. The filter query will be on the specified product in the list only.
                    if (productIndex >= 0)
                    {
                        if (!String.IsNullOrEmpty(fullFieldName) && fullFieldName.StartsWith("MCCPProducts.CustomFields[") && fullFieldName.EndsWith("]"))
                        {
                            // Drops 14 leading and 2 trailing characters of the bracket form. With
                            // CustomFields["rating__c"] (25 characters) this gives Substring(14,
                            // 9), which is rating__c.
                            string productFieldName = fieldName.Substring(14, fieldName.Length - 16);
                            // Reads the list element at productIndex through the
                            // List<MMCCyclePlanProduct> indexer, then that product's CustomFields
                            // dictionary.
                            targetProp = Expression.MakeIndex(targetProp, typeof(List<MMCCyclePlanProduct>).GetProperty("Item"), new ConstantExpression[] { Expression.Constant(productIndex) });
                            targetProp = Expression.Property(targetProp, "CustomFields");
                            ConstantExpression customFieldNameConstantExp = Expression.Constant(productFieldName, typeof(string));
                            MethodInfo containsKeyInfo = typeof(IDictionary<string, object>).GetMethod("ContainsKey", new Type[] { typeof(string) });
                            // The ContainsKey call is kept aside and ANDed in before the
                            // comparison, so the indexer built next only runs for products that
                            // hold the key.
                            productContainsCustomFieldKeyExp = Expression.Call(targetProp, containsKeyInfo, new Expression[] { customFieldNameConstantExp });
                            targetProp = Expression.MakeIndex(targetProp, typeof(IDictionary<string, object>).GetProperty("Item"), new ConstantExpression[] { Expression.Constant(productFieldName) }); ;

                            // The type comes from the value itself, or from comparisonValueType
                            // when the value is null. Value types map to their nullable form so a
                            // null stored object converts without failing; a double 3.5 gives
                            // double?.
                            Type targetCustomFieldsTypeAlt = comparisonValue != null ? comparisonValue.GetType() : comparisonValueType;
                            Type nullableComparisonValueType = null;
                            if (targetCustomFieldsTypeAlt == typeof(DateTime))
                            {
                                nullableComparisonValueType = typeof(DateTime?);
                            }
                            else if (targetCustomFieldsTypeAlt == typeof(short))
                            {
                                nullableComparisonValueType = typeof(short?);
                            }
                            else if (targetCustomFieldsTypeAlt == typeof(int))
                            {
                                nullableComparisonValueType = typeof(int?);
                            }
                            else if (targetCustomFieldsTypeAlt == typeof(long))
                            {
                                nullableComparisonValueType = typeof(long?);
                            }
                            else if (targetCustomFieldsTypeAlt == typeof(double))
                            {
                                nullableComparisonValueType = typeof(double?);
                            }
                            else if (targetCustomFieldsTypeAlt == typeof(decimal))
                            {
                                nullableComparisonValueType = typeof(decimal?);
                            }
                            else if (targetCustomFieldsTypeAlt == typeof(bool))
                            {
                                nullableComparisonValueType = typeof(bool?);
                            }
                            else
                            {
                                // Any other type, such as string, is used unchanged, so the
                                // Convert below is a reference cast.
                                nullableComparisonValueType = targetCustomFieldsTypeAlt;
                            }

                            // Casts the dictionary's object to the chosen type, so the stored
                            // value must be of that type for the filter to evaluate.
                            targetProp = Expression.Convert(targetProp, nullableComparisonValueType);
                            // Only a nullable type has HasValue. For int?, the HasValue check is
                            // kept for _bodyFilter and Value is compared. For string,
                            // Expression.Property throws and the catch adds a not-null check
                            // instead. With a null value neither runs, and the nullable field
                            // itself is compared with null.
                            try
                            {
                                if (comparisonValue != null)
                                {
                                    dateHasValueExp = Expression.Property(targetProp, "HasValue");
                                    targetProp = Expression.Property(targetProp, "Value");
                                    if (targetCustomFieldsTypeAlt == typeof(DateTime))
                                    {
                                        // Only the field side is cut to its Date part, so stored
                                        // times of day are ignored; the constant is compared as
                                        // passed.
                                        targetProp = Expression.Property(targetProp, "Date");
                                    }
                                }
                            }
                            catch
                            {
                                productCustomFieldMethodExp = Expression.NotEqual(targetProp, Expression.Constant(null, typeof(object)));
                            }

                        }
                        else
                        {
                            // A plain member of the selected product, read from the list element
                            // at productIndex.
                            targetProp = Expression.MakeIndex(targetProp, typeof(List<MMCCyclePlanProduct>).GetProperty("Item"), new ConstantExpression[] { Expression.Constant(productIndex) });
                            targetProp = Expression.Property(targetProp, fieldName);
                        }
                    }
                    else
                    {
                        // Same conversion as the product branch but on the parent's own
                        // CustomFields. No ContainsKey check is added on this branch.
                        if (fieldName.StartsWith("CustomFields[") && fieldName.EndsWith("]"))
                        {
                            string subString = fieldName.Substring(14, fieldName.Length - 16);
                            targetProp = Expression.Property(targetProp, "CustomFields");
                            targetProp = Expression.MakeIndex(targetProp, typeof(IDictionary<string, object>).GetProperty("Item"), new ConstantExpression[] { Expression.Constant(subString) });
                            // Chosen as at the product branch: the value's runtime type, or
                            // comparisonValueType for null, mapped to its nullable form for value
                            // types.
                            Type targetCustomFieldsType = comparisonValue != null ? comparisonValue.GetType() : comparisonValueType;
                            Type nullableComparisonValueType = null;
                            if (targetCustomFieldsType == typeof(DateTime))
                            {
                                nullableComparisonValueType = typeof(DateTime?);
                            }
                            else if (targetCustomFieldsType == typeof(short))
                            {
                                nullableComparisonValueType = typeof(short?);
                            }
                            else if (targetCustomFieldsType == typeof(int))
                            {
                                nullableComparisonValueType = typeof(int?);
                            }
                            else if (targetCustomFieldsType == typeof(long))
                            {
                                nullableComparisonValueType = typeof(long?);
                            }
                            else if (targetCustomFieldsType == typeof(double))
                            {
                                nullableComparisonValueType = typeof(double?);
                            }
                            else if (targetCustomFieldsType == typeof(decimal))
                            {
                                nullableComparisonValueType = typeof(decimal?);
                            }
                            else if (targetCustomFieldsType == typeof(bool))
                            {
                                nullableComparisonValueType = typeof(bool?);
                            }
                            else
                            {
                                nullableComparisonValueType = targetCustomFieldsType;
                            }

                            // As above, a non-null value on a nullable type adds HasValue and
                            // compares Value, with the date part for DateTime. A reference type
                            // ends in the catch with a not-null check.
                            targetProp = Expression.Convert(targetProp, nullableComparisonValueType);
                            try
                            {
                                if (comparisonValue != null)
                                {
                                    dateHasValueExp = Expression.Property(targetProp, "HasValue");
                                    targetProp = Expression.Property(targetProp, "Value");
                                    if (targetCustomFieldsType == typeof(DateTime))
                                    {
                                        targetProp = Expression.Property(targetProp, "Date");
                                    }
                                }
                            }
                            catch
                            {
                                productCustomFieldMethodExp = Expression.NotEqual(targetProp, Expression.Constant(null, typeof(object)));
                            }
                        }
                        else
                        {
                            //if productIndex < 0, it means target does not have a product list.
                            targetProp = Expression.Property(targetProp, fieldName);
                        }
                    }

                    // Set when a field from _nullableFields is unwrapped, so its not-null check is
                    // ANDed in ahead of the comparison.
                    bool aAddedPredicate = false;

                    // If the field is nullable on the object and a value is given, add a != null filter
                    if (_nullableFields.Contains(fieldName) && comparisonValue != null)
                    {
                        // The lookup uses the segment after the dot, such as
                        // product_attainment__v. The field is tested for null and its Value
                        // compared, so a null field fails the filter rather than failing at Value.
                        prodIsNull = Expression.NotEqual(targetProp, Expression.Constant(null, typeof(object)));
                        targetProp = Expression.Property(targetProp, "Value");
                        aAddedPredicate = true;
                    }

                    // The field expression and the constant must have matching types here, or
                    // MakeBinary throws and the filter is skipped and logged.
                    // A null value compared with a nullable field is typed to that field.
                    if (comparisonValue == null && Nullable.GetUnderlyingType(targetProp.Type) != null)
                    {
                        // For an int? field and a null value, the constant is retyped to int?,
                        // giving field == null with matching types. Against a reference-typed
                        // field the object-typed constant is kept.
                        constLeft = Expression.Constant(null, targetProp.Type);
                    }
                    // The operator comes from comparisonOperator; for example, LessThanOrEqual on
                    // a double field with a double constant gives field <= value.
                    var binExp = Expression.MakeBinary(comparisonOperator, targetProp, constLeft);

                    // A null string filter also matches empty strings. Equal becomes field == null
                    // || field == "", and NotEqual becomes field != null && field != "".
                    if (comparisonValue == null && comparisonValueType == typeof(string))
                    {
                        if (comparisonOperator == ExpressionType.Equal)
                        {
                            binExp = Expression.OrElse(binExp, Expression.MakeBinary(comparisonOperator, targetProp, Expression.Constant(System.String.Empty, comparisonValueType)));
                        }
                        else if (comparisonOperator == ExpressionType.NotEqual)
                        {
                            binExp = Expression.AndAlso(binExp, Expression.MakeBinary(comparisonOperator, targetProp, Expression.Constant(System.String.Empty, comparisonValueType)));
                        }

                    }

                    // The not-null check goes in before binExp, so AndAlso stops before .Value is
                    // read on a null field.
                    if (aAddedPredicate)
                    {
                        if (_bodyFilter == null)
                            _bodyFilter = prodIsNull;
                        else
                            _bodyFilter = Expression.AndAlso(_bodyFilter, prodIsNull);
                    }
                    // _bodyFilter was set to the parent check above, so it is not null here and
                    // the else branch always runs. Guards are added in the order key present,
                    // HasValue, not null, then the comparison, each protecting accesses inside
                    // binExp.
                    if (_bodyFilter == null)
                        _bodyFilter = binExp;
                    else
                    {
                        if (productContainsCustomFieldKeyExp != null)
                        {
                            _bodyFilter = Expression.AndAlso(_bodyFilter, productContainsCustomFieldKeyExp);
                        }
                        if (dateHasValueExp != null)
                        {
                            _bodyFilter = Expression.AndAlso(_bodyFilter, dateHasValueExp);
                        }
                        if (productCustomFieldMethodExp != null && comparisonValue != null)
                        {
                            _bodyFilter = Expression.AndAlso(_bodyFilter, productCustomFieldMethodExp);
                        }
                        _bodyFilter = Expression.AndAlso(_bodyFilter, binExp);
                    }
                }
            }
            catch (Exception exception)
            {
                // Errors, including the NotSupportedException above, are logged by message only
                // and not rethrown, so callers get no sign that the filter was skipped.
                Logger.Critical("Add method in MCCPTargetGenericFilters", exception.Message);
            }
        }

        /// <summary>
        /// Builds a string-method filter instead of a binary comparison: Contains, StartsWith or
        /// NotContain, the negated Contains. It uses the same path forms, product indexing and
        /// ANDing into _bodyFilter as the comparison overload.
        /// </summary>
        public void Add(string fieldName, object comparisonValue, int productIndex, string methodName)
        {
            try
            {
                // Names match exactly; any other name or casing throws and is logged below.
                if (methodName != "Contains" && methodName != "StartsWith" && methodName != "NotContain")
                {
                    throw new NotSupportedException(string.Format("Operator {0} is not supported in MCCPTargetGenericFilters.Add", methodName));
                }
                if (comparisonValue == null)
                {
                    // A null value becomes an empty string, so the GetType calls that follow need
                    // no null test and the constant is a string unless a non-string value was
                    // passed.
                    comparisonValue = System.String.Empty;
                }

                Expression constLeft = Expression.Constant(comparisonValue, comparisonValue.GetType());

                if (!String.IsNullOrEmpty(fieldName) && fieldName.Contains('.'))
                {
                    string fullFieldName = fieldName;
                    string[] fieldSplit = fieldName.Split('.');
                    string firstParam = fieldSplit[0];
                    fieldName = fieldSplit[1];
                    Expression targetProp = Expression.Property(_paramExp, firstParam);

                    // Not-null test on the parent, ANDed in first so later accesses do not run on
                    // a null parent.
                    Expression targetIsNull = Expression.NotEqual(targetProp, Expression.Constant(null, typeof(object)));


                    Expression prodIsNull = null;
                    Expression productCustomFieldMethodExp = null;
                    Expression dateHasValueExp = null;
                    Expression productContainsCustomFieldKeyExp = null;
                    // _bodyFilter gains the parent check before anything else is built; a later
                    // failure leaves that check in place.
                    if (_bodyFilter == null)
                        _bodyFilter = targetIsNull;
                    else
                    {
                        _bodyFilter = Expression.AndAlso(_bodyFilter, targetIsNull);
                    }

                    //if productIndex >= 0, it means target has a list of products and the user has specified to filter by
                    //a particular product. The filter query will be on the specified product in the list only.
                    if (productIndex >= 0)
                    {
                        if (!String.IsNullOrEmpty(fullFieldName) && fullFieldName.StartsWith("MCCPProducts.CustomFields[") && fullFieldName.EndsWith("]"))
                        {
                            // Same key extraction as in the comparison overload:
                            // CustomFields["name__c"] yields name__c.
                            string productFieldName = fieldName.Substring(14, fieldName.Length - 16);
                            targetProp = Expression.MakeIndex(targetProp, typeof(List<MMCCyclePlanProduct>).GetProperty("Item"), new ConstantExpression[] { Expression.Constant(productIndex) });
                            targetProp = Expression.Property(targetProp, "CustomFields");
                            ConstantExpression customFieldNameConstantExp = Expression.Constant(productFieldName, typeof(string));
                            MethodInfo containsKeyInfo = typeof(IDictionary<string, object>).GetMethod("ContainsKey", new Type[] { typeof(string) });
                            // Kept aside and ANDed in before the method call, so the indexer below
                            // only runs on products holding the key.
                            productContainsCustomFieldKeyExp = Expression.Call(targetProp, containsKeyInfo, new Expression[] { customFieldNameConstantExp });
                            targetProp = Expression.MakeIndex(targetProp, typeof(IDictionary<string, object>).GetProperty("Item"), new ConstantExpression[] { Expression.Constant(productFieldName) });

                            // The stored value is always cast to string on this branch, whatever
                            // comparisonValue's type is.
                            Type nullableComparisonValueType = typeof(string);

                            targetProp = Expression.Convert(targetProp, nullableComparisonValueType);
                            // string has no HasValue, so this try always ends in the catch, which
                            // adds a not-null check; dateHasValueExp stays null here.
                            try
                            {
                                dateHasValueExp = Expression.Property(targetProp, "HasValue");
                                targetProp = Expression.Property(targetProp, "Value");
                            }
                            catch
                            {
                                productCustomFieldMethodExp = Expression.NotEqual(targetProp, Expression.Constant(null, typeof(object)));
                            }
                        }
                        else
                        {
                            targetProp = Expression.MakeIndex(targetProp, typeof(List<MMCCyclePlanProduct>).GetProperty("Item"), new ConstantExpression[] { Expression.Constant(productIndex) });
                            targetProp = Expression.Property(targetProp, fieldName);
                        }
                    }
                    else
                    {
                        //if productIndex < 0, it means target does not have a product list.
                        if (fieldName.StartsWith("CustomFields[") && fieldName.EndsWith("]"))
                        {
                            // Same trim as above, reading the parent's own CustomFields with no
                            // ContainsKey guard.
                            string subString = fieldName.Substring(14, fieldName.Length - 16);
                            targetProp = Expression.Property(targetProp, "CustomFields");
                            targetProp = Expression.MakeIndex(targetProp, typeof(IDictionary<string, object>).GetProperty("Item"), new ConstantExpression[] { Expression.Constant(subString) });
                            // Cast to DateTime? for a DateTime value and to the value's own type
                            // otherwise, which is string for a string or a substituted null.
                            targetProp = Expression.Convert(targetProp, comparisonValue.GetType() == typeof(DateTime) ? typeof(DateTime?) : comparisonValue.GetType());

                            // DateTime gets a HasValue check and compares Value; any other type
                            // gets a not-null check instead.
                            if (comparisonValue.GetType() == typeof(DateTime))
                            {
                                dateHasValueExp = Expression.Property(targetProp, "HasValue");
                                targetProp = Expression.Property(targetProp, "Value");
                            }
                            else
                            {
                                productCustomFieldMethodExp = Expression.NotEqual(targetProp, Expression.Constant(null, typeof(object)));
                            }
                        }
                        else
                        {
                            targetProp = Expression.Property(targetProp, fieldName);
                        }
                    }

                    bool aAddedPredicate = false;

                    // If the field is nullable on the object, add a != null filter
                    if (_nullableFields.Contains(fieldName))
                    {
                        // Unlike the comparison overload, this check does not depend on the value,
                        // which cannot be null here; the field is null-tested and its Value
                        // becomes the call target.
                        prodIsNull = Expression.NotEqual(targetProp, Expression.Constant(null, typeof(object)));
                        targetProp = Expression.Property(targetProp, "Value");
                        aAddedPredicate = true;
                    }

                    // NotContain reuses string.Contains(string) and is negated below. Asking for
                    // the single-string-parameter signature picks that overload, so StartsWith
                    // resolves to StartsWith(string).
                    MethodInfo methodCallInfo = typeof(string).GetMethod(methodName == "NotContain" ? "Contains" : methodName, new[] { typeof(string) });
                    // The call target must be a string expression and constLeft a string constant,
                    // or Expression.Call throws and the filter is logged and skipped.
                    Expression binExp = Expression.Call(targetProp, methodCallInfo, new Expression[] { constLeft });
                    if (methodName == "NotContain")
                    {
                        binExp = Expression.Not(binExp);
                    }

                    if (aAddedPredicate)
                    {
                        if (_bodyFilter == null)
                            _bodyFilter = prodIsNull;
                        else
                            _bodyFilter = Expression.AndAlso(_bodyFilter, prodIsNull);
                    }
                    // _bodyFilter already holds the parent check, so only the else branch runs.
                    // Guards go in before the method call so AndAlso evaluates them first.
                    if (_bodyFilter == null)
                        _bodyFilter = binExp;
                    else
                    {
                        if (productContainsCustomFieldKeyExp != null)
                        {
                            _bodyFilter = Expression.AndAlso(_bodyFilter, productContainsCustomFieldKeyExp);
                        }
                        // HasValue goes in only for a DateTime value, the one case where the
                        // branch above builds it.
                        if (dateHasValueExp != null && comparisonValue.GetType() == typeof(DateTime))
                        {
                            _bodyFilter = Expression.AndAlso(_bodyFilter, dateHasValueExp);
                        }
                        if (productCustomFieldMethodExp != null)
                        {
                            _bodyFilter = Expression.AndAlso(_bodyFilter, productCustomFieldMethodExp);
                        }
                        _bodyFilter = Expression.AndAlso(_bodyFilter, binExp);
                    }
                }
            }
            catch (Exception exception)
            {
                // Logged, not rethrown; _bodyFilter keeps any checks added before the failure.
                Logger.Critical("Add method in MCCPTargetGenericFilters", exception.Message);
            }
        }

        /// <summary>
        /// Returns a T to object key selector for ordering by the same path forms; the default
        /// productIndex of -1 reads from the parent directly. Returns null when the name has no dot
        /// or building fails, so callers must handle null.
        /// </summary>
        public Expression<Func<T, object>> GetSortExpression(string fieldName, int productIndex = -1)
        {
            Expression<Func<T, object>> sortExpression = null;

            try
            {
                if (!String.IsNullOrEmpty(fieldName) && fieldName.Contains('.'))
                {
                    string[] fieldSplit = fieldName.Split('.');
                    string firstParam = fieldSplit[0];
                    fieldName = fieldSplit[1];
                    Expression targetProp = Expression.Property(_paramExp, firstParam);

                    if (productIndex >= 0)
                    {
                        // Selects the element at productIndex first, so every item is sorted by
                        // that same position in its list.
                        targetProp = Expression.MakeIndex(targetProp, typeof(List<MMCCyclePlanProduct>).GetProperty("Item"), new ConstantExpression[] { Expression.Constant(productIndex) });
                        if (fieldName.StartsWith("CustomFields[") && fieldName.EndsWith("]"))
                        {
                            string subString = fieldName.Substring(14, fieldName.Length - 16);
                            targetProp = Expression.Property(targetProp, "CustomFields");
                            // Builds ContainsKey ? dict[key] : null, so an item without the key
                            // sorts as null instead of reaching the indexer. Both branches are
                            // object-typed, as Condition requires.
                            targetProp = Expression.Condition(Expression.Call(targetProp, typeof(IDictionary<string, object>).GetMethod("ContainsKey", new Type[] { typeof(string) }), Expression.Constant(subString)), Expression.MakeIndex(targetProp, typeof(IDictionary<string, object>).GetProperty("Item"), new ConstantExpression[] { Expression.Constant(subString) }), Expression.Constant(null, typeof(object)));

                            // Picklist fields are sent with value only. So we need to get the label and set the value accordingly.
                            targetProp = GetPickListFieldExpression(firstParam, subString, targetProp);
                        }
                        else
                        {
                            // Boxing to object fits value-type members into the Func<T, object>
                            // result; the picklist step may then replace the value.
                            targetProp = Expression.Convert(Expression.Property(targetProp, fieldName), typeof(object));
                            targetProp = GetPickListFieldExpression(firstParam, fieldName, targetProp);
                        }
                    }
                    else
                    {
                        if (fieldName.StartsWith("CustomFields[") && fieldName.EndsWith("]"))
                        {
                            // Same 14-and-2 character trim and guarded lookup as the product
                            // branch, on the parent's own CustomFields.
                            string subString = fieldName.Substring(14, fieldName.Length - 16);
                            targetProp = Expression.Property(targetProp, "CustomFields");
                            targetProp = Expression.Condition(Expression.Call(targetProp, typeof(IDictionary<string, object>).GetMethod("ContainsKey", new Type[] { typeof(string) }), Expression.Constant(subString)), Expression.MakeIndex(targetProp, typeof(IDictionary<string, object>).GetProperty("Item"), new ConstantExpression[] { Expression.Constant(subString) }), Expression.Constant(null, typeof(object)));

                            // Picklist fields are sent with value only. So we need to get the label and set the value accordingly.
                            targetProp = GetPickListFieldExpression(firstParam, subString, targetProp);
                        }
                        else
                        {
                            // Boxes the parent's member to object and passes it through the
                            // picklist step like the other branches.
                            targetProp = Expression.Convert(Expression.Property(targetProp, fieldName), typeof(object));
                            targetProp = GetPickListFieldExpression(firstParam, fieldName, targetProp);
                        }
                    }
                    // The lambda reuses the inherited _paramExp, the same parameter the filter
                    // expressions are built on.
                    sortExpression = Expression.Lambda<Func<T, object>>(targetProp, new ParameterExpression[] { _paramExp });
                }
            }
            catch (Exception exception)
            {
                Logger.Critical("GetSortExpression method in MCCPTargetGenericFilters", exception.Message);
            }

            return sortExpression;
        }

        /// <summary>
        /// Get the expression to retrieve the label instead of the value if the field is a picklist field.
        /// If the field is not a picklist field the expression is returned as is.
        /// </summary>
        /// <param name="objName">Name of the object the field belongs to</param>
        /// <param name="fieldName">Name of the field</param>
        /// <param name="fieldAccess">The expression to retrieve the field value</param>
        /// <returns>The expression updated if the field is a picklist field</returns>
        public Expression GetPickListFieldExpression(string objName, string fieldName, Expression fieldAccess)
        {
            string objectName = String.Empty;

            // Maps the parent property name to a metadata object name; names other than these
            // three leave objectName as String.Empty.
            if (objName == "MCCPProducts")
            {
                objectName = "mc_cycle_plan_product__v";
            }
            else if (objName == "MCCPChannel")
            {
                objectName = "mc_cycle_plan_channel__v";
            }
            else if (objName == "Model")
            {
                objectName = "mc_cycle_plan_target__v";
            }

            // A null result or a non-picklist field returns fieldAccess unchanged.
            Field field = _metadataProvider.GetFieldDefn(objectName, fieldName, true);

            if (field != null && field.Type == FieldType.Picklist)
            {
                // Casts the value to string and calls ValueFormatter.ValueToPicklistLabel with the
                // Field definition, so a sort compares what that call returns rather than the
                // stored values.
                fieldAccess = Expression.Convert(fieldAccess, typeof(string));
                fieldAccess = Expression.Call(typeof(ValueFormatter), "ValueToPicklistLabel", null, fieldAccess, Expression.Constant(field, typeof(Field)));
            }


            return fieldAccess;
        }

        /// <summary>
        /// Builds a T to bool test of whether the selected product's CustomFields holds the
        /// bracketed key. Only that path yields a bool body. Elsewhere the body is the property or
        /// list element itself, Expression.Lambda throws unless it is bool, and the empty catch
        /// returns null.
        /// </summary>
        public Expression<Func<T, bool>> GetProductMetricsHavingDataExpression(string fieldName, int productIndex)
        {
            Expression<Func<T, bool>> expression = null;
            try
            {
                if (!String.IsNullOrEmpty(fieldName) && fieldName.Contains('.'))
                {
                    string[] fieldSplit = fieldName.Split('.');
                    string firstParam = fieldSplit[0];
                    fieldName = fieldSplit[1];
                    Expression targetProp = Expression.Property(_paramExp, firstParam);

                    if (productIndex >= 0)
                    {
                        // Element at productIndex; the key is taken by the same 14-and-2 character
                        // trim used in Add.
                        targetProp = Expression.MakeIndex(targetProp, typeof(List<MMCCyclePlanProduct>).GetProperty("Item"), new ConstantExpression[] { Expression.Constant(productIndex) });
                        if (fieldName.StartsWith("CustomFields[") && fieldName.EndsWith("]"))
                        {
                            string subString = fieldName.Substring(14, fieldName.Length - 16);
                            targetProp = Expression.Property(targetProp, "CustomFields");
                            ConstantExpression constantExp = Expression.Constant(subString, typeof(string));
                            MethodInfo methodInfo = typeof(IDictionary<string, object>).GetMethod("ContainsKey", new Type[] { typeof(string) });
                            // The ContainsKey call is the whole body, so the test checks only that
                            // the key exists, not its value.
                            targetProp = Expression.Call(targetProp, methodInfo, new Expression[] { constantExp });
                        }
                    }

                    expression = Expression.Lambda<Func<T, bool>>(targetProp, new ParameterExpression[] { _paramExp });
                }
            }
            catch
            {

            }
            // Null when the name lacks a dot or any step threw; nothing is logged here.
            return expression;
        }
        /// <summary>
        /// Mirrors GetProductMetricsHavingDataExpression with the same ContainsKey test negated, so
        /// items whose selected product lacks the key match.
        /// </summary>
        public Expression<Func<T, bool>> GetProductMetricsNoDataExpression(string fieldName, int productIndex)
        {
            Expression<Func<T, bool>> expression = null;
            try
            {
                if (!String.IsNullOrEmpty(fieldName) && fieldName.Contains('.'))
                {
                    string[] fieldSplit = fieldName.Split('.');
                    string firstParam = fieldSplit[0];
                    fieldName = fieldSplit[1];
                    Expression targetProp = Expression.Property(_paramExp, firstParam);

                    if (productIndex >= 0)
                    {
                        targetProp = Expression.MakeIndex(targetProp, typeof(List<MMCCyclePlanProduct>).GetProperty("Item"), new ConstantExpression[] { Expression.Constant(productIndex) });
                        if (fieldName.StartsWith("CustomFields[") && fieldName.EndsWith("]"))
                        {
                            string subString = fieldName.Substring(14, fieldName.Length - 16);
                            targetProp = Expression.Property(targetProp, "CustomFields");
                            ConstantExpression constantExp = Expression.Constant(subString, typeof(string));
                            MethodInfo methodInfo = typeof(IDictionary<string, object>).GetMethod("ContainsKey", new Type[] { typeof(string) });
                            targetProp = Expression.Call(targetProp, methodInfo, new Expression[] { constantExp });
                            // Not turns the key test into a missing-key test; nothing is negated
                            // outside this branch.
                            targetProp = Expression.Not(targetProp);
                        }
                    }

                    expression = Expression.Lambda<Func<T, bool>>(targetProp, new ParameterExpression[] { _paramExp });
                }
            }
            catch
            {

            }
            // Null when the name lacks a dot or building failed; errors here are swallowed without
            // logging.
            return expression;
        }
    }
}
