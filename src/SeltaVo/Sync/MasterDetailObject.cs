/*
 * Collects a locally edited master-detail record from SQLite, meaning one head row and its child
 * rows, as MTransaction entries for upload. It then writes them as mobile-transaction XML and
 * afterwards updates the local rows. getMasterDetailObjectsId finds new or changed head rows and
 * maps each one's child ids to a new-or-changed flag. getMDObjectRTS, called through
 * getMasterDetailObjects, turns one such info into an object whose Transactions hold the head
 * first when it is found, then the children, with ParentTransaction set to the head.
 * writeTransaction serializes that list; reapply, clearSubmittedFlags, clearRealTimeFlags and
 * StampUploadTimeStamp write rows back, reset IsNew_vod/IsChanged_vod or stamp upload times,
 * several of them keyed on each record's Success. Throughout, ids longer than 20 characters are
 * matched against both id and mobile_id__v where the table has that column.
 */
using Metadata;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Data;
using System.Xml;
using System.Runtime.Serialization;
using SeltaVo.Database;
using SeltaVo.Repository;
using SQLite;
using System.Net.Http;
using Newtonsoft.Json;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Model;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Common.Models;
using SeltaVo.Service;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using System.Collections.Concurrent;
using Tortenex.CrmDesktop.ValroNor;
using MelneDor.Common.Wrappers;

namespace SeltaVo.Sync
{
    /// <summary>
    /// Holds one head record and its children as MTransaction entries in the inherited Transactions
    /// list. ParentTransaction points at the head and must be set for writeTransaction to emit
    /// anything. SObjectType and IsSubmit are data members, so they travel with the serialized
    /// object.
    /// </summary>
    [DataContract]
    public class MasterDetailObject : MobileTransactions
    {
        /// <summary>
        /// SObject type of the head record; writeTransaction derives the XML type attribute and the
        /// status handling from it.
        /// </summary>
        string _sObjectType;
        /// <summary>
        /// Set to true only by writeTransaction: when the head status is submitted__v on any type
        /// but data_change_request__v, or completed__v on content_acknowledgement__v. Nothing here
        /// resets it.
        /// </summary>
        bool _isSubmit;

        /// <summary>
        /// Constructor for MasterDetailObject. Requires the SObject Type of the head record of the related MDL to instantiate.
        /// </summary>
        /// <param name="sObjectType"></param>
        public MasterDetailObject(string sObjectType)
        {
            _sObjectType = sObjectType;
        }

        /// <summary>
        /// Resolved through the service locator on every access rather than cached, and likewise
        /// for MetadataDbService below.
        /// </summary>
        private static IMetadataProvider MetadataProvider
        {
            get { return ServiceLocator.Current.GetInstance<IMetadataProvider>(); }
        }

        private static IMetadataDbService MetadataDbService
        {
            get { return ServiceLocator.Current.GetInstance<IMetadataDbService>(); }
        }

        [DataMember]
        public bool IsSubmit
        {
            get { return _isSubmit; }
            set { _isSubmit = value; }
        }

        [DataMember]
        public string SObjectType
        {
            get { return _sObjectType; }
            set { _sObjectType = value; }
        }

        /// <summary>
		/// Builds a MasterDetailObject CSObject from the logged in user's copy of the SObject in whole
		/// </summary>
		/// <param name="conn"></param>
		/// <param name="info"></param>
		/// <returns>CSObject</returns>
		public static MasterDetailObject getMDObjectRTS(SQLiteConnection conn, MasterDetailObjectInfo info)
        {
            // The result carries info.Id as its TransactionId even when no head row is found. In
            // that case Transactions hold only children and ParentTransaction stays null.
            MasterDetailObject retVal = new MasterDetailObject(info.SObjectType);
            SQLiteCommand command = conn.CreateCommand();
            StringBuilder fields;

            // Every select starts with id and both sync flags, because later steps read and
            // overwrite those keys in the row dictionary; getFieldsForSync appends the synced
            // columns after them.
            fields = new StringBuilder("id, IsNew_vod, IsChanged_vod");
            // The head's field list is looked up on the connection from IDbConnectionProvider,
            // while the child field list further down is looked up on conn.
            var realTimeFieldsMaster = ServiceLocator.Current.GetInstance<IDbConnectionProvider>().SqliteConn;
            MobileTransactionUtils.getFieldsForSync(realTimeFieldsMaster, info.SObjectType, ref fields);

            // The null check on info comes after info.SObjectType has already been read above, so a
            // null info throws before this point.
            if (info != null && !string.IsNullOrEmpty(info.Id) && info.Id.Length > 20 && MetadataProvider.DoesFieldExist(info.SObjectType, "mobile_id__v"))
            {
                // An id longer than 20 characters may be the row's mobile id, so both columns are
                // matched. The same value is bound twice, once for each placeholder, in
                // placeholder order.
                command.CommandText = $"Select {fields.ToString()} from {info.SObjectType} where id = ? or mobile_id__v = ? LIMIT 1";
                command.Bind(info.Id); command.Bind(info.Id);
            }
            else
            {
                command.CommandText = $"Select {fields.ToString()} from {info.SObjectType} where id = ? LIMIT 1";
                command.Bind(info.Id);
            }
            retVal.TransactionId = info.Id;
            try
            {
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        MTransaction rec = new MTransaction(info.SObjectType);
                        // readData receives info.IsNew, so the head is read in new or update form
                        // to match how it will be sent.
                        rec.Data = MobileTransactionUtils.readData(reader, info.IsNew, info.SObjectType);

                        // For an existing head, the required-field defaults from
                        // getRequiredFieldDefaults overwrite any value just read and add keys that
                        // are missing, so the outgoing update always carries them.
                        if (!info.IsNew)
                        {
                            var requiredFieldDefaults = MobileTransactionUtils.getRequiredFieldDefaults(conn, info.SObjectType, info.Id, true);
                            foreach (var reqField in requiredFieldDefaults)
                            {
                                if (rec.Data.ContainsKey(reqField.Key))
                                    rec.Data[reqField.Key] = reqField.Value;
                                else
                                    rec.Data.Add(reqField.Key, reqField.Value);
                            }
                        }

                        Dictionary<string, string> tmpDict = rec.Data;
                        // setEntityReference takes the dictionary by ref and may replace it, which
                        // is why rec.Data is assigned back from tmpDict below.
                        MobileTransactionUtils.setEntityReference(conn, ref tmpDict, info.SObjectType);
                        // The flags are forced: IsNew_vod mirrors info.IsNew and IsChanged_vod is
                        // always true in the outgoing head, whatever the stored values were.
                        if (rec.Data.ContainsKey("IsNew_vod"))
                        {
                            rec.Data["IsNew_vod"] = info.IsNew ? "true" : "false";
                        }
                        if (rec.Data.ContainsKey("IsChanged_vod"))
                        {
                            rec.Data["IsChanged_vod"] = "true";
                        }
                        rec.Data = tmpDict;
                        // TransactionId is taken from the row that was read, which can differ from
                        // info.Id when the match was made on mobile_id__v.
                        rec.TransactionId = tmpDict["id"];
                        retVal.Transactions.Add(rec);
                        // The head is added to Transactions before any child, so it is the first
                        // record written by writeTransaction.
                        retVal.ParentTransaction = rec;
                    }
                }
            }
            catch (System.Exception e)
            {
                // A failure while reading the head is logged and swallowed. Children are still
                // loaded, but ParentTransaction stays null, so writeTransaction will later write
                // nothing for this object.
                Logger.WriteException("getMDObject", e);
            }

            // The child field list is rebuilt from scratch, because fields still holds the head's
            // columns.
            fields = new StringBuilder("id, IsNew_vod, IsChanged_vod");
            MobileTransactionUtils.getFieldsForSync(conn, info.ChildSObjectType, ref fields);
            // RelatedMDIds maps a child id to true when the child is new and to false when it only
            // changed. For example, {c1: true, c2: false} puts c1 in this query and c2 in the
            // update query further down.
            var newChildIds = info.RelatedMDIds.Where(x => x.Value == true).Select(x => x.Key);
            if (newChildIds.Any())
            {
                command = conn.CreateCommand();
                var mobileIdField = MetadataProvider.GetFieldDefn(info.ChildSObjectType, "mobile_id__v", true);
                // The mobile-id form is used only when the child table defines mobile_id__v and at
                // least one id is longer than 20 characters. That same test guarantees the
                // mobile_id__v IN list below is not empty.
                if (mobileIdField != null && newChildIds.Any(x => x != null && x.Length > 20))
                { // need to do a big sql query to include possible right ids
                    // Placeholders are positional, so the parent id is bound first, then
                    // BindInList binds all ids, then the long ones. With three ids where one is
                    // long, five values are bound in the order the ? marks appear: parent, three
                    // ids, the long id.
                    if (string.IsNullOrEmpty(info.MobileId))
                    {
                        command.Bind(info.Id);
                        String strSet = BindInList(command, newChildIds);
                        String strMobileIdSet = BindInList(command, newChildIds.Where(x => x != null && x.Length > 20));
                        command.CommandText = $"Select {fields.ToString()} from {info.ChildSObjectType} where {info.ParentFieldName} = ? and (id IN {strSet} OR mobile_id__v IN {strMobileIdSet})";
                    }
                    else
                    {
                        // When the head also has a mobile id, children may point at either value,
                        // so both are bound for the OR on the parent field before the two IN
                        // lists.
                        command.Bind(info.Id); command.Bind(info.MobileId);
                        String strSet = BindInList(command, newChildIds);
                        String strMobileIdSet = BindInList(command, newChildIds.Where(x => x != null && x.Length > 20));
                        command.CommandText = $"Select {fields.ToString()} from {info.ChildSObjectType} where ({info.ParentFieldName} = ? OR {info.ParentFieldName} = ?) and (id IN {strSet} OR mobile_id__v IN {strMobileIdSet})";
                    }
                }
                else if (string.IsNullOrEmpty(info.MobileId))
                {
                    command.Bind(info.Id);
                    // BindInList runs while this string is concatenated, after the parent id is
                    // already bound, so the bind order still matches the placeholder order.
                    command.CommandText = "Select " + fields.ToString() + " from " + info.ChildSObjectType + " where " + info.ParentFieldName + "= ? and id IN " + BindInList(command, newChildIds);
                }
                else
                {
                    command.Bind(info.Id); command.Bind(info.MobileId);
                    command.CommandText = $"Select {fields.ToString()} from {info.ChildSObjectType} where ({info.ParentFieldName}= ? OR {info.ParentFieldName} = ?) and id IN {BindInList(command, newChildIds)}";
                }
                try
                {
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            MTransaction rec = new MTransaction(info.ChildSObjectType);
                            // New children are read in new form with their type, and both flags
                            // are forced to true in the outgoing data regardless of the stored
                            // values.
                            var stuff = MobileTransactionUtils.readData(reader, true, info.ChildSObjectType);
                            if (stuff.ContainsKey("IsNew_vod"))
                            {
                                stuff["IsNew_vod"] = "true";
                            }
                            if (stuff.ContainsKey("IsChanged_vod"))
                            {
                                stuff["IsChanged_vod"] = "true";
                            }
                            rec.Data = stuff;
                            // Each child's TransactionId comes from the row actually read, which
                            // can differ from the RelatedMDIds key when the match was on
                            // mobile_id__v.
                            rec.TransactionId = stuff["id"];
                            retVal.Transactions.Add(rec);
                        }
                    }
                }
                catch (System.Exception e)
                {
                    // A failing child query is logged; the head and any rows already read stay in
                    // the result.
                    Logger.WriteException("getMDObject", e);
                }
            }

            // Children flagged false are existing records to update. The query building below
            // mirrors the new-child block, including the bind order.
            var updateChildIds = info.RelatedMDIds.Where(x => x.Value == false).Select(x => x.Key);
            if (updateChildIds.Any())
            {
                command = conn.CreateCommand();
                var mobileIdField = MetadataProvider.GetFieldDefn(info.ChildSObjectType, "mobile_id__v", true);
                if (mobileIdField != null && updateChildIds.Any(x => x != null && x.Length > 20))
                { // need to do a big sql query to include possible right ids
                    if (string.IsNullOrEmpty(info.MobileId))
                    {
                        command.Bind(info.Id);
                        String strSet = BindInList(command, updateChildIds);
                        String strMobileIdSet = BindInList(command, updateChildIds.Where(x => x != null && x.Length > 20));
                        command.CommandText = $"Select {fields.ToString()} from {info.ChildSObjectType} where {info.ParentFieldName} = ? and (id IN {strSet} OR mobile_id__v IN {strMobileIdSet})";
                    }
                    else
                    {
                        command.Bind(info.Id); command.Bind(info.MobileId);
                        String strSet = BindInList(command, updateChildIds);
                        String strMobileIdSet = BindInList(command, updateChildIds.Where(x => x != null && x.Length > 20));
                        command.CommandText = $"Select {fields.ToString()} from {info.ChildSObjectType} where ({info.ParentFieldName} = ? OR {info.ParentFieldName} = ?) and (id IN {strSet} OR mobile_id__v IN {strMobileIdSet})";
                    }
                }
                else if (string.IsNullOrEmpty(info.MobileId))
                {
                    command.Bind(info.Id);
                    command.CommandText = "Select " + fields.ToString() + " from " + info.ChildSObjectType + " where " + info.ParentFieldName + "= ? and id IN " + BindInList(command, updateChildIds);
                }
                else
                {
                    command.Bind(info.Id); command.Bind(info.MobileId);
                    command.CommandText = $"Select {fields.ToString()} from {info.ChildSObjectType} where ({info.ParentFieldName}= ? OR {info.ParentFieldName} = ?) and id IN {BindInList(command, updateChildIds)}";
                }
                try
                {
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            MTransaction rec = new MTransaction(info.ChildSObjectType);
                            // Changed children are read with only the reader and the false flag,
                            // and only IsChanged_vod is forced; IsNew_vod keeps whatever was
                            // stored.
                            var stuff = MobileTransactionUtils.readData(reader, false);
                            if (stuff.ContainsKey("IsChanged_vod"))
                            {
                                stuff["IsChanged_vod"] = "true";
                            }
                            rec.Data = stuff;
                            rec.TransactionId = stuff["id"];
                            retVal.Transactions.Add(rec);
                        }
                    }
                }
                catch (System.Exception e)
                {
                    Logger.WriteException("getMdObject", e);
                }
            }
            // The object is returned even if every query failed; callers can tell from
            // ParentTransaction and the Transactions count.
            return retVal;
        }

        /// <summary>
        /// Builds the same head-then-children shape as getMDObjectRTS from explicit arguments, but
        /// chooses children by their stored flags rather than a supplied id map. First every child
        /// with IsNew_vod 'true' is read, then every child with IsNew_vod 'false' and IsChanged_vod
        /// 'true'. Children are matched only on parentFieldName equal to id, and the head's flags
        /// are left as read.
        /// </summary>
        public static MasterDetailObject getMDObject(SQLiteConnection conn, string id, bool isNew, string sObjectType, string sChildObjectType, string parentFieldName)
        {
            MasterDetailObject retVal = new MasterDetailObject(sObjectType);
            SQLiteCommand command = conn.CreateCommand();

            StringBuilder fields;

            fields = new StringBuilder("id, IsNew_vod, IsChanged_vod");
            // As in getMDObjectRTS, the head's sync field list comes from the provider's
            // connection, not from conn.
            var realTimeFields = ServiceLocator.Current.GetInstance<IDbConnectionProvider>().SqliteConn;

            MobileTransactionUtils.getFieldsForSync(realTimeFields, sObjectType, ref fields);
            // Same long-id rule as in getMDObjectRTS: an id over 20 characters also matches
            // mobile_id__v when the head table has that column.
            if (!string.IsNullOrEmpty(id) && id.Length > 20 && MetadataProvider.DoesFieldExist(sObjectType, "mobile_id__v"))
            {
                command.CommandText = $"Select {fields.ToString()} from {sObjectType} where id = ? or mobile_id__v = ? LIMIT 1";
                command.Bind(id); command.Bind(id);
            }
            else
            {
                command.CommandText = $"Select {fields.ToString()} from {sObjectType} where id = ? LIMIT 1";
                command.Bind(id);
            }
            // TransactionId starts as the id passed in and is not updated from the row read; only
            // the head record's own TransactionId is.
            retVal.TransactionId = id;
            try
            {
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        MTransaction rec = new MTransaction(sObjectType);
                        rec.Data = MobileTransactionUtils.readData(reader, isNew, sObjectType);
                        if (!isNew)
                        {
                            var requiredFieldDefaults = MobileTransactionUtils.getRequiredFieldDefaults(conn, sObjectType, id, true);
                            foreach (var reqField in requiredFieldDefaults)
                            {
                                if (rec.Data.ContainsKey(reqField.Key))
                                    rec.Data[reqField.Key] = reqField.Value;
                                else
                                    rec.Data.Add(reqField.Key, reqField.Value);
                            }
                        }

                        Dictionary<string, string> tmpDict = rec.Data;
                        // setEntityReference may replace the dictionary through ref, hence the
                        // reassignment to rec.Data.
                        MobileTransactionUtils.setEntityReference(conn, ref tmpDict, sObjectType);
                        rec.Data = tmpDict;
                        rec.TransactionId = tmpDict["id"];
                        retVal.Transactions.Add(rec);
                        retVal.ParentTransaction = rec;
                    }
                }
            }
            catch (System.Exception e)
            {
                // If the head query fails, ParentTransaction stays null but the two child queries
                // still run.
                Logger.WriteException("getMDObject", e);
            }

            fields = new StringBuilder("id, IsNew_vod, IsChanged_vod");
            MobileTransactionUtils.getFieldsForSync(conn, sChildObjectType, ref fields);
            command = conn.CreateCommand();
            // The flag columns are compared as text, so only rows whose IsNew_vod is exactly
            // 'true' are taken as new children.
            command.CommandText = "Select " + fields.ToString() + " from " + sChildObjectType + " where " +
                parentFieldName + "= ? and IsNew_vod='true'";
            command.Bind(id);
            try
            {
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        MTransaction rec = new MTransaction(sChildObjectType);
                        // New children are read in new form and their flags are left as stored,
                        // unlike in getMDObjectRTS.
                        var stuff = MobileTransactionUtils.readData(reader, true, sChildObjectType);
                        rec.Data = stuff;
                        rec.TransactionId = stuff["id"];
                        retVal.Transactions.Add(rec);
                    }
                }
            }
            catch (System.Exception e)
            {
                Logger.WriteException("getMDObject", e);
            }

            command = conn.CreateCommand();
            // Existing children qualify only with IsNew_vod 'false' and IsChanged_vod 'true', so
            // this query and the previous one never return the same row.
            command.CommandText = "Select " + fields.ToString() + " from " + sChildObjectType + " where " +
                parentFieldName + " = ? and IsNew_vod='false' and IsChanged_vod='true'";
            command.Bind(id);
            try
            {
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        MTransaction rec = new MTransaction(sChildObjectType);
                        var stuff = MobileTransactionUtils.readData(reader, false);
                        rec.Data = stuff;
                        rec.TransactionId = stuff["id"];
                        retVal.Transactions.Add(rec);
                    }
                }

            }
            catch (System.Exception e)
            {
                Logger.WriteException("getMdObject", e);
            }

            return retVal;
        }

        /// <summary>
        /// Writes one MOBILE_TRANSACTIONS element holding every MTransaction in list order. For a
        /// submitted or completed head it adds a trailing update that sets the status. substitutes
        /// collects the id of a newly created head. Exceptions are logged and swallowed.
        /// </summary>
        public void writeTransaction(SQLiteConnection conn, XmlWriter xmlout, ref HashSet<String> substitutes)
        {
            // Without a head there is no id or status to write, so nothing is emitted at all.
            if (ParentTransaction == null)
                return;
            try
            {
                string transactionId = ParentTransaction.Data["id"];
                xmlout.WriteStartElement("MOBILE_TRANSACTIONS");

                // data_change_request__v and inventory_monitoring__v get fixed type strings; every
                // other type is written under its own name.
                if (_sObjectType == "data_change_request__v")
                {
                    xmlout.WriteAttributeString("type", "data_change_request__v");
                }
                else if (_sObjectType == "inventory_monitoring__v")
                {
                    xmlout.WriteAttributeString("type", "Inventory Monitoring");
                }
                else
                {
                    xmlout.WriteAttributeString("type", _sObjectType);
                }

                // The object's TransactionId is reset to the head's current id, which may be the
                // server id found through a mobile-id match.
                TransactionId = transactionId;
                xmlout.WriteAttributeString("id", transactionId);

                // IsNew_vod is read without a key check, so a head lacking it throws and is caught
                // at the end of the method.
                bool isNewTransaction = ParentTransaction.Data["IsNew_vod"].Equals("true");
                string recordStatus = string.Empty;
                // Resolves the status column name for this type. When the head has no such key,
                // recordStatus stays empty and neither status branch below applies.
                string statusName = SObject.GetAssociatedStatusName(_sObjectType, true);
                if (ParentTransaction.Data.ContainsKey(statusName))
                {
                    recordStatus = ParentTransaction.Data[statusName];
                }

                // A submitted head, other than a data change request, is written as saved__v so
                // the records go out as saved. The real status is applied by the trailing update.
                // This changes ParentTransaction.Data in memory as well.
                if (recordStatus.Equals("submitted__v") &&
                    _sObjectType != "data_change_request__v")
                {
                    ParentTransaction.Data[statusName] = "saved__v";
                    _isSubmit = true;
                }
                else if (recordStatus.Equals("completed__v") &&
                    _sObjectType == "content_acknowledgement__v")
                {
                    // For a completed content acknowledgement, the status key is dropped from the
                    // head's data instead; the trailing update below carries completed__v.
                    ParentTransaction.Data.Remove(statusName);
                    _isSubmit = true;
                }

                // Records that are not MTransaction are skipped, and the head is written first
                // because it is first in Transactions.
                foreach (MobileTransaction r in Transactions)
                {
                    MTransaction rec = r as MTransaction;
                    if (rec != null)
                    {
                        MobileXMLHelpers.WriteMobileCommObject(conn, xmlout, rec.SObjectType, rec.Data, substitutes, rec.PurgedFields);
                        // The new head's id is added only after its own record is written, so
                        // substitutes holds it while each later record is written.
                        if (isNewTransaction && rec.Equals(ParentTransaction))
                            substitutes.Add(transactionId);
                    }
                }

                // Example: a submitted head with id x yields a MOBILE_TRANSACTION with action U, a
                // FIELD for the status column with value submitted__v, and a FIELD id with value
                // x. Data change requests never get this element.
                if (recordStatus.Equals("submitted__v") ||
                    recordStatus.Equals("completed__v"))
                {
                    if (_sObjectType != "data_change_request__v")
                    {
                        xmlout.WriteStartElement("MOBILE_TRANSACTION");
                        xmlout.WriteAttributeString("id", transactionId);
                        xmlout.WriteAttributeString("action", "U");
                        xmlout.WriteStartElement("OBJECT");
                        xmlout.WriteAttributeString("name", _sObjectType);
                        xmlout.WriteStartElement("FIELD");
                        xmlout.WriteAttributeString("name", SObject.GetAssociatedStatusName(_sObjectType, true));
                        xmlout.WriteAttributeString("value", recordStatus);
                        xmlout.WriteEndElement();
                        xmlout.WriteStartElement("FIELD");
                        xmlout.WriteAttributeString("name", "id");
                        // An id longer than 20 characters is wrapped in @ on each side; shorter
                        // ids are written unchanged.
                        xmlout.WriteAttributeString("value", (transactionId.Length > 20 ? "@" + transactionId + "@" : transactionId));
                        xmlout.WriteEndElement();
                        xmlout.WriteEndElement();
                        xmlout.WriteEndElement();
                    }
                }
                // Closes MOBILE_TRANSACTIONS, which is only reached when no exception occurred.
                xmlout.WriteEndElement();
            }
            catch (System.Exception e)
            {
                // Exceptions from XML writing or dictionary lookups are logged and not rethrown,
                // so callers get no signal of failure.
                Logger.WriteException("writeTransaction", e);
            }
        }

        /// <summary>
        /// Looks in the passed in conn for new or changed MD head records and collects their ids together with the ids of their related child records.
        /// </summary>
        /// <param name="conn"></param>
        /// <returns>A list of master detail object infos</returns>
        public static List<MasterDetailObjectInfo> getMasterDetailObjectsId(SQLiteConnection conn, string sObjectType, string sChildObjectType,
            string parentFieldName, string orderBy = null, string extraWhere = null)
        {
            // Runs two head queries, new rows and then changed existing rows, so every new head
            // precedes every changed one in the list. The predicates exclude each other, so a head
            // appears only once. Each info then gets its children's ids with their new flag.
            List<MasterDetailObjectInfo> list = new List<MasterDetailObjectInfo>();
            // When the head table does not exist, an empty list is returned without touching the
            // child table.
            if (MetadataDbService.DoesTableExist(sObjectType, conn))
            {
                SQLiteCommand commandQuery = conn.CreateCommand();

                // mobile_id__v is selected only when metadata defines it. The info then carries
                // the mobile id, which is later used to match children by either id.
                bool bHasMobileID = MetadataProvider.GetFieldDefn(sObjectType, "mobile_id__v", true) != null;

                if (bHasMobileID)
                {
                    // extraWhere is inserted as raw SQL after an AND, so it must be a complete
                    // condition.
                    if (!string.IsNullOrEmpty(extraWhere))
                    {
                        commandQuery.CommandText = $"Select id, mobile_id__v from {sObjectType} where (IsNew_vod='true') and {extraWhere}";
                    }
                    else
                    {
                        commandQuery.CommandText = $"Select id, mobile_id__v from {sObjectType} where (IsNew_vod='true')";
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(extraWhere))
                    {
                        commandQuery.CommandText = "Select id from " + sObjectType + " where (IsNew_vod='true') and " + extraWhere;
                    }
                    else
                    {
                        commandQuery.CommandText = "Select id from " + sObjectType + " where (IsNew_vod='true')";
                    }
                }

                // orderBy is appended with no separator, so it must start with a space and contain
                // its own ORDER BY.
                if (!string.IsNullOrEmpty(orderBy))
                    commandQuery.CommandText += orderBy;

                try
                {
                    using (SQLiteDataReader reader = commandQuery.ExecuteReader())
                    {
                        int idIx = reader.GetOrdinal("id");
                        int mobileIdIx = -1;
                        if (bHasMobileID)
                        {
                            mobileIdIx = reader.GetOrdinal("mobile_id__v");
                        }

                        while (reader.Read())
                        {
                            string id = reader.VGetString(idIx);
                            MasterDetailObjectInfo rec = new MasterDetailObjectInfo { Id = id, IsNew = true, SObjectType = sObjectType, ChildSObjectType = sChildObjectType, ParentFieldName = parentFieldName };
                            // MobileId is filled only when the column was selected; otherwise it
                            // stays unset and children are matched on id alone.
                            if (bHasMobileID && mobileIdIx >= 0)
                                rec.MobileId = reader.VGetString(mobileIdIx);
                            list.Add(rec);
                        }
                    }
                }
                catch (System.Exception e)
                {
                    Logger.WriteException("getMasterDetailObjects", e);
                }

                // The same command is reused for the second query. It has no bound values, so only
                // its text needs replacing.
                if (bHasMobileID)
                {
                    if (!string.IsNullOrEmpty(extraWhere))
                    {
                        commandQuery.CommandText = $"Select id, mobile_id__v from {sObjectType} where (IsNew_vod='false' AND IsChanged_vod='true') and {extraWhere}";
                    }
                    else
                    {
                        commandQuery.CommandText = $"Select id, mobile_id__v from {sObjectType} where (IsNew_vod='false' AND IsChanged_vod='true')";
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(extraWhere))
                    {
                        commandQuery.CommandText = "Select id from " + sObjectType + " where (IsNew_vod='false' AND IsChanged_vod='true') and " + extraWhere;
                    }
                    else
                    {
                        commandQuery.CommandText = "Select id from " + sObjectType + " where (IsNew_vod='false' AND IsChanged_vod='true')";
                    }
                }

                if (!string.IsNullOrEmpty(orderBy))
                    commandQuery.CommandText += orderBy;

                try
                {
                    using (SQLiteDataReader reader = commandQuery.ExecuteReader())
                    {
                        int idIx = reader.GetOrdinal("id");
                        int mobileIdIx = -1;
                        if (bHasMobileID)
                        {
                            mobileIdIx = reader.GetOrdinal("mobile_id__v");
                        }

                        while (reader.Read())
                        {
                            string id = reader.VGetString(idIx);
                            MasterDetailObjectInfo rec = new MasterDetailObjectInfo { Id = id, IsNew = false, SObjectType = sObjectType, ChildSObjectType = sChildObjectType, ParentFieldName = parentFieldName };
                            if (bHasMobileID && mobileIdIx >= 0)
                                rec.MobileId = reader.VGetString(mobileIdIx);
                            list.Add(rec);
                        }
                    }
                }
                catch (System.Exception e)
                {
                    Logger.WriteException("getMasterDetailObjects", e);
                }

                // Children are gathered only if the child table exists; otherwise every info keeps
                // an empty RelatedMDIds.
                if (MetadataDbService.DoesTableExist(sChildObjectType, conn))
                {
                    foreach (MasterDetailObjectInfo parent in list)
                    {
                        // A fresh command is created per parent, because bound values accumulate
                        // on a command and would misalign the placeholders.
                        commandQuery = conn.CreateCommand();
                        // Children may reference the head by its server id or by its mobile id, so
                        // both are matched when a mobile id is known.
                        if (string.IsNullOrEmpty(parent.MobileId))
                        {
                            commandQuery.CommandText = "Select id, IsNew_vod, IsChanged_vod FROM " + sChildObjectType + " WHERE " + parentFieldName + " = ?";
                            commandQuery.Bind(parent.Id);
                        }
                        else
                        {

                            commandQuery.CommandText = $"Select id, IsNew_vod, IsChanged_vod FROM {sChildObjectType} WHERE {parentFieldName} = ? OR {parentFieldName} = ?";
                            commandQuery.Bind(parent.Id); commandQuery.Bind(parent.MobileId);
                        }
                        try
                        {
                            using (SQLiteDataReader reader = commandQuery.ExecuteReader())
                            {
                                int idIx = reader.GetOrdinal("id");
                                int isNewIx = reader.GetOrdinal("IsNew_vod");
                                int isUpdateIx = reader.GetOrdinal("IsChanged_vod");

                                while (reader.Read())
                                {
                                    string id = reader.VGetString(idIx);
                                    string isNew = reader.VGetString(isNewIx);
                                    string isUpdate = reader.VGetString(isUpdateIx);
                                    // Every child row with a non-empty id and both flags set is
                                    // recorded, not only changed ones. Any IsNew_vod value other
                                    // than 'true' records false, meaning update. A repeated id
                                    // overwrites the earlier entry.
                                    if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(isNew) && !string.IsNullOrEmpty(isUpdate))
                                    {
                                        parent.RelatedMDIds[id] = isNew == "true";
                                    }
                                }
                            }
                        }
                        catch (System.Exception e)
                        {
                            Logger.WriteException("getMasterDetailObjects", e);
                        }
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Builds a MasterDetailObject collection for the logged in user's copy of the MDLs in whole
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="info"></param>
        /// <returns>List<MasterDetailObject> collection</returns>
        public static List<MasterDetailObject> getMasterDetailObjects(SQLiteConnection conn, MasterDetailObjectInfo info)
        {
            // Returns a one-element list holding getMDObjectRTS's result for info. That object has
            // a null ParentTransaction if the head row was not found.
            List<MasterDetailObject> list = new List<MasterDetailObject>();

            MasterDetailObject objectGraph = getMDObjectRTS(conn, info);
            list.Add(objectGraph);

            return list;
        }

        /// <summary>
        /// Builds the submitted data change request master detail object, adding the transactions of its child data change requests
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="dcrId"></param>
        public static MasterDetailObject getShadowAccountMasterDetailObject(SQLiteConnection conn, string dcrId)
        {
            // Returns null when the table is missing, when no row matches, or when the first row
            // read is not dcrId itself.
            MasterDetailObject retVal = null;
            string statusName = "data_change_request_status__v";
            if (MetadataDbService.DoesTableExist("data_change_request__v", conn))
            {
                SQLiteCommand command = conn.CreateCommand();
                // Selects the given request and its child requests that are submitted and either
                // new or changed. Rows are ordered by parent_data_change_request__v, so the given
                // request is expected first.
                command.CommandText = $"Select id, IsNew_vod from  data_change_request__v where (IsNew_vod='true' OR IsChanged_vod='true') AND ({statusName} = 'submitted__v') AND (id = ? OR parent_data_change_request__v = ?) Order By parent_data_change_request__v";
                command.Bind(dcrId); command.Bind(dcrId);
                try
                {
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        string id = "";
                        bool isNew = false;
                        int idId = reader.GetOrdinal("id");
                        int idIsNew = reader.GetOrdinal("IsNew_vod");
                        int idRecords = 0;
                        while (reader.Read())
                        {
                            id = reader.VGetString(idId);
                            isNew = reader.VGetStringAsBool(idIsNew);
                            // Only the first row can become the result, and only when its id is
                            // dcrId. Every other row is built separately and its transactions
                            // appended, which is dropped while retVal is null.
                            if (idRecords == 0 && dcrId == id)
                            {
                                retVal = MasterDetailObject.getMDObject(conn, id, isNew, "data_change_request__v", "data_change_request_line__v", "data_change_request__v");
                            }
                            else
                            {
                                MasterDetailObject tmp = MasterDetailObject.getMDObject(conn, id, isNew, "data_change_request__v", "data_change_request_line__v", "data_change_request__v");
                                // The children's heads come through as transactions too, because
                                // each getMDObject result starts with its own head record.
                                if (retVal != null && tmp != null && tmp.Transactions != null && tmp.Transactions.Count > 0)
                                    retVal.Transactions.AddRange(tmp.Transactions);
                            }
                            idRecords++;
                        }
                    }
                }
                catch (System.Exception e)
                {
                    Logger.WriteException("getShadowAccountMasterDetailObject", e);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Binds each value in order and returns a matching parenthesized list of placeholders. For
        /// example, {a, b} binds a then b and returns (?,?). No values gives () and binds nothing.
        /// Callers must bind any earlier placeholders before calling.
        /// </summary>
        private static string BindInList(SQLiteCommand cmd, IEnumerable<string> values)
        {
            List<string> placeholders = new List<string>();
            foreach (string value in values)
            {
                cmd.Bind(value);
                placeholders.Add("?");
            }
            return "(" + string.Join(",", placeholders) + ")";
        }

        /// <summary>
        /// Writes every MTransaction back to its table through saveRow. It continues past failures
        /// and returns false if any row failed.
        /// </summary>
        public bool reapply(SQLiteConnection conn)
        {
            bool retVal = true;
            if (Transactions != null)
            {
                foreach (MobileTransaction r in Transactions)
                {
                    MTransaction rec = r as MTransaction;
                    if (rec != null)
                    {
                        if (!saveRow(conn, rec.SObjectType, rec.Data)) retVal = false;
                    }
                }
            }
            return retVal;
        }
        /// <summary>
        /// Writes a row only if it carries a mobile id, either as a mobile_id__v key or as an id
        /// longer than 20 characters; any other row returns true untouched. RepoSync.getUpdateId
        /// chooses between an insert when it returns null and an update of the id it returns.
        /// </summary>
        private bool saveRow(SQLiteConnection conn, string objectType, Dictionary<string, string> row)
        {
            string tempid = row["id"];
            string mobileid = "";
            if (row.ContainsKey("mobile_id__v"))
                mobileid = row["mobile_id__v"];
            else if (tempid.Length > 20)
                mobileid = tempid;
            else
                return true;

            SQLiteCommand cmd = conn.CreateCommand();
            string updateid = RepoSync.getUpdateId(conn, objectType, tempid, mobileid);
            if (updateid == null)
            {
                StringBuilder sql = new StringBuilder("Insert into " + objectType + " (");
                StringBuilder val = new StringBuilder(" values (");

                bool first = true;
                foreach (KeyValuePair<string, string> col in row)
                {
                    // Columns rejected by IsFieldValidForSObject are left out of both the column
                    // list and the value list, so the two lists stay aligned.
                    if (!MobileTransactionUtils.IsFieldValidForSObject(objectType, col.Key, conn)) continue;
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        sql.Append(",");
                        val.Append(",");
                    }
                    sql.Append(DBUtils.Esc(col.Key));
                    // An account reference that is not an existing account id is looked up as a
                    // mobile id, and the server id found is bound instead. If no id is found, the
                    // original value is bound below.
                    if (col.Key.Equals("account__v") || col.Key.Equals("entity_reference_id__v"))
                    {
                        if (!MetadataDbService.DoesObjectExist("account__v", col.Value, null))
                        {
                            string id = MobileTransactionUtils.getIdFromMobileId("account__v", col.Value, conn);
                            if (!string.IsNullOrEmpty(id))
                            {
                                val.Append("?"); cmd.Bind(id);
                                continue;
                            }
                        }
                    }
                    val.Append("?"); cmd.Bind(col.Value);
                }
                val.Append(")");
                sql.Append(")").Append(val);
                cmd.CommandText = sql.ToString();
                // Logs the generated insert text; the bound values are not part of it.
                Logger.Info("SQL", cmd.CommandText);
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (System.Exception e)
                {
                    // An insert failure logs the stack trace and reports false to reapply without
                    // trying further.
                    Logger.Error("CallReport saveRow", e.StackTrace);
                    return false;
                }
            }
            else
            {
                // The update uses the same column filtering and account-reference substitution as
                // the insert branch.
                StringBuilder sql = new StringBuilder("Update " + objectType + " SET ");
                bool first = true;
                foreach (KeyValuePair<string, string> col in row)
                {
                    if (!MobileTransactionUtils.IsFieldValidForSObject(objectType, col.Key, conn))
                        continue;
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        sql.Append(",");
                    }
                    sql.Append(DBUtils.Esc(col.Key));
                    if (col.Key.Equals("account__v") || col.Key.Equals("entity_reference_id__v"))
                    {
                        if (!MetadataDbService.DoesObjectExist("account__v", col.Value, null))
                        {
                            string id = MobileTransactionUtils.getIdFromMobileId("account__v", col.Value, conn);
                            if (!string.IsNullOrEmpty(id))
                            {
                                sql.Append(" = ?"); cmd.Bind(id);
                                continue;
                            }
                        }
                    }
                    sql.Append(" = ?"); cmd.Bind(col.Value);
                }
                // The where placeholder follows all SET values, so updateid is bound last. An
                // update id longer than 20 characters also matches mobile_id__v, with the same
                // value bound again.
                sql.Append(" where id = ?"); cmd.Bind(updateid);
                if (!string.IsNullOrEmpty(updateid) && updateid.Length > 20 && MetadataProvider.DoesFieldExist(objectType, "mobile_id__v"))
                {
                    sql.Append(" or mobile_id__v = ?"); cmd.Bind(updateid);
                }
                cmd.CommandText = sql.ToString();
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (System.Exception e)
                {
                    Logger.Error("MasterDetail saveRow", e.Message);
                    Logger.Info("MasterDetail saveRow", e.StackTrace);
                    return false;
                }
            }
            // Also reached after a successful insert or update.
            return true;
        }
        /// <summary>
        /// For each MTransaction whose Success is true, resets both sync flags on its row and
        /// deletes its ErrorList_vod entry. Records without Success keep their flags, so
        /// getMasterDetailObjectsId still selects them.
        /// </summary>
        public void clearSubmittedFlags(SQLiteConnection conn)
        {
            if (Transactions != null)
            {
                foreach (MobileTransaction r in Transactions)
                {
                    MTransaction rec = r as MTransaction;
                    if (rec != null && rec.Success)
                    {
                        SQLiteCommand cmd = conn.CreateCommand();

                        // Long ids also match mobile_id__v when the table has it, so a row still
                        // keyed by its mobile id is found.
                        if (rec.Data != null && rec.Data.ContainsKey("id") && !string.IsNullOrEmpty(rec.Data["id"]) && rec.Data["id"].Length > 20 && MetadataProvider.DoesFieldExist(rec.SObjectType, "mobile_id__v"))
                        {
                            cmd.CommandText = $"Update {rec.SObjectType} set IsNew_vod = 'false', IsChanged_vod = 'false' where id = ? or mobile_id__v = ?";
                            cmd.Bind(rec.Data["id"]); cmd.Bind(rec.Data["id"]);
                        }
                        else
                        {
                            cmd.CommandText = $"Update {rec.SObjectType} set IsNew_vod = 'false', IsChanged_vod = 'false' where id = ?";
                            cmd.Bind(rec.Data["id"]);
                        }

                        Logger.Info("SQL", cmd.CommandText);
                        try
                        {
                            cmd.ExecuteNonQuery();
                        }
                        catch (System.Exception e)
                        {
                            Logger.WriteException("master detail clearFlags", e);
                        }
                        // The ErrorList_vod delete runs even if the flag update failed, and its
                        // errors are ignored.
                        cmd = conn.CreateCommand();
                        cmd.CommandText = "DELETE from ErrorList_vod where id=?";
                        cmd.Bind(rec.Data["id"]);
                        try
                        {
                            cmd.ExecuteNonQuery();
                        }
                        catch (System.Exception) { }
                    }
                }
            }
        }
        /// <summary>
        /// Same flag reset as clearSubmittedFlags but for every MTransaction regardless of Success,
        /// and ErrorList_vod is left alone.
        /// </summary>
        public void clearRealTimeFlags(SQLiteConnection conn)
        {
            if (Transactions != null)
            {
                foreach (MobileTransaction r in Transactions)
                {
                    MTransaction rec = r as MTransaction;
                    if (rec != null)
                    {
                        SQLiteCommand cmd = conn.CreateCommand();

                        if (rec.Data != null && rec.Data.ContainsKey("id") && !string.IsNullOrEmpty(rec.Data["id"]) && rec.Data["id"].Length > 20 && MetadataProvider.DoesFieldExist(rec.SObjectType, "mobile_id__v"))
                        {
                            cmd.CommandText = $"Update {rec.SObjectType} set IsNew_vod = 'false', IsChanged_vod = 'false' where id = ? or mobile_id__v = ?";
                            cmd.Bind(rec.Data["id"]); cmd.Bind(rec.Data["id"]);
                        }
                        else
                        {
                            cmd.CommandText = $"Update {rec.SObjectType} set IsNew_vod = 'false', IsChanged_vod = 'false' where id = ?";
                            cmd.Bind(rec.Data["id"]);
                        }

                        Logger.Info("SQL", cmd.CommandText);
                        try
                        {
                            cmd.ExecuteNonQuery();
                        }
                        catch (System.Exception e)
                        {
                            Logger.WriteException("master detail clearFlags", e);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Stamps UploadTimeStamp on each record's row and, for records now holding a VaultId,
        /// replaces the local mobile id with it. bypassCheck skips the Success test and the history
        /// save.
        /// </summary>
        public void StampUploadTimeStamp(SQLiteConnection conn, string TimeStamp, string groupId, bool bypassCheck = false)
        {
            // if we are in the middle of uploading an upload transaction from the partial send...don't do anything
            if (ParentTransaction != null && !String.IsNullOrEmpty(groupId) && RepoSync.ExistingUploadTransaction(conn, ParentTransaction.Data["id"], groupId))
            {
                // Even on this early return, a successful head has its history saved unless
                // bypassCheck is set, before returning without stamping anything.
                if (!bypassCheck && ParentTransaction != null && ParentTransaction.Success)
                {
                    MobileTransactionUtils.saveMasterDetailSpecialObjectHistory(conn, this);
                }
                return;
            }
            if (Transactions != null)
            {
                // Rows are stamped only if bypassCheck is set, there is no head, or the head
                // succeeded. The head's result decides for all children.
                if (bypassCheck || ParentTransaction == null || ParentTransaction.Success)
                {
                    if (!bypassCheck)
                    {
                        MobileTransactionUtils.saveMasterDetailSpecialObjectHistory(conn, this);
                    }
                    foreach (MobileTransaction r in Transactions)
                    {
                        MTransaction rec = r as MTransaction;
                        if (rec != null)
                        {
                            SQLiteCommand cmd = conn.CreateCommand();

                            if (rec.Data != null && rec.Data.ContainsKey("id") && !string.IsNullOrEmpty(rec.Data["id"]) && rec.Data["id"].Length > 20 && MetadataProvider.DoesFieldExist(rec.SObjectType, "mobile_id__v"))
                            {
                                cmd.CommandText = $"Update {rec.SObjectType} set UploadTimeStamp = ? where id = ? or mobile_id__v = ?";
                                // A null TimeStamp is stored as an empty string; the long-id case
                                // binds the id twice for the two placeholders.
                                cmd.Bind(TimeStamp ?? string.Empty); cmd.Bind(rec.Data["id"]); cmd.Bind(rec.Data["id"]);
                            }
                            else
                            {
                                cmd.CommandText = $"Update {rec.SObjectType} set UploadTimeStamp = ? where id = ?";
                                cmd.Bind(TimeStamp ?? string.Empty); cmd.Bind(rec.Data["id"]);
                            }

                            Logger.Info("SQL", cmd.CommandText);
                            try
                            {
                                cmd.ExecuteNonQuery();
                                // The stamp above runs first, while the row still has its mobile
                                // id. Then a record still keyed by a mobile id that has a VaultId
                                // is renamed to the VaultId, and DeleteTracking_vod is renamed the
                                // same way when that table exists.
                                if (rec.Data != null && rec.Data.ContainsKey("id") && !string.IsNullOrEmpty(rec.Data["id"]) && rec.VaultId.IsSomething() && SObject.IsMobileID(rec.Data["id"]))
                                {
                                    cmd = conn.CreateCommand();
                                    cmd.CommandText = $"Update {rec.SObjectType} set id = ? where id=?";
                                    cmd.Bind(rec.VaultId); cmd.Bind(rec.Data["id"]);
                                    cmd.ExecuteNonQuery();
                                    if (DatabaseFunc.IsTableExisting(conn, "DeleteTracking_vod"))
                                    {
                                        cmd = conn.CreateCommand();
                                        cmd.CommandText = "Update DeleteTracking_vod set id = ? where id=?";
                                        cmd.Bind(rec.VaultId); cmd.Bind(rec.Data["id"]);
                                        cmd.ExecuteNonQuery();
                                    }
                                }
                            }
                            catch (System.Exception e)
                            {
                                // Any failure in stamping or renaming is logged, and the loop
                                // moves on to the next record.
                                Logger.WriteException("master detail StampUploadTimeStamp", e);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects, across all MTransaction records, the field names that AttachmentFieldSyncUtils
        /// reports as pending upload. Names repeated across records collapse in the set, and an
        /// empty set means nothing is pending.
        /// </summary>
        public HashSet<string> GetUploadAttachmentFields()
        {
            HashSet<string> fieldNames = new HashSet<string>();
            foreach (var t in Transactions)
            {
                var rec = t as MTransaction;
                if (rec == null) continue;
                fieldNames.UnionWith(AttachmentFieldSyncUtils.FindPendingUploadsInData(rec.SObjectType, rec.Data));
            }
            return fieldNames;
        }
    }
}
