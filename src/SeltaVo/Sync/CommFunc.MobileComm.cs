/*
 * Builds the outgoing sync message by streaming one XML document into the caller's stream while
 * filling a MobileCommunication object that records every transaction group it writes and the
 * object types sent. The input is a MobileTransactionContext. Its collections of other objects,
 * expenses, deletes, call reports, orders, call objectives, master-detail objects and updates are
 * written in a fixed sequence of passes. The Written flag on each ObjectSync is shared state
 * between those passes: a pass that emits an object sets the flag, and the later catch-all passes
 * skip flagged objects. A shared idMap set of ids already emitted goes to every writer helper, and
 * the update writer wraps an id in @ marks when the set holds it, so the order of passes decides
 * which references are marked.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.ValroNor;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SQLite;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Models;
using SeltaVo.ConnectedMode;
using SeltaVo.Service;
using SeltaVo.Utils;

namespace SeltaVo.Sync
{
    public static partial class CommFunc
    {
        #region BuildMobileComm

        /// <summary>
        /// Returns the MobileCommunication that mirrors what went into the XML. It needs an open
        /// SQLite connection for the helpers and a writable stream that receives UTF-8 XML.
        /// isAutoSend only chooses the root Type attribute. The context is changed in place:
        /// Written flags and TransactionId values are set, cycle plan and medical inquiry statuses
        /// may be rewritten, and some items are removed from DeleteTransactions and
        /// UpdateTransactions.
        /// </summary>
        internal static MobileCommunication BuildMobileComm(SQLiteConnection conn, Stream stream,
            MobileTransactionContext mobileTransactionObject, bool isAutoSend)
        {
            // UTF-8 is both the byte encoding of the stream output and the encoding named in the
            // XML declaration written by WriteStartDocument.
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = Encoding.UTF8;
            MobileCommunication mobileCommunication = new MobileCommunication();
            // Group id, job id and server timestamp are copied straight from the context.
            // OfflineGeneratedJobId starts false and becomes true only when the block below has to
            // make up a job id.
            mobileCommunication.GroupId = mobileTransactionObject.GroupId;
            mobileCommunication.JobId = mobileTransactionObject.JobId;
            mobileCommunication.ServerTimeStamp = mobileTransactionObject.ServerTimeStamp;
            mobileCommunication.OfflineGeneratedJobId = false;
            // A context without a job id (null or empty) gets one made locally. The number from
            // the NextLong extension on Random is written as decimal text, and the flag lets later
            // code tell it apart from a job id that was supplied.
            if (string.IsNullOrEmpty(mobileCommunication.JobId))
            {
                long offlineJobId = new Random().NextLong(long.MaxValue);
                mobileCommunication.JobId = offlineJobId.ToString();
                mobileCommunication.OfflineGeneratedJobId = true;
            }

            // Disposing the writer at the end of this block does not close the caller's stream,
            // because these settings leave CloseOutput at its default of false. The stream is left
            // positioned after the written XML.
            using (XmlWriter writer = XmlWriter.Create(stream, settings))
            {
                writer.WriteStartDocument();

                // Root element of the whole message. Every transaction group below is a child of
                // it, and it is closed just before WriteEndDocument at the end of the block.
                writer.WriteStartElement(MobileXMLTags.MOBILE_COMMUNICATION);
                // The last sync timestamp is read from the metadata service each time the message
                // is built and sent as a root attribute, next to Type and JobId.
                string lastSyncTs = MetadataDbService.GetLastSyncTimestamp();
                writer.WriteAttributeString(MobileXMLTags.LAST_SYNC_TS_ATT, lastSyncTs);

                if (isAutoSend)
                {
                    writer.WriteAttributeString("Type", MobileXMLTags.TYPE_AUTOSEND);
                }
                else
                {
                    writer.WriteAttributeString("Type", MobileXMLTags.TYPE_NORMAL);
                }

                // Holds either the context's job id or the locally generated one from above, so
                // the XML and the returned object always carry the same value.
                writer.WriteAttributeString("JobId", mobileCommunication.JobId);

                // Writing this text node closes the root start tag, so every root attribute must
                // be written before this line. Any attribute added after it would throw.
                writer.WriteValue("\n");
            
                // Computed once, before any pass changes the objects. It gates the medical inquiry
                // handling in the general catch-all pass further down, where inquiries get their
                // status swap and their attachments.
                bool hasMedicalInquiries = mobileTransactionObject.OtherObjects.Any(obj => obj.SObjectType.Equals(ConstantsAPI.MEDICAL_INQUIRY_OBJECT));

                // Ids of every record emitted so far in this message. Each pass adds an object's
                // id before writing that object, and the set goes to every helper, so records
                // written later can see which ids are already in this message.
                HashSet<string> idMap = new HashSet<string>();
                // Every distinct type in OtherObjects is registered as sent up front, whichever
                // pass ends up writing it. Calls, orders and master-detail objects add their own
                // types later.
                mobileCommunication.SendObjectTypes.UnionWith(mobileTransactionObject.OtherObjects.Select(txn => txn.SObjectType).Distinct());
                
                // First pass, write just accounts without lookups
                foreach (ObjectSync accountObj in mobileTransactionObject.OtherObjects)
                {
                    // First pass: each account becomes its own MOBILE_TRANSACTIONS group whose id
                    // is the record's id. Accounts go first so that their ids are in idMap before
                    // anything that may point at them is written. Setting Written makes the later
                    // passes skip them.
                    if (accountObj.SObjectType.Equals(ConstantsAPI.ACCOUNT_OBJECT))
                    {
                        accountObj.Written = true;
                        writer.WriteStartElement(MobileXMLTags.MOBILE_TRANSACTIONS);
                        // Accounts carry the literal type attribute newprof rather than their
                        // object type name.
                        writer.WriteAttributeString(MobileXMLTags.TYPE_ATT, "newprof");

                        string id = accountObj.Data["id"];
                        // Build mobile comm
                        MobileTransactions txns1 = new MobileTransactions();
                        txns1.TransactionId = id;
                        txns1.Transactions.Add(accountObj);
                        mobileCommunication.TransactionGroups.Add(txns1);
                        writer.WriteAttributeString(MobileXMLTags.ID_ATT, id);
                        // The id enters idMap before the object is written, so the helper already
                        // sees the record's own id in the set while it writes the record.
                        idMap.Add(id);
                        accountObj.TransactionId = id;

                        // The last argument is null here. The call-objective pass passes its
                        // PurgedFields in the same position.
                        MobileXMLHelpers.WriteMobileCommObject(conn, writer, accountObj.SObjectType,
                            accountObj.Data, idMap, null);

                        writer.WriteEndElement();
                    }
                }

                // Second pass: person records, written the same way as accounts but with the
                // person object type as the type attribute. Running after all accounts means every
                // account id is already in idMap when persons are written.
                foreach (ObjectSync personObj in mobileTransactionObject.OtherObjects)
                {
                    if (personObj.SObjectType.Equals(ConstantsAPI.PERSON_OBJECT))
                    {
                        personObj.Written = true;
                        writer.WriteStartElement(MobileXMLTags.MOBILE_TRANSACTIONS);
                        writer.WriteAttributeString(MobileXMLTags.TYPE_ATT, ConstantsAPI.PERSON_OBJECT);

                        string id = personObj.Data["id"];
                        // Build mobile comm
                        MobileTransactions txns1 = new MobileTransactions();
                        txns1.TransactionId = id;
                        txns1.Transactions.Add(personObj);
                        mobileCommunication.TransactionGroups.Add(txns1);
                        writer.WriteAttributeString(MobileXMLTags.ID_ATT, id);
                        idMap.Add(id);
                        personObj.TransactionId = id;

                        MobileXMLHelpers.WriteMobileCommObject(conn, writer, personObj.SObjectType,
                            personObj.Data, idMap, null);

                        writer.WriteEndElement();
                    }
                }

                // Document binder transactions go between persons and the general pass. They share
                // the same writer, idMap and result object, so whatever they emit keeps its place
                // in that order.
                BuildDocumentBinderTransactions(mobileTransactionObject, conn, mobileCommunication, writer, idMap);

                // Second pass, accounts with lookups and what have you
                List<ObjectSync> submittedCyclePlans = new List<ObjectSync>();
                List<ObjectSync> lookupChildrenUpdates = new List<ObjectSync>();
                List<ObjectSync> questionResponses = new List<ObjectSync>();
                List<ObjectSync> accountListItems = new List<ObjectSync>();
                List<ObjectSync> dynamicAttributes = new List<ObjectSync>();
                Dictionary<string, List<ObjectSync>> bulkUploadableTransactions = new();
                
                foreach (ObjectSync obj in mobileTransactionObject.OtherObjects)
                {
                    // The general pass skips objects that are already written, objects of the two
                    // call-related type sets, and attachment-like objects. It also skips medical
                    // inquiries unless they are unlocks. An inquiry unlock falls through to the
                    // IsUnlock branch below, while the other inquiries wait for the catch-all pass
                    // that handles their attachments.
                    if (obj.Written ||
                        ConstantsAPI.ObjectsWithTransactionsLookingUpToCall.Contains(obj.SObjectType) ||
                        ConstantsAPI.ObjectsWithTransactionsLookingUpToCallChildren.Contains(obj.SObjectType) ||
                        (obj.SObjectType.Equals(ConstantsAPI.MEDICAL_INQUIRY_OBJECT) && !obj.IsUnlock) ||
                        ConstantsAPI.ATTACHMENT_LIKE_OBJECTS.Contains(obj.SObjectType))
                    {
                        continue;
                    }

                    // Question responses are only collected here. They are written as one batch
                    // after the catch-all pass, keyed on survey_question__v.
                    if (obj.SObjectType.Equals("question_response__v"))
                    {
                        questionResponses.Add(obj);
                        continue;
                    }

                    // Account list items are collected and written as a legacy batch right after
                    // this loop.
                    if (obj.SObjectType.Equals("account_list_item__v"))
                    {
                        accountListItems.Add(obj);
                        continue;
                    }

                    // Dynamic attributes are collected and written through WriteBulkBatch right
                    // after this loop, together with the account list items.
                    if (obj.SObjectType.Equals("dynamic_attribute__v"))
                    {
                        dynamicAttributes.Add(obj);
                        continue;
                    }
                    
                    // Bulk-uploadable objects are grouped by object type. For example, three
                    // records of type A and one of type B give two lists, and each list is later
                    // merged with the pending deletes of the same type.
                    if (MobileTransactionUtils.BulkUploadableObjects.Contains(obj.SObjectType))
                    {
                        if (!bulkUploadableTransactions.TryGetValue(obj.SObjectType, out List<ObjectSync> trans))
                        {
                            trans = new List<ObjectSync>();
                            bulkUploadableTransactions[obj.SObjectType] = trans;
                        }
                        trans.Add(obj);
                        continue;
                    }

                    // Every object that reaches this point gets its own group: it is marked
                    // Written, registered in idMap and recorded with its data id as the
                    // TransactionId.
                    obj.Written = true;
                    writer.WriteStartElement(MobileXMLTags.MOBILE_TRANSACTIONS);

                    // The territory field object is labelled with the fixed text Territory Field
                    // instead of its type name. The later passes repeat this same choice.
                    if (obj.SObjectType.Equals(ConstantsAPI.TERRITORY_FIELD_OBJECT))
                    {
                        writer.WriteAttributeString(MobileXMLTags.TYPE_ATT, "Territory Field");
                    }
                    else
                    {
                        writer.WriteAttributeString(MobileXMLTags.TYPE_ATT, obj.SObjectType);
                    }

                    string id = obj.Data["id"];
                    // Build mobile comm
                    MobileTransactions txns1 = new MobileTransactions();
                    txns1.TransactionId = id;
                    txns1.Transactions.Add(obj);
                    mobileCommunication.TransactionGroups.Add(txns1);
                    writer.WriteAttributeString(MobileXMLTags.ID_ATT, id);
                    idMap.Add(id);
                    obj.TransactionId = id;

                    // A cycle plan whose status is the submitted value is written first with the
                    // saved value, and the plan is queued. After all other objects, a separate
                    // set-submitted transaction for the same id follows. The server therefore
                    // receives the data first and the status change second. The status change is
                    // applied to the record's own Data.
                    if (obj.SObjectType == ConstantsAPI.CYCLE_PLAN_OBJECT)
                    {
                        string statusField = "cycle_plan_status__v";
                        // ContainsKey comes first, so a cycle plan without the status field is
                        // written unchanged and never queued.
                        if (obj.Data.ContainsKey(statusField) && obj.Data[statusField] == ConstantsAPI.SUBMITTED_TERR_STATUS)
                        {
                            obj.Data.Remove(statusField);
                            obj.Data.Add(statusField, ConstantsAPI.SAVED_TERR_STATUS);
                            submittedCyclePlans.Add(obj);
                        }
                        MobileXMLHelpers.WriteMobileCommObject(conn, writer, obj.SObjectType,
                            obj.Data, idMap, null);
                    }
                    else if (obj.IsUnlock)
                    {
                        // An unlock becomes one update transaction (action U) that repeats every
                        // field of the record and then adds one flag field. Call2 records get
                        // unlock__v set to true, and medical inquiries get lock__v set to false.
                        writer.WriteStartElement(MobileXMLTags.MOBILE_TRANSACTION);
                        writer.WriteAttributeString(MobileXMLTags.ID_ATT, id);
                        writer.WriteAttributeString("action", "U");

                        // Nesting used throughout this method: MOBILE_TRANSACTIONS holds
                        // MOBILE_TRANSACTION elements, each of those holds one OBJECT, and each
                        // OBJECT holds FIELD elements. The three WriteEndElement calls below close
                        // the flag field, the object and the transaction, in that order.
                        writer.WriteStartElement(MobileXMLTags.OBJECT);
                        writer.WriteAttributeString("name", obj.SObjectType);
                        foreach (KeyValuePair<string, string> kvp in obj.Data)
                        {
                            writer.WriteStartElement(MobileXMLTags.FIELD);
                            writer.WriteAttributeString("name", kvp.Key);
                            // Only values pass through RemoveInvalidXmlChars. Field names are
                            // written as they are.
                            writer.WriteAttributeString("value", MobileXMLHelpers.RemoveInvalidXmlChars(kvp.Value));
                            writer.WriteEndElement();
                        }

                        writer.WriteStartElement(MobileXMLTags.FIELD);
                        if (obj.SObjectType.Equals(ConstantsAPI.CALL2_OBJECT))
                        {
                            writer.WriteAttributeString("name", "unlock__v");
                            writer.WriteAttributeString("value", "true");
                        }
                        else if (obj.SObjectType.Equals(ConstantsAPI.MEDICAL_INQUIRY_OBJECT))
                        {
                            writer.WriteAttributeString("name", "lock__v");
                            writer.WriteAttributeString("value", "false");
                        }
                        
                        writer.WriteEndElement();
                        writer.WriteEndElement();

                        writer.WriteEndElement();
                    }
                    else
                    {
                        // An affiliation is still written normally here. But if its child field
                        // names an id that is not yet in idMap, meaning the child was not emitted
                        // earlier in this message, it is also queued for the extra linking
                        // transaction that follows the bulk writes.
                        if (obj.SObjectType.Equals(ConstantsAPI.AFFILIATION_OBJECT) &&
                            obj.Data.ContainsKey(ConstantsAPI.CHILD_AFFILIATION_FIELD) &&
                            !idMap.Contains(obj.Data[ConstantsAPI.CHILD_AFFILIATION_FIELD]))
                        {
                            lookupChildrenUpdates.Add(obj);
                        }
                        MobileXMLHelpers.WriteMobileCommObject(conn, writer, obj.SObjectType,
                            obj.Data, idMap, null);
                    }

                    // Closes the group element opened at the top of this loop body. The cycle
                    // plan, unlock and default branches all rely on it.
                    writer.WriteEndElement();
                }

                // Account list items are written in one legacy batch, with account_list__v passed
                // as its field argument. They go after the general pass, so the ids of their
                // parents written above are already in idMap.
                MobileTransactionUtils.WriteBatchLegacy(ConstantsAPI.ACCOUNT_LIST_ITEM_OBJECT, accountListItems, writer, "account_list__v", mobileCommunication, idMap, conn);
                // Dynamic attributes go through the bulk writer with empty update and delete
                // lists. This is the same writer used below for bulk-uploadable types.
                MobileTransactionUtils.WriteBulkBatch(ConstantsAPI.DYNAMIC_ATTRIBUTES_OBJECT, dynamicAttributes, new List<UpdateObject>(), new List<ObjectSync>(), writer,
                    mobileCommunication, idMap, conn);
                
                // Each ExpenseObject is itself added as a transaction group and written under type
                // EM_Expense, using its header id as the id. Only its ObjectSync entries are
                // written; entries of any other class are passed over.
                foreach (ExpenseObject expense in mobileTransactionObject.ExpenseTransactions)
                {
                    mobileCommunication.TransactionGroups.Add(expense);

                    writer.WriteStartElement(MobileXMLTags.MOBILE_TRANSACTIONS);
                    writer.WriteAttributeString(MobileXMLTags.TYPE_ATT, "EM_Expense");
                    writer.WriteAttributeString(MobileXMLTags.ID_ATT, expense.HeaderId);

                    foreach (MobileTransaction transaction in expense.Transactions)
                    {
                        ObjectSync transObj = transaction as ObjectSync;
                        if (transObj != null)
                        {
                            // Expense deletes are written inline as action D, with a single id
                            // field named by GetSafeIdName. Attachment deletes are handed to the
                            // attachment writer instead, and continue skips the generic branch for
                            // them.
                            if (transObj.IsDelete)
                            {
                                if (transObj.SObjectType == ConstantsAPI.ATTACHMENT_OBJECT)
                                {
                                    CommFuncAttachment.WriteDeleteXml(conn, transObj, writer);
                                    continue;
                                }

                                string id = transObj.Data["id"];
                                writer.WriteStartElement(MobileXMLTags.MOBILE_TRANSACTION);
                                writer.WriteAttributeString(MobileXMLTags.ID_ATT, id);
                                writer.WriteAttributeString("action", "D");

                                writer.WriteStartElement(MobileXMLTags.OBJECT);
                                writer.WriteAttributeString("name", transObj.SObjectType);

                                writer.WriteStartElement(MobileXMLTags.FIELD);
                                writer.WriteAttributeString("name", SObject.GetSafeIdName(transObj.SObjectType));
                                writer.WriteAttributeString("value", id);
                                writer.WriteEndElement();

                                writer.WriteEndElement();

                                writer.WriteEndElement();
                            }
                            else
                            {
                                // Inserted expense attachments use the attachment insert writer.
                                // Every other expense child adds its id to idMap and is written
                                // like a normal object inside the expense group.
                                if (transObj.SObjectType == ConstantsAPI.ATTACHMENT_OBJECT)
                                {
                                    CommFuncAttachment.WriteInsertXmlTransaction(conn, writer, transObj.Data);
                                    continue;
                                }

                                idMap.Add(transObj.Data["id"]);
                                MobileXMLHelpers.WriteMobileCommObject(conn, writer, transObj.SObjectType, transObj.Data, idMap, null);
                            }
                        }
                    }

                    writer.WriteEndElement();
                }

                // Delete Transactions
                // Move affiliation deletes to remove_transactions because vault doesn't allow deleting affiliations
                // even if destroy__v is true. So we need to make sure all the contact information & transactions are deleted first,
                // then we can set destroy__v = true, on the affiliations. More paths in this if condition.

                List<ObjectSync> mchannelActivityAccountDeleteTransactions = mobileTransactionObject.DeleteTransactions.Transactions.OfType<ObjectSync>().Where(t => ConstantsAPI.MchannelActivityAccountObjectName.Equals(t.SObjectType)).ToList();
                // Multichannel activity account deletes are taken out of DeleteTransactions so
                // that the generic delete block below does not write them. They are sent through
                // WriteBulkBatch instead. The loop walks the list materialized above and removes
                // from the original collection, which avoids changing a collection while
                // enumerating it.
                foreach (ObjectSync transaction in mchannelActivityAccountDeleteTransactions)
                {
                    mobileTransactionObject.DeleteTransactions.Transactions.Remove(transaction);
                }
                
                // One WriteBulkBatch call is made for each type that has bulk adds, deletes, or
                // both. For example, adds of type A and deletes of type B give two calls: A with
                // an empty delete list and B with an empty add list.
                HashSet<string> deleteObjTypes = new(bulkUploadableTransactions.Keys);
                deleteObjTypes.UnionWith(mchannelActivityAccountDeleteTransactions.Select(t => t.SObjectType));
                foreach (string objectType in deleteObjTypes)
                {
                    // GetValueOrDefault supplies an empty add list for a type that only has
                    // deletes.
                    List<ObjectSync> addTrans = bulkUploadableTransactions.GetValueOrDefault(objectType, new List<ObjectSync>());
                    List<ObjectSync> deleteTrans = mchannelActivityAccountDeleteTransactions
                        .Where(t => t.SObjectType == objectType)
                        .ToList();
                    MobileTransactionUtils.WriteBulkBatch(objectType, addTrans, new List<UpdateObject>(), deleteTrans, writer,
                        mobileCommunication, idMap, conn);
                }

                // For each queued affiliation, a second group is written whose id is the parent id
                // plus _2 (for example abc becomes abc_2). It holds a new ObjectSync that carries
                // only the id, mobile_id__v, the child field, disable_trigger__v set to true and
                // IsNew_vod set to false. The new id is not added to idMap.
                foreach (ObjectSync child in lookupChildrenUpdates)
                {
	                writer.WriteStartElement(MobileXMLTags.MOBILE_TRANSACTIONS);
	                writer.WriteAttributeString(MobileXMLTags.TYPE_ATT, child.SObjectType);

	                string parentId = child.Data["id"];
	                //Build new mobile id to link linking parent + children in mobilecomm
	                string newId = parentId + "_2";
	                writer.WriteAttributeString(MobileXMLTags.ID_ATT, newId);
	                
	                // The new record exists only in this message. It is not part of OtherObjects,
	                // so none of the passes over that list will see it.
	                ObjectSync newChild = new ObjectSync() {SObjectType = child.SObjectType};
	                newChild.TransactionId = newId;
	                newChild.Data.Add(MobileXMLTags.ID_ATT, newId);

	                // The mobile_id__v and child field values are copied from the original
	                // affiliation, so that record must carry both keys.
	                string mobileId = child.Data["mobile_id__v"];
	                newChild.Data.Add("mobile_id__v", mobileId);

	                //If we reach here, it means that the child does not fall in the same message and hence the fact that it is
	                //not present in the idMap. Since we have stored the mobile_id for these parent entities, we can pass 
	                //this info to the server and let it consult with the surest source of truth on the server to figure
	                //out the vault id for these entities
	                string childAffiliationId = child.Data[ConstantsAPI.CHILD_AFFILIATION_FIELD];
	                newChild.Data.Add(ConstantsAPI.CHILD_AFFILIATION_FIELD, childAffiliationId);
	                newChild.Data.Add("disable_trigger__v", "true");
	                newChild.Data.Add("IsNew_vod", "false");

	                // We need to skip mapping the children to the dummy entity.
	                MobileTransactions txns1 = new MobileTransactions();
	                txns1.TransactionId = newId;
	                txns1.Transactions.Add(newChild);
	                mobileCommunication.TransactionGroups.Add(txns1);

	                // Let's make the link explicit, because the data structures don't cut it
	                // This fails if the id keys are different for the two sources, but that shouldn't happen
	                MobileXMLHelpers.WriteMobileCommObject(conn, writer, newChild.SObjectType,
		                newChild.Data, idMap, null);

	                writer.WriteEndElement();
                }
                
                // This is the second half of each submitted cycle plan: a group with the same id
                // as the saved copy written earlier, containing the set-submitted transaction
                // produced by WriteSetSubmittedXmlTransaction.
                foreach (ObjectSync child in submittedCyclePlans)
                {
                    writer.WriteStartElement(MobileXMLTags.MOBILE_TRANSACTIONS);
                    writer.WriteAttributeString(MobileXMLTags.TYPE_ATT, child.SObjectType);
                    writer.WriteAttributeString(MobileXMLTags.ID_ATT, child.Data["id"]);
                    MobileXMLHelpers.WriteSetSubmittedXmlTransaction(conn, writer, child.SObjectType, child.Data);
                    writer.WriteEndElement();
                }
                // Everything from here to the end of this block runs only when deletes remain
                // after the multichannel activity account deletes were removed.
                if (mobileTransactionObject.DeleteTransactions.Transactions.Count > 0)
                {
                    // Affiliation deletes are pulled out into their own group, AffiliationDelete_
                    // followed by the group id (g1 becomes AffiliationDelete_g1). They are not
                    // sent as deletes. They are written after the other deletes as updates that
                    // set destroy__v.
                    var affDelTrans = new List<MobileTransaction>();
                    foreach (MobileTransaction trans in mobileTransactionObject.DeleteTransactions.Transactions)
                    {
                        ObjectSync transObj = trans as ObjectSync;
                        if (transObj != null && transObj.SObjectType.Equals(ConstantsAPI.AFFILIATION_OBJECT))
                        {
                            affDelTrans.Add(trans);
                        }
                    }

                    MobileTransactions affDelGroup = null;
                    if (affDelTrans.Count > 0)
                    {
                        // Removal walks the separate affDelTrans list, so DeleteTransactions is
                        // not enumerated while it changes.
                        foreach (MobileTransaction trans in affDelTrans)
                        {
                            mobileTransactionObject.DeleteTransactions.Transactions.Remove(trans);
                        }

                        affDelGroup = new MobileTransactions();
                        affDelGroup.TransactionId = $"AffiliationDelete_{mobileTransactionObject.GroupId}";
                        affDelGroup.Transactions.AddRange(affDelTrans);
                        mobileCommunication.TransactionGroups.Add(affDelGroup);
                    }

                    // The attachment helper returns the attachment deletes found in the remaining
                    // list. When it returns any, they form their own group, with no TransactionId
                    // set here, and the attachment delete writer writes them.
                    List<MobileTransaction> attachmentTransToDelete =
                        CommFuncAttachment.ExtractAttachmentsFromTransactionsAndUpdate<ObjectSync>(mobileTransactionObject.DeleteTransactions.Transactions);
                    if (null != attachmentTransToDelete && attachmentTransToDelete.Count > 0)
                    {
                        MobileTransactions attachmentGroupToDelete = new MobileTransactions();
                        attachmentGroupToDelete.Transactions.AddRange(attachmentTransToDelete);
                        mobileCommunication.TransactionGroups.Add(attachmentGroupToDelete);
                        CommFuncAttachment.WriteDeleteXmlTransactions(conn, attachmentGroupToDelete, writer);
                    }

                    // Write the rest of the deletes.
                    if (mobileTransactionObject.DeleteTransactions.Transactions.Count > 0)
                    {
                        // write the delete transactions
                        writer.WriteStartElement(MobileXMLTags.MOBILE_TRANSACTIONS);
                        // All remaining deletes share one group. The context's own
                        // DeleteTransactions object becomes that group, with id DeleteObjects_
                        // followed by the group id.
                        writer.WriteAttributeString(MobileXMLTags.TYPE_ATT, ConstantsAPI.DELETE_TRANS);
                        mobileTransactionObject.DeleteTransactions.TransactionId =
                            "DeleteObjects_" + mobileTransactionObject.GroupId;
                        mobileCommunication.TransactionGroups.Add(mobileTransactionObject.DeleteTransactions);
                        writer.WriteAttributeString(MobileXMLTags.ID_ATT,
                            mobileTransactionObject.DeleteTransactions.TransactionId);
                        foreach (MobileTransaction trans in mobileTransactionObject.DeleteTransactions
                                     .Transactions)
                        {
                            ObjectSync transObj = trans as ObjectSync;
                            if (transObj != null)
                            {
                                // Each delete has its own try block. An exception is logged and
                                // only that delete is left out, while the loop and the group
                                // continue.
                                try
                                {
                                    string id = transObj.Data["id"];
                                    // For an attachment-like delete whose id is a mobile id, the
                                    // attachment's vault id is looked up. It replaces the id only
                                    // when the lookup returns a non-blank value; otherwise the
                                    // mobile id is sent.
                                    if (ConstantsAPI.ATTACHMENT_LIKE_OBJECTS.Contains(transObj.SObjectType) &&
                                        SObject.IsMobileID(id))
                                    {
                                        // if we are delete an attachment, for some reason its id is stored
                                        // as mobile id, delete it with vault id if available.
                                        string vaultId =
                                            ObjectSync.LookupAttachmentVaultId(conn, id);
                                        if (vaultId.IsSomething(true))
                                        {
                                            id = vaultId;
                                        }
                                    }

                                    // A delete with a null or empty id writes nothing, but it
                                    // stays in the DeleteTransactions group recorded in the
                                    // result.
                                    if (!string.IsNullOrEmpty(id))
                                    {
                                        // deletes
                                        string sObjectType = transObj.SObjectType;
                                        // TransactionId now holds the id actually sent, which may
                                        // be the looked-up vault id rather than the original data
                                        // id.
                                        transObj.TransactionId = id; // override transaction with data id
                                        writer.WriteStartElement(MobileXMLTags.MOBILE_TRANSACTION);
                                        writer.WriteAttributeString(MobileXMLTags.ID_ATT, id);
                                        writer.WriteAttributeString("action", "D");

                                        writer.WriteStartElement(MobileXMLTags.OBJECT);
                                        writer.WriteAttributeString("name", sObjectType);

                                        writer.WriteStartElement(MobileXMLTags.FIELD);
                                        writer.WriteAttributeString("name",
                                            SObject.GetSafeIdName(sObjectType));
                                        writer.WriteAttributeString("value", id);
                                        writer.WriteEndElement();

                                        writer.WriteEndElement();

                                        writer.WriteEndElement();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logger.WriteException("buildMobileComm", ex);
                                }
                            }
                        }

                        writer.WriteEndElement();
                    }

                    // Affiliation deletes are written here, after the ordinary deletes, as one
                    // UPDATE_TRANS group. Each becomes an update that sends only the id plus
                    // destroy__v set to true, with an oldValue of false.
                    if (affDelTrans.Count > 0 && affDelGroup != null)
                    {
                        writer.WriteStartElement(MobileXMLTags.MOBILE_TRANSACTIONS);
                        writer.WriteAttributeString(MobileXMLTags.TYPE_ATT, MobileXMLTags.UPDATE_TRANS);
                        writer.WriteAttributeString(MobileXMLTags.ID_ATT, affDelGroup.TransactionId);
                        foreach (MobileTransaction trans in affDelGroup.Transactions)
                        {
                            ObjectSync transObj = trans as ObjectSync;
                            if (transObj != null)
                            {
                                try
                                {
                                    if (!transObj.SObjectType.Equals(ConstantsAPI.AFFILIATION_OBJECT))
                                    {
                                        continue;
                                    }

                                    // The transaction id is the record's data id. The id attribute
                                    // and the id field below use the same value.
                                    transObj.TransactionId = transObj.Data["id"];
                                    // An update transaction
                                    writer.WriteStartElement(MobileXMLTags.MOBILE_TRANSACTION);
                                    writer.WriteAttributeString(MobileXMLTags.ID_ATT, transObj.Data["id"]);
                                    writer.WriteAttributeString("action", "U");

                                    writer.WriteStartElement(MobileXMLTags.OBJECT);
                                    writer.WriteAttributeString("name", transObj.SObjectType);

                                    writer.WriteStartElement(MobileXMLTags.FIELD);
                                    writer.WriteAttributeString("name", "id");
                                    writer.WriteAttributeString("value", transObj.Data["id"]);
                                    writer.WriteEndElement();

                                    writer.WriteStartElement(MobileXMLTags.FIELD);
                                    writer.WriteAttributeString("name", "destroy__v");
                                    writer.WriteAttributeString("value", "true");
                                    writer.WriteAttributeString("oldValue", "false");
                                    writer.WriteEndElement();

                                    writer.WriteEndElement();

                                    writer.WriteEndElement();
                                }
                                catch (Exception ex)
                                {
                                    Logger.WriteException("buildMobileComm", ex);
                                }
                            }
                        }

                        writer.WriteEndElement();
                    }
                }

                // Each call report becomes its own group of type call. WriteCall2 writes its
                // contents, receives idMap by reference, and returns extra object types through
                // sendTypes, which are merged into SendObjectTypes.
                foreach (CallReport call in mobileTransactionObject.Reports)
                {
                    try
                    {
                        string id = call.Data["id"];
                        // Start mobile transaction
                        writer.WriteStartElement(MobileXMLTags.MOBILE_TRANSACTIONS);
                        writer.WriteAttributeString(MobileXMLTags.TYPE_ATT, "call");
                        // Build mobile comm
                        MobileTransactions txns1 = new MobileTransactions();
                        txns1.TransactionId = id;
                        txns1.Transactions.Add(call);
                        mobileCommunication.TransactionGroups.Add(txns1);
                        writer.WriteAttributeString(MobileXMLTags.ID_ATT, id);

                        List<string> sendTypes = new List<string>();
                        WriteCall2(conn, writer, call, ref idMap, ref sendTypes, false); 
                        mobileCommunication.SendObjectTypes.UnionWith(sendTypes);
                        writer.WriteEndElement();
                    }
                    catch (Exception ex)
                    {
                        // A failing call is logged to both the exception log and the activity log.
                        // The loop then continues with the next report.
                        Logger.WriteException("buildMobileComm", ex);
                        ActivityLog.updateActionLog("buildMobileComm", "", "callreport" + ex.Message + "  " + ex.StackTrace, ActivityLog.logid.noId);
                    }
                }

                // Orders write themselves through WriteOrder with idMap by reference, and each
                // order is added as a group. The order and order line types are added once per
                // order, but SendObjectTypes is a set, so duplicates have no effect.
                foreach (OrderObject order in mobileTransactionObject.OrderTransactions)
                {
                    // add the orders
                    mobileCommunication.SendObjectTypes.Add(ConstantsAPI.ORDER_OBJECT);
                    mobileCommunication.SendObjectTypes.Add(ConstantsAPI.ORDER_LINE_OBJECT);
                    order.WriteOrder(writer, ref idMap);

                    mobileCommunication.TransactionGroups.Add(order);
                }

                // Call objectives that were not already written get one group each. This is the
                // only pass that passes the object's PurgedFields to the object writer.
                foreach (ObjectSync obj in mobileTransactionObject.CallObjectives)
                {
                    if (!obj.Written)
                    {
                        obj.Written = true;
                        writer.WriteStartElement(MobileXMLTags.MOBILE_TRANSACTIONS);
                        writer.WriteAttributeString(MobileXMLTags.TYPE_ATT, obj.SObjectType);

                        string id = obj.Data["id"];
                        // Build mobile comm
                        MobileTransactions txns1 = new MobileTransactions();
                        txns1.TransactionId = id;
                        txns1.Transactions.Add(obj);
                        mobileCommunication.TransactionGroups.Add(txns1);
                        writer.WriteAttributeString(MobileXMLTags.ID_ATT, id);
                        idMap.Add(id);
                        obj.TransactionId = id;

                        MobileXMLHelpers.WriteMobileCommObject(conn, writer, obj.SObjectType,
                            obj.Data, idMap, obj.PurgedFields);

                        writer.WriteEndElement();
                    }
                }

                foreach (ObjectSync obj in mobileTransactionObject.OtherObjects)
                {
                    // Multichannel activities get their own pass here, ahead of the general
                    // catch-all below, so they come before every other object that is still
                    // unwritten.
                    if (!obj.Written && obj.SObjectType == "multichannel_activity__v")
                    {
                        obj.Written = true;
                        writer.WriteStartElement(MobileXMLTags.MOBILE_TRANSACTIONS);
                        if (obj.SObjectType.Equals(ConstantsAPI.TERRITORY_FIELD_OBJECT))
                        {
                            writer.WriteAttributeString(MobileXMLTags.TYPE_ATT, "Territory Field");
                        }
                        else
                        {
                            writer.WriteAttributeString(MobileXMLTags.TYPE_ATT, obj.SObjectType);
                        }

                        string id = obj.Data["id"];
                        // Build mobile comm
                        MobileTransactions txns1 = new MobileTransactions();
                        txns1.TransactionId = id;
                        txns1.Transactions.Add(obj);
                        mobileCommunication.TransactionGroups.Add(txns1);
                        writer.WriteAttributeString(MobileXMLTags.ID_ATT, id);
                        idMap.Add(id);
                        obj.TransactionId = id;
                        
                        MobileXMLHelpers.WriteMobileCommObject(conn, writer, obj.SObjectType,
                            obj.Data, idMap, null);
                        writer.WriteEndElement();
                    }
                }

                //loop through all objects from other trans
                foreach (ObjectSync obj in mobileTransactionObject.OtherObjects)
                {
                    // Catch-all pass for objects left unwritten. It leaves out attachment-like
                    // objects, the call-children types and question responses. Question responses
                    // are written as a batch after this loop, and the rest go to the final pass.
                    if (!obj.Written &&
                        !ConstantsAPI.ATTACHMENT_LIKE_OBJECTS.Contains(obj.SObjectType) &&
                        !ConstantsAPI.ObjectsWithTransactionsLookingUpToCallChildren.Contains(obj.SObjectType) &&
                        obj.SObjectType != ConstantsAPI.QUESTION_RESPONSE_OBJECT)
                    {
                        obj.Written = true;
                        writer.WriteStartElement(MobileXMLTags.MOBILE_TRANSACTIONS);

                        if (obj.SObjectType.Equals(ConstantsAPI.TERRITORY_FIELD_OBJECT))
                        {
                            writer.WriteAttributeString(MobileXMLTags.TYPE_ATT, "Territory Field");
                        }
                        else
                        {
                            writer.WriteAttributeString(MobileXMLTags.TYPE_ATT, obj.SObjectType);
                        }

                        string id = obj.Data["id"];
                        // Build mobile comm
                        MobileTransactions txns1 = new MobileTransactions();
                        txns1.TransactionId = id;
                        txns1.Transactions.Add(obj);
                        mobileCommunication.TransactionGroups.Add(txns1);
                        writer.WriteAttributeString(MobileXMLTags.ID_ATT, id);
                        idMap.Add(id);
                        obj.TransactionId = id;

                        // A medical inquiry whose status is submitted__v is written with saved__v.
                        // Inside the same group come its attachments that have an
                        // attachment_id__sys, and last a set-submitted transaction. For example,
                        // one submitted inquiry with two attachments gives the inquiry, two
                        // attachment inserts, then the status change.
                        if (obj.SObjectType == "medical_inquiry__v" && hasMedicalInquiries)
                        {
                            bool setSubmitted = false;
                            string medicalinquiryStatusField = "medical_inquiry_status__v";
                            if (obj.Data.TryGetValue(medicalinquiryStatusField, out string statusValue) &&
                                statusValue == "submitted__v")
                            {
                                obj.Data[medicalinquiryStatusField] = "saved__v";
                                setSubmitted = true;
                            }
                            
                            MobileXMLHelpers.WriteMobileCommObject(conn, writer, obj.SObjectType,
                                obj.Data, idMap, null);
                            
                            // Get attachments that are associated with medical inquiry and has attachment_id__sys set
                            var medicalInquiryAttachments = mobileTransactionObject.OtherObjects
                                .Where(attachment => attachment.SObjectType.Equals( "attachment__sys") &&
                                                     attachment.Data["attachment_lookup__sys"] == obj.Data["id"] && 
                                                     !string.IsNullOrEmpty(attachment.Data["attachment_id__sys"]))
                                .ToList();
                            
                            // Each of these attachments becomes its own entry in
                            // TransactionGroups, keyed by attachment_id__sys, but its XML goes
                            // inside the inquiry's element. Setting Written keeps the final pass
                            // from sending it again.
                            foreach (ObjectSync attachment in medicalInquiryAttachments)
                            {
                                //  Build mobile comm
                                attachment.Written = true;
                                id = attachment.Data["attachment_id__sys"];
                                MobileTransactions txns = new MobileTransactions{TransactionId = id};
                                txns.Transactions.Add(attachment);
                                mobileCommunication.TransactionGroups.Add(txns);
                                idMap.Add(id);
                                attachment.TransactionId = id;
                                
                                //  Build attachment transaction only
                                CommFuncAttachment.WriteInsertXmlTransaction(conn, writer, attachment.Data);
                            }
                            
                            if (setSubmitted)
                            {
                                MobileXMLHelpers.WriteSetSubmittedXmlTransaction(conn, writer, obj.SObjectType, obj.Data);
                            }
                        }
                        else
                        {
                            MobileXMLHelpers.WriteMobileCommObject(conn, writer, obj.SObjectType,
                                obj.Data, idMap, null);
                        }

                        writer.WriteEndElement();
                    }
                }

                // Question responses are written in one legacy batch, with survey_question__v
                // passed as its field argument, after every other object in the catch-all.
                MobileTransactionUtils.WriteBatchLegacy(ConstantsAPI.QUESTION_RESPONSE_OBJECT, questionResponses, writer, "survey_question__v", mobileCommunication, idMap, conn);
                
                // handle multichannel_consent transactions together so the consents are all grouped together and we don't
                // mixed in other multichannel_consent transactions non-relevent to the outbox.
                var groupedMCConsents = mobileTransactionObject.OtherObjects
                    .Where(txn => txn.SObjectType.Equals(ConstantsAPI.MCHANNEL_CONSENT_OBJECT))
                    .GroupBy(txn => txn.Data.TryGetValue("consent_capture_transaction_id__v", out string captureTxnId) ? captureTxnId : null)
                    .ToList();
                // Consents are grouped by consent_capture_transaction_id__v, and a missing key
                // groups under null. A group is written only when some object's TransactionId
                // equals the key and that object is not yet written. Because TransactionId is set
                // as objects are emitted, the parent must match a value already assigned.
                foreach (var grp in groupedMCConsents)
                {
	                ObjectSync parentMCConsentTransaction =
		                mobileTransactionObject.OtherObjects.FirstOrDefault(t => t.TransactionId == grp.Key);
	                if (parentMCConsentTransaction != null && !parentMCConsentTransaction.Written)
	                {
		                List<ObjectSync> relatedConsentTransactions = new();
		                var consentObjects = grp.ToList();
		                foreach (var mcConsent in consentObjects)
		                {
			                // A related consent is one whose TransactionId equals this consent's
			                // related_transaction_id__v. Each such consent is taken once, and only
			                // if it is not already written.
			                if (mcConsent.Data.ContainsKey("related_transaction_id__v") &&
			                    !string.IsNullOrEmpty(mcConsent.Data["related_transaction_id__v"]))
			                {
				                ObjectSync relatedTxn = mobileTransactionObject.OtherObjects.FirstOrDefault(txn =>
					                txn.SObjectType.Equals(ConstantsAPI.MCHANNEL_CONSENT_OBJECT) &&
					                txn.TransactionId == mcConsent.Data["related_transaction_id__v"]);
				                if (relatedTxn != null && !relatedTxn.Written && !relatedConsentTransactions.Contains(relatedTxn))
				                {
					                relatedConsentTransactions.Add(relatedTxn);
				                }
			                }
		                }

		                // The parent, its related consents and the group's other unwritten members
		                // are all written inside one element, with the parent's id as the group
		                // id.
		                writer.WriteStartElement(MobileXMLTags.MOBILE_TRANSACTIONS);
		                writer.WriteAttributeString(MobileXMLTags.TYPE_ATT, parentMCConsentTransaction.SObjectType);

		                string id = parentMCConsentTransaction.Data["id"];
		                MobileTransactions txns1 = new MobileTransactions();
		                txns1.TransactionId = id;
		                mobileCommunication.TransactionGroups.Add(txns1);
		                writer.WriteAttributeString(MobileXMLTags.ID_ATT, id);
		                idMap.Add(id);

		                // The ids of the parent and of all related consents go into idMap before
		                // any of them is written, so each record written below sees every other's
		                // id in the set.
		                foreach (var relatedConsent in relatedConsentTransactions)
		                {
			                idMap.Add(relatedConsent.Data["id"]);
		                }

		                parentMCConsentTransaction.Written = true;
		                parentMCConsentTransaction.TransactionId = id;
		                txns1.Transactions.Add(parentMCConsentTransaction);
		                MobileXMLHelpers.WriteMobileCommObject(conn, writer, parentMCConsentTransaction.SObjectType,
			                parentMCConsentTransaction.Data, idMap, null);

		                foreach (var relatedConsent in relatedConsentTransactions)
		                {
			                relatedConsent.Written = true;
			                relatedConsent.TransactionId = relatedConsent.Data["id"];
			                txns1.Transactions.Add(relatedConsent);
			                MobileXMLHelpers.WriteMobileCommObject(conn, writer, relatedConsent.SObjectType,
				                relatedConsent.Data, idMap, null);
		                }

		                
		                // the child consents that are in outbox order but are not in same order as parent need to be grouped together, otherwise the IDs are
		                // attached to the parent and the child sent with mobileIDs
		                foreach (var outboxConsent in consentObjects)
		                {
			                // Group members not already written as parent or related consent are
			                // added last, in the group's own order, so they share the parent's
			                // group.
			                if (!outboxConsent.Written)
			                {
				                outboxConsent.TransactionId = outboxConsent.Data["id"];
				                outboxConsent.Written = true;
				                txns1.Transactions.Add(outboxConsent);
				                MobileXMLHelpers.WriteMobileCommObject(conn, writer, outboxConsent.SObjectType,
					                outboxConsent.Data, idMap, null);
			                }
		                }

		                writer.WriteEndElement();
	                }
                }
   
                // handle consent_capture_transaction_id__v parents of child transactions
                var orphanedMCConsentChildren = mobileTransactionObject.OtherObjects
	                .Where(txn => txn.SObjectType.Equals(ConstantsAPI.MCHANNEL_CONSENT_OBJECT))
	                .GroupBy(txn => txn.Data.TryGetValue("related_transaction_id__v", out string relTxnId) ? relTxnId : null)
	                .ToList();

                // Second grouping by related_transaction_id__v. A related consent here must also
                // have the consent_capture_transaction_id__v key. A group is written only when at
                // least one related consent is found, and the first one found supplies the group's
                // type and id.
                foreach (var grp in orphanedMCConsentChildren)
                {
	                List<ObjectSync> relatedConsentTransactions = new();
	                var consentObjects = grp.ToList();
	                foreach (var mcConsent in consentObjects)
	                {
		                if (mcConsent.Data.ContainsKey("related_transaction_id__v") &&
		                    !string.IsNullOrEmpty(mcConsent.Data["related_transaction_id__v"]))
		                {
			                ObjectSync relatedTxn = mobileTransactionObject.OtherObjects.FirstOrDefault(txn =>
				                txn.SObjectType.Equals(ConstantsAPI.MCHANNEL_CONSENT_OBJECT) &&
				                txn.Data.ContainsKey("consent_capture_transaction_id__v") &&
				                txn.TransactionId == mcConsent.Data["related_transaction_id__v"]);
			                if (relatedTxn != null && !relatedTxn.Written && !relatedConsentTransactions.Contains(relatedTxn))
			                {
				                relatedConsentTransactions.Add(relatedTxn);
			                }
		                }
	                }
	                
	                MobileTransactions txns = new MobileTransactions();
	                if (relatedConsentTransactions.Count != 0)
	                {
		                writer.WriteStartElement(MobileXMLTags.MOBILE_TRANSACTIONS);
		                writer.WriteAttributeString(MobileXMLTags.TYPE_ATT, relatedConsentTransactions[0].SObjectType);

		                string id = relatedConsentTransactions[0].Data["id"];
		                txns.TransactionId = id;
		                mobileCommunication.TransactionGroups.Add(txns);
		                writer.WriteAttributeString(MobileXMLTags.ID_ATT, id);

		                foreach (var relatedConsent in relatedConsentTransactions)
		                {
			                idMap.Add(relatedConsent.Data["id"]);
		                }
		                
		                foreach (var relatedConsent in relatedConsentTransactions)
		                {
			                relatedConsent.Written = true;
			                relatedConsent.TransactionId = relatedConsent.Data["id"];
			                txns.Transactions.Add(relatedConsent);
			                MobileXMLHelpers.WriteMobileCommObject(conn, writer, relatedConsent.SObjectType,
				                relatedConsent.Data, idMap, null);
		                }

		                // the child consents that are in outbox order but are not in same order as parent need to be grouped together, otherwise the IDs are
		                // attached to the parent and the child sent with mobileIDs
		                foreach (var outboxConsent in consentObjects)
		                {
			                // The remaining unwritten members of the group follow the related
			                // consents, inside the same element.
			                if (!outboxConsent.Written)
			                {
				                outboxConsent.TransactionId = outboxConsent.Data["id"];
				                outboxConsent.Written = true;
				                txns.Transactions.Add(outboxConsent);
				                MobileXMLHelpers.WriteMobileCommObject(conn, writer, outboxConsent.SObjectType,
					                outboxConsent.Data, idMap, null);
			                }
		                }

		                writer.WriteEndElement();
	                }
                }

                // handle email opt out/in
                List<ObjectSync> sentEmails = mobileTransactionObject.OtherObjects
                    .Where(txn => txn.SObjectType.Equals("sent_email__v")).ToList();
                // All sent emails share one group, whose id is the first email's id. After each
                // email come the unwritten consents whose consent_capture_transaction_id__v equals
                // that email's mobile_id__v. Those consents are marked Written, but their
                // TransactionId is not set and their ids are not added to idMap here.
                if (sentEmails.Count > 0)
                {
                    writer.WriteStartElement(MobileXMLTags.MOBILE_TRANSACTIONS);
                    writer.WriteAttributeString(MobileXMLTags.TYPE_ATT, "sent_email__v");
                    writer.WriteAttributeString(MobileXMLTags.ID_ATT, sentEmails[0].Data["id"]);

                    MobileTransactions txns = new MobileTransactions();
                    txns.TransactionId = sentEmails[0].Data["id"];
                    mobileCommunication.TransactionGroups.Add(txns);
                    foreach (ObjectSync email in sentEmails)
                    {
                        string id = email.Data["id"];
                        email.Written = true;
                        txns.Transactions.Add(email);
                        idMap.Add(id);
                        email.TransactionId = id;
                        MobileXMLHelpers.WriteMobileCommObject(conn, writer, email.SObjectType,
                            email.Data, idMap, null);
                        
                        // write multichannel_consent if it exists
                        if (email.Data.ContainsKey("mobile_id__v"))
                        {
                            string mobileId = email.Data["mobile_id__v"];
                            foreach (ObjectSync relatedobj in mobileTransactionObject.OtherObjects.Where(obj =>
                                         obj.SObjectType == ConstantsAPI.MCHANNEL_CONSENT_OBJECT &&
                                         obj.Data.ContainsKey("consent_capture_transaction_id__v") &&
                                         obj.Data["consent_capture_transaction_id__v"] == mobileId))
                            {
                                if (!relatedobj.Written)
                                {
                                    relatedobj.Written = true;
                                    txns.Transactions.Add(relatedobj);
                                    MobileXMLHelpers.WriteMobileCommObject(conn, writer, relatedobj.SObjectType,
                                        relatedobj.Data, idMap, null);
                                }
                            }
                        }
                        
                    }

                    writer.WriteEndElement();
                }
                
                // Writes any non-attachment object still unwritten, one group each, before the
                // master-detail objects.
                foreach (ObjectSync obj in mobileTransactionObject.OtherObjects)
                {
                    if (!obj.Written && !ConstantsAPI.ATTACHMENT_LIKE_OBJECTS.Contains(obj.SObjectType))
                    {
                        obj.Written = true;
                        writer.WriteStartElement(MobileXMLTags.MOBILE_TRANSACTIONS);

                        if (obj.SObjectType.Equals(ConstantsAPI.TERRITORY_FIELD_OBJECT))
                        {
                            writer.WriteAttributeString(MobileXMLTags.TYPE_ATT, "Territory Field");
                        }
                        else
                        {
                            writer.WriteAttributeString(MobileXMLTags.TYPE_ATT, obj.SObjectType);
                        }

                        string id = obj.Data["id"];
                        // Build mobile comm
                        MobileTransactions txns1 = new MobileTransactions();
                        txns1.TransactionId = id;
                        txns1.Transactions.Add(obj);
                        mobileCommunication.TransactionGroups.Add(txns1);
                        writer.WriteAttributeString(MobileXMLTags.ID_ATT, id);
                        idMap.Add(id);
                        obj.TransactionId = id;
                        MobileXMLHelpers.WriteMobileCommObject(conn, writer, obj.SObjectType,
                            obj.Data, idMap, null);
                        writer.WriteEndElement();
                    }
                }

                //add mobile SObject types and build mobileObject
                mobileCommunication.SendObjectTypes.UnionWith(mobileTransactionObject.MasterDetailTransactions.Select(txns => txns.SObjectType).Distinct());
                // Master-detail objects write their own XML through writeTransaction, with idMap
                // passed by reference, and each is added as a group.
                foreach (MasterDetailObject mdObject in mobileTransactionObject.MasterDetailTransactions)
                {
                    mdObject.writeTransaction(conn, writer, ref idMap);
                    mobileCommunication.TransactionGroups.Add(mdObject);
                }

                //loop through all the other transactions, shouldn't have any new transactions but for update
                foreach (ObjectSync obj in mobileTransactionObject.OtherObjects)
                {
                    // Final pass: whatever is still unwritten, including attachment-like objects.
                    // Attachments use attachment_id__sys as their id and the attachment insert
                    // writer. Other types use the generic object writer.
                    if (!obj.Written)
                    {
                        obj.Written = true;
                        writer.WriteStartElement(MobileXMLTags.MOBILE_TRANSACTIONS);
                        string id = obj.Data["id"];
                        if (obj.SObjectType.Equals(ConstantsAPI.TERRITORY_FIELD_OBJECT))
                        {
                            writer.WriteAttributeString(MobileXMLTags.TYPE_ATT, "Territory Field");
                        }
                        else if (obj.SObjectType.Equals(ConstantsAPI.ATTACHMENT_OBJECT))
                        {
                            writer.WriteAttributeString(MobileXMLTags.TYPE_ATT, obj.SObjectType);
                            id = obj.Data["attachment_id__sys"];
                        }
                        else
                        {
                            writer.WriteAttributeString(MobileXMLTags.TYPE_ATT, obj.SObjectType);
                        }
                        
                        // Build mobile comm
                        MobileTransactions txns1 = new MobileTransactions();
                        txns1.TransactionId = id;
                        txns1.Transactions.Add(obj);
                        mobileCommunication.TransactionGroups.Add(txns1);
                        writer.WriteAttributeString(MobileXMLTags.ID_ATT, id);
                        idMap.Add(id);
                        obj.TransactionId = id;

                        if (obj.SObjectType.Equals(ConstantsAPI.ATTACHMENT_OBJECT))
                        {
                            CommFuncAttachment.WriteInsertXmlTransaction(conn, writer, obj.Data);
                        }
                        else
                        {
                            MobileXMLHelpers.WriteMobileCommObject(conn, writer, obj.SObjectType,
                                obj.Data, idMap, null);
                        }

                        writer.WriteEndElement();
                    }
                }

                // Update Transactions
                List<MobileTransaction> attachmentTransToUpdate =
                    CommFuncAttachment.ExtractAttachmentsFromTransactionsAndUpdate<UpdateObject>(mobileTransactionObject.UpdateTransactions.Transactions);
                // Attachment updates taken from UpdateTransactions form one group, without a
                // TransactionId set here, and the attachment update writer writes them.
                if (null != attachmentTransToUpdate && attachmentTransToUpdate.Count > 0)
                {
                    MobileTransactions attachmentGroupToUpdate = new MobileTransactions();
                    attachmentGroupToUpdate.Transactions.AddRange(attachmentTransToUpdate);
                    mobileCommunication.TransactionGroups.Add(attachmentGroupToUpdate);
                    CommFuncAttachment.WriteUpdateXmlTransactions(conn, attachmentGroupToUpdate, writer);
                }

                // After attachments have been extracted out, handle the user_detail__v updates separately
                List<MobileTransaction> userDetailTransactions = mobileTransactionObject.UpdateTransactions.Transactions
                    .OfType<UpdateObject>()
                    .Where(transObj => transObj.SObjectType.Equals(ConstantsAPI.USER_DETAIL_OBJECT))
                    .Cast<MobileTransaction>()
                    .ToList();

                // user_detail updates are removed from the general update list and handled as one
                // group, so they never share the Updates_ group below.
                foreach (MobileTransaction trans in userDetailTransactions)
                {
                    mobileTransactionObject.UpdateTransactions.Transactions.Remove(trans);
                }

                if (userDetailTransactions.Count > 0)
                {
                    // A Data map with two or more entries (for example id plus one changed field)
                    // counts as a real change. If every user_detail update has fewer entries, the
                    // removed updates are written nowhere and no group is added.
                    bool hasUpdateTransactions = userDetailTransactions.OfType<UpdateObject>().Any(txn => txn.Data.Count >= 2);
                    if (hasUpdateTransactions)
                    {
                        MobileTransactions userDetailTrxGroup = new MobileTransactions();
                        userDetailTrxGroup.Transactions.AddRange(userDetailTransactions);

                        writer.WriteStartElement(MobileXMLTags.MOBILE_TRANSACTIONS);
                        writer.WriteAttributeString(MobileXMLTags.TYPE_ATT, ConstantsAPI.USER_DETAIL_OBJECT);
                        userDetailTrxGroup.TransactionId = "Updates_UserDetail_" + mobileTransactionObject.GroupId;
                        mobileCommunication.TransactionGroups.Add(userDetailTrxGroup);
                        writer.WriteAttributeString(MobileXMLTags.ID_ATT, userDetailTrxGroup.TransactionId);

                        // process new or existing production userDetail transactions
                        foreach (MobileTransaction trans in userDetailTrxGroup.Transactions)
                        {
                            UpdateObject transObj = trans as UpdateObject;
                            if (transObj != null)
                            {
                                try
                                {
                                    // WriteUpdateObject returns the id it wrote, or null.
                                    // TransactionId is replaced only when it is not null.
                                    string id = MobileXMLHelpers.WriteUpdateObject(conn, writer, transObj, idMap);
                                    if (id != null)
                                    {
                                        transObj.TransactionId = id; // override transaction with data id
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logger.WriteException("buildMobileComm", ex);
                                }
                            }
                        }

                        writer.WriteEndElement();
                    }
                }

                // Document Transactions should not be grouped with any other Update Transactions
                // Separate out Document Transactions that are Updates, we will write this one after all others
                MobileTransactions documentUpdates = new MobileTransactions();
                Dictionary<DocumentTransactionType, MobileTransactions> documentsTransactionsDict = new Dictionary<DocumentTransactionType, MobileTransactions>();
                Dictionary<string, List<UpdateObject>> bulkUploadableUpdates = new Dictionary<string, List<UpdateObject>>();

                if (mobileTransactionObject.UpdateTransactions.Transactions.Count > 0)
                {
                    foreach (MobileTransaction trans in mobileTransactionObject.UpdateTransactions.Transactions)
                    {
                        UpdateObject transObj = trans as UpdateObject;
                        if (transObj != null)
                        {
                            if (transObj.SObjectType == "documents")
                            {
                                // Slide and Binder updates are collected into one group per kind.
                                // A BinderDeleteExpire update is written immediately, in the
                                // middle of this loop, before the slide and binder groups. Any
                                // other result of GetDocumentTransactionType leaves the update
                                // out.
                                switch (GetDocumentTransactionType(transObj))
                                {
                                    case DocumentTransactionType.Slide:
                                        if (!documentsTransactionsDict.TryGetValue(DocumentTransactionType.Slide, out MobileTransactions slideTrx))
                                        {
                                            slideTrx = new MobileTransactions();
                                            documentsTransactionsDict[DocumentTransactionType.Slide] = slideTrx;
                                        }
                                        slideTrx.Transactions.Add(trans);
                                        break;
                                    case DocumentTransactionType.Binder:
                                        if (!documentsTransactionsDict.TryGetValue(DocumentTransactionType.Binder, out MobileTransactions binderTrx))
                                        {
                                            binderTrx = new MobileTransactions();
                                            documentsTransactionsDict[DocumentTransactionType.Binder] = binderTrx;
                                        }
                                        binderTrx.Transactions.Add(trans);
                                        break;
                                    case DocumentTransactionType.BinderDeleteExpire:
                                        BuildDocumentBinderExpireTransaction(transObj, conn, mobileCommunication, writer, idMap);
                                        break;
                                }
                            }
                            else
                            {
                                if (MobileTransactionUtils.BulkUploadableObjects.Contains(transObj.SObjectType))
                                {
                                    if (!bulkUploadableUpdates.TryGetValue(transObj.SObjectType, out List<UpdateObject> updates))
                                    {
                                        updates = new List<UpdateObject>();
                                        bulkUploadableUpdates[transObj.SObjectType] = updates;
                                    }

                                    updates.Add(transObj);
                                }
                                else
                                {
                                    documentUpdates.Transactions.Add(trans);
                                }
                            }
                        }
                    }
                }

                // Write Document Transactions First
                foreach (var kvp in documentsTransactionsDict.ToList())
                {
                    // Each document kind is written as its own group before the bulk and generic
                    // updates, so document updates never share a group with other updates.
                    BuildDocumentsUpdateTransaction(conn, mobileTransactionObject, kvp.Key, kvp.Value, mobileCommunication, writer, idMap);
                }
                
                // Bulk-uploadable updates are written per type, with empty add and delete lists.
                foreach (var (tag, grp) in bulkUploadableUpdates)
                {
                    MobileTransactionUtils.WriteBulkBatch(tag, new List<ObjectSync>(), grp, new List<ObjectSync>(), writer, mobileCommunication, idMap, conn);
                }

                // Write UpdateTransaction to XML
                if (documentUpdates.Transactions.Count > 0)
                {
                    if (documentUpdates.Transactions.Any(p => p is UpdateObject))
                    {
                        // A lone update whose Data holds fewer than two entries (only its id) is
                        // dropped, together with its group. A lone event_attendee__v update, when
                        // EMSwitches.IsEventManagementBehavior() returns true, or a lone
                        // preferences__v update, names the group type and switches off oldValue
                        // attributes. With two or more updates, the group type is UPDATE_TRANS.
                        bool hasAnyChanges = true;
                        string transactionType = null;
                        if (documentUpdates.Transactions.Count == 1)
                        {
                            UpdateObject updateObject = documentUpdates.Transactions[0] as UpdateObject;
                            if (updateObject != null && updateObject.Data.Count < 2)
                            {
                                hasAnyChanges = false; // skip transaction, id only means no other fields changed
                            }

                            if ((updateObject?.SObjectType == "event_attendee__v" && EMSwitches.IsEventManagementBehavior())
                                || updateObject?.SObjectType == "preferences__v")
                            {
                                transactionType = updateObject.SObjectType;
                            }
                        }

                        if (hasAnyChanges)
                        {
                            string transType = MobileXMLTags.UPDATE_TRANS;
                            if (transactionType.IsSomething(true))
                            {
                                transType = transactionType;
                            }
                            writer.WriteStartElement(MobileXMLTags.MOBILE_TRANSACTIONS);
                            writer.WriteAttributeString(MobileXMLTags.TYPE_ATT, transType);
                            // The group id is Updates_ followed by the group id. The group is
                            // added to the result only when it is actually written.
                            documentUpdates.TransactionId = "Updates_" + mobileTransactionObject.GroupId;
                            mobileCommunication.TransactionGroups.Add(documentUpdates);
                            writer.WriteAttributeString(MobileXMLTags.ID_ATT, documentUpdates.TransactionId);

                            // process new or existing production transactions
                            foreach (MobileTransaction trans in documentUpdates.Transactions)
                            {
                                UpdateObject transObj = trans as UpdateObject;
                                if (transObj != null)
                                {
                                    // updated transactions
                                    string soType = transObj.SObjectType;
                                    // The allowed fields for each type come from the database
                                    // through conn. An update is written only when at least two of
                                    // its keys are allowed. For example, keys id, name__v and foo
                                    // with an allowed set of id and name__v give a count of 2 and
                                    // the update is written, while keys id and foo give 1 and the
                                    // update is skipped without a transaction.
                                    ISet<string> allowedFields = MobileTransactionUtils.getFieldsForUpdateObject(conn, soType);
                                    
                                    int numChanges = 0;
                                    foreach (string key in transObj.Data.Keys)
                                    {
                                        if (allowedFields.Contains(key))
                                        {
                                            numChanges++;
                                        }
                                    }

                                    if (numChanges >= 2)
                                    {
                                        try
                                        {
                                            // The id sent is the original value of the id pair,
                                            // not its new value.
                                            string id = transObj.Data["id"].OriginalValue;
                                            
                                            // For types in NO_MOBILE_ID_OBJECTS, an id longer than
                                            // 20 characters is looked up as a mobile id and
                                            // replaced by the stored record's id. If no record is
                                            // found, the long id is sent unchanged.
                                            if (ConstantsAPI.NO_MOBILE_ID_OBJECTS.Contains(transObj.SObjectType) && id.Length > 20)
                                            { 
                                                SObject recordFound = DataServiceUtils.GetObjectFromMobileId(transObj.SObjectType, id, new List<string>{"id"});
                                                if (recordFound != null)
                                                {
                                                    id = recordFound.id;
                                                }
                                            }
                                            
                                            // Applies only to the lone event attendee case. When
                                            // the update lacks meal_opt_in__v, the stored record's
                                            // value is added with an empty original value, so the
                                            // field is always sent.
                                            if (transactionType == "event_attendee__v" && !transObj.Data.ContainsKey("meal_opt_in__v"))
                                            {
                                                MEventAttendee savedEventAttendee = DataServiceUtils.GetObjectFromId("event_attendee__v", id, new List<string>{"meal_opt_in__v"}) as MEventAttendee;                                            
                                                if (savedEventAttendee != null)
                                                {
                                                    transObj.Data["meal_opt_in__v"] = new DataPair(string.Empty, savedEventAttendee.meal_opt_in__v.ToString());
                                                }
                                            }

                                            transObj.TransactionId = id;
                                            
                                            writer.WriteStartElement(MobileXMLTags.MOBILE_TRANSACTION);
                                            writer.WriteAttributeString(MobileXMLTags.ID_ATT, id);
                                            writer.WriteAttributeString("action", "U");

                                            writer.WriteStartElement(MobileXMLTags.OBJECT);
                                            writer.WriteAttributeString("name", soType);

                                            writer.WriteStartElement(MobileXMLTags.FIELD);
                                            writer.WriteAttributeString("name", "id");
                                            writer.WriteAttributeString("value", id);
                                            writer.WriteEndElement();

                                            // For Event updates, DurationInMinutes and
                                            // IsRecurrence are left out even when they are in the
                                            // allowed set.
                                            bool isEvent = transObj.SObjectType.Equals("Event");
                                            
                                            foreach (KeyValuePair<string, DataPair> kvp in transObj.Data)
                                            {
                                                // skip id and ignored fields
                                                if (kvp.Key.Equals("id") || MobileXMLHelpers.IgnoreFields.Contains(kvp.Key))
                                                {
                                                    continue;
                                                }

                                                // event_duration__v is converted to
                                                // DurationInMinutes and IsRecurrence, and therefore
                                                // needs to be skipped.
                                                if (isEvent && (kvp.Key.Equals("DurationInMinutes") || kvp.Key.Equals("IsRecurrence")))
                                                {
                                                    continue;
                                                }
                                                
                                                if (allowedFields.Contains(kvp.Key))
                                                {
                                                    writer.WriteStartElement(MobileXMLTags.FIELD);
                                                    writer.WriteAttributeString("name", kvp.Key);

                                                    // A value is wrapped as @value@ only when it is
                                                    // non-empty, longer than 20 characters, not an
                                                    // excluded mobile id field, and already in idMap.
                                                    // For example, a 36-character id emitted earlier in
                                                    // this message is sent wrapped, while a 15-character
                                                    // value or an id not in the set is sent as it is.
                                                    string value = kvp.Value.NewValue;
                                                    // Don't put @ around the top level mobile id reference
                                                    if (string.IsNullOrEmpty(value)
                                                        || value.Length <= 20
                                                        || MobileXMLHelpers.ExcludeMobileIdField(kvp.Key)
                                                        || !idMap.Contains(value))
                                                    {
                                                        writer.WriteAttributeString(MobileXMLTags.VALUE_ATT,
                                                            MobileXMLHelpers.RemoveInvalidXmlChars(value));
                                                    }
                                                    else
                                                    {
                                                        writer.WriteAttributeString(MobileXMLTags.VALUE_ATT,
                                                            MobileXMLHelpers.RemoveInvalidXmlChars("@" + value +
                                                                "@"));
                                                    }

                                                    // Only include oldValue for field updates
                                                    if (string.IsNullOrEmpty(transactionType) && !kvp.Key.Equals("mobile_id__v") && !transObj.ExcludeOldValueFields.Contains(kvp.Key))
                                                    {
                                                        // oldValue is written only in the generic update
                                                        // group, and never for mobile_id__v or for fields
                                                        // listed in ExcludeOldValueFields.
                                                        writer.WriteAttributeString(MobileXMLTags.OLD_VALUE_ATT,
                                                            kvp.Value.OriginalValue);
                                                    }

                                                    writer.WriteEndElement();
                                                }
                                            }

                                            writer.WriteEndElement();

                                            writer.WriteEndElement();
                                        }
                                        catch (Exception ex)
                                        {
                                            // A failing update is logged and left out. The
                                            // remaining updates in the group are still written.
                                            Logger.WriteException("buildMobileComm", ex);
                                        }
                                    }
                                }
                            }

                            writer.WriteEndElement();
                        }
                    }
                }

                // Closes the root element opened at the start. WriteEndDocument would also close
                // any element still open.
                writer.WriteEndElement();

                writer.WriteEndDocument();
                // Flush pushes all buffered XML into the caller's stream before the writer is
                // disposed.
                writer.Flush();
            }


            // The returned object lists every group written, in write order. The callers can match
            // each group's TransactionId against the ids in the XML.
            return mobileCommunication;
        }

        #endregion
    }
}
