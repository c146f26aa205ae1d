/*
 * Gathers pending orders, their lines and, for orders flagged master_order__v, their child orders
 * from the local SQLite tables into MTransaction records, writes them as one XML upload group per
 * order, and then updates the local rows from the upload result. getOrderTransactionIds first
 * builds an OrderObjectInfo for each new or changed order, filled with child order and line ids;
 * getOrderTransactions turns each info into an OrderObject through getOrderObjectRTS, skipping ids
 * already pulled in as children. WriteOrder writes the body through WriteOrderDetails, which also
 * sets IsSubmitted and IsVoided, and only then the separate submit or void updates. After upload,
 * reapply, clearSubmittedFlags, clearRealTimeFlags and StampUploadTimeStamp walk the same
 * Transactions list to write back rows, reset the IsNew_vod and IsChanged_vod flags, stamp times
 * and swap mobile ids for vault ids.
 */
#nullable disable
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using SeltaVo.Database;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Models;
using Tortenex.CrmDesktop.Common.Utilities;

namespace SeltaVo.Sync
{
    /// <summary>
    /// One upload unit for an order: Transactions holds the order row, its lines and, for a master
    /// order, every record of its child orders, while ParentTransaction points at the order row
    /// itself and ChildOrders keeps a per-child view used for submit and void updates.
    /// </summary>
    [DataContract]
    public class OrderObject : MobileTransactions
    {
        /// <summary>
        /// Each access resolves the service from the locator again; nothing is cached, so the
        /// static methods can use these without an instance.
        /// </summary>
        private static IMetadataDbService MetadataDbService => ServiceLocator.Current.GetInstance<IMetadataDbService>();
        private static IMetadataProvider MetadataProvider => ServiceLocator.Current.GetInstance<IMetadataProvider>();
        private static IDbConnectionProvider DbConnectionProvider => ServiceLocator.Current.GetInstance<IDbConnectionProvider>();

        /// <summary>
        /// Starts as an empty list so ChildOrders is not null on a new object; OnDeserialized
        /// restores the same guarantee when a serializer leaves the field null.
        /// </summary>
        private List<OrderObject> _childOrders = new List<OrderObject>();

        public OrderObject() : base()
        {
        }

        /// <summary>
        /// Only ChildOrders is marked as a DataMember here, so IsSubmitted and IsVoided are not
        /// part of the data contract; WriteOrderDetails sets them again from order_status each time
        /// the order is written.
        /// </summary>
        [DataMember]
        public List<OrderObject> ChildOrders { get => _childOrders; set => _childOrders = value; }
        /// <summary>
        /// Set by WriteOrderDetails when order_status is Submitted and read by WriteOrder to append
        /// a submit update after the body; IsVoided works the same way for Voided.
        /// </summary>
        public bool IsSubmitted { get; set; }
        public bool IsVoided { get; set; }

        /// <summary>
        /// After deserialization each child order holds its own copies of records that also sit in
        /// this order's Transactions, because getOrderObjectRTS appends every child record to the
        /// master. This rebinds each child to the master's instances, matched by TransactionId, so
        /// a Success or other change made through the master's list is seen through the child.
        /// Example: master holds O1, L1, C1, CL1 and child holds copies C1, CL1; the child ends
        /// with the master's C1 and CL1, and ParentTransaction becomes C1 when C1 is an order
        /// record.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext c)
        {
            // A missing ChildOrders value in the serialized data leaves the field null; an empty
            // list keeps the loop below and WriteOrder working.
            if (_childOrders == null)
            {
                _childOrders = new List<OrderObject>();
            }

            foreach (var order in _childOrders)
            {
                // Collected per child: the master's matching records and, among them, the
                // order-type record that becomes the child's ParentTransaction.
                var parentTransaction = (MTransaction)null;
                var transactionsList = new List<MobileTransaction>();
                // Records that are not MTransaction are skipped, and only those whose
                // TransactionId also appears in the child's own list are taken.
                foreach (MobileTransaction transaction in Transactions)
                {
                    MTransaction MTrans = transaction as MTransaction;
                    if ((MTrans != null) && order.Transactions.Any(x => x.TransactionId == MTrans.TransactionId))
                    {
                        transactionsList.Add(MTrans);
                        // If more than one matching record is of the order type, the last one seen
                        // becomes the parent.
                        if (MTrans.SObjectType == MetaData.Order.EntityDef)
                        {
                            parentTransaction = MTrans;
                        }
                    }
                }

                // With no order-type match the child keeps the ParentTransaction it was
                // deserialized with.
                if (parentTransaction != null)
                {
                    order.ParentTransaction = parentTransaction;
                }

                // When nothing matched, the child's deserialized list is left untouched rather
                // than emptied.
                if (transactionsList.Count > 0)
                {
                    order.Transactions.Clear();
                    order.Transactions.AddRange(transactionsList);
                }
            }
        }

        /// <summary>
        /// Loads one order by id and, when its row has master_order__v equal to TrueValue, loads
        /// every child listed in info.ChildOrders as well. Each child goes into ChildOrders and its
        /// records are appended to this order's Transactions, so the master alone carries the whole
        /// group to WriteOrder. Every id loaded is added to ProcessedIds; getOrderTransactions uses
        /// that set to avoid building a child a second time as an order of its own. The same info,
        /// with its LineIds, is passed to each child load.
        /// </summary>
        public static OrderObject getOrderObjectRTS(string id, bool isNew, HashSet<string> ProcessedIds, OrderObjectInfo info)
        {
            ProcessedIds.Add(id);

            var order = getOrderObjectDetailsRTS(id, isNew, info);
            // Children are loaded only for a master order; for any other order info.ChildOrders is
            // ignored even if it has entries, and ChildOrders stays as created.
            if (order.ParentTransaction != null && order.ParentTransaction.Data.ContainsKey("master_order__v") && order.ParentTransaction.Data["master_order__v"] == StringValues.TrueValue)
            {
                try
                {
                    // Cleared before filling so the list holds only the children loaded in this
                    // call.
                    order.ChildOrders.Clear();
                    foreach (var childOrderInfo in info.ChildOrders)
                    {
                        ProcessedIds.Add(childOrderInfo.Key);

                        // The dictionary value says whether the child is new, and it decides how
                        // the child row's IsNew flag is set.
                        var childOrder = getOrderObjectDetailsRTS(childOrderInfo.Key, childOrderInfo.Value, info);
                        order.ChildOrders.Add(childOrder);

                        // Child records follow the master's own records, so WriteOrderDetails
                        // writes the master row and its lines first, then each child in the order
                        // info.ChildOrders yields them.
                        order.Transactions.AddRange(childOrder.Transactions);
                    }
                }
                catch (Exception e)
                {
                    // An exception here stops loading the remaining children, but the master and
                    // the children already added are still returned.
                    Logger.WriteException("getOrderObject", e);
                }
            }

            return order;
        }

        /// <summary>
        /// Builds an OrderObject from one order row and the lines named in info.LineIds, forcing
        /// the sync flags so the records go up as pending changes. The order row is looked up by id
        /// or, for long ids, by MobileId; lines are matched by their order lookup against both the
        /// given id and the row's mobile id. If the order row is not found, ParentTransaction stays
        /// null and WriteOrder later writes nothing for this order, although lines may still be
        /// loaded. Each query has its own try, so a failed line query still returns the order row.
        /// </summary>
        private static OrderObject getOrderObjectDetailsRTS(string id, bool isNew, OrderObjectInfo info)
        {
            OrderObject order = new OrderObject();
            SQLiteCommand command = DbConnectionProvider.SqliteConn.CreateCommand();

            // get the orders/ mobile orders that have been marked in the flow for upload
            StringBuilder sb = new StringBuilder("id, IsNew_vod, IsChanged_vod");
            // Appends the synced column names of the order table to sb through the ref parameter,
            // so the SELECT below reads them all.
            MobileTransactionUtils.getFieldsForSync(DbConnectionProvider.SqliteConn, MetaData.Order.EntityDef, ref sb);
            // Starts as the id given and is replaced by the row's MobileId when one is read, so
            // the line queries below also find lines whose order lookup holds the mobile id.
            string actualOrderMobileId = id;
            // An id longer than 20 characters is also compared with the MobileId column, but only
            // when the order table has that column; otherwise just the Id column is searched.
            if (!string.IsNullOrEmpty(id) && id.Length > 20 && MetadataProvider.DoesFieldExist(MetaData.Order.EntityDef, MetaData.Object.MobileId))
            {
                // The same id is bound twice because the statement has two positional
                // placeholders, one for each column.
                command.CommandText = $"Select {sb.ToString()} from {MetaData.Order.EntityDef} where {MetaData.Object.Id} = ? or {MetaData.Object.MobileId} = ? LIMIT 1";
                command.Bind(id);
                command.Bind(id);
            }
            else
            {
                command.CommandText = $"Select {sb.ToString()} from {MetaData.Order.EntityDef} where {MetaData.Object.Id} = ? LIMIT 1";
                command.Bind(id);
            }

            // Set before the query, so the returned object carries the requested id even when no
            // row is found.
            order.TransactionId = id;
            try
            {
                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        MTransaction trans = new MTransaction(MetaData.Order.EntityDef);
                        // readData takes the caller's isNew flag along with the entity name.
                        trans.Data = MobileTransactionUtils.readData(reader, isNew, MetaData.Order.EntityDef);

                        // For an order that already exists remotely, the values from
                        // getRequiredFieldDefaults replace or add to what was read, so those
                        // fields are always present in the uploaded body.
                        if (!isNew)
                        {
                            var fieldDefaults = MobileTransactionUtils.getRequiredFieldDefaults(DbConnectionProvider.SqliteConn, MetaData.Order.EntityDef, id, true);
                            foreach (var name in fieldDefaults)
                            {
                                if (trans.Data.ContainsKey(name.Key))
                                {
                                    trans.Data[name.Key] = name.Value;
                                }
                                else
                                {
                                    trans.Data.Add(name.Key, name.Value);
                                }
                            }
                        }

                        // The flags are only overwritten when readData included them: IsNew
                        // follows the caller's isNew, and IsChanged is always set to TrueValue.
                        if (trans.Data.ContainsKey(MetaData.Object.IsNew))
                        {
                            trans.Data[MetaData.Object.IsNew] = isNew ? StringValues.TrueValue : StringValues.FalseValue;
                        }

                        if (trans.Data.ContainsKey(MetaData.Object.IsChanged))
                        {
                            trans.Data[MetaData.Object.IsChanged] = StringValues.TrueValue;
                        }

                        if (trans.Data.ContainsKey(MetaData.Object.MobileId))
                        {
                            actualOrderMobileId = trans.Data[MetaData.Object.MobileId];
                        }

                        // setEntityReference takes the dictionary by ref and may replace it, so
                        // the result is copied back to trans.Data.
                        var data = trans.Data;
                        MobileTransactionUtils.setEntityReference(DbConnectionProvider.SqliteConn, ref data, MetaData.Order.EntityDef);
                        trans.Data = data;
                        // TransactionId comes from the row's Id column, which differs from the id
                        // argument when the row was matched through MobileId.
                        trans.TransactionId = data[MetaData.Object.Id];
                        order.Transactions.Add(trans);
                        order.ParentTransaction = trans;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("getOrderObject", e);
            }

            // get all the lines for the new orders
            sb = new StringBuilder("id, IsNew_vod, IsChanged_vod");
            // sb is rebuilt for the line table's columns; both line queries below reuse it.
            MobileTransactionUtils.getFieldsForSync(DbConnectionProvider.SqliteConn, MetaData.OrderLine.EntityDef, ref sb);

            // Get the new order lines..
            var newOrderLineIds = info.LineIds.Where(x => x.Value).Select(x => x.Key);
            if (newOrderLineIds.Any())
            {
                // A fresh command for the line query; its first two bindings fill the two order
                // lookup placeholders, so they must be bound before BindInList adds the list
                // values, since binding is positional.
                command = DbConnectionProvider.SqliteConn.CreateCommand();
                command.Bind(id);
                command.Bind(actualOrderMobileId);
                // The MobileId test is used only when the line table has that column and at least
                // one line id is longer than 20 characters; otherwise lines are matched on Id
                // alone.
                if (MetadataProvider.GetFieldDefn(MetaData.OrderLine.EntityDef, MetaData.Object.MobileId) != null
                            && newOrderLineIds.Any(x => x != null && x.Length > 20))
                {
                    // reallines binds every non-null id and mlines then binds only the long ones,
                    // matching the placeholder order in the text. Example: ids a1 and a
                    // 24-character M gives bindings id, actualOrderMobileId, a1, M, M, with
                    // "(?,?)" for Id and "(?)" for MobileId.
                    string reallines = BindInList(command, newOrderLineIds);
                    string mlines = BindInList(command, newOrderLineIds.Where(x => x != null && x.Length > 20));
                    command.CommandText = $"Select {sb.ToString()} from {MetaData.OrderLine.EntityDef} where ({MetaData.OrderLine.LookupToOrder}=? or {MetaData.OrderLine.LookupToOrder}=?) and ({MetaData.Object.Id} IN {reallines} OR {MetaData.Object.MobileId} IN {mlines})";
                }
                else
                {
                    // BindInList runs while the text is being built, after the two lookup
                    // bindings, so its values follow them in the same order as their placeholders.
                    command.CommandText = $"Select {sb.ToString()} from {MetaData.OrderLine.EntityDef} where ({MetaData.OrderLine.LookupToOrder}=? or " + MetaData.OrderLine.LookupToOrder + "=?) and " + MetaData.Object.Id + " IN " + BindInList(command, newOrderLineIds);
                }

                try
                {
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            MTransaction trans = new MTransaction(MetaData.OrderLine.EntityDef);
                            var data = MobileTransactionUtils.readData(reader, true, MetaData.OrderLine.EntityDef);
                            // New lines are sent with both flags set to TrueValue whatever the
                            // stored values are.
                            if (data.ContainsKey(MetaData.Object.IsNew))
                            {
                                data[MetaData.Object.IsNew] = StringValues.TrueValue;
                            }

                            if (data.ContainsKey(MetaData.Object.IsChanged))
                            {
                                data[MetaData.Object.IsChanged] = StringValues.TrueValue;
                            }

                            trans.Data = data;
                            // Each line is keyed by its own Id, which later steps use to find the
                            // record in the upload result.
                            trans.TransactionId = data[MetaData.Object.Id];
                            order.Transactions.Add(trans);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteException("getOrderObject", e);
                }
            }

            // Get the Modified order lines
            var modOrderLineIds = info.LineIds.Where(x => !x.Value).Select(x => x.Key);

            if (modOrderLineIds.Any())
            {
                command = DbConnectionProvider.SqliteConn.CreateCommand();
                command.Bind(id);
                command.Bind(actualOrderMobileId);
                if (MetadataProvider.GetFieldDefn(MetaData.OrderLine.EntityDef, MetaData.Object.MobileId) != null
                            && modOrderLineIds.Any(x => x != null && x.Length > 20))
                {
                    // Same binding order as for the new lines: the two lookup values, then all
                    // non-null ids, then the long ids again for the MobileId list.
                    string reallines = BindInList(command, modOrderLineIds);
                    string mlines = BindInList(command, modOrderLineIds.Where(x => x != null && x.Length > 20));
                    command.CommandText = $"Select {sb.ToString()} from {MetaData.OrderLine.EntityDef} where ({MetaData.OrderLine.LookupToOrder}=? or {MetaData.OrderLine.LookupToOrder}=?) and ({MetaData.Object.Id} IN {reallines} OR {MetaData.Object.MobileId} IN {mlines})";
                }
                else
                {
                    command.CommandText = $"Select {sb.ToString()} from {MetaData.OrderLine.EntityDef} where ({MetaData.OrderLine.LookupToOrder}=? or " + MetaData.OrderLine.LookupToOrder + "=?) and " + MetaData.Object.Id + " IN " + BindInList(command, modOrderLineIds);
                }

                try
                {
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            MTransaction trans = new MTransaction(MetaData.OrderLine.EntityDef);
                            // Read with isNew false and without the entity name argument used for
                            // new lines.
                            var data = MobileTransactionUtils.readData(reader, false);
                            trans.Data = data;
                            // Only IsChanged is forced for modified lines; IsNew keeps the value
                            // read from the row.
                            if (data.ContainsKey(MetaData.Object.IsChanged))
                            {
                                data[MetaData.Object.IsChanged] = StringValues.TrueValue;
                            }

                            trans.TransactionId = data[MetaData.Object.Id];
                            order.Transactions.Add(trans);

                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteException("getOrderObject", e);
                }
            }

            return order;
        }

        /// <summary>
        /// Loads an order row and its lines like getOrderObjectDetailsRTS, but takes the pending
        /// lines from the line table's own flags instead of an OrderObjectInfo. Lines are matched
        /// on order__v equal to the given id only, not on the order's mobile id, and no IsNew or
        /// IsChanged value is overwritten. New lines are read first, then existing lines marked as
        /// changed, and the records are added in that order.
        /// </summary>
        private static OrderObject getOrderObject(string id, bool isNew)
        {
            OrderObject order = new OrderObject();
            SQLiteCommand command = DbConnectionProvider.SqliteConn.CreateCommand();

            // get the orders/ mobile orders that have been marked in the flow for upload
            StringBuilder sb = new StringBuilder("id, IsNew_vod, IsChanged_vod");
            MobileTransactionUtils.getFieldsForSync(DbConnectionProvider.SqliteConn, MetaData.Order.EntityDef, ref sb);
            // As in getOrderObjectDetailsRTS, a long id is also matched on MobileId when the
            // column exists, with the id bound once per placeholder.
            if (!string.IsNullOrEmpty(id) && id.Length > 20 && MetadataProvider.DoesFieldExist(MetaData.Order.EntityDef, MetaData.Object.MobileId))
            {
                command.CommandText = $"Select {sb.ToString()} from {MetaData.Order.EntityDef} where {MetaData.Object.Id} = ? or {MetaData.Object.MobileId} = ? LIMIT 1";
                command.Bind(id);
                command.Bind(id);
            }
            else
            {
                command.CommandText = $"Select {sb.ToString()} from {MetaData.Order.EntityDef} where {MetaData.Object.Id} = ? LIMIT 1";
                command.Bind(id);
            }

            order.TransactionId = id;
            try
            {
                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        MTransaction trans = new MTransaction(MetaData.Order.EntityDef);
                        trans.Data = MobileTransactionUtils.readData(reader, isNew, MetaData.Order.EntityDef);

                        // load in the required fields if their flag is changed
                        // we need this to writeback the status 
                        if (!isNew)
                        {
                            var fieldDefaults = MobileTransactionUtils.getRequiredFieldDefaults(DbConnectionProvider.SqliteConn, MetaData.Order.EntityDef, id, true);
                            foreach (var name in fieldDefaults)
                            {
                                if (trans.Data.ContainsKey(name.Key))
                                {
                                    trans.Data[name.Key] = name.Value;
                                }
                                else
                                {
                                    trans.Data.Add(name.Key, name.Value);
                                }

                            }
                        }
                        // setEntityReference may replace the dictionary through ref, so the result
                        // is written back before the id is taken from it.
                        var data = trans.Data;

                        MobileTransactionUtils.setEntityReference(DbConnectionProvider.SqliteConn, ref data, MetaData.Order.EntityDef);

                        trans.Data = data;
                        // The order row is added first and becomes ParentTransaction, so
                        // WriteOrderDetails writes it ahead of its lines.
                        trans.TransactionId = data[MetaData.Object.Id];
                        order.Transactions.Add(trans);

                        order.ParentTransaction = trans;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("getOrderObject", e);
            }

            // get all the lines for the new orders
            sb = new StringBuilder("id, IsNew_vod, IsChanged_vod");
            MobileTransactionUtils.getFieldsForSync(DbConnectionProvider.SqliteConn, MetaData.OrderLine.EntityDef, ref sb);


            // We need this to preserve order of transactions
            command = DbConnectionProvider.SqliteConn.CreateCommand();
            // New lines are selected by the literal IsNew_vod value 'true' and the order__v
            // column; no ORDER BY is given, so their order is the one the database returns.
            command.CommandText = "Select " + sb.ToString() + " from " + MetaData.OrderLine.EntityDef + " where order__v=? and IsNew_vod='true'";
            command.Bind(id);

            try
            {
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        MTransaction trans = new MTransaction(MetaData.OrderLine.EntityDef);
                        var data = MobileTransactionUtils.readData(reader, true, MetaData.OrderLine.EntityDef);
                        trans.Data = data;
                        trans.TransactionId = data[MetaData.Object.Id];
                        order.Transactions.Add(trans);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("getOrderObject", e);
            }


            command = DbConnectionProvider.SqliteConn.CreateCommand();
            // Existing lines are included only when IsChanged_vod is 'true'; unchanged lines are
            // left out of the upload.
            command.CommandText = "Select " + sb.ToString() + " from " + MetaData.OrderLine.EntityDef + " where order__v=? and IsNew_vod='false' and IsChanged_vod='true'";
            command.Bind(id);

            try
            {
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        MTransaction trans = new MTransaction(MetaData.OrderLine.EntityDef);

                        var data = MobileTransactionUtils.readData(reader, false);

                        trans.Data = data;

                        trans.TransactionId = data[MetaData.Object.Id];
                        order.Transactions.Add(trans);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("getOrderObject", e);
            }

            return order;
        }

        /// <summary>
        /// Writes one MobileTransactions element holding the order body and then any submit or void
        /// updates. The element is written to a buffer and copied to the writer only when it is
        /// whole, so a failure part way through is logged and leaves nothing of the order behind.
        /// </summary>
        public void WriteOrder(XmlWriter documentOut, ref HashSet<string> substitutes)
        {
            // Without an order row there is nothing to key the group on, so no element at all is
            // written for this order.
            if (ParentTransaction == null)
            {
                return;
            }

            try
            {
                // The group is built in its own buffer; documentOut only receives it through
                // WriteRaw at the end, after every element has been closed.
                StringBuilder group = new StringBuilder();
                using XmlWriter xmlout = XmlWriter.Create(group, new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Fragment });
                // The order row must hold an Id value; a missing key throws, and the catch below
                // then logs it and nothing is copied to documentOut.
                string objectId = ParentTransaction.Data[MetaData.Object.Id];

                xmlout.WriteStartElement(XMLHelpers.MobileTransactionsElement);
                xmlout.WriteAttributeString(XMLHelpers.TypeAttribute, "Order");
                // TransactionId is reset to the order row's Id, which may differ from the id the
                // object was loaded with when the row was found through MobileId.
                TransactionId = objectId;
                xmlout.WriteAttributeString(XMLHelpers.IDAttribute, objectId);

                // Must run before the loops below: it rewrites Submitted and Voided statuses to
                // Saved and sets IsSubmitted and IsVoided on this order and each child, which
                // those loops then read.
                WriteOrderDetails(xmlout, substitutes);

                // Child submit and void updates are written after the whole body and before the
                // master's own update. Example: a child stored as Submitted goes up as Saved in
                // the body, followed by a separate update setting it to Submitted.
                foreach (var childOrder in ChildOrders)
                {
                    // Submitted is checked first, so an order with both flags set only gets the
                    // submit update.
                    if (childOrder.IsSubmitted == true)
                    {
                        childOrder.WriteOrderSubmits(xmlout);
                    }
                    else if (childOrder.IsVoided == true)
                    {
                        childOrder.WriteOrderVoids(xmlout);
                    }
                }

                if (IsSubmitted == true)
                {
                    WriteOrderSubmits(xmlout);
                }
                else if (IsVoided == true)
                {
                    WriteOrderVoids(xmlout);
                }

                // Closes the MobileTransactions element opened above, and Flush pushes the
                // writer's buffered output into group before it is copied.
                xmlout.WriteEndElement();
                xmlout.Flush();
                documentOut.WriteRaw(group.ToString());
            }
            catch (Exception e)
            {
                Logger.WriteException("writeOrder", e);
            }
        }

        /// <summary>
        /// Writes every MTransaction in Transactions, master and child records alike, through
        /// WriteMobileCommObject. Before writing, a Submitted or Voided order_status on this order
        /// or any child is changed to Saved in the in-memory data and recorded in IsSubmitted or
        /// IsVoided, so the body goes up as Saved and the status change follows as a separate
        /// update from WriteOrderSubmits or WriteOrderVoids. ParentTransaction must be set, with Id
        /// and IsNew keys, and every child needs a ParentTransaction. After a first call the status
        /// reads Saved, so a second call leaves the flags as they were.
        /// </summary>
        public void WriteOrderDetails(XmlWriter xmlout, HashSet<string> substitutes)
        {
            string objectId = ParentTransaction.Data[MetaData.Object.Id];
            bool isNew = ParentTransaction.Data[MetaData.Object.IsNew] == StringValues.TrueValue;

            // With no order_status value the status stays empty and matches neither Submitted nor
            // Voided, so neither flag changes.
            string status = string.Empty;
            if (ParentTransaction.Data.TryGetValue(MetaData.Order.order_status, out var value))
            {
                status = value;
            }

            if (status.Equals(MetaData.Order.OrderStatus.Submitted))
            {
                ParentTransaction.Data[MetaData.Order.order_status] = MetaData.Order.OrderStatus.Saved;
                IsSubmitted = true;
            }
            else if (status.Equals(MetaData.Order.OrderStatus.Voided))
            {
                ParentTransaction.Data[MetaData.Order.order_status] = MetaData.Order.OrderStatus.Saved;
                IsVoided = true;
            }

            // Each child's status is handled the same way on the child's own ParentTransaction,
            // which after OnDeserialized is the same record that sits in this order's
            // Transactions.
            foreach (var childOrder in ChildOrders)
            {
                string childStatus = string.Empty;
                if (childOrder.ParentTransaction.Data.TryGetValue(MetaData.Order.order_status, out var value2))
                {
                    childStatus = value2;
                }

                if (childStatus.Equals(MetaData.Order.OrderStatus.Submitted))
                {
                    childOrder.ParentTransaction.Data[MetaData.Order.order_status] = MetaData.Order.OrderStatus.Saved;
                    childOrder.IsSubmitted = true;
                }
                else if (childStatus.Equals(MetaData.Order.OrderStatus.Voided))
                {
                    childOrder.ParentTransaction.Data[MetaData.Order.order_status] = MetaData.Order.OrderStatus.Saved;
                    childOrder.IsVoided = true;
                }
            }

            // Records are written in list order: the order row, its lines, then each child's
            // records; entries that are not MTransaction are skipped.
            foreach (MobileTransaction MTrans in Transactions)
            {
                MTransaction trans = MTrans as MTransaction;
                if (trans == null) continue;

                MobileXMLHelpers.WriteMobileCommObject(DbConnectionProvider.SqliteConn, xmlout, trans.SObjectType, trans.Data, substitutes, trans.PurgedFields);
                // Only the order row's id goes into substitutes, and only after that row has been
                // written.
                if (trans.Equals(ParentTransaction))
                {
                    // An id of 18 characters or fewer is not added.
                    if (objectId.Length > 18)
                        substitutes.Add(objectId);
                }
            }
        }

        /// <summary>
        /// Collects, across every record, the field names that FindPendingUploadsInData reports as
        /// having attachment data waiting to upload; the set removes names repeated across records.
        /// </summary>
        public HashSet<string> GetUploadAttachmentFields()
        {
            HashSet<string> Fields = new HashSet<string>();

            foreach (MobileTransaction MTrans in Transactions)
            {
                MTransaction trans = MTrans as MTransaction;
                if (trans == null) continue;

                if (AttachmentFieldSyncUtils.FindPendingUploadsInData(trans.SObjectType, trans.Data) is var ByteFieldsWithData)
                    Fields.UnionWith(ByteFieldsWithData);
            }

            return Fields;
        }

        /// <summary>
        /// Writes one update element that sets order_status to Submitted for the order row,
        /// carrying the Id as a field as well. WriteOrder calls it after the body, so the status
        /// change follows the body within the same group. Without an order row nothing is written;
        /// an exception while writing is logged and not rethrown.
        /// </summary>
        public void WriteOrderSubmits(XmlWriter xmlout)
        {
            if (ParentTransaction == null)
            {
                return;
            }

            try
            {
                string objectId = ParentTransaction.Data[MetaData.Object.Id];
                bool isNew = ParentTransaction.Data[MetaData.Object.IsNew] == StringValues.TrueValue;
                int idLength = objectId.Length;

                // The element nesting is MobileTransaction, then Object, then two Field elements;
                // the two WriteEndElement calls at the end close Object and MobileTransaction in
                // that order.
                xmlout.WriteStartElement(XMLHelpers.MobileTransactionElement);
                xmlout.WriteAttributeString(XMLHelpers.IDAttribute, objectId);
                xmlout.WriteAttributeString(XMLHelpers.ActionAttribute, XMLHelpers.UpdateOperation);
                xmlout.WriteStartElement(XMLHelpers.ObjectElement);
                xmlout.WriteAttributeString(XMLHelpers.NameAttribute, MetaData.Order.EntityDef);

                // Need to add submitted back
                xmlout.WriteStartElement(XMLHelpers.FieldElement);
                xmlout.WriteAttributeString(XMLHelpers.NameAttribute, MetaData.Order.order_status);
                xmlout.WriteAttributeString(XMLHelpers.ValueAttribute, MetaData.Order.OrderStatus.Submitted);
                xmlout.WriteEndElement();

                xmlout.WriteStartElement(XMLHelpers.FieldElement);
                xmlout.WriteAttributeString(XMLHelpers.NameAttribute, MetaData.Object.Id);
                // if the id is a mobile id then an update needs to be sent as such.
                xmlout.WriteAttributeString(XMLHelpers.ValueAttribute, idLength > 20 ? XMLHelpers.IdentifierWrapper + objectId + XMLHelpers.IdentifierWrapper : objectId);
                xmlout.WriteEndElement();

                xmlout.WriteEndElement();
                xmlout.WriteEndElement();
            }
            catch (Exception e)
            {
                Logger.WriteException("WriteOrderSubmits", e);
            }

        }

        /// <summary>
        /// Same shape as WriteOrderSubmits, but the status field carries Voided; WriteOrder calls
        /// it only when IsVoided is set and IsSubmitted is not.
        /// </summary>
        public void WriteOrderVoids(XmlWriter xmlout)
        {
            if (ParentTransaction == null)
            {
                return;
            }

            try
            {
                string objectId = ParentTransaction.Data[MetaData.Object.Id];
                bool isNew = ParentTransaction.Data[MetaData.Object.IsNew] == StringValues.TrueValue;

                xmlout.WriteStartElement(XMLHelpers.MobileTransactionElement);
                xmlout.WriteAttributeString(XMLHelpers.IDAttribute, objectId);
                xmlout.WriteAttributeString(XMLHelpers.ActionAttribute, XMLHelpers.UpdateOperation);
                xmlout.WriteStartElement(XMLHelpers.ObjectElement);
                xmlout.WriteAttributeString(XMLHelpers.NameAttribute, MetaData.Order.EntityDef);

                // Need to add voided back
                xmlout.WriteStartElement(XMLHelpers.FieldElement);
                xmlout.WriteAttributeString(XMLHelpers.NameAttribute, MetaData.Order.order_status);
                xmlout.WriteAttributeString(XMLHelpers.ValueAttribute, MetaData.Order.OrderStatus.Voided);
                xmlout.WriteEndElement();

                xmlout.WriteStartElement(XMLHelpers.FieldElement);
                xmlout.WriteAttributeString(XMLHelpers.NameAttribute, MetaData.Object.Id);
                // Ids longer than 20 characters are wrapped in IdentifierWrapper, exactly as in
                // WriteOrderSubmits.
                xmlout.WriteAttributeString(XMLHelpers.ValueAttribute, objectId.Length > 20 ? XMLHelpers.IdentifierWrapper + objectId + XMLHelpers.IdentifierWrapper : objectId);
                xmlout.WriteEndElement();

                xmlout.WriteEndElement();
                xmlout.WriteEndElement();
            }
            catch (Exception e)
            {
                Logger.WriteException("WriteOrderVoids", e);
            }

        }

        /// <summary>
        /// Builds the OrderObjectInfo list in three passes: new top-level orders, existing
        /// top-level orders marked as changed, and then new or changed child orders whose parent is
        /// not among the ids or mobile ids already collected, so those children go up as orders of
        /// their own. Top-level filtering and the third pass apply only when the order table has a
        /// parent_order column. Each pass has its own try, so one failed query does not stop the
        /// rest. If the order table does not exist, an empty list is returned.
        /// </summary>
        public static List<OrderObjectInfo> getOrderTransactionIds(SQLiteConnection conn)
        {
            var result = new List<OrderObjectInfo>();
            if (MetadataDbService.DoesTableExist(MetaData.Order.EntityDef, conn))
            {
                SQLiteCommand command = conn.CreateCommand();

                // Decides once whether MobileId is selected; the ordinal lookups in each pass
                // depend on the column being in the select list.
                bool hasMobileId = MetadataProvider.GetFieldDefn(MetaData.Order.EntityDef, MetaData.Object.MobileId) != null;

                if (hasMobileId)
                {
                    // The flag values are built into the text from constants rather than bound, so
                    // this command takes no parameters.
                    command.CommandText = "Select " + MetaData.Object.Id + ", " + MetaData.Object.MobileId + " from " + MetaData.Order.EntityDef + " where " + MetaData.Object.IsNew + "='" + StringValues.TrueValue + "'";
                }
                else
                {
                    command.CommandText = "Select " + MetaData.Object.Id + " from " + MetaData.Order.EntityDef + " where " + MetaData.Object.IsNew + "='" + StringValues.TrueValue + "'";
                }
                // An empty parent_order marks a top-level order; child orders are reached through
                // getChildOrderAndLineIds instead.
                if (MetadataProvider.GetFieldDefn(MetaData.Order.EntityDef, MetaData.Order.parent_order) != null)
                {
                    // don't return any child order
                    command.CommandText += " AND " + MetaData.Order.parent_order + " = ''";
                }

                try
                {
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        // Column ordinals are looked up once per reader, before the row loop.
                        var id = reader.GetOrdinal(MetaData.Object.Id);
                        int mobileIdOrdinal = -1;
                        if (hasMobileId)
                        {
                            mobileIdOrdinal = reader.GetOrdinal(MetaData.Object.MobileId);
                        }

                        while (reader.Read())
                        {
                            var idValue = reader.VGetString(id);
                            var info = new OrderObjectInfo()
                            {
                                Id = idValue,
                                IsNew = true
                            };

                            // mobileIdOrdinal is only set when hasMobileId is true, so the second
                            // test holds whenever the first does; without the column MobileId
                            // stays unset on the info.
                            if (hasMobileId && mobileIdOrdinal >= 0)
                            {
                                info.MobileId = reader.VGetString(mobileIdOrdinal);
                            }

                            result.Add(info);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteException("getOrderTransactionIds", e);
                }

                command = conn.CreateCommand();

                if (hasMobileId)
                {
                    // This pass takes orders that exist remotely, with IsNew false, and are marked
                    // as changed.
                    command.CommandText = "Select " + MetaData.Object.Id + ", " + MetaData.Object.MobileId + " from " + MetaData.Order.EntityDef + " where " + MetaData.Object.IsNew + "='" + StringValues.FalseValue + "' AND " + MetaData.Object.IsChanged + "='" + StringValues.TrueValue + "'";
                }
                else
                {
                    command.CommandText = "Select " + MetaData.Object.Id + " from " + MetaData.Order.EntityDef + " where " + MetaData.Object.IsNew + "='" + StringValues.FalseValue + "' AND " + MetaData.Object.IsChanged + "='" + StringValues.TrueValue + "'";
                }

                if (MetadataProvider.GetFieldDefn(MetaData.Order.EntityDef, MetaData.Order.parent_order) != null)
                {
                    // don't return any child order
                    command.CommandText += " AND " + MetaData.Order.parent_order + " = ''";
                }

                try
                {
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        var idOrdinal = reader.GetOrdinal(MetaData.Object.Id);
                        int mobileIdOrdinal = -1;
                        if (hasMobileId)
                        {
                            mobileIdOrdinal = reader.GetOrdinal(MetaData.Object.MobileId);
                        }

                        while (reader.Read())
                        {
                            // Column 0 is the Id, because Id comes first in both select lists
                            // above.
                            var id = reader.VGetString(0);
                            var info = new OrderObjectInfo()
                            {
                                Id = id,
                                IsNew = false
                            };
                            if (hasMobileId && mobileIdOrdinal >= 0)
                            {
                                info.MobileId = reader.VGetString(mobileIdOrdinal);
                            }

                            result.Add(info);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteException("getOrderTransactionIds", e);
                }

                if (MetadataProvider.GetFieldDefn(MetaData.Order.EntityDef, MetaData.Order.parent_order) != null)
                {
                    command = conn.CreateCommand();

                    // Holds every id and mobile id already in the result; nulls left by orders
                    // without a mobile id are dropped by BindInList.
                    var existingSet = new HashSet<string>();
                    existingSet.UnionWith(result.Select(x => x.Id));
                    existingSet.UnionWith(result.Select(x => x.MobileId));
                    if (hasMobileId)
                    {
                        command.CommandText = "Select " + MetaData.Object.Id + ", " + MetaData.Object.IsNew + ", " + MetaData.Object.MobileId + " from " + MetaData.Order.EntityDef + " where (" + MetaData.Object.IsNew + "='" + StringValues.TrueValue + "' OR " + MetaData.Object.IsChanged + "='" + StringValues.TrueValue + "') AND " + MetaData.Order.parent_order + " <> ''";
                    }
                    else
                    {
                        command.CommandText = "Select " + MetaData.Object.Id + ", " + MetaData.Object.IsNew + " from " + MetaData.Order.EntityDef + " where (" + MetaData.Object.IsNew + "='" + StringValues.TrueValue + "' OR " + MetaData.Object.IsChanged + "='" + StringValues.TrueValue + "') AND " + MetaData.Order.parent_order + " <> ''";
                    }

                    // When nothing was collected, or only nulls, the NOT IN clause is left off so
                    // an empty "()" list is never written and every pending child order is
                    // returned.
                    if (existingSet.Any(x => x != null))
                    {
                        command.CommandText = command.CommandText + " AND " + MetaData.Order.parent_order + " NOT IN " + BindInList(command, existingSet);
                    }

                    try
                    {
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            var idOrdinal = reader.GetOrdinal(MetaData.Object.Id);
                            var isNewOrdinal = reader.GetOrdinal(MetaData.Object.IsNew);
                            int mobileIdOrdinal = -1;
                            if (hasMobileId)
                            {
                                mobileIdOrdinal = reader.GetOrdinal(MetaData.Object.MobileId);
                            }
                            
                            while (reader.Read())
                            {
                                var id = reader.VGetString(0);
                                var info = new OrderObjectInfo()
                                {
                                    Id = id,
                                    IsNew = reader.VGetStringAsBool(isNewOrdinal)
                                };

                                if (hasMobileId && mobileIdOrdinal >= 0)
                                {
                                    info.MobileId = reader.VGetString(mobileIdOrdinal);
                                }

                                result.Add(info);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.WriteException("getOrderTransactionIds", e);
                    }
                }

                // Get the details of any child orders we're going to send as actual fields have been populated now
                foreach (var orderInfo in result)
                {
                    getChildOrderAndLineIds(conn, orderInfo);
                }
            }


            return result;
        }

        /// <summary>
        /// Fills orderInfo.ChildOrders with the new or changed orders whose parent_order holds this
        /// order's id or mobile id, mapping each child id to whether it is new, and collects their
        /// mobile ids. It then fills orderInfo.LineIds with every line whose order lookup matches
        /// the order or any of its children, by id or mobile id, mapping each line id to whether it
        /// is new. Rows with an empty id or flag are skipped, and a repeated id overwrites its
        /// earlier entry instead of adding a second one.
        /// </summary>
        private static void getChildOrderAndLineIds(SQLiteConnection conn, OrderObjectInfo orderInfo)
        {
            SQLiteCommand command = conn.CreateCommand();

            bool hasMobileId = MetadataProvider.GetFieldDefn(MetaData.Order.EntityDef, MetaData.Object.MobileId) != null;

            var hasLineMobileId = MetadataProvider.GetFieldDefn(MetaData.OrderLine.EntityDef, MetaData.Object.MobileId) != null;

            if (hasMobileId)
            {
                command.CommandText = $"SELECT {MetaData.Object.Id}, {MetaData.Object.MobileId} ,{MetaData.Object.IsNew}, {MetaData.Object.IsChanged} FROM {MetaData.Order.EntityDef} WHERE ({MetaData.Order.parent_order} = ? OR {MetaData.Order.parent_order} = ?)";
                command.Bind(orderInfo.Id);
                // A null or empty mobile id is replaced by the order id, so that top-level
                // orders with an empty parent_order are not matched.
                command.Bind(string.IsNullOrEmpty(orderInfo.MobileId) ? orderInfo.Id : orderInfo.MobileId);
            }
            else
            {
                command.CommandText = "SELECT " + MetaData.Object.Id + ", " + MetaData.Object.IsNew + ", " + MetaData.Object.IsChanged + " FROM " + MetaData.Order.EntityDef + " WHERE " + MetaData.Order.parent_order + " = ?";
                command.Bind(orderInfo.Id);
            }
            // Added to both forms of the query; the parentheses keep the OR together so it applies
            // on top of the parent_order match.
            command.CommandText += " AND (" + MetaData.Object.IsNew + "='" + StringValues.TrueValue + "' OR " + MetaData.Object.IsChanged + "='" + StringValues.TrueValue + "')";

            try
            {
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    var idOrdinal = reader.GetOrdinal(MetaData.Object.Id);
                    var isNewOrdinal = reader.GetOrdinal(MetaData.Object.IsNew);
                    var isChangedOrdinal = reader.GetOrdinal(MetaData.Object.IsChanged);
                    int mobileIdOrdinal = -1;
                    if (hasMobileId)
                    {
                        mobileIdOrdinal = reader.GetOrdinal(MetaData.Object.MobileId);
                    }

                    while (reader.Read())
                    {
                        var id = reader.VGetString(idOrdinal);
                        var isNew = reader.VGetString(isNewOrdinal);
                        var isChanged = reader.VGetString(isChangedOrdinal);

                        // A row with any empty value in these three columns is ignored.
                        if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(isNew) && !string.IsNullOrEmpty(isChanged))
                        {
                            // Only TrueValue counts as new; any other IsNew value records the
                            // child as existing, which later loads it with isNew false.
                            orderInfo.ChildOrders[id] = isNew == StringValues.TrueValue;
                            if (hasMobileId)
                            {
                                orderInfo.ChildMobileIds.Add(reader.VGetString(mobileIdOrdinal));
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("getOrderTransactionIds", e);
            }

            // The order itself and its children, by id and, when the column exists, by mobile id;
            // a null mobile id is dropped later by BindInList.
            var orderSet = new List<string>();
            orderSet.Add(orderInfo.Id);
            orderSet.AddRange(orderInfo.ChildOrders.Select(x => x.Key));
            if (hasMobileId)
            {
                orderSet.Add(orderInfo.MobileId);
                orderSet.AddRange(orderInfo.ChildMobileIds);
            }

            // Do lines now
            command = conn.CreateCommand();
            // The line query has no flag filter, so every line of the order and its children lands
            // in LineIds; a line whose IsNew is not TrueValue is recorded as false and later
            // loaded as a modified line.
            command.CommandText = "SELECT " + MetaData.Object.Id + ", " + MetaData.Object.IsNew + ", " + MetaData.Object.IsChanged + " FROM " + MetaData.OrderLine.EntityDef + " WHERE " + MetaData.OrderLine.LookupToOrder + " IN " + BindInList(command, orderSet);


            try
            {
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    var idOrdinal = reader.GetOrdinal(MetaData.Object.Id);
                    var isNewOrdinal = reader.GetOrdinal(MetaData.Object.IsNew);
                    var isChangedOrdinal = reader.GetOrdinal(MetaData.Object.IsChanged);

                    while (reader.Read())
                    {
                        var id = reader.VGetString(idOrdinal);
                        var isNew = reader.VGetString(isNewOrdinal);
                        var isChanged = reader.VGetString(isChangedOrdinal);

                        if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(isNew) && !string.IsNullOrEmpty(isChanged))
                        {
                            // Keyed by line id, so a line seen twice keeps only the last flag
                            // read.
                            orderInfo.LineIds[id] = isNew == StringValues.TrueValue;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("getOrderTransactionIds", e);
            }
        }

        /// <summary>
        /// Appends one positional placeholder and one binding for each non-null value, in sequence,
        /// and returns the parenthesised list. Because bindings are positional, it must be called
        /// at the point where its placeholders fall among the other bound values. Example: a, null,
        /// b gives "(?,?)" with a then b bound; an empty or all-null input gives "()".
        /// </summary>
        private static string BindInList(SQLiteCommand command, IEnumerable<string> values)
        {
            var placeholders = new List<string>();
            foreach (var value in values)
            {
                if (value == null) continue;
                placeholders.Add("?");
                command.Bind(value);
            }

            return "(" + string.Join(",", placeholders) + ")";
        }

        /// <summary>
        /// Turns each info into an OrderObject through getOrderObjectRTS, sharing one processedIds
        /// set across the loop. An info whose Id was already added, as a child of a master built
        /// earlier, is skipped, so each child is sent only inside its master. An exception stops
        /// the loop and returns the orders built so far; a missing order table returns an empty
        /// list.
        /// </summary>
        public static List<OrderObject> getOrderTransactions(SQLiteConnection conn, List<OrderObjectInfo> orderInfos)
        {
            List<OrderObject> orders = new List<OrderObject>();

            if (MetadataDbService.DoesTableExist(MetaData.Order.EntityDef, conn))
            {
                try
                {
                    HashSet<string> processedIds = new HashSet<string>();

                    foreach (var info in orderInfos)
                    {
                        if (!processedIds.Contains(info.Id))
                        {
                            orders.Add(getOrderObjectRTS(info.Id, info.IsNew, processedIds, info));
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteException("getOrderTransactions", e);
                }
            }

            return orders;
        }

        /// <summary>
        /// Writes every record's Data back to its local table through saveRow; a failed row does
        /// not stop the loop, and the result is false if any row failed.
        /// </summary>
        public bool reapply(SQLiteConnection conn)
        {
            bool success = true;
            if (Transactions != null)
            {
                foreach (MobileTransaction MTrans in Transactions)
                {
                    MTransaction trans = MTrans as MTransaction;
                    if (trans == null) continue;

                    if (!saveRow(conn, trans.SObjectType, trans.Data ))
                    {
                        success = false;
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Inserts or updates one record in its local table. Rows without a MobileId key and with
        /// an Id of 20 characters or fewer are left alone and count as success.
        /// RepoSync.getUpdateId decides between the two paths: a null result inserts, otherwise the
        /// row matching that id is updated. Only columns that IsFieldValidForSObject accepts are
        /// written, and an account reference that is not an existing account is replaced by the
        /// account id found through getIdFromMobileId when one is found.
        /// </summary>
        private bool saveRow(SQLiteConnection conn, string objectType, Dictionary<string, string> row)
        {
            // Data must contain an Id key; the indexer throws if it is missing.
            string id = row[MetaData.Object.Id];
            string mobileId = "";
            if (row.ContainsKey(MetaData.Object.MobileId))
            {
                mobileId = row[MetaData.Object.MobileId];
            }
            else if (id.Length > 20)
            {
                mobileId = id;
            }
            else
            {
                return true;
            }
            SQLiteCommand cmd = conn.CreateCommand();


            var updateId = RepoSync.getUpdateId(conn, objectType, id, mobileId);
            if ( updateId == null)
            {
                StringBuilder insert = new StringBuilder("Insert into " + objectType + " (");
                StringBuilder values = new StringBuilder(" values (");
                // firstTime keeps commas out of the front of both the column list and the value
                // list.
                bool firstTime = true;
                foreach (var c in row)
                {
                    if (!MobileTransactionUtils.IsFieldValidForSObject(objectType, c.Key, conn)) continue;
                    if (firstTime)
                        firstTime = false;
                    else
                    {
                        insert.Append(",");
                        values.Append(",");
                    }


                    insert.Append(DBUtils.Esc(c.Key));

                    // Example: an account value holding a mobile id that getIdFromMobileId
                    // resolves to a stored account id is written as that id; if nothing is found,
                    // the original value is bound.
                    if (c.Key.Equals(MetaData.Order.account) || c.Key.Equals(MetaData.Object.EntityRefId))
                    {
                        if (!MetadataDbService.DoesObjectExist(MetaData.Account.EntityDef, c.Value))
                        {
                            // drill deeper to find the actual account
                            string vaultEntityId = MobileTransactionUtils.getIdFromMobileId(MetaData.Account.EntityDef, c.Value, conn);
                            if (!String.IsNullOrEmpty(vaultEntityId))
                            {
                                values.Append("?");
                                cmd.Bind(vaultEntityId);
                                // continue skips the default binding below, so each column gets
                                // exactly one placeholder and one bound value.
                                continue;
                            }
                        }
                    }

                    values.Append("?");
                    cmd.Bind(c.Value);
                }

                values.Append(")");
                insert.Append(")").Append(values);
                cmd.CommandText = insert.ToString();
                // Only the statement text with placeholders is logged, not the bound values.
                Logger.Info("SQL", cmd.CommandText);
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    Logger.Error("CallReport saveRow", e.StackTrace);
                    // A failed insert is logged and reported as false to reapply, which carries on
                    // with the next record.
                    return false;
                }
            }
            else
            {
                StringBuilder update = new StringBuilder("Update " + objectType + " SET ");
                bool firstTime = true;
                foreach (var c in row)
                {
                    if (!MobileTransactionUtils.IsFieldValidForSObject(objectType, c.Key, conn)) continue;

                    if (firstTime)
                        firstTime = false;
                    else
                        update.Append(",");

                    update.Append(DBUtils.Esc(c.Key));

                    if (c.Key.Equals(MetaData.Order.account) || c.Key.Equals(MetaData.Object.EntityRefId))
                    {
                        if (!MetadataDbService.DoesObjectExist(MetaData.Account.EntityDef, c.Value))
                        {
                            // drill deeper to find the actual account
                            string vaultEntityId = MobileTransactionUtils.getIdFromMobileId(MetaData.Account.EntityDef, c.Value, conn);
                            if (!String.IsNullOrEmpty(vaultEntityId))
                            {
                                update.Append(" = ?");
                                cmd.Bind(vaultEntityId);
                                continue;
                            }
                        }
                    }
                

                    update.Append(" = ?");
                    cmd.Bind(c.Value);
                }

                // The WHERE bindings come after every SET value, matching the order of
                // placeholders in the text.
                update.Append(" where id = ?");
                cmd.Bind(updateId);
                // When the update id is longer than 20 characters and the table has a MobileId
                // column, a row whose MobileId holds that id is updated as well.
                if (!string.IsNullOrEmpty(updateId) && updateId.Length > 20 && MetadataProvider.DoesFieldExist(objectType, MetaData.Object.MobileId))
                {
                    update.Append(" or " + MetaData.Object.MobileId + " = ?");
                    cmd.Bind(updateId);
                }

                cmd.CommandText = update.ToString();
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    Logger.Error("Order saveRow", e.Message);
                    Logger.Info("Order saveRow", e.StackTrace);
                    return false;
                }
            }


            return true;
        }

        /// <summary>
        /// Checks whether the local order row already has order_status Submitted, searching by
        /// MobileId when the order row has a non-empty one and by Id otherwise. The order row must
        /// have a MobileId key. Any query error leaves the result false.
        /// </summary>
        private bool IsExistingSubmitted(SQLiteConnection conn)
        {
            // see if we already stored in mobile db as submitted

            bool IsExistingSubmitted = false;
            string objectId = ParentTransaction.Data[MetaData.Object.Id];
            string mobileId = ParentTransaction.Data[MetaData.Object.MobileId];
            SQLiteCommand command = conn.CreateCommand();
            if (mobileId.Length == 0)
            {
                command.CommandText = $"Select {MetaData.Object.Id} from {MetaData.Order.EntityDef} where {MetaData.Object.Id} = ? and {MetaData.Order.order_status}='{MetaData.Order.OrderStatus.Submitted}'";
                command.Bind(objectId);
            }
            else
            {
                command.CommandText = $"Select {MetaData.Object.Id} from {MetaData.Order.EntityDef} where {MetaData.Object.MobileId} = ? and {MetaData.Order.order_status}='{MetaData.Order.OrderStatus.Submitted}'";
                command.Bind(mobileId);
            }

            SQLiteDataReader reader = null;
            try
            {
                reader = command.ExecuteReader();

                if (reader.Read())
                {
                    IsExistingSubmitted = true;
                }
            }
            catch (Exception e)
            {
            }
            finally
            {
                // VDispose receives both the command and the reader, which may still be null if
                // ExecuteReader threw.
                command.VDispose(reader);
            }

            return IsExistingSubmitted;
        }

        /// <summary>
        /// Only records whose Success is set have their flags reset; failed records stay pending
        /// for the next upload.
        /// </summary>
        public void clearSubmittedFlags(SQLiteConnection conn)
        {
            if (Transactions != null)
            {
                foreach (MobileTransaction MTrans in Transactions)
                {
                    MTransaction trans = MTrans as MTransaction;
                    if (trans == null) continue;

                    if (trans.Success)
                    {
                        clearOrderSubmitsFlagsSql(conn, trans);
                    }
                }
            }
        }

        /// <summary>
        /// Sets IsNew_vod and IsChanged_vod to 'false' on the record's row and then deletes any
        /// ErrorList row that has the record's id. A long id with a MobileId column also matches on
        /// MobileId, bound once per placeholder. A failed flag update is logged; a failed ErrorList
        /// delete is ignored.
        /// </summary>
        private void clearOrderSubmitsFlagsSql(SQLiteConnection conn, MTransaction trans)
        {
            SQLiteCommand command = conn.CreateCommand();

            if (trans != null && trans.Data != null && trans.Data.ContainsKey(MetaData.Object.Id) &&
                !string.IsNullOrEmpty(trans.Data[MetaData.Object.Id]) &&
                trans.Data[MetaData.Object.Id].Length > 20 &&
                MetadataProvider.DoesFieldExist(trans.SObjectType, MetaData.Object.MobileId))
            {
                command.CommandText = $"Update {trans.SObjectType} set IsNew_vod = 'false', IsChanged_vod = 'false' where id = ? or " + MetaData.Object.MobileId + " = ?";
                command.Bind(trans.Data[MetaData.Object.Id]);
                command.Bind(trans.Data[MetaData.Object.Id]);
            }
            else
            {
                command.CommandText = $"Update {trans.SObjectType} set IsNew_vod = 'false', IsChanged_vod = 'false' where id = ?";
                command.Bind(trans.Data[MetaData.Object.Id]);
            }

            Logger.Info("SQL", command.CommandText);
            try
            {
                command.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Logger.WriteException("order transaction clearFlags", e);
            }

            command = conn.CreateCommand();
            command.CommandText = "DELETE from " + MetaData.ErrorList.EntityDef +
                                  " where id=?";
            // The ErrorList row is looked up by the record's id as held in Data; a row stored
            // under another id is not touched.
            command.Bind(trans.Data[MetaData.Object.Id]);
            try
            {
                command.ExecuteNonQuery();
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Stamps UploadTimeStamp on every record's row and, for records that came back with a
        /// VaultId while still holding a mobile id, rewrites their local id to the vault id, both
        /// in their own table and in DeleteTracking. When groupId already has an upload record for
        /// this order, only the order history is saved, if the order row succeeded and bypassCheck
        /// is false, and nothing is stamped. Without bypassCheck, stamping needs either no order
        /// row or a successful one.
        /// </summary>
        public void StampUploadTimeStamp(SQLiteConnection conn, string UploadTimeStamp, string groupId, bool bypassCheck = false)
        {
            // If there is already success history for this groupId, just store this preUploadOrder
            if (ParentTransaction is not null && !string.IsNullOrEmpty(groupId) &&
                RepoSync.ExistingUploadTransaction(conn, ParentTransaction.Data[MetaData.Object.Id], groupId))
            {
                if (!bypassCheck && ParentTransaction is not null && ParentTransaction.Success)
                {
                    MobileTransactionUtils.saveOrderSpecialObjectHistory(conn, this);
                }
                return;
            }

            if (Transactions != null)
            {
                // Nothing is stamped when an order row is present but failed, unless bypassCheck
                // is set.
                if (bypassCheck || ParentTransaction is null || ParentTransaction.Success)
                {
                    // Order history is saved before stamping, and skipped when bypassCheck is set.
                    if (!bypassCheck)
                    {
                        // store this object in history in case we upload in chunks (submit on different upload than body)
                        MobileTransactionUtils.saveOrderSpecialObjectHistory(conn, this);
                    }

                    foreach (MobileTransaction MTrans in Transactions)
                    {
                        MTransaction trans = MTrans as MTransaction;
                        if (trans == null) continue;

                        SQLiteCommand command = conn.CreateCommand();

                        // A long id with a MobileId column also matches the row through MobileId,
                        // with the id bound once per placeholder.
                        if (trans.Data != null && trans.Data.ContainsKey(MetaData.Object.Id) &&
                            !string.IsNullOrEmpty(trans.Data[MetaData.Object.Id]) &&
                            trans.Data[MetaData.Object.Id].Length > 20 &&
                            MetadataProvider.DoesFieldExist(trans.SObjectType, MetaData.Object.MobileId))
                        {
                            command.CommandText = $"Update {trans.SObjectType} set {MetaData.Object.UploadTimeStamp} = ? where id = ? or " + MetaData.Object.MobileId + " = ?";
                            command.Bind(UploadTimeStamp);
                            command.Bind(trans.Data[MetaData.Object.Id]);
                            command.Bind(trans.Data[MetaData.Object.Id]);
                        }
                        else
                        {
                            command.CommandText = $"Update {trans.SObjectType} set {MetaData.Object.UploadTimeStamp} = ? where id = ?";
                            command.Bind(UploadTimeStamp);
                            command.Bind(trans.Data[MetaData.Object.Id]);
                        }

                        Logger.Info("SQL", command.CommandText);
                        try
                        {
                            // Update transaction timestamp or the vaultID
                            command.ExecuteNonQuery();

                            // update the objid with the vaultId for real-time uploads
                            if (trans.Data != null && trans.Data.ContainsKey(MetaData.Object.Id) &&
                                !string.IsNullOrEmpty(trans.Data[MetaData.Object.Id]) &&
                                StringExtensions.IsSomething(trans.VaultId) &&
                                SObject.IsMobileID(trans.Data[MetaData.Object.Id]))
                            {
                                command = conn.CreateCommand();
                                // Only the table row is rewritten; trans.Data keeps the mobile id.
                                command.CommandText = $"Update {trans.SObjectType} set id = ? where id=?";
                                command.Bind(trans.VaultId);
                                command.Bind(trans.Data[MetaData.Object.Id]);
                                command.ExecuteNonQuery();

                                // DeleteTracking is rewritten only when that table exists, so its
                                // entries follow the row to the new id.
                                if (DatabaseFunc.IsTableExisting(conn, MetaData.DeleteTracking.EntityDef))
                                {
                                    command = conn.CreateCommand();
                                    command.CommandText = $"Update {MetaData.DeleteTracking.EntityDef} set id = ? where id=?";
                                    command.Bind(trans.VaultId);
                                    command.Bind(trans.Data[MetaData.Object.Id]);
                                    command.ExecuteNonQuery();
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // A failure on one record is logged and the loop goes on to the next
                            // record, so some rows may be stamped and others not.
                            Logger.WriteException("order transaction StampUploadTimeStamp", e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unlike clearSubmittedFlags, resets the flags on every record whatever its Success value,
        /// and leaves ErrorList rows in place.
        /// </summary>
        public void clearRealTimeFlags(SQLiteConnection conn)
        {
            if (Transactions != null)
            {
                foreach (MobileTransaction MTrans in Transactions)
                {
                    MTransaction trans = MTrans as MTransaction;
                    if (trans == null) continue;

                    clearOrderRealTimeFlagsSql(conn, trans);
                }
            }
        }

        /// <summary>
        /// Sets IsNew_vod and IsChanged_vod to 'false' for one record, also matching MobileId when
        /// the id is longer than 20 characters and the table has that column; a failed update is
        /// logged and not rethrown.
        /// </summary>
        private void clearOrderRealTimeFlagsSql(SQLiteConnection conn, MTransaction trans)
        {
            SQLiteCommand command = conn.CreateCommand();

            if (trans != null && trans.Data != null && trans.Data.ContainsKey(MetaData.Object.Id) &&
                !string.IsNullOrEmpty(trans.Data[MetaData.Object.Id]) &&
                trans.Data[MetaData.Object.Id].Length > 20 &&
                MetadataProvider.DoesFieldExist(trans.SObjectType, MetaData.Object.MobileId))
            {
                command.CommandText = $"Update {trans.SObjectType} set IsNew_vod = 'false', IsChanged_vod = 'false' where id = ? or " + MetaData.Object.MobileId + " = ?";
                command.Bind(trans.Data[MetaData.Object.Id]);
                command.Bind(trans.Data[MetaData.Object.Id]);
            }
            else
            {
                command.CommandText = $"Update {trans.SObjectType} set IsNew_vod = 'false', IsChanged_vod = 'false' where id = ?";
                command.Bind(trans.Data[MetaData.Object.Id]);
            }

            Logger.Info("SQL", command.CommandText);
            try
            {
                command.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Logger.WriteException("order transaction clearFlags", e);
            }
        }
    }
}
