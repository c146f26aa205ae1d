/*
 * Uploads one locally stored record to the server as a mobile transaction and, after a confirmed
 * upload, updates local state and archives transaction files. UploadObjectTransaction finds the
 * record by object type on the shared SQLite connection and wraps it in a MobileTransactionContext
 * whose other lists are empty. It then serializes the context with BuildMobileComm into a memory
 * stream, sends it through the lazily resolved _mobileTransactionUploader and checks every
 * response. moveVTransToProcessed moves XML transaction files named after successfully sent
 * records into the processed folder. deleteMpFolder removes the "MP" media subfolder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Models;
using SeltaVo.Service;
using SeltaVo.Utils;

#nullable enable

namespace SeltaVo.Sync;

public static partial class CommFunc
{
    private enum DocumentTransactionType
    {
        None,
        Binder,
        BinderDeleteExpire,
        Slide
    }

    private delegate void VoidDelegate();

    /// <summary>
    /// Permanently deletes the "MP" folder under the media folder through the Windows.Storage API,
    /// so nothing goes to the recycle bin. Any exception is written to the activity log and not
    /// rethrown, so callers cannot tell whether the delete happened.
    /// </summary>
    private static async Task deleteMpFolder()
    {
        try
        {
            string mpFolder;
            mpFolder = Path.Combine(CommFunc.CommonFolderPathProvider.MediaFolder, "MP");
            // GetFolderFromPathAsync throws for a missing path, so a folder that is already gone
            // is skipped here rather than logged as an error.
            if (Directory.Exists(mpFolder))
            {
                await (await Windows.Storage.StorageFolder.GetFolderFromPathAsync(mpFolder)).DeleteAsync(Windows.Storage.StorageDeleteOption.PermanentDelete);
            }
        }
        catch (Exception e)
        {
            ActivityLog.updateActionLog("InternalError", "CommFunc", "Error deleting MP folder on enable_binders_docs__v toggle - " + e.Message, ActivityLog.logid.noId);
        }
    }
    
    /// <summary>
    /// Success is true only when the record was found, serialized, uploaded, answered for every
    /// transaction and applied locally. The second value is "sent_from_platform__v" when an upload
    /// error mentions that field, and otherwise null. Any exception is logged and reported as
    /// (false, null).
    /// </summary>
    public static async Task<(bool Success, string? TimestampErrorTransactionErrorMessage)> UploadObjectTransaction(string id, string objectType)
    {
        try
        {
            var conn = DbConnectionProvider.SqliteConn;
            // The uploader is resolved from the service locator on first use and then kept in the
            // static field for later calls.
            if (_mobileTransactionUploader == null)
                _mobileTransactionUploader = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMobileTransactionUploaderAPI>();
            // A fresh GUID gives each call its own upload id, for example "SYNCID" followed by a
            // new GUID string.
            string uploadId = "SYNCID" + Guid.NewGuid().ToString();
            
            MobileTransactionContext context;

            switch (objectType)
            {
                case "call2__v":
                    // Single quotes are doubled so the id can sit inside an SQL string literal:
                    // O'Neil becomes 'O''Neil'. A null id leaves the literal empty, as "id = ''".
                    var reportIds = MobileTransactionUtils.getNewChangedCallReportIds(conn, "id = '" + id?.Replace("'", "''") + "'");
                    // No matching row means there is nothing to send, so the call fails without an
                    // error message.
                    if (reportIds.Count == 0) return (false, null);
                    var reports = MobileTransactionUtils.getNewChangedCallReports(conn, reportIds);
                    if (reports.Count == 0) return (false, null);
                    context = new MobileTransactionContext(reports, new List<ObjectSync>(), new List<ObjectSync>(), new List<UpdateObject>(), new List<MasterDetailObject>(), new List<OrderObject>());
                    break;

                case "sample_inventory__v":
                case "inventory_monitoring__v":
                case "data_change_request__v":
                case "medical_inquiry_fulfillment__v":
                case "content_acknowledgement__v":
                    (string lineType, string parentField) = objectType switch
                    {
                        "sample_inventory__v" => ("sample_inventory_item__v", "inventory_name__v"),
                        "inventory_monitoring__v" => ("inventory_monitoring_line__v", "inventory_monitoring__v"),
                        "data_change_request__v" => ("data_change_request_line__v", "data_change_request__v"),
                        "medical_inquiry_fulfillment__v" => ("medical_inquiry_fulfillment_response__v", "medical_inquiry_fulfillment__v"),
                        "content_acknowledgement__v" => ("content_acknowledgement_item__v", "content_acknowledgement__v"),
                        _ => throw new InvalidOperationException("Unexpected object type: " + objectType)
                    };

                    // The master-detail types are paired with their line object and parent-link
                    // field. For example, sample_inventory__v reads its lines from
                    // sample_inventory_item__v through inventory_name__v. Only the first matching
                    // id is loaded below.
                    var detailObjIds = MasterDetailObject.getMasterDetailObjectsId(conn, objectType, lineType, parentField, null, "id = '" + id?.Replace("'", "''") + "'");
                    if (detailObjIds.Count == 0) return (false, null);
                    var detailObjs = MasterDetailObject.getMasterDetailObjects(conn, detailObjIds[0]);
                    if (detailObjs.Count == 0) return (false, null);
                    context = new MobileTransactionContext(new List<CallReport>(), new List<ObjectSync>(), new List<ObjectSync>(), new List<UpdateObject>(), detailObjs, new List<OrderObject>());
                    break;

                case "order__v":
                    // Orders are not filtered in SQL. All order transaction ids are read and the
                    // entry with exactly this id is picked.
                    var orderTransactionIds = OrderObject.getOrderTransactionIds(conn);
                    OrderObjectInfo orderTransactionInfo = orderTransactionIds.FirstOrDefault(objInfo => objInfo.Id == id);
                    if (orderTransactionInfo == null) return (false, null);
                    OrderObject orderObject = OrderObject.getOrderObjectRTS(id, orderTransactionInfo.IsNew, new HashSet<string>(), orderTransactionInfo);
                    context = new MobileTransactionContext(new List<CallReport>(), new List<ObjectSync>(), new List<ObjectSync>(), new List<UpdateObject>(), new List<MasterDetailObject>(), new List<OrderObject> { orderObject });
                    break;

                case "expense_header__v":
                    // All expense transactions are read and matched on HeaderId. The constructor
                    // has no expense slot, so the match is set through ExpenseTransactions
                    // afterward.
                    var expTransactions = ExpenseObject.GetExpenseTransactions(conn, new List<ObjectSync>());
                    ExpenseObject expObject = expTransactions.FirstOrDefault(e => e.HeaderId == id);
                    if (expObject == null) return (false, null);
                    context = new MobileTransactionContext(new List<CallReport>(), new List<ObjectSync>(), new List<ObjectSync>(), new List<UpdateObject>(), new List<MasterDetailObject>(), new List<OrderObject>());
                    context.ExpenseTransactions = new List<ExpenseObject> { expObject };
                    break;

                default:
                    // Every other object type is treated as a plain object looked up by type and
                    // id.
                    ObjectSync obj = ObjectSync.getObject(conn, objectType, id);
                    if (obj == null) return (false, null);
                    context = new MobileTransactionContext(new List<CallReport>(), new List<ObjectSync> { obj }, new List<ObjectSync>(), new List<UpdateObject>(), new List<MasterDetailObject>(), new List<OrderObject>());
                    break;
            }

            context.ClearProcessFlags(conn);
            using (var memStream = new MemoryStream())
            {
                // BuildMobileComm writes the payload into memStream, and the returned transaction
                // groups are what gets uploaded.
                MobileCommunication mobileComm = BuildMobileComm(conn, memStream, context, false);

                // An empty group list means the context produced nothing to upload.
                if (mobileComm.TransactionGroups.Count == 0) return (false, null);

                var res = await _mobileTransactionUploader.UploadAndParse(memStream, mobileComm, SyncType.Automatic, uploadId).ConfigureAwait(false);

                if (!res.IsSuccess || res.ErrorCount != 0)
                {
                    // For each failed transaction, the third element of every error entry is taken
                    // as the message text. Entries without one, or with an empty one, are dropped.
                    var errors = mobileComm.TransactionGroups
                                    .SelectMany(g => g.Transactions)
                        .Where(t => !t.Success)
                        .SelectMany(t => t.Errors)
                        .Select(e => e.ElementAtOrDefault(2))
                        .Where(e => !string.IsNullOrEmpty(e))
                        .ToList();

                    foreach (var error in errors)
                    {
                        Logger.Error("UploadObjectTransaction", objectType + " error: " + error.Trim());
                    }

                    // An error naming sent_from_platform__v is passed back to the caller so it can
                    // handle that case separately from other failures.
                    string? timestampError = errors.Any(e => e.Contains("sent_from_platform__v")) ? "sent_from_platform__v" : null;

                    return (false, timestampError);
                }

                // A successful upload still counts as a failure unless every transaction received
                // a response. In that case local objects are left unchanged.
                if (!mobileComm.TransactionGroups.All(x => x.Transactions.All(a => a.ResponseReceived))) return (false, null);

                // The server-side upload timestamp is copied onto the context before local objects
                // are updated.
                context.UploadTimeStamp = mobileComm.UploadTimeStamp;

                // If the local update fails, the method returns early and transaction files are
                // not moved.
                if (!UpdateMobileTransactionObjects(context, SyncType.Automatic)) return (false, null);

                await MoveVTransToProcessed(context).ConfigureAwait(false);

                return (true, null);
            }
        }
        catch (Exception exc)
        {
            Logger.WriteException("UploadObjectTransaction", exc);
            return (false, null);
        }
    }

    /// <summary>
    /// Moves each *.xml file in the VTrans user folder whose name contains the id of a successfully
    /// sent record into the processed folder, overwriting any existing file. Ids come from call
    /// reports, medical inquiries in otherObjects and updates, and deleted medical inquiries or
    /// call reports. Matching is a plain substring test on the file name.
    /// </summary>
    private static async Task moveVTransToProcessed(List<CallReport> reports, List<ObjectSync> otherObjects, MobileTransactions updateTransactions, MobileTransactions deleteTransactions)
    {
        try
        {
            var vtransClearDir = DirectoryHelpers.CreateDirectory(CommFunc.CommonFolderPathProvider.ProcessedFolder);

            // Without a processed folder there is nowhere to move files, so nothing is done.
            if (vtransClearDir == null) return;

            try
            {
                var dir = new DirectoryInfo(CommFunc.CommonFolderPathProvider.VTransUserFolder);

                // The file list is read once. A file already moved for an earlier id stays in this
                // array, and its second move fails inside the per-file catch.
                var checkFilenames = dir.GetFiles("*.xml");

                foreach (var mo in reports)
                {
                    if (mo.Success)
                    {
                        string id = mo.Data["id"];
                        foreach (var f in checkFilenames)
                        {
                            if (f.Name.Contains(id))
                            {
                                try
                                {
                                    // Per-file failures are ignored so that one locked or missing
                                    // file does not stop the remaining moves.
                                    f.MoveTo(Path.Combine(vtransClearDir.FullName, f.Name), true);
                                }
                                catch (Exception) { }
                            }
                        }
                    }
                }

                foreach (var mo in otherObjects)
                {
                    // From the non-call objects, only successful medical inquiries have files
                    // moved.
                    if (mo.SObjectType.Equals("medical_inquiry__v") && mo.Success)
                    {
                        string id = mo.Data["id"];
                        foreach (var f in checkFilenames)
                        {
                            if (f.Name.Contains(id))
                            {
                                try
                                {
                                    f.MoveTo(Path.Combine(vtransClearDir.FullName, f.Name), true);
                                }
                                catch (Exception) { }
                            }
                        }
                    }
                }

                foreach (MobileTransaction mobileTransaction in updateTransactions.Transactions)
                {
                    if (mobileTransaction is UpdateObject mo && mo.SObjectType.Equals("medical_inquiry__v") && mo.Success)
                    {
                        // Update transactions hold field values rather than plain strings, so the
                        // id is taken from the field's OriginalValue.
                        string id = mo.Data["id"].OriginalValue;
                        foreach (var f in checkFilenames)
                        {
                            if (f.Name.Contains(id))
                            {
                                try
                                {
                                    f.MoveTo(Path.Combine(vtransClearDir.FullName, f.Name), true);
                                }
                                catch (Exception) { }
                            }
                        }
                    }
                }
                foreach (MobileTransaction mobileTransaction in deleteTransactions.Transactions)
                {
                    // Among deletes, both medical inquiries and call reports have their files
                    // moved.
                    if (mobileTransaction is ObjectSync mo && (mo.SObjectType.Equals("medical_inquiry__v") || mo.SObjectType.Equals("call2__v")) && mo.Success)
                    {
                        string id = mo.Data["id"];
                        foreach (var f in checkFilenames)
                        {
                            if (f.Name.Contains(id))
                            {
                                try
                                {
                                    f.MoveTo(Path.Combine(vtransClearDir.FullName, f.Name), true);
                                }
                                catch (Exception) { }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Errors while listing or matching files are logged here. The outer catch covers
                // failures while creating the processed folder.
                Logger.WriteException("moveVTransToProcessed", exc);
            }
        }
        catch (Exception exc)
        {
            Logger.WriteException("moveVTransToProcessed", exc);
        }
    }
}
