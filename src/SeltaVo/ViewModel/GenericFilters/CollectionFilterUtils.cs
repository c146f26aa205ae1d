using Metadata.SeltaVo.Metadata.VaultObject;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq.Expressions;

using Tortenex.CrmDesktop.Common.Localization;

using SeltaVo.Localization;
using SeltaVo.Service;

namespace SeltaVo.ViewModel.GenericFilters
{
    public class CollectionFilterUtils
    {
        /// <summary>
        /// Returns null for null or empty input, a single "NULL" marker for null in any case or
        /// padding, and otherwise one entry per ",,"-separated part; for example "3,,(4.5)" on a
        /// currency field gives 3 and -4.5.
        /// </summary>
        public static List<object> ConvertComparisonValue(string valueString, Field field)
        {
            var collection = new List<object>();

            if (String.IsNullOrEmpty(valueString)) return null;

            if ("NULL".Equals(valueString.Trim().ToUpper()))
            {
                collection.Add("NULL");
                return collection;
            }

            try
            {
                // The separator is a double comma so that a single comma can still appear inside a
                // value, such as in the number "1,200".
                string[] values = valueString.Split(new string[] { ",," }, StringSplitOptions.None);

                if (values != null && values.Length != 0)
                {
                    foreach (var val in values)
                    {
                        string value = val;
                        switch (field.Type)
                        {
                            case global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.Date:
                            case global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.DateTime:
                                // Relative periods are tried first, and only text that is not one
                                // is parsed as a fixed date in the invariant culture.
                                RelativeDate relativeDate = ParseRelativeDateUtils.GetRelativeDate(val);
                                if (relativeDate == null)
                                {
                                    collection.Add(LocalizationUtils.TargetStringToSourceDate(value, CultureInfo.InvariantCulture));
                                }
                                else
                                {
                                    collection.Add(relativeDate);
                                }
                                break;

                            case global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.Number:
                                bool negativeValue = false;
                                if (field.IsCurrency)
                                {
                                    var valueTrim = value.Trim();
                                    // Brackets mark a negative currency amount; the length check
                                    // rejects "()" with nothing inside.
                                    if (valueTrim.StartsWith("(") && valueTrim.EndsWith(")") && valueTrim.Length > 2)
                                    {
                                        value = valueTrim.Substring(1, valueTrim.Length - 2);
                                        negativeValue = true;
                                    }
                                }
                                decimal number;
                                // NumberStyles.Number with invariant culture accepts "1,200.50" as
                                // 1200.50; bracketed values only reach this point on currency
                                // fields.
                                if (Decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out number))
                                {
                                    if (field.IsCurrency && negativeValue)
                                    {
                                        number = -number;
                                    }
                                    collection.Add(number);
                                }
                                else
                                {
                                    // Text that will not parse adds a null entry, so the list
                                    // keeps one entry per part; a null entry later fails when its
                                    // type is read.
                                    collection.Add(null);
                                }
                                break;

                            case global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.Boolean:
                                collection.Add(ValueFormatter.ValueToBoolean(value));
                                break;

                            case global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.Picklist:
                                if (field.Multivalue)
                                {
                                    collection.Add(ValueFormatter.CollectionToMultiPicklistSelectedString(value, field));
                                }
                                else
                                {
                                    collection.Add(value);
                                }
                                break;
                            default:
                                collection.Add(value);
                                break;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Parse errors are logged, and the values converted before the failure are still
                // returned.
                Logger.Critical($"ConvertComparisonValue method in CollectionFilters", ex.Message);
            }
            return collection;
        }

    }

    /// <summary>
    /// This class is used to handle the filters applied to Collection objects.
    /// Each object represents a filter expression that can be used to access the collection.
    /// </summary>
    public class ExpressionFilterItem
    {
        /// <summary>
        /// The SObjectName represents the object which has to be filtered.
        /// eg: In the expression Account.Apples_Sold__c > 50, SObjectName is "Account"
        /// </summary>
        public string SObjectName { get; set; }

        /// <summary>
        /// The FieldName represents the Field on which the filter has to be applied.
        /// eg: In the expression Account.Apples_Sold__c > 50, FieldName is "Apples_Sold__c"
        /// </summary>
        public string FieldName { get; set; }

        /// <summary>
        /// This parameter represents the comparison operator used in the filter expression.
        /// eg: In the expression Account.Apples_Sold__c > 50, ComparisonOperator is ">"
        /// </summary>
        public ExpressionType? ComparisonOperator { get; set; }

        /// <summary>
        /// This parameter represents the method call operator.
        /// eg: In the expression Account.Apples_Sold__c.Contains("50"), CallMethod is "Contains"
        /// </summary>
        public string CallMethod { get; set; }

        /// <summary>
        /// This parameter represents the value with which the field has to be compared.
        /// eg: In the expression Account.Apples_Sold__c > 50, ComparisonValue is 50
        /// </summary>
        public string ComparisonValue { get; set; }

    }

}
