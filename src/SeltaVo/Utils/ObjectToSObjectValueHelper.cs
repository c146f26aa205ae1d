/*
 * Writes a loosely typed value into a named SObject field, converting it by the field's metadata
 * type. Numbers become int, long or decimal depending on scale and precision. Epoch milliseconds
 * or invariant-culture strings become DateTime values, "1" and bool text become booleans, and
 * time-only strings become local times. The result reports whether the value was accepted, and any
 * exception during conversion or assignment makes it false.
 */
using System;
using System.Linq;
using global::Metadata.SeltaVo.Metadata.VaultObject;
using System.Globalization;
using SeltaVo.Localization;


namespace SeltaVo.Utils
{
     public static class ObjectToSObjectValueHelper
    {
        /// <summary>
        /// Convert a value of an indeterminant type and assign to a SObject field
        /// with value conversion as appropriate for the field type.
        /// </summary>
        /// <param name="sobj"></param>
        /// <param name="field"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool SetValueInSobjFromObj(Model.SObject sobj, Field field, object value)
        {
            // Starts true and is cleared only by specific unconvertible cases, so branches that
            // just store the value report success.
            bool success = true;

            // A null object or field returns false without setting anything.
            if (sobj == null || field == null)
                return false;

            try
            {
                switch (field.Type)
                {
                    case FieldType.Number:
                        // Scale 0 means no fractional digits, so the value is stored as an integer
                        // type.
                        if (field.Scale == 0) // number [actually integral] type gets "double" 
                        {
                            // Tries integer conversion first; if that fails, the value is
                            // converted to a decimal and the cast to long drops any remaining
                            // fraction.
                            long? i = Tortenex.CrmDesktop.Common.Localization.ValueFormatter.ValueToInt64(value, CultureInfo.InvariantCulture);
                            if (i == null)
                            {
                                var d = Tortenex.CrmDesktop.Common.Localization.ValueFormatter.ValueToDecimal(value, CultureInfo.InvariantCulture, field.Scale);
                                if (d != null)
                                    i = (long)d;
                            }

                            // Precision above 9 stores a long; up to 9 digits (at most
                            // 999,999,999) fits an int, so an int is stored. E.g. precision 9 with
                            // 123456789 stores an int, and precision 12 stores a long.
                            if (i == null)
                                success = false;
                            else if (field.Precision > 9 || i == null)
                                sobj.SetValue(field.Name, i);
                            else
                                sobj.SetValue(field.Name, (int)i);

                        }
                        else
                        {
                            // A nonzero scale stores a decimal; when conversion yields null the
                            // field is left untouched and false is returned.
                            var val = Tortenex.CrmDesktop.Common.Localization.ValueFormatter.ValueToDecimal(value, CultureInfo.InvariantCulture, field.Scale);

                            if (val == null)
                                success = false;
                            else
                                sobj.SetValue(field.Name, val);
                        }
                        break;

                    case FieldType.DateTime:
                        // An Int64 is taken as milliseconds since 1970-01-01 UTC; e.g. 86400000
                        // gives 1970-01-02 00:00 UTC, which is then converted to local time for
                        // DateTime fields.
                        if (value is Int64)
                        {
                            var dtOrigin = DateTime.SpecifyKind(new DateTime(1970, 1, 1), DateTimeKind.Utc);
                            DateTime utcTime = dtOrigin.AddMilliseconds((Int64)value);
                            success = true;
                            if (success)
                                sobj.SetValue(field.Name, utcTime.ToLocalTime());
                        }
                        else if (value is string)
                        {
                            // Strings are parsed with the invariant culture, and blank or
                            // unparseable text reports failure.
                            var dt = ConvertToDateTime((string)value);
                            success = dt.HasValue;

                            if (success)
                                sobj.SetValue(field.Name, dt.Value);
                        }
                        else if (value is DateTime?)
                        {
                            // A boxed DateTime matches this test; ToLocalTime treats Unspecified
                            // kind as UTC and leaves Local kind unchanged.
                            DateTime? dt = (DateTime?)value;
                            sobj.SetValue(field.Name, dt.Value.ToLocalTime());
                        }
                        else
                            success = false;
                        break;

                    case FieldType.Date:
                        if (value is Int64)
                        {
                            var dtOrigin = DateTime.SpecifyKind(new DateTime(1970, 1, 1), DateTimeKind.Utc);
                            // Date fields keep the UTC value without local conversion, so 86400000
                            // stores 1970-01-02 00:00 UTC.
                            DateTime utcTime = dtOrigin.AddMilliseconds((Int64)value);
                            success = true;
                            if (success)
                                sobj.SetValue(field.Name, utcTime);
                        }
                        else if (value is string)
                        {
                            // A parsed string keeps any time part it contained; only DateTime
                            // input is cut to the date below.
                            var dt = ConvertToDateTime(value as string);
                            success = dt.HasValue;

                            if (success)
                                sobj.SetValue(field.Name, dt.Value);
                        }
                        else if (value is DateTime?)
                        {
                            DateTime? dt = (DateTime?)value;
                            // .Date truncates a DateTime to midnight without converting it to
                            // local time.
                            sobj.SetValue(field.Name, dt.Value.Date);
                        }
                        else
                            success = false;
                        break;

                    case FieldType.Boolean:
                        {
                            // A bool is stored as is; this break leaves the whole switch.
                            if (value is bool)
                            {
                                sobj.SetValue(field.Name, (bool)value);
                                break;
                            }
                            else if (value is string)
                            {
                                string strBool = (string)value;
                                bool bvalue = false;
                                // "1" means true, and other strings go through Boolean.TryParse,
                                // which accepts "true" and "false" case-insensitively. Anything
                                // else, e.g. "0" or "yes", sets the field to null while success
                                // stays true.
                                if (strBool == "1")
                                    sobj.SetValue(field.Name, true);
                                else
                                {
                                    if (Boolean.TryParse(strBool, out bvalue))
                                        sobj.SetValue(field.Name, bvalue);
                                    else
                                        sobj.SetValue(field.Name, null);
                                }
                            }
                            else
                                success = false;
                        }
                        break;
                    case FieldType.Time:
                        // A time-only field needs a string, which LocalizationUtils converts from
                        // database format to local time; a non-string fails. A field that is not
                        // time-only stores the value unchanged.
                        if (field.IsTimeOnly)
                        {
                            string tmStr = value as string;
                            if (tmStr != null)
                            {
                                DateTime? Tm = LocalizationUtils.ConvertDBStringToLocalTime(tmStr);
                                success = Tm.HasValue;
                                if (success)
                                    sobj.SetValue(field.Name, Tm.Value);

                                break;
                            }

                            success = false;
                            break;
                        }
                        sobj.SetValue(field.Name, value);
                        break;
                    // Currency and all other types store the value unchanged and report success.
                    case FieldType.Currency:
                    default:
                        // When processing the object data from dataservice during Sync -
                        // For a number datatype, as part of the variables
                        //    3 -- precision
                        //    0 -- decimal
                        //    1 -- nillable
                        // Number datatype data doesnt have attribute as in the previous code "value as double"

                        sobj.SetValue(field.Name, value);
                        break;

                }
            }
            catch
            {
                return false;
            }

            return success;
        }

        /// <summary>
        /// Parses with the invariant culture and returns null for blank or unparseable text instead
        /// of throwing.
        /// </summary>
        private static DateTime? ConvertToDateTime(string dt)
        {
            if (string.IsNullOrWhiteSpace(dt))
                return null;

            DateTime pDt;
            if (DateTime.TryParse(dt, CultureInfo.InvariantCulture, DateTimeStyles.None, out pDt))
                return pDt;
            return null;
        }

        /// <summary>
        /// Convert an object to integral value. Mainly handle the "long" type value we return from connected API
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private static int? ConvertInt32(object data)
        {
            // A long is accepted only within int range, e.g. 42L gives 42 and 3000000000L gives
            // null. An int passes through, strings go through int.TryParse with the current
            // culture, and any other type gives null.
            try
            {
                // If it is a null:
                if (data == null)
                        return null;

                // If it is a long, check within range or not.
                if (data is long)
                {
                    var _64Val = (long)data;
                    if (_64Val >= Int32.MinValue && _64Val <= Int32.MaxValue)
                        return Convert.ToInt32(_64Val);
                    else
                        return null;

                }
                else if (data is int)
                {
                    return (int)data;
                }
                else if (data is string)
                {
                    int retVal;
                    if (int.TryParse(data as string, out retVal))
                    return retVal;
                }
            }
            catch (Exception) { }

            return null;
        }
    }
}
