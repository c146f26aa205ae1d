/*
 * Keeps one call report as a header row plus typed lists of child rows, each row a
 * field-name-to-value dictionary, and nested sub-header reports of the same class, and moves that
 * data between memory and the local SQLite store around an upload. Save writes the header, each
 * child list and then every sub-header through saveRow, which uses getUpdateId to choose between
 * INSERT and UPDATE. After an upload, StampUploadTimeStamp writes the upload time and re-keys
 * mobile ids through UpdateLocalIdWithVaultId, while clearSubmittedFlags and clearFlags reset the
 * new and changed flags and delete task rows. PurgeData and MergeNew compare the report with
 * another copy matched by id, and all of these operations descend into SubHeaderData as well.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SQLite;
using System.Diagnostics;
using SeltaVo.Utils;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using System.Runtime.Serialization;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Models;
using SeltaVo.Settings;
using SeltaVo.Database;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.ValroNor;

namespace SeltaVo.Sync
{
    /// <summary>
    /// The data contract serializer carries only members marked DataMember, which in this class are
    /// Data, the child lists, SubHeaderData, IsSubmit and Success. The purge results and the id
    /// lookup therefore do not travel, and OnDeserialized brings them back empty.
    /// </summary>
    [DataContract()]
    public class CallReport : MobileTransaction
    {
        #region Private/Protected Data Members

        /// <summary>
        /// Header row for call2__v. Save, clearFlags and IsExistingSubmitted read its id with the
        /// indexer, and a header that has an id must also carry the mobile id key, so a report
        /// passed to them needs those keys present.
        /// </summary>
        private Dictionary<string, string> callHeaderData = new Dictionary<string, string>();
        /// <summary>
        /// Nested reports of the same class. Every recursive operation handles this report's own
        /// rows first and then walks this list, so a change made through one call applies at every
        /// nesting level.
        /// </summary>
        private List<CallReport> subHeaderData = new List<CallReport>();
        /// <summary>
        /// One dictionary per child row. Rows are matched across copies and tables by their 'id'
        /// value, and throughout the class an id longer than 20 characters is taken to be a mobile
        /// id rather than a stored one.
        /// </summary>
        private List<Dictionary<string, string>> _sampleData = new List<Dictionary<string, string>>();
        private List<Dictionary<string, string>> _expenseData = new List<Dictionary<string, string>>();
        private List<Dictionary<string, string>> _multiExpenseData = new List<Dictionary<string, string>>();
        private List<Dictionary<string, string>> _discussionData = new List<Dictionary<string, string>>();
        private List<Dictionary<string, string>> _taskData = new List<Dictionary<string, string>>();
        private List<Dictionary<string, string>> _followupTaskData = new List<Dictionary<string, string>>();
        private List<Dictionary<string, string>> _surveyData = new List<Dictionary<string, string>>();
        private List<Dictionary<string, string>> _keyMessageData = new List<Dictionary<string, string>>();
        private List<Dictionary<string, string>> _medicalDiscussions = new List<Dictionary<string, string>>();
        private List<Dictionary<string, string>> _attachmentData = new List<Dictionary<string, string>>();
        /// <summary>
        /// entityName and label are lazy caches in which an empty string means not loaded. A lookup
        /// that returns empty is therefore repeated on every later read.
        /// </summary>
        private string entityName = "";
        private string label = "";
        /// <summary>
        /// Map from a row's mobile id to the id the row takes after upload.
        /// UpdateLocalIdWithVaultId falls back to it when no lookup is passed, and
        /// StampUploadTimeStamp hands it to every sub-header.
        /// </summary>
        public Dictionary<string, string> UploadVaultIdLookUp { get; private set; } = new();

        #region Data Members added for fields/children purge

        /// <summary>
        /// Collection of fields that can be purged on the Parent Call Info
        /// </summary>
        private HashSet<string> _purgedFields = new HashSet<string>();

        /// <summary>
        /// Collection of Child Objects to Purge. Keyed by SObject Name -> IDs of children to delete -> fields that can be purged
        /// </summary>
        private Dictionary<string, Dictionary<string, HashSet<string>>> _purgedChildren = new Dictionary<string, Dictionary<string, HashSet<string>>>();

        #endregion Data Members added for fields/children purge

        /// <summary>
        /// Metadata Provider instance to get object to field type mappings from schema service definition
        /// </summary>
        private IMetadataProvider metadataProvider;

        /// <summary>
        /// Metadata Provider instance
        /// </summary>
        private IMetadataProvider MetadataProvider
        {
            // Resolved from the service locator on first use and then reused. Its DoesFieldExist
            // answer decides whether the update, clear and delete statements also match rows on
            // the mobile id column.
            get { return metadataProvider ?? (metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>()); }
        }

        /// <summary>
        /// Metadata DB Service instance
        /// </summary>
        private IMetadataDbService metadataDbService;

        /// <summary>
        /// Metadata DB Service instance
        /// </summary>
        private IMetadataDbService MetadataDbService
        {
            // Resolved lazily in the same way. It supplies the display names for EntityName and
            // the existence checks saveRow makes before rewriting account and address references.
            get { return metadataDbService ?? (metadataDbService = ServiceLocator.Current.GetInstance<IMetadataDbService>()); }
        }

        #endregion Private/Protected Data Members

        #region Serializable Data Members
        /// <summary>
        /// The data contract serializer creates the object without running constructors or field
        /// initializers, so any collection that was not in the stream is null at this point. Each
        /// one is replaced with an empty instance because Save, the stamping and clearing methods
        /// and the purge code iterate these lists without null checks.
        /// </summary>
        [OnDeserialized()]
        private void OnDeserialized(StreamingContext c)
        {
            if (_sampleData == null)
            {
                _sampleData = new List<Dictionary<string, string>>();
            }
            if (_attachmentData == null)
            {
                _attachmentData = new List<Dictionary<string, string>>();
            }
            if (_expenseData == null)
            {
                _expenseData = new List<Dictionary<string, string>>();
            }
            if (_multiExpenseData == null)
            {
                _multiExpenseData = new List<Dictionary<string, string>>();
            }
            if (_discussionData == null)
            {
                _discussionData = new List<Dictionary<string, string>>();
            }
            if (_taskData == null)
            {
                _taskData = new List<Dictionary<string, string>>();
            }
            if (_surveyData == null)
            {
                _surveyData = new List<Dictionary<string, string>>();
            }
            if (_keyMessageData == null)
            {
                _keyMessageData = new List<Dictionary<string, string>>();
            }
            if (_medicalDiscussions == null)
            {
                _medicalDiscussions = new List<Dictionary<string, string>>();
            }
            if (_followupTaskData == null)
            {
                _followupTaskData = new List<Dictionary<string, string>>();
            }
            if (subHeaderData == null)
            {
                subHeaderData = new List<CallReport>();
            }
            if (callHeaderData == null)
            {
                callHeaderData = new Dictionary<string, string>();
            }

            // The purge collections and the id lookup carry no DataMember attribute, so after
            // deserialization they are always null and always reset here. Purge results from
            // before a round trip are not kept.
            if (_purgedFields == null)
            {
                _purgedFields = new HashSet<string>();
            }

            if (_purgedChildren == null)
            {
                _purgedChildren = new Dictionary<string, Dictionary<string, HashSet<string>>>();
            }

            if(UploadVaultIdLookUp == null)
            {
                UploadVaultIdLookUp = new Dictionary<string, string>();
            }
        }

        /// <summary>
        /// The call2 data for this call report
        /// </summary>
        [DataMember]
        public Dictionary<string, string> Data
        {
            set
            {
                callHeaderData = value;
            }
            get
            {
                return callHeaderData;
            }
        }

        /// <summary>
        /// Header fields that PurgeData found equal to the history copy. The setter accepts null,
        /// which is why PurgeData checks for null before adding to it.
        /// </summary>
        public HashSet<string> PurgedFields
        {
            get => _purgedFields;
            set => _purgedFields = value;
        }

        /// <summary>
        /// Three levels: object name, then child row id, then that row's unchanged fields, filled
        /// by PurgeChild. A row with no entry under its id had no matching row in the history copy.
        /// </summary>
        public Dictionary<string, Dictionary<string, HashSet<string>>> PurgedChildren
        {
            get => _purgedChildren;
            set => _purgedChildren = value;
        }

        /// <summary>
        /// The call2_sample__v data for this call report
        /// </summary>
        [DataMember]
        public List<Dictionary<string, string>> SampleData
        {
            set
            {
                _sampleData = value;
            }
            get
            {
                return _sampleData;
            }
        }

        /// <summary>
        /// The attachment__sys data for this call report
        /// </summary>
        [DataMember]
        public List<Dictionary<string, string>> AttachmentData
        {
            set
            {
                _attachmentData = value;
            }
            get
            {
                return _attachmentData;
            }
        }

        /// <summary>
        /// The call2_expense__v data for this call report
        /// </summary>
        [DataMember]
        public List<Dictionary<string, string>> ExpenseData
        {
            set
            {
                _expenseData = value;
            }
            get
            {
                return _expenseData;
            }
        }

        /// <summary>
        /// The expense__v data for today's multi call expenses.
        /// </summary>
        [DataMember]
        public List<Dictionary<string, string>> MultiExpenseData
        {
            set
            {
                _multiExpenseData = value;
            }
            get
            {
                return _multiExpenseData;
            }
        }

        /// <summary>
        /// The call2_discussion__v data for this call report
        /// </summary>
        [DataMember]
        public List<Dictionary<string, string>> DiscussionData
        {
            set
            {
                _discussionData = value;
            }
            get
            {
                return _discussionData;
            }
        }

        /// <summary>
        /// The Task data for this call report
        /// </summary>
        [DataMember]
        public List<Dictionary<string, string>> TaskData
        {
            set
            {
                _taskData = value;
            }
            get
            {
                return _taskData;
            }
        }

        /// <summary>
        /// The Followup Task data for this call report
        /// </summary>
        [DataMember]
        public List<Dictionary<string, string>> FollowupTaskData
        {
            set
            {
                _followupTaskData = value;
            }
            get
            {
                return _followupTaskData;
            }
        }

        /// <summary>
        /// The call_clickstream__v data for this call report
        /// </summary>
        [DataMember]
        public List<Dictionary<string, string>> SurveyData
        {
            set
            {
                _surveyData = value;
            }
            get
            {
                return _surveyData;
            }
        }

        /// <summary>
        /// The call_key_message__v data for this call report
        /// </summary>
        [DataMember]
        public List<Dictionary<string, string>> KeyMessageData
        {
            set
            {
                _keyMessageData = value;
            }
            get
            {
                return _keyMessageData;
            }
        }

        /// <summary>
        /// The medical_discussion__v data for this call report
        /// </summary>
        [DataMember]
        public List<Dictionary<string, string>> MedicalDiscussions
        {
            set
            {
                _medicalDiscussions = value;
            }
            get
            {
                return _medicalDiscussions;
            }
        }

        /// <summary>
        /// The call sub header data for this call report
        /// </summary>
        [DataMember]
        public List<CallReport> SubHeaderData
        {
            set
            {
                subHeaderData = value;
            }
            get
            {
                return subHeaderData;
            }
        }

        /// <summary>
        /// Property to serialize also subheader data call report properties
        /// </summary>
        [DataMember]
        public override bool Success
        {
            // Reading defers to the base class. Writing also sets each sub-header, and because
            // each child runs this same setter, one assignment reaches every nesting level;
            // clearSubmittedFlags reads this value to decide whether anything is cleared.
            get
            {
                return base.Success;
            }
            set
            {
                base.Success = value;
                // Also set to sub header data kinds
                if (SubHeaderData != null)
                {
                    foreach (CallReport child in SubHeaderData)
                        child.Success = value;
                }
            }
        }

        #endregion Serializable Data Members


        #region Public Interface(s)

        /// <summary>
        /// Get the entity name which is the Name of Account or Medical Event
        /// </summary>
        public string EntityName
        {
            get
            {
                // A non-empty account__v wins; otherwise medical_event__v is used whenever that
                // key exists, even if its value is empty. With neither key, or with an empty
                // lookup result, nothing is cached and the next read queries MetadataDbService
                // again.
                if (string.IsNullOrEmpty(entityName))
                {
                    string id;
                    if (callHeaderData.TryGetValue("account__v", out id) && !string.IsNullOrEmpty(id))
                    {
                        entityName = MetadataDbService.GetObjectNameFromId("account__v", id);
                    }
                    else if (callHeaderData.TryGetValue("medical_event__v", out id))
                    {
                        entityName = MetadataDbService.GetObjectNameFromId("medical_event__v", id);
                    }
                }
                return entityName;
            }
        }

        /// <summary>
        /// Get the label which is the Call Report to Half Day Meeting or Call Report to Evening Dinner
        /// </summary>
        public string Label
        {
            get
            {
                if (string.IsNullOrEmpty(label))
                {
                    // The catalog is read only while label is empty, so text assigned through the
                    // setter is kept, and assigning an empty string brings back the catalog text
                    // on the next read.
                    label = MessageManager.getMessageCatalog( MessageCatalogConstants.MSG_TABLET_CALL_REPORT, MessageCatalogConstants.MSG_CAT_TABLET );
                }
                return label;
            }
            set
            {
                label = value;
            }
        }

        /// <summary>
        /// Determines if call report will be submitted on sync upload.
        /// </summary>
        [DataMember]
        public bool IsSubmit { get => isSubmit; set => isSubmit = value; }

        /// <summary>
        /// Backing field for IsSubmit. Save turns it into call2_status__v = submitted__v, and
        /// StampUploadTimeStamp lets an auto-send stamp a call with error code 501V only when it is
        /// true.
        /// </summary>
        private bool isSubmit = false;

        /// <summary>
        /// Clear the IsNew_vod and IsChanged_vod bits for submitted call reports, missing records or transactions that don't have an error code.
        /// Note that this only ensures that the transaction is not sent again.  The record replacement down load will set the values back properly.
        /// </summary>
        /// <param name="conn"></param>
        public void clearSubmittedFlags(SQLiteConnection conn)
        {
            // Nothing is cleared unless the transaction succeeded. One command serves every
            // statement: its text is replaced and :id rebound for each row, and each failed
            // statement is logged and skipped so the remaining rows still run. The header and each
            // child row are matched on id alone or on id or mobile id, depending on the test
            // below.
            if (Success)
            {
                SQLiteCommand cmd = conn.CreateCommand();
                // The wider match is used only when the id is longer than 20 characters and
                // call2__v has mobile_id__v. Example: a 36-character id with the column present
                // updates rows whose id or mobile id equals it, while a 15-character id updates
                // only the row with that id.
                if (Data != null && Data.ContainsKey("id") && !string.IsNullOrEmpty(Data["id"]) && Data["id"].Length > 20 && this.MetadataProvider.DoesFieldExist("call2__v", "mobile_id__v"))
                {
                    cmd.CommandText = $"Update call2__v set {SObject.FIELD_IS_NEW} = 'false', {SObject.FIELD_IS_CHANGED} = 'false' where {SObject.FIELD_ID} = :id or {SObject.FIELD_MOBILE_ID} = :id";
                }
                else
                {
                    cmd.CommandText = "Update call2__v set " + SObject.FIELD_IS_NEW + " = 'false', " + SObject.FIELD_IS_CHANGED + " = 'false' where " + SObject.FIELD_ID + " = :id";
                }
                // In the wider form the one :id value is compared with both columns, so a row
                // whose id was already replaced but whose mobile_id__v still holds this value is
                // found too.
                cmd.Bind(":id", Data["id"]);
                Logger.Info("SQL", cmd.CommandText);
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    Logger.WriteException("CallReport clearFlags", e);
                }

                // Each child list repeats the header pattern against the table Save writes that
                // list to; an empty list issues no statements.
                foreach (Dictionary<string, string> Sample in SampleData)
                {
                    if (Sample is not null && Sample.ContainsKey("id") && !string.IsNullOrEmpty(Sample["id"]) && Sample["id"].Length > 20 && this.MetadataProvider.DoesFieldExist("call2_sample__v", "mobile_id__v"))
                    {
                        cmd.CommandText = $"Update call2_sample__v set {SObject.FIELD_IS_NEW} = 'false', {SObject.FIELD_IS_CHANGED} = 'false' where {SObject.FIELD_ID} = :id or {SObject.FIELD_MOBILE_ID} = :id";
                    }
                    else
                    {
                        cmd.CommandText = "Update call2_sample__v set " + SObject.FIELD_IS_NEW + " = 'false', " + SObject.FIELD_IS_CHANGED + " = 'false' where " + SObject.FIELD_ID + " = :id";
                    }
                    cmd.Bind(":id", Sample["id"]);

                    Logger.Info("SQL", cmd.CommandText);
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        Logger.WriteException("CallReport clearFlags", e);
                    }
                }

                foreach (var attachment in AttachmentData)
                {
                    // Attachment rows are matched on the attachment id column rather than id, and
                    // the wider form needs only the length test, with no check that mobile_id__v
                    // exists.
                    if (attachment is not null && attachment.ContainsKey("id") && !string.IsNullOrEmpty(attachment["id"]) && attachment["id"].Length > 20)
                    {
                        cmd.CommandText = $"Update {SObject.OBJECT_NAME_ATTACHMENT} set {SObject.FIELD_IS_NEW} = 'false', {SObject.FIELD_IS_CHANGED} = 'false' where {SObject.FIELD_ATTACHMENT_ID} = :id or {SObject.FIELD_MOBILE_ID} = :id";
                    }
                    else
                    {
                        cmd.CommandText = $"Update {SObject.OBJECT_NAME_ATTACHMENT} set {SObject.FIELD_IS_NEW} = 'false', {SObject.FIELD_IS_CHANGED} = 'false' where {SObject.FIELD_ATTACHMENT_ID} = :id";
                    }
                    cmd.Bind(":id", attachment["id"]);
                    Logger.Info("SQL", cmd.CommandText);
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        Logger.WriteException("CallReport clearFlags", e);
                    }
                }

                foreach (Dictionary<string, string> Expense in ExpenseData)
                {
                    if (Expense != null && Expense.ContainsKey("id") && !string.IsNullOrEmpty(Expense["id"]) && Expense["id"].Length > 20 && this.MetadataProvider.DoesFieldExist("call2_expense__v", "mobile_id__v"))
                    {
                        cmd.CommandText = $"Update call2_expense__v set {SObject.FIELD_IS_NEW} = 'false', {SObject.FIELD_IS_CHANGED} = 'false' where {SObject.FIELD_ID} = :id or {SObject.FIELD_MOBILE_ID} = :id";
                    }
                    else
                    {
                        cmd.CommandText = "Update call2_expense__v set " + SObject.FIELD_IS_NEW + " = 'false', " + SObject.FIELD_IS_CHANGED + " = 'false' where " + SObject.FIELD_ID + " = :id";
                    }
                    cmd.Bind(":id", Expense["id"]);


                    Logger.Info("SQL", cmd.CommandText);
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        Logger.WriteException("CallReport clearFlags", e);
                    }
                }

                // Multi-call expense rows live in expense__v, the table Save writes them to, not
                // in call2_expense__v.
                foreach (Dictionary<string, string> MultiExpense in MultiExpenseData)
                {
                    if (MultiExpense != null && MultiExpense.ContainsKey("id") && !string.IsNullOrEmpty(MultiExpense["id"]) && MultiExpense["id"].Length > 20 && this.MetadataProvider.DoesFieldExist("expense__v", "mobile_id__v"))
                    {
                        cmd.CommandText = $"Update expense__v set {SObject.FIELD_IS_NEW} = 'false', {SObject.FIELD_IS_CHANGED} = 'false' where {SObject.FIELD_ID} = :id or {SObject.FIELD_MOBILE_ID} = :id";
                    }
                    else
                    {
                        cmd.CommandText = "Update expense__v set " + SObject.FIELD_IS_NEW + " = 'false', " + SObject.FIELD_IS_CHANGED + " = 'false' where Id = :id";
                    }
                    cmd.Bind(":id", MultiExpense["id"]);
                    Logger.Info("SQL", cmd.CommandText);
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        Logger.WriteException("CallReport clearFlags", e);
                    }
                }

                foreach (Dictionary<string, string> Discussion in DiscussionData)
                {
                    if (Discussion != null && Discussion.ContainsKey("id") && !string.IsNullOrEmpty(Discussion["id"]) && Discussion["id"].Length > 20 && this.MetadataProvider.DoesFieldExist("call2_discussion__v", "mobile_id__v"))
                    {
                        cmd.CommandText = $"Update call2_discussion__v set {SObject.FIELD_IS_NEW} = 'false', {SObject.FIELD_IS_CHANGED} = 'false' where {SObject.FIELD_ID} = :id or {SObject.FIELD_MOBILE_ID} = :id";
                    }
                    else
                    {
                        cmd.CommandText = "Update call2_discussion__v set " + SObject.FIELD_IS_NEW + " = 'false', " + SObject.FIELD_IS_CHANGED + " = 'false' where " + SObject.FIELD_ID + " = :id";
                    }
                    cmd.Bind(":id", Discussion["id"]);

                    Logger.Info("SQL", cmd.CommandText);
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        Logger.WriteException("CallReport clearFlags", e);
                    }
                }

                foreach (Dictionary<string, string> Followup_Task in FollowupTaskData)
                {
                    if (Followup_Task != null && Followup_Task.ContainsKey("id") && !string.IsNullOrEmpty(Followup_Task["id"]) && Followup_Task["id"].Length > 20 && this.MetadataProvider.DoesFieldExist("call_followup_task__v", "mobile_id__v"))
                    {
                        cmd.CommandText = $"Update call_followup_task__v set {SObject.FIELD_IS_NEW} = 'false', {SObject.FIELD_IS_CHANGED} = 'false' where {SObject.FIELD_ID} = :id or {SObject.FIELD_MOBILE_ID} = :id";
                    }
                    else
                    {
                        cmd.CommandText = "Update call_followup_task__v set " + SObject.FIELD_IS_NEW + " = 'false', " + SObject.FIELD_IS_CHANGED + " = 'false' where " + SObject.FIELD_ID + " = :id";
                    }
                    cmd.Bind(":id", Followup_Task["id"]);
                    Logger.Info("SQL", cmd.CommandText);
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        Logger.WriteException("CallReport clearFlags", e);
                    }
                }

                // Task rows are deleted instead of having their flags reset, so a successful
                // upload removes the report's tasks from the local Task table.
                foreach (Dictionary<string, string> Task in TaskData)
                {
                    if (Task != null && Task.ContainsKey("id") && !string.IsNullOrEmpty(Task["id"]) && Task["id"].Length > 20 && this.MetadataProvider.DoesFieldExist("Task", "mobile_id__v"))
                    {
                        cmd.CommandText = $"Delete from Task where {SObject.FIELD_ID} = :id or {SObject.FIELD_MOBILE_ID} = :id";
                    }
                    else
                    {
                        cmd.CommandText = "Delete from Task where " + SObject.FIELD_ID + " = :id";
                    }
                    cmd.Bind(":id", Task["id"]);
                    Logger.Info("SQL", cmd.CommandText);
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        Logger.WriteException("CallReport clearFlags", e);
                    }
                }

                // SurveyData rows are kept in call_clickstream__v, which is where Save stores
                // them.
                foreach (Dictionary<string, string> Survey in SurveyData)
                {
                    if (Survey != null && Survey.ContainsKey("id") && !string.IsNullOrEmpty(Survey["id"]) && Survey["id"].Length > 20 && this.MetadataProvider.DoesFieldExist("call_clickstream__v", "mobile_id__v"))
                    {
                        cmd.CommandText = $"Update call_clickstream__v set {SObject.FIELD_IS_NEW} = 'false', {SObject.FIELD_IS_CHANGED} = 'false' where {SObject.FIELD_ID} = :id or {SObject.FIELD_MOBILE_ID} = :id";
                    }
                    else
                    {
                        cmd.CommandText = "Update call_clickstream__v set " + SObject.FIELD_IS_NEW + " = 'false', " + SObject.FIELD_IS_CHANGED + " = 'false' where " + SObject.FIELD_ID + " = :id";
                    }
                    cmd.Bind(":id", Survey["id"]);
                    Logger.Info("SQL", cmd.CommandText);
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        Logger.WriteException("CallReport clearFlags", e);
                    }
                }

                foreach (Dictionary<string, string> KeyMessage in KeyMessageData)
                {
                    if (KeyMessage != null && KeyMessage.ContainsKey("id") && !string.IsNullOrEmpty(KeyMessage["id"]) && KeyMessage["id"].Length > 20 && this.MetadataProvider.DoesFieldExist("call2_key_message__v", "mobile_id__v"))
                    {
                        cmd.CommandText = $"Update call2_key_message__v set {SObject.FIELD_IS_NEW} = 'false', {SObject.FIELD_IS_CHANGED} = 'false' where {SObject.FIELD_ID} = :id or {SObject.FIELD_MOBILE_ID} = :id";
                    }
                    else
                    {
                        cmd.CommandText = "Update call2_key_message__v set " + SObject.FIELD_IS_NEW + " = 'false', " + SObject.FIELD_IS_CHANGED + " = 'false' where " + SObject.FIELD_ID + " = :id";
                    }
                    cmd.Bind(":id", KeyMessage["id"]);
                    Logger.Info("SQL", cmd.CommandText);
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        Logger.WriteException("CallReport clearFlags", e);
                    }
                }

                // Sub-headers are cleared through clearFlags, which does not test Success itself.
                // It is reached only inside this success branch, and the Success setter has
                // already given every child the same value.
                foreach (CallReport child in SubHeaderData)
                {
                    child.clearFlags(conn);
                }
                // Only this level's command is disposed here; each sub-header's clearFlags creates
                // and disposes its own.
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Stamp the UploadTimeStamp field with the time the transaction was uploaded if successful, or if it is missing on the server and may be sent.
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="TimeStamp"></param>
        /// <param name="groupId"></param>
        /// <param name="syncType"></param>
        /// <param name="bypassCheck"></param>
        /// <param name="vaultIdLookup"></param>
        public void StampUploadTimeStamp(SQLiteConnection conn, string TimeStamp, string groupId, SyncType syncType, bool bypassCheck = false, Dictionary<string,string> vaultIdLookup = null)
        {
            // When RepoSync.ExistingUploadTransaction reports a match for this call's id and the
            // group, the method returns before stamping, after saving a snapshot on a successful
            // run without bypassCheck. Testing groupId first keeps Data's id from being read
            // outside a group.
            if (!string.IsNullOrEmpty(groupId) && RepoSync.ExistingUploadTransaction(conn, Data[SObject.FIELD_ID], groupId))
            {
                //There is already a new entry that occured between the beginning of upload and end of upload. Do not stamp with the previous upload's timestamp.
                if (!bypassCheck && !string.IsNullOrEmpty(groupId) && Success)
                {
                    MobileTransactionUtils.saveCallSpecialObjectHistory(conn, this);
                }
                return;
            }

            //If this is a group sync and the sync was successful save the state of the callord data.
            if (!string.IsNullOrEmpty(groupId) && !bypassCheck && Success)
            {
                // bypassCheck suppresses this snapshot just as it does in the early-return branch
                // above, and a failed transaction never saves one.
                MobileTransactionUtils.saveCallSpecialObjectHistory(conn, this);
            }

            // Stamping runs on bypass, on success, or when the error code is 501V, and for an
            // auto-send that code counts only if this was a submit. Example: AutoSend with 501V
            // and isSubmit false writes nothing; the same code on any other sync type, or on
            // AutoSend with isSubmit true, writes a timestamp.
            if (bypassCheck || Success || (base.ErrorCode != null && base.ErrorCode.Equals("501V")
                && (syncType != SyncType.AutoSend || isSubmit)))                            // For autosend, block reject codes unless this was a submit call
            {
                // With 501V the timestamp becomes empty, so every UPDATE below writes an empty
                // value, and the sub-headers receive the empty value as well.
                if(base.ErrorCode == "501V")
                {
                    //Do not stamp back the timestamp for the entries of the child __lines objects.
                    TimeStamp = string.Empty;
                }
                SQLiteCommand cmd = conn.CreateCommand();
                // :ts is bound once and shared by every statement on this command; only :id is
                // rebound per row.
                cmd.Bind(":ts", TimeStamp);

                try
                {
                    // Same wider-match rule as in clearSubmittedFlags: an id longer than 20
                    // characters and mobile_id__v present on call2__v.
                    if (Data != null && Data.ContainsKey("id") && !string.IsNullOrEmpty(Data["id"]) && Data["id"].Length > 20 && this.MetadataProvider.DoesFieldExist("call2__v", "mobile_id__v"))
                    {
                        cmd.CommandText = $"Update call2__v set {SObject.FIELD_UPLOAD_TIME_STAMP} = :ts where {SObject.FIELD_ID} = :id or {SObject.FIELD_MOBILE_ID} = :id";
                    }
                    else
                    {
                        cmd.CommandText = $"Update call2__v set {SObject.FIELD_UPLOAD_TIME_STAMP} = :ts where {SObject.FIELD_ID} = :id";
                    }
                    cmd.Bind(":id", Data["id"]);
                    cmd.ExecuteNonQuery();

                    // The re-key runs after the stamp because the stamp's where clause uses the
                    // old id; done first, the stamp would find the row only through mobile_id__v.
                    // It sits inside the same try, so a failed stamp also skips the re-key.
                    UpdateLocalIdWithVaultId(conn, SObject.OBJECT_CALL2, Data, vaultIdLookup);
                }
                catch (Exception e)
                {
                    Logger.WriteException("CallReport StampUploadTimeStamp", e);
                }

                foreach (Dictionary<string, string> Sample in SampleData)
                {
                    // Child rows follow the same order, stamp then re-key. A failed stamp is
                    // logged, the re-key for that row is skipped, and the loop goes on with the
                    // next row.
                    if (Sample is not null && Sample.ContainsKey("id") && !string.IsNullOrEmpty(Sample["id"]) && Sample["id"].Length > 20 && this.MetadataProvider.DoesFieldExist("call2_sample__v", "mobile_id__v"))
                    {
                        cmd.CommandText = $"Update call2_sample__v set {SObject.FIELD_UPLOAD_TIME_STAMP} = :ts where {SObject.FIELD_ID} = :id or {SObject.FIELD_MOBILE_ID} = :id";
                    }
                    else
                    {
                        cmd.CommandText = $"Update call2_sample__v set {SObject.FIELD_UPLOAD_TIME_STAMP} = :ts where {SObject.FIELD_ID} = :id";
                    }
                    cmd.Bind(":id", Sample["id"]);

                    Logger.Info("SQL", cmd.CommandText);
                    try
                    {
                        cmd.ExecuteNonQuery();
                        UpdateLocalIdWithVaultId(conn, SObject.OBJECT_CALLSAMPLE, Sample, vaultIdLookup);
                    }
                    catch (Exception e)
                    {
                        Logger.WriteException("CallReport StampUploadTimeStamp", e);
                    }
                }

                foreach (var attachment in AttachmentData)
                {
                    // Attachment rows match on the attachment id column, and the re-key is called
                    // with the literal table name attachment__sys.
                    if (attachment is not null && attachment.ContainsKey("id") && !string.IsNullOrEmpty(attachment["id"]) && attachment["id"].Length > 20)
                    {
                        cmd.CommandText = $"Update {SObject.OBJECT_NAME_ATTACHMENT} set {SObject.FIELD_UPLOAD_TIME_STAMP} = :ts where {SObject.FIELD_ATTACHMENT_ID} = :id or {SObject.FIELD_MOBILE_ID} = :id";
                    }
                    else
                    {
                        cmd.CommandText = $"Update {SObject.OBJECT_NAME_ATTACHMENT} set {SObject.FIELD_UPLOAD_TIME_STAMP} = :ts where {SObject.FIELD_ATTACHMENT_ID} = :id";
                    }
                    cmd.Bind(":id", attachment["id"]);
                    Logger.Info("SQL", cmd.CommandText);
                    try
                    {
                        cmd.ExecuteNonQuery();
                        UpdateLocalIdWithVaultId(conn, "attachment__sys", attachment, vaultIdLookup);
                    }
                    catch (Exception e)
                    {
                        Logger.WriteException("CallReport StampUploadTimeStamp", e);
                    }
                }

                foreach (Dictionary<string, string> Expense in ExpenseData)
                {
                    if (Expense != null && Expense.ContainsKey("id") && !string.IsNullOrEmpty(Expense["id"]) && Expense["id"].Length > 20 && this.MetadataProvider.DoesFieldExist("call2_expense__v", "mobile_id__v"))
                    {
                        cmd.CommandText = $"Update call2_expense__v set {SObject.FIELD_UPLOAD_TIME_STAMP} = :ts where {SObject.FIELD_ID} = :id or {SObject.FIELD_MOBILE_ID} = :id";
                    }
                    else
                    {
                        cmd.CommandText = $"Update call2_expense__v set {SObject.FIELD_UPLOAD_TIME_STAMP} = :ts where {SObject.FIELD_ID} = :id";
                    }
                    cmd.Bind(":id", Expense["id"]);

                    Logger.Info("SQL", cmd.CommandText);
                    try
                    {
                        cmd.ExecuteNonQuery();
                        UpdateLocalIdWithVaultId(conn, SObject.OBJECT_CALLEXPENSE, Expense, vaultIdLookup);
                    }
                    catch (Exception e)
                    {
                        Logger.WriteException("CallReport StampUploadTimeStamp", e);
                    }
                }

                foreach (Dictionary<string, string> MultiExpense in MultiExpenseData)
                {
                    if (MultiExpense != null && MultiExpense.ContainsKey("id") && !string.IsNullOrEmpty(MultiExpense["id"]) && MultiExpense["id"].Length > 20 && this.MetadataProvider.DoesFieldExist("expense__v", "mobile_id__v"))
                    {
                        cmd.CommandText = $"Update expense__v set {SObject.FIELD_UPLOAD_TIME_STAMP} = :ts where {SObject.FIELD_ID} = :id or {SObject.FIELD_MOBILE_ID} = :id";
                    }
                    else
                    {
                        cmd.CommandText = $"Update expense__v set {SObject.FIELD_UPLOAD_TIME_STAMP} = :ts where {SObject.FIELD_ID} = :id";
                    }
                    cmd.Bind(":id", MultiExpense["id"]);
                    Logger.Info("SQL", cmd.CommandText);
                    try
                    {
                        cmd.ExecuteNonQuery();
                        UpdateLocalIdWithVaultId(conn, SObject.OBJECT_EXPENSE, MultiExpense, vaultIdLookup);
                    }
                    catch (Exception e)
                    {
                        Logger.WriteException("CallReport StampUploadTimeStamp", e);
                    }
                }

                foreach (Dictionary<string, string> Discussion in DiscussionData)
                {
                    if (Discussion != null && Discussion.ContainsKey("id") && !string.IsNullOrEmpty(Discussion["id"]) && Discussion["id"].Length > 20 && this.MetadataProvider.DoesFieldExist("call2_discussion__v", "mobile_id__v"))
                    {
                        cmd.CommandText = $"Update call2_discussion__v set {SObject.FIELD_UPLOAD_TIME_STAMP} = :ts where {SObject.FIELD_ID} = :id or {SObject.FIELD_MOBILE_ID} = :id";
                    }
                    else
                    {
                        cmd.CommandText = $"Update call2_discussion__v set {SObject.FIELD_UPLOAD_TIME_STAMP} = :ts where {SObject.FIELD_ID} = :id";
                    }
                    cmd.Bind(":id", Discussion["id"]);

                    Logger.Info("SQL", cmd.CommandText);
                    try
                    {
                        cmd.ExecuteNonQuery();
                        UpdateLocalIdWithVaultId(conn, SObject.OBJECT_CALLDISCUSSION, Discussion, vaultIdLookup);
                    }
                    catch (Exception e)
                    {
                        Logger.WriteException("CallReport StampUploadTimeStamp", e);
                    }
                }

                foreach (Dictionary<string, string> Followup_Task in FollowupTaskData)
                {
                    if (Followup_Task != null && Followup_Task.ContainsKey("id") && !string.IsNullOrEmpty(Followup_Task["id"]) && Followup_Task["id"].Length > 20 && this.MetadataProvider.DoesFieldExist("call_followup_task__v", "mobile_id__v"))
                    {
                        cmd.CommandText = $"Update call_followup_task__v set {SObject.FIELD_UPLOAD_TIME_STAMP} = :ts where {SObject.FIELD_ID} = :id or {SObject.FIELD_MOBILE_ID} = :id";
                    }
                    else
                    {
                        cmd.CommandText = $"Update call_followup_task__v set {SObject.FIELD_UPLOAD_TIME_STAMP} = :ts where {SObject.FIELD_ID} = :id";
                    }
                    cmd.Bind(":id", Followup_Task["id"]);
                    Logger.Info("SQL", cmd.CommandText);
                    try
                    {
                        cmd.ExecuteNonQuery();
                        UpdateLocalIdWithVaultId(conn, SObject.OBJECT_CALLFOLLOWUPTASK, Followup_Task, vaultIdLookup);
                    }
                    catch (Exception e)
                    {
                        Logger.WriteException("CallReport StampUploadTimeStamp", e);
                    }
                }

                foreach (Dictionary<string, string> Survey in SurveyData)
                {
                    if (Survey != null && Survey.ContainsKey("id") && !string.IsNullOrEmpty(Survey["id"]) && Survey["id"].Length > 20 && this.MetadataProvider.DoesFieldExist("call_clickstream__v", "mobile_id__v"))
                    {
                        cmd.CommandText = $"Update call_clickstream__v set {SObject.FIELD_UPLOAD_TIME_STAMP} = :ts where {SObject.FIELD_ID} = :id or {SObject.FIELD_MOBILE_ID} = :id";
                    }
                    else
                    {
                        cmd.CommandText = $"Update call_clickstream__v set {SObject.FIELD_UPLOAD_TIME_STAMP} = :ts where {SObject.FIELD_ID} = :id";
                    }
                    cmd.Bind(":id", Survey["id"]);
                    Logger.Info("SQL", cmd.CommandText);
                    try
                    {
                        cmd.ExecuteNonQuery();
                        UpdateLocalIdWithVaultId(conn, SObject.OBJECT_CALL_CLICKSTREAM, Survey, vaultIdLookup);
                    }
                    catch (Exception e)
                    {
                        Logger.WriteException("CallReport StampUploadTimeStamp", e);
                    }
                }

                foreach (Dictionary<string, string> KeyMessage in KeyMessageData)
                {
                    if (KeyMessage != null && KeyMessage.ContainsKey("id") && !string.IsNullOrEmpty(KeyMessage["id"]) && KeyMessage["id"].Length > 20 && this.MetadataProvider.DoesFieldExist("call2_key_message__v", "mobile_id__v"))
                    {
                        cmd.CommandText = $"Update call2_key_message__v set {SObject.FIELD_UPLOAD_TIME_STAMP} = :ts where {SObject.FIELD_ID} = :id or {SObject.FIELD_MOBILE_ID} = :id";
                    }
                    else
                    {
                        cmd.CommandText = $"Update call2_key_message__v set {SObject.FIELD_UPLOAD_TIME_STAMP} = :ts where {SObject.FIELD_ID} = :id";
                    }
                    cmd.Bind(":id", KeyMessage["id"]);
                    Logger.Info("SQL", cmd.CommandText);
                    try
                    {
                        cmd.ExecuteNonQuery();
                        UpdateLocalIdWithVaultId(conn, SObject.OBJECT_CALLKEYMESSAGE, KeyMessage, vaultIdLookup);
                    }
                    catch (Exception e)
                    {
                        Logger.WriteException("CallReport StampUploadTimeStamp", e);
                    }
                }

                // Medical discussions are stamped and re-keyed like the other child lists.
                foreach (Dictionary<string, string> MedicalDiscussion in MedicalDiscussions)
                {
                    if (MedicalDiscussion != null && MedicalDiscussion.ContainsKey("id") && !string.IsNullOrEmpty(MedicalDiscussion["id"]) && MedicalDiscussion["id"].Length > 20 && this.MetadataProvider.DoesFieldExist("medical_discussion__v", "mobile_id__v"))
                    {
                        cmd.CommandText = $"Update medical_discussion__v set {SObject.FIELD_UPLOAD_TIME_STAMP} = :ts where {SObject.FIELD_ID} = :id or {SObject.FIELD_MOBILE_ID} = :id";
                    }
                    else
                    {
                        cmd.CommandText = $"Update medical_discussion__v set {SObject.FIELD_UPLOAD_TIME_STAMP} = :ts where {SObject.FIELD_ID} = :id";
                    }
                    cmd.Bind(":id", MedicalDiscussion["id"]);
                    Logger.Info("SQL", cmd.CommandText);
                    try
                    {
                        cmd.ExecuteNonQuery();
                        UpdateLocalIdWithVaultId(conn, SObject.OBJECT_MEDICAL_DISCUSSION, MedicalDiscussion, vaultIdLookup);
                    }
                    catch (Exception e)
                    {
                        Logger.WriteException("CallReport StampUploadTimeStamp", e);
                    }
                }

                // Sub-headers get an empty groupId, so they skip the pending-transaction check and
                // the snapshot. They take the possibly blanked TimeStamp and receive this report's
                // UploadVaultIdLookUp rather than the vaultIdLookup argument.
                foreach (CallReport child in SubHeaderData)
                {
                    child.StampUploadTimeStamp(conn, TimeStamp, string.Empty, syncType, bypassCheck, UploadVaultIdLookUp);
                }
            }
        }

        /// <summary>
        /// Update id field in localDB and DeleteTracking_vod with new id generated by vault
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="objectName"></param>
        /// <param name="data"></param>
        /// <param name="vaultIdLookup"></param>
        private void UpdateLocalIdWithVaultId(SQLiteConnection conn, string objectName, Dictionary<string, string> data, Dictionary<string, string> vaultIdLookup)
        {
            try
            {
                // Only ids that SObject.IsMobileID accepts are re-keyed; a row with no id, or with
                // an id it rejects, is left unchanged.
                string id = data.GetValueOrDefault(SObject.FIELD_ID);
                if(id.IsNothing(true) || !SObject.IsMobileID(id))
                {
                    return;
                }

                // A non-null vaultIdLookup takes precedence over UploadVaultIdLookUp, and an id
                // with no mapping means nothing changes. Example: with a lookup mapping the row's
                // mobile id M to V, the row's id becomes V.
                string vaultId = vaultIdLookup is null ? UploadVaultIdLookUp.GetValueOrDefault(id) : vaultIdLookup.GetValueOrDefault(id);
                if (vaultId.IsNothing(true))
                {
                    return;
                }

                SQLiteCommand cmd = conn.CreateCommand();
                cmd.Bind(":vaultId", vaultId);
                cmd.Bind(":id", id);
                // For attachments the attachment id column is rewritten to the same value, so the
                // attachment-id matches used by the stamping and clearing code find the row under
                // its new id.
                if (objectName == SObject.OBJECT_NAME_ATTACHMENT)
                {
                    cmd.CommandText = $"Update {objectName} set {SObject.FIELD_ID} = :vaultId, {SObject.FIELD_ATTACHMENT_ID} = :vaultId where {SObject.FIELD_ID} = :id";
                }
                else
                {
                    cmd.CommandText = $"Update {objectName} set {SObject.FIELD_ID} = :vaultId where {SObject.FIELD_ID} = :id";
                }
                cmd.ExecuteNonQuery();

                // DeleteTracking_vod is touched only when that table exists, and its rows recorded
                // under the old id are given the new one. The method logs and absorbs any error,
                // so a failed re-key does not stop the caller's loop.
                if(DatabaseFunc.IsTableExisting(conn, "DeleteTracking_vod"))
                {
                    cmd.CommandText = $"Update DeleteTracking_vod set {SObject.FIELD_ID} = :vaultId where {SObject.FIELD_ID} = :id";
                    cmd.ExecuteNonQuery();
                }
                
            }
            catch (Exception e)
            {
                Logger.WriteException("UpdateLocalIdWithVaultId", e);
            }
        }
        
        /// <summary>
        /// Clears the new and changed flags of this report's header and child rows and deletes its
        /// Task rows, without testing Success. clearSubmittedFlags calls it for each sub-header,
        /// and it recurses through its own sub-headers in turn.
        /// </summary>
        public void clearFlags(SQLiteConnection conn)
        {
            SQLiteCommand cmd = conn.CreateCommand();
            if (Data != null && Data.ContainsKey("id") && !string.IsNullOrEmpty(Data["id"]) && Data["id"].Length > 20 && this.MetadataProvider.DoesFieldExist("call2__v", "mobile_id__v"))
            {
                cmd.CommandText = $"Update call2__v set {SObject.FIELD_IS_NEW} = 'false', {SObject.FIELD_IS_CHANGED} = 'false' where {SObject.FIELD_ID} = :id or {SObject.FIELD_MOBILE_ID} = :id";
            }
            else
            {
                cmd.CommandText = "Update call2__v set " + SObject.FIELD_IS_NEW + " = 'false', " + SObject.FIELD_IS_CHANGED + " = 'false' where " + SObject.FIELD_ID + " = :id";
            }
            // The header must be present with an 'id' key, since its value is bound here whichever
            // command text was chosen.
            cmd.Bind(":id", Data["id"]);
            Logger.Info("SQL", cmd.CommandText);
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Logger.WriteException("CallReport clearFlags", e);
            }

            foreach (Dictionary<string, string> Sample in SampleData)
            {
                if (Sample is not null && Sample.ContainsKey("id") && !string.IsNullOrEmpty(Sample["id"]) && Sample["id"].Length > 20 && this.MetadataProvider.DoesFieldExist("call2_sample__v", "mobile_id__v"))
                {
                    cmd.CommandText = $"Update call2_sample__v set {SObject.FIELD_IS_NEW} = 'false', {SObject.FIELD_IS_CHANGED} = 'false' where {SObject.FIELD_ID} = :id or {SObject.FIELD_MOBILE_ID} = :id";
                }
                else
                {
                    cmd.CommandText = "Update call2_sample__v set " + SObject.FIELD_IS_NEW + " = 'false', " + SObject.FIELD_IS_CHANGED + " = 'false' where " + SObject.FIELD_ID + " = :id";
                }
                cmd.Bind(":id", Sample["id"]);

                Logger.Info("SQL", cmd.CommandText);
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    Logger.WriteException("CallReport clearFlags", e);
                }
            }

            foreach (var attachment in AttachmentData)
            {
                if (attachment is not null && attachment.ContainsKey("id") && !string.IsNullOrEmpty(attachment["id"]) && attachment["id"].Length > 20)
                {
                    cmd.CommandText = $"Update {SObject.OBJECT_NAME_ATTACHMENT} set {SObject.FIELD_IS_NEW} = 'false', {SObject.FIELD_IS_CHANGED} = 'false' where {SObject.FIELD_ATTACHMENT_ID} = :id or {SObject.FIELD_MOBILE_ID} = :id";
                }
                else
                {
                    cmd.CommandText = $"Update {SObject.OBJECT_NAME_ATTACHMENT} set {SObject.FIELD_IS_NEW} = 'false', {SObject.FIELD_IS_CHANGED} = 'false' where {SObject.FIELD_ATTACHMENT_ID} = :id";
                }
                cmd.Bind(":id", attachment["id"]);
                Logger.Info("SQL", cmd.CommandText);
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    Logger.WriteException("CallReport clearFlags", e);
                }
            }

            foreach (Dictionary<string, string> Expense in ExpenseData)
            {
                if (Expense != null && Expense.ContainsKey("id") && !string.IsNullOrEmpty(Expense["id"]) && Expense["id"].Length > 20 && this.MetadataProvider.DoesFieldExist("call2_expense__v", "mobile_id__v"))
                {
                    cmd.CommandText = $"Update call2_expense__v set {SObject.FIELD_IS_NEW} = 'false', {SObject.FIELD_IS_CHANGED} = 'false' where {SObject.FIELD_ID} = :id or {SObject.FIELD_MOBILE_ID} = :id";
                }
                else
                {
                    cmd.CommandText = "Update call2_expense__v set " + SObject.FIELD_IS_NEW + " = 'false', " + SObject.FIELD_IS_CHANGED + " = 'false' where " + SObject.FIELD_ID + " = :id";
                }
                cmd.Bind(":id", Expense["id"]);


                Logger.Info("SQL", cmd.CommandText);
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    Logger.WriteException("CallReport clearFlags", e);
                }
            }

            foreach (Dictionary<string, string> MultiExpense in MultiExpenseData)
            {
                if (MultiExpense != null && MultiExpense.ContainsKey("id") && !string.IsNullOrEmpty(MultiExpense["id"]) && MultiExpense["id"].Length > 20 && this.MetadataProvider.DoesFieldExist("expense__v", "mobile_id__v"))
                {
                    cmd.CommandText = $"Update expense__v set {SObject.FIELD_IS_NEW} = 'false', {SObject.FIELD_IS_CHANGED} = 'false' where {SObject.FIELD_ID} = :id or {SObject.FIELD_MOBILE_ID} = :id";
                }
                else
                {
                    cmd.CommandText = "Update expense__v set " + SObject.FIELD_IS_NEW + " = 'false', " + SObject.FIELD_IS_CHANGED + " = 'false' where " + SObject.FIELD_ID + " = :id";
                }
                cmd.Bind(":id", MultiExpense["id"]);
                Logger.Info("SQL", cmd.CommandText);
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    Logger.WriteException("CallReport clearFlags", e);
                }
            }

            foreach (Dictionary<string, string> Discussion in DiscussionData)
            {
                if (Discussion != null && Discussion.ContainsKey("id") && !string.IsNullOrEmpty(Discussion["id"]) && Discussion["id"].Length > 20 && this.MetadataProvider.DoesFieldExist("call2_discussion__v", "mobile_id__v"))
                {
                    cmd.CommandText = $"Update call2_discussion__v set {SObject.FIELD_IS_NEW} = 'false', {SObject.FIELD_IS_CHANGED} = 'false' where {SObject.FIELD_ID} = :id or {SObject.FIELD_MOBILE_ID} = :id";
                }
                else
                {
                    cmd.CommandText = "Update call2_discussion__v set " + SObject.FIELD_IS_NEW + " = 'false', " + SObject.FIELD_IS_CHANGED + " = 'false' where " + SObject.FIELD_ID + " = :id";
                }
                cmd.Bind(":id", Discussion["id"]);

                Logger.Info("SQL", cmd.CommandText);
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    Logger.WriteException("CallReport clearFlags", e);
                }
            }

            foreach (Dictionary<string, string> Followup_Task in FollowupTaskData)
            {
                if (Followup_Task != null && Followup_Task.ContainsKey("id") && !string.IsNullOrEmpty(Followup_Task["id"]) && Followup_Task["id"].Length > 20 && this.MetadataProvider.DoesFieldExist("call_followup_task__v", "mobile_id__v"))
                {
                    cmd.CommandText = $"Update call_followup_task__v set {SObject.FIELD_IS_NEW} = 'false', {SObject.FIELD_IS_CHANGED} = 'false' where {SObject.FIELD_ID} = :id or {SObject.FIELD_MOBILE_ID} = :id";
                }
                else
                {
                    cmd.CommandText = "Update call_followup_task__v set " + SObject.FIELD_IS_NEW + " = 'false', " + SObject.FIELD_IS_CHANGED + " = 'false' where " + SObject.FIELD_ID + " = :id";
                }
                cmd.Bind(":id", Followup_Task["id"]);
                Logger.Info("SQL", cmd.CommandText);
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    Logger.WriteException("CallReport clearFlags", e);
                }
            }

            foreach (Dictionary<string, string> Survey in SurveyData)
            {
                if (Survey != null && Survey.ContainsKey("id") && !string.IsNullOrEmpty(Survey["id"]) && Survey["id"].Length > 20 && this.MetadataProvider.DoesFieldExist("call_clickstream__v", "mobile_id__v"))
                {
                    cmd.CommandText = $"Update call_clickstream__v set {SObject.FIELD_IS_NEW} = 'false', {SObject.FIELD_IS_CHANGED} = 'false' where {SObject.FIELD_ID} = :id or {SObject.FIELD_MOBILE_ID} = :id";
                }
                else
                {
                    cmd.CommandText = "Update call_clickstream__v set " + SObject.FIELD_IS_NEW + " = 'false', " + SObject.FIELD_IS_CHANGED + " = 'false' where " + SObject.FIELD_ID + " = :id";
                }
                cmd.Bind(":id", Survey["id"]);
                Logger.Info("SQL", cmd.CommandText);
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    Logger.WriteException("CallReport clearFlags", e);
                }
            }

            // As in clearSubmittedFlags, task rows are deleted rather than flagged.
            foreach (Dictionary<string, string> Task in TaskData)
            {
                if (Task != null && Task.ContainsKey("id") && !string.IsNullOrEmpty(Task["id"]) && Task["id"].Length > 20 && this.MetadataProvider.DoesFieldExist("Task", "mobile_id__v"))
                {
                    cmd.CommandText = $"Delete from Task where {SObject.FIELD_ID} = :id or {SObject.FIELD_MOBILE_ID} = :id";
                }
                else
                {
                    cmd.CommandText = "Delete from Task where " + SObject.FIELD_ID + " = :id";
                }
                cmd.Bind(":id", Task["id"]);
                Logger.Info("SQL", cmd.CommandText);
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    Logger.WriteException("CallReport clearFlags", e);
                }
            }

            foreach (Dictionary<string, string> KeyMessage in KeyMessageData)
            {
                if (KeyMessage != null && KeyMessage.ContainsKey("id") && !string.IsNullOrEmpty(KeyMessage["id"]) && KeyMessage["id"].Length > 20 && this.MetadataProvider.DoesFieldExist("call2_key_message__v", "mobile_id__v"))
                {
                    cmd.CommandText = $"Update call2_key_message__v set {SObject.FIELD_IS_NEW} = 'false', {SObject.FIELD_IS_CHANGED} = 'false' where {SObject.FIELD_ID} = :id or {SObject.FIELD_MOBILE_ID} = :id";
                }
                else
                {
                    cmd.CommandText = "Update call2_key_message__v set " + SObject.FIELD_IS_NEW + " = 'false', " + SObject.FIELD_IS_CHANGED + " = 'false' where " + SObject.FIELD_ID + " = :id";
                }
                cmd.Bind(":id", KeyMessage["id"]);
                Logger.Info("SQL", cmd.CommandText);
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    Logger.WriteException("CallReport clearFlags", e);
                }
            }

            // Recursion covers every nesting level; each level creates and disposes its own
            // command.
            foreach (CallReport child in SubHeaderData)
            {
                child.clearFlags(conn);
            }
            cmd.Dispose();
        }

        /// <summary>
        /// Save call report to the database
        /// </summary>
        /// <param name="conn"></param>
        /// <returns></returns>
        public bool Save(SQLiteConnection conn)
        {
            // A call already stored as submitted from mobile is not written again. Its
            // ErrorList_vod entry is removed and its failed sync log entries are marked
            // successful, and true is returned so the caller treats the save as complete.
            if (IsExistingSubmitted(conn))
            {
                // Was the call report created offline? If so, delete all existing transactions.
                if (callHeaderData["id"]?.Equals(callHeaderData[SObject.FIELD_MOBILE_ID]) ?? false)
                {
                    CallDataUtils.DeleteCallChildren(callHeaderData[SObject.FIELD_ID], conn);
                    CallDataUtils.DeleteRelatedCallData(conn, callHeaderData[SObject.FIELD_ID]);
                }
                SQLiteCommand cmd = conn.CreateCommand();
                // The SyncLog_vod update matches either id and only rows whose Status equals the
                // localized error text, setting the localized success text and an empty message.
                // Both statements share one command, any failure is ignored, and true is returned
                // either way.
                cmd.CommandText = "Delete from ErrorList_vod where id = :id";
                cmd.Bind(":id", callHeaderData[SObject.FIELD_ID]);
                try
                {
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "Update SyncLog_vod set Status = :successStatus, Message='' " +
                        "where Status = :errorStatus and (id = :id or id = :mobileId)";
                    cmd.Bind(":successStatus", MessageManager.getMessageCatalog(conn, MessageCatalogConstants.MSG_COMMON_SUCCESS, MessageCatalogConstants.MSG_CAT_COMMON));
                    cmd.Bind(":errorStatus", MessageManager.getMessageCatalog(conn, MessageCatalogConstants.MSG_COMMON_ERROR, MessageCatalogConstants.MSG_CAT_COMMON));
                    cmd.Bind(":mobileId", callHeaderData[SObject.FIELD_MOBILE_ID]);
                    cmd.ExecuteNonQuery();
                }
                catch (Exception)
                {
                }
                finally
                {
                    cmd.Dispose();
                }
                return true;
            }

            if (isSubmit)
            {
                // isSubmit overrides whatever status the header held before it is written.
                callHeaderData["call2_status__v"] = "submitted__v";
            }

            // Ensure created_by field is filled.
            if (!callHeaderData.ContainsKey("created_by__v"))
            {
                // created_by__v defaults to the current user id, or an empty string when there is
                // no user info; an existing key is kept even if its value is empty.
                callHeaderData.Add("created_by__v", MetadataProvider.GetUserInfo()?.userId ?? string.Empty);
            }

            // The header is written first, then each child list in a fixed order, then the
            // sub-headers. The first row that fails returns false at once, and rows already
            // written by earlier steps are not undone here.
            if (!saveRow(conn, SObject.OBJECT_CALL2, callHeaderData))
            {
                return false;
            }

            foreach (Dictionary<string, string> rowData in _sampleData)
            {
                if (!saveRow(conn, SObject.OBJECT_CALLSAMPLE, rowData))
                {
                    return false;
                }
            }

            foreach (Dictionary<string, string> rowData in _expenseData)
            {
                if (!saveRow(conn, SObject.OBJECT_CALLEXPENSE, rowData))
                {
                    return false;
                }
            }

            // Multi-call expenses are saved to expense__v, the table the stamping and clearing
            // code later updates for them.
            foreach (Dictionary<string, string> rowData in _multiExpenseData)
            {
                if (!saveRow(conn, SObject.OBJECT_EXPENSE, rowData))
                {
                    return false;
                }
            }

            foreach (Dictionary<string, string> rowData in _discussionData)
            {
                if (!saveRow(conn, SObject.OBJECT_CALLDISCUSSION, rowData))
                {
                    return false;
                }
            }

            // Task rows written here are the ones clearSubmittedFlags deletes after a successful
            // upload.
            foreach (Dictionary<string, string> rowData in _taskData)
            {
                if (!saveRow(conn, SObject.OBJECT_TASK, rowData))
                {
                    return false;
                }
            }

            foreach (Dictionary<string, string> rowData in _surveyData)
            {
                if (!saveRow(conn, SObject.OBJECT_CALL_CLICKSTREAM, rowData))
                {
                    return false;
                }
            }

            foreach (Dictionary<string, string> rowData in _attachmentData)
            {
                // Attachments are written under the literal table name attachment__sys.
                if (!saveRow(conn, "attachment__sys", rowData))
                {
                    return false;
                }
            }

            foreach (Dictionary<string, string> rowData in _keyMessageData)
            {
                if (!saveRow(conn, SObject.OBJECT_CALLKEYMESSAGE, rowData))
                {
                    return false;
                }
            }
            foreach (Dictionary<string, string> rowData in _medicalDiscussions)
            {
                if (!saveRow(conn, SObject.OBJECT_MEDICAL_DISCUSSION, rowData))
                {
                    return false;
                }
            }
            foreach (Dictionary<string, string> rowData in _followupTaskData)
            {
                if (!saveRow(conn, SObject.OBJECT_CALLFOLLOWUPTASK, rowData))
                {
                    return false;
                }
            }

            // Each sub-header runs the full Save, including its own submitted check, so a child
            // already submitted from mobile is not rewritten while its siblings still are.
            foreach (CallReport childReport in subHeaderData)
            {
                if (!childReport.Save(conn))
                {
                    return false;
                }
            }

            return true;
        }

        private bool IsExistingSubmitted(SQLiteConnection conn)
        {
            var existingSubmitted = false;
            // Returns false at once when the header has no id.
            if (!callHeaderData.ContainsKey(SObject.FIELD_ID))
            {
                return existingSubmitted;
            }

            string id = callHeaderData[SObject.FIELD_ID];
            // At this point the header needs a mobile id key; an empty value switches the lookup
            // to the id column.
            string mobileId = callHeaderData[SObject.FIELD_MOBILE_ID];

            var cmd = conn.CreateCommand();
            // Either way the stored row must have call2_status__v submitted__v and
            // submitted_by_mobile__v 'true'. Example: an empty mobile id and a stored submitted
            // row with the same id give true.
            if (mobileId.Length == 0)
            {
                cmd.CommandText = $"Select {SObject.FIELD_ID} from {SObject.OBJECT_CALL2} where {SObject.FIELD_ID} = :id and call2_status__v='submitted__v' and submitted_by_mobile__v='true'";
                cmd.Bind(":id", id);
            }
            else
            {
                cmd.CommandText = $"Select {SObject.FIELD_ID} from {SObject.OBJECT_CALL2} where {SObject.FIELD_MOBILE_ID} = :mobileId and call2_status__v='submitted__v' and submitted_by_mobile__v='true'";
                cmd.Bind(":mobileId", mobileId);
            }

            try
            {
                // Any query error is ignored and leaves the result false, so Save goes on and
                // writes the rows.
                using (var rdr = cmd.ExecuteReader(false))
                {
                    if (rdr.Read())
                    {
                        existingSubmitted = true;
                    }
                }
            }
            catch (Exception) { /* Ignore this exception */ }

            return existingSubmitted;
        }

        /// <summary>
        /// Save one row of the call report to the database
        /// </summary>
        /// <param name="conn"></param>
        /// <returns></returns>
        private bool saveRow(SQLiteConnection conn, string objectType, Dictionary<string, string> row)
        {
            // A row without an id makes Save fail. A row with a mobile id key is always written;
            // without that key, an id longer than 20 characters becomes the mobile id, and a
            // shorter one returns true without touching the table. Example: an 18-character id and
            // no mobile id key means the row is skipped but Save continues.
            if (!row.ContainsKey(SObject.FIELD_ID))
            {
                return false;
            }
            string id = row[SObject.FIELD_ID];
            string mobile_id = "";
            if (row.ContainsKey(SObject.FIELD_MOBILE_ID))
            {
                mobile_id = row[SObject.FIELD_MOBILE_ID];
            }
            else
            {
                // Check if id is temp (mobile)
                if (id.Length > 20)                         // The id may contain the mobile id or ''
                {                                           // If this is a proper ID of a new record (containing a mobile id where the 'true' vault id is always set otherwise)
                    mobile_id = id;
                }
                else
                {                                           // If this is a proper ID of a existing record, there is no need to set the mobile_id and no need to save/sync the transaction 
                    return true;
                }
            }

            SQLiteCommand cmd = conn.CreateCommand();

            // null means neither id nor mobile id was found, or the lookup failed, and leads to an
            // INSERT; any other value is a stored id and leads to an UPDATE.
            string updateId = getUpdateId(conn, objectType, id, mobile_id);
            if (updateId == null)
            {
                // Only true if both id and mobile_id don't exist in the database.
                // So create a new row.
                //Insert the row
                StringBuilder s1 = new StringBuilder("Insert into " + objectType + " (");
                StringBuilder s2 = new StringBuilder(" values (");
                // Columns and parameters share one counter that advances only for fields
                // IsFieldValidForSObject accepts, so placeholders stay consecutive. Example: row
                // {id, name, x} with x rejected gives columns id and name with values :1 and :2.
                int i = 0;
                foreach (KeyValuePair<string, string> pair in row)
                {
                    if (MobileTransactionUtils.IsFieldValidForSObject(objectType, pair.Key, conn))
                    {
                        i++;
                        if (i > 1)
                        {
                            s1.Append(",");
                            s2.Append(",");
                        }
                        // Insert column names pass through DBUtils.Esc, and every value is bound
                        // as a parameter, with null written as an empty string.
                        s1.Append(DBUtils.Esc(pair.Key));
                        s2.Append(":" + i.ToString());
                        if (pair.Key.Equals("account__v") || pair.Key.Equals("entity_reference_id__v"))
                        {
                            // An account reference that is not an existing account id is treated
                            // as a mobile id and replaced by the stored account's id when one is
                            // found; if none is found, or the value is empty, the original is
                            // bound unchanged. entity_reference_id__v is resolved against accounts
                            // the same way.
                            if (!string.IsNullOrEmpty(pair.Value) && !MetadataDbService.DoesObjectExist("account__v", pair.Value))
                            {
                                string referencedId = MobileTransactionUtils.getIdFromMobileId("account__v", pair.Value, conn);
                                if (!string.IsNullOrEmpty(referencedId))
                                {
                                    cmd.Bind(":" + i.ToString(), referencedId);
                                }
                                else
                                {
                                    cmd.Bind(":" + i.ToString(), pair.Value ?? string.Empty);
                                }
                            }
                            else
                            {
                                cmd.Bind(":" + i.ToString(), pair.Value ?? string.Empty);
                            }
                        }
                        else if (pair.Key.Equals("parent_address__v"))
                        {
                            // Parent addresses get the same resolution against address__v.
                            if (!string.IsNullOrEmpty(pair.Value) && !MetadataDbService.DoesObjectExist("address__v", pair.Value))
                            {
                                string referencedId = MobileTransactionUtils.getIdFromMobileId("address__v", pair.Value, conn);
                                if (!string.IsNullOrEmpty(referencedId))
                                {
                                    cmd.Bind(":" + i.ToString(), referencedId);
                                }
                                else
                                {
                                    cmd.Bind(":" + i.ToString(), pair.Value ?? string.Empty);
                                }
                            }
                            else
                            {
                                cmd.Bind(":" + i.ToString(), pair.Value ?? string.Empty);
                            }
                        }
                        else
                        {
                            cmd.Bind(":" + i.ToString(), pair.Value ?? string.Empty);
                        }
                    }
                }
                // A new call2 row without parent_call__v gets that column explicitly as an empty
                // string, using the next placeholder number, instead of leaving it to the table
                // default.
                if(objectType.Equals(SObject.OBJECT_CALL2) && !row.ContainsKey("parent_call__v"))
                {
                    i++;
                    if (i > 1)
                    {
                        s1.Append(",");
                        s2.Append(",");
                    }
                    s1.Append("parent_call__v");
                    s2.Append(":" + i.ToString());
                    cmd.Bind(":" + i.ToString(), "");
                }
                s2.Append(")");
                // The result has the shape Insert into table (c1,c2) values (:1,:2).
                s1.Append(")").Append(s2);
                cmd.CommandText = s1.ToString();

                Logger.Info("SQL", cmd.CommandText);
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    // Insert errors are logged with message and stack trace and return false,
                    // which stops Save.
                    Logger.Error("CallReport saveRow", e.Message);
                    Logger.Info("CallReport saveRow", e.StackTrace);
                    return false;
                }
            }
            else
            {
                //Update the row
                StringBuilder s1 = new StringBuilder("Update " + objectType + " SET ");
                // Same consecutive numbering as the insert: each accepted field becomes key=:n in
                // the SET list, and the same reference resolution applies.
                int i = 0;
                foreach (KeyValuePair<string, string> pair in row)
                {
                    if (MobileTransactionUtils.IsFieldValidForSObject(objectType, pair.Key, conn))
                    {
                        i++;
                        if (i > 1)
                        {
                            s1.Append(",");
                        }
                        s1.Append(pair.Key + "=:" + i.ToString());

                        if (pair.Key.Equals("account__v") || pair.Key.Equals("entity_reference_id__v"))
                        {
                            if (!string.IsNullOrEmpty(pair.Value) && !MetadataDbService.DoesObjectExist("account__v", pair.Value))
                            {
                                string referencedId = MobileTransactionUtils.getIdFromMobileId("account__v", pair.Value, conn);
                                if (!string.IsNullOrEmpty(referencedId))
                                {
                                    cmd.Bind(":" + i.ToString(), referencedId);
                                }
                                else
                                {
                                    cmd.Bind(":" + i.ToString(), pair.Value ?? string.Empty);
                                }
                            }
                            else
                            {
                                cmd.Bind(":" + i.ToString(), pair.Value ?? string.Empty);
                            }
                        }
                        else if (pair.Key.Equals("parent_address__v"))
                        {
                            if (!string.IsNullOrEmpty(pair.Value) && !MetadataDbService.DoesObjectExist("address__v", pair.Value))
                            {
                                string referencedId = MobileTransactionUtils.getIdFromMobileId("address__v", pair.Value, conn);
                                if (!string.IsNullOrEmpty(referencedId))
                                {
                                    cmd.Bind(":" + i.ToString(), referencedId);
                                }
                                else
                                {
                                    cmd.Bind(":" + i.ToString(), pair.Value ?? string.Empty);
                                }
                            }
                            else
                            {
                                cmd.Bind(":" + i.ToString(), pair.Value ?? string.Empty);
                            }
                        }
                        else
                        {
                            cmd.Bind(":" + i.ToString(), pair.Value ?? string.Empty);
                        }
                    }
                }
                s1.Append(" where id = :updateId");
                // updateId either comes from the table's id column or equals the row's own id.
                // When it is longer than 20 characters and the table has mobile_id__v, rows whose
                // mobile id equals it are updated too.
                if (!string.IsNullOrEmpty(updateId) && updateId.Length > 20 && this.MetadataProvider.DoesFieldExist(objectType, "mobile_id__v"))
                {
                    s1.Append(" or mobile_id__v = :updateId");
                }
                cmd.Bind(":updateId", updateId);

                cmd.CommandText = s1.ToString();

                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    // Update errors are logged and return false, which stops Save.
                    Logger.Error("CallReport saveRow", e.Message);
                    Logger.Info("CallReport saveRow", e.StackTrace);
                    return false;
                }
            }

            // Reached after a successful insert or update; an update that matched no rows still
            // returns true.
            return true;
        }

        /// <summary>
        /// Find a way to identify the transaction.  If the id already exists, this is an update.
        /// If the mobile_id already exists, this is an update and the transaction's id needs to be updated.
        /// If neither id exists, this is a new transaction.
        /// Returns null if neither exist, the same id if it just needs to be updated, or a different id if the mobile transaction needs to be updated.
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="objectType"></param>
        /// <param name="id"></param>
        /// <param name="mobile_id"></param>
        /// <returns></returns>
        private string getUpdateId(SQLiteConnection conn, string objectType, string id, string mobile_id)
        {
            // The row is looked up by id first, returning that id. Otherwise it is looked up by
            // mobile_id__v, returning the stored row's id, which differs when the row was already
            // re-keyed. Example: row id M and a stored row with id V and mobile id M return V.
            SQLiteCommand cmd = conn.CreateCommand();
            cmd.CommandText = $"Select id from {objectType} where id = :id";
            cmd.Bind(":id", id);
            try
            {
                using (SQLiteDataReader rdr = cmd.ExecuteReader(false))
                {
                    if (rdr.Read())
                    {
                        // The id exists.
                        return id;
                    }
                    // The same command is reused for the second query, now bound to :mobileId.
                    cmd.CommandText = $"Select id from {objectType} where mobile_id__v = :mobileId";
                    cmd.Bind(":mobileId", mobile_id);
                    using (SQLiteDataReader rdr2 = cmd.ExecuteReader(false))
                    {
                        if (rdr2.Read())
                        {
                            // The mobile id exists that means it was previously saved.
                            return rdr2.VGetString(0);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged and fall through to null, so the caller attempts an insert.
                Logger.Error("CallReport getUpdateId", e.Message);
                Logger.Info("CallReport getUpdateId", e.StackTrace);
            }

            return null;
        }


        /// <summary>
        /// Check if the call report contains the transactionId.  This is needed to make sure the transactions are
        /// still synced even if the callreport was not saved when the duplicates were submitted.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool doesCallReportContainId(string id)
        {
            // Checks the header, each child list and then the sub-headers recursively, stopping at
            // the first equal id. Each row is read with the 'id' indexer, and a row lacking that
            // key raises, which is logged and ends the search with false.
            try
            {
                if (callHeaderData["id"].Equals(id))
                {
                    return true;
                }
                foreach (Dictionary<string, string> extraData in DiscussionData)
                {
                    if (extraData["id"].Equals(id))
                    {
                        return true;
                    }
                }
                foreach (Dictionary<string, string> extraData in MedicalDiscussions)
                {
                    if (extraData["id"].Equals(id))
                    {
                        return true;
                    }
                }
                foreach (Dictionary<string, string> extraData in ExpenseData)
                {
                    if (extraData["id"].Equals(id))
                    {
                        return true;
                    }
                }
                foreach (Dictionary<string, string> extraData in MultiExpenseData)
                {
                    if (extraData["id"].Equals(id))
                    {
                        return true;
                    }
                }
                foreach (Dictionary<string, string> extraData in SampleData)
                {
                    if (extraData["id"].Equals(id))
                    {
                        return true;
                    }
                }
                foreach (Dictionary<string, string> extraData in AttachmentData)
                {
                    if (extraData["id"].Equals(id))
                    {
                        return true;
                    }
                }
                foreach (Dictionary<string, string> extraData in TaskData)
                {
                    if (extraData["id"].Equals(id))
                    {
                        return true;
                    }
                }
                foreach (Dictionary<string, string> extraData in SurveyData)
                {
                    if (extraData["id"].Equals(id))
                    {
                        return true;
                    }
                }
                foreach (Dictionary<string, string> extraData in KeyMessageData)
                {
                    if (extraData["id"].Equals(id))
                    {
                        return true;
                    }
                }
                foreach (Dictionary<string, string> extraData in FollowupTaskData)
                {
                    if (extraData["id"].Equals(id))
                    {
                        return true;
                    }
                }
                foreach (CallReport child in SubHeaderData)
                {
                    if (child.doesCallReportContainId(id))
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("CallRpt TransactionId", e);
            }
            return false;
        }

        /// <summary>
        /// Returns true if the call report references an object that was created in the field but hasn't been
        /// uploaded yet and this call should be temporarily locked until the object can be uploaded.
        /// </summary>
        /// <returns></returns>
        public bool referencesNewObject()
        {
            // An id longer than 20 characters is treated as a mobile id that has not been
            // uploaded. The attendee type selects which reference is checked; ship_to_address__v
            // is always checked, while the parent address, key message presentations and
            // sub-headers are checked only while nothing has locked yet.
            bool locked = false;
            try
            {
                // attendee_type__v must be present: a missing key raises, is caught below, and the
                // method returns what it had decided so far, which is false at this point.
                string attendeeType = Data["attendee_type__v"];
                if (attendeeType.Equals("person_account__v") || attendeeType.Equals("group_account__v"))
                {
                    // For account attendees account__v must be present, and a pending medical
                    // event locks as well, but only when that key exists. Example: a
                    // person_account__v call with a 15-character account__v and a 36-character
                    // medical_event__v is locked.
                    if (Data["account__v"].Length > 20 || (Data.ContainsKey("medical_event__v") && Data["medical_event__v"].Length > 20))
                    {
                        locked = true;
                    }
                }
                else if (attendeeType.Equals("event__v"))
                {
                    if (Data["medical_event__v"].Length > 20)
                    {
                        locked = true;
                    }
                }
                else if (attendeeType.Equals("person__v"))
                {
                    if (Data["person__v"].Length > 20)
                    {
                        locked = true;
                    }
                }
                if (Data.ContainsKey("ship_to_address__v") && Data["ship_to_address__v"].Length > 20)
                {
                    locked = true;
                }

                if (!locked && Data.ContainsKey("parent_address__v") && Data["parent_address__v"].Length > 20)
                {
                    locked = true;
                }

                if (!locked)
                {
                    // One key message with a long clm_presentation__v is enough; the loop breaks
                    // there.
                    foreach (Dictionary<string, string> msg in _keyMessageData)
                    {
                        if (msg.ContainsKey("clm_presentation__v") && msg["clm_presentation__v"].Length > 20)
                        {
                            locked = true;
                            break;
                        }
                    }
                }

                if (!locked)
                {
                    // Call objects
                    foreach (CallReport child in subHeaderData)
                    {
                        // Sub-headers are checked recursively, and the first locked child locks
                        // the whole report.
                        if (child.referencesNewObject())
                        {
                            locked = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception) { }
            return locked;
        }

        public bool IsSignedCallWithSamples()
        {
            string SignedCallDate;
            // Any value of signature_date__v, including an empty string, counts as signed; only a
            // null value or a missing key does not. At least one sample row is also required.
            if (Data.TryGetValue("signature_date__v", out SignedCallDate) && SignedCallDate != null && SampleData != null && SampleData.Count > 0)
            {
                return true;
            }

            return false;
        }

        public override void ResetTransaction()
        {
            // Base transaction state is reset first, then every sub-header, recursively.
            base.ResetTransaction();

            foreach (CallReport child in SubHeaderData)
            {
                child.ResetTransaction();
            }

        }

        #endregion Public Interface(s)

        #region Purge logic on Call Report

        /// <summary>
        /// Records which header fields and child fields are unchanged against a history copy of the
        /// same call. Nothing is removed from the data here; the results are only collected in
        /// PurgedFields and PurgedChildren.
        /// </summary>
        public void PurgeData(CallReport ObjectHistory)
        {
            // The setter accepts null, so the set is recreated before use.
            if (PurgedFields == null)
            {
                PurgedFields = new HashSet<string>();
            }

            // The history applies when its id equals this header's id or, failing that, this
            // header's mobile id; otherwise the method returns without recording anything.
            if (ObjectHistory.Data["id"] != Data["id"])
            {
                if (!Data.ContainsKey("mobile_id__v") || ObjectHistory.Data["id"] != Data["mobile_id__v"])
                {
                    return;
                }
            }
            // Only keys in the history copy are visited, so fields present only in this header are
            // never added.
            foreach (string field in ObjectHistory.Data.Keys)
            {
                // Identity and flag fields are excluded, and so are the mandatory call2__v fields
                // listed in MTransaction.MandatoryFields, even when unchanged.
                if (Data.ContainsKey(field) && field != "id" && field != "mobile_id__v" && field != "object_type__v" && field != "IsNew_vod" && field != "IsChanged_vod")
                {
                    if (!MTransaction.MandatoryFields.ContainsKey("call2__v") || !MTransaction.MandatoryFields["call2__v"].Contains(field))
                    {
                        // Null and empty count as equal. Example: name 'A' against 'A' and notes
                        // '' against null are both added, while name 'A' against 'B' is not.
                        if ((string.IsNullOrEmpty(Data[field]) && string.IsNullOrEmpty(ObjectHistory.Data[field])) || Data[field] == ObjectHistory.Data[field])
                        {
                            PurgedFields.Add(field);
                        }
                    }
                }
            }

            // Each child list is compared with the history list of the same kind, keyed under its
            // object name.
            foreach (Dictionary<string, string> child in SampleData)
            {
                PurgeChild(child, ObjectHistory.SampleData, "call2_sample__v");
            }
            foreach (Dictionary<string, string> child in AttachmentData)
            {
                PurgeChild(child, ObjectHistory.AttachmentData, "attachment__sys");
            }
            foreach (Dictionary<string, string> child in ExpenseData)
            {
                PurgeChild(child, ObjectHistory.ExpenseData, "call2_expense__v");
            }
            foreach (Dictionary<string, string> child in MultiExpenseData)
            {
                PurgeChild(child, ObjectHistory.MultiExpenseData, "expense__v");
            }
            foreach (Dictionary<string, string> child in SurveyData)
            {
                PurgeChild(child, ObjectHistory.SurveyData, "call_clickstream__v");
            }
            foreach (Dictionary<string, string> child in DiscussionData)
            {
                PurgeChild(child, ObjectHistory.DiscussionData, "call2_discussion__v");
            }
            foreach (Dictionary<string, string> child in MedicalDiscussions)
            {
                PurgeChild(child, ObjectHistory.MedicalDiscussions, "medical_discussion__v");
            }
            foreach (Dictionary<string, string> child in TaskData)
            {
                PurgeChild(child, ObjectHistory.TaskData, "Task");
            }
            foreach (Dictionary<string, string> child in FollowupTaskData)
            {
                PurgeChild(child, ObjectHistory.FollowupTaskData, "call_followup_task__v");
            }

            foreach (CallReport child in SubHeaderData)
            {
                // Sub-headers are matched by id only; one with no counterpart in the history
                // records nothing.
                CallReport existingChild = ObjectHistory.SubHeaderData.FirstOrDefault(x => x.Data["id"] == child.Data["id"]);
                if (existingChild != null)
                {
                    child.PurgeData(existingChild);
                }
            }
        }

        private void PurgeChild(Dictionary<string, string> newChild, List<Dictionary<string, string>> otherChildren, string SobjectName)
        {
            // PurgedChildren gets an entry for this object name before the id check, and TryAdd
            // keeps an existing one, so every call for the same name shares one inner dictionary.
            if (PurgedChildren == null)
            {
                PurgedChildren = new Dictionary<string, Dictionary<string, HashSet<string>>>();
            }

            // One entry per object name holds the purged fields of each of its children, by id.
            PurgedChildren.TryAdd(SobjectName, new Dictionary<string, HashSet<string>>());
            // A row without an id records nothing beyond the object name entry.
            if (! newChild.ContainsKey("id"))
            {
                return;
            }

            foreach (Dictionary<string, string> otherChild in otherChildren)
            {
                // A history row matches on the same id, or on the new row's mobile id equal to the
                // history id. Only the first match is used, its set is recreated on each call, and
                // it is keyed by the new row's id.
                if (otherChild.ContainsKey("id") && (newChild["id"] == otherChild["id"] || (newChild.ContainsKey("mobile_id__v") && newChild["mobile_id__v"] == otherChild["id"])))
                {
                    PurgedChildren[SobjectName][newChild["id"]] = new HashSet<string>();
                    foreach (string field in otherChild.Keys)
                    {
                        if (newChild.ContainsKey(field) && field != "id" && field != "object_type__v" && field != "mobile_id__v" && field != "IsNew_vod" && field != "IsChanged_vod")
                        {
                            // Same rules as for the header, with the mandatory list looked up
                            // under this object name.
                            if (!MTransaction.MandatoryFields.ContainsKey(SobjectName) || !MTransaction.MandatoryFields[SobjectName].Contains(field))
                            {
                                if ((string.IsNullOrEmpty(newChild[field]) && string.IsNullOrEmpty(otherChild[field])) || newChild[field] == otherChild[field])
                                {
                                    PurgedChildren[SobjectName][newChild["id"]].Add(field);
                                }
                            }
                        }
                    }
                    break;
                }
            }
        }

        #endregion Purge logic on Call Report

        /// <summary>
        /// Applies only when the other call has the same id. IsNew_vod becomes 'true' wherever the
        /// other copy has it 'true' and is never turned back to false, so a record that is new in
        /// either copy stays new.
        /// </summary>
        public void MergeNew(CallReport otherCall)
        {
            if (otherCall.Data["id"] != Data["id"])
            {
                return;
            }

            if (otherCall.Data.ContainsKey("IsNew_vod") && otherCall.Data["IsNew_vod"] == "true")
            {
                Data["IsNew_vod"] = "true";
            }

            // Only rows already in this report are visited; rows that exist only in the other copy
            // are not added.
            foreach (Dictionary<string, string> child in SampleData)
            {
                MergeNewChild(child, otherCall.SampleData, "call2_sample__v");
            }
            foreach (Dictionary<string, string> child in AttachmentData)
            {
                MergeNewChild(child, otherCall.AttachmentData, "attachment__sys");
            }
            foreach (Dictionary<string, string> child in ExpenseData)
            {
                MergeNewChild(child, otherCall.ExpenseData, "call2_expense__v");
            }
            foreach (Dictionary<string, string> child in MultiExpenseData)
            {
                MergeNewChild(child, otherCall.MultiExpenseData, "expense__v");
            }
            foreach (Dictionary<string, string> child in SurveyData)
            {
                MergeNewChild(child, otherCall.SurveyData, "call_clickstream__v");
            }
            foreach (Dictionary<string, string> child in KeyMessageData)
            {
                MergeNewChild(child, otherCall.KeyMessageData, "call2_key_message__v");
            }
            foreach (Dictionary<string, string> child in TaskData)
            {
                MergeNewChild(child, otherCall.TaskData, "Task");
            }
            foreach (Dictionary<string, string> child in DiscussionData)
            {
                MergeNewChild(child, otherCall.DiscussionData, "call2_discussion__v");
            }
            foreach (Dictionary<string, string> child in MedicalDiscussions)
            {
                MergeNewChild(child, otherCall.MedicalDiscussions, "medical_discussion__v");
            }
            foreach (Dictionary<string, string> child in FollowupTaskData)
            {
                MergeNewChild(child, otherCall.FollowupTaskData, "call_followup_task__v");
            }

            foreach (CallReport child in SubHeaderData)
            {
                // Sub-headers are matched by id only; a child with no counterpart keeps its flags.
                CallReport existingChild = otherCall.SubHeaderData.FirstOrDefault(x => x.Data["id"] == child.Data["id"]);
                if (existingChild != null)
                {
                    child.MergeNew(existingChild);
                }
            }
        }

        private void MergeNewChild(Dictionary<string, string> newChild, List<Dictionary<string, string>> otherChildren, string SobjectName)
        {
            // A row without an id is left unchanged.
            if (!newChild.ContainsKey("id"))
            {
                return;
            }

            foreach (Dictionary<string, string> otherChild in otherChildren)
            {
                // Rows match on id alone, unlike PurgeChild, which also accepts the mobile id, and
                // the first match decides. Example: a row flagged new in the other copy sets
                // IsNew_vod to 'true' here even if this copy had 'false'.
                if (otherChild.ContainsKey("id") && newChild["id"] == otherChild["id"])
                {
                    if (otherChild.ContainsKey("IsNew_vod") && otherChild["IsNew_vod"] == "true")
                    {
                        newChild["IsNew_vod"] = "true";
                    }
                    break;
                }
            }
        }

        #region Attachment Field Syncing

        /// <summary>
        /// Gathers the fields with pending attachment uploads for this report and its direct
        /// sub-headers into one set. getCallUploadAttachmentFields does not recurse, so sub-headers
        /// of sub-headers are not included.
        /// </summary>
        public HashSet<string> GetUploadAttachmentFields()
        {
            HashSet<string> uploadAttachmentFields = new HashSet<string>();
            uploadAttachmentFields.UnionWith(getCallUploadAttachmentFields(this));

            foreach (SeltaVo.Sync.CallReport childReport in subHeaderData)
            {
                uploadAttachmentFields.UnionWith(getCallUploadAttachmentFields(childReport));
            }

            return uploadAttachmentFields;
        }
        private HashSet<string> getCallUploadAttachmentFields(SeltaVo.Sync.CallReport callReport)
        {
            // Asks AttachmentFieldSyncUtils about the header and every child row, each under its
            // own object name, and merges the answers; the set keeps one copy of a field reported
            // by several rows.
            HashSet<string> uploadAttachmentFields = new HashSet<string>();

            // Call2__v
            uploadAttachmentFields.UnionWith(AttachmentFieldSyncUtils.FindPendingUploadsInData(SObject.OBJECT_CALL2, callReport.Data));

            // Sample
            foreach (Dictionary<string, string> row in callReport.SampleData)
            {
                uploadAttachmentFields.UnionWith(AttachmentFieldSyncUtils.FindPendingUploadsInData(SObject.OBJECT_CALLSAMPLE, row));
            }

            // Attachment
            foreach (Dictionary<string, string> row in callReport.AttachmentData)
            {
                uploadAttachmentFields.UnionWith(AttachmentFieldSyncUtils.FindPendingUploadsInData("attachment__sys", row));
            }

            // Expense
            foreach (Dictionary<string, string> row in callReport.ExpenseData)
            {
                uploadAttachmentFields.UnionWith(AttachmentFieldSyncUtils.FindPendingUploadsInData(SObject.OBJECT_CALLEXPENSE, row));
            }

            // Multi-expense
            foreach (Dictionary<string, string> row in callReport.MultiExpenseData)
            {
                uploadAttachmentFields.UnionWith(AttachmentFieldSyncUtils.FindPendingUploadsInData(SObject.OBJECT_EXPENSE, row));
            }

            // Discussion
            foreach (Dictionary<string, string> row in callReport.DiscussionData)
            {
                uploadAttachmentFields.UnionWith(AttachmentFieldSyncUtils.FindPendingUploadsInData(SObject.OBJECT_CALLDISCUSSION, row));
            }

            // Followup task
            foreach (Dictionary<string, string> row in callReport.FollowupTaskData)
            {
                uploadAttachmentFields.UnionWith(AttachmentFieldSyncUtils.FindPendingUploadsInData(SObject.OBJECT_CALLFOLLOWUPTASK, row));
            }

            // Task
            foreach (Dictionary<string, string> row in callReport.TaskData)
            {
                uploadAttachmentFields.UnionWith(AttachmentFieldSyncUtils.FindPendingUploadsInData(SObject.OBJECT_TASK, row));
            }

            // Key messages
            foreach (Dictionary<string, string> row in callReport.KeyMessageData)
            {
                uploadAttachmentFields.UnionWith(AttachmentFieldSyncUtils.FindPendingUploadsInData(SObject.OBJECT_CALLKEYMESSAGE, row));
            }

            // Surveys
            foreach (Dictionary<string, string> row in callReport.SurveyData)
            {
                uploadAttachmentFields.UnionWith(AttachmentFieldSyncUtils.FindPendingUploadsInData(SObject.OBJECT_CALL_CLICKSTREAM, row));
            }

            // Medical discussions
            foreach (Dictionary<string, string> row in callReport.MedicalDiscussions)
            {
                uploadAttachmentFields.UnionWith(AttachmentFieldSyncUtils.FindPendingUploadsInData(SObject.OBJECT_MEDICAL_DISCUSSION, row));
            }

            return uploadAttachmentFields;
        }

        #endregion
    }
}
