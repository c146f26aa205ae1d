/*
 * Holds an expiration behavior, an optional date and a label format string, and turns them into
 * display text. The date is written with the long date format without weekday in the localization
 * culture and placed into the format's {0} slot, depending on the behavior.
 */
using System;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Localization;

namespace SeltaVo.ViewModel.DocumentedInterest
{
    /// <summary>
    /// Represents from VMDocumentedInterest instead of DocumentedInterest, because we need to retrieve localized strings for date lables
    /// </summary>
    public class VMDIExpirationDate
    {
        private readonly string _dateLabelFormat;
        public readonly DateTime? Time;
        public readonly ExpirationDateBehavior ExpirationDateBehavior;

        public string DateLabel
        {
            get
            {
                switch (ExpirationDateBehavior)
                {
                    case ExpirationDateBehavior.Optional:
                        // Without a date, the format string is returned as it is, with no
                        // formatting applied.
                        return Time.HasValue ? string.Format(_dateLabelFormat, Time?.ToString(LocalizationUtils.LONGDATEFORMATWITHOUTDAYOFTHEWEEK, LocalizationUtils.Culture)) : _dateLabelFormat;
                    case ExpirationDateBehavior.Required:
                        // A missing date fills {0} with an empty string, so the rest of the label
                        // text still appears.
                        return string.Format(_dateLabelFormat, Time?.ToString(LocalizationUtils.LONGDATEFORMATWITHOUTDAYOFTHEWEEK, LocalizationUtils.Culture) ?? string.Empty);
                    case ExpirationDateBehavior.NoExpiration:
                        return _dateLabelFormat;
                    default:
                        return string.Empty;
                }
            }
        }

        public VMDIExpirationDate(ExpirationDateBehavior expirationDateBehavior, DateTime? expirationDate, string dateLabelFormat)
        {
            Time = expirationDate;
            ExpirationDateBehavior = expirationDateBehavior;
            _dateLabelFormat = dateLabelFormat;
        }

        public override string ToString()
        {
            // Lets lists or bindings that call ToString show the label.
            return DateLabel;
        }
    }
}
