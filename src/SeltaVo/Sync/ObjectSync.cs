/*
 * Holds one pending record for synchronisation and moves it between the local SQLite tables, the
 * upload queue and the server response. Each instance carries an object type, a
 * field-name-to-string map, delete and unlock flags and an outcome flag that cascades to child
 * transactions. The static readers build instance lists from AddLog_vod, the IsNew_vod and
 * IsChanged_vod flags, DeletedObjects and Unlocked_vod. After upload, the clear and stamp methods
 * reset flags, write UploadTimeStamp and swap mobile ids for vault ids, and reapply writes a
 * record back into its table, with custom binder version rules choosing its status. Instances
 * travel through the queue as Base64 text produced by DataContractSerializer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Models;
using Tortenex.CrmDesktop.Common.Utilities;
using SQLite;
using SeltaVo.Database;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using Logger = SeltaVo.Service.Logger;
using IMetadataDbService = SeltaVo.Service.IMetadataDbService;

namespace SeltaVo.Sync
{
    /// <summary>
    /// Only members marked DataMember are serialized here, so Children, PurgedFields and
    /// Description are lost in ToBase64String/FromBase64String. DataContractSerializer does not run
    /// constructors or field initializers, so a deserialized instance starts with null children and
    /// _purgedFields; the null checks in the Success setter and in PurgeData cover that case.
    /// </summary>
    [DataContract]
    public class ObjectSync : MobileTransaction
    {
        #region Fields

        /// <summary>
        /// Field name to string value for this record, including keys such as "id", "mobile_id__v",
        /// "IsNew_vod" and "IsChanged_vod". Values may be null, and several methods index "id"
        /// directly, so a record without that key throws KeyNotFoundException there.
        /// </summary>
        private Dictionary<string, string> data = new Dictionary<string, string>();

        /// <summary>
        /// Child transactions that follow this one's Success value; the list is exposed by
        /// reference through Children, and callers add to it directly.
        /// </summary>
        private List<ObjectSync> children = new List<ObjectSync>();
        /// <summary>
        /// Names of keys that PurgeData found unchanged against an earlier transaction; keys are
        /// only recorded here, never removed from Data.
        /// </summary>
        private HashSet<string> _purgedFields = new HashSet<string>();
        /// <summary>
        /// Outcome of ResolveCustomBinderStatusAction, which tells reapply how to treat the
        /// status__v field of a custom binder version.
        /// </summary>
        private enum CustomBinderStatusAction
        {
            /// <summary>
            /// Write the fields as they are, with no version bookkeeping.
            /// </summary>
            None,
            /// <summary>
            /// Drop status__v from the written fields so the retired status already stored in the
            /// row stays.
            /// </summary>
            KeepExisting,
            /// <summary>
            /// Force status__v to superseded__v, because a newer version of the same document wins.
            /// </summary>
            Supersede,
            /// <summary>
            /// Write the fields as they are, then retire the other versions and record this one in
            /// the batch.
            /// </summary>
            ApplyAsCurrent
        }

        #region Service Locator Fields and Properties
        private IMetadataProvider _metadataProvider;
        /// <summary>
        /// Resolved from the service locator on first use and cached. Callers use it with ?. and ??
        /// false, so a null provider sends every mobile-id test down the plain id branch.
        /// </summary>
        private IMetadataProvider MetadataProvider => _metadataProvider ?? (_metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>());

        private IMetadataDbService _metadataDbService;
        /// <summary>
        /// Resolved lazily like MetadataProvider. reapply tests DoesObjectExist(...) == false, so a
        /// null service makes that comparison false and leaves reference values unchanged.
        /// </summary>
        private IMetadataDbService MetadataDbService => _metadataDbService ?? (_metadataDbService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataDbService>());
        #endregion
        #endregion

        #region member attributes
        /// <summary>
        /// The setter replaces the whole map; the readers assign a fresh dictionary per row, so
        /// instances never share one.
        /// </summary>
        [DataMember]
        public Dictionary<string, string> Data
        {
            get { return data; }
            set { data = value; }
        }

        /// <summary>
        /// Setting a value writes it to every child, and each child's setter passes it on to its
        /// own children, so a whole tree follows the root. Example: setting a parent with two
        /// children, one of which has a child, to false sets all four to false.
        /// </summary>
        [DataMember]
        public override bool Success
        {
            get { return base.Success; }
            set
            {
                base.Success = value;
                if (children != null)
                { foreach (ObjectSync child in children) { child.Success = (value); } }
            }
        }


        /// <summary>
        /// Cleared again by ResetTransaction together with the base transaction state.
        /// </summary>
        private bool written = false;
        [DataMember]
        public bool Written
        {
            get { return written; }
            set { written = value; }
        }

        /// <summary>
        /// Unlock transactions come from getUnlockedObjects; reapply writes nothing for them and
        /// returns true.
        /// </summary>
        private bool isUnlock;
        [DataMember]
        public bool IsUnlock
        {
            get { return isUnlock; }
            set { isUnlock = value; }
        }

        /// <summary>
        /// Delete transactions come from getDeletedObjects; reapply routes them to
        /// MetadataDbService.DeleteObject instead of a table write.
        /// </summary>
        private bool isDelete;
        [DataMember]
        public bool IsDelete
        {
            get { return isDelete; }
            set { isDelete = value; }
        }

        public List<ObjectSync> Children
        {
            get { return children; }
        }

        private string sObjectType;
        [DataMember]
        public string SObjectType
        {
            get { return sObjectType; }
            set { sObjectType = value; }
        }

        /// <summary>
        /// Cached label of the object type, filled on first read.
        /// </summary>
        private string description;
        public string Description
        {
            get
            {
                // The label is cached only when a describe result exists, so a missing provider or
                // describe result leaves it null and the lookup is tried again on the next read.
                if (description == null)
                {
                    // The explicit cast needs the provider to implement IMetadataProviderCommon; a
                    // null provider yields null through ?. and no label.
                    global::Metadata.SeltaVo.Metadata.VaultObject.DescribeObjectResult describeObjectResult = ((IMetadataProviderCommon)MetadataProvider)?.GetDescribeObjectResult(this.sObjectType);
                    if (describeObjectResult != null)
                    {
                        this.description = describeObjectResult.Label;
                    }
                }
                return description;
            }
        }

        /// <summary>
        /// The setter accepts null; PurgeData recreates the set before it is used.
        /// </summary>
        public HashSet<string> PurgedFields
        {
            get
            {
                return _purgedFields;
            }
            set
            {
                _purgedFields = value;
            }
        }

        /// <summary>
        /// Runs the base reset first, then clears written, so a reused transaction counts as not
        /// yet written.
        /// </summary>
        public override void ResetTransaction()
        {
            base.ResetTransaction();
            this.written = false;
        }

        /// <summary>
        /// Records, for each key present in both maps, whether this transaction's value matches the
        /// existing transaction's. Identity and flag keys and the type's mandatory fields are never
        /// recorded. Example: this {"name":"A","phone":"","city":"X"} against existing
        /// {"name":"A","phone":null,"city":"Y"} records name and phone but not city. Keys found in
        /// only one of the two maps are ignored.
        /// </summary>
        public void PurgeData(ObjectSync existingTransaction)
        {
            if (PurgedFields == null)
            {
                PurgedFields = new HashSet<string>();
            }
            foreach (string key in existingTransaction.Data.Keys)
            {
                if (this.Data.ContainsKey(key) &&
                    !key.Equals("id") &&
                    !key.Equals("object_type__v") &&
                    !key.Equals("mobile_id__v") &&
                    !key.Equals("IsNew_vod") &&
                    !key.Equals("IsChanged_vod"))
                {
                    // Mandatory fields for this object type stay in the upload even when
                    // unchanged, so they are skipped before the comparison.
                    if (MTransaction.MandatoryFields.ContainsKey(sObjectType) && MTransaction.MandatoryFields[sObjectType].Contains(key)) continue;

                    // Null and empty count as equal; otherwise the string == comparison is ordinal
                    // and case-sensitive, so "a" and "A" differ and the key is not recorded.
                    if ((string.IsNullOrEmpty(this.Data[key]) && string.IsNullOrEmpty(existingTransaction.Data[key])) || (this.Data[key] == existingTransaction.Data[key]))
                    {
                        PurgedFields.Add(key);
                    }
                }
            }
        }

        /// <summary>
        /// Merges only between transactions of the same id. Both maps must hold "id". Only
        /// IsNew_vod is carried over, and only towards "true": a merged-in "false" never clears a
        /// "true" already here.
        /// </summary>
        public void MergeNew(ObjectSync other)
        {
            if (this.Data["id"] != other.Data["id"]) return;
            if (other.Data.ContainsKey("IsNew_vod") && other.Data["IsNew_vod"] == "true")
            {
                Data["IsNew_vod"] = "true";
            }
        }
        #endregion


        #region Static methods

        /// <summary>
        /// Object types that the parameterless getNewObjects skips when it walks the types listed
        /// in AddLog_vod.
        /// </summary>
        private static ISet<string> _masterDetailObj = new HashSet<string> { "sample_inventory__v", "sample_inventory_item__v",
            "inventory_monitoring__v", "inventory_monitoring_line__v", "data_change_request__v", "data_change_request_line__v" };

        /// <summary>
        /// Settles a record after upload in two steps that share one command and one bound id. The
        /// first deletes the row while it is still flagged IsNew_vod, along with its AddLog_vod
        /// entry; the second clears both flags on any row that remains. The order matters: clearing
        /// the flags first would leave nothing for the delete to match.
        /// </summary>
        public void clearFlags(SQLiteConnection conn)
        {
            SQLiteCommand delCmd = conn.CreateCommand();
            // @id is bound once and reused by all three statements; only CommandText changes
            // between them.
            delCmd.Bind("@id", Data["id"] ?? String.Empty);

            // An id longer than 20 characters is matched against both id and mobile_id__v when the
            // type has that column. Example: a 36-character id deletes a row whose mobile_id__v
            // equals it, while an 18-character id matches the id column only.
            if (Data != null
                && Data.ContainsKey("id")
                && !string.IsNullOrEmpty(Data["id"])
                && Data["id"].Length > 20
                && (MetadataProvider?.DoesFieldExist(sObjectType, ModelConstants.MOBILE_ID_VOD) ?? false)
                )//Is Mobile ID
            {
                delCmd.CommandText = $"Delete from {this.sObjectType} where {ModelConstants.IS_NEW_VOD} = '{MobileTransaction.BOOL_TRUE}' and (id = @id or {ModelConstants.MOBILE_ID_VOD} = @id)";
            }
            else
            {
                delCmd.CommandText = $"Delete from {this.sObjectType} where {ModelConstants.IS_NEW_VOD} = '{MobileTransaction.BOOL_TRUE}' and id = @id";
            }

            // The two deletes share one try, so a failed row delete also skips the AddLog_vod
            // delete, but the flag reset below still runs in its own try.
            try
            {
                delCmd.ExecuteNonQuery();

                delCmd.CommandText = "Delete from AddLog_vod where id=@id";
                delCmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Logger.WriteException("clearFlags", e);
            }

            if (Data != null
                && Data.ContainsKey("id")
                && !string.IsNullOrEmpty(Data["id"])
                && Data["id"].Length > 20
                && (MetadataProvider?.DoesFieldExist(sObjectType, ModelConstants.MOBILE_ID_VOD) ?? false)
                )
            {
                // Both flags are written as BOOL_FALSE, so the row no longer counts as new or
                // changed for the readers in this class.
                delCmd.CommandText = $"Update {this.sObjectType} set {ModelConstants.IS_NEW_VOD} = '{MobileTransaction.BOOL_FALSE}', {ModelConstants.IS_CHANGED_VOD} = '{MobileTransaction.BOOL_FALSE}' where id = @id or {ModelConstants.MOBILE_ID_VOD} = @id";
            }
            else
            {
                delCmd.CommandText = $"Update {this.sObjectType} set {ModelConstants.IS_NEW_VOD} = '{MobileTransaction.BOOL_FALSE}', {ModelConstants.IS_CHANGED_VOD} = '{MobileTransaction.BOOL_FALSE}' where id = @id";
            }

            try
            {
                delCmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Logger.WriteException("clearFlags", e);
            }
            delCmd.Dispose();
        }

        /// <summary>
        /// Runs only for a transaction whose Success is true. Unlike clearFlags it never deletes
        /// the record row; it removes the AddLog_vod entry, clears both flags and removes the
        /// ErrorList_vod entry, each in its own try so one failure does not stop the next.
        /// </summary>
        public void clearSubmittedFlags(SQLiteConnection conn)
        {
            if (this.Success)
            {
                SQLiteCommand delCmd = conn.CreateCommand();
                try
                {
                    delCmd.Bind("@id", Data["id"] ?? String.Empty);
                    delCmd.CommandText = "Delete from AddLog_vod where id=@id";
                    delCmd.ExecuteNonQuery();

                }
                catch (Exception e)
                {
                    Logger.WriteException("clearFlags", e);
                }

                // Same mobile-id test as in clearFlags: over 20 characters and a mobile_id__v
                // column on the type.
                if (Data != null
                && Data.ContainsKey("id")
                && !string.IsNullOrEmpty(Data["id"])
                && Data["id"].Length > 20
                && (MetadataProvider?.DoesFieldExist(sObjectType, ModelConstants.MOBILE_ID_VOD) ?? false)
                )
                {
                    delCmd.CommandText = $"Update {this.sObjectType} set {ModelConstants.IS_NEW_VOD} = '{MobileTransaction.BOOL_FALSE}', {ModelConstants.IS_CHANGED_VOD} = '{MobileTransaction.BOOL_FALSE}' where id = @id or {ModelConstants.MOBILE_ID_VOD} = @id";
                }
                else
                {
                    delCmd.CommandText = $"Update {this.sObjectType} set {ModelConstants.IS_NEW_VOD} = '{MobileTransaction.BOOL_FALSE}', {ModelConstants.IS_CHANGED_VOD} = '{MobileTransaction.BOOL_FALSE}' where id = @id";
                }
                try
                {
                    delCmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    Logger.WriteException("clearFlags", e);
                }
                // The error-list delete reuses the bound @id; a failure here is dropped without
                // logging.
                delCmd.CommandText = "DELETE from ErrorList_vod where id=@id";
                try
                {
                    delCmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                }
                delCmd.Dispose();
            }
        }

        /// <summary>
        /// Same AddLog_vod delete and flag reset as clearSubmittedFlags, but it does not check
        /// Success and leaves ErrorList_vod untouched.
        /// </summary>
        public void clearRealTimeFlags(SQLiteConnection conn)
        {
            SQLiteCommand delCmd = conn.CreateCommand();
            try
            {
                delCmd.Bind("@id", Data["id"] ?? String.Empty);
                delCmd.CommandText = "Delete from AddLog_vod where id=@id";
                delCmd.ExecuteNonQuery();

            }
            catch (Exception e)
            {
                Logger.WriteException("clearFlags", e);
            }


            if (Data != null
                && Data.ContainsKey("id")
                && !string.IsNullOrEmpty(Data["id"])
                && Data["id"].Length > 20
                && (MetadataProvider?.DoesFieldExist(sObjectType, ModelConstants.MOBILE_ID_VOD) ?? false)
                )
            {
                delCmd.CommandText = $"Update {this.sObjectType} set {ModelConstants.IS_NEW_VOD} = '{MobileTransaction.BOOL_FALSE}', {ModelConstants.IS_CHANGED_VOD} = '{MobileTransaction.BOOL_FALSE}' where id = @id or {ModelConstants.MOBILE_ID_VOD} = @id";
            }
            else
            {
                delCmd.CommandText = $"Update {this.sObjectType} set {ModelConstants.IS_NEW_VOD} = '{MobileTransaction.BOOL_FALSE}', {ModelConstants.IS_CHANGED_VOD} = '{MobileTransaction.BOOL_FALSE}' where id = @id";
            }
            try
            {
                delCmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Logger.WriteException("clearFlags", e);
            }
            delCmd.Dispose();
        }

        /// <summary>
        /// Runs when Success is true or bypassCheck is set. Phase one writes UploadTimeStamp onto
        /// the row; phase two, for a mobile id that has a VaultId, renames the row and the related
        /// lookup and tracking rows to the vault id. Each phase has its own try, so a failure in
        /// phase one still lets phase two run.
        /// </summary>
        public void StampUploadTimeStamp(SQLiteConnection conn, string TimeStamp, string groupId, bool bypassCheck = false)
        {
            if (bypassCheck || this.Success)
            {
                SQLiteCommand stampCmd = conn.CreateCommand();
                try
                {
                    //In race condition, the original transaction might have been successfully uploaded by other threads and got deleted from transaction tables.
                    //no need to stamp in this case, otherwise contents in tables might uploaded again due to timestamp mismatch.
                    if (Data != null
                    && Data.ContainsKey("id")
                    && !string.IsNullOrEmpty(Data["id"])
                    && !RepoSync.ExistingUploadTransaction(conn, Data["id"], groupId))
                    {
                        // The call objective history is saved whether or not the stamp is written,
                        // but only when bypassCheck is false.
                        if (!bypassCheck && SObjectType == ModelConstants.CALL_OBJECTIVE__V)
                        {
                            MobileTransactionUtils.saveCallObjectiveSpecialObjectHistory(conn, this);
                        }

                        stampCmd.Bind("@timeStamp", TimeStamp ?? String.Empty);
                        stampCmd.Bind("@id", Data["id"]);

                        // Besides the usual mobile-id test, types in
                        // ConstantsAPI.NO_MOBILE_ID_OBJECTS also take the two-column WHERE form
                        // even when metadata reports no mobile_id__v field.
                        if (Data != null
                        && Data.ContainsKey("id")
                        && !string.IsNullOrEmpty(Data["id"])
                        && Data["id"].Length > 20
                        && ((MetadataProvider?.DoesFieldExist(sObjectType, ModelConstants.MOBILE_ID_VOD) ?? false) || ConstantsAPI.NO_MOBILE_ID_OBJECTS.Contains(sObjectType))
                        )
                        {
                            stampCmd.CommandText = $"Update {this.sObjectType} set {ModelConstants.UPLOAD_TIMESTAMP} = @timeStamp where id = @id or {ModelConstants.MOBILE_ID_VOD} = @id";
                        }
                        else
                        {
                            stampCmd.CommandText = $"Update {this.sObjectType} set {ModelConstants.UPLOAD_TIMESTAMP} = @timeStamp where id = @id";
                        }
                        // The stamp is written only when RepoSync.ExistingUploadTransaction
                        // returned false for this id and groupId.
                        stampCmd.ExecuteNonQuery();
                    }
                    else if (!bypassCheck && SObjectType == ModelConstants.CALL_OBJECTIVE__V)
                    {
                        MobileTransactionUtils.saveCallObjectiveSpecialObjectHistory(conn, this);
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteException("StampUploadTimeStamp", e);
                }

                //create vaultid Link for mobile Ids
                if (Data != null
                    && Data.ContainsKey("id")
                    && !string.IsNullOrEmpty(Data["id"])
                    && this.VaultId.IsSomething()
                    && SObject.IsMobileID(Data["id"]))
                {
                    try
                    {
                        // The command and its earlier bindings are reused; @id is bound again to
                        // the same mobile id next to the new @vaultId.
                        stampCmd.Bind("@vaultId", this.VaultId);
                        stampCmd.Bind("@id", Data["id"]);

                        // Attachment rows carry their id in two columns, so both are moved to the
                        // vault id.
                        if (sObjectType == ModelConstants.ATTACHMENT)
                        {
                            stampCmd.CommandText = $"Update {this.sObjectType} SET {ModelConstants.ID} = @vaultId, {ModelConstants.ATTACHMENT_ID} = @vaultId WHERE {ModelConstants.ID} = @id";
                        }
                        else
                        {
                            stampCmd.CommandText = $"Update {this.sObjectType} set id = @vaultId where id=@id";
                        }

                        // After this update the row is keyed by the vault id, while Data["id"]
                        // still holds the mobile id used by the steps below.
                        stampCmd.ExecuteNonQuery();

                        // A lookup row mapping vault id to mobile id is inserted only when
                        // LookupAttachmentVaultId returns null for the mobile id, which keeps
                        // repeated stamps from adding duplicates when the lookup succeeds.
                        if(ConstantsAPI.ATTACHMENT_LIKE_OBJECTS.Contains(sObjectType) && LookupAttachmentVaultId(conn, Data["id"]) == null)
                        {
                            //Additionally, insert an entry in the attachment_vault_id_lookup.mobile_id__v => id
                            //Note: we intentionally use Tortenex.CrmDesktop.Common.ModelConstants.ID instead of Tortenex.MobileSDK.Common.Metadata.ModelConstants.ID since we wish to reference the sqlitete db, 
                            //which doesn't have an attachment_vault_id by design
                            stampCmd.CommandText = $"insert into {Tortenex.CrmDesktop.Common.ModelConstants.ATTACHMENT_VAULT_ID_LOOKUP} ({Tortenex.CrmDesktop.Common.ModelConstants.ID}, {Tortenex.CrmDesktop.Common.ModelConstants.MOBILE_ID_VOD}) values (@vaultId, @id)";

                            stampCmd.ExecuteNonQuery();
                        }

                        // Delete tracking change
                        if (DatabaseFunc.IsTableExisting(conn, "DeleteTracking_vod"))
                        {
                            stampCmd.CommandText = "Update DeleteTracking_vod set id = @vaultId where id=@id";

                            stampCmd.ExecuteNonQuery();
                        }
                    }
                    catch (Exception e)
                    {
                        // The renames share one try, so a failure stops the later steps; for
                        // example, a failed id update also skips the lookup insert and the
                        // DeleteTracking_vod rename.
                        Logger.WriteException("StampUploadTimeStamp", e);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the id stored in the attachment lookup table for a mobile id; a null mobileId is
        /// searched as an empty string, and any exception is logged and gives null.
        /// </summary>
        public static string LookupAttachmentVaultId(SQLiteConnection conn, string mobileId)
        {
            string vaultId = null;

            SQLiteCommand cmd = conn.CreateCommand();
            try
            {
                //Note: we intentionally use Tortenex.CrmDesktop.Common.ModelConstants.ID instead of Tortenex.MobileSDK.Common.Metadata.ModelConstants.ID since we wish to reference the sqlitete db, 
                cmd.Bind("@mobileId", mobileId ?? String.Empty);
                cmd.CommandText = $"SELECT {Tortenex.CrmDesktop.Common.ModelConstants.ID} FROM {Tortenex.CrmDesktop.Common.ModelConstants.ATTACHMENT_VAULT_ID_LOOKUP} WHERE {Tortenex.CrmDesktop.Common.ModelConstants.MOBILE_ID_VOD} = @mobileId";

                // The result is whatever ExecuteScalar<string> yields for the first row, or stays
                // null when the call throws.
                vaultId = cmd.ExecuteScalar<string>();
            }
            catch (Exception e)
            {
                Logger.WriteException("LookupVaultId", e);
            }

            return vaultId;
        }

        /// <summary>
        /// Copies each update field's NewValue into Data, adding keys that are missing and
        /// overwriting those already present, so the pending transaction carries the latest values.
        /// Identity, upload-stamp, audit and change-flag keys keep their pending values.
        /// </summary>
        public void MergeUpdate(UpdateObject update)
        {
            foreach (string key in update.Data.Keys)
            {
                if (key.Equals("mobile_id__v") || key.Equals("id") || key.Equals("UploadTimeStamp") || key.Equals("modified_by__v") || key.Equals("modified_date__v") || key.Equals("IsChanged_vod"))
                {
                    // list of fields not to update if in the pending transaction
                    continue;
                }

                this.Data[key] = update.Data[key].NewValue;
            }
        }

        /// <summary>
        /// Chooses how reapply treats status__v for a custom binder version. Steps: not a custom
        /// binder version gives None; an existing retired row gives KeepExisting; no batch gives
        /// None; a missing version key or document_id gives None; a later version of the same
        /// document in the batch gives Supersede; a current version outside the batch while this
        /// key is not queued gives Supersede; otherwise ApplyAsCurrent. Example: a batch holding
        /// versions 1 and 2 of one document supersedes 1 and applies 2 as current.
        /// </summary>
        private CustomBinderStatusAction ResolveCustomBinderStatusAction(
            SQLiteConnection conn,
            string existingId,
            CustomBinderReapplyBatch customBinderBatch,
            out string documentId,
            out string versionKey)
        {
            // Both outs start as null; versionKey can be set even when the result is None, so
            // callers use them only with ApplyAsCurrent.
            documentId = null;
            versionKey = null;
            if (!CustomDocumentVersionRules.IsCustomBinderVersion(this.SObjectType, this.Data))
            {
                return CustomBinderStatusAction.None;
            }

            // existingId is the local row id found by reapply; when it is empty the record is new
            // and the retired check is skipped.
            if (!String.IsNullOrEmpty(existingId) &&
                CustomDocumentVersionRules.IsRetired(conn, this.SObjectType, existingId))
            {
                return CustomBinderStatusAction.KeepExisting;
            }
            // Without a batch there is no way to compare versions, so the fields are written
            // unchanged.
            if (customBinderBatch == null)
            {
                return CustomBinderStatusAction.None;
            }

            versionKey = CustomDocumentVersionRules.GetVersionKey(this.Data);
            if (String.IsNullOrEmpty(versionKey) ||
                !this.Data.TryGetValue("document_id", out documentId) ||
                String.IsNullOrEmpty(documentId))
            {
                return CustomBinderStatusAction.None;
            }

            // Another version for the same document later in this batch is the
            // real current version. Keep this one retired without touching the
            // incoming successor that was just applied.
            if (!customBinderBatch.IsLatestInBatch(documentId, versionKey))
            {
                return CustomBinderStatusAction.Supersede;
            }

            // Queued ancestors are applied at their own turn and would steal
            // status from this successor. A non-queued approved sibling means
            // this successor is not the server's latest either.
            if (!customBinderBatch.IsQueuedForUpload(versionKey) &&
                CustomDocumentVersionRules.HasCurrentVersionOutsideBatch(
                    conn,
                    documentId,
                    versionKey,
                    customBinderBatch))
            {
                return CustomBinderStatusAction.Supersede;
            }

            return CustomBinderStatusAction.ApplyAsCurrent;
        }

        // Returns a boolean indicating success or failure of the reapply
        // True = success, False = failed
        public bool reapply(
            SQLiteConnection conn,
            bool triggerAutoSend = true,
            CustomBinderReapplyBatch customBinderBatch = null)
        {
            // Returns false only when the insert or update statement throws. Delete transactions
            // are handed to the metadata service, unlock transactions write nothing, and all other
            // records are inserted or updated in their table after the status__v rule is resolved.
            // Data must hold "id", and delete transactions also "ParentId", which
            // getDeletedObjects always supplies.
            if (isDelete)
            {
                MetadataDbService?.DeleteObject(Data["id"], SObjectType, "", "", Data["ParentId"], triggerAutoSend);
            }


            else if (!isUnlock)
            {
                // Reached only for transactions that are neither deletes nor unlocks; unlock
                // transactions skip to the final return true.
                SQLiteCommand cmd = conn.CreateCommand();

                // A medical inquiry already submitted from the device is not rewritten; only its
                // error-list entry is removed, and the call reports success.
                if (IsExistingSubmitted(conn))//for submitted medical inquiry, do not reapply the id
                {
                    //now delete the error list
                    cmd.Bind("@id", Data["id"] ?? String.Empty);
                    cmd.CommandText = "Delete from ErrorList_vod where id=@id";
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {

                    }
                    cmd.Dispose();

                    return true;
                }

                // The mobile id comes from mobile_id__v, else from an id longer than 20
                // characters. Example: an 18-character server id with no mobile_id__v key returns
                // true without writing anything.
                string tId = Data["id"];
                string mobileId = "";
                if (Data.ContainsKey("mobile_id__v"))
                {
                    mobileId = Data["mobile_id__v"];
                } else if (tId.Length > 20) {
                    mobileId = tId;
                }
                else
                {
                    return true;
                }

                // RepoSync.getUpdateId looks up the local row for this record; an empty result
                // selects the insert path, anything else the update path keyed on it.
                string updateId = RepoSync.getUpdateId(conn, SObjectType, tId, mobileId); 
                string documentId;
                string versionKey;
                CustomBinderStatusAction customBinderAction = ResolveCustomBinderStatusAction(
                    conn,
                    updateId,
                    customBinderBatch,
                    out documentId,
                    out versionKey);
                // fieldsToApply aliases Data unless a status rule applies; those rules work on a
                // copy, so Data itself keeps the original status__v.
                Dictionary<string, string> fieldsToApply = Data;
                if (customBinderAction == CustomBinderStatusAction.Supersede)
                {
                    fieldsToApply = new Dictionary<string, string>(Data);
                    fieldsToApply["status__v"] = "superseded__v";
                }
                else if (customBinderAction == CustomBinderStatusAction.KeepExisting)
                {
                    fieldsToApply = new Dictionary<string, string>(Data);
                    fieldsToApply.Remove("status__v");
                }

                if (String.IsNullOrEmpty(updateId))
                {
                    // IsNew_vod is always the first column with value BOOL_TRUE, so an inserted
                    // row is flagged new; the loop skips any IsNew_vod key in the data so the
                    // column is not listed twice.
                    StringBuilder query = new StringBuilder("Insert into ");
                    StringBuilder values = new StringBuilder(" values ('" + BOOL_TRUE + "'");
                    query.Append(SObjectType)
                        .Append(" (" + ModelConstants.IS_NEW_VOD + "");

                    // count numbers the placeholders in column order. Example: valid fields id and
                    // name give "Insert into T (IsNew_vod,id,name) values ('true',:1,:2)", with
                    // names passed through DBUtils.Esc and the first value being BOOL_TRUE.
                    int count = 1;
                    foreach (KeyValuePair<string, string> field in fieldsToApply)
                    {
                        // Keys that are not fields of this object type in the database are left
                        // out of the statement.
                        if (MobileTransactionUtils.IsFieldValidForSObject(SObjectType, field.Key, conn) &&
                        !field.Key.Equals(ModelConstants.IS_NEW_VOD)) // IsNew_vod field is excluded
                        {
                            string value = field.Value;

                            // When no account exists under the given value, the value is treated
                            // as a mobile id and replaced by the matching account id; with no
                            // match the original value is written.
                            if (field.Key.Equals(ModelConstants.ACCOUNT) || field.Key.Equals(ModelConstants.ENTITY_REFERENCE_ID))
                            {
                                if (MetadataDbService?.DoesObjectExist(ModelConstants.ACCOUNT, field.Value) == false)
                                {
                                    string acctID = MobileTransactionUtils.getIdFromMobileId(ModelConstants.ACCOUNT, field.Value, conn);
                                    if (!string.IsNullOrEmpty(acctID))
                                    {
                                        value = acctID;
                                    }
                                }
                            }
                            else if (SObjectType.Equals(ModelConstants.INVENTORY_MONITORING_LINE))
                            {
                                // Sits in an else-if branch, so it runs only for fields that are
                                // not account or entity references. For inventory monitoring
                                // lines, the parent reference gets the same mobile-id replacement.
                                if (field.Key.Equals(ModelConstants.INVENTORY_MONITORING))
                                {
                                    if (MetadataDbService?.DoesObjectExist(ModelConstants.INVENTORY_MONITORING, field.Value) == false)
                                    {
                                        string inventoryMonitoringID = MobileTransactionUtils.getIdFromMobileId(ModelConstants.INVENTORY_MONITORING, field.Value, conn);
                                        if (!string.IsNullOrEmpty(inventoryMonitoringID))
                                        {
                                            value = inventoryMonitoringID;
                                        }
                                    }
                                }
                            }

                            query.Append("," + DBUtils.Esc(field.Key));
                            values.Append(",:" + count);
                            // The value is bound as a parameter, so it is passed as is. The update
                            // path below binds the raw value as well.
                            // Keep the two paths in mind together when changing either.
                            cmd.Bind(":" + count.ToString(), value ?? String.Empty);
                            count++;
                        }
                    }

                    values.Append(")");
                    query.Append(")").Append(values.ToString());
                    cmd.CommandText = query.ToString();

                    try
                    {
                        // RepoSync.addObject runs only after the insert succeeds.
                        cmd.ExecuteNonQuery();
                        RepoSync.addObject(Data["id"], SObjectType, conn);
                        // ApplyAsCurrent is only returned with a non-null batch. Other versions
                        // are retired after the row is written, then the batch is told, so later
                        // items in the same batch see this version as current.
                        if (customBinderAction == CustomBinderStatusAction.ApplyAsCurrent)
                        {
                            CustomDocumentVersionRules.RetireOtherVersions(
                                conn,
                                documentId,
                                versionKey);
                            customBinderBatch.MarkAppliedAsCurrent(documentId, versionKey);
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.WriteException("reapply create", e);
                        // The logged SQL shows placeholders, not the bound values.
                        Logger.Info("Failed SQL", cmd.CommandText);
                        cmd.Dispose();
                        return false;
                    }

                    cmd.Dispose();
                }
                else
                {
                    // Builds "Update T SET a = :1, b = :2 where id = :updateId", numbering
                    // placeholders as in the insert path. IsNew_vod is not excluded here, and only
                    // account and entity references get the mobile-id replacement.
                    StringBuilder query = new StringBuilder("Update " + SObjectType + " SET ");
                    bool isFirst = true;
                    int count = 1;
                    foreach (KeyValuePair<string, string> field in fieldsToApply)
                    {
                        if (MobileTransactionUtils.IsFieldValidForSObject(SObjectType, field.Key, conn))
                        {
                            if (isFirst)
                            {
                                isFirst = false;
                            }
                            else
                            {
                                query.Append(",");
                            }
                            query.Append(DBUtils.Esc(field.Key));
                            // Same account replacement as on insert; on a match the bound value is
                            // the account id, and continue skips the default bind below.
                            if (field.Key.Equals(ModelConstants.ACCOUNT) || field.Key.Equals(ModelConstants.ENTITY_REFERENCE_ID))
                            {
                                if (MetadataDbService?.DoesObjectExist(ModelConstants.ACCOUNT, field.Value) == false)
                                {

                                    string accID = MobileTransactionUtils.getIdFromMobileId(ModelConstants.ACCOUNT, field.Value, conn);
                                    if (!string.IsNullOrEmpty(accID))
                                    {
                                        query.Append(" = :" + count);
                                        cmd.Bind(":" + count.ToString(), accID);
                                        count++;
                                        continue;
                                    }

                                }
                            }
                            query.Append(" = :" + count);
                            cmd.Bind(":" + count.ToString(), field.Value ?? String.Empty);
                            count++;
                        }
                    }

                    //we use the already existing client mobile id instead of incoming field.Value
                    query.Append(" where id = :updateId");
                    // The named :updateId never clashes with the numbered placeholders, and it is
                    // bound to the stored row id, not to the incoming id.
                    cmd.Bind(":updateId", updateId);
                    // A mobile-length updateId also matches rows by mobile_id__v when the type has
                    // that column.
                    if (!string.IsNullOrEmpty(updateId)
                        && updateId.Length > 20 
                        && (MetadataProvider?.DoesFieldExist(SObjectType, ModelConstants.MOBILE_ID_VOD) ?? false)
                    )
                    {
                        query.Append(" or " + ModelConstants.MOBILE_ID_VOD + " = :updateId");
                    }

                    // With no valid field the SET list is empty, the statement cannot run, and the
                    // method returns false from the catch below.
                    cmd.CommandText = query.ToString();

                    try
                    {
                        cmd.ExecuteNonQuery();
                        if (customBinderAction == CustomBinderStatusAction.ApplyAsCurrent)
                        {
                            CustomDocumentVersionRules.RetireOtherVersions(
                                conn,
                                documentId,
                                versionKey);
                            customBinderBatch.MarkAppliedAsCurrent(documentId, versionKey);
                        }
                    }
                    catch (Exception e)
                    {
                        // An update failure returns false without logging.
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Only medical inquiries are checked; for other types the answer is always false. Returns
        /// true when a row with the submitted status and the submitted-by-mobile flag exists for
        /// this record's mobile id, or for its id when no mobile id is present. A failed query also
        /// gives false.
        /// </summary>
        private bool IsExistingSubmitted(SQLiteConnection conn)
        {
            if (!sObjectType.Equals(ModelConstants.MEDICAL_INQUIRY))
                return false;

            bool result = false;
            // data["id"] must be present; it is read before the mobile id is checked.
            string id = data["id"];
            string mobileId = String.Empty;
            if (data.ContainsKey(ModelConstants.MOBILE_ID))
            {
                mobileId = data[ModelConstants.MOBILE_ID];
            }

            SQLiteCommand cmd = conn.CreateCommand();

            if (mobileId.Length == 0)
            {
                cmd.Bind("@id", id ?? String.Empty);
                cmd.CommandText = $"Select {ModelConstants.ID} from {ModelConstants.MEDICAL_INQUIRY} where {ModelConstants.ID} = @id and {ModelConstants.MEDICAL_INQUIRY_STATUS}='{ModelConstants.MEDICAL_INQUIRY_SUBMITTED}' and {ModelConstants.MEDICAL_INQUIRY_SUBMITTED_BY_MOBILE}='{MobileTransaction.BOOL_TRUE}'";
            }
            else
            {
                cmd.Bind("@mobileId", mobileId);
                cmd.CommandText = $"Select {ModelConstants.ID} from {ModelConstants.MEDICAL_INQUIRY} where {ModelConstants.MOBILE_ID} = @mobileId and {ModelConstants.MEDICAL_INQUIRY_STATUS}='{ModelConstants.MEDICAL_INQUIRY_SUBMITTED}' and {ModelConstants.MEDICAL_INQUIRY_SUBMITTED_BY_MOBILE}='{MobileTransaction.BOOL_TRUE}'";
            }
            try
            {
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        result = true;
                    }
                }
            }
            catch (Exception e)
            {
            }

            return result;

        }

        /// <summary>
        /// Collects every pending record in three passes: each object type in AddLog_vod except the
        /// master-detail types is read through getNewObjects(conn, type); AddLog_vod ids are then
        /// read in CreatedDate order; and records whose id appears there are moved to the end in
        /// that order, with content preferences last. Example: read order [A(not logged), B(logged
        /// second), C(logged first)] ends as [A, C, B].
        /// </summary>
        public static List<ObjectSync> getNewObjects(SQLiteConnection conn)
        {
            SQLiteCommand cmd = conn.CreateCommand();
            cmd.CommandText = "Select distinct(ObjectType) from AddLog_vod order by ObjectType";

            List<ObjectSync> result = new List<ObjectSync>();

            SQLiteDataReader reader = null;
            try
            {
                reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    string sObjectType = reader.VGetString(0);


                    // Master-detail types are not gathered by this scan.
                    if (!_masterDetailObj.Contains(sObjectType))
                        result.AddRange(getNewObjects(conn, sObjectType));
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("getObjects", e);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }
            }

            // The same command object is reused with new text for the id read.
            cmd.CommandText = "Select id from AddLog_vod Order By CreatedDate";
            List<string> addedIds = new List<string>();
            reader = null;
            try
            {
                reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    addedIds.Add(reader.VGetString(0));
                }

            }
            catch (Exception e)
            {
                Logger.WriteException("getObjects", e);
            }
            finally
            {
                cmd.VDispose(reader);
            }

            //strange but make sure the order follows original order
            List<ObjectSync> orderedResult = new List<ObjectSync>();
            // For each logged id, the first record with that id is taken; an id shared by several
            // records moves only the first of them.
            foreach (string id in addedIds)
            {
                foreach (ObjectSync obj in result)
                {
                    if (obj.Data.ContainsKey("id") && obj.Data["id"].Equals(id))
                    {
                        orderedResult.Add(obj);
                        break;
                    }
                }
            }

            //fix the order of new objects to be applied on response. KW: content_preference__v to the end
            orderedResult = orderedResult.OrderBy(item => item.SObjectType == ModelConstants.CONTENT_PREFERENCE ? 1 : 0).ToList();

            // The OrderBy before this loop is stable, so only content-preference records move and
            // the rest keep the AddLog_vod order. Moved records are removed from their first
            // position and re-added at the end.
            foreach (ObjectSync obj in orderedResult)
            {
                result.Remove(obj);
            }

            result.AddRange(orderedResult);

            return result;
        }

        /// <summary>
        /// Reads every call_objective__v row flagged new or changed, with no AddLog_vod check, no
        /// entity-reference step and no further filtering, using the new-object field list plus id
        /// and both flags.
        /// </summary>
        public static List<ObjectSync> getCallObjectives(SQLiteConnection conn)
        {
            SQLiteCommand cmd = conn.CreateCommand();

            List<ObjectSync> result = new List<ObjectSync>();

            // getFields For New
            ISet<string> fields = new HashSet<string>() { "id", "IsNew_vod", "IsChanged_vod" };
            var preFields = MobileTransactionUtils.getFieldsForNewObject(conn, "call_objective__v");
            foreach (string f in preFields)
            {
                string newF = DBUtils.Esc(f);

                fields.Add(newF);
            }

            cmd.CommandText = $"Select {fields.ToCommaSeperatedNoQuote()} from {"call_objective__v"}  where IsNew_vod='true' or IsChanged_vod='true'";

            SQLiteDataReader reader = null;
            try
            {
                reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    ObjectSync objectSync = new ObjectSync();
                    objectSync.SObjectType = "call_objective__v";

                    Dictionary<string, string> data = MobileTransactionUtils.readData(reader, true, "call_objective__v");
                    objectSync.Data = data;

                    result.Add(objectSync);
                }

            }
            catch (Exception e)
            {
                Logger.WriteException("getObjects", e);
            }
            finally
            {
                cmd.VDispose(reader);
            }

            return result;
        }

        /// <summary>
        /// Combines two reads of one type: rows still flagged new, using the new-object field list,
        /// and rows changed but not new that have an AddLog_vod entry for this type, using the
        /// update field list. The IsNew_vod conditions differ, so no row appears in both.
        /// extraWhereClause is appended as is after the WHERE clause, so it must start with a
        /// connector such as "and".
        /// </summary>
        public static List<ObjectSync> getNewObjects(SQLiteConnection conn, string sObjectType, string extraWhereClause = "")
        {
            List<ObjectSync> result = new List<ObjectSync>();

            result.AddRange(readObjectsInternal(conn, sObjectType, MobileTransactionUtils.getFieldsForNewObject(conn, sObjectType), "" + ModelConstants.IS_NEW_VOD + "='" + MobileTransaction.BOOL_TRUE + "'", extraWhereClause));
            result.AddRange(readObjectsInternal(conn, sObjectType, MobileTransactionUtils.getFieldsForUpdateObject(conn, sObjectType), $@"{ModelConstants.IS_NEW_VOD}='{MobileTransaction.BOOL_FALSE}'
                       AND {ModelConstants.IS_CHANGED_VOD}='{MobileTransaction.BOOL_TRUE}'
                       AND EXISTS (
                           SELECT 1 FROM AddLog_vod a 
                           WHERE a.id = {sObjectType}.id
                           AND a.{ModelConstants.OBJECT_TYPE} = '{sObjectType}')", extraWhereClause));
            return result;
        }

        /// <summary>
        /// Runs one SELECT and turns each row into an ObjectSync of the given type. Reference
        /// fields are adjusted by setEntityReference, then type-specific fields are removed for
        /// addresses and for accounts that are not person accounts. An exception is logged and ends
        /// the read, keeping the rows added so far.
        /// </summary>
        private static List<ObjectSync> readObjectsInternal(SQLiteConnection conn,
            string sObjectType,
            IEnumerable<string> dynamicFields,
            string whereClause,
            string extraWhereClause)
        {
            List<ObjectSync> result = new List<ObjectSync>();

            // getFields For New
            ISet<string> fields = new HashSet<string>() { "id", ModelConstants.IS_NEW_VOD, ModelConstants.IS_CHANGED_VOD };
            foreach (string f in dynamicFields)
            {
                string newF = DBUtils.Esc(f);
                fields.Add(newF);
            }

            SQLiteCommand cmd = conn.CreateCommand();
            // whereClause and extraWhereClause are joined only by whitespace, so the extra clause
            // supplies its own connector.
            cmd.CommandText = $@"SELECT {fields.ToCommaSeperatedNoQuote()}
                                 FROM {sObjectType}
                                 WHERE {whereClause}
                                 {extraWhereClause}";

            SQLiteDataReader reader = null;
            try
            {
                reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    ObjectSync objectSync = new ObjectSync
                    {
                        SObjectType = sObjectType
                    };

                    Dictionary<string, string> data = MobileTransactionUtils.readData(reader, true, sObjectType);

                    MobileTransactionUtils.setEntityReference(conn, ref data, sObjectType);

                    objectSync.Data = data;

                    // License fields stay only when both the address id and account__v are longer
                    // than 20 characters. Example: a 36-character address id with an 18-character
                    // account id loses all three fields.
                    if (sObjectType.Equals(ModelConstants.ADDRESS))
                    {
                        bool isMobileIdAddr = data["id"].Length > 20;
                        bool hasMobileAcct = data.ContainsKey("account__v") && data["account__v"].Length > 20;
                        if (!isMobileIdAddr || !hasMobileAcct)
                        {
                            data.Remove("license__v");
                            data.Remove("license_status__v");
                            data.Remove("license_expiration_date__v");
                        }
                    }

                    // For an account that is not a person account, every field ending in "__pc" is
                    // dropped. Names are collected first because removing keys while enumerating
                    // the dictionary would throw.
                    if (sObjectType.Equals(ModelConstants.ACCOUNT) && !MobileTransactionUtils.IsPersonAccount(data["id"]))
                    {
                        List<string> toBeRemovedFields = new List<string>();
                        foreach (KeyValuePair<string, string> field in data)
                        {
                            if (field.Key.EndsWith("__pc"))
                            {
                                toBeRemovedFields.Add(field.Key);
                            }
                        }
                        foreach (string field in toBeRemovedFields)
                        {
                            data.Remove(field);
                        }
                    }

                    result.Add(objectSync);
                }

            }
            catch (Exception e)
            {
                Logger.WriteException("getObjects", e);
            }
            finally
            {
                cmd.VDispose(reader);
            }

            return result;
        }

        /// <summary>
        /// Loads one record by id, or also by mobile_id__v for a mobile-length id. It returns null
        /// when no row matches, and the last row read when several match. Unlike the list readers,
        /// it skips setEntityReference and the "__pc" removal.
        /// </summary>
        public static ObjectSync getObject(SQLiteConnection conn, string sObjectType, string id)
        {
            SQLiteCommand cmd = conn.CreateCommand();

            // getFields For New
            ISet<string> fields = new HashSet<string>() { "id", "IsNew_vod", "IsChanged_vod" };
            var preFields = MobileTransactionUtils.getFieldsForNewObject(conn, sObjectType);
            foreach (string f in preFields)
            {
                string newF = DBUtils.Esc(f);

                fields.Add(newF);
            }

            cmd.Bind("@id", id ?? String.Empty);
            // A static method cannot use the cached instance property, so the provider is resolved
            // from the locator here, without a null check.
            if (!string.IsNullOrEmpty(id)
                && id.Length > 20
                && (CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>().DoesFieldExist(sObjectType, ModelConstants.MOBILE_ID_VOD)))
            {
                cmd.CommandText = $"Select {fields.ToCommaSeperatedNoQuote()} from {sObjectType} where id = @id or mobile_id__v = @id";
            }
            else
            {
                cmd.CommandText = $"Select {fields.ToCommaSeperatedNoQuote()} from {sObjectType} where id = @id";
            }

            SQLiteDataReader reader = null;
            ObjectSync objectSync = null;
            try
            {
                reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    objectSync = new ObjectSync();
                    // TransactionId takes the requested id, which may be the mobile id even when
                    // the row was found by its server id.
                    objectSync.TransactionId = id;
                    objectSync.SObjectType = sObjectType;

                    Dictionary<string, string> data = MobileTransactionUtils.readData(reader, true, sObjectType);

                    objectSync.Data = data;

                    // License fields are removed unless the address id is longer than 20
                    // characters and account__v is present with at least 20 characters. Example: a
                    // 36-character address id with a 20-character account id keeps them here,
                    // whereas readObjectsInternal would drop them.
                    if (sObjectType.Equals(ModelConstants.ADDRESS))
                    {
                        if (objectSync.Data["id"].Length > 20)
                        {
                            if (objectSync.Data.ContainsKey("account__v"))
                            {
                                if (objectSync.Data["account__v"].Length < 20)
                                {
                                    objectSync.Data.Remove("license__v");
                                    objectSync.Data.Remove("license_status__v");
                                    objectSync.Data.Remove("license_expiration_date__v");
                                }
                            }
                            else
                            {
                                objectSync.Data.Remove("license__v");
                                objectSync.Data.Remove("license_status__v");
                                objectSync.Data.Remove("license_expiration_date__v");
                            }
                        }
                        else
                        {
                            objectSync.Data.Remove("license__v");
                            objectSync.Data.Remove("license_status__v");
                            objectSync.Data.Remove("license_expiration_date__v");
                        }
                    }
                }

            }
            catch (Exception e)
            {
                Logger.WriteException("getObject", e);
            }
            finally
            {
                cmd.VDispose(reader);
            }

            return objectSync;
        }


        /// <summary>
        /// Returns new or changed remote meetings referenced by the given calls, leaving out those
        /// for which ReferencesNewObject is true. An empty id list or missing remote meeting
        /// metadata returns an empty list before any query runs.
        /// </summary>
        public static List<ObjectSync> getNewChangedRemoteMeetingObjects(SQLiteConnection conn, List<string> callIds)
        {
            List<ObjectSync> result = new List<ObjectSync>();

            if (callIds.Count == 0)
            {
                return result;
            }

            if (CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>().GetDescribeObjectResult(ModelConstants.REMOTE_MEETING) == null)
            {
                return result;
            }

            SQLiteCommand cmd = conn.CreateCommand();

            StringBuilder fields = new StringBuilder($@"{ModelConstants.ID}, {ModelConstants.IS_NEW_VOD}, {ModelConstants.IS_CHANGED_VOD}");

            MobileTransactionUtils.getFieldsForSync(conn, ModelConstants.REMOTE_MEETING, ref fields);

            StringBuilder callIdParams = new StringBuilder();
            // One placeholder per call id. Example: three ids give "@callId0,@callId1,@callId2",
            // each bound to its id, or to an empty string when the id is null.
            for (int i = 0; i < callIds.Count; i++)
            {
                if (i > 0)
                {
                    callIdParams.Append(",");
                }
                callIdParams.Append("@callId" + i);
                cmd.Bind("@callId" + i, callIds[i] ?? String.Empty);
            }

            cmd.CommandText = $"Select {fields.ToString()} from {ModelConstants.REMOTE_MEETING} where ({ModelConstants.IS_NEW_VOD}='{MobileTransaction.BOOL_TRUE}' or {ModelConstants.IS_CHANGED_VOD}='{MobileTransaction.BOOL_TRUE}') and {ModelConstants.ID} in (select {ModelConstants.REMOTE_MEETING} from {ModelConstants.CALL2} where {ModelConstants.ID} in ({callIdParams}))";

            try
            {
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ObjectSync objectSync = new ObjectSync
                        {
                            SObjectType = ModelConstants.REMOTE_MEETING
                        };

                        Dictionary<string, string> data = MobileTransactionUtils.readData(reader, true, ModelConstants.REMOTE_MEETING);

                        MobileTransactionUtils.setEntityReference(conn, ref data, ModelConstants.REMOTE_MEETING);

                        objectSync.Data = data;

                        // Records that reference a new account or an unsubmitted new call are held
                        // back from this sync.
                        if (!objectSync.ReferencesNewObject())
                        {
                            result.Add(objectSync);
                        }
                    }

                }
            }
            catch (Exception e)
            {
                Logger.WriteException("getNewChangedRemoteMeetingObjects", e);
            }


            return result;
        }

        /// <summary>
        /// Returns every new or changed multichannel consent record that references no new object,
        /// or an empty list when metadata does not describe the type.
        /// </summary>
        public static List<ObjectSync> getNewMCConsentRecords(SQLiteConnection conn)
        {
            List<ObjectSync> result = new List<ObjectSync>();

            if (CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>().GetDescribeObjectResult(ModelConstants.MULTICHANNEL_CONSENT) == null)
            {
                return result;
            }

            SQLiteCommand cmd = conn.CreateCommand();

            StringBuilder fields = new StringBuilder($@"{ModelConstants.ID}, {ModelConstants.IS_NEW_VOD}, {ModelConstants.IS_CHANGED_VOD}");

            MobileTransactionUtils.getFieldsForSync(conn, ModelConstants.MULTICHANNEL_CONSENT, ref fields);

            cmd.CommandText = $"Select {fields.ToString()} from {ModelConstants.MULTICHANNEL_CONSENT} where ({ModelConstants.IS_NEW_VOD}='{MobileTransaction.BOOL_TRUE}' or {ModelConstants.IS_CHANGED_VOD}='{MobileTransaction.BOOL_TRUE}')";

            try
            {
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ObjectSync objectSync = new ObjectSync
                        {
                            SObjectType = ModelConstants.MULTICHANNEL_CONSENT
                        };

                        Dictionary<string, string> data = MobileTransactionUtils.readData(reader, true, ModelConstants.MULTICHANNEL_CONSENT);

                        MobileTransactionUtils.setEntityReference(conn, ref data, ModelConstants.MULTICHANNEL_CONSENT);

                        objectSync.Data = data;

                        if (!objectSync.ReferencesNewObject())
                        {
                            result.Add(objectSync);
                        }
                    }

                }
            }
            catch (Exception e)
            {
                Logger.WriteException("getNewChangedRemoteMeetingObjects", e);
            }


            return result;
        }

        /// <summary>
        /// Returns records still flagged new whose status field equals statusString, leaving out
        /// those that reference new objects. Changed rows that are not new are not included.
        /// statusFieldName is written into the SQL as a column name, while the status value is
        /// bound.
        /// </summary>
        public static List<ObjectSync> GetNewSubmittedObjects(SQLiteConnection conn, string sObjectType, string statusString = ModelConstants.SUBMITTED, string statusFieldName = ModelConstants.STATUS)
        {
            SQLiteCommand cmd = conn.CreateCommand();

            List<ObjectSync> result = new List<ObjectSync>();

            StringBuilder fields = new StringBuilder($@"{ModelConstants.ID}, {ModelConstants.IS_NEW_VOD}, {ModelConstants.IS_CHANGED_VOD}");

            MobileTransactionUtils.getFieldsForSync(conn, sObjectType, ref fields);

            cmd.Bind("@status", statusString ?? String.Empty);
            cmd.CommandText = $"Select {fields} from {sObjectType} where {ModelConstants.IS_NEW_VOD}='{MobileTransaction.BOOL_TRUE}' and {statusFieldName}=@status";


            try
            {
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ObjectSync objectSync = new ObjectSync
                        {
                            SObjectType = sObjectType
                        };

                        Dictionary<string, string> data = MobileTransactionUtils.readData(reader, true, sObjectType);

                        MobileTransactionUtils.setEntityReference(conn, ref data, sObjectType);

                        objectSync.Data = data;

                        //For submitted objects:
                        //Use ReferencesNewObject to check all the references field, and if any references is a new record don't sync this record.
                        if (!objectSync.ReferencesNewObject())
                        {
                            result.Add(objectSync);
                        }
                    }

                }
            }
            catch (Exception e)
            {
                Logger.WriteException("getObjects", e);
            }

            return result;
        }

        /// <summary>
        /// Turns every DeletedObjects row into a delete transaction with Success and IsDelete
        /// already set, carrying id, Name and ParentId, which are the keys reapply's delete path
        /// reads.
        /// </summary>
        public static List<ObjectSync> getDeletedObjects(SQLiteConnection conn)
        {

            SQLiteCommand cmd = conn.CreateCommand();
            cmd.CommandText = $"Select {ModelConstants.ID}, mobile_id__v, ObjectType, ObjectName, ParentId from DeletedObjects";
            List<ObjectSync> result = new List<ObjectSync>();

            try
            {
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    // Column positions are looked up once, before the loop, and reused for every
                    // row.
                    int nameIdx = reader.GetOrdinal(ModelConstants.ID);
                    int mobileIdIdx = reader.GetOrdinal(ModelConstants.MOBILE_ID);
                    int typeIdx = reader.GetOrdinal(ModelConstants.OBJECT_TYPE);
                    int objNameIdx = reader.GetOrdinal(ModelConstants.OBJECT_NAME);
                    int parentIdIdx = reader.GetOrdinal(ModelConstants.PARENT_ID);

                    while (reader.Read())
                    {

                        string id = reader.VGetString(nameIdx);
                        string mobileId = reader.VGetString(mobileIdIdx);
                        string sObjectType = reader.VGetString(typeIdx);
                        string objName = reader.VGetString(objNameIdx);
                        string parentId = reader.VGetString(parentIdIdx);


                        ObjectSync objectSync = new ObjectSync
                        {
                            SObjectType = sObjectType
                        };

                        objectSync.Data.Add("id", id);
                        objectSync.Data.Add("Name", objName);
                        objectSync.Data.Add("ParentId", parentId);
                        objectSync.Success = true;
                        objectSync.IsDelete = true;
                        result.Add(objectSync);

                    }

                }
            }
            catch (Exception e)
            {
                Logger.WriteException("getObjects", e);
            }

            return result;
        }

        public static List<ObjectSync> getDeletedObjects(SQLiteConnection conn, ISet<string> autoIds)
        {
            if (autoIds.Count == 0)
            {
                return new List<ObjectSync>();
            }
            SQLiteCommand cmd = conn.CreateCommand();
            cmd.CommandText = $"Select {ModelConstants.ID}, mobile_id__v, ObjectType, ObjectName, ParentId from DeletedObjects where ParentId in (";

            StringBuilder parentIds = new StringBuilder();
            bool isFirst = true;
            int index = 0;
            foreach (string id in autoIds)
            {
                if (isFirst)
                {
                    isFirst = false;
                }
                else
                {
                    parentIds.Append(",");
                }
                parentIds.Append("@parentId" + index);
                cmd.Bind("@parentId" + index, id ?? String.Empty);
                index++;
            }
            cmd.CommandText += parentIds.ToString() + ")";

            List<ObjectSync> result = new List<ObjectSync>();

            try
            {
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    int nameIdx = reader.GetOrdinal(ModelConstants.ID);
                    int mobileIdIdx = reader.GetOrdinal(ModelConstants.MOBILE_ID);
                    int typeIdx = reader.GetOrdinal(ModelConstants.OBJECT_TYPE);
                    int objNameIdx = reader.GetOrdinal(ModelConstants.OBJECT_NAME);
                    int parentIdIdx = reader.GetOrdinal(ModelConstants.PARENT_ID);

                    while (reader.Read())
                    {

                        string id = reader.VGetString(nameIdx);
                        string mobileId = reader.VGetString(mobileIdIdx);
                        string sObjectType = reader.VGetString(typeIdx);
                        string objName = reader.VGetString(objNameIdx);
                        string parentId = reader.VGetString(parentIdIdx);


                        ObjectSync objectSync = new ObjectSync
                        {
                            SObjectType = sObjectType
                        };

                        objectSync.Data.Add("id", id);
                        objectSync.Data.Add("Name", objName);
                        objectSync.Data.Add("ParentId", parentId);
                        objectSync.Success = true;
                        objectSync.IsDelete = true;
                        result.Add(objectSync);

                    }

                }
            }
            catch (Exception e)
            {
                Logger.WriteException("getObjects", e);
            }

            return result;
        }

        /// <summary>
        /// Turns each Unlocked_vod row into an unlock transaction with Success set, its id, and the
        /// required-field defaults from getRequiredFieldDefaults added to Data. Data.Add throws on
        /// a key already present, and the outer catch then ends the read.
        /// </summary>
        public static List<ObjectSync> getUnlockedObjects(SQLiteConnection conn)
        {
            SQLiteCommand cmd = conn.CreateCommand();
            cmd.CommandText = $"Select {ModelConstants.ID}, SObjectType from Unlocked_vod";

            List<ObjectSync> result = new List<ObjectSync>();

            SQLiteDataReader reader = null;
            try
            {
                reader = cmd.ExecuteReader();
                int nameIdx = reader.GetOrdinal(ModelConstants.ID);
                int typeIdx = reader.GetOrdinal(ModelConstants.S_OBJECT_TYPE);

                while (reader.Read())
                {

                    string id = reader.VGetString(nameIdx);

                    ObjectSync objectSync = new ObjectSync
                    {
                        SObjectType = reader.VGetString(typeIdx)
                    };

                    objectSync.Data.Add("id", id);
                    objectSync.Success = true;
                    objectSync.IsUnlock = true;

                    Dictionary<string, string> entityDefault = MobileTransactionUtils.getRequiredFieldDefaults(conn, objectSync.SObjectType, id, true);
                    foreach (KeyValuePair<string, string> kv in entityDefault)
                        objectSync.Data.Add(kv.Key, kv.Value);

                    result.Add(objectSync);
                }

            }
            catch (Exception e)
            {
                Logger.WriteException("getObjects", e);
            }
            finally
            {
                cmd.VDispose(reader);
            }

            return result;
        }

        /// <summary>
        /// True when the account reference is a mobile-length id, or when the call reference names
        /// a call report that is still new and either not submitted or itself referencing new
        /// objects. Any exception gives false. The call report is read through the shared
        /// IDbConnectionProvider connection, not a caller-supplied one.
        /// </summary>
        public bool ReferencesNewObject()
        {
            bool result = false;
            try
            {
                if (Data.ContainsKey(ModelConstants.ACCOUNT) && Data[ModelConstants.ACCOUNT].Length > 20)
                {
                    return true;
                }

                // was DCR.call2__v but DCR might not have access so use actual object
                if (Data.ContainsKey(ModelConstants.CALL2) && Data[ModelConstants.CALL2].Length > 20)
                {
                    CallReport callReport = MobileTransactionUtils.getCallReport(CommonServiceLocator.ServiceLocator.Current.GetInstance<IDbConnectionProvider>().SqliteConn, Data[ModelConstants.CALL2], true);
                    // The call report's Data must hold both the new flag and the status; a missing
                    // key throws and the catch returns false.
                    if (callReport!=null && callReport.Data[ModelConstants.IS_NEW_VOD_FIELD].Equals("true")
                        && (!callReport.Data[ModelConstants.CALL2_STATUS].Equals(ModelConstants.CALL2_SUBMITTED)
                        || callReport.referencesNewObject()))
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
            }
            return result;
        }

        public HashSet<string> GetUploadAttachmentFields()
        {
            // The search itself is done by AttachmentFieldSyncUtils; this method passes in its
            // type and data.
            return AttachmentFieldSyncUtils.FindPendingUploadsInData(SObjectType, Data);
        }

        /// <summary>
        /// Gathers the medical inquiry ids being sent, from the submitted records' id field and
        /// from the updates' TransactionId, then reads the new or changed fulfillment records that
        /// point at them. With no ids it returns an empty list and runs no query.
        /// </summary>
        public static List<ObjectSync> getMIFFsorSubmittedMIs(SQLiteConnection conn, List<ObjectSync> newSubmittedObjects, List<UpdateObject> updatedObjects)
        {
            List<string> submittedMIIds = new List<string>();
            List<ObjectSync> allMIFFObjs = new List<ObjectSync>();

            foreach (ObjectSync objSync in newSubmittedObjects)
            {
                if (objSync.sObjectType == ModelConstants.MEDICAL_INQUIRY)
                {
                    submittedMIIds.Add(objSync.Data[ModelConstants.ID]);
                }
            }

            foreach (UpdateObject objSync in updatedObjects)
            {
                if (objSync.SObjectType == ModelConstants.MEDICAL_INQUIRY)
                {
                    submittedMIIds.Add(objSync.TransactionId);
                }
            }

            if (submittedMIIds.Count > 0)
            {
                // The list text from StringUtils.ToCommaSeperated is placed directly after "in",
                // and the clause starts with "and" because getNewObjects appends it after its own
                // WHERE condition.
                List<ObjectSync> mifffObjs = ObjectSync.getNewObjects(conn, ModelConstants.MEDICAL_INQUIRY_FULFILLMENT, $"and medical_inquiry__v in {StringUtils.ToCommaSeperated(submittedMIIds)}");
                allMIFFObjs.AddRange(mifffObjs);
            }

            return allMIFFObjs;

        }


        #endregion

        #region public static methods For Queue

        /// <summary>
        /// Serializes the DataContract members to XML in memory, then encodes the bytes as Base64
        /// for the queue; FromBase64String reverses both steps.
        /// </summary>
        public static string ToBase64String(ObjectSync objectSync)
        {
            DataContractSerializer dcs = new DataContractSerializer(typeof(ObjectSync));
            using (MemoryStream ms = new MemoryStream())
            {
                dcs.WriteObject(ms, objectSync);
                int count = (int)ms.Length;
                byte[] bytes = new byte[count];
                ms.Position = 0;
                ms.Read(bytes, 0, count);

                // ceil(n / 3) * 4 is the padded Base64 length, so the buffer is filled exactly.
                // Example: 10 bytes give ceil(3.33) = 4 groups, so 16 characters.
                char[] base64Chars = new char[(int)(Math.Ceiling(bytes.Length / 3d) * 4)];
                Convert.ToBase64CharArray(bytes, 0, bytes.Length, base64Chars, 0);

                return new string(base64Chars);
            }
        }

        /// <summary>
        /// Convert.FromBase64String throws FormatException on text that is not valid Base64, and
        /// ReadObject throws when the XML does not describe an ObjectSync.
        /// </summary>
        public static ObjectSync FromBase64String(string data)
        {
            byte[] bytes = Convert.FromBase64String(data);
            using (MemoryStream ms = new MemoryStream(bytes))
            {
                ms.Position = 0;
                DataContractSerializer dcs = new DataContractSerializer(typeof(ObjectSync));
                return (ObjectSync)dcs.ReadObject(ms);
            }
        }


        #endregion

    }
}
