/*
 * Turns a field of an SObject into display text, with the field given as a dotted path that starts
 * with the object name. Convert walks the path through object metadata and parent records to reach
 * the final field's definition and value. It then picks a culture from the field's currency
 * setting and the organisation's multi-currency flag, and formats by field type: dates, numbers,
 * percents, currency, picklists, booleans, URLs and times. Lifecycle and state names become labels
 * through ConvertLifesycleStateNameToLabel, and a failure while formatting logs a debug message
 * and falls back to the raw value.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml.Data;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Localization;
using SeltaVo.Model;
using static SeltaVo.Localization.LocalizationUtils;
using SeltaVo.Service;

namespace SeltaVo.View.Converter
{
    // Converts a VM's value to a UI type
    public sealed class VMValueToViewConverter : IValueConverter
    {
        #region Private Members

        /// <summary>
        /// Static, so one metadata provider is resolved when the type is first used and is shared
        /// by every converter instance and by the static lifecycle helper.
        /// </summary>
        private static readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        #endregion

        #region Public Interface
        /// <summary>
        /// Builds the path from the object's own name, so a field f on an object named o becomes
        /// "o.f"; a null result becomes an empty string. sObj must not be null, because its name is
        /// read first.
        /// </summary>
        public string ConvertToString(SObject sObj, string fieldName)
            => Convert(sObj, typeof(String), sObj.SObjName + "." + fieldName, "")?.ToString() ?? "";

        /// <summary>
        /// parameter is the dotted path: the object name, any number of relationship names, then
        /// the field name. Anything that is not an SObject, or a path with fewer than two segments,
        /// yields null.
        /// </summary>
        public object Convert(object sObj, Type targetType, object parameter, string language)
        {
            if (sObj == null || !(sObj is SObject))
            {
                return null;
            }
            SObject obj = sObj as SObject;
            var fieldName = parameter as string;
            if (string.IsNullOrEmpty(fieldName) || obj == null)
            {
                return null;
            }
            var fieldNames = fieldName.Split('.');
            if (fieldNames == null || fieldNames.Length < 2)
            {
                return null;
            }
            DescribeObjectResult describeObjResult = null;
            object value = null;
            Field defnField = null;
            Field parentField = null;
            String objectname = null;
            // Walks the path in step: the describe result follows each relationship's target
            // object, while obj follows the parent record. Example: for "o.r.f", segment o loads
            // o's metadata; segment r switches to the metadata of the object r refers to and sets
            // obj to parent r; segment f finds f's definition there and reads f from that parent.
            for (int idx = 0; idx < fieldNames.Length; ++idx)
            {
                if (idx == 0)
                {
                    describeObjResult = _metadataProvider.GetDescribeObjectResult(fieldNames[idx], null);
                    if (describeObjResult == null)
                    {
                        return null;
                    }
                }
                else if (idx == fieldNames.Length - 1)
                {
                    // The last segment names the field: its definition comes from the current
                    // metadata and its value from the current record.
                    defnField = describeObjResult.Fields.FirstOrDefault(x => x.Name == fieldNames[idx]);

                    if (obj != null)
                    {
                        value = obj.GetValue(fieldNames[idx]);
                    }
                }
                else
                {
                    string relationShipName = fieldNames[idx];
                    // A relationship is matched by its outbound relationship name; the metadata
                    // switches only when a matching field with a target object is found.
                    parentField = describeObjResult.Fields.FirstOrDefault(x => x.RelationshipOutboundName == relationShipName);
                    if (parentField != null)
                    {
                        if (!string.IsNullOrEmpty(parentField.ReferenceTo))
                        {
                            if ("ownerid__v" == parentField.Name && "user__sys".Equals(parentField.ReferenceTo))
                            {
                                objectname = "user__sys";
                            }
                            else
                            {
                                objectname = parentField.ReferenceTo;
                            }
                            describeObjResult = _metadataProvider.GetDescribeObjectResult(objectname, null);
                            if (describeObjResult == null)
                            {
                                return null;
                            }
                        }
                    }

                    if (obj != null)
                    {
                        // obj becomes null when no parent is returned; no value is then read, and
                        // the method returns null.
                        obj = obj.GetParent(relationShipName);
                    }
                }
            }
            if (value == null)
            {
                return null;
            }
            // A field missing from the metadata cannot be formatted, so its raw value is returned.
            if (defnField == null)
            {
                return value;
            }

            //This is a exception for corporate currency fields. There are fields we need the currency to be corporate currency and not object currency.
            //For instance, mileage_m__sys__r.corporate_currency__v in location_tracking_detail__sys object.
            CultureInfo culture;            
            // Culture choice: corporate-currency fields use the corporate ISO code,
            // single-currency organisations use the app culture, and otherwise the currency code
            // of the record the field was read from is used.
            if (defnField.IsCorporateCurrency)
            {
                var isoCode = GetCorporateCurrencyIsoCode();
                culture = GetCultureInfo(isoCode);
            }            
            else if (!_metadataProvider.GetUserInfo().organizationMultiCurrency)
            {
                culture = SeltaVo.Localization.LocalizationUtils.Culture;
            }
            else
            {
                // obj is not null here, since a non-null value can only have been read from a
                // non-null record.
                culture = GetCultureInfo(obj.CurrencyIsoCode);
            }

            var fieldType = defnField.Type;
            // Only the exact two-segment path address__v.map__v is returned as a URI.
            if (fieldNames[0].Equals("address__v") && fieldNames.Length == 2 && fieldNames[1].Equals("map__v"))
            {
                return ValueFormatter.ValueToURI(value);
            }

            // The second segment alone decides this branch, and the first segment names the object
            // whose lifecycle metadata supplies the label.
            if (fieldNames[1] == "lifecycle__v"
             || fieldNames[1] == "state__v")
            {
                return ConvertLifesycleStateNameToLabel(fieldNames[0], fieldNames[1], value.ToString());
            }

            // Formula fields built with HYPERLINK hold markup, so only the link value is taken out
            // of it.
            if (defnField.FormulaField
                && !string.IsNullOrEmpty(defnField.Formula)
                && defnField.Formula.Contains("HYPERLINK"))
            {
                return ValueFormatter.ExtractHtmlLinkValue(value as string);
            }

            // Casts and parsing below can throw, for example when a Date field's value is not a
            // DateTime; the catch then leads to returning the unformatted value.
            try
            {
                switch (fieldType)
                {
                    case FieldType.Date:
                        return DateToString((DateTime)value, culture);
                    case FieldType.DateTime:
                        string dt = DatetimeToString((DateTime)value, culture);
                        // The value's time zone short name is appended after a comma when
                        // ShouldDisplayTimeZone allows it.
                        if (ShouldDisplayTimeZone())
                        {
                            dt = dt + ", " + TimeZoneShortName((DateTime)value);
                        }
                        return dt;
                    case FieldType.Number:
                    {
                        // The number of decimal places comes from the field's scale and is used by
                        // the currency and plain number formats.
                        int scale = defnField.Scale;
                        if (value is int) //normally, salesforce and mcm return int type when the value is large interconvertible int32 and Max Int16
                        {
                            int decimalValue = (int)value;
                            if (defnField.IsPercent)
                            {
                                scale = 0;
                                // Integer percents show no decimals, and the p format multiplies
                                // by 100, so a value of 1 shows as 100 percent in the culture's
                                // pattern.
                                return ((decimal)decimalValue).ToString($"p{scale}", culture);
                            }
                            if (defnField.IsCurrency)
                            {
                                if (decimalValue >= 0)
                                {
                                    return decimalValue.ToString($"C{scale}", culture);
                                }
                                else
                                {
                                    // A negative amount is formatted from its absolute value and
                                    // wrapped in parentheses, so -12.5 with scale 2 becomes the
                                    // culture's 12.50 currency text inside ( ).
                                    var currencyString = Math.Abs(decimalValue).ToString($"C{scale}", culture);
                                    return $"({currencyString})";
                                }
                            }
                            return decimalValue.ToString($"n{scale}", culture);
                        }
                        else if (value is long) //when the value is integer, salesforce or mcm sends it as a 64-bit number, JsonDeserializer manages the retun type, long type
                        {
                            long decimalValue = (long)value;
                            if (defnField.IsPercent)
                            {
                                scale = 0;
                                return ((decimal)decimalValue).ToString($"p{scale}", culture);
                            }
                            if (defnField.IsCurrency)
                            {
                                if (decimalValue >= 0)
                                {
                                    return decimalValue.ToString($"C{scale}", culture);
                                }
                                else
                                {
                                    var currencyString = Math.Abs(decimalValue).ToString($"C{scale}", culture);
                                    return $"({currencyString})";
                                }
                            }
                            return decimalValue.ToString($"n{scale}", culture);
                        }
                        else if (value is Decimal)
                        {
                            Decimal decimalValue = (Decimal)value;
                            if (defnField.IsPercent)
                            {
                                // The decimals shown are the smaller of the field scale and the
                                // value's own scale, less the two digits the p format shifts left.
                                // Example: field scale 4 and 0.1250 give 2 decimals, shown as
                                // 12.50 percent; 0.5 has scale 1, so max(0, -1) gives 0 decimals,
                                // shown as 50 percent.
                                scale = Math.Min(scale, decimalValue.Scale);
                                scale = Math.Max(0, scale - 2);
                                return decimalValue.ToString($"p{scale}", culture);
                            }
                            if (defnField.IsCurrency)
                            {                                
                                if (decimalValue >= Decimal.Zero)
                                {
                                    return decimalValue.ToString($"C{scale}", culture);
                                }
                                else
                                {
                                    var currencyString = Math.Abs(decimalValue).ToString($"C{scale}", culture);
                                    return $"({currencyString})";
                                }
                            }
                            return decimalValue.ToString($"n{scale}", culture);
                        }
                        else if (value is string)
                        {
                            string textValue = value as string;
                            // An empty string is returned as it is rather than parsed.
                            if (textValue == string.Empty)
                                return textValue;

                            // Text is parsed with the invariant culture, so "1234.5" is read with
                            // a dot as the decimal separator; text that does not parse throws, and
                            // the catch returns the raw text.
                            Decimal decimalValue = Decimal.Parse(textValue, CultureInfo.InvariantCulture);
                            if (defnField.IsPercent)
                            {
                                scale = Math.Min(scale, decimalValue.Scale);
                                scale = Math.Max(0, scale - 2);
                                return decimalValue.ToString($"p{scale}", culture);
                            }
                            if (defnField.IsCurrency)
                            {
                                if (decimalValue >= Decimal.Zero)
                                {
                                    return decimalValue.ToString($"C{scale}",
                                        culture);
                                }
                                else
                                {
                                    var currencyString = Math.Abs(decimalValue).ToString($"C{scale}", culture);
                                    return $"({currencyString})";
                                }
                            }
                            return decimalValue.ToString($"n{scale}", culture);
                        }
                        // Any other runtime type in a number field is returned unchanged.
                        return value;
                    }
                    case FieldType.Picklist:
                    {
                        if (defnField.Multivalue)
                        {
                            // A multi-value picklist holds several selected values in one string,
                            // and they are turned into labels together.
                            return ValueFormatter.MultiPicklistSelectedStringToLabel(value as string, defnField);
                        }                        
                        return ValueFormatter.ValueToPicklistLabel(value as string, defnField);
                    }
                    case FieldType.Boolean:
                        return ValueFormatter.ValueToBoolean(value);
                    default:
                        // URL fields become a URI, time-only fields are formatted with the chosen
                        // culture, and every other type falls back to ToString.
                        if (defnField.IsUrl)
                        {
                            return ValueFormatter.ValueToURI(value);
                        }
                        if (defnField.IsTimeOnly)
                        {
                            return TimeToString(value, culture);
                        }
                        return value.ToString();
                }
              
            }
            catch (Exception err)
            {
                // Formatting errors are only logged at debug level; execution then falls through
                // to return the raw value.
                Logger.Debug("VMValueToViewConvertor", err.Message);
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Returns the app culture for an empty code; otherwise it returns a copy of that culture
        /// whose currency symbol is replaced by the ISO code.
        /// </summary>
        private CultureInfo GetCultureInfo(string currencyISOCode)
        {
            if (string.IsNullOrEmpty(currencyISOCode))
            {
                return SeltaVo.Localization.LocalizationUtils.Culture;
            }

            // CultureInfo.Clone gives a writable copy, so changing its currency symbol leaves the
            // shared app culture untouched.
            CultureInfo culture = SeltaVo.Localization.LocalizationUtils.Culture.Clone() as CultureInfo;
            culture.NumberFormat.CurrencySymbol = currencyISOCode;
            return culture;
        }

        /// <summary>
        /// Returns a label for a lifecycle__v or state__v value from the object's first lifecycle.
        /// It returns the given name itself when the object has no lifecycles, the field is neither
        /// of these, or no non-blank label is found.
        /// </summary>
        public static object ConvertLifesycleStateNameToLabel(String objName, String fieldName, string lifecycleName)
        {
            var objMetaData = _metadataProvider.GetDescribeObjectResult(objName, null);
            if (objMetaData?.LifeCycles == null || objMetaData.LifeCycles.Length == 0)
            {
                return lifecycleName;
            }

            if ("lifecycle__v".Equals(fieldName))
            {
                // For the lifecycle field, the first lifecycle's label is used whatever name was
                // passed.
                var label = objMetaData.LifeCycles.FirstOrDefault()?.Label;
                if (!string.IsNullOrWhiteSpace(label))
                {
                    return label;
                }
            }
            else if ("state__v".Equals(fieldName))
            {
                // A state is matched by name within the first lifecycle only.
                var label = objMetaData.LifeCycles[0].States?.
                            FirstOrDefault(s => s.Name == lifecycleName)?.Label;
                if (!string.IsNullOrWhiteSpace(label))
                {
                    return label;
                }
            }

            return lifecycleName;
        }

        #endregion
    }
}
