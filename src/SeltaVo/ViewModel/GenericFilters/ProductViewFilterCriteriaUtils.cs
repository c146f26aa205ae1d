/*
 * Turns a product-view filter criteria string into ExpressionFilterItem conditions, and separately
 * parses relative-date phrases. GetFilterItemsFromFilterCriteria splits the text on parentheses
 * outside single quotes and requires the conditions to be joined by AND. Each condition goes to
 * GetFilterItem, which finds the comparison operator and splits object.field from the value. It
 * then resolves the field through the metadata provider and checks the operator and value against
 * the field type. Unsupported input mostly raises ProductViewFilterParseException, but some shapes
 * produce a null item instead. ParseRelativeDateUtils maps phrases such as TODAY, THIS MONTH, LAST
 * 3 WEEKS or 2 DAYS AGO to RelativeDate values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;

namespace SeltaVo.ViewModel.GenericFilters
{
    /// <summary>
    /// Accepts only the exact word patterns below, matched case-insensitively after trimming.
    /// Anything else, including null or empty input, gives null.
    /// </summary>
    public class ParseRelativeDateUtils
    {
        private const string YESTERDAY = "YESTERDAY";
        private const string TODAY = "TODAY";
        private const string TOMORROW = "TOMORROW";
        private const string AGO = "AGO";
        private const string THIS = "THIS";
        private const string LAST = "LAST";
        private const string NEXT = "NEXT";
        private const string DAYS = "DAYS";
        private const string WEEK = "WEEK";
        private const string WEEKS = "WEEKS";
        private const string MONTH = "MONTH";
        private const string MONTHS = "MONTHS";
        private const string YEAR = "YEAR";
        private const string YEARS = "YEARS";
        private static string[] LAST_NEXT = { LAST, NEXT };
        private static string[] LAST_NEXT_THIS = { LAST, NEXT, THIS };
        private static string[] TIME_UNITS = { WEEK, MONTH, YEAR };
        private static string[] TIME_N_UNITS = { DAYS, WEEKS, MONTHS, YEARS };

        public static RelativeDate GetRelativeDate(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return null;
            }

            // Upper-casing lets "last week" and "LAST WEEK" match the same constants. Trimming
            // plus RemoveEmptyEntries below also ignore extra spaces between words.
            input = input.Trim().ToUpper();

            RelativeDate relativeDate = null;
            if (YESTERDAY.Equals(input))
            {
                relativeDate = RelativeDateUtils.Yesterday();
            }
            else if (TODAY.Equals(input))
            {
                relativeDate = RelativeDateUtils.Today();
            }
            else if (TOMORROW.Equals(input))
            {
                relativeDate = RelativeDateUtils.Tomorrow();
            }
            else
            {
                int number = 0;

                string[] values = input.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (values != null && values.Length > 0)
                {
                    // Two-word forms are LAST, THIS or NEXT followed by singular WEEK, MONTH or
                    // YEAR. LAST and NEXT mean one unit, for example "NEXT MONTH" is NexNMonth(1).
                    // A plural unit here, such as "LAST WEEKS", matches nothing and returns null.
                    if (values.Length == 2)
                    {
                        if (LAST_NEXT_THIS.Contains(values[0]) && TIME_UNITS.Contains(values[1]))
                        {
                            if (LAST.Equals(values[0]))
                            {
                                switch (values[1])
                                {
                                    case WEEK:
                                        relativeDate = RelativeDateUtils.LastNWeek(1);
                                        break;
                                    case MONTH:
                                        relativeDate = RelativeDateUtils.LastNMonth(1);
                                        break;
                                    case YEAR:
                                        relativeDate = RelativeDateUtils.LastNYear(1);
                                        break;
                                }
                            }
                            else if (THIS.Equals(values[0]))
                            {
                                switch (values[1])
                                {
                                    case WEEK:
                                        relativeDate = RelativeDateUtils.ThisWeek();
                                        break;
                                    case MONTH:
                                        relativeDate = RelativeDateUtils.ThisMonth();
                                        break;
                                    case YEAR:
                                        relativeDate = RelativeDateUtils.ThisYear();
                                        break;
                                }
                            }
                            else if (NEXT.Equals(values[0]))
                            {
                                switch (values[1])
                                {
                                    case WEEK:
                                        relativeDate = RelativeDateUtils.NextNWeek(1);
                                        break;
                                    case MONTH:
                                        relativeDate = RelativeDateUtils.NexNMonth(1);
                                        break;
                                    case YEAR:
                                        relativeDate = RelativeDateUtils.NextNYear(1);
                                        break;
                                }
                            }
                        }
                    }
                    else if (values.Length == 3)
                    {
                        // "N UNITS AGO" needs a plural unit and N above 1. For example "3 WEEKS
                        // AGO" gives NWeekAgo(3), while "1 WEEKS AGO" and "0 DAYS AGO" return
                        // null.
                        if (AGO.Equals(values[2]) && int.TryParse(values[0], out number))
                        {
                            if (number > 1)
                            {
                                switch (values[1])
                                {
                                    case DAYS:
                                        relativeDate = RelativeDateUtils.NDaysAgo(number);
                                        break;
                                    case WEEKS:
                                        relativeDate = RelativeDateUtils.NWeekAgo(number);
                                        break;
                                    case MONTHS:
                                        relativeDate = RelativeDateUtils.NMonthAgo(number);
                                        break;
                                    case YEARS:
                                        relativeDate = RelativeDateUtils.NYearAgo(number);
                                        break;
                                }
                            }
                        }
                        else if (LAST_NEXT.Contains(values[0]) && TIME_N_UNITS.Contains(values[2]) && int.TryParse(values[1], out number)
                            && number > 1)
                        {
                            // "LAST N UNITS" and "NEXT N UNITS" also need a plural unit and N
                            // above 1. For example "LAST 7 DAYS" gives LastNDays(7). The singular
                            // case is handled by the two-word form.
                            if (LAST.Equals(values[0]))
                            {
                                switch (values[2])
                                {
                                    case DAYS:
                                        relativeDate = RelativeDateUtils.LastNDays(number);
                                        break;
                                    case WEEKS:
                                        relativeDate = RelativeDateUtils.LastNWeek(number);
                                        break;
                                    case MONTHS:
                                        relativeDate = RelativeDateUtils.LastNMonth(number);
                                        break;
                                    case YEARS:
                                        relativeDate = RelativeDateUtils.LastNYear(number);
                                        break;
                                }
                            }
                            else
                            {
                                switch (values[2])
                                {
                                    case DAYS:
                                        relativeDate = RelativeDateUtils.NextNDays(number);
                                        break;
                                    case WEEKS:
                                        relativeDate = RelativeDateUtils.NextNWeek(number);
                                        break;
                                    case MONTHS:
                                        relativeDate = RelativeDateUtils.NexNMonth(number);
                                        break;
                                    case YEARS:
                                        relativeDate = RelativeDateUtils.NextNYear(number);
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            return relativeDate;
        }
    }

    /// <summary>
    /// Parses the product-view filter grammar: parenthesized object.field operator value conditions
    /// joined by AND. It also checks each condition against field metadata.
    /// </summary>
    public class ProductViewFilterCriteriaUtils
    {
        /// <summary>
        /// Two-character operators must be recognised before their one-character prefixes.
        /// GetFilterItem does this by testing the two-character window first.
        /// </summary>
        private static string[] operatorSeparators = { "!=", "<=", ">=", "<", ">", "=" };
        private static string[] twoDigitOperators = { "!=", "<=", ">=" };
        private static char[] oneDigitOperators = { '<', '>', '=' };
        private static IMetadataProvider MetadataProvider => CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();
        private static char[] criteriaSeparators = { '(', ')' };
        /// <summary>
        /// These are the object names accepted in criteria, compared case-insensitively. The two
        /// legacy-style names are then mapped to their "__v" equivalents.
        /// </summary>
        private static string[] supportedSobjectNames = { "product__v", "product_information__v" ,
                                                                "Product_vod", "Product_Information_vod"};


        /// <summary>
        /// Returns null for null or empty criteria. Otherwise it returns one item per condition,
        /// and an item can be null when GetFilterItem cannot read a condition's shape. It throws
        /// ProductViewFilterParseException when a joining clause is not AND or a condition is
        /// unsupported.
        /// </summary>
        public static List<ExpressionFilterItem> GetFilterItemsFromFilterCriteria(string criteria)
        {
            if (string.IsNullOrEmpty(criteria))
            {
                return null;
            }

            List<ExpressionFilterItem> filterItems = new List<ExpressionFilterItem>();

            int i;
            bool inSingleQuote = false;
            StringBuilder sb = new StringBuilder();
            List<string> clausesList = new List<string>();
            // Each parenthesis outside quotes ends a segment, and whitespace-only segments are
            // dropped. For example, "(product__v.name__v = 'A(b)') and (product__v.price__v > 2)"
            // gives three segments: "product__v.name__v = A(b)", " and ", "product__v.price__v >
            // 2".
            for (i = 0; i < criteria.Length; i++)
            {
                if (!inSingleQuote && criteriaSeparators.Contains(criteria[i]))
                {
                    string s = sb.ToString();
                    if (!string.IsNullOrWhiteSpace(s))
                    {
                        clausesList.Add(s);
                    }
                    sb.Clear();
                    continue;
                }
                else if (inSingleQuote && criteria[i] == '\\' && criteria.Length > i + 1 && criteria[i + 1] == '\'')
                {
                    // Inside quotes, a backslash before a quote becomes a literal quote and both
                    // characters are consumed. This keeps an escaped quote from ending the quoted
                    // value.
                    sb.Append("'");
                    i++;
                    continue;
                }
                else if (criteria[i] == '\'')
                {
                    // Quote characters only toggle the quoted state and are not copied, so the
                    // comparison value reaches GetFilterItem without its quotes.
                    inSingleQuote = !inSingleQuote;
                    continue;
                }
                sb.Append(criteria[i]);
            }
            // Text after the last parenthesis counts as a clause unless it is only whitespace.
            if (!string.IsNullOrWhiteSpace(sb.ToString()))
            {
                clausesList.Add(sb.ToString());
            }

            if (clausesList != null && clausesList.Count > 0)
            {
                for (int j = 0; j < clausesList.Count; j++)
                {
                    if (string.IsNullOrEmpty(clausesList[j]))
                        continue;

                    // Dropped whitespace segments do not count, so conditions sit at even
                    // positions and joiners at odd ones. Any joiner other than AND, such as OR,
                    // throws.
                    if (j % 2 == 1)
                    {
                        if (!"AND".Equals(clausesList[j].Trim().ToUpper()))
                        {
                            throw new ProductViewFilterParseException(clausesList[j] + " is not supported AND operator in filter criteria - \"" + criteria + "\".");
                        }
                    }
                    else
                    {
                        ExpressionFilterItem filterItem = GetFilterItem(clausesList[j]);

                        filterItems.Add(filterItem);
                    }

                }
            }


            return filterItems;
        }

        /// <summary>
        /// Returns null for clauses shorter than three characters, for clauses with no operator, or
        /// with the operator at position 0. It also returns null when the name does not split into
        /// exactly two dotted parts. It throws for other malformed, unsupported, inaccessible or
        /// type-invalid conditions.
        /// </summary>
        private static ExpressionFilterItem GetFilterItem(string clause)
        {
            if (string.IsNullOrEmpty(clause))
            {
                return null;
            }

            ExpressionFilterItem result = null;

            string clauseCopy = clause.Trim();
            if (clauseCopy.Length < 3)
            {
                return null;
            }

            IMetadataProvider mdProvider = MetadataProvider;

            string operatorStr = null;

            // The scan stops at the first window that is a two-character operator, or whose first
            // character is <, > or =. For "price>=5" the window ">=" matches whole. For "price<5"
            // the window "<5" is not an operator, so "<" is taken. A lone "!" is never taken
            // alone.
            for (int i = 0; i < clauseCopy.Length - 1; i++)
            {
                operatorStr = clauseCopy.Substring(i, 2);
                if (twoDigitOperators.Contains(operatorStr))
                {
                    break;
                }
                else if (oneDigitOperators.Contains(operatorStr[0]))
                {
                    operatorStr = operatorStr[0].ToString();
                    break;
                }
            }

            // With no operator found, operatorStr is left as the final two-character window, which
            // is not an operator, so the clause yields null.
            if (!operatorSeparators.Contains(operatorStr))
            {
                return null;
            }

            // IndexOf finds the same position the scan stopped at, because any earlier occurrence
            // would have stopped the scan first.
            int opIndex = clauseCopy.IndexOf(operatorStr);
            if (opIndex > 0)
            {
                string filterName = clauseCopy.Substring(0, opIndex).Trim();
                string filterValue = clauseCopy.Substring(opIndex + operatorStr.Length).Trim();

                // The name must contain a dot and both sides must be non-empty. Otherwise the
                // clause is rejected as an unsupported format.
                if (!string.IsNullOrEmpty(filterName) && !string.IsNullOrEmpty(filterValue)
                    && filterName.Contains("."))
                {
                    string[] filterNameParts = filterName.Split(".", StringSplitOptions.RemoveEmptyEntries);
                    if (filterNameParts != null && filterNameParts.Length == 2)
                    {
                        string sobjectName = filterNameParts[0].Trim();
                        string sobjectFieldName = filterNameParts[1].Trim();
                        // The object name is checked case-insensitively against the supported list
                        // before it is mapped to a metadata object name.
                        if (!(supportedSobjectNames).Select(x => x.ToUpper()).ToList().Contains(sobjectName.ToUpper()))
                        {
                            throw new ProductViewFilterParseException($"SObject name {sobjectName} in the filter criteria - \"{clause}\" is not suppored in Product View.");
                        }

                        switch (sobjectName.ToUpper())
                        {
                            case "PRODUCT_VOD__C":
                            case "PRODUCT_VOD":
                                sobjectName = "product__v";
                                break;
                            case "PRODUCT_INFORMATION_VOD__C":
                            case "PRODUCT_INFORMATION_VOD":
                                sobjectName = "product_information__v";
                                break;
                        }

                        // A null field is reported as missing field-level access. That covers
                        // unknown fields as well as fields the user cannot see.
                        global::Metadata.SeltaVo.Metadata.VaultObject.Field fld = mdProvider.GetObjectField(sobjectFieldName, sobjectName, false);
                        if (fld != null)
                        {
                            result = new ExpressionFilterItem
                            {
                                SObjectName = sobjectName,
                                FieldName = fld.Name,
                                ComparisonValue = filterValue
                            };

                            switch (operatorStr)
                            {
                                case "=":
                                    result.ComparisonOperator = ExpressionType.Equal;
                                    break;
                                case "!=":
                                    result.ComparisonOperator = ExpressionType.NotEqual;
                                    break;
                                case ">":
                                    result.ComparisonOperator = ExpressionType.GreaterThan;
                                    break;
                                case ">=":
                                    result.ComparisonOperator = ExpressionType.GreaterThanOrEqual;
                                    break;
                                case "<":
                                    result.ComparisonOperator = ExpressionType.LessThan;
                                    break;
                                case "<=":
                                    result.ComparisonOperator = ExpressionType.LessThanOrEqual;
                                    break;
                                default:
                                    break;
                            }

                            // The switch covers every string the operator scan can accept, so this
                            // throw is reached only if the two stop matching.
                            if (!result.ComparisonOperator.HasValue)
                            {
                                throw new ProductViewFilterParseException("Operator not recognized");
                            }

                            // Operators are checked before values, so a disallowed operator is
                            // reported even when the value would also be invalid.
                            if (!validOperator(result.ComparisonOperator.Value, fld))
                            {
                                throw new ProductViewFilterParseException($"The operator ({operatorStr}) is not valid for {fld.Type.ToString()} field type");
                            }

                            if (!validComparisonValues(result.ComparisonValue, fld, result.ComparisonOperator.Value))
                            {
                                throw new ProductViewFilterParseException($"'{result.ComparisonValue}' is not a valid value for {result.SObjectName}.{result.FieldName}");
                            }
                        }
                        else
                        {
                            throw new ProductViewFilterParseException($"User does not have FLS access to the field {filterName} in the filter criteria - \"{clause}\".");
                        }

                    }
                }
                else
                {
                    throw new ProductViewFilterParseException("The filter criteria - \"" + clause + "\" is not in supported format.");
                }
            }

            return result;
        }

        /// <summary>
        /// Returns true only when the value converts to at least one non-null value. A "NULL" token
        /// is allowed only on number fields, and only with = or !=. Date and DateTime fields need
        /// every converted value to be a RelativeDate.
        /// </summary>
        private static bool validComparisonValues(string comparisonString, global::Metadata.SeltaVo.Metadata.VaultObject.Field fld, ExpressionType expressionType)
        {
            List<object> values = CollectionFilterUtils.ConvertComparisonValue(comparisonString, fld);

            if (values == null || values.Count == 0)
            {
                return false;
            }

            if (values.Any(x => x == null))
            {
                return false;
            }

            if (values.Any(x => x.ToString() == "NULL"))
            {
                if (!fld.IsNumberFieldType)
                {
                    return false;
                }

                switch (expressionType)
                {
                    case ExpressionType.Equal:
                    case ExpressionType.NotEqual:
                        break;
                    default:
                        return false;
                }
            }
            // Absolute dates fail this check. Date fields accept only values that converted to
            // relative dates such as THIS WEEK.
            if (fld.Type == FieldType.Date || fld.Type == FieldType.DateTime)
            {
                if (!values.All(x => x is RelativeDate))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Equality is allowed on any field type. Inequality and ordering are allowed only on
        /// number, Date and DateTime fields, so for example != on a text field is rejected.
        /// </summary>
        private static bool validOperator(ExpressionType expressionType, global::Metadata.SeltaVo.Metadata.VaultObject.Field fld)
        {
            switch (expressionType)
            {
                case ExpressionType.Equal:
                    return true;
                case ExpressionType.NotEqual:
                case ExpressionType.GreaterThan:
                case ExpressionType.GreaterThanOrEqual:
                case ExpressionType.LessThan:
                case ExpressionType.LessThanOrEqual:
                    if (fld.IsNumberFieldType || fld.Type == FieldType.Date || fld.Type == FieldType.DateTime)
                    {
                        return true;
                    }
                    break;
                default:
                    break;
            }

            return false;
        }
    }

    /// <summary>
    /// Raised for criteria that the product view cannot parse or does not support. Its message
    /// names the clause or the reason.
    /// </summary>
    public class ProductViewFilterParseException : Exception
    {
        public ProductViewFilterParseException(string message) : base(message)
        {
        }

        public ProductViewFilterParseException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
