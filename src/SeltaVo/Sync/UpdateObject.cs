/*
 * Turns pending field changes logged in UpdateLog_vod into UpdateObject instances, then applies or
 * clears them in the local SQLite tables. The static readers group log rows by record id into one
 * object each and keep only records whose IsNew_vod is 'false'. They then add required field
 * defaults and fill entity_reference_id__v from account__v. The instance methods write new values
 * back and mark IsChanged_vod, stamp an upload time, or reset the flag and delete the log rows.
 * Every UPDATE here also matches an id longer than 20 characters against mobile_id__v when the
 * metadata reports that field.
 */
using Metadata.SeltaVo.Metadata.VaultObject;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Tortenex.CrmDesktop.Common.Models;
using SeltaVo.Database;
using SeltaVo.Metadata;
using SeltaVo.Service;

namespace SeltaVo.Sync
{
    /// <summary>
    /// DataPair is registered as a known type so DataContract serialization can handle the values
    /// of Data. Nearly every member reads Data["id"], so an object without an "id" entry throws
    /// KeyNotFoundException from those members.
    /// </summary>
    [KnownType(typeof(DataPair))]
    [DataContract]
    public class UpdateObject : MobileTransaction
    {
        /// <summary>
        /// Maps each field name to its original and new value. The "id" entry holds the record id
        /// in both.
        /// </summary>
        private Dictionary<string, DataPair> _data = new Dictionary<string, DataPair>() { };
        /// <summary>
        /// getUpdatedObjects adds the names of picklist fields here as it reads them from the log.
        /// </summary>
        private List<string> _excludeOldValueField = new List<string>() { };
        /// <summary>
        /// Filled on first use by MetadataService and reused afterwards.
        /// </summary>
        private SeltaVo.Service.IMetadataDbService _metadataDbService;
        
        /// <summary>
        /// Resolved from the service locator on every access and never cached, unlike
        /// MetadataService.
        /// </summary>
        private static Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider MetadataProvider
        {
            get
            {
                return CommonServiceLocator.ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();
            }
        }
        
        /// <summary>
        /// Resolves the service once, stores it in _metadataDbService and returns the stored
        /// instance on later calls.
        /// </summary>
        private SeltaVo.Service.IMetadataDbService MetadataService =>
            _metadataDbService ?? (_metadataDbService = CommonServiceLocator.ServiceLocator.Current.GetInstance<SeltaVo.Service.IMetadataDbService>());
        
        [DataMember]
        public Dictionary<string, DataPair> Data { get { return _data; } set { _data = value; } }
        /// <summary>
        /// OnDeserialized replaces a null list with an empty one after deserialization.
        /// </summary>
        [DataMember]
        public List<string> ExcludeOldValueFields { get { return _excludeOldValueField; } set { _excludeOldValueField = value; } }

        /// <summary>
        /// Used directly as the table name in every SQL statement built here, and as the type name
        /// for metadata lookups.
        /// </summary>
        private string _sObjectType;
        [DataMember]
        public string SObjectType { get { return _sObjectType; } set { _sObjectType = value; } }

        // Used for historic validation errors
        private string _description;
        /// <summary>
        /// Caches the label from the describe result. If the describe result or its Label is null,
        /// nothing is cached and the lookup runs again on the next access.
        /// </summary>
        public string Description => _description ?? (_description = MetadataProvider.GetDescribeObjectResult(_sObjectType)?.Label);

        private string _name;
        /// <summary>
        /// Looks up the name from the record id in Data["id"].OriginalValue. A null result is not
        /// cached, so the lookup repeats on the next access.
        /// </summary>
        public string Name => _name ?? (_name = MetadataService.GetObjectNameFromId(SObjectType, Data["id"].OriginalValue));

        /// <summary>
        /// Returns false only when Data is null. It returns true even when the UPDATE failed,
        /// because the failure and its SQL are only logged.
        /// </summary>
        public bool reapply(SQLiteConnection conn)
        {
            if (Data != null)
            {
                string originalId = Data["id"].OriginalValue;
                SQLiteCommand comm = conn.CreateCommand();
                // A medical inquiry already submitted from mobile is not rewritten. Only its
                // ErrorList_vod row is removed, and a failure of that delete is ignored.
                if(isExistingSubmitted(conn))
                {
                    comm.CommandText = "Delete from ErrorList_vod where id='" + MetadataProvider.EscapeSingleQuotes(originalId) + "'";
                    try
                    {
                        comm.ExecuteNonQuery();
                    }
                    catch (Exception)
                    { }

                    comm.Dispose();
                    return true;
                }

                // Example: type obj__v with Data {id: ("X","X"), status: ("a","b")} builds "Update
                // obj__v set IsChanged_vod='true',status='b' where id = 'X'". Values are escaped
                // with EscapeSingleQuotes.
                StringBuilder builder = new StringBuilder("Update ");
                builder.Append(SObjectType).Append(" set IsChanged_vod='true'");
                foreach (var item in Data)
                {
                    if (!(item.Key.Equals("id")))
                        builder.Append(",").Append(item.Key).Append("='").Append(MetadataProvider.EscapeSingleQuotes(item.Value.NewValue)).Append("'");
                }
                builder.Append(" where id = '").Append(MetadataProvider.EscapeSingleQuotes(Data["id"].OriginalValue)).Append("'");
                // Only an id longer than 20 characters on a type whose metadata has mobile_id__v
                // adds the extra match. A shorter id is matched on id alone.
                if (Data != null && Data.ContainsKey("id") && Data["id"] != null && !String.IsNullOrEmpty(Data["id"].OriginalValue) && Data["id"].OriginalValue.Length > 20 && MetadataProvider.DoesFieldExist(SObjectType, "mobile_id__v"))
                {
                    builder.Append(" or mobile_id__v = '").Append(MetadataProvider.EscapeSingleQuotes(Data["id"].OriginalValue)).Append("'");
                }
                comm.CommandText = builder.ToString();
                try
                {
                    comm.ExecuteNonQuery();
                    // Original and new values are saved per field under the original id only after
                    // the UPDATE succeeds. If the UPDATE throws, this loop is skipped.
                    foreach (var item in Data)
                    {
                        if (!(item.Key.Equals("id")))
                            SeltaVo.Repository.RepoSync.saveOriginalValue(originalId, item.Key, SObjectType, item.Value.OriginalValue, item.Value.NewValue);
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteException("reapply UpdateObject", e);
                    Logger.Info("Failed SQL", comm.CommandText);
                }

                return true;

            }
            return false;
        }

        /// <summary>
        /// Works like reapply with two differences. Fields that
        /// MobileTransactionUtils.IsFieldValidForSObject rejects for this type and connection are
        /// left out, and no original values are saved afterwards. If no field passes, the statement
        /// only sets IsChanged_vod.
        /// </summary>
        public bool reapplyReal(SQLiteConnection conn)
        {
            if (Data != null)
            {
                string originalId = Data["id"].OriginalValue;
                SQLiteCommand comm = conn.CreateCommand();
                if (isExistingSubmitted(conn))
                {
                    comm.CommandText = "Delete from ErrorList_vod where id='" + MetadataProvider.EscapeSingleQuotes(originalId) + "'";
                    try
                    {
                        comm.ExecuteNonQuery();
                    }
                    catch (Exception)
                    { }

                    comm.Dispose();
                    return true;
                }

                StringBuilder builder = new StringBuilder("Update ");
                builder.Append(SObjectType).Append(" set IsChanged_vod='true'");
                foreach (var item in Data)
                {
                    if (!item.Key.Equals("id") && MobileTransactionUtils.IsFieldValidForSObject(SObjectType, item.Key, conn))
                        builder.Append(",").Append(item.Key).Append("='").Append(MetadataProvider.EscapeSingleQuotes(item.Value.NewValue)).Append("'");
                }
                builder.Append(" where id = '").Append(MetadataProvider.EscapeSingleQuotes(Data["id"].OriginalValue)).Append("'");
                if (Data != null && Data.ContainsKey("id") && Data["id"] != null && !String.IsNullOrEmpty(Data["id"].OriginalValue) && Data["id"].OriginalValue.Length > 20 && MetadataProvider.DoesFieldExist(SObjectType, "mobile_id__v"))
                {
                    builder.Append(" or mobile_id__v = '").Append(MetadataProvider.EscapeSingleQuotes(Data["id"].OriginalValue)).Append("'");
                }
                comm.CommandText = builder.ToString();
                try
                {
                    comm.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    Logger.WriteException("reapply UpdateObject", e);
                    Logger.Info("Failed SQL", comm.CommandText);
                }

                return true;

            }
            return false;
        }

        /// <summary>
        /// DataContract deserialization does not run field initializers. Without this step, a
        /// payload lacking ExcludeOldValueFields would leave the list null.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext c)
        {
            if (_excludeOldValueField == null)
                _excludeOldValueField = new List<string>();
        }

        /// <summary>
        /// Does nothing unless bypassCheck is set or the transaction reports Success.
        /// Data["id"].ToString() yields the id's OriginalValue through DataPair.ToString. Any
        /// failure while building or running the UPDATE, including a missing id entry, is only
        /// logged.
        /// </summary>
        public void StampUploadTimeStamp(SQLiteConnection conn, string TimeStamp, string groupId, bool bypassCheck = false)
        {
            if (bypassCheck || Success)
            {
                //Needed to prevent commingling of repeated polling group transactions that
                //were recreated by SMP after response too long
                if (Data != null && Data.ContainsKey("id") && Data["id"] != null)
                {
                    // Returns early when RepoSync.ExistingUploadTransaction reports a transaction
                    // for this id in this group.
                    if (Repository.RepoSync.ExistingUploadTransaction(conn, Data["id"].ToString(), groupId))
                        return;
                }

                SQLiteCommand comm = conn.CreateCommand();
                try
                {
                    // Types listed in ConstantsAPI.NO_MOBILE_ID_OBJECTS also get the mobile_id__v
                    // match, even when the metadata does not report that field.
                    if (Data != null && Data.ContainsKey("id") && Data["id"] != null && !String.IsNullOrEmpty(Data["id"].ToString()) && Data["id"].ToString().Length > 20 && (MetadataProvider.DoesFieldExist(_sObjectType, "mobile_id__v") || ConstantsAPI.NO_MOBILE_ID_OBJECTS.Contains(_sObjectType)))
                    {
                        comm.CommandText = $"Update {_sObjectType} set UploadTimeStamp = '{MetadataProvider.EscapeSingleQuotes(TimeStamp)}' where id = '{MetadataProvider.EscapeSingleQuotes(Data["id"].ToString())}' or mobile_id__v = '{MetadataProvider.EscapeSingleQuotes(Data["id"].ToString())}'";
                    }
                    else
                    {
                        comm.CommandText = $"Update {_sObjectType} set UploadTimeStamp = '{MetadataProvider.EscapeSingleQuotes(TimeStamp)}' where id = '{MetadataProvider.EscapeSingleQuotes(Data["id"].ToString())}'";
                    }

                    // This should only occur on the object attachment__sys, since it is the only object queried on the id column

                    if (_sObjectType == "attachment__sys")
                    {
                        // Appended after the whole where clause. Example: "... where id = 'X' or
                        // attachment_id__sys='X'".
                        comm.CommandText += $" or attachment_id__sys='{MetadataProvider.EscapeSingleQuotes(Data["id"].ToString())}'";
                    }

                    comm.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    Logger.WriteException("StampUploadTimeStamp", e);
                }

            }
        }

        /// <summary>
        /// Deletes the record's UpdateLog_vod rows, then sets IsChanged_vod to 'false' on the
        /// record. Each statement logs its own failure, so the flag reset runs even when the delete
        /// failed. The command text is built from Data["id"].OriginalValue.
        /// </summary>
        public void clearRealTimeFlags(SQLiteConnection conn)
        {
            SQLiteCommand comm = conn.CreateCommand();
            try
            {
                comm.CommandText = "Delete from UpdateLog_vod where id='" + MetadataProvider.EscapeSingleQuotes(Data["id"].OriginalValue) + "'";
                comm.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Logger.WriteException("clearFlags", e);
            }

            if (Data != null && Data.ContainsKey("id") && Data["id"] != null && !String.IsNullOrEmpty(Data["id"].OriginalValue) && Data["id"].OriginalValue.Length > 20 && MetadataProvider.DoesFieldExist(_sObjectType, "mobile_id__v"))
            {
                comm.CommandText = $"Update {_sObjectType} set IsChanged_vod = 'false' where id = '{MetadataProvider.EscapeSingleQuotes(Data["id"].OriginalValue)}' or mobile_id__v = '{MetadataProvider.EscapeSingleQuotes(Data["id"].OriginalValue)}'";
            }
            else
            {
                comm.CommandText = $"Update {_sObjectType} set IsChanged_vod = 'false' where id = '{MetadataProvider.EscapeSingleQuotes(Data["id"].OriginalValue)}'";
            }
            try
            {
                comm.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Logger.WriteException("clearFlags", e);
            }

            comm.Dispose();
        }

        /// <summary>
        /// Only medical_inquiry__v records can return true. Any query error also yields false.
        /// </summary>
        private bool isExistingSubmitted(SQLiteConnection conn)
        {
            bool isExistingSubmitted = false;
            if (!_sObjectType.Equals("medical_inquiry__v"))
                return false;

            string id = _data["id"].OriginalValue;
            string mobile_id = "";
            if (_data.ContainsKey("mobile_id__v"))
                mobile_id = _data["mobile_id__v"].OriginalValue;

            SQLiteCommand comm = conn.CreateCommand();

            // A non-empty mobile_id__v entry in Data selects the lookup by mobile id. Otherwise
            // the record's id is used, and the row must still be submitted__v with
            // submitted_by_mobile__v 'true'.
            if (mobile_id.Length == 0)
            {
                comm.CommandText = "Select id from medical_inquiry__v where id = '" + MetadataProvider.EscapeSingleQuotes(id) + "' and medical_inquiry_status__v='submitted__v' and submitted_by_mobile__v='true'";
            }
            else
            {
                comm.CommandText = "Select id from medical_inquiry__v where mobile_id__v = '" + MetadataProvider.EscapeSingleQuotes(mobile_id) + "' and medical_inquiry_status__v='submitted__v' and submitted_by_mobile__v='true'";
            }

            try
            {
                using (SQLiteDataReader reader = comm.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        isExistingSubmitted = true;
                    }
                }
            }
            catch (Exception)
            {
            }

            return isExistingSubmitted;
        }

        /// <summary>
        /// Log rows whose id and ObjectType also appear in AddLog_vod are excluded. Ordering by id
        /// keeps all rows of one record together, so a record's fields collect into one object
        /// while its rows are read. Example: rows (A,f1), (A,f2), (B,f1) give two objects.
        /// </summary>
        public static List<UpdateObject> getUpdatedObjects(SQLiteConnection conn, bool checkNewDescribe = true)
        {
            List<UpdateObject> updatedObjects = new List<UpdateObject>();

            SQLiteCommand comm = conn.CreateCommand();
            comm.CommandText = @"SELECT u.id, u.Field, u.ObjectType, u.Value, u.NewValue FROM UpdateLog_vod u
                                WHERE NOT EXISTS (SELECT 1 FROM AddLog_vod a WHERE a.id = u.id AND a.ObjectType = u.ObjectType)
                                ORDER BY u.id";
            string ID = "";
            try
            {
                using (var reader = comm.ExecuteReader())
                {
                    int idCol = reader.GetOrdinal("id");
                    int fieldCol = reader.GetOrdinal("Field");
                    int objectTypeCol = reader.GetOrdinal("ObjectType");
                    int valueCol = reader.GetOrdinal("Value");
                    int newValueCol = reader.GetOrdinal("NewValue");

                    UpdateObject update = null;
                    while (reader.Read())
                    {
                        string objectType = reader.VGetString(objectTypeCol);
                        // Skip over the sample creation objects
                        if (objectType.Equals("sample_inventory__v") ||
                            objectType.Equals("sample_inventory_item__v") ||
                            objectType.Equals("inventory_monitoring__v") ||
                            objectType.Equals("inventory_monitoring_line__v"))
                            continue;

                        // A skipped sample row leaves ID unchanged, so the next row of the same
                        // record still continues the current object.
                        if (!ID.Equals(reader.VGetString(idCol)))
                        {
                            ID = reader.VGetString(idCol);
                            update = new UpdateObject();
                            update.Data.Add("id", new DataPair(ID, ID));
                            update.SObjectType = objectType;
                            // mobile_id__v is added only when the record's stored mobile id equals
                            // the logged id, meaning the log refers to the record by its mobile
                            // id.
                            string mobile_id = DatabaseFunc.getMobileId(update.SObjectType, ID, conn);
                            if (!String.IsNullOrEmpty(mobile_id) && mobile_id == ID)
                            {
                                update.Data.Add("mobile_id__v", new DataPair(mobile_id, mobile_id));
                            }

                            SQLiteCommand comm1 = conn.CreateCommand();
                            // The object joins the result only if the first IsNew_vod row read is
                            // "false". If there is no row, another value or a query error, the
                            // object is still filled from the following rows but is never
                            // returned.
                            if (MetadataProvider.DoesFieldExist(update.SObjectType, "mobile_id__v") || DatabaseFunc.IsFieldDefinedInTable(update.SObjectType, "mobile_id__v"))
                            {
                                comm1.CommandText = $"Select IsNew_vod from {update.SObjectType} where id = '{MetadataProvider.EscapeSingleQuotes(ID)}' or mobile_id__v = '{MetadataProvider.EscapeSingleQuotes(ID)}'";
                            }
                            else
                            {
                                comm1.CommandText = $"Select IsNew_vod from {update.SObjectType} where id = '{MetadataProvider.EscapeSingleQuotes(ID)}'";
                            }
                            try
                            {
                                using (SQLiteDataReader reader1 = comm1.ExecuteReader())
                                {
                                    if (reader1.Read())
                                    {
                                        if (reader1.VGetString(0).Equals("false"))
                                            updatedObjects.Add(update);
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                Logger.WriteException("getUpdatedObjects", e);
                            }
                        }
                        // A logged field is kept only if the type's describe result lists a field
                        // with exactly that name. Unknown fields, and all fields of a type without
                        // a describe result, are dropped.
                        DescribeObjectResult objectDescribe = MetadataProvider.GetDescribeObjectResult(update.SObjectType);
                        if (objectDescribe != null)
                        {
                            Field currentField = null;

                            foreach (Field field in objectDescribe.Fields)
                            {
                                if (field.Name.Equals(reader.VGetString(fieldCol)))
                                {
                                    currentField = field;
                                    break;
                                }
                            }

                            if (currentField != null)
                            {
                                // The picklist name is recorded before the duplicate check, so
                                // repeated rows for one picklist add its name again.
                                if (currentField.Type == FieldType.Picklist)
                                    update.ExcludeOldValueFields.Add(currentField.Name);

                                // The first log row for a field wins, and later rows for the same
                                // field are ignored.
                                if (!update.Data.ContainsKey(reader.VGetString(fieldCol)))
                                    update.Data.Add(reader.VGetString(fieldCol), new DataPair(reader.VGetString(valueCol), reader.VGetString(newValueCol)));
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An exception stops the reading. Objects collected up to that point still go
                // through the steps below.
                Logger.WriteException("getUpdatedObjects", e);
            }

            // Required defaults are added before the entity reference is set. This lets a default
            // for account__v or entity_reference_id__v take part in setEntityReference.
            addRequiredFields(conn, ref updatedObjects, checkNewDescribe);

            foreach (UpdateObject obj in updatedObjects)
            {
                setEntityReference(conn, ref (obj._data));
            }
       
            return updatedObjects;
        }

        /// <summary>
        /// Reads log rows joined to medical_inquiry__v records that are submitted__v and not new.
        /// Unlike getUpdatedObjects, it keeps every logged field without checking the describe
        /// result.
        /// </summary>
        public static List<UpdateObject> getUpdatedSubmittedMIs(SQLiteConnection conn)
        {
            List<UpdateObject> updatedObjects = new List<UpdateObject>();
            SQLiteCommand comm = conn.CreateCommand();
            comm.CommandText = "Select a.id, a.Field, a.ObjectType, a.Value, a.NewValue, b.account__v from UpdateLog_vod a, medical_inquiry__v b where a.id=b.id and b.medical_inquiry_status__v='submitted__v' and b.IsNew_vod='false' Order By a.id";
            string ID = "";
            try
            {
                using (var reader = comm.ExecuteReader())
                {
                    int idCol = reader.GetOrdinal("id");
                    int fieldCol = reader.GetOrdinal("Field");
                    int objectTypeCol = reader.GetOrdinal("ObjectType");
                    int valueCol = reader.GetOrdinal("Value");
                    int newValueCol = reader.GetOrdinal("NewValue");
                    int accountCol = reader.GetOrdinal("account__v");

                    UpdateObject update = null;
                    while (reader.Read())
                    {
                        if (!ID.Equals(reader.VGetString(idCol)))
                        {
                            ID = reader.VGetString(idCol);
                            update = new UpdateObject();
                            update.Data.Add("id", new DataPair(ID, ID));
                            update.SObjectType = reader.VGetString(objectTypeCol);
                            // The record is returned only if account__v on its first row is
                            // shorter than 20 characters. Example: an 18-character account keeps
                            // it, while a 20-character one builds the object but drops it.
                            if (reader.VGetString(accountCol).Length < 20)
                                updatedObjects.Add(update);
                        }

                        // The first log row for a field wins over later duplicates.
                        if (!update.Data.ContainsKey(reader.VGetString(fieldCol)))
                            update.Data.Add(reader.VGetString(fieldCol), new DataPair(reader.VGetString(valueCol), reader.VGetString(newValueCol)));
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("CommFunc getUpdatedSubmittedObjects", e);
            }

            addRequiredFields(conn, ref updatedObjects);

            foreach (UpdateObject obj in updatedObjects)
            {
                setEntityReference(conn, ref (obj._data));
            }
           
            return updatedObjects;
        }

        /// <summary>
        /// Every default from MobileTransactionUtils.getRequiredFieldDefaults replaces any logged
        /// value with DataPair("", default). Example: status ("a","b") with default "c" becomes
        /// ("", "c"), losing both the logged original and new value.
        /// </summary>
        public static void addRequiredFields(SQLiteConnection conn, ref List<UpdateObject> updatedObjects, bool checkNewDescribe = true)
        {
            foreach (UpdateObject obj in updatedObjects)
            {
                Dictionary<string, string> reqFields = MobileTransactionUtils.getRequiredFieldDefaults(conn, obj.SObjectType, obj.Data["id"].OriginalValue, checkNewDescribe);

                foreach (KeyValuePair<string, string> kvp in reqFields)
                {
                    if (obj.Data.ContainsKey(kvp.Key))
                        obj.Data[kvp.Key] = new DataPair("", kvp.Value);
                    else
                        obj.Data.Add(kvp.Key, new DataPair("", kvp.Value));
                }
            }
        }

        // clears out the submitted updates after they have been uploaded successfully
        public static void clearUpdates(SQLiteConnection conn, List<UpdateObject> updatedObjects)
        {
            // One command is reused for every object. Success is not checked here, unlike
            // clearSubmittedUpdates.
            SQLiteCommand comm1 = conn.CreateCommand();
            foreach (UpdateObject update in updatedObjects)
            {
                if (update != null && update.Data != null && update.Data.ContainsKey("id") && update.Data["id"] != null && !string.IsNullOrEmpty(update.Data["id"].OriginalValue) && update.Data["id"].OriginalValue.Length > 20 && MetadataProvider.DoesFieldExist(update.SObjectType, "mobile_id__v"))
                {
                    comm1.CommandText = $"Update {update.SObjectType} set IsChanged_vod = 'false' where id = '{MetadataProvider.EscapeSingleQuotes(update.Data["id"].OriginalValue)}' or mobile_id__v = '{MetadataProvider.EscapeSingleQuotes(update.Data["id"].OriginalValue)}'";
                }
                else
                {
                    comm1.CommandText = $"Update {update.SObjectType} set IsChanged_vod = 'false' where id = '{MetadataProvider.EscapeSingleQuotes(update.Data["id"].OriginalValue)}'";
                }
                try
                {
                    comm1.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    Logger.WriteException("clearUpdates", e);
                }

                // Runs even when the flag reset failed, because each statement has its own try.
                comm1.CommandText = "Delete from UpdateLog_vod where id='" + MetadataProvider.EscapeSingleQuotes(update.Data["id"].OriginalValue) + "'";
                try
                {
                    comm1.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    Logger.WriteException("clearUpdates", e);
                }
            }

            comm1.Dispose();
        }


        /// <summary>
        /// Same two steps as clearUpdates, but only for objects whose Success is set. The rows of
        /// failed objects keep their flag and log entries.
        /// </summary>
        public static void clearSubmittedUpdates(SQLiteConnection conn, List<UpdateObject> updatedObjects)
        {
            SQLiteCommand comm1 = conn.CreateCommand();
            foreach (UpdateObject update in updatedObjects)
            {
                if (update.Success)
                {
                    if (update != null && update.Data != null && update.Data.ContainsKey("id") && update.Data["id"] != null && !string.IsNullOrEmpty(update.Data["id"].OriginalValue) && update.Data["id"].OriginalValue.Length > 20 && MetadataProvider.DoesFieldExist(update.SObjectType, "mobile_id__v"))
                    {
                        comm1.CommandText = $"Update {update.SObjectType} set IsChanged_vod = 'false' where id = '{MetadataProvider.EscapeSingleQuotes(update.Data["id"].OriginalValue)}' or mobile_id__v = '{MetadataProvider.EscapeSingleQuotes(update.Data["id"].OriginalValue)}'";
                    }
                    else
                    {
                        comm1.CommandText = $"Update {update.SObjectType} set IsChanged_vod = 'false' where id = '{MetadataProvider.EscapeSingleQuotes(update.Data["id"].OriginalValue)}'";
                    }
                    try
                    {
                        comm1.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        Logger.WriteException("clearUpdates", e);
                    }

                    comm1.CommandText = "Delete from UpdateLog_vod where id='" + MetadataProvider.EscapeSingleQuotes(update.Data["id"].OriginalValue) + "'";
                    try
                    {
                        comm1.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        Logger.WriteException("clearUpdates", e);
                    }
                }
            }
        }

        /// <summary>
        /// Example: own status ("a","b") merged with incoming status ("b","c") gives ("a","c"),
        /// keeping the earliest original value. A field that is new to this object takes the
        /// incoming DataPair instance itself, so both objects then share it. ExcludeOldValueFields
        /// and SObjectType are left unchanged.
        /// </summary>
        public void Merge(UpdateObject newUpdate)
        {
            foreach (var field in newUpdate.Data.Keys)
            {
                if (Data.ContainsKey(field))
                    Data[field].NewValue = newUpdate.Data[field].NewValue;
                else
                    Data[field] = newUpdate.Data[field];
            }
        }

        /// <summary>
        /// Passes each field's NewValue with the type to
        /// AttachmentFieldSyncUtils.FindPendingUploadsInData and returns its set unchanged.
        /// </summary>
        public HashSet<string> GetUploadAttachmentFields()
        {
            Dictionary<string, string> dataDict = new Dictionary<string, string>();
            foreach (var field in Data.Keys)
            {
                dataDict[field] = Data[field].NewValue;
            }
            return AttachmentFieldSyncUtils.FindPendingUploadsInData(SObjectType, dataDict);
        }

        public static void setEntityReference(SQLiteConnection conn, ref Dictionary<string, DataPair> data)
        {
            if (!data.ContainsKey("entity_reference_id__v"))
                return;
            
            // if it already is set, we don't need to do anything
            if (!string.IsNullOrEmpty(data["entity_reference_id__v"].NewValue))
                return;

            // if the account is set, set the entity reference id to the account
            if (data.ContainsKey("account__v") && !string.IsNullOrEmpty(data["account__v"].NewValue))
            {
                // Keeps the entity reference's OriginalValue and takes account__v's NewValue.
                // Example: entity ("", "") with account ("", "ACC1") becomes ("", "ACC1"). A new
                // DataPair replaces the old instance instead of mutating it.
                data["entity_reference_id__v"] = new DataPair(data["entity_reference_id__v"].OriginalValue, data["account__v"].NewValue);
                return;
            }
        }

    }

    /// <summary>
    /// A field's value as logged before the change and the value to write. Required defaults use ""
    /// as the original value.
    /// </summary>
    [DataContract]
    public class DataPair
    {
        private string originalValue;
        private string newValue;

        public DataPair(string originalValue, string newValue)
        {
            this.originalValue = originalValue;
            this.newValue = newValue;
        }

        [DataMember]
        public string OriginalValue { get => originalValue; set => originalValue = value; }
        [DataMember]
        public string NewValue { get => newValue; set => newValue = value; }
        /// <summary>
        /// Returns the original value, so an id pair prints as the record id. StampUploadTimeStamp
        /// relies on this, and a null original yields null.
        /// </summary>
        public override string ToString()
        {
            return originalValue;
        }
    }
}
