/*
 * Converts field values between their .NET forms and the string, number, boolean, picklist and
 * link forms that Field metadata calls for. The ValueTo... and ...ToValue methods parse or map
 * single values, mostly returning null instead of throwing when input cannot be converted.
 * ValueToString produces the stored text for a value according to field.Type. ValueToDisplayString
 * produces the text shown to users and adds percent, currency, phone and picklist-label
 * formatting. Overloads without a culture argument read the static CultureInfo property, so
 * setting it changes every such call.
 */
using System.Collections.ObjectModel;
using System.Globalization;

using Metadata.SeltaVo.Metadata;
using Metadata.SeltaVo.Metadata.VaultObject;

using NLog;

using PhoneNumbers;

using Tortenex.CrmDesktop.Common.Features;
using System;
using System.Linq;
using Tortenex.CrmDesktop.Common.Models.Visuals;

namespace Tortenex.CrmDesktop.Common.Localization
{
    /// <summary>
    /// Takes .net objects from the view model and formats for Tortenex metadata or back again.
    /// </summary>
    public static class ValueFormatter
    {
        #region Private Properties
        /// <summary>
        /// This is the suggested library to parse phone numbers.
        /// https://github.com/google/libphonenumber
        /// https://www.nuget.org/packages/libphonenumber-csharp/
        /// </summary>
        private static PhoneNumberUtil _phoneUtil = PhoneNumberUtil.GetInstance ();

        /// <summary>
        /// Shared default culture for the overloads that take no culture argument; it starts as the
        /// invariant culture, and ValueToCurrency clones it instead of changing it.
        /// </summary>
        public static CultureInfo CultureInfo { get; set; } = CultureInfo.InvariantCulture;
        #endregion Private Properties

        #region Public Methods

        #region Value To ...

        public static bool? ValueToBoolean (object value)
        {
            // A null value counts as false, while an empty string (per IsNothing) counts as
            // unknown and gives null.
            if (value is null)
            {
                return false;
            }

            if (value is string valString)
            {
                if (valString.IsNothing ())
                {
                    return null;
                }

                // The comparison ignores case, so "TRUE" and "True" give true; any other non-empty
                // text, such as "yes" or "1", gives false.
                if (valString.ToLower () == "true")
                {
                    return true;
                }
                return false;
            }

            if (value is bool valBool)
            {
                return valBool;
            }

            // Types other than string and bool, for example a boxed int, give null.
            return null;
        }

        /// <summary>
        /// Maps a stored API name to its label using the first active entry with that Name; a name
        /// with no active match, or null input, is returned as given.
        /// </summary>
        public static string ValueToPicklistLabel (string value, Field field)
        {
            if (value == null || field == null || field.ActivePicklistValues == null)
            {
                return value;
            }

            foreach (var entry in field.ActivePicklistValues)
            {
                if (entry.Active && entry.Name == value)
                {
                    return entry.Label;
                }
            }

            return value;
        }

        /// <summary>
        /// Inverse of ValueToPicklistLabel: the first active entry whose Label equals the label
        /// gives its Name; otherwise the label comes back unchanged, so unknown text passes
        /// through.
        /// </summary>
        public static string PicklistLabelToValue (string label, Field field)
        {
            if (field == null || field.ActivePicklistValues == null)
            {
                return label;
            }

            foreach (PicklistEntry entry in field.ActivePicklistValues)
            {
                if (entry.Active && entry.Label == label)
                {
                    return entry.Name;
                }
            }

            return label;
        }

        public static string MultiPicklistSelectedStringToLabel (string value, Field field)
        {
            if (value == null || field == null || field.ActivePicklistValues == null)
            {
                return null;
            }

            // Stored multi-select values are names joined by ';'. Each key takes the first entry
            // with that Name, active or not, and keys with no entry are dropped: with entries
            // a/Alpha and b/Beta, "a;x;b" gives "Alpha, Beta".
            string[] keys = value.Split (';');
            string allLabels = string.Empty;

            foreach (string key in keys)
            {
                foreach (PicklistEntry entry in field.ActivePicklistValues)
                {
                    if (entry.Name.Equals (key))
                    {
                        allLabels += (allLabels.Equals (string.Empty)) ? entry.Label : ", " + entry.Label;
                        break;
                    }
                }
            }
            // Null inputs give null, but a value whose keys all miss gives an empty string.
            return allLabels;
        }

        public static ObservableCollection<TortenexPicklistEntry> MultiPicklistSelectedStringToCollection (object value, Field field)
        {
            ObservableCollection<TortenexPicklistEntry> entries = new ObservableCollection<TortenexPicklistEntry> ();

            // Null inputs and non-string values both give an empty collection, not null.
            if (value == null || field == null || field.ActivePicklistValues == null)
            {
                return entries;
            }

            if (value is string sValue)
            {
                var keys = sValue.Split (';');

                foreach (var key in keys)
                {
                    foreach (PicklistEntry entry in field.ActivePicklistValues)
                    {
                        // There is no break after a match, so each entry whose Name equals the key
                        // is added; unknown keys add nothing.
                        if (entry.Name.Equals (key))
                        {
                            entries.Add (new TortenexPicklistEntry (entry.Label, entry.Name, false));
                        }
                    }
                }
            }
            return entries;
        }

        public static string CollectionToMultiPicklistSelectedString (object value, Field field)
        {
            // Null inputs give null; a value that is not an
            // ObservableCollection<TortenexPicklistEntry> gives an empty string.
            if (value == null || field == null || field.ActivePicklistValues == null)
            {
                return null;
            }
            ObservableCollection<TortenexPicklistEntry> entriesCollection = value as ObservableCollection<TortenexPicklistEntry>;

            string allKeys = string.Empty;
            if (entriesCollection != null)
            {
                foreach (TortenexPicklistEntry coll in entriesCollection)
                {
                    foreach (PicklistEntry entry in field.ActivePicklistValues)
                    {
                        // Only Values that equal the Name of some active-list entry are kept,
                        // joined by ';' in collection order, so this reverses
                        // MultiPicklistSelectedStringToCollection for known names.
                        if (entry.Name.Equals (coll.Value))
                        {
                            allKeys += (allKeys.Equals (string.Empty)) ? coll.Value : ";" + coll.Value;
                        }
                    }
                }
            }
            return allKeys;
        }

        public static decimal ValueToDecimal (object value, int scale, decimal defaultValue)
        {
            // Falls back to defaultValue whenever the culture-aware overload yields null, which
            // covers null, empty, unparsable and unsupported values.
            decimal? retVal = ValueToDecimal (value, CultureInfo, scale);
            return retVal == null ? defaultValue : retVal.Value;
        }

        public static decimal? ValueToDecimal (object value, int scale)
        {
            return ValueToDecimal (value, CultureInfo, scale);
        }

        /// <summary>
        /// Reads the value with the given culture. Only strings are rounded to scale. Int and
        /// double are converted as they are, a boxed decimal passes through unrounded, and any
        /// other type gives null.
        /// </summary>
        public static decimal? ValueToDecimal (object value, CultureInfo culture, int scale)
        {
            if (value is null)
            {
                return null;
            }

            try
            {
                if (value is string vs)
                {
                    if (vs.IsNothing ())
                    {
                        return null;
                    }
                    // NumberStyles.Number accepts a sign, a decimal point and group separators but
                    // no currency symbol. Math.Round rounds half to even, so "2.345" with scale 2
                    // gives 2.34, and "1,234.567" under the invariant culture gives 1234.57.
                    return Math.Round (decimal.Parse (vs, NumberStyles.Number, culture), scale);
                }
                else if (value is int vi)
                {
                    return Convert.ToDecimal (vi, culture);
                }
                else if (value is double vd)
                {
                    return Convert.ToDecimal (vd, culture);
                }
            }
            catch (Exception)
            {
                // Parse errors and overflow, from decimal.Parse or from a double too large for
                // decimal, become null instead of an exception.
                return null;
            }
            return value as decimal?;
        }

        /// <summary>
        /// Like ValueToDecimal, but the parse uses NumberStyles.Any, so currency symbols,
        /// parentheses for negatives and exponents are accepted; double values are not converted
        /// and give null.
        /// </summary>
        public static decimal? ValueToDecimalForCurrencyField (object value, CultureInfo culture, int scale)
        {
            if (value == null)
            {
                return null;
            }

            try
            {
                if (value is string)
                {
                    // Only exactly empty text is treated as no value; whitespace-only text fails
                    // to parse and is caught as null.
                    if (value as string == string.Empty)
                    {
                        return null;
                    }
                    return Math.Round (decimal.Parse (value as string, NumberStyles.Any, culture), scale);
                }
                else if (value is int)
                {
                    return Convert.ToDecimal ((int) value, culture);
                }
            }
            catch (Exception)
            {
                return null;
            }
            return value as decimal?;
        }

        public static decimal? ValueToDecimalForPercentField (object value, CultureInfo culture, int scale)
        {
            decimal? retVal = null;

            try
            {
                // Strings are read as percents: the culture's percent symbol and every space are
                // removed before parsing, with "%" used when no culture or number format is given.
                if (value is string stringValue && stringValue.IsSomething ())
                {
                    string valueString = stringValue.Replace (culture?.NumberFormat?.PercentSymbol ?? "%", string.Empty).Replace (" ", string.Empty);
                    decimal valueDecimal = decimal.Parse (valueString, NumberStyles.Number, culture);
                    // Rounding is applied to the fraction, not the percent: "12.345 %" with scale
                    // 2 gives 0.12345, which rounds to 0.12 and becomes 12. Scale therefore counts
                    // the decimals of value/100.
                    retVal = Math.Round (valueDecimal / 100, scale) * 100;
                }
                else if (value is int)
                {
                    var intvalue = (int)value;
                    retVal = Convert.ToDecimal (intvalue, culture);
                }
            }
            catch
            {
            }

            // Failures are swallowed, so an unparsable string ends here with null; a boxed decimal
            // was never touched and passes through as is.
            return retVal ?? value as decimal?;
        }

        public static string ValueToCurrency (decimal? value, string currencyIsoCode)
        {
            string retVal = string.Empty;

            if (value == null)
            {
                return retVal;
            }

            decimal decValue = value.Value;

            // Without an ISO code the amount is a plain two-decimal number in CultureInfo, e.g.
            // 3.5 gives "3.50".
            if (string.IsNullOrEmpty (currencyIsoCode))
            {
                retVal = decValue.ToString ("F2", CultureInfo);
                return retVal;
            }
            else
            {
                // The clone gives a writable copy, since CultureInfo defaults to the read-only
                // invariant culture and the shared instance must keep its own symbol.
                CultureInfo newCulture = CultureInfo.Clone () as CultureInfo;
                newCulture.NumberFormat.CurrencySymbol = currencyIsoCode;
                // The code stands where the currency symbol would; with the invariant culture, 3.5
                // and "EUR" give "EUR3.50".
                retVal = decValue.ToString ("C2", newCulture);
                return retVal;
            }
        }

        public static int ValueToInt (object value, int defaultValue)
        {
            // Overloads without a culture use the shared CultureInfo; those with a default replace
            // any null result with defaultValue.
            int? retVal = ValueToInt (value, CultureInfo);
            return retVal == null ? defaultValue : retVal.Value;
        }

        public static int? ValueToInt (object value)
        {
            return ValueToInt (value, CultureInfo);
        }

        public static long ValueToLong (object value, int defaultValue)
        {
            long? retVal = ValueToInt64 (value, CultureInfo);
            return retVal == null ? defaultValue : retVal.Value;
        }

        public static long? ValueToLong (object value)
        {
            return ValueToInt64 (value, CultureInfo);
        }

        public static int? ValueToInt (object value, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            // Only strings are parsed; any other value must already be a boxed int, so a boxed
            // long or decimal gives null.
            if (value is string)
            {
                if (value as string == string.Empty)
                {
                    return null;
                }
                try
                {
                    // NumberStyles.Number allows group separators, so "1,234" under the invariant
                    // culture gives 1234; text that is not a number, or does not fit an int, is
                    // caught as null.
                    return int.Parse (value as string, NumberStyles.Number, culture);
                }
                catch (Exception)
                {
                    return null;
                }
            }
            return value as int?;
        }

        public static long? ValueToInt64 (object value, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            // Same rules as ValueToInt but for long: strings go through TryParse with
            // NumberStyles.Number, so failures give null without an exception, and other values
            // must be a boxed long.
            if (value is string)
            {
                if (value as string == string.Empty)
                {
                    return null;
                }
                try
                {
                    if (long.TryParse(value as string, NumberStyles.Number, culture, out var parsed))
                    {
                        return parsed;
                    }

                    return null;
                }
                catch (Exception)
                {
                    return null;
                }
            }
            return value as long?;
        }

        public static long? ValueToInt64ForCurrencyField (object value, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            if (value is string)
            {
                if (value as string == string.Empty)
                {
                    return null;
                }
                try
                {
                    // NumberStyles.Any also accepts the culture's currency symbol and parentheses,
                    // so "(1,000)" under the invariant culture gives -1000.
                    if (long.TryParse(value as string, NumberStyles.Any, culture, out var parsed))
                    {
                        return parsed;
                    }

                    return null;
                }
                catch (Exception)
                {
                    return null;
                }
            }
            return value as long?;
        }

        public static Uri ValueToURI (object oValue)
        {
            string url = oValue as string;
            if (string.IsNullOrEmpty (url))
            {
                return null;
            }

            if (url.StartsWith ("<a href="))
            {
                // Takes the text between the first pair of double quotes as the href, then decodes
                // &amp;.
                int startPos = url.IndexOf ('"');
                if (startPos > 0)
                {
                    url = url.Substring (startPos + 1);
                }

                startPos = url.IndexOf ('"');
                if (startPos > 0)
                {
                    url = url.Substring (0, startPos);
                    url = url.Replace ("&amp;", "&");
                }
            }
            else if (!url.ToLower ().StartsWith ("http"))
            {
                url = "http://" + url;
            }

            if (!string.IsNullOrEmpty (url))
            {
                try
                {
                    // Text that Uri still rejects gives null rather than an exception.
                    return new Uri (url);
                }
                catch
                {
                }
            }

            return null;
        }

        /// <summary>
        /// Convert the value to string.
        /// We have a centralized place to modify the behavior.
        /// For example, we want to cut off the bool string to true/false.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="field"></param>
        /// <param name="culture"></param>
        /// <param name="UTC"></param>
        /// <returns></returns>
        public static string ValueToString (object value, Field field, CultureInfo culture, bool UTC)
        {
            // Without a field there is no type to format by, so only a string value comes back,
            // and any other value gives null.
            if (field == null)
            {
                return value as string;
            }

            if (value == null)
            {
                // A missing value gives null for integral and boolean fields and an empty string
                // for every other type.
                if (field.IsIntegralType)
                {
                    return null;
                }

                if (field.Type == FieldType.Boolean)
                {
                    return null;
                }
                return String.Empty;
            }

            if (culture == null)
            {
                culture = System.Globalization.CultureInfo.InvariantCulture;
            }

            int scale = field.Scale;

            try
            {
                switch (field.Type)
                {
                    // Dates and date-times are formatted by LocalizationHelper, strings are taken
                    // as already formatted, and any other type gives an empty string.
                    case FieldType.Date:
                        if (value is DateTime)
                        {
                            return LocalizationHelper.DateToString((DateTime)value, culture);
                        }
                        else if (value is string)
                        {
                            return (value as string);
                        }
                        else
                        {
                            return "";
                        }
                    case FieldType.DateTime:
                        if (value is DateTime)
                        {
                            return LocalizationHelper.DatetimeToString((DateTime)value, culture, UTC);
                        }
                        else if (value is string)
                        {
                            return (value as string);
                        }
                        else
                        {
                            return "";
                        }
                    case FieldType.Number:
                        if (value is int)
                        {
                            int val = (int)value;
                            return val.ToString (culture);
                        }
                        else if (value is long)
                        {
                            long val = (long)value;
                            return val.ToString (culture);
                        }
                        else if (value is decimal)
                        {
                            decimal val = (decimal)value;
                            // A positive scale fixes the decimal count: 2.5 with scale 3 gives
                            // "2.500"; a scale of 0 or less keeps the default formatting.
                            if (scale > 0)
                            {
                                return val.ToString ("F" + scale.ToString (), culture);
                            }
                            else
                            {
                                return val.ToString (culture);
                            }
                        }
                        else if (value is double)
                        {
                            double val = (double)value;
                            if (scale > 0)
                            {
                                return val.ToString ("F" + scale.ToString (), culture);
                            }
                            else
                            {
                                return val.ToString (culture);
                            }
                        }
                        // Other number types, such as float, fall through to the value.ToString()
                        // after the switch.
                        break;
                    case FieldType.Boolean:
                        {
                            // Booleans are written in lower case, unlike bool.ToString's "True"; a
                            // string is passed on as is, and any other type gives null.
                            if ((value as bool?) == true)
                            {
                                return "true";
                            }
                            else if ((value as bool?) == false)
                            {
                                return "false";
                            }
                            else if (value is string)
                            {
                                return value as string;
                            }
                            else
                            {
                                return null;
                            }
                        }
                    default:
                        return value.ToString();
                }
            }
            catch (Exception)
            {
                // A formatting failure gives null instead of throwing.
                return null;
            }

            return value.ToString();
        }
        #endregion Value To ...

        /// <summary>
        /// Builds a compact duration such as "1d 1h 1m 1s". Trace for 90061: hours 25, minutes 1,
        /// seconds 1; hours reach 24, so "1d" is written and hours become 1, giving "1d 1h 1m 1s".
        /// </summary>
        public static string SecondsToDurationString (int totalSeconds)
        {
            string retVal = string.Empty;

            int hours = totalSeconds / 3600;
            int minutes = (totalSeconds % 3600) / 60;
            int seconds = (totalSeconds % 60);

            if (hours > 0)
            {
                // From 24 hours on, whole days are added and the remaining hours kept
                if (hours >= 24)
                {
                    //add days to return string
                    retVal += $"{hours / 24}d";
                    hours %= 24;
                }

                retVal += $" {hours}h";
            }

            // Minutes are left out when zero and nothing precedes them
            if (retVal.IsSomething ())
            {
                // Once a larger unit is present, minutes and seconds always follow, even when
                // zero: 3600 gives "1h 0m 0s".
                retVal += $" {minutes}m";
            }
            else if (minutes > 0)
            {
                retVal += $"{minutes}m";
            }

            if (retVal.IsSomething ())
            {
                retVal += $" {seconds}s";
            }
            else if (seconds >= 0)
            {
                // With nothing before it, the seconds part still appears, so 0 gives "0s" and 59
                // gives "59s".
                retVal += $"{seconds}s";
            }
            // Trim drops the leading space that " {hours}h" leaves when fewer than 24 hours start
            // the string, e.g. 7200 becomes "2h 0m 0s".
            return retVal.Trim ();
        }

        /// <summary>
        /// <!ELEMENT a (#PCDATA)>
        /// <!ATTLIST a href CDATA #REQUIRED >
        /// Entry may come as:
        /// <a href="http://www.microsoft.com">Microsoft</a>
        /// http://www.microsoft.com/
        /// www.microsoft.com/
        /// Need to remove the hyperlink and return the URL 
        /// Use with VLH and Presentation Micro Site links
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static string ExtractHtmlLinkValue (string val)
        {
            if (string.IsNullOrEmpty (val))
            {
                return val;
            }

            // For anchor markup the result is the text between the first '>' and the following
            // "</a>", with "&amp;" decoded. Markup lacking either marker, and any non-anchor text,
            // is returned unchanged.
            if (val.StartsWith ("<a href="))
            {
                string remainder;
                int startPos = val.IndexOf ('>');
                if (startPos > 0)
                {
                    remainder = val.Substring (startPos + 1);
                    startPos = remainder.IndexOf ("</a>");
                    if (startPos >= 0)
                    {
                        remainder = remainder.Substring (0, startPos);
                        val = remainder.Replace ("&amp;", "&");
                    }
                }
            }
            return val;
        }

        /// <summary>
        /// Returns the display string for the value.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="field"></param>
        /// <param name="UTC">true if DateTime is UTC</param>
        /// <returns>display string</returns>
        public static string ValueToDisplayString (object value, Field field, CultureInfo culture, bool UTC, string currencyAbbreviation = null, string boolYes = null, string boolNo = null)
        {
            // Without a field only a string value is returned; other values give null.
            if (field == null)
            {
                return value as string;
            }

            if (value == null)
            {
                // A missing value gives null for number-type and boolean fields and an empty
                // string for every other type.
                if (field.IsNumberFieldType)
                {
                    return null;
                }

                if (field.Type == FieldType.Boolean)
                {
                    return null;
                }
                return String.Empty;
            }

            if (culture == null)
            {
                culture = System.Globalization.CultureInfo.InvariantCulture;
            }

            try
            {
                switch (field.Type)
                {
                    case FieldType.String:
                        // Time-only strings are formatted by LocalizationHelper, and phone strings
                        // go through libphonenumber. Other strings, and empty phone values, leave
                        // the switch and return value.ToString().
                        if (field.IsTimeOnly)
                        {
                            return LocalizationHelper.TimeToString (value, culture);
                        }
                        else if (field.IsPhone && !string.IsNullOrEmpty (value.ToString()))
                        {
                            // The region comes from the culture name. Example: "en-US" gives "US".
                            // A name without '-' or text that cannot be parsed shows as entered.
                            try
                            {
                                var regionCode = culture.Name.Split ('-')[1];
                                var phoneNumber = _phoneUtil.Parse (value.ToString(), regionCode);
                                // Only numbers that libphonenumber accepts as valid are
                                // reformatted in national style; anything else shows as entered.
                                return _phoneUtil.IsValidNumber (phoneNumber) ? _phoneUtil.Format (phoneNumber, PhoneNumberFormat.NATIONAL) : value.ToString ();
                            }
                            catch (Exception)
                            {
                                return value.ToString ();
                            }
                        }
                        break;
                    case FieldType.Date:
                        if (value is DateTime)
                        {
                            return LocalizationHelper.DateToString((DateTime)value, culture);
                        }
                        else if (value is string)
                        {
                            return (value as string);
                        }
                        else
                        {
                            return "";
                        }
                    case FieldType.DateTime:
                        {
                            if (value is DateTime dateTimeValue)
                            {
                                return LocalizationHelper.DatetimeToString(dateTimeValue, culture, UTC);
                            }
                            else if (value is string dateTimeAsText)
                            {
                                // Text is parsed with the display culture and, when it parses, is
                                // formatted through LocalizationHelper just like a DateTime value.
                                if (DateTime.TryParse(dateTimeAsText, culture, DateTimeStyles.None, out var dateTimeInParsable))
                                {
                                    return LocalizationHelper.DatetimeToString(dateTimeInParsable, culture, UTC);
                                }
                                else
                                {
                                    // couldn't convert, return as is
                                    return dateTimeAsText;
                                }
                            }
                            else
                            {
                                return "";
                            }
                        }
                    case FieldType.Number:
                        {
                            // Currency always shows two decimals, whatever field.Scale says; other
                            // numbers use field.Scale.
                            var scale = field.IsCurrency ? 2 : field.Scale;
                            if (value is int)
                            {
                                var val = (int)value;
                                if (field.IsPercent)
                                {
                                    // For int and long percents the "p0" format multiplies by 100,
                                    // so a stored 1 shows as "100 %" under the invariant culture.
                                    scale = 0;
                                    return val.ToString("p" + scale, culture);
                                }

                                if (field.IsCurrency)
                                {
                                    // Negative amounts are formatted as their absolute value
                                    // inside parentheses. The abbreviation, with a space appended
                                    // for non-negative values, then replaces the culture's
                                    // currency symbol: with the invariant culture, 5 and "USD"
                                    // give "USD 5.00", while -5 gives "(USD5.00)".
                                    var str = val < 0 ? "(" + Math.Abs(val).ToString("C" + scale, culture) + ")" : val.ToString("C" + scale, culture);
                                    currencyAbbreviation = val >= 0 ? currencyAbbreviation + " " : currencyAbbreviation;
                                    return string.IsNullOrEmpty(currencyAbbreviation) ? str : str.Replace(culture.NumberFormat.CurrencySymbol, currencyAbbreviation);
                                }

                                return val.ToString("n" + scale, culture);
                            }
                            else if (value is long)
                            {
                                var val = (long)value;
                                if (field.IsPercent)
                                {
                                    scale = 0;
                                    return val.ToString("p" + scale, culture);
                                }

                                if (field.IsCurrency)
                                {
                                    var str = val < 0 ? "(" + Math.Abs(val).ToString("C" + scale, culture) + ")" : val.ToString("C" + scale, culture);
                                    currencyAbbreviation = val >= 0 ? currencyAbbreviation + " " : currencyAbbreviation;
                                    return string.IsNullOrEmpty(currencyAbbreviation) ? str : str.Replace(culture.NumberFormat.CurrencySymbol, currencyAbbreviation);
                                }

                                return val.ToString("n" + scale, culture);
                            }
                            else if (value is decimal)
                            {
                                var val = (decimal)value;
                                if (field.IsPercent)
                                {
                                    // The "p" format multiplies by 100, moving two decimals before
                                    // the point, so two are subtracted from the smaller of
                                    // field.Scale and the decimal's own Scale, with 0 as the
                                    // floor: 0.125m with field scale 3 uses p1 and shows "12.5 %"
                                    // under the invariant culture.
                                    scale = Math.Min(scale, val.Scale);
                                    scale = Math.Max(0, scale - 2);
                                    return val.ToString("p" + scale, culture);
                                }

                                if (field.IsCurrency)
                                {
                                    var str = val >= 0 ? val.ToString("C" + scale, culture) : "(" + Math.Abs(val).ToString("C" + scale, culture) + ")";
                                    currencyAbbreviation = val >= 0 ? currencyAbbreviation + " " : currencyAbbreviation;
                                    return string.IsNullOrEmpty(currencyAbbreviation) ? str : str.Replace(culture.NumberFormat.CurrencySymbol, currencyAbbreviation);
                                }

                                return val.ToString("n" + scale, culture);
                            }
                            else if (value is string && (string)value != string.Empty)
                            {
                                // Text is parsed with the invariant culture whatever the display
                                // culture, then formatted like a decimal; text that does not parse
                                // is caught and gives null.
                                var val = Decimal.Parse(value as string, System.Globalization.CultureInfo.InvariantCulture);
                                if (field.IsPercent && !string.IsNullOrWhiteSpace(value as string))
                                {
                                    scale = Math.Min(scale, val.Scale);
                                    scale = Math.Max(0, scale - 2);
                                    return val.ToString("p" + scale, culture);
                                }

                                if (field.IsCurrency)
                                {
                                    var str = val >= 0 ? val.ToString("C" + scale, culture) : "(" + Math.Abs(val).ToString("C" + scale, culture) + ")";
                                    currencyAbbreviation = val >= 0 ? currencyAbbreviation + " " : currencyAbbreviation;
                                    return string.IsNullOrEmpty(currencyAbbreviation) ? str : str.Replace(culture.NumberFormat.CurrencySymbol, currencyAbbreviation);
                                }

                                return val.ToString("n" + scale, culture);
                            }
                            // Other value types, such as double, leave the switch and return
                            // value.ToString() unformatted.
                            break;
                        }
                    case FieldType.Boolean:
                        {
                            // Caller-supplied labels replace "true"/"false" when not empty. A
                            // string counts only if bool.TryParse accepts it, ignoring case, and
                            // anything else gives null.
                            var yesStr = string.IsNullOrEmpty(boolYes) ? "true" : boolYes;
                            var noStr = string.IsNullOrEmpty(boolNo) ? "false" : boolNo;

                            if (value is bool val)
                            {
                                return val ? yesStr : noStr;
                            }
                            else if (value is string str && bool.TryParse(str, out var strVal))
                            {
                                return strVal ? yesStr : noStr;
                            }
                            else
                            {
                                return null;
                            }
                        }
                    case FieldType.Picklist:
                        // Multi-select values become a ", "-joined label list, and single values
                        // become their active label; non-string values reach both helpers as null
                        // and give null.
                        if (field.Multivalue)
                        {
                            return MultiPicklistSelectedStringToLabel(value as string, field);
                        }
                        return ValueToPicklistLabel(value as string, field);
                    default:
                        return value.ToString();
                }
            }
            catch (Exception)
            {
                // Any formatting or parsing failure in the switch gives null.
                return null;
            }
            return value.ToString();
        }
        #endregion Public Methods
    }
}
