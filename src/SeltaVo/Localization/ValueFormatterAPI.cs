/*
 * Formats field values as strings in two ways. ValueToString turns a raw value into text according
 * to the field's metadata type, using the given culture or the invariant culture when none is
 * given. ValueToFormatString prepares values for display: for object references and picklists it
 * first resolves IDs and picklist values into readable names or labels. It then passes the result
 * back through ValueToString. Any exception inside ValueToString's type switch is logged with the
 * field name, and null is returned.
 */
using System;
using System.Globalization;

using LocalizationUtils = SeltaVo.Localization.LocalizationUtils;

using CommonServiceLocator;
using SeltaVo.Service;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Features;
using Metadata.SeltaVo.Metadata.VaultObject;

namespace SeltaVo.Localization
{
    public class ValueFormatterAPI
    {
        /// <summary>
        /// Resolved from the service locator on every access rather than cached, so each
        /// object-name lookup in ValueToFormatString asks for the current registration.
        /// </summary>
        private static IMetadataDbService MetadataDbService => ServiceLocator.Current.GetInstance<IMetadataDbService>();
        /// <summary>
        /// Converts the value into a string
        /// </summary>
        public static string ValueToString(object value, Field field, CultureInfo culture, bool UTC = false)
        {
            // Without field metadata there is no type to format by. A string value passes through
            // unchanged, and any other value yields null.
            if (field == null)
            {
                return value as string;
            }

            // Standard collection types need to be set to an empty string so we can detect them as blank/unset on a page. 
            // Numeric types must remain null, so our code knows that they shouldn't be processed and display the value being set as text.
            if (value == null)
            {
                if (field.IsNumberFieldType)
                {
                    return null;
                }

                if (field.Type == FieldType.Boolean)
                {
                    return null;
                }

                return string.Empty;
            }

            // Direct callers that pass no culture get invariant formatting. ValueToFormatString
            // substitutes LocalizationUtils.Culture before it calls in.
            if (culture == null)
            {
                culture = CultureInfo.InvariantCulture;
            }

            int scale = field.Scale;
            try
            {
                switch (field.Type)
                {
                    // Date and DateTime fields accept only DateTime values. Anything else, such as
                    // a date already held as text, becomes an empty string rather than null.
                    case FieldType.Date:
                        {
                            if (value is DateTime)
                            {
                                return LocalizationUtils.DateToString((DateTime)value, culture);
                            }

                            return string.Empty;
                        }
                    case FieldType.DateTime:
                        {
                            if (value is DateTime)
                            {
                                // The UTC flag is passed through to LocalizationUtils.
                                // ValueToFormatString always passes false.
                                return LocalizationUtils.DatetimeToString((DateTime)value, culture, UTC);
                            }

                            return string.Empty;
                        }
                    // Integers are formatted without scale. Decimal and double values use the
                    // field's Scale as the maximum number of fractional digits. Example: Scale 2
                    // with 3.456m gives the pattern 0.## and "3.46", while 3.5m gives "3.5"
                    // because trailing zeros are dropped.
                    case FieldType.Number:
                        {
                            if (value is int)
                            {
                                return ((int)value).ToString(culture);
                            }
                            else if (value is long)
                            {
                                return ((long)value).ToString(culture);
                            }
                            else if (value is decimal)
                            {
                                if (scale > 0) // string formatting function with scale
                                {
                                    return ((decimal)value).ToString(GetScaleFormat(scale, true), culture);
                                }

                                return ((decimal)value).ToString(culture);
                            }
                            else if (value is double)
                            {
                                if (scale > 0) // string formatting function with scale
                                {
                                    return ((double)value).ToString(GetScaleFormat(scale, true), culture);
                                }

                                return ((double)value).ToString(culture);
                            }
                            else if (value is string strValue)
                            {
                                // Text is parsed with the invariant culture whatever culture the
                                // output uses. For example, "1234.5" with Scale 1 and a German
                                // culture formats as "1234,5". NumberStyles.Any also lets
                                // thousands separators and surrounding white space through.
                                if (decimal.TryParse(strValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var tempDecimal))
                                {
                                    if (scale > 0)
                                    {
                                        return tempDecimal.ToString(GetScaleFormat(scale, true), culture);
                                    }
                                    else
                                    {
                                        return tempDecimal.ToString(culture);
                                    }
                                }

                                // Cannot determine a numeric value.
                                return null;
                            }

                            // Other numeric types, such as float or short, fall through to their
                            // plain ToString, which does not take the culture argument.
                            return value.ToString();
                        }
                    case FieldType.Boolean:
                        {
                            // A non-bool value, such as the text "true", gives null just as a
                            // missing value does. Only real bools become the lowercase strings
                            // "true" or "false".
                            bool? boolVal = value as bool?;
                            if (!boolVal.HasValue)
                            {
                                return null;
                            }

                            if (boolVal.Value)
                            {
                                return "true";
                            }

                            return "false";
                        }
                    case FieldType.String:
                        {
                            // Time-only fields are string-typed but may hold a DateTime. Such a
                            // value is converted to the database time-string form instead of a
                            // full date.
                            if (field.IsTimeOnly && value is DateTime)
                            {
                                return LocalizationUtils.ConvertTimeToDbTimeString(value);
                            }

                            return value.ToString();
                        }
                    default:
                        {
                            return value.ToString();
                        }
                }
            }
            catch (Exception ex)
            {
                // Any formatting failure is logged with the field name and reported as null, the
                // same result as an unparseable number.
                Service.Logger.Error("ValueToString", ex.Message + " " + field.Name);
                return null;
            }
        }

        /// <summary>
        /// Builds a .NET numeric format string. With trimming, scale 3 gives "0.###" (up to three
        /// decimals, zeros dropped); without trimming, "F3" (exactly three). A scale of zero or
        /// less gives "F", which uses the culture's default number of decimals. Callers here always
        /// pass trimming and a positive scale.
        /// </summary>
        private static string GetScaleFormat(int scale, bool trimTrailingZeros)
        {
            if (scale > 0)
            {
                if (trimTrailingZeros)
                {
                    return "0." + new string('#', scale);
                }

                return "F" + scale;
            }

            return "F";
        }

        /// <summary>
        /// Converts the value into a readable string for UI component consumption. 
        /// </summary>
        public static string ValueToFormatString(object value, Field field, CultureInfo culture)
        {
            // Unlike ValueToString, a missing culture here means the app's localized culture,
            // because this output is meant for UI components.
            if (culture == null)
            {
                culture = LocalizationUtils.Culture;
            }

            if (field != null && value != null)
            {
                switch (field.Type)
                {
                    // Object fields hold a record ID, which is replaced by a display name before
                    // formatting. A value that is not a string reaches the lookups as null through
                    // the as-cast.
                    case FieldType.Object:
                        // If this is an object_type__v reference, then look up the object type label from the metadata view.
                        if (!string.IsNullOrEmpty(field.ReferenceTo) && string.Equals(field.ReferenceTo, "object_type__v"))
                        {
                            // The object type label is looked up under the standard-suffix
                            // relationship name first. If that returns null, the custom-suffix
                            // name is tried.
                            var metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
                            value = metadataProvider.GetObjectTypeLabelById(value as string, ApiNameSuffixHelper.ConvertToStandardVaultSuffix(field.RelationshipInboundName), ObjectTypeFilter.All)
                                ?? metadataProvider.GetObjectTypeLabelById(value as string, ApiNameSuffixHelper.ConvertToCustomVaultSuffix(field.RelationshipInboundName), ObjectTypeFilter.All);
                        }
                        else
                        {
                            value = MetadataDbService.GetObjectNameFromId(field.ReferenceTo, value as string);
                        }

                        // The looked-up name then follows ValueToString's rules for this field
                        // type, including its null handling when no name was found.
                        return ValueToString(value, field, culture, false);
                    case FieldType.Picklist:
                        // A multi-value picklist holds several selected values in one string,
                        // which is turned into a combined label. A single picklist maps its one
                        // value to its label.
                        if(field.Multivalue)
                        {
                            return Tortenex.CrmDesktop.Common.Localization.ValueFormatter.MultiPicklistSelectedStringToLabel(value as string, field);
                        }
                        else
                        {
                            return Tortenex.CrmDesktop.Common.Localization.ValueFormatter.ValueToPicklistLabel(value as string, field);
                        }
                }
            }

            // Every other field type, and any null field or value, goes straight to ValueToString
            // with UTC off.
            return ValueToString(value, field, culture, false);
        }
    }
}
