/*
 * Formats numeric strings for display or editing by NumberTypes kind and scale, using
 * LocalizationUtils.Culture for separators. It also checks typed decimal input against a field's
 * precision and scale. When parsing fails, or the type matches no branch, formatValue returns the
 * input unchanged.
 */
using System;
using System.Globalization;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Metadata;
using SeltaVo.Settings;

namespace SeltaVo.View.Utility
{
    public class NumberUtils
    {
        private static IMetadataProvider MetadataProvider =>
            CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public static string formatValue(string unformattedValue, NumberTypes type, int scale, bool isEdit)
        {
            // Null stays null and an empty string is returned as is, before any parsing.
            if (unformattedValue == null)
            {
                return null;
            }

            if (unformattedValue.Length == 0)
            {
                return unformattedValue;
            }

            string formattedValue = unformattedValue;

            if (type == NumberTypes.Decimal)
            {
                try
                {
                    decimal val = decimal.Parse(unformattedValue, NumberStyles.Number);
                    // "N" plus the scale gives grouping and a fixed number of decimals: scale 2
                    // turns "1234.5" into 1234.50 with the culture's group and decimal separators.
                    formattedValue = val.ToString("N" + scale, LocalizationUtils.Culture);
                }
                catch (Exception)
                {
                }
            }
            else if (type == NumberTypes.Currency)
            {
                try
                {
                    decimal val = decimal.Parse(unformattedValue, NumberStyles.Currency);
                    // Edit mode shows the bare number; display mode formats with the user's local
                    // currency through formatCurrency, or prefixes "$" when no ISO code is known.
                    if (isEdit)
                    {
                        formattedValue = val.ToString("N" + scale, LocalizationUtils.Culture);
                    }
                    else
                    {
                        GetUserInfoResult result = MetadataProvider.GetUserInfo();
                        if (String.IsNullOrEmpty(result?.LocalCurrencyIsoCode))
                        {
                            // If the CURRENCY_ISO_CODE is null, we can't format the currency using its ISO code
                            formattedValue = "$" + val.ToString("N" + scale, LocalizationUtils.Culture);
                        }
                        else
                        {
                            formattedValue = LocalizationUtils.formatCurrency(result.LocalCurrencyIsoCode, val);
                        }
                    }
                }
                catch (Exception)
                {
                    formattedValue = unformattedValue;
                }
            }
            else if (type == NumberTypes.Percent)
            {
                try
                {
                    decimal val = decimal.Parse(unformattedValue);
                    formattedValue = val.ToString("N" + scale, LocalizationUtils.Culture);
                    // The percent sign is added only for display, so edit mode shows the bare
                    // number.
                    if (formattedValue.Length > 0 && !isEdit)
                    {
                        formattedValue += "%";
                    }
                }
                catch (Exception)
                {
                }
            }
            else if (type == NumberTypes.Integer)
            {
                try
                {
                    decimal val = decimal.Parse(unformattedValue, NumberStyles.Integer);
                    // NumberStyles.Integer accepts no decimal point or group separator, so "1.5"
                    // or "1,234" fall back to the input, while "1234" is shown grouped by the
                    // culture.
                    formattedValue = val.ToString("N0", LocalizationUtils.Culture);
                }
                catch (Exception)
                {
                    formattedValue = unformattedValue;
                }
            }
            else if (type == NumberTypes.Plain)
            {
                try
                {
                    decimal val = decimal.Parse(unformattedValue);
                    // The pattern is "0." followed by scale zeros, so scale 2 gives "0.00" and
                    // "3.14159" becomes 3.14; no culture is passed and no grouping is applied.
                    string pattern = "0.";
                    for (var i = 0; i < scale; i++)
                    {
                        pattern += "0";
                    }

                    formattedValue = val.ToString(pattern);
                }
                catch (Exception)
                {
                    unformattedValue = formattedValue;
                }
            }

            return formattedValue;
        }
        
        /// <summary>
        /// Returns an empty string when the input is accepted or when field or input is missing,
        /// and an error message otherwise; output holds the rounded value, or null when nothing was
        /// parsed.
        /// </summary>
        public static string ToDecimalFieldInput(string input, Field field, CultureInfo culture, out decimal? output)
        {
            output = null;

            if (field == null || string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }

            try
            {
                decimal val = decimal.Parse(input, NumberStyles.Number, culture);
                output = Math.Round(val, field.Scale);
                // The integer digits of the rounded absolute value must fit in Precision minus
                // Scale. With precision 5 and scale 2, "1234.567" rounds to 1234.57, whose 4
                // integer digits exceed 3, so ErrLargeNumber is returned while output keeps
                // 1234.57.
                var integerPartLength = Math.Abs(output.Value).ToString(CultureInfo.InvariantCulture).Split('.')[0]
                    .Length;
                var maxNumericLength = (field.Precision - field.Scale);
                if (integerPartLength > maxNumericLength)
                {
                    return MessageManager.ErrLargeNumber;
                }
            }
            catch (Exception)
            {
                return MessageManager.ErrInvalidFormat;
            }

            return string.Empty;
        }
    }
}
