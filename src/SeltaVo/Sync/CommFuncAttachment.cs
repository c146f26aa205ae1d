/*
 * Turns local attachment changes into MOBILE_TRANSACTION XML elements for the sync upload. Delete
 * and update batches are each rendered into a private buffer wrapped in one MOBILE_TRANSACTIONS
 * element, which is copied into the main writer only when at least one child transaction was
 * written. Inserts and existing-record uploads are written straight into the main writer. Before
 * writing, attachment and parent ids are turned from long mobile ids into server ids through
 * SQLite lookups. A transaction whose ids cannot be resolved is skipped rather than written.
 * ExtractAttachmentsFromTransactionsAndUpdate lets callers pull attachment items out of a mixed
 * transaction list first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Models;
using SeltaVo.Metadata.Utilities;
using SeltaVo.Repository;
using SeltaVo.Service;

namespace SeltaVo.Sync
{
    class CommFuncAttachment
    {
        /// <summary>
        /// Resolved from the service locator on every access and never cached;
        /// GetVaultIdFromMobileId uses it to check whether the parent object defines mobile_id__v.
        /// </summary>
        private static IMetadataProvider MetadataProvider { get { return CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>(); } }
        #region write Delete XML transactions
        public static void WriteDeleteXmlTransactions(SQLite.SQLiteConnection conn, MobileTransactions attachmentDeleteTransactions, XmlWriter xmlOutMain)
        {
            if (attachmentDeleteTransactions == null || xmlOutMain == null || conn == null) return;

            if (!attachmentDeleteTransactions.Transactions.Any())
                return;
            // Overwrites TransactionId on the caller's object with a fresh GUID each call, even
            // when no child transaction ends up being written.
            attachmentDeleteTransactions.TransactionId = "Delete-attachment__sys-" + Guid.NewGuid().ToString();

            var stringBuilder = new StringBuilder();
            XmlWriterSettings xml_settings = new XmlWriterSettings();
            xml_settings.Indent = true;
            // The declaration is omitted because the buffer is spliced into the main document with
            // WriteRaw, and a declaration in the middle of a document would make it invalid.
            xml_settings.OmitXmlDeclaration = true;
            // Writing into a StringBuilder first lets the whole wrapper be thrown away when no
            // child qualifies.
            using (XmlWriter xoutSubQuery = XmlWriter.Create(stringBuilder, xml_settings))
            {
                xoutSubQuery.WriteStartElement("MOBILE_TRANSACTIONS");
                xoutSubQuery.WriteAttributeString("type", "attachment__sys");
                xoutSubQuery.WriteAttributeString("id", attachmentDeleteTransactions.TransactionId);

                int transactionWritten = 0;
                foreach (var attachmentDeleteTransaction in attachmentDeleteTransactions.Transactions)
                {
                    // The `as` cast yields null for items of any other type, and WriteDeleteXml
                    // returns false for null, so such items are not counted.
                    if (WriteDeleteXml(conn, attachmentDeleteTransaction as ObjectSync, xoutSubQuery))
                        transactionWritten++;
                }
                xoutSubQuery.WriteEndElement();
                xoutSubQuery.Flush();

                // Example: three queued deletes that all fail id resolution leave
                // transactionWritten at 0, so nothing reaches xmlOutMain.
                if (transactionWritten > 0)
                    xmlOutMain.WriteRaw(stringBuilder.ToString());
            }
        }
        #endregion

        #region write Update XML transactions
        /// <summary>
        /// Works like WriteDeleteXmlTransactions, but each item is cast to UpdateObject and
        /// rendered by WriteUpdateXml.
        /// </summary>
        public static void WriteUpdateXmlTransactions(SQLite.SQLiteConnection conn, MobileTransactions attachmentUpdateTransactions, XmlWriter xmlOutMain)
        {
            if (attachmentUpdateTransactions == null || xmlOutMain == null || conn == null) return;

            if (!attachmentUpdateTransactions.Transactions.Any())
                return;
            attachmentUpdateTransactions.TransactionId = "Update-attachment__sys-" + Guid.NewGuid().ToString();

            var stringBuilder = new StringBuilder();
            XmlWriterSettings xml_settings = new XmlWriterSettings();
            xml_settings.Indent = true;
            xml_settings.OmitXmlDeclaration = true;
            using (XmlWriter xoutSubQuery = XmlWriter.Create(stringBuilder, xml_settings))
            {
                xoutSubQuery.WriteStartElement("MOBILE_TRANSACTIONS");
                xoutSubQuery.WriteAttributeString("type", "attachment__sys");
                xoutSubQuery.WriteAttributeString("id", attachmentUpdateTransactions.TransactionId);

                int transactionWritten = 0;
                foreach (var attachmentUpdateTransaction in attachmentUpdateTransactions.Transactions)
                {
                    if (WriteUpdateXml(conn, attachmentUpdateTransaction as UpdateObject, xoutSubQuery))
                        transactionWritten++;
                }

                xoutSubQuery.WriteEndElement();
                xoutSubQuery.Flush();

                if (transactionWritten > 0)
                    xmlOutMain.WriteRaw(stringBuilder.ToString());
            }

        }
        #endregion

        #region write Insert Xml Transaction
        /// <summary>
        /// Writes one attachment transaction directly into xmlOutMain, with no wrapper element.
        /// data must not be null and must contain attachment_id__sys, or the indexer on the next
        /// lines throws.
        /// </summary>
        public static void WriteInsertXmlTransaction(SQLite.SQLiteConnection conn, XmlWriter xmlOutMain, Dictionary<string, string> data)
        {
            if (xmlOutMain == null || conn == null) return;

            var isNewValue = false;
            // Only a value that bool.TryParse reads as true marks a new record. Example: "True"
            // gives action I, while "yes", "false" or a missing key all give action U.
            bool isNew = data.TryGetValue("IsNew_vod", out var isNewStr) && bool.TryParse(isNewStr, out isNewValue) && isNewValue;

            var transactionId = data["attachment_id__sys"];
            if (!isNew)
            {
                // For existing attachments the local id is replaced by the server id, which serves
                // as both the transaction id and the attachment_id__sys field.
                transactionId = AttachmentSysDataService.GetVaultAttachmentId(conn, transactionId);
            }

            xmlOutMain.WriteStartElement("MOBILE_TRANSACTION");
            xmlOutMain.WriteAttributeString("id", transactionId);
            var action = isNew ? "I" : "U";

            xmlOutMain.WriteAttributeString("action", action);    //I insert; U update; or D delete

            xmlOutMain.WriteStartElement("OBJECT");
            xmlOutMain.WriteAttributeString("name", "attachment__sys");

            var data1 = string.Empty;
            // Missing keys become empty value attributes rather than omitted FIELD elements.
            var attachmentDic = new Dictionary<string, string>
            {
                ["object_record_id__sys"] = data.TryGetValue("object_record_id__sys", out data1) ? data1 : string.Empty,
                ["object_name__sys"] = data.TryGetValue("object_name__sys", out data1) ? data1 : string.Empty,
                ["format__sys"] = data.TryGetValue("format__sys", out data1) ? data1 : string.Empty,
                ["file_name__sys"] = data.TryGetValue("file_name__sys", out data1) ? data1 : string.Empty
            };

            // New records carry the Body content. Updates carry the resolved attachment id instead
            // and send no Body.
            if (isNew) attachmentDic["Body"] = data.TryGetValue("Body", out data1) ? data1 : string.Empty;
            else attachmentDic["attachment_id__sys"] = transactionId;
        
            attachmentDic["description__sys"] = data.TryGetValue("description__sys", out data1) ? data1 : string.Empty;

            foreach (var de in attachmentDic)
            {
                xmlOutMain.WriteStartElement("FIELD");
                xmlOutMain.WriteAttributeString("name", de.Key);
                // Every value, Body included, passes through RemoveInvalidXmlChars so the writer
                // does not reject control characters.
                xmlOutMain.WriteAttributeString("value", RemoveInvalidXmlChars(de.Value));
                xmlOutMain.WriteEndElement();
            }
            xmlOutMain.WriteEndElement();
            xmlOutMain.WriteEndElement();
        }
        #endregion
        /// <summary>
        /// Matches on the exact runtime type, so subclasses of T are not taken. Matched items are
        /// removed from the caller's list in place and returned. Null or empty input returns null,
        /// and no match returns an empty list.
        /// </summary>
        public static List<MobileTransaction> ExtractAttachmentsFromTransactionsAndUpdate<T>(List<MobileTransaction> mobileTransactions)
        {
            if (mobileTransactions == null || !mobileTransactions.Any())
                return null;

            // GetPropertyValue returns an empty string for types without SObjectType, so such
            // items never match.
            var attachmentsFromTransactions = mobileTransactions.Where(x => x.GetType() == typeof(T) && GetPropertyValue(x, "SObjectType") == "attachment__sys").ToList();
            foreach (var attachment in attachmentsFromTransactions)
            {
                mobileTransactions.Remove(attachment);
            }

            return attachmentsFromTransactions;
        }

        #region Internal methods
        /// <summary>
        /// Returns true only after a complete D transaction has been written. Any id that cannot be
        /// resolved to a server id makes it return false and write nothing.
        /// </summary>
        internal static bool WriteDeleteXml(SQLite.SQLiteConnection conn, ObjectSync deleteAttachmentObject, XmlWriter xmlout)
        {
            if (deleteAttachmentObject == null || deleteAttachmentObject.SObjectType != "attachment__sys") return false;

            var vaultId = deleteAttachmentObject.Data.TryGetValue("id", out var val) ? val : string.Empty;
            // Ids of 20 or more characters are treated as mobile ids and must be found in the
            // lookup table; shorter ids are used as they are.
            if (vaultId.Length >= 20)
            {
                // trying to find mobile ids here
                var val_x = LookupAttachmentVaultId(conn, vaultId);
                if (val_x != null)
                {
                    vaultId = val_x;
                }
                else
                {
                    // may as well bail here since it won't be successfully applied on the mobile server
                    return false;
                }
            }
            var attPar = deleteAttachmentObject.Data.TryGetValue("ParentId", out val) ? val : string.Empty;
            var attName = deleteAttachmentObject.Data.TryGetValue("Name", out val) ? val : string.Empty;  //parent name
            // Parent conversion runs when the parent id is empty or longer than 20 characters.
            // attName doubles as the table to search. Note the asymmetry: a 20-character parent id
            // is kept unchanged, while a 20-character attachment id is looked up.
            if (attPar.IsNothing(true) || (attPar.Length > 20))
            {
                attPar = GetVaultIdFromMobileId(conn, attName, attPar);
            }

            // A parent id still longer than 20 characters after conversion means no server id was
            // found.
            if (attPar.IsNothing(true) || attName.IsNothing(true) || attPar.Length > 20) { return false; }

            try
            {
                xmlout.WriteStartElement("MOBILE_TRANSACTION");
                xmlout.WriteAttributeString("id", vaultId);
                xmlout.WriteAttributeString("action", "D");
                xmlout.WriteStartElement("OBJECT");
                xmlout.WriteAttributeString("name", "attachment__sys");

                xmlout.WriteStartElement("FIELD");
                xmlout.WriteAttributeString("name", "attachment_id__sys");
                xmlout.WriteAttributeString("value", vaultId);
                xmlout.WriteEndElement();    //field

                xmlout.WriteStartElement("FIELD");
                xmlout.WriteAttributeString("name", "object_name__sys");
                xmlout.WriteAttributeString("value", attName);
                xmlout.WriteEndElement(); //field

                xmlout.WriteStartElement("FIELD");
                xmlout.WriteAttributeString("name", "object_record_id__sys");
                xmlout.WriteAttributeString("value", attPar);
                xmlout.WriteEndElement();    //field

                xmlout.WriteEndElement();    //object
                xmlout.WriteEndElement();    //transaction
                return true;
            }
            catch (Exception ex)
            {
                Logger.WriteException("buildMobileComm", ex);
            }

            return false;
        }
        
        // This method returns Vault ID for an attachment using mobile id from the attachment_vault_id_lookup table
        private static string LookupAttachmentVaultId(SQLite.SQLiteConnection conn, string mobileId)
        {
            // Why does this method exist?  There is a case where an attachment could
            // be added created/changed/deleted all in the scope of one sync cycle
            // This could happen with ePOD 
            string id = null;
            try
            {
                // A single parameterised query. Any exception is logged and null is returned,
                // which makes WriteDeleteXml skip the delete.
                var lookup_cmd = conn.CreateCommand();
                lookup_cmd.CommandText = "SELECT id FROM attachment_vault_id_lookup WHERE mobile_id__v = ?";
                lookup_cmd.Bind(mobileId);
                id = lookup_cmd.ExecuteScalar<string>();
            }
            catch (Exception ex)
            {
                Logger.WriteException("LookupVaultId", ex);
            }
            return id;
        }
       
        /// <summary>
        /// Builds a U transaction and returns false when it cannot resolve a parent name and id
        /// within 20 characters.
        /// </summary>
        private static bool WriteUpdateXml(SQLite.SQLiteConnection conn, UpdateObject updatedObject, XmlWriter xmlout)
        {
            if (updatedObject == null || updatedObject.SObjectType != "attachment__sys") { return false; }

            // Identity fields are read from OriginalValue, so the record is located by its values
            // from before the edit.
            var attVaultId = updatedObject.Data.TryGetValue("id", out var val) ? val.OriginalValue : string.Empty;
            var attPar = updatedObject.Data.TryGetValue("object_record_id__sys", out val) ? val.OriginalValue : string.Empty;  //parent name
            var attName = updatedObject.Data.TryGetValue("object_name__sys", out val) ? val.OriginalValue : string.Empty;  //parent name

            // Converted before the parent fallback because GetAttachmentAssociatedParentInfo is
            // keyed by this converted id.
            attVaultId = AttachmentSysDataService.GetVaultAttachmentId(conn, attVaultId);
            if (attPar.IsNothing(true) || attName.IsNothing(true) || attPar.Length > 20)
            {
                (attName, attPar) = AttachmentSysDataService.GetAttachmentAssociatedParentInfo(conn, attVaultId);
            }

            if (attPar.IsNothing(true) || attName.IsNothing(true) || attPar.Length > 20) { return false; }

            try
            {
                xmlout.WriteStartElement("MOBILE_TRANSACTION");
                xmlout.WriteAttributeString("id", attVaultId);
                xmlout.WriteAttributeString("action", "U");
                xmlout.WriteStartElement("OBJECT");
                xmlout.WriteAttributeString("name", "attachment__sys");

                xmlout.WriteStartElement("FIELD");
                xmlout.WriteAttributeString("name", "attachment_id__sys");
                xmlout.WriteAttributeString("value", attVaultId);
                xmlout.WriteEndElement();        //field

                xmlout.WriteStartElement("FIELD");
                xmlout.WriteAttributeString("name", "object_name__sys");
                xmlout.WriteAttributeString("value", attName);
                xmlout.WriteEndElement();    //field

                xmlout.WriteStartElement("FIELD");
                xmlout.WriteAttributeString("name", "object_record_id__sys");
                xmlout.WriteAttributeString("value", attPar);
                xmlout.WriteEndElement();    //field

                // write rest of the fields
                var fieldsToCommunicate = MobileTransactionUtils.getFieldsForUpdateObject(conn, "attachment__sys");
                // Identity fields written above, plus mobile_id__v and format__sys, are skipped.
                // Any other field is sent only if the attachment__sys field list returned above
                // contains it.
                foreach (var field in updatedObject.Data)
                {
                    switch (field.Key)
                    {
                        case "id":
                        case "object_record_id__sys":
                        case "object_name__sys":
                        case "attachment_id__sys":
                        case "mobile_id__v":
                        case "format__sys":
                            continue;
                    }
                    if (fieldsToCommunicate.Contains(field.Key))
                    {
                        xmlout.WriteStartElement("FIELD");
                        xmlout.WriteAttributeString("name", field.Key);

                        var newOrBlank = field.Value.NewValue;
                        // Both the new and the original value are sent, so the receiver gets the
                        // change along with its prior state.
                        xmlout.WriteAttributeString("value", RemoveInvalidXmlChars(newOrBlank));
                        // The old value is filtered the same way as the new value.
                        xmlout.WriteAttributeString("oldValue", RemoveInvalidXmlChars(field.Value.OriginalValue));
                        xmlout.WriteEndElement();
                    }
                }

                xmlout.WriteEndElement();    //object
                xmlout.WriteEndElement();    //transaction
                return true;
            }
            catch (Exception ex)
            {
                Logger.WriteException("buildMobileComm", ex);
            }
            return false;
        }
        private static string RemoveInvalidXmlChars(string text)
        {
            try
            {
                if (text.IsNothing(true)) { return text; }
                var result = new StringBuilder(text.Length);
                for (int i = 0; i < text.Length; i++)
                {
                    if (XmlConvert.IsXmlChar(text[i])) { result.Append(text[i]); }
                    else if (i + 1 < text.Length && XmlConvert.IsXmlSurrogatePair(text[i + 1], text[i]))
                    {
                        result.Append(text[i]).Append(text[i + 1]);
                        i++;
                    }
                }
                return result.ToString();
            }
            catch (Exception)
            {
                return text;
            }
        }
        /// <summary>
        /// Returns parentId unchanged when either argument is blank, when the id is 20 characters
        /// or fewer, when the parent object has no mobile_id__v field, or when the query throws.
        /// </summary>
        private static string GetVaultIdFromMobileId(SQLite.SQLiteConnection conn, string parentObjectName, string parentId)
        {
            if (parentObjectName.IsNothing(true) || parentId.IsNothing(true) || parentId.Length <= 20)
            {
                return parentId;
            }

            if (MetadataProvider.GetFieldDefn(parentObjectName, "mobile_id__v", true) == null)
            {
                // no mobile id for the object in the schema.xml
                return parentId;
            }

            // Convert Mobile id to Vault id
            var cmd = conn.CreateCommand();
            // parentObjectName is placed into the SQL as a table name, so it must name a local
            // table; only the id is bound as a parameter.
            cmd.CommandText = $"SELECT id FROM {parentObjectName} WHERE mobile_id__v = ?";
            cmd.Bind(parentId);

            try
            {
                var vaultId = cmd.ExecuteScalar<string>();
                // Any query result other than parentId itself is returned, including an empty one,
                // which the caller then rejects.
                if (vaultId != parentId)
                {
                    return vaultId;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteException("GetVaultIdFromMobileId", ex);
            }
            return parentId;
        }

        // Why using reflection:Because MobileTransaction does not have the 'SObjectType' property
        private static string GetPropertyValue(object obj, string propertyName)
        {
            // Looks up a public instance property by name. A missing property, a null value or a
            // non-string value yields an empty string.
            var property = obj.GetType().GetProperty(propertyName);

            return property?.GetValue(obj) as string ?? string.Empty;
        }
        #endregion
    }
}
