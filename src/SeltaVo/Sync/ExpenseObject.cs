/*
 * Groups locally edited expense records into per-header upload units and runs follow-up sync steps
 * across every record in a unit. GetExpenseTransactions reads new and changed rows from the
 * header, line and attribution tables. It gathers header IDs from those rows, from the passed-in
 * deletions and from pending attachment changes. It then loads headers with no edit of their own,
 * so their children can travel with them. Each resulting ExpenseObject holds its header first,
 * then matching lines, attributions and deleted children. The instance methods fan a single call
 * out to each ObjectSync in Transactions, skipping entries of any other type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Database;
using SeltaVo.Service;
using Tortenex.CrmDesktop.Common.Models;

#pragma warning restore CS0108 // Member hides inherited member; missing new keyword

namespace SeltaVo.Sync
{

    /// <summary>
    /// One expense header plus its dependent records, sent as one transaction;
    /// GetExpenseTransactions sets both TransactionId and HeaderId to the header's id.
    /// </summary>
    [DataContract]
    public class ExpenseObject : MobileTransactions
    {
        /// <summary>
        /// Serialized with the transaction; holds the header's Data["id"].
        /// </summary>
        [DataMember]
        public string HeaderId { get; set; }

        /// <summary>
        /// Calls reapply on each ObjectSync without stopping at the first failure, so every record
        /// is attempted; for example, with three syncs where the second fails, all three run and
        /// the method returns false.
        /// </summary>
        public bool Reapply(SQLite.SQLiteConnection conn)
        {
            bool success = true;
            foreach (MobileTransaction trans in Transactions)
            {
                if (trans is ObjectSync sync)
                {
                    if (!sync.reapply(conn, true, null)) success = false;
                }
            }
            return success;
        }

        /// <summary>
        /// Only syncs whose Success is true are passed to clearSubmittedFlags; the rest are left
        /// untouched by this call.
        /// </summary>
        public void ClearSubmittedFlags(SQLite.SQLiteConnection conn)
        {
            foreach (MobileTransaction trans in Transactions)
            {
                if (trans is ObjectSync sync && sync.Success)
                {
                    sync.clearSubmittedFlags(conn);
                }
            }
        }

        /// <summary>
        /// Every record in the unit receives the same timestamp and group id, and bypassCheck is
        /// forwarded unchanged.
        /// </summary>
        public void StampUploadTimeStamp(SQLite.SQLiteConnection conn, string timeStamp, string groupId, bool bypassCheck = false)
        {
            foreach (MobileTransaction trans in Transactions)
            {
                if (trans is ObjectSync sync)
                {
                    sync.StampUploadTimeStamp(conn, timeStamp, groupId, bypassCheck);
                }
            }
        }

        /// <summary>
        /// The union collapses duplicates, so a field reported by several records appears once;
        /// with no ObjectSync entries the set is empty.
        /// </summary>
        public HashSet<string> GetUploadAttachmentFields()
        {
            HashSet<string> fields = new HashSet<string>();
            foreach (MobileTransaction trans in Transactions)
            {
                if (trans is ObjectSync sync)
                {
                    fields.UnionWith(sync.GetUploadAttachmentFields());
                }
            }
            return fields;
        }

        /// <summary>
        /// Relies on GetExpenseTransactions adding the header as the first transaction. Returns
        /// null when the list is empty or when the first entry is not an ObjectSync.
        /// </summary>
        public ObjectSync GetHeader()
        {
            if (Transactions.Count > 0)
                return Transactions[0] as ObjectSync;
            return null;
        }

        /// <summary>
        /// Creates a list of transactions that need to be synced for Expenses.
        /// Each expense header is grouped with its changed lines, attributions and the
        /// deleted child objects from expenseDeletes that belong to it.
        /// </summary>
        public static List<ExpenseObject> GetExpenseTransactions(SQLite.SQLiteConnection conn, List<ObjectSync> expenseDeletes)
        {
            List<ExpenseObject> expenseObjects = new List<ExpenseObject>();

            IMetadataDbService metadataDb = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataDbService>();
            // Without the header table nothing is synced, even if line or attribution tables
            // exist.
            if (!metadataDb.DoesTableExist("expense_header__v", conn))
                return expenseObjects;

            // Load expense header records that have new or changed local edits.
            List<ObjectSync> headers = new List<ObjectSync>();
            // New rows use the new-object field list with isNew true; existing rows flagged as
            // changed use the update field list with isNew false.
            headers.AddRange(ReadExpenseSyncs(conn, "expense_header__v",
                MobileTransactionUtils.getFieldsForNewObject(conn, "expense_header__v"), "IsNew_vod='true'", true));
            headers.AddRange(ReadExpenseSyncs(conn, "expense_header__v",
                MobileTransactionUtils.getFieldsForUpdateObject(conn, "expense_header__v"),
                "IsNew_vod='false' AND IsChanged_vod='true'", false));

            List<ObjectSync> lines = new List<ObjectSync>();
            // The line and attribution tables are optional; a missing table just leaves its list
            // empty.
            if (metadataDb.DoesTableExist("expense_line__v", conn))
            {
                lines.AddRange(ReadExpenseSyncs(conn, "expense_line__v",
                    MobileTransactionUtils.getFieldsForNewObject(conn, "expense_line__v"), "IsNew_vod='true'", true));
                lines.AddRange(ReadExpenseSyncs(conn, "expense_line__v",
                    MobileTransactionUtils.getFieldsForUpdateObject(conn, "expense_line__v"),
                    "IsNew_vod='false' AND IsChanged_vod='true'", false));
            }

            List<ObjectSync> attrs = new List<ObjectSync>();
            if (metadataDb.DoesTableExist("expense_attribution__v", conn))
            {
                attrs.AddRange(ReadExpenseSyncs(conn, "expense_attribution__v",
                    MobileTransactionUtils.getFieldsForNewObject(conn, "expense_attribution__v"), "IsNew_vod='true'", true));
                attrs.AddRange(ReadExpenseSyncs(conn, "expense_attribution__v",
                    MobileTransactionUtils.getFieldsForUpdateObject(conn, "expense_attribution__v"),
                    "IsNew_vod='false' AND IsChanged_vod='true'", false));
            }

            // Collect the set of header IDs that have local changes.
            HashSet<string> headerIds = new HashSet<string>(headers.Select(h => h.Data["id"]));

            // Also track headers that must be (re-)uploaded because their children changed.
            foreach (ObjectSync line in lines)
            {
                // Children name their header through the expense_header__v field; a child without
                // it adds no header id and is not attached to any unit later.
                if (line.Data.TryGetValue("expense_header__v", out string lineHeaderId))
                    headerIds.Add(lineHeaderId);
            }
            foreach (ObjectSync attr in attrs)
            {
                if (attr.Data.TryGetValue("expense_header__v", out string attrHeaderId))
                    headerIds.Add(attrHeaderId);
            }

            // Also track deleted headers.
            // For child deletions, find the parent header ID from the ParentId field.
            foreach (ObjectSync del in expenseDeletes)
            {
                // A deleted header contributes its own id, a deleted child contributes its
                // ParentId, and an empty ParentId is ignored.
                if (del.SObjectType == "expense_header__v")
                    headerIds.Add(del.Data["id"]);
                else if (del.Data.TryGetValue("ParentId", out string parentHeaderId) && !string.IsNullOrEmpty(parentHeaderId))
                    headerIds.Add(parentHeaderId);
            }

            // Load all existing header IDs to match attachment changes against.
            HashSet<string> allExistingHeaderIds = LoadAllExpenseHeaderIds(conn);

            // Also track headers with pending attachment changes (new, modified or deleted),
            // detected by querying attachment__sys and DeletedObjects directly.
            foreach (string pendingId in GetPendingAttachmentHeaderIds(conn, allExistingHeaderIds))
                headerIds.Add(pendingId);

            // Nothing changed, was deleted or has pending attachments, so no units are produced.
            if (headerIds.Count == 0)
                return expenseObjects;

            // Headers that were read because of their own edits; used below so a header both
            // edited and deleted is included only once, through its edited row.
            HashSet<string> changedHeaderIds = new HashSet<string>(headers.Select(h => h.Data["id"]));

            // Merge header lists: changed headers, deleted headers, and unchanged headers
            // that are needed for child sync.
            List<ObjectSync> allHeaders = new List<ObjectSync>(headers);

            List<ObjectSync> deletedHeaders = expenseDeletes.Where(d =>
                d.SObjectType == "expense_header__v" && !changedHeaderIds.Contains(d.Data["id"])).ToList();
            HashSet<string> deletedHeaderIds = new HashSet<string>(deletedHeaders.Select(d => d.Data["id"]));
            allHeaders.AddRange(deletedHeaders);

            // Ids pulled in only by child edits, child deletions or attachment changes; for
            // example, a changed line under header H2 with no edit of its own puts H2 here, and H2
            // is then read by id with the update field list.
            List<string> unchangedHeaderIds = headerIds
                .Where(id => !changedHeaderIds.Contains(id) && !deletedHeaderIds.Contains(id))
                .ToList();

            if (unchangedHeaderIds.Any())
            {
                // Ids with no matching row produce no header, and their children are therefore not
                // emitted.
                allHeaders.AddRange(ReadExpenseHeadersById(conn, unchangedHeaderIds));
            }

            // For each header, collect it together with its child lines and attributions.
            foreach (ObjectSync header in allHeaders)
            {
                string headerId = header.Data["id"];
                ExpenseObject expenseObject = new ExpenseObject
                {
                    TransactionId = headerId,
                    HeaderId = headerId
                };
                // The header's transaction id equals the unit's id, while each child below uses
                // its own id.
                header.TransactionId = headerId;
                expenseObject.Transactions.Add(header);

                // Children are matched by exact string comparison against the header's id.
                foreach (ObjectSync line in lines.Where(l => l.Data.TryGetValue("expense_header__v", out string lhid) && lhid == headerId))
                {
                    line.TransactionId = line.Data["id"];
                    expenseObject.Transactions.Add(line);
                }

                foreach (ObjectSync attr in attrs.Where(a => a.Data.TryGetValue("expense_header__v", out string ahid) && ahid == headerId))
                {
                    attr.TransactionId = attr.Data["id"];
                    expenseObject.Transactions.Add(attr);
                }

                // Include any deleted children of this header.
                foreach (ObjectSync del in expenseDeletes.Where(d =>
                    d.Data.TryGetValue("ParentId", out string dp) && dp == headerId))
                {
                    del.TransactionId = del.Data["id"];
                    expenseObject.Transactions.Add(del);
                }

                expenseObjects.Add(expenseObject);
            }

            return expenseObjects;
        }

        /// <summary>
        /// Builds a SELECT over id, the two flag columns and the escaped dynamic fields; the
        /// HashSet keeps a field that is already present from being selected twice. The where
        /// clause is inserted as text, which is why ReadExpenseHeadersById quotes its ids itself.
        /// </summary>
        private static List<ObjectSync> ReadExpenseSyncs(SQLite.SQLiteConnection conn, string sObjectType,
            IEnumerable<string> dynamicFields, string whereClause, bool isNew)
        {
            List<ObjectSync> syncs = new List<ObjectSync>();

            HashSet<string> setOfFieldNames = new HashSet<string> { "id", "IsNew_vod", "IsChanged_vod" };
            foreach (var field in dynamicFields)
            {
                setOfFieldNames.Add(DBUtils.Esc(field));
            }

            SQLite.SQLiteCommand command = conn.CreateCommand();
            command.CommandText = $"SELECT {StringUtils.ToCommaSeperatedNoQuote(setOfFieldNames)} FROM {sObjectType} WHERE {whereClause}";

            try
            {
                // A failure is logged and the rows read before it are still returned.
                using (SQLite.SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ObjectSync sync = new ObjectSync
                        {
                            SObjectType = sObjectType
                        };
                        Dictionary<string, string> data = MobileTransactionUtils.readData(reader, isNew, sObjectType);
                        // setEntityReference takes the dictionary by ref, so sync.Data is assigned
                        // only after it has run.
                        MobileTransactionUtils.setEntityReference(conn, ref data, sObjectType);
                        sync.Data = data;
                        syncs.Add(sync);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteException("GetExpenseTransactions", ex);
            }

            return syncs;
        }

        private static List<ObjectSync> ReadExpenseHeadersById(SQLite.SQLiteConnection conn, List<string> headerIds)
        {
            // Each id is wrapped in single quotes with embedded quotes doubled and null treated as
            // empty; for example, ids a and b'c give 'a','b''c'.
            string idList = string.Join(",", headerIds.Select(id => "'" + (id ?? string.Empty).Replace("'", "''") + "'"));
            return ReadExpenseSyncs(conn, "expense_header__v",
                MobileTransactionUtils.getFieldsForUpdateObject(conn, "expense_header__v"),
                $"id IN ({idList})", false);
        }

        /// <summary>
        /// Returns every header id in the table; on error it returns what was read so far, and an
        /// empty set makes the attachment check return nothing.
        /// </summary>
        private static HashSet<string> LoadAllExpenseHeaderIds(SQLite.SQLiteConnection conn)
        {
            HashSet<string> ids = new HashSet<string>();
            SQLite.SQLiteCommand command = conn.CreateCommand();
            command.CommandText = "SELECT id FROM expense_header__v";
            try
            {
                using (SQLite.SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ids.Add(reader.VGetString(0));
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteException("GetExpenseTransactions", ex);
            }
            return ids;
        }

        /// <summary>
        /// Returns expense_header IDs that have pending attachment changes: new or modified
        /// attachments in attachment__sys, and attachments pending deletion in DeletedObjects.
        /// </summary>
        private static List<string> GetPendingAttachmentHeaderIds(SQLite.SQLiteConnection conn, HashSet<string> expenseHeaderIds)
        {
            List<string> result = new List<string>();
            // With no headers, no attachment can belong to one, so both queries are skipped.
            if (expenseHeaderIds.Count == 0) return result;

            SQLite.SQLiteCommand command = conn.CreateCommand();
            // Reads new or changed attachments of any object and keeps only those whose record id
            // is an expense header. The same id can be added once per attachment; the caller
            // collapses repeats through its HashSet.
            command.CommandText = "SELECT object_record_id__sys FROM attachment__sys WHERE IsNew_vod='true' OR IsChanged_vod='true'";
            try
            {
                using (SQLite.SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string headerId = reader.VGetString(0);
                        if (expenseHeaderIds.Contains(headerId))
                            result.Add(headerId);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteException("GetExpenseTransactions", ex);
            }

            // Also handle attachments that are pending deletion.
            command = conn.CreateCommand();
            // Deleted attachments are found through their ParentId in DeletedObjects, since the
            // attachment row itself may no longer exist.
            command.CommandText = "SELECT ParentId FROM DeletedObjects WHERE ObjectType='attachment__sys'";
            try
            {
                using (SQLite.SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string parentId = reader.VGetString(0);
                        if (expenseHeaderIds.Contains(parentId))
                            result.Add(parentId);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteException("GetExpenseTransactions", ex);
            }

            return result;
        }
    }
}
