/*
 * Formats a bound field value for display in an editable related list, choosing the format from
 * the field definition that the converter parameter names. Convert splits the parameter on dots
 * and looks up the definition through the metadata provider using the first two parts. For
 * currency fields it may build a culture whose currency symbol is an ISO code. It then switches on
 * the field type to produce date, number, picklist, boolean, URL, time or plain-string output. Any
 * exception during formatting is logged and the raw value is shown instead.
 */
using System;
using System.Linq;
using Microsoft.UI.Xaml.Data;
using SeltaVo.Model;
using Metadata.SeltaVo.Metadata.VaultObject;
using System.Globalization;
using SeltaVo.Localization;
using Tortenex.CrmDesktop.Common.Localization;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Model.OrderManagement;
using CommonServiceLocator;

namespace SeltaVo.View.Converter
{
    public sealed class ValueToViewOnRelatedListEdit : IValueConverter
    {
        /// <summary>
        /// Resolved from the service locator when each converter instance is constructed, so the
        /// locator must be set up before any instance is created.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// The parameter is "object.field[.currencyIsoCode]". The field definition it names decides
        /// how the value is formatted.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // A null quantity is shown as zero. Null special discount or delivery order-line
            // fields show "-". All other nulls stay null.
            if (value == null)
            {
                string paramStr = parameter as string;
                if (paramStr != null)
                {
                    // This is a prefix match, so a parameter with a currency part, such as
                    // "order_line__v.quantity__v.USD", also takes this branch. The recursive call
                    // passes a non-null long, so it reaches the long branch and cannot come back
                    // here.
                    if (paramStr.StartsWith("order_line__v.quantity__v"))
                    {
                        // The zero is formatted like any other quantity value.
                        return Convert(0L, targetType, parameter, language);
                    }
                    else
                    {
                        var paramStrParts = paramStr.Split('.');
                        // The first part must be exactly the order line object, and the second
                        // part must be one of the names in
                        // MOrderLine.SpecialDiscountDeliveryFields. A one-part parameter fails the
                        // length check and ends with null.
                        if (paramStrParts.Length >= 2 && paramStrParts[0] == "order_line__v" && MOrderLine.SpecialDiscountDeliveryFields.Contains(paramStrParts[1]))
                        {
                            return "-";
                        }
                    }

                    return null;
                }

                return null;
            }

            // A non-string parameter with a non-null value makes this throw
            // NullReferenceException.
            var paramParts = (parameter as string).Split('.');
            // A parameter with no field part, such as "account__v", cannot name a field
            // definition, so the value is shown unformatted.
            if (paramParts.Length < 2)
            {
                return value;
            }

            var fd = _metadataProvider.GetFieldDefn(paramParts[0], paramParts[1]);
            // An object or field that the metadata does not know also gets no formatting.
            if (fd == null)
            {
                return value;
            }
            
            // This culture is used for every type below, unless it is replaced by a currency
            // clone.
            CultureInfo culture = LocalizationUtils.Culture;

            // Currency values show the ISO code as their symbol. Corporate-currency fields ignore
            // the third part and use the corporate code instead.
            if (fd.IsCurrency && paramParts.Length >= 3)
            {
                // use specified currency iso code
                string currencyIsoCode = fd.IsCorporateCurrency ? LocalizationUtils.GetCorporateCurrencyIsoCode() : paramParts[2];
                // A clone is edited so the shared LocalizationUtils.Culture is left unchanged.
                var cultureClone = culture.Clone() as CultureInfo;
                // The check only guards the cast. A cloned CultureInfo is writable, so setting
                // CurrencySymbol on it does not throw.
                if (cultureClone != null)
                {
                    // With a third part of "EUR", an en-US culture and scale 2, the value 12.5 is
                    // shown as "EUR12.50".
                    cultureClone.NumberFormat.CurrencySymbol = currencyIsoCode;
                    culture = cultureClone;
                }
            }

            FieldType type = fd.Type;
            // Every branch of the switch returns, so a failure is the only way to reach the code
            // after the catch. Examples are a bad unboxing cast or a numeric string that cannot be
            // parsed.
            try
            {
                switch (type)
                {
                    case FieldType.Date:
                        // The unboxing cast needs a boxed DateTime. A string value throws here and
                        // is shown raw by the catch.
                        return LocalizationUtils.DateToString((DateTime)value, culture);
                    case FieldType.DateTime:
                        return LocalizationUtils.DatetimeToString((DateTime)value, culture, false);
                    case FieldType.Number:
                        {
                            // The same rules are repeated for int, long, decimal and
                            // invariant-format strings. Keep the four branches in step.
                            var scale = fd.Scale;
                            // IsPercent is tested before IsCurrency in every branch, so a field
                            // flagged as both is shown as a percentage.
                            if (value is int)
                            {
                                int val = (int)value;
                                if (fd.IsPercent)
                                {
                                    // The "p" format multiplies by 100, which uses up two digits
                                    // of the field scale. With scale 4, 0.1234 is shown as "12.34
                                    // %".
                                    scale = Math.Max(0, scale - 2);
                                    return val.ToString("p" + scale.ToString(), culture);
                                }

                                if (fd.IsCurrency)
                                {
                                    // For int.MinValue, Math.Abs throws OverflowException. The
                                    // catch then returns the raw value.
                                    if (val >= 0)
                                    {
                                        return val.ToString("C" + scale.ToString(), culture);
                                    }
                                    // Negative currency is shown in accounting style, for example
                                    // -5 with scale 2 and code USD becomes "(USD5.00)".
                                    var valStr = Math.Abs(val).ToString("C" + scale.ToString(), culture);
                                    return "(" + valStr + ")";
                                }

                                // "n" adds group separators. For example, 1234567 with scale 0
                                // under en-US becomes "1,234,567".
                                return val.ToString("n" + scale.ToString(), culture);
                            }

                            // Only a boxed long matches here, for example the zero from the
                            // null-quantity path. Values of type double, float or short match none
                            // of the four checks and are returned unchanged.
                            if (value is long)
                            {
                                long val = (long)value;

                                if (fd.IsPercent)
                                {
                                    scale = Math.Max(0, scale - 2);
                                    return val.ToString("p" + scale.ToString(), culture);
                                }

                                if (fd.IsCurrency)
                                {
                                    if (val >= 0)
                                    {
                                        return val.ToString("C" + scale.ToString(), culture);
                                    }
                                    // For long.MinValue, Math.Abs throws OverflowException, so the
                                    // unformatted value is returned.
                                    var valStr = Math.Abs(val).ToString("C" + scale.ToString(), culture);
                                    return "(" + valStr + ")";
                                }

                                return val.ToString("n" + scale.ToString(), culture);
                            }

                            if (value is decimal)
                            {
                                decimal val = (decimal)value;

                                if (fd.IsPercent)
                                {
                                    scale = Math.Max(0, scale - 2);
                                    return val.ToString("p" + scale.ToString(), culture);
                                }

                                if (fd.IsCurrency)
                                {
                                    if (val >= 0)
                                    {
                                        return val.ToString("C" + scale.ToString(), culture);
                                    }
                                    var valStr = Math.Abs(val).ToString("C" + scale.ToString(), culture);
                                    return "(" + valStr + ")";
                                }

                                return val.ToString("n" + scale.ToString(), culture);
                            }

                            // Empty strings skip formatting and are returned unchanged below.
                            if (value is string && (string)value != string.Empty)
                            {
                                // The decimal point must be ".", whatever the display culture is.
                                // A string that cannot be parsed throws FormatException, which the
                                // catch handles by showing the string unchanged.
                                decimal val = decimal.Parse(value as string, CultureInfo.InvariantCulture);

                                if (fd.IsPercent)
                                {
                                    scale = Math.Max(0, scale - 2);
                                    return val.ToString("p" + scale.ToString(), culture);
                                }

                                if (fd.IsCurrency)
                                {
                                    if (val >= 0)
                                    {
                                        return val.ToString("C" + scale.ToString(), culture);
                                    }
                                    var valStr = Math.Abs(val).ToString("C" + scale.ToString(), culture);
                                    return "(" + valStr + ")";
                                }

                                return val.ToString("n" + scale.ToString(), culture);
                            }

                            // Reached by empty strings, by non-numeric values and by numeric types
                            // other than int, long and decimal.
                            return value;
                        }
                    case FieldType.Picklist:
                        {
                            // Both picklist paths cast with as, so a value that is not a string
                            // reaches ValueFormatter as null.
                            if (fd.Multivalue)
                            {
                                return ValueFormatter.MultiPicklistSelectedStringToLabel(value as string, fd);
                            }

                            return ValueFormatter.ValueToPicklistLabel(value as string, fd);
                        }
                    case FieldType.Boolean:
                        // Boolean fields are formatted from the raw value, whatever its runtime
                        // type.
                        return ValueFormatter.ValueToBoolean(value);
                    default:
                        {
                            // The URL check comes before the time-only check, so a field flagged
                            // as both is formatted as a URL.
                            if (fd.IsUrl)
                            {
                                return ValueFormatter.ValueToURI(value);
                            }

                            if (fd.IsTimeOnly)
                            {
                                return LocalizationUtils.TimeToString(value, culture);
                            }

                            // Non-string values of the remaining field types come back as null
                            // here.
                            return value as string;
                        }
                }
            }
            catch (Exception e)
            {
                // Only the exception message is logged, at debug level. Execution then falls
                // through to show the raw value.
                Service.Logger.Debug("ValueToViewOnRelatedListEdit", e.Message);
            }

            // Reached only after an exception has been caught inside the switch.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
