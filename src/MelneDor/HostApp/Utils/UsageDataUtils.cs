/*
 * Reads and writes a presentation's last-opened time in the presentation data store, keyed by
 * presentation id and mobile presentation id; each method fetches the row only after checking that
 * it exists.
 */
using System;
using MelneDor.Common.Applications.Models;

namespace MelneDor.HostApp.Utils
{
    public class UsageDataUtils : IUsageDataUtils
    {
        private readonly IPresentationDataUtils _presentationDataUtils;

        public UsageDataUtils (IPresentationDataUtils presentationDataUtils)
        {
            _presentationDataUtils = presentationDataUtils;
        }

        /// <summary>
        /// Returns null for an empty presId, a missing data utility, a missing row, or a LastOpened
        /// text that DateTime.TryParse, using the current culture, rejects.
        /// </summary>
        public DateTime? GetPresLastOpenedDateTime (string presId, string mobilePresId)
        {
            if (string.IsNullOrEmpty(presId) || _presentationDataUtils == null)
                return null;

            PresentationData presentationData = null;

            if (_presentationDataUtils.IsPresDataRowExists(presId, mobilePresId))
            {
                presentationData =_presentationDataUtils.GetPresData(presId, mobilePresId);
            }

            if (presentationData != null && DateTime.TryParse(presentationData.LastOpened, out DateTime lastOpenedDateTime))
            {
                return lastOpenedDateTime;
            }

            return null;
        }

        public bool UpdatePresLastOpenedDateTime(string presId, string mobilePresId, DateTime? dateTime)
        {
            if (string.IsNullOrEmpty(presId) || _presentationDataUtils == null || !dateTime.HasValue)
                return false;

            PresentationData presentationData = null;

            if (_presentationDataUtils.IsPresDataRowExists(presId, mobilePresId))
            {
                presentationData = _presentationDataUtils.GetPresData(presId, mobilePresId);
            }

            // If no row exists, a new record carrying only presId is built and passed to the
            // upsert.
            if(presentationData == null)
            {
                presentationData = new PresentationData()
                {
                    id = presId,
                };
            }

            // The time is stored as a database-format string, which GetPresLastOpenedDateTime
            // later parses back.
            presentationData.LastOpened = Tortenex.CrmDesktop.Common.Localization.LocalizationHelper.ConvertSourceDatetimeToDBString(dateTime);

            return _presentationDataUtils.UpsertPresData(presentationData);
        }
    }
}
