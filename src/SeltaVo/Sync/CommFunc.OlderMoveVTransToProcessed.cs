// Second copy of CommFunc.moveVTransToProcessed, moved aside from CommFunc.7.cs: CommFunc.9.cs holds the built
// copy (same name and signature). This older copy calls members that exist nowhere (CallReport.Update,
// MobileTransactions.RunDelete/RunUpdate, ImageFile, MovePDFFilesFromAttachmentToDownload), so it stays listed.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SeltaVo.Service;

namespace SeltaVo.Sync
{
    public static partial class CommFunc
    {
        /// <summary>
        /// The database work runs only when all four inputs are non-null. Any exception stops the
        /// remaining steps and is logged rather than thrown. The whitelist fetch at the end runs in
        /// every case, but its result is discarded here.
        /// </summary>
        private static async Task moveVTransToProcessed(List<CallReport> reports, List<ObjectSync> otherObjects, MobileTransactions deleteTransactions, MobileTransactions updateTransactions)
        {
                if (reports != null && otherObjects != null && deleteTransactions != null && updateTransactions != null)
                {
                    try
                    {
                        foreach (CallReport rep in reports)
                            rep.Update();
                    
                        foreach (ObjectSync oth in otherObjects)
                            oth.Update();

                        // Delete data before inserting it as some objects like
                        // CallReports can have their detail ids changed due to trigger logic
                        deleteTransactions.RunDelete();
                    
                        // Save updated values as the Vault may have made changes
                        // to the transaction such as a new callreport id.
                        updateTransactions.RunUpdate();
                    
                        // The image call is started without being awaited.
                        _ = ImageFile._syncImageCallResult_ReadyForDownload(false);
                        MovePDFFilesFromAttachmentToDownload();

                        //Recreate Multiproduct KM Folder after sync
                        await DeleteMultiProductKMFolder();
                    }
                    catch (Exception ex)
                    {
                        ActivityLog.updateActionLog(ActivityLogConstants.MOVE_V_TRANS_TO_PROCESSED, null, ex.Message, ActivityLog.logid.noId);
                    }
                }

                await GetWhitelistUserCountryData();
        }
    }
}
