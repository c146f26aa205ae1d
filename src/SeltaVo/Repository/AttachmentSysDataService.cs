/*
 * Maps attachment records onto the local attachment__sys table: it builds their row values, limits
 * queries to columns the table has, and deletes rows together with their log and error entries.
 * ToBufferValues and BuildQuery translate between MAttachment field names and table columns
 * through static mappings. The delete override takes the parent object from the record, or from
 * GetAttachmentAssociatedParentInfo when the record lacks it, so a DeletedObjects row can be
 * written before the rows are removed. The static lookups build the same id / attachment_id__sys /
 * mobile_id__v match and leave out mobile_id__v when the table lacks that column.
 */
using CommonServiceLocator;
using Metadata;
using Metadata.SeltaVo.Metadata.VaultObject;
using System;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Sync;

namespace SeltaVo.Repository
{
    public class AttachmentSysDataService : DataService
    {
        /// <summary>
        /// Mapping fields
        /// </summary>
        static readonly Dictionary<string, string> mappingFields = new()
        {
            { nameof(MAttachment.file_name__sys), "name__v" },
            { nameof(MAttachment.attachment_id__sys), "id" },
            { nameof(MAttachment.object_record_id__sys), "ParentId" },
            { nameof(MAttachment.object_name__sys), "ParentObject" },
        };

        /// <summary>
        /// BuildQuery appends these to the attachment__sys metadata fields, so a select list naming
        /// Body, mobile_id__v or UploadTimeStamp keeps them even when GetObjectFields does not
        /// return them.
        /// </summary>
        static readonly List<Field> attachmentSfdcDbFields = new()
        {
            new Field { Type = FieldType.String, Name = "Body" },
            new Field { Type = FieldType.String, Name = "mobile_id__v" },
            new Field { Type = FieldType.String, Name = "UploadTimeStamp" }
        };

        /// <summary>
        /// Each single quote is doubled so the value stays inside a '...' SQL literal, and null
        /// stays null. Example: it's becomes it''s.
        /// </summary>
        private static string EscapeSqlValue(string value) => value?.Replace("'", "''");

        /// <summary>
        /// Starts from the base buffer values and overwrites them with every described field,
        /// formatted in invariant culture. Anything that is not an MAttachment, or that has no
        /// described fields, gives an empty dictionary instead of the base values.
        /// </summary>
        public override Dictionary<string, string> ToBufferValues(SObject sobject, bool update, bool createShadowAccount = false)
        {
            if (sobject is not MAttachment attachment)
            {
                return new Dictionary<string, string>();
            }

            var metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
            var fields = metadataProvider?.GetDescribeObjectResult(sobject.SObjName)?.Fields;

            if (fields == null || fields.Length == 0)
            {
                return new Dictionary<string, string>();
            }

            var tableFields = base.ToBufferValues(sobject, update, createShadowAccount);

            foreach (var field in fields)
            {
                // Invariant culture keeps stored numbers and dates in one format whatever the
                // user's locale.
                var value = ValueFormatterAPI.ValueToString(sobject.GetValue(field.Name), field, System.Globalization.CultureInfo.InvariantCulture);
                tableFields[field.Name] = value;

                // some fields do not exist in the describe results so we should do the mappings by hand here                
                if (mappingFields.TryGetValue(field.Name, out string key))
                {
                    // The mapped column gets the same formatted value. For example, the
                    // file_name__sys value also fills name__v.
                    tableFields[key] = value;
                }
            }

            // Both id columns are then forced to the record id, overriding whatever the field loop
            // wrote to them.
            tableFields["attachment_id__sys"] = sobject.id;
            tableFields["id"] = sobject.id;

            var userId = metadataProvider?.GetUserInfo()?.userId ?? string.Empty;
            // A single timestamp is taken so the modified and created columns written below match
            // exactly.
            var timestamp = LocalizationUtils.convertSourceDatetimeToDBString(DateTime.Now);

            tableFields["Body"] = (sobject as MAttachment)?.Body ?? string.Empty;

            tableFields["modified_by__sys"] = userId;
            tableFields["modified_date__sys"] = timestamp;
            tableFields[nameof(MAttachment.modified_by__v)] = userId;
            tableFields[nameof(MAttachment.modified_date__v)] = timestamp;
            // An id longer than 20 characters is kept as the mobile id; otherwise the record's
            // mobile_id__v is used. On insert, the block below replaces this with the id in every
            // case.
            tableFields[nameof(MAttachment.mobile_id__v)] = sobject.id.Length > 20 ? sobject.id : sobject.mobile_id__v;

            // The creation audit columns are written only when update is false.
            if (!update)
            {
                tableFields["created_by__sys"] = userId;
                tableFields["created_date__sys"] = timestamp;
                tableFields[nameof(MAttachment.created_by__v)] = userId;
                tableFields[nameof(MAttachment.created_date__v)] = timestamp;
                tableFields[nameof(MAttachment.mobile_id__v)] = sobject.id;
            }

            return tableFields;
        }

        /// <summary>
        /// Each requested field name is first renamed through MAttachment.MappingSfdcNameToSysName.
        /// It is then kept only if it exactly matches an attachment__sys metadata field or one of
        /// the extra columns. Unmatched names are dropped without notice, and the matching Field
        /// objects become RetrievableFields.
        /// </summary>
        protected override void BuildQuery()
        {
            var newFields = new HashSet<string>();
            foreach (string fld in SelectFields)
            {
                string fieldname = fld;
                if (MAttachment.MappingSfdcNameToSysName.TryGetValue(fieldname, out string v))
                {
                    fieldname = v;
                }
                newFields.Add(fieldname);
            }
            // ToList copies the metadata fields, so the extra columns can be appended to that
            // list.
            var sysAttachmentFields = ServiceLocator.Current.GetInstance<IMetadataProvider>().GetObjectFields("attachment__sys").ToList();
            sysAttachmentFields.AddRange(attachmentSfdcDbFields);

            RetrievableFields = new List<Field>();
            foreach (string fld in newFields)
            {
                var retrievable = sysAttachmentFields.FirstOrDefault(x => x.Name == fld);
                if (retrievable != null)
                {
                    RetrievableFields.Add(retrievable);
                }
            }

            // SelectFields is rebuilt from RetrievableFields, so the query names only matched
            // columns. If nothing matched, the select list is empty.
            SelectFields = new HashSet<string>(RetrievableFields.Select(x => x.Name));

            var fields = string.Join(",", SelectFields);
            var q = "select " + fields + " from attachment__sys";
            if (!string.IsNullOrEmpty(WhereClause))
                q += " where " + WhereClause;
            Query = q;
        }

        /// <summary>
        /// Records that are not attachments go straight to the base decision, as do attachments
        /// whose parent is anything other than call2__v.
        /// </summary>
        protected override bool CanSObjUpdateSyncTable(SObject sobject, bool updateMode)
        {
            // Don't process call2_vod attachments during sync
            var attchment = sobject as MAttachment;
            if (attchment is not null)
            {
                if (attchment.ParentObject == "call2__v")
                    return false;
            }

            return base.CanSObjUpdateSyncTable(sobject, updateMode);
        }

        /// <summary>
        /// After the base update, the two parent link fields are recorded through RepoSync, with
        /// the same value passed as both old and new. This is skipped when an ObjectSync error
        /// already exists for the id or when CanSObjUpdateSyncTable refuses. The base result is
        /// returned unchanged.
        /// </summary>
        protected override int update(SObject sobject, SQLite.SQLiteConnection conn)
        {
            var ret = base.update(sobject, conn);


            if (!MobileTransactionUtils.checkForExistingErrorObject(conn, sobject.id, TransactionType.ObjectSync))
            {
                if (sobject is MAttachment att)
                {
                    if (CanSObjUpdateSyncTable(sobject, true))
                    {
                        RepoSync.saveOriginalValue(sobject.id, "object_record_id__sys", sobject.SObjName, att.object_record_id__sys, att.object_record_id__sys, conn);
                        RepoSync.saveOriginalValue(sobject.id, "object_name__sys", sobject.SObjName, att.object_name__sys, att.object_name__sys, conn);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns true without deleting when there is no connection or the record is not an
        /// MAttachment. Returns false when no usable id exists. attachment_id__sys is preferred
        /// over id as the key for every statement below.
        /// </summary>
        protected override bool delete(SQLite.SQLiteConnection conn, SObject sobject, ISet<string> allIds = null)
        {
            if (conn is null || sobject is not MAttachment att)
                return true;

            if (att.id.IsNothing() && att.attachment_id__sys.IsNothing())
                return false;

            string attachmentId = att.attachment_id__sys.IsSomething() ? att.attachment_id__sys : att.id;

            if (attachmentId.IsNothing())
                return false;

            string parentObjectName = att.object_name__sys;
            string parentObjectMobileId = att.object_record_id__sys;

            // A parent id longer than 20 characters is treated as a mobile id, so the lookup is
            // used to swap it for the parent row's id.
            if (parentObjectName.IsNothing() || parentObjectMobileId.IsNothing() || parentObjectMobileId.Length > 20)
            {
                // We didn't get the parent info available from the attachment record,
                // look in the remote_to_local_object_map to get it
                (parentObjectName, parentObjectMobileId) = GetAttachmentAssociatedParentInfo(conn, attachmentId);
            }

            string escapedId = EscapeSqlValue(attachmentId);
            var command = conn.CreateCommand();

            // Local time with milliseconds and offset (K) becomes the DeletedObjects timestamp.
            string utcStr = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.fffK");
            try
            {
                // if record is in ErrorList_vod, do not add to pull the record down
                bool addToTrackingTable = true;
                bool hasErrorTransaction = MobileTransactionUtils.checkForExistingErrorObject(conn, attachmentId, TransactionType.ObjectSync);
                if (hasErrorTransaction)
                {
                    addToTrackingTable = false;
                }

                //if record in delete tracking table, also do not add to delete tracking
                if (MobileTransactionUtils.IsObjectInDeleteTrackting(conn, attachmentId))
                {
                    addToTrackingTable = false;
                }

                // A tracking row is written only when neither check blocked it and both parent
                // values are known; its mobile_id__v is left empty. REPLACE overwrites an existing
                // row with the same key instead of failing.
                if (addToTrackingTable && parentObjectMobileId.IsSomething() && parentObjectName.IsSomething())
                {
                    var mobileId = string.Empty;
                    command.CommandText = $"REPLACE into DeletedObjects (id, ObjectType, mobile_id__v, ObjectName, TimeStamp, ParentId) values ('{escapedId}','{EscapeSqlValue(sobject.SObjName)}','{mobileId}','{StringUtils.Escape(parentObjectName)}','{utcStr}','{EscapeSqlValue(parentObjectMobileId)}')";
                    command.ExecuteNonQuery();
                }

                // Matching mobile_id__v as well lets a delete by mobile id remove the row. The
                // clause depends on the table schema because the column may not exist.
                if (conn.DoesTableColumnExist("attachment__sys", "mobile_id__v"))
                {
                    command.CommandText = $"DELETE from {sobject.SObjName} where id = '{escapedId}' OR attachment_id__sys = '{escapedId}' OR mobile_id__v = '{escapedId}'";
                }
                else
                {
                    command.CommandText = $"DELETE from {sobject.SObjName} where id = '{escapedId}' OR attachment_id__sys = '{escapedId}'";
                }

                command.ExecuteNonQuery();
                // The allIds argument is replaced with just this attachment id, so the log cleanup
                // below affects only this record.
                allIds = new HashSet<string>() { attachmentId };
                var ids = StringUtils.ToCommaSeperated(allIds);

                command.CommandText = $"DELETE from UpdateLog_vod where id in {ids}";
                command.ExecuteNonQuery();
                command.CommandText = $"DELETE from AddLog_vod where id in {ids}";
                command.ExecuteNonQuery();
                command.CommandText = $"DELETE from ErrorList_vod where id in {ids}";
                command.ExecuteNonQuery();
                command.CommandText = $"DELETE from ErrorTransactions_vod where SObjectId in {ids}";
                command.ExecuteNonQuery();

                // Delete the None-Visible in Network error transaction and error list.
                if (hasErrorTransaction)
                {
                    MobileTransactionUtils.deleteErrorTransactionAndList(conn, attachmentId, attachmentId);
                }
            }
            catch (SQLite.SQLiteException exc)
            {
                // Only SQLite errors are caught here. They are logged as critical and reported as
                // false.
                Logger.Critical("Delete", exc.Message + " " + sobject.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// For a mobile id, returns the attachment_id__sys of a matching row when that value is
        /// present. In every other case, including any exception, the input id comes back
        /// unchanged.
        /// </summary>
        public static string GetVaultAttachmentId(SQLite.SQLiteConnection conn, string attachmentId)
        {
            try
            {
                string escapedId = EscapeSqlValue(attachmentId);
                string whereClause;
                if (conn.DoesTableColumnExist("attachment__sys", "mobile_id__v"))
                {
                    whereClause = $"WHERE id = '{escapedId}' OR attachment_id__sys = '{escapedId}' OR mobile_id__v = '{escapedId}'";
                }
                else
                {
                    whereClause = $"WHERE id = '{escapedId}' OR attachment_id__sys = '{escapedId}'";
                }

                if (SObject.IsMobileID(attachmentId))
                {
                    var command = conn.CreateCommand($"Select attachment_id__sys FROM attachment__sys {whereClause}");
                    string vaultRemoteAttachmentId = command.ExecuteScalar<string>();
                    if (vaultRemoteAttachmentId.IsSomething())
                    {
                        return vaultRemoteAttachmentId;
                    }
                }
            }
            catch { }

            return attachmentId;
        }

        /// <summary>
        ///     Gets the name of parent object and parent object 
        ///     mobile id from attachment table
        /// </summary>
        /// <param name="conn">Database connection</param>
        /// <param name="attachmentId">Attachment id</param>
        /// <returns>Parent object details</returns>
        public static (string parentObjectName, string parentObjectMobileId) GetAttachmentAssociatedParentInfo(SQLite.SQLiteConnection conn, string attachmentId)
        {
            // A null connection or a missing id gives two empty strings, and so does any exception
            // below.
            if (attachmentId.IsNothing() || conn is null)
            {
                return (string.Empty, string.Empty);
            }

            string parentObjName = string.Empty;
            string parentObjectMobileId = string.Empty;
            try
            {
                string escapedId = EscapeSqlValue(attachmentId);
                string whereClause;
                if (conn.DoesTableColumnExist("attachment__sys", "mobile_id__v"))
                {
                    whereClause = $"WHERE id = '{escapedId}' OR attachment_id__sys = '{escapedId}' OR mobile_id__v = '{escapedId}'";
                }
                else
                {
                    whereClause = $"WHERE id = '{escapedId}' OR attachment_id__sys = '{escapedId}'";
                }

                if (SObject.IsMobileID(attachmentId))
                {
                    var command = conn.CreateCommand($"Select attachment_id__sys FROM attachment__sys {whereClause}");
                    string vaultRemoteAttachmentId = command.ExecuteScalar<string>();
                    if (vaultRemoteAttachmentId.IsSomething())
                    {
                        attachmentId = vaultRemoteAttachmentId;
                    }
                }

                var statement = conn.CreateCommand();
                statement.CommandText = $"SELECT object_name__sys, object_record_id__sys FROM attachment__sys {whereClause}";

                // Only the first matching row is read. If there is no row, both values stay empty.
                using (SQLite.SQLiteDataReader r = statement.ExecuteReader())
                {
                    int objNameIndex = r.GetOrdinal("object_name__sys");
                    int objMobileIdIndex = r.GetOrdinal("object_record_id__sys");

                    if (r.Read())
                    {
                        parentObjName = r.ValString(objNameIndex) ?? string.Empty;
                        parentObjectMobileId = r.ValString(objMobileIdIndex) ?? string.Empty;
                    }
                }

                // A parent id longer than 20 characters is looked up by the parent table's
                // mobile_id__v and replaced with that row's id, or with an empty string when no
                // row matches.
                if (parentObjectMobileId.Length > 20 && parentObjName.IsSomething())
                {
                    statement.CommandText = $"SELECT id FROM {parentObjName} WHERE mobile_id__v = '{EscapeSqlValue(parentObjectMobileId)}'";
                    parentObjectMobileId = statement.ExecuteScalar<string>() ?? string.Empty;
                }
            }
            catch (Exception)
            {
                parentObjName = string.Empty;
                parentObjectMobileId = string.Empty;
            }

            return (parentObjName, parentObjectMobileId);
        }

        /// <summary>
        /// This is an exact, case-sensitive comparison with the table name.
        /// </summary>
        public static bool IsAttachmentSysType(string key)
        {
            return key == "attachment__sys";
        }
    }
}
