/*
 * Builds a pending-add sync record for one account, with a new unique Id, the current database
 * time as ModifiedDate, and string flags Processed "false" and IsAdd "true".
 */
using System;
using SeltaVo.Localization;

namespace SeltaVo.Sync.AutoSyncMerge
{
    public class AccountDeltaInfo
    {
        public string Id { get; set; }
        public string ModifiedDate { get; set; }
        public string Processed { get; set; }
        public string IsAdd { get; set; }
        public string AccountId { get; set; }
        public string FormattedName { get; set; }
        public string RecordTypeId { get; set; }
        public string AccountIdentifier { get; set; }

        public AccountDeltaInfo(string accountId, string formattedName, string recordTypeId, string accountIdentifier)
        {
            // The Guid keeps each Id unique even when the same account is added again, and the
            // account id follows a double underscore, e.g. accountId "A1" gives "SYNCID" + guid +
            // "__A1".
            Id = $"SYNCID{Guid.NewGuid()}" + "__" + accountId;
            ModifiedDate = LocalizationUtils.getDBNow();
            Processed = "false";
            IsAdd = "true";
            AccountId = accountId;
            FormattedName = formattedName;
            RecordTypeId = recordTypeId;
            AccountIdentifier = accountIdentifier;
        }
    }
}
