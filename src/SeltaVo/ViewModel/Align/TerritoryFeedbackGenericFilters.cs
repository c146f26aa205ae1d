/*
 * Builds a LINQ expression-tree filter and a sort key over items of T whose values live in a
 * string-keyed dictionary property. Each Add call appends conditions to the inherited _bodyFilter
 * with AndAlso, so every added filter must hold together. The order of each appended group is
 * fixed: a non-null check on the dictionary, then a null or HasValue guard on the indexed entry,
 * then the comparison last, so the guards short-circuit it. If building any part throws, the error
 * is logged and a constant false is ANDed in, and the whole filter then matches no items.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq.Expressions;
using System.Reflection;
using SeltaVo.Service;

namespace SeltaVo.ViewModel.Align
{
    public class TerritoryFeedbackGenericFilters<T> : GenericFilters<T>
    {
        /// <summary>
        /// Name of the dictionary property on T; it must be set before any Add call, or building
        /// the property expression throws and the failure is logged.
        /// </summary>
        public string DictionaryName { get; set; }
        public TerritoryFeedbackGenericFilters()
            : base()
        {

        }

        /// <summary>
        /// Builds x =&gt; x.AlignedData[fieldName] as an object-returning key; it always reads the
        /// property named AlignedData, not DictionaryName. A null or empty fieldName returns null,
        /// and so does a failure while building, which is also logged.
        /// </summary>
        public System.Linq.Expressions.Expression<Func<T, object>> GetAssignmentsSortExpression(string fieldName)
        {
            System.Linq.Expressions.Expression<Func<T, object>> sortexpression = null;
            try
            {

                if (!String.IsNullOrEmpty(fieldName))
                {
                    sortexpression = System.Linq.Expressions.Expression.Lambda<Func<T, object>>(
                        Expression.MakeIndex(
                            Expression.Property(_paramExp, "AlignedData"),
                            typeof(System.Collections.Generic.IDictionary<string, object>).GetProperty("Item"),
                            new[]
                        {
                            Expression.Constant(fieldName)
                        })
                        , _paramExp);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteException("GetAssignmentsSortExpression method in TerritoryFeedbackGenericFilters", ex);
            }
            return sortexpression;

        }

        /// <summary>
        /// Maps a filter item onto one of the two Add overloads. The six relational operators go to
        /// the typed comparison, and Contains, NotContains and StartsWith go to the string-method
        /// form. Any other operator adds no condition at all.
        /// </summary>
        public void Add(TerritoryFilterItem filter)
        {
            switch (filter.ComparisonOperator)
            {
                case FilterExpressionType.Equal:
                    Add(filter.FieldName, ExpressionType.Equal, filter.ComparisonValue);
                    break;
                case FilterExpressionType.NotEqual:
                    Add(filter.FieldName, ExpressionType.NotEqual, filter.ComparisonValue);
                    break;
                case FilterExpressionType.GreaterThan:
                    Add(filter.FieldName, ExpressionType.GreaterThan, filter.ComparisonValue);
                    break;
                case FilterExpressionType.GreaterThanOrEqual:
                    Add(filter.FieldName, ExpressionType.GreaterThanOrEqual, filter.ComparisonValue);
                    break;
                case FilterExpressionType.LessThan:
                    Add(filter.FieldName, ExpressionType.LessThan, filter.ComparisonValue);
                    break;
                case FilterExpressionType.LessThanOrEqual:
                    Add(filter.FieldName, ExpressionType.LessThanOrEqual, filter.ComparisonValue);
                    break;
                case FilterExpressionType.Contains:
                case FilterExpressionType.NotContains:
                case FilterExpressionType.StartsWith:
                    Add(filter.FieldName, filter.ComparisonValue, filter.ComparisonOperator);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Appends dict != null &amp;&amp; guard &amp;&amp; entry op comparisonValue. For example,
        /// "rank", GreaterThan, 5 (an int) yields dict != null &amp;&amp;
        /// ((int?)dict["rank"]).HasValue &amp;&amp; ((int?)dict["rank"]).Value &gt; 5.
        /// </summary>
        public void Add(string fieldName, ExpressionType comparisonOperator, object comparisonValue)
        {
            try
            {
                Expression dictionaryExpression = Expression.Property(
                        _paramExp,
                        DictionaryName);

                var hasItemExpression = Expression.NotEqual(dictionaryExpression, Expression.Constant(null, typeof(object)));

                Expression hasValueExpression = null;
                Expression notEqualCheck = null;

                // The dictionary check is appended before the index expression is built, so it
                // stays in the filter even when a later step throws and false is ANDed after it.
                _bodyFilter = _bodyFilter == null ? hasItemExpression : Expression.AndAlso(_bodyFilter, hasItemExpression);

                dictionaryExpression = Expression.MakeIndex
                       (dictionaryExpression,
                       typeof(System.Collections.Generic.IDictionary<string, object>).GetProperty("Item"),
                       new[]
                   {
                            Expression.Constant(fieldName)
                   });

                // The runtime type of comparisonValue picks the conversion, so a null value throws
                // here and the filter matches no rows.
                Type comparisonType = comparisonValue.GetType();
                // The listed value types are mapped to their Nullable form, so a null stored entry
                // converts to an empty nullable instead of failing to unbox. Any other runtime
                // type, such as string, is used as is and handled as a reference type.
                Type nullableType = null;
                bool isValueType = true;

                if (comparisonType == typeof(DateTime))
                {
                    nullableType = typeof(Nullable<DateTime>);
                }
                else if (comparisonType == typeof(short))
                {
                    nullableType = typeof(Nullable<short>);
                }
                else if (comparisonType == typeof(int))
                {
                    nullableType = typeof(Nullable<int>);
                }
                else if (comparisonType == typeof(long))
                {
                    nullableType = typeof(Nullable<long>);
                }
                else if (comparisonType == typeof(double))
                {
                    nullableType = typeof(Nullable<double>);
                }
                else if (comparisonType == typeof(decimal))
                {
                    nullableType = typeof(Nullable<decimal>);
                }
                else if (comparisonType == typeof(bool))
                {
                    nullableType = typeof(Nullable<bool>);
                }
                else
                {
                    nullableType = comparisonType;
                    isValueType = false;
                }

                // Converts the boxed object entry to the chosen type. A stored value of another
                // boxed type, such as a long compared against an int, fails when the filter is
                // evaluated, not here.
                dictionaryExpression = Expression.Convert(dictionaryExpression, nullableType);

                try
                {
                    // Value types compare through Value, guarded by HasValue. DateTime also takes
                    // Date, so only the stored side drops its time of day; the comparison value is
                    // used as given.
                    if (isValueType)
                    {
                        hasValueExpression = Expression.Property(dictionaryExpression, "HasValue");
                        dictionaryExpression = Expression.Property(dictionaryExpression, "Value");

                        if (comparisonType == typeof(DateTime))
                        {
                            dictionaryExpression = Expression.Property(dictionaryExpression, "Date");
                        }
                    }
                    else
                    {
                        notEqualCheck = Expression.NotEqual(dictionaryExpression, Expression.Constant(null, typeof(object)));
                    }
                }
                catch
                {
                    // If reading the nullable members fails, the code falls back to a plain null
                    // check on the converted entry.
                    notEqualCheck = Expression.NotEqual(dictionaryExpression, Expression.Constant(null, typeof(object)));
                }

                var constant = Expression.Constant(comparisonValue, comparisonType);
                // MakeBinary throws when the type has no such operator, for example GreaterThan on
                // string, and the outer catch then turns this filter into a constant false.
                var operatorExpression = Expression.MakeBinary(comparisonOperator, dictionaryExpression, constant);

                // The guard goes in before the comparison, so AndAlso skips reading Value when the
                // entry is null.
                if (hasValueExpression != null)
                {
                    _bodyFilter = Expression.AndAlso(_bodyFilter, hasValueExpression);
                }

                if (notEqualCheck != null)
                {
                    _bodyFilter = Expression.AndAlso(_bodyFilter, notEqualCheck);
                }

                _bodyFilter = Expression.AndAlso(_bodyFilter, operatorExpression);
            }
            catch (Exception ex)
            {
                Logger.Critical("Add method in TerritoryFeedbackGenericFilters", ex.Message);
                // If nothing was added yet, false is used alone; otherwise it is ANDed in. Either
                // way the whole filter matches no items.
                var noMatch = Expression.Constant(false);
                _bodyFilter = _bodyFilter == null ? noMatch : Expression.AndAlso(_bodyFilter, noMatch);
            }
        }

        /// <summary>
        /// Appends a string-method test. For "name", "Smi", Contains it builds dict != null
        /// &amp;&amp; (string)dict["name"] != null &amp;&amp;
        /// ((string)dict["name"]).Contains("Smi"). NotContains negates only the method call, so a
        /// null entry still fails rather than matching.
        /// </summary>
        public void Add(string fieldName, object comparisonValue, FilterExpressionType filterType)
        {
            try
            {
                Expression dictionaryExpression = Expression.Property(
                         _paramExp,
                         DictionaryName);

                var hasItemExpression = Expression.NotEqual(dictionaryExpression, Expression.Constant(null, typeof(object)));

                Expression notEqualCheck = null;

                _bodyFilter = _bodyFilter == null ? hasItemExpression : Expression.AndAlso(_bodyFilter, hasItemExpression);
                Type comparisonType = comparisonValue.GetType();
                var constant = Expression.Constant(comparisonValue, comparisonType);

                dictionaryExpression = Expression.MakeIndex
                       (dictionaryExpression,
                       typeof(System.Collections.Generic.IDictionary<string, object>).GetProperty("Item"),
                       new[]
                   {
                            Expression.Constant(fieldName)
                   });

                // Only DateTime gets a nullable conversion; every other runtime type of
                // comparisonValue is cast to as it is.
                dictionaryExpression = Expression.Convert(dictionaryExpression, comparisonValue.GetType() == typeof(DateTime) ? typeof(Nullable<DateTime>) : comparisonType);

                if (comparisonType == typeof(DateTime))
                {
                    var hasValue = Expression.Property(dictionaryExpression, "HasValue");
                    dictionaryExpression = Expression.Property(dictionaryExpression, "Value");

                }
                else
                {
                    notEqualCheck = Expression.NotEqual(dictionaryExpression, Expression.Constant(null, typeof(object)));
                }

                string filterStringMethod = GetStringMethod(filterType);

                // The method is looked up on String with one String parameter, so the call below
                // builds only when both the converted entry and the constant are strings. A
                // DateTime or a number throws while building and ends in the constant-false path.
                MethodInfo method = typeof(String).GetMethod(filterStringMethod, new Type[] { typeof(String) });

                Expression operatorExpression = Expression.Call(dictionaryExpression, method, new[] { constant });

                if (filterType == FilterExpressionType.NotContains)
                {
                    operatorExpression = Expression.Not(operatorExpression);
                }

                if (notEqualCheck != null)
                {
                    _bodyFilter = Expression.AndAlso(_bodyFilter, notEqualCheck);
                }

                _bodyFilter = Expression.AndAlso(_bodyFilter, operatorExpression);
            }
            catch (Exception ex)
            {
                Logger.Critical("Add method in TerritoryFeedbackGenericFilters", ex.Message);
                var noMatch = Expression.Constant(false);
                _bodyFilter = _bodyFilter == null ? noMatch : Expression.AndAlso(_bodyFilter, noMatch);
            }

        }

        /// <summary>
        /// Returns the String method name for the three text operators. Any other type throws
        /// ArgumentException, which the calling Add catches and logs.
        /// </summary>
        private static string GetStringMethod(FilterExpressionType filterType)
        {
            switch (filterType)
            {
                case FilterExpressionType.Contains:
                case FilterExpressionType.NotContains:
                    return "Contains";
                case FilterExpressionType.StartsWith:
                    return "StartsWith";
                default:
                    throw new ArgumentException("Invalid filter type");
            }
        }
    }
}
