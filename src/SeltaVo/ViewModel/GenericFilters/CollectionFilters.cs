/*
 * Builds a LINQ predicate over items of type T from a list of filter descriptions, each naming an
 * object, a field, and either a comparison operator or a string method with a textual value.
 * AddExpressionFilter sends each item to one of two Add overloads. These look up field metadata,
 * turn the text into typed values through CollectionFilterUtils.ConvertComparisonValue, and pass
 * them to AddComparisonOperator, AddMethodCall or AddMethodCallForRelativeDate. Those builders
 * start from the property of T that ObjectAndPropertyMatchDict names for the object, let
 * GetFieldAccessExpression walk to the field (a plain property, a referenced record's Name, or a
 * CustomFields entry), and AND their guards and condition into the inherited _bodyFilter, so
 * filters accumulate across calls. Custom-field filters also leave a separate null-value body that
 * GetEqualNullExpression exposes.
 */
using Metadata.SeltaVo.Metadata.VaultObject;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Localization;
using CommonServiceLocator;

using SeltaVo.Model;
using SeltaVo.Service;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Validation;

namespace SeltaVo.ViewModel.GenericFilters
{
    /// <summary>
    /// This class is used for constructing the filters applied on account collections.
    /// </summary>
    public class CollectionFilters<T> : GenericFilters<T>
    {
        /// <summary>
        /// Holds _bodyFilter as it stood when a custom-field filter was added, ANDed with a test
        /// that the custom field's value is null; it stays null until such a filter is added, and
        /// each later custom-field filter replaces it.
        /// </summary>
        private Expression _bodyFilterEqualNull;
        /// <summary>
        /// Maps an object name such as "Account" to the name of the property on T that holds that
        /// object; filters for an object name not in this map add nothing, so it must be filled
        /// before AddExpressionFilter is called.
        /// </summary>
        public Dictionary<string, string> ObjectAndPropertyMatchDict { get; set; }
        /// <summary>
        /// Resolved through the service locator when the instance is constructed, so the locator
        /// must be configured before a CollectionFilters is created.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        private ExpressionType[] _comparisonOperators = { ExpressionType.Equal, ExpressionType.NotEqual, ExpressionType.GreaterThan, ExpressionType.GreaterThanOrEqual, ExpressionType.LessThan, ExpressionType.LessThanOrEqual };
        private string[] _methodCalls = { "Contains", "NotContain", "StartsWith" };

        /// <summary>
        /// Returns a lambda expression which can be used to apply filter on a collection
        /// </summary>
        public Expression<Func<T, bool>> GetEqualNullExpression()
        {
            // Null means no custom-field filter has been added yet.
            if (_bodyFilterEqualNull == null) return null;

            // Uses the same parameter as the main filter body, so the lambda applies to the same
            // item type T.
            return Expression.Lambda<Func<T, bool>>(_bodyFilterEqualNull, _paramExp);
        }

        /// <summary>
        /// Creates multiple filters based on the collection of objects passed in
        /// </summary>
        /// <param name="items">This parameter is a collection of ExpressionFilterItem type.</param>
        public void AddExpressionFilter(List<ExpressionFilterItem> items)
        {
            if (items == null) return;

            // Items are processed in order and each adds to the shared body, so their conditions
            // end up joined with AND in list order.
            foreach (var item in items)
            {
                if (item != null)
                {
                    // An operator takes precedence over CallMethod; a null item, or one with
                    // neither an operator nor a method, is ignored.
                    if (item.ComparisonOperator.HasValue)
                    {
                        Add(item.SObjectName, item.FieldName, item.ComparisonOperator.Value, item.ComparisonValue);
                    }
                    else if(!String.IsNullOrEmpty(item.CallMethod))
                    {
                        Add(item.SObjectName, item.FieldName, item.ComparisonValue, item.CallMethod);
                    }
                }
            }
        }

        /// <summary>
        /// Validates the operator, resolves the field's metadata, converts the value text, then
        /// decides how to build the filter; a relative date value becomes either a range test or a
        /// comparison against one end of its range.
        /// </summary>
        private void Add(string sObjName, string fldName, ExpressionType comparisonOperator, string comparisonValue)
        {
            switch (comparisonOperator)
            {
                case ExpressionType.Equal:
                case ExpressionType.NotEqual:
                case ExpressionType.GreaterThan:
                case ExpressionType.GreaterThanOrEqual:
                case ExpressionType.LessThan:
                case ExpressionType.LessThanOrEqual:
                    break;
                default:
                    // Thrown before the try block, so an unsupported operator escapes
                    // AddExpressionFilter and the remaining items in that list are not processed.
                    throw new NotSupportedException(String.Format("Operator {0} is not supported in CollectionFilters.Add method", comparisonOperator));
            }
            try
            {
                // Missing names or an unknown field return without changing the filter.
                if (string.IsNullOrEmpty(sObjName) || string.IsNullOrEmpty(fldName)) 
                    return;

                Field field = _metadataProvider.GetObjectField(fldName, sObjName, true);
                if (field == null) 
                    return;

                // A null result, from empty value text, falls through to AddComparisonOperator,
                // which returns without adding anything.
                List<object> comparisonValues = CollectionFilterUtils.ConvertComparisonValue(comparisonValue, field);
                // A single relative date has a Start and an End. Equality becomes a Between test.
                // Greater than the range means after its End, at least the range means from its
                // Start, less than means before its Start, and at most means up to its End.
                if (comparisonValues != null && comparisonValues.Count == 1 && comparisonValues[0] is RelativeDate)
                {
                    switch (comparisonOperator)
                    {
                        case ExpressionType.Equal:
                            AddMethodCallForRelativeDate(sObjName, fldName, comparisonValues, "Between");
                            break;
                        case ExpressionType.NotEqual:
                            AddMethodCallForRelativeDate(sObjName, fldName, comparisonValues, "NotBetween");
                            break;
                        case ExpressionType.GreaterThan:
                            AddComparisonOperator(sObjName, fldName, comparisonOperator, new List<object> { (comparisonValues[0] as RelativeDate).End });
                            break;
                        case ExpressionType.GreaterThanOrEqual:
                            AddComparisonOperator(sObjName, fldName, ExpressionType.GreaterThanOrEqual, new List<object> { (comparisonValues[0] as RelativeDate).Start });
                            break;
                        case ExpressionType.LessThan:
                            AddComparisonOperator(sObjName, fldName, comparisonOperator, new List<object> { (comparisonValues[0] as RelativeDate).Start });
                            break;
                        case ExpressionType.LessThanOrEqual:
                            AddComparisonOperator(sObjName, fldName, ExpressionType.LessThanOrEqual, new List<object> { (comparisonValues[0] as RelativeDate).End });
                            break;
                        default:
                            break;
                    }
                }
                else if (comparisonValues != null && comparisonValues.Count > 1 && comparisonValues[0] is RelativeDate)
                {
                    // Thrown inside the try, so several relative dates are only logged and no
                    // filter is added, unlike the unsupported-operator case above.
                    throw new NotSupportedException("Comparison value " + comparisonValue + " is not supported in CollectionFilters.Add method");
                }
                else
                {
                    // Plain values, including the "NULL" marker and lists split on ",,", go
                    // through the general comparison builder.
                    AddComparisonOperator(sObjName, fldName, comparisonOperator, comparisonValues);
                }
            }
            catch (Exception ex)
            {
                // The error is logged and swallowed; the caller gets no signal that the filter was
                // not added.
                Logger.Critical("Add method in CollectionFilters", ex.Message);
            }
        }

        /// <summary>
        /// Handles the string-method forms; the value text is converted the same way as a
        /// comparison value, so "ab,,cd" yields two values tested with the same method.
        /// </summary>
        private void Add(string sObjName, string fldName, string comparisonValue, string methodName)
        {
            if (methodName != "Contains" && methodName != "StartsWith" && methodName != "NotContain")
            {
                // Like the operator overload, this check sits outside the try and propagates to
                // the caller.
                throw new NotSupportedException("Operator " + methodName + " is not supported in CollectionFilters.Add method");
            }

            try
            {
                if (string.IsNullOrEmpty(sObjName) || string.IsNullOrEmpty(fldName)) return;

                Field field = _metadataProvider.GetObjectField(fldName, sObjName, true);
                if (field == null) return;

                List<object> comparisonValues = CollectionFilterUtils.ConvertComparisonValue(comparisonValue, field);
                AddMethodCall(sObjName, fldName, comparisonValues, methodName);
            }
            catch (Exception ex)
            {
                Logger.Critical("Add method in MyAccountsGenericFilters", ex.Message);
            }
        }
			
        /// <summary>
        /// Builds one comparison filter and ANDs it onto _bodyFilter. It adds a not-null test on
        /// the object property first, then any custom-field guards, then the combined per-value
        /// comparisons, wrapped in HasValue and reference checks where needed.
        /// </summary>
        private void AddComparisonOperator(string sObjName, string fldName, ExpressionType comparisonOperator, List<object> comparisonValues)
        {
            if (comparisonValues == null || comparisonValues.Count == 0) return;
            // Without the object-to-property map no member of T can be reached, so nothing is
            // added.
            if (ObjectAndPropertyMatchDict == null || ObjectAndPropertyMatchDict.Count == 0) return;

            try
            {
                if (!ObjectAndPropertyMatchDict.ContainsKey(sObjName)) return;

                String propName = ObjectAndPropertyMatchDict[sObjName];
                Expression fieldAccess = Expression.Property(_paramExp, propName);

                // ANDed into _bodyFilter before the field is read, so under AndAlso
                // short-circuiting the field path is only evaluated for items whose object
                // property is set.
                var checkForNull = Expression.NotEqual(fieldAccess, Expression.Constant(null, typeof(object)));

                //hasValue is used to check any values to return true for objects with nullable fields
                //so that it will not convert null to false for objects with nullable fields
                // Eg. (A == null) creates a issue since initially the instance is (Account == null)
                // without hasValue, it will become (Account = false)
                // With hasValue it will become ( (Account.HasValue) == false )
                Expression hasValue = null;
                // nullCheck is used to check for null values in nonCustomField
                Expression nullCheck = null;
                // customFieldHasValue has to check whether null for CustomField
                Expression customFieldHasValue = null;
                // customFldsCountcomparison and customFldsContains will be used for custom fields checks
                BinaryExpression customFldsCountcomparison = null;
                Expression customFldsContains = null;
                // Set only for NotEqual; holds a field-is-null test so that items with no value
                // also count as not equal.
                Expression equalNull = null;

                // The model type supplies the property lookup in GetFieldAccessExpression and in
                // the "NULL" branch; an unknown object returns before anything is appended.
                Type type = SObjectBuilder.GetModelType(sObjName);
                if (type == null) return;

                // The first filter starts the body and later filters are ANDed onto it, so an item
                // must satisfy every added filter to match.
                if (_bodyFilter == null) _bodyFilter = checkForNull;
                else _bodyFilter = Expression.AndAlso(_bodyFilter, checkForNull);

                // Returns the expression that reads the field and fills the guards by reference;
                // the argument passed as customFieldHasValue receives a test that the custom value
                // is null.
                fieldAccess = GetFieldAccessExpression(fieldAccess, sObjName, type, fldName, ref hasValue, ref nullCheck, ref customFieldHasValue, ref customFldsCountcomparison, ref customFldsContains);
                Field field = _metadataProvider.GetObjectField(fldName, sObjName, true);

                BinaryExpression filter1 = null;
                foreach (object obj in comparisonValues)
                {
                    //converts (Account.value) to (Account.value == Value)
                    Expression exp1 = null;
                    // "NULL" marks a test against null rather than a real value.
                    if (!"NULL".Equals(obj))
                    {
                        Type subtype = obj.GetType();
                        Type convertType = null;
                        bool convert = false;

                        // The target type follows the field's metadata type, not the value's
                        // runtime type; numbers compare as decimal because ConvertComparisonValue
                        // parses them into decimal.
                        switch (field.Type)
                        {
                            case (global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.Number):
                                convertType = typeof(decimal);
                                break;
                            case (global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.Boolean):
                                convertType = typeof(bool);
                                break;
                            case global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.Date:
                            case global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.DateTime:
                                convertType = typeof(DateTime);
                                break;
                            default:
                                convertType = subtype;
                                // Other field types convert the field straight to the value's
                                // runtime type, for example string for text values.
                                convert = true; // dont use safe extension method for custom fields
                                break;
                        }

                        if (convert)
                        {
                            fieldAccess = Expression.Convert(fieldAccess, convertType);
                        }
                        else
                        {
                            // For numbers, booleans and dates, the field is boxed and passed to
                            // ValidationHelpers.GetValueFromObject closed over the target type,
                            // with the constants false and true as its two flags; if that overload
                            // is not found, the field stays typed as object.
                            fieldAccess = Expression.Convert(fieldAccess, typeof(object));
                            MethodInfo miGetValueFromObjectT = typeof(ValidationHelpers).GetMethod("GetValueFromObject", new Type[] { typeof(object), typeof(bool), typeof(bool) });
                            if (miGetValueFromObjectT != null)
                            {
                                miGetValueFromObjectT = miGetValueFromObjectT.MakeGenericMethod(new Type[] { convertType });
                                Expression throwWhenDefaultExp = Expression.Constant(false, typeof(bool));
                                Expression checkNullExp = Expression.Constant(true, typeof(bool));
                                fieldAccess = Expression.Call(miGetValueFromObjectT, fieldAccess, throwWhenDefaultExp, checkNullExp);
                            }
                        }

                        exp1 = Expression.Constant(obj, obj.GetType());

                        if (comparisonOperator == ExpressionType.NotEqual)
                        {
                            equalNull = Expression.Equal(fieldAccess, Expression.Constant(null, typeof(object)));
                        }

                        try
                        {
                            // If the field expression is Nullable, its HasValue tests are
                            // collected (ANDed across several values) and the comparison moves to
                            // .Value; for other types Expression.Property throws and the empty
                            // catch leaves the field expression unchanged.
                            if (hasValue == null)
                                hasValue = Expression.Property(fieldAccess, "HasValue");
                            else
                                hasValue = Expression.AndAlso(hasValue, Expression.Property(fieldAccess, "HasValue"));

                            fieldAccess = Expression.Property(fieldAccess, "Value");
                        }
                        catch
                        { }
                    }
                    else
                    {
                        // For the "NULL" marker the field is compared with a null constant. A
                        // generic property type is turned into its Nullable form: a property of
                        // type int? has the generic argument Int32, so the field is converted to
                        // Nullable<Int32>.
                        exp1 = Expression.Constant(null, typeof(object));

                        PropertyInfo prop = type.GetRuntimeProperty(fldName);
                        if (prop != null)
                        {
                            Type[] type2 = prop.PropertyType?.GetGenericArguments();
                            if (type2 != null && type2.Length != 0)
                            {
                                Type type3 = null;
                                Type subtype = type2[0];
                                if (subtype == typeof(DateTime))
                                {
                                    type3 = typeof(Nullable<DateTime>);
                                }
                                else if (subtype == typeof(Int16))
                                {
                                    type3 = typeof(Nullable<Int16>);
                                }
                                else if (subtype == typeof(Int32))
                                {
                                    type3 = typeof(Nullable<Int32>);
                                }
                                else if (subtype == typeof(Int64))
                                {
                                    type3 = typeof(Nullable<Int64>);
                                }
                                else if (subtype == typeof(Double))
                                {
                                    type3 = typeof(Nullable<Double>);
                                }
                                else if (subtype == typeof(Decimal))
                                {
                                    type3 = typeof(Nullable<Decimal>);
                                }
                                else if (subtype == typeof(Boolean))
                                {
                                    type3 = typeof(Nullable<Boolean>);
                                }
                                else
                                {
                                    // Generic arguments not listed above are used as they are.
                                    type3 = subtype;
                                }
                                fieldAccess = Expression.Convert(fieldAccess, type3);
                            }
                        }
                    }

                    // Equal joins several values with OrElse, so "a,,b" matches a or b. Every
                    // other operator joins with AndAlso, so NotEqual with "a,,b" needs the field
                    // to differ from both.
                    BinaryExpression filter2 = Expression.MakeBinary(comparisonOperator, fieldAccess, exp1);
                    if (filter1 == null) filter1 = filter2;
                    else if (comparisonOperator == ExpressionType.Equal) filter1 = Expression.OrElse(filter1, filter2);
                    else filter1 = Expression.AndAlso(filter1, filter2);
                }
                // Taken before the custom-field guards below are appended to _bodyFilter.
                if(customFieldHasValue != null)
                    _bodyFilterEqualNull = Expression.AndAlso(_bodyFilter, customFieldHasValue);

                // The key count and ContainsKey tests come before the comparison, so the
                // CustomFields indexer is reached only when the key exists.
                if (customFldsCountcomparison != null)
                    _bodyFilter = Expression.AndAlso(_bodyFilter, customFldsCountcomparison);

                if (customFldsContains != null)
                    _bodyFilter = Expression.AndAlso(_bodyFilter, customFldsContains);

                // HasValue must come first so that .Value is read only when a value exists.
                if (hasValue != null)
                {
                    filter1 = Expression.AndAlso(hasValue, filter1);
                }

                // Only the first value is checked for the "NULL" marker; a null-marker filter
                // skips the reference and null handling below.
                if (!"NULL".Equals(comparisonValues[0]))
                {
                    // For a reference field, nullCheck requires the References map to exist and to
                    // hold the relationship. Most operators require it in the body, while NotEqual
                    // lets items without the reference pass through !nullCheck || filter.
                    if (nullCheck != null && comparisonOperator != ExpressionType.NotEqual)
                    {
                        _bodyFilter = Expression.AndAlso(_bodyFilter, nullCheck);
                    }
                    else if (nullCheck != null)
                    {
                        filter1 = Expression.OrElse(Expression.Not(nullCheck), filter1);
                    }

                    // NotEqual also matches items whose field value is null.
                    if (comparisonOperator == ExpressionType.NotEqual && equalNull != null)
                    {
                        filter1 = Expression.OrElse(filter1, equalNull);
                    }
                }

                // The comparison goes last so every guard before it runs first under short-circuit
                // evaluation.
                _bodyFilter = Expression.AndAlso(_bodyFilter, filter1);
            }
            catch (Exception ex)
            {
                Logger.Critical("AddComparisonOperator method in CollectionFilters", ex.Message);

            }
        }

        /// <summary>
        /// Builds a string-method filter. Each value becomes a call of Contains or StartsWith on
        /// the field read as a string, or a negated Contains for NotContain. The results are joined
        /// and ANDed onto _bodyFilter after the same guards that AddComparisonOperator uses.
        /// </summary>
        private void AddMethodCall(string sObjName, string fldName, List<object> comparisonValues, string methodName)
        {
            if (comparisonValues == null || comparisonValues.Count == 0) return;

            try
            {
                if (string.IsNullOrEmpty(sObjName) || string.IsNullOrEmpty(fldName)) return;

                if (!ObjectAndPropertyMatchDict.ContainsKey(sObjName)) return;

                String propName = ObjectAndPropertyMatchDict[sObjName];
                Expression fieldAccess = Expression.Property(_paramExp, propName);

                Expression checkForNull = Expression.NotEqual(fieldAccess, Expression.Constant(null, typeof(object)));

                // hasValue is used to check any values to return true for objects with nullable fields
                // so that it will not convert null to false for objects with nullable fields
                // (A == null) creates a issue since initially the instance is (Account == null)
                // without hasValue, it will become (Account = false)
                // With hasValue it will become ( (Account.HasValue) == false)
                Expression hasValue = null;
                Expression nullCheck = null;
                // customFieldHasValue has to check whether null for CustomField
                Expression customFieldHasValue = null;
                // customFldsCountcomparison and customFldsContains will be used for custom fields checks
                BinaryExpression customFldsCountcomparison = null;
                Expression customFldsContains = null;

                Type type = SObjectBuilder.GetModelType(sObjName);
                if (type == null) return;

                if (_bodyFilter == null) _bodyFilter = checkForNull;
                else _bodyFilter = Expression.AndAlso(_bodyFilter, checkForNull);
                fieldAccess = GetFieldAccessExpression(fieldAccess, sObjName, type, fldName, ref hasValue, ref nullCheck, ref customFieldHasValue, ref customFldsCountcomparison, ref customFldsContains);
                Expression filter1 = null;
                foreach (var obj in comparisonValues)
                {
                    Expression obj1 = Expression.Constant(obj, obj.GetType());
                    // NotContain has no string method of its own, so it looks up Contains and
                    // negates the call below.
                    MethodInfo mi = typeof(string).GetMethod(methodName == "NotContain" ? "Contains" : methodName, new Type[] { typeof(string) });
                    Expression exp = null;
                    // Comparison names have no one-argument string method, so they are routed to
                    // static StringUtils methods that take the field and the value.
                    if (mi == null && ("GreaterThan" == methodName || "GreaterThanOrEqual" == methodName || "LessThan" == methodName || "LessThanOrEqual" == methodName))
                    {
                        MethodInfo miCompareTo = typeof(StringUtils).GetMethod(methodName, new Type[] { typeof(string), typeof(string) });
                        exp = Expression.Call(miCompareTo, fieldAccess, obj1);
                    }
                    else
                    {
                        // A field not typed as string is converted to string before the instance
                        // call.
                        exp = Expression.Call(fieldAccess.Type == typeof(string) ? fieldAccess : Expression.Convert(fieldAccess, typeof(string)), mi, obj1);
                    }

                    if (methodName == "NotContain")
                    {
                        exp = Expression.Not(exp);
                    }

                    // Contains and StartsWith join values with OrElse, so any value may match.
                    // NotContain joins with AndAlso, so "ab,,cd" with NotContain requires that
                    // neither substring occurs.
                    if (filter1 == null)
                        filter1 = exp;
                    else if (methodName == "Contains" || methodName == "StartsWith")
                        filter1 = Expression.OrElse(filter1, exp);
                    else
                        filter1 = Expression.AndAlso(filter1, exp);
                }

                if (customFieldHasValue != null)
                    _bodyFilterEqualNull = Expression.AndAlso(_bodyFilter, customFieldHasValue);

                if (customFldsCountcomparison != null)
                    _bodyFilter = Expression.AndAlso(_bodyFilter, customFldsCountcomparison);

                if (customFldsContains != null)
                    _bodyFilter = Expression.AndAlso(_bodyFilter, customFldsContains);

                // Unlike the comparison builder, HasValue is ANDed into the body itself rather
                // than into the value test.
                if (hasValue != null)
                    _bodyFilter = Expression.AndAlso(_bodyFilter, hasValue);

                // The reference presence check is always required here, so items without the
                // referenced record never match, including for NotContain.
                if (nullCheck != null) _bodyFilter = Expression.AndAlso(_bodyFilter, nullCheck);

                _bodyFilter = Expression.AndAlso(_bodyFilter, filter1);
            }
            catch (Exception ex)
            {
                Logger.Critical("AddMethodCall method in CollectionFilters", ex.Message);
            }
        }

        /// <summary>
        /// Builds a Between or NotBetween filter by calling RelativeDateUtils with the field read
        /// as DateTime? and the RelativeDate value; Add passes exactly one value, so the loop runs
        /// once.
        /// </summary>
        private void AddMethodCallForRelativeDate(string sObjName, string fldName, List<object> comparisonValues, string methodName)
        {
            if (comparisonValues == null || comparisonValues.Count == 0) return;
            if (!(comparisonValues[0] is RelativeDate)) return;
            // Only the two range names are accepted; any other name returns without change.
            if (!new string[] { "Between", "NotBetween" }.Contains(methodName)) return;

            try
            {
                if (string.IsNullOrEmpty(sObjName) || string.IsNullOrEmpty(fldName)) return;

                if (!ObjectAndPropertyMatchDict.ContainsKey(sObjName)) return;

                String propName = ObjectAndPropertyMatchDict[sObjName];
                Expression fieldAccess = Expression.Property(_paramExp, propName);

                Expression checkForNull = Expression.NotEqual(fieldAccess, Expression.Constant(null, typeof(object)));

                // hasValue is used to check any values to return true for objects with nullable fields
                // so that it will not convert null to false for objects with nullable fields
                // (A == null) creates a issue since initially the instance is (Account == null)
                // without hasValue, it will become (Account = false)
                // With hasValue it will become ( (Account.HasValue) == false)
                Expression hasValue = null;

                Expression nullCheck = null;
                // customFieldHasValue has to check whether null for CustomField
                Expression customFieldHasValue = null;
                // customFldsCountcomparison and customFldsContains will be used for custom fields checks
                BinaryExpression customFldsCountcomparison = null;
                Expression customFldsContains = null;

                Type type = SObjectBuilder.GetModelType(sObjName);
                if (type == null)
                {
                    return;
                }

                if (_bodyFilter == null)
                {
                    _bodyFilter = checkForNull;
                }
                else
                {
                    _bodyFilter = Expression.AndAlso(_bodyFilter, checkForNull);
                }
                fieldAccess = GetFieldAccessExpression(fieldAccess, sObjName, type, fldName, ref hasValue, ref nullCheck, ref customFieldHasValue, ref customFldsCountcomparison, ref customFldsContains);
                // The conversion to DateTime? matches the (DateTime?, RelativeDate) signature
                // looked up below.
                fieldAccess = Expression.Convert(fieldAccess, typeof(DateTime?));
                Expression filter1 = null;
                foreach (var obj in comparisonValues)
                {
                    Expression obj1 = Expression.Constant(obj, obj.GetType());
                    MethodInfo mi = typeof(RelativeDateUtils).GetMethod(methodName, new Type[] { typeof(DateTime?), typeof(RelativeDate) });
                    Expression exp = null;
                    if (mi != null)
                    {
                        exp = Expression.Call(mi, fieldAccess, obj1);
                    }
                    if (filter1 == null)
                    {
                        filter1 = exp;
                    }
                    else
                    {
                        filter1 = Expression.AndAlso(filter1, exp);
                    }
                }

                if (customFieldHasValue != null)
                {
                    _bodyFilterEqualNull = Expression.AndAlso(_bodyFilter, customFieldHasValue);
                }

                if (customFldsCountcomparison != null)
                {
                    _bodyFilter = Expression.AndAlso(_bodyFilter, customFldsCountcomparison);
                }

                if (customFldsContains != null)
                {
                    _bodyFilter = Expression.AndAlso(_bodyFilter, customFldsContains);
                }

                if (hasValue != null)
                {
                    _bodyFilter = Expression.AndAlso(_bodyFilter, hasValue);
                }

                // For NotBetween the reference presence check is not ANDed into the body, unlike
                // for Between.
                if (nullCheck != null && !"NotBetween".Equals(methodName))
                {
                    _bodyFilter = Expression.AndAlso(_bodyFilter, nullCheck);
                }

                _bodyFilter = Expression.AndAlso(_bodyFilter, filter1);
            }
            catch (Exception ex)
            {
                Logger.Critical("AddMethodCallForRelativeDate method in CollectionFilters", ex.Message);
            }
        }

        /// <summary>
        /// Extends fieldAccess from the object property to the field. The path depends on the
        /// metadata and on whether the model type declares a property with the field's name. Guard
        /// expressions are filled by reference, and with no metadata the input expression is
        /// returned unchanged.
        /// </summary>
        private Expression GetFieldAccessExpression(Expression fieldAccess, string objectName, Type type, string field, ref Expression hasValue, ref Expression nullCheck, ref Expression equalNull, ref BinaryExpression customFldsCountcomparison, ref Expression customFldsContains)
        {
            if (fieldAccess != null && type != null && !String.IsNullOrEmpty(field))
            {
                PropertyInfo prop = type.GetRuntimeProperty(field);
                bool customFldIsRef = false;
                string customFldRelName = String.Empty;

                Field fldMetadata = _metadataProvider.GetObjectField(field, objectName, true);
                if (fldMetadata != null)
                {
                    // A field counts as a reference only when its metadata gives both an outbound
                    // relationship name and a target object.
                    if (!string.IsNullOrEmpty(fldMetadata.RelationshipOutboundName) && !string.IsNullOrEmpty(fldMetadata.ReferenceTo))
                    {
                        customFldIsRef = true;
                        customFldRelName = fldMetadata.RelationshipOutboundName;
                    }

                    if (prop != null)
                    {
                        if (!customFldIsRef)
                        {
                            fieldAccess = Expression.Property(fieldAccess, field);
                        }
                        else
                        {
                            // object_type__v, compared without regard to case, is read directly
                            // even though it is a reference.
                            if (field.ToUpper() == "object_type__v".ToUpper())
                            {
                                fieldAccess = Expression.Property(fieldAccess, field);
                            }
                            else
                            {
                                // Other reference fields read References[relationship].Name, the
                                // referenced record's name. This is guarded by a nullCheck
                                // requiring References to be non-null and to contain the
                                // relationship key.
                                fieldAccess = Expression.Property(fieldAccess, "References");
                                nullCheck = Expression.NotEqual(fieldAccess, Expression.Constant(null, typeof(object)));
                                Expression fldNameExp = Expression.Constant(customFldRelName, typeof(string));
                                MethodInfo miRefsCount = typeof(IDictionary<string, SObject>).GetMethod("ContainsKey", new Type[] { typeof(string) });
                                Expression refsContains = Expression.Call(fieldAccess, miRefsCount, fldNameExp);
                                nullCheck = Expression.AndAlso(nullCheck, refsContains);

                                fieldAccess = Expression.MakeIndex(fieldAccess, typeof(IDictionary<string, SObject>).GetProperty("Item"), new ConstantExpression[] { Expression.Constant(customFldRelName) });
                                fieldAccess = Expression.Property(fieldAccess, "Name");
                            }
                        }
                    }
                    else
                    {
                        // Fields the model type does not declare are read from its CustomFields
                        // dictionary. customFldsContains and customFldsCountcomparison (more than
                        // zero keys) guard the lookup, and equalNull tests the entry for null.
                        fieldAccess = Expression.Property(fieldAccess, "CustomFields");
                        Expression fldNameExp = Expression.Constant(field, typeof(string));
                        MethodInfo miContainsKey = typeof(IDictionary<string, object>).GetMethod("ContainsKey", new Type[] { typeof(string) });
                        customFldsContains = Expression.Call(fieldAccess, miContainsKey, fldNameExp);

                        Expression fieldKeysCountZeroExp = Expression.Constant(0, typeof(int));
                        Expression fieldKeysCountExp = Expression.Property(Expression.Property(fieldAccess, "Keys"), "Count");
                        customFldsCountcomparison = Expression.MakeBinary(ExpressionType.GreaterThan, fieldKeysCountExp, fieldKeysCountZeroExp);

                        fieldAccess = Expression.MakeIndex(fieldAccess, typeof(IDictionary<string, object>).GetProperty("Item"), new ConstantExpression[] { Expression.Constant(field) });
                        equalNull = Expression.Equal(fieldAccess, Expression.Constant(null, typeof(object)));
                        try
                        {
                            // The indexer is typed as object, which has no HasValue property, so
                            // Expression.Property throws and the catch sets nullCheck to a
                            // not-null test on the entry instead.
                            hasValue = Expression.Property(fieldAccess, "HasValue");
                            fieldAccess = Expression.Property(fieldAccess, "Value");
                        }
                        catch
                        {
                            nullCheck = Expression.NotEqual(fieldAccess, Expression.Constant(null, typeof(object)));
                        }
                    }
                }
            }
            return fieldAccess;
        }
    }
}
