using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using SeltaVo.Auth;
using UploadedTransaction = SeltaVo.Sync.MobileTransactionUploadResponse.MobileTransactionData.MobileTransaction;
using UploadedObject = SeltaVo.Sync.MobileTransactionUploadResponse.MobileTransactionData.MobileTransaction.MobileTransactionObject;

namespace SeltaVo.Sync
{
    /// <summary>
    /// The uploader over the transactions web API: it posts the mobile communication XML as an
    /// upload job, polls the job until the server has processed it, and then marks every sent
    /// transaction with the server's answer for it (success, the server id, the errors).
    /// </summary>
    public class MobileTransactionUploader : MobileTransactionUploaderBaseAPI
    {
        private readonly IMobileTransactionUploadWebApiClientAPI _webApiClient;

        /// <summary>
        /// Pause between two job status requests while the job is INCOMPLETE.
        /// </summary>
        protected virtual TimeSpan JobPollInterval => TimeSpan.FromSeconds(2);

        public MobileTransactionUploader(ICommFuncCallerEx commFuncCaller, IAuthLogger logger,
            SeltaVo.Settings.ITortenexMessageManager messageManager, SeltaVo.Service.IActivityLogWrapper activityLogWrapper,
            IMobileTransactionUploadWebApiClientAPI webApiClient)
            : base(commFuncCaller, logger, messageManager, activityLogWrapper)
        {
            _webApiClient = webApiClient ?? throw new ArgumentNullException(nameof(webApiClient));
        }

        /// <summary>
        /// A failed HTTP exchange comes back with its status (401, 404, 600, ...) and an error count of
        /// 0, so the base class can handle the status; a job the server reports as failed, or a reply
        /// without job data, comes back with -1. Otherwise the result counts the objects the server
        /// did not store.
        /// </summary>
        public override async Task<UploadAndParseResult> UploadAndParse(Stream mobileTransactionStream, MobileCommunication comm, SyncType syncType, string syncId)
        {
            var response = await RunUploadJob(mobileTransactionStream, comm, syncType, syncId).ConfigureAwait(false);
            if (response == null || !IsSuccess(response))
            {
                return UploadAndParseResult.CreateResult(false, 0, response?.HTMLError ?? 0);
            }
            if (response.Data == null || response.Data.JobStatus != MobileTransactionJobStatus.COMPLETE)
            {
                return UploadAndParseResult.CreateResult(false, -1);
            }

            int errorCount = ApplyResponse(comm, response.Data.Transactions);
            WriteCallIdIntoActivityLog(comm.TransactionGroups, syncId);
            return UploadAndParseResult.CreateResult(true, errorCount);
        }

        protected override async Task<UploadAndParseShadowAccountResult> UploadAndParseShadowAccount(Stream mobileTransactionStream, MobileCommunication comm, string syncId)
        {
            var response = await RunUploadJob(mobileTransactionStream, comm, SyncType.Sync, syncId).ConfigureAwait(false);
            if (response == null || !IsSuccess(response) || response.Data == null
                || response.Data.JobStatus != MobileTransactionJobStatus.COMPLETE)
            {
                return UploadAndParseShadowAccountResult.CreateFailedResult();
            }

            var transactions = response.Data.Transactions ?? new List<UploadedTransaction>();
            int errorCount = ApplyResponse(comm, transactions);
            if (errorCount > 0)
            {
                return UploadAndParseShadowAccountResult.CreateFailedResult(errorCount);
            }
            // The shadow account send holds one group: its answer carries the new account ids.
            var groupId = comm.TransactionGroups.FirstOrDefault()?.TransactionId;
            var transaction = transactions.FirstOrDefault(t => t.Id == groupId) ?? transactions.FirstOrDefault();
            return transaction == null
                ? UploadAndParseShadowAccountResult.CreateFailedResult()
                : UploadAndParseShadowAccountResult.CreateResult(transaction);
        }

        /// <summary>
        /// Posts the stream and polls the job while it is INCOMPLETE. Returns the last reply: a
        /// failed one as it came, else the one that ended the job.
        /// </summary>
        private async Task<MobileTransactionUploadResponse> RunUploadJob(Stream stream, MobileCommunication comm, SyncType syncType, string syncId)
        {
            stream.Seek(0, SeekOrigin.Begin);
            var response = await _webApiClient.UploadStream(stream, syncType, syncId).ConfigureAwait(false);
            if (response == null || !IsSuccess(response) || response.Data == null)
            {
                return response;
            }

            comm.JobId = response.Data.JobId;
            comm.UploadTimeStamp = response.Data.TimeStamp;
            if (response.ServerTime.HasValue)
            {
                comm.ServerTimeStamp = response.ServerTime;
            }

            while (response.Data?.JobStatus == MobileTransactionJobStatus.INCOMPLETE)
            {
                await Task.Delay(JobPollInterval).ConfigureAwait(false);
                response = await _webApiClient.GetJobStatus(comm.JobId, syncType, syncId).ConfigureAwait(false);
                if (response == null || !IsSuccess(response))
                {
                    return response;
                }
            }
            return response;
        }

        private static bool IsSuccess(MobileTransactionUploadResponse response)
        {
            return string.Equals(response.Status, MobileTransactionUploadStatus.SUCCESS, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Marks the sent transactions with the server's answer: a transaction answered by one of
        /// the group's objects (by its id, its saved mobile id, or an older id of a call) takes that
        /// object's result; the other transactions of an answered group take the group's result.
        /// Each error is kept as [object name, id, message], the layout the error writers read.
        /// Returns the number of objects the server did not store.
        /// </summary>
        private static int ApplyResponse(MobileCommunication comm, List<UploadedTransaction> transactions)
        {
            int errorCount = 0;
            foreach (var answered in transactions ?? new List<UploadedTransaction>())
            {
                var group = comm.TransactionGroups.FirstOrDefault(g => g.TransactionId == answered.Id);
                if (group == null)
                {
                    continue;
                }
                group.IsParsed = true;

                var objects = answered.Objects ?? new List<UploadedObject>();
                bool groupSuccess = objects.All(o => o.Success);
                var matched = new HashSet<Tortenex.CrmDesktop.Common.Models.MobileTransaction>();
                foreach (var obj in objects)
                {
                    if (!obj.Success)
                    {
                        errorCount++;
                    }
                    var transaction = FindTransaction(group, obj);
                    if (transaction == null)
                    {
                        continue;
                    }
                    matched.Add(transaction);
                    transaction.ResponseReceived = true;
                    transaction.Success = obj.Success;
                    if (obj.Success && !string.IsNullOrEmpty(obj.Id))
                    {
                        transaction.VaultId = obj.Id;
                    }
                    foreach (var error in obj.Errors ?? new List<UploadedObject.MobileTransactionError>())
                    {
                        transaction.Errors ??= new List<List<string>>();
                        transaction.Errors.Add(new List<string> { obj.Name, obj.SavedId ?? obj.Id, error.Message });
                        transaction.ErrorCode ??= error.StatusCode;
                    }
                }

                foreach (var transaction in group.Transactions.Where(t => !matched.Contains(t)))
                {
                    transaction.ResponseReceived = true;
                    transaction.Success = groupSuccess;
                }
            }
            return errorCount;
        }

        private static Tortenex.CrmDesktop.Common.Models.MobileTransaction FindTransaction(MobileTransactions group, UploadedObject obj)
        {
            foreach (var transaction in group.Transactions)
            {
                if (transaction.TransactionId != null
                    && (transaction.TransactionId == obj.Id || transaction.TransactionId == obj.SavedId))
                {
                    return transaction;
                }
            }
            foreach (var transaction in group.Transactions)
            {
                if (transaction is CallReport report
                    && ((obj.Id != null && report.doesCallReportContainId(obj.Id)) || (obj.SavedId != null && report.doesCallReportContainId(obj.SavedId))))
                {
                    return transaction;
                }
            }
            return null;
        }
    }
}
