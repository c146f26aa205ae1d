/*
 * Holds the identifiers of a call record and of the child rows saved with it. Once they have
 * synced, it resets the local change flags on those rows in the SQLite store. The object is a
 * data-contract payload: the serializer fills the id collections, and OnDeserialized replaces any
 * that come back null. clearFlags then walks each collection and passes its keys to clearSubFlags,
 * along with the table they live in. BindInList serves both update paths and binds values onto the
 * command in the same order it writes placeholders.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using CommonServiceLocator;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SQLite;
using SeltaVo.Service;
using System.Runtime.Serialization.Json;
using System.Runtime.Serialization;

namespace SeltaVo.Sync
{
    [DataContract]
    public class CallReportInfo
    {
        IMetadataProvider _metadataProvider;
        /// <summary>
        /// Resolved on first use rather than at construction. This also covers instances built by
        /// the serializer, since no constructor or field initializer runs for them.
        /// </summary>
        private IMetadataProvider MetadataProvider => _metadataProvider ?? (_metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>());
        [DataMember]
        public String Id { get; set; }
        [DataMember]
        public bool IsNew { get; set; }
        [DataMember]
        public String MobileId { get; set; }
        /// <summary>
        /// In each id dictionary, clearFlags reads only the keys; the bool values travel in the
        /// payload but nothing here consults them.
        /// </summary>
        Dictionary<String, bool> _childCalls = new Dictionary<String, bool>();
        [DataMember]
        public Dictionary<String, bool> ChildCalls { get { return _childCalls; } set { _childCalls = value; } }
        List<String> _childMobile = new List<String>();
        public List<String> ChildMobileIds { get { return _childMobile; } }
        Dictionary<String, bool> _sampleIds = new Dictionary<String, bool>();
        [DataMember]
        public Dictionary<String, bool> SampleIds { get { return _sampleIds; } set { _sampleIds = value; } }
        Dictionary<String, bool> _expenseIds = new Dictionary<String, bool>();
        [DataMember]
        public Dictionary<String, bool> ExpenseIds { get { return _expenseIds; } set { _expenseIds = value; } }
        Dictionary<String, bool> _multiExpenseIds = new Dictionary<String, bool>();
        [DataMember]
        public Dictionary<String, bool> MultiExpenseIds { get { return _multiExpenseIds; } set { _multiExpenseIds = value; } }
        Dictionary<String, bool> _discussionIds = new Dictionary<String, bool>();
        [DataMember]
        public Dictionary<String, bool> DiscussionIds { get { return _discussionIds; } set { _discussionIds = value; } }
        /// <summary>
        /// Each entry is a field map for one task. Only entries carrying an "id" key are used, and
        /// clearFlags deletes those rows from the Task table rather than resetting their flags.
        /// </summary>
        List<Dictionary<String, String>> _taskData = new List<Dictionary<String, String>>();
        [DataMember]
        public List<Dictionary<String, String>> TaskData { get { return _taskData; } set { _taskData = value; } }
        Dictionary<String, bool> _followupTaskIds = new Dictionary<string, bool>();
        [DataMember]
        public Dictionary<string, bool> FollowupTaskIds 
        {
            get { return _followupTaskIds; } 
            set { _followupTaskIds = value; }
        }
        Dictionary<String, bool> _surveyIds = new Dictionary<string, bool>();
        [DataMember]
        public Dictionary<string, bool> SurveyIds 
        {
            get { return _surveyIds; }
            set { _surveyIds = value; } 
        }
        Dictionary<String, bool> _keyMessageIds = new Dictionary<string, bool>();
        [DataMember]
        public Dictionary<string, bool> KeyMesssageIds 
        {
            get { return _keyMessageIds; }
            set { _keyMessageIds = value; }
        }
        
        Dictionary<string, bool> _medicalDiscussionIds = new Dictionary<string, bool>();
        [DataMember]
        public Dictionary<string, bool> MedicalDiscussionIds
        {
            get { return _medicalDiscussionIds; }
            set { _medicalDiscussionIds = value; }
        }

        Dictionary<string, bool> _attachmentIds = new Dictionary<string, bool>();
        [DataMember]
        public Dictionary<string, bool> AttachmentIds
        {
            get { return _attachmentIds; }
            set { _attachmentIds = value; }
        }
        /// <summary>
        /// The data contract serializer does not run field initializers, so a payload missing a
        /// collection would leave it null. This resets each one to empty so clearFlags can
        /// enumerate without null checks.
        /// </summary>
        [OnDeserialized()]
        private void OnDeserialized(StreamingContext c)
        {
            if (_childCalls == null)
                _childCalls = new Dictionary<string, bool>();
            // ChildMobileIds has no DataMember, so the serializer never sets it; this reset is the
            // only thing that gives a deserialized instance a list.
            if (_childMobile == null)
                _childMobile = new List<string>();

            if (_sampleIds == null)
                _sampleIds = new Dictionary<string, bool>();
            if (_expenseIds == null)
                _expenseIds = new Dictionary<string, bool>();
            if (_multiExpenseIds == null)
                _multiExpenseIds = new Dictionary<string, bool>();
            if (_discussionIds == null)
                _discussionIds = new Dictionary<string, bool>();
            if (_taskData == null)
                _taskData = new List<Dictionary<string, string>>();
            if (_followupTaskIds == null)
                _followupTaskIds = new Dictionary<string, bool>();
            if (_surveyIds == null)
                _surveyIds = new Dictionary<string, bool>();
            if (_keyMessageIds == null)
                _keyMessageIds = new Dictionary<string, bool>();
            if (_medicalDiscussionIds == null)
                _medicalDiscussionIds = new Dictionary<string, bool>();
            if (_attachmentIds == null)
                _attachmentIds = new Dictionary<string, bool>();
        }
        //should only clear isNew and isChanged for singles are the ones that get updated after sync. Only. 
        public void clearFlags(SQLiteConnection conn)
        {
            // Resets the call row first, then each child table in turn. Every statement runs on
            // its own and a failure is only logged, so one failing table does not stop the rest,
            // and earlier updates are not rolled back.
            SQLiteCommand cmd = conn.CreateCommand();
            // An Id longer than 20 characters is also matched against mobile_id__v, but only when
            // the metadata reports that column on call2__v. A null, empty or short Id takes the
            // id-only branch.
            if (!string.IsNullOrEmpty(Id) && Id.Length > 20 && MetadataProvider.DoesFieldExist("call2__v", "mobile_id__v"))
            {
                cmd.CommandText = "Update call2__v set IsNew_vod = 'false', IsChanged_vod = 'false' where id = ? or mobile_id__v = ?";
                // Bound twice because the text has two placeholders, the first for id and the
                // second for mobile_id__v.
                cmd.Bind(Id);
                cmd.Bind(Id);
            }
            else
            { cmd.CommandText = "Update call2__v set IsNew_vod = 'false', IsChanged_vod = 'false' where id = ?"; cmd.Bind(Id); }
            Logger.Info("SQL", cmd.CommandText);
            try { cmd.ExecuteNonQuery(); }
            catch (Exception e)
            {
                Logger.WriteException("CallReportInfo clearCallIfoFlags", e);
            }
            // Child calls live in call2__v like the parent, so they go through the same generic
            // path using that table name.
            List<string> childCallIds = ChildCalls.Select(x => x.Key).ToList();
            clearSubFlags(conn, "call2__v", "Child Calls", childCallIds);
            List<string> sampleIds = SampleIds.Select(x => x.Key).ToList();
            clearSubFlags(conn, "call2_sample__v", "Samples", sampleIds);
            List<string> expIds = ExpenseIds.Select(x => x.Key).ToList();
            clearSubFlags(conn, "call2_expense__v", "Expenses", expIds);
            List<string> multiExpIds = MultiExpenseIds.Select(x => x.Key).ToList();
            clearSubFlags(conn, "expense__v", "MultiExpenses", multiExpIds);
            List<string> discIds = DiscussionIds.Select(x => x.Key).ToList();
            clearSubFlags(conn, "call2_discussion__v", "Discussions", discIds);
            List<string> medDIds = MedicalDiscussionIds.Select(x => x.Key).ToList();
            clearSubFlags(conn, "medical_discussion__v", "Medical Discussions", medDIds);
            List<string> fupIds = FollowupTaskIds.Select(x => x.Key).ToList();
            clearSubFlags(conn, "call_followup_task__v", "Call Followups", fupIds);
            List<string> sruIds = SurveyIds.Select(x => x.Key).ToList();
            clearSubFlags(conn, "call_clickstream__v", "Surveys", sruIds);
            List<string> attIds = AttachmentIds.Select(x => x.Key).ToList();
            clearSubFlags(conn, "attachment__sys", "Attachments", attIds);
            List<string> taskIds = TaskData.Where(x => x.ContainsKey("id")).Select(x => x["id"]).ToList();
            // The delete runs only when at least one task carries an id.
            if (taskIds.Count > 0)
            {
                cmd = conn.CreateCommand();
                // The placeholders and the bound values come from the same call, so they stay
                // aligned; ids "t1" and "t2" make the text end in "IN (?,?)".
                cmd.CommandText = "Delete from Task where id IN " + BindInList(cmd, taskIds);
                Logger.Info("SQL", cmd.CommandText);
                try { cmd.ExecuteNonQuery(); }
                catch (Exception e) { Logger.WriteException("CallReportInfo clearCallIfoFlags Tasks:", e); }

            }
            List<string> kmIds = KeyMesssageIds.Select(x => x.Key).ToList();
            clearSubFlags(conn, "call2_key_message__v", "Key Message", kmIds);
        }
        /// <summary>
        /// Resets IsNew_vod and IsChanged_vod for all given ids in one statement, and an empty list
        /// sends nothing. ErrorName only labels the log entry if the update throws.
        /// </summary>
        public void clearSubFlags(SQLiteConnection conn, string TableName, string ErrorName, List<String> ChildIds)
        {
            if (ChildIds.Count > 0)
            {
                var cmd = conn.CreateCommand();
                // The mobile_id__v branch is taken only when the table defines that column and at
                // least one id is longer than 20 characters; null entries are skipped in that
                // length test.
                if (MetadataProvider.GetFieldDefn(TableName, "mobile_id__v", true) != null && ChildIds.Any(x => x != null && x.Length > 20))
                {
                    // Order matters here: the id placeholders come first in the text, so their
                    // values must be bound before the mobile ones. For example, ids ["a1", m],
                    // where m has 30 characters, binds a1, m, m and yields "id IN (?,?) OR
                    // mobile_id__v IN (?)".
                    var ids = BindInList(cmd, ChildIds);
                    var mobileIds = BindInList(cmd, ChildIds.Where(x => x != null && x.Length > 20));
                    cmd.CommandText = $"Update {TableName} set IsNew_vod='false', IsChanged_vod='false' where id IN {ids} OR mobile_id__v IN {mobileIds}";
                }
                else
                {
                    cmd.CommandText = "Update " + TableName + " set IsNew_vod='false', IsChanged_vod='false' where id IN " + BindInList(cmd, ChildIds);
                }
                Logger.Info("SQL", cmd.CommandText);
                try { cmd.ExecuteNonQuery(); }
                catch (Exception e) { Logger.WriteException(String.Format("CallReportInfo clearCallIfoFlags {0}:", ErrorName), e); }
            }
        }

        private static string BindInList(SQLiteCommand cmd, IEnumerable<string> values)
        {
            var list = values.ToList();
            foreach (var value in list)
                cmd.Bind(value);
            // Emits one placeholder per value, so three values give "(?,?,?)". The list is built
            // once, so the bound values and the placeholder count come from the same sequence.
            return "(" + string.Join(",", list.Select(_ => "?")) + ")";
        }  
    }
}
