/*
 * Exercises the purge and merge rules of the sync transaction types directly, with no container or
 * database. PurgeData compares a pending transaction with an earlier one and records the fields
 * whose values did not change. MergeNew decides whether the earlier IsNew_vod flag is carried
 * over. Field data is built with Fields from alternating name/value arguments.
 */
using SeltaVo.Sync;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoSync
{
    /// <summary>
    /// The rules by which a pending transaction is merged with a newer save of the same record
    /// before the upload: unchanged fields are purged (never identity keys or mandatory fields), a
    /// saved-offline record is found again by its mobile id, and the "new" flag is never lost.
    /// </summary>
    public class TransactionMergeRulesTests
    {
        /// <summary>
        /// Reads the arguments two at a time as name then value; a repeated name keeps its last
        /// value.
        /// </summary>
        private static Dictionary<string, string> Fields(params string[] pairs)
        {
            var d = new Dictionary<string, string>();
            for (int i = 0; i < pairs.Length; i += 2) d[pairs[i]] = pairs[i + 1];
            return d;
        }

        [Fact]
        public void ObjectSync_PurgeData_DropsOnlyUnchangedOrdinaryFields()
        {
            // PurgedFields starts as null, so PurgeData itself has to create the list.
            var pending = new ObjectSync { SObjectType = "call2__v", PurgedFields = null,
                Data = Fields("id", "C1", "IsNew_vod", "true", "account__v", "A1", "detail__v", "", "status__v", "saved__v", "notes__v", "") };
            // detail__v is empty here and null there, yet counts as unchanged. notes__v and
            // status__v differ, and other__v exists only in the earlier transaction.
            var existing = new ObjectSync { SObjectType = "call2__v",
                Data = Fields("id", "C1", "IsNew_vod", "true", "account__v", "A1", "detail__v", null, "status__v", "submitted__v", "notes__v", "x", "other__v", "o") };

            pending.PurgeData(existing);

            // account__v is mandatory for calls; id and IsNew_vod are identity/state keys.
            Assert.Equal(new[] { "detail__v" }, pending.PurgedFields);
        }

        [Fact]
        public void MobileTransactions_PurgeData_MatchesBySavedMobileId_AndMergeNewOnlyById()
        {
            // The pending records already carry server ids, and their saved-offline mobile ids sit
            // in mobile_id__v.
            var parent = new MTransaction("order__v") { Data = Fields("id", "SRV-1", "mobile_id__v", "MOB-1", "note__v", "same") };
            var line = new MTransaction("order_line__v") { Data = Fields("id", "SRV-2", "mobile_id__v", "MOB-2", "qty__v", "3") };
            var pending = new MobileTransactions { ParentTransaction = parent };
            pending.Transactions.AddRange(new[] { parent, line });

            // The earlier save knew the records only by their mobile ids, so PurgeData must match
            // MOB-1 to SRV-1 and MOB-2 to SRV-2.
            var oldParent = new MTransaction("order__v") { Data = Fields("id", "MOB-1", "note__v", "same", "IsNew_vod", "true") };
            var oldLine = new MTransaction("order_line__v") { Data = Fields("id", "MOB-2", "qty__v", "3", "IsNew_vod", "true") };
            var earlier = new MobileTransactions { ParentTransaction = oldParent };
            earlier.Transactions.AddRange(new[] { oldParent, oldLine });

            pending.PurgeData(earlier);
            Assert.Contains("note__v", parent.PurgedFields);
            Assert.Contains("qty__v", line.PurgedFields);

            // MergeNew does not follow mobile ids: the new flag is not taken over.
            pending.MergeNew(earlier);
            // The earlier group's IsNew_vod "true" was keyed by a mobile id, so nothing was
            // copied.
            Assert.False(parent.Data.ContainsKey("IsNew_vod"));

            // A group with the same server id does match, so its IsNew_vod "true" is copied onto
            // the parent.
            var sameIds = new MobileTransactions { ParentTransaction = new MTransaction("order__v") { Data = Fields("id", "SRV-1", "IsNew_vod", "true") } };
            sameIds.Transactions.Add(sameIds.ParentTransaction);
            pending.MergeNew(sameIds);
            Assert.Equal("true", parent.Data["IsNew_vod"]);
        }

        [Fact]
        public void ObjectSync_MergeNew_KeepsTheNewFlag_OnlyForTheSameRecord()
        {
            var pending = new ObjectSync { Data = Fields("id", "R1", "IsNew_vod", "false") };
            // R2 is another record, so its "true" is ignored.
            pending.MergeNew(new ObjectSync { Data = Fields("id", "R2", "IsNew_vod", "true") });
            Assert.Equal("false", pending.Data["IsNew_vod"]);
            pending.MergeNew(new ObjectSync { Data = Fields("id", "R1", "IsNew_vod", "true") });
            // Once R1 is new, a later "false" for the same record does not clear the flag.
            pending.MergeNew(new ObjectSync { Data = Fields("id", "R1", "IsNew_vod", "false") });
            Assert.Equal("true", pending.Data["IsNew_vod"]);
        }

        [Fact]
        public void CallReport_PurgeData_KeepsThePurgedFieldsOfEverySample()
        {
            // The history is keyed by the mobile id CALL-MOB; call_date__v differs, so only
            // notes__v is purged from the call.
            var call = new CallReport { Data = Fields("id", "CALL-SRV", "mobile_id__v", "CALL-MOB", "call_date__v", "2026-12-01", "notes__v", "same") };
            // Samples are matched by their own id across the two reports.
            call.SampleData.Add(Fields("id", "S1", "comment__v", "a", "quantity__v", "1"));
            call.SampleData.Add(Fields("id", "S2", "comment__v", "b"));
            var history = new CallReport { Data = Fields("id", "CALL-MOB", "call_date__v", "2026-11-30", "notes__v", "same") };
            history.SampleData.Add(Fields("id", "S1", "comment__v", "a", "quantity__v", "1"));
            history.SampleData.Add(Fields("id", "S2", "comment__v", "changed"));

            call.PurgeData(history);

            Assert.Equal(new[] { "notes__v" }, call.PurgedFields);
            // quantity__v is mandatory for samples; S2 changed: nothing of it is purged.
            Assert.Equal(new[] { "comment__v" }, call.PurgedChildren["call2_sample__v"]["S1"]);
            // S2 still gets an entry, an empty one, rather than being left out of PurgedChildren.
            Assert.Empty(call.PurgedChildren["call2_sample__v"]["S2"]);
        }
    }
}
