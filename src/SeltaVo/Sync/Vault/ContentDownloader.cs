/*
 * Downloads attachment content from the REST gateway into the local content folder, and deletes
 * local copies. Public entry points get the folder from GetContentFolderInfo, which returns null
 * when the folder cannot be created, and they stop in that case. Each attachment then reaches the
 * path overload of DownloadAttachmentFile. It gets there either through the folder overload, which
 * derives and checks the file name, or directly from the known-image loop, which derives its own
 * name. That overload removes any existing local copy, sends a GET request with retries and
 * streams the response body to disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using MelneDor.Common.Applications.Interfaces.Core.Auth;
using SeltaVo.Auth;
using SeltaVo.Database;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Sync;
using SeltaVo.Utils;

namespace SeltaVo.Sync.Vault
{
    public class ContentDownloader : IContentDownloader
    {
        /// <summary>
        /// Resolved from the service locator on every access, because it is a static
        /// expression-bodied property rather than a stored field.
        /// </summary>
        private static IMetadataProvider _metadataProvider => CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();
        private readonly string PARENT_OBJECT_NAME_QUERY_PARAM = "parentObjectName";
        private readonly string PARENT_OBJECT_ID_QUERY_PARAM = "parentObjectId";
        private readonly string ATTACHMENT_ID_QUERY_PARAM = "attachmentId";
        /// <summary>
        /// Upper bound for the retry counter. The download loop runs while the counter is at most
        /// this value, so a request is tried up to six times (counter 0 through 5).
        /// </summary>
        private static int RETRYCOUNT = 5;
        private readonly ICommonFolderPathProvider _commonFolderPathProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<ICommonFolderPathProvider>();
        private readonly ICommFuncCallerEx _commFuncCaller = CommonServiceLocator.ServiceLocator.Current.GetInstance<ICommFuncCallerEx>();
        private readonly IContentNameProvider _contentNameProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IContentNameProvider>();

        /// <summary>
        /// Only MAttachment objects are downloaded. Any other SObject, or a content folder that
        /// cannot be created, yields false without sending a request.
        /// </summary>
        public async Task<bool> DownloadContentFile(SObject contentObject, CancellationToken token, string syncId)
        {
            var contentFolder = GetContentFolderInfo();
            if (contentFolder == null)
            {
                return false;
            }

            if (contentObject is MAttachment attachment)
            {
                return await DownloadAttachmentFile(attachment, contentFolder);
            }

            return false;
        }

        public async Task DownloadAttachmentKnownTortenexImages()
        {
            var appProfile = _metadataProvider.GetUserInfo()?.applicationProfile ?? string.Empty;
            var contentFolder = GetContentFolderInfo();
            if (contentFolder == null)
            {
                return;
            }

            var tasks = new List<Task>();
            foreach (var imageName in ContentNameProvider.TORTENEX_IMAGES)
            {
                // A null result means there is no attachment row for this profile and image name,
                // and the image is skipped.
                var attachment = RepoAttachment.GetImageAttachment(appProfile, imageName);
                if (attachment != null)
                {
                    // Known images are named from file name and format, not from the attachment id
                    // used by the folder overload. So this loop repeats the containment check
                    // itself and calls the path overload directly.
                    var contentName = _contentNameProvider.GetImageContentName(attachment.file_name__sys, attachment.format__sys);
                    var fullPath = Path.Combine(contentFolder.FullName, contentName);
                    if (!IsInsideFolder(contentFolder.FullName, fullPath))
                    {
                        Logger.Instance.Error("DownloadAttachmentKnownTortenexImages invalid file name for AttachmentId = " + attachment.attachment_id__sys);
                        continue;
                    }

                    // Downloads are started without awaiting, so all known images run concurrently
                    // with no cap, unlike the five-at-a-time limit in
                    // DownloadAttachmentFilesFromIds.
                    var task = DownloadAttachmentFile(attachment, fullPath);
                    tasks.Add(task);
                }
            }

            await Task.WhenAll(tasks);
        }

        /// <summary>
        /// Deletes every file in the content folder whose name starts with any entry of
        /// TORTENEX_IMAGES, ignoring case. Each file has its own try block, so a failed delete is
        /// logged and the remaining files are still tried.
        /// </summary>
        public void DeleteDownloadedKnownTortenexImages(bool useBTable = false)
        {
            var dirInfo = new DirectoryInfo(_commonFolderPathProvider.ContentFolder);
            var files = dirInfo.GetFiles();
            foreach (var file in files)
            {
                try
                {
                    if (ContentNameProvider.TORTENEX_IMAGES
                        .FirstOrDefault(n => file.Name.StartsWith(n, StringComparison.OrdinalIgnoreCase)) is not null)
                    {
                        file.Delete();
                    }
                }
                catch (Exception e)
                {
                    Service.Logger.WriteException($"Exception delete {file.Name}", e);
                }
            }
        }

        /// <summary>
        /// Creates the content folder if needed and returns it, or logs and returns null on any
        /// exception. CallerMemberName fills methodName with the caller's name, so the log line
        /// shows which entry point failed.
        /// </summary>
        private DirectoryInfo GetContentFolderInfo([CallerMemberName] string methodName = null)
        {
            DirectoryInfo contentFolder = null;
            try
            {
                contentFolder = DirectoryHelpers.CreateDirectory(_commonFolderPathProvider.ContentFolder);
            }
            catch (Exception exc)
            {
                Service.Logger.WriteException($"GetContentFolderInfo::{methodName} Error Creating Folder: {_commonFolderPathProvider.ContentFolder}", exc);
            }

            return contentFolder;
        }

        /// <summary>
        /// Loads the attachment rows for the given ids from the table chosen by useBTable. It
        /// downloads them with at most five running at once, and the per-file bool results are not
        /// collected.
        /// </summary>
        public async Task DownloadAttachmentFilesFromIds(List<string> attachmentIds, bool useBTable = false)
        {
            var contentFolder = GetContentFolderInfo();
            if (contentFolder == null)
            {
                return;
            }

            var attachments = RepoAttachment.GetAttachmentsFromIds(attachmentIds, useBTable);
            var parallelOptions = new ParallelOptions
            {
                MaxDegreeOfParallelism = 5
            };
            await Parallel.ForEachAsync(attachments, parallelOptions, async (attachment, cancellationToken) =>
            {
                await DownloadAttachmentFile(attachment, contentFolder);
            });
        }


        /// <summary>
        /// Removes the attachment's file content and then its database row. A false result from the
        /// database delete and any thrown exception both become (false, message), so callers test
        /// the tuple instead of catching.
        /// </summary>
        public static (bool Success, string Error) DeleteLocalAttachment(MAttachment attachment, string fullPath)
        {
            try
            {
                ParseUtils.DeleteAttachmentContent(attachment.attachment_id__sys, fullPath);
                var deleted = DatabaseFunc.DeleteAttachment(attachment.attachment_id__sys);
                if (!deleted)
                {
                    return (false, "Error deleting local attachment, attachment_id__sys = " + attachment.attachment_id__sys);
                }

                return (true, string.Empty);
            }
            catch (Exception e)
            {
                return (false, $"Error deleting local attachment, attachment_id__sys = {attachment.attachment_id__sys}. {e}");
            }
        }

        private async Task<bool> DownloadAttachmentFile(MAttachment attachment, DirectoryInfo folder)
        {
            var contentName = _contentNameProvider.GetContentName(attachment.attachment_id__sys, attachment.format__sys);
            var fullPath = Path.Combine(folder.FullName, contentName);
            if (!IsInsideFolder(folder.FullName, fullPath))
            {
                Logger.Instance.Error("DownloadAttachmentFile invalid file name for AttachmentId = " + attachment.attachment_id__sys);
                return false;
            }

            return await DownloadAttachmentFile(attachment, fullPath);
        }

        /// <summary>
        /// Checks containment by comparing fully resolved paths. GetFullPath collapses ".."
        /// segments, and Path.Combine returns a rooted second argument unchanged, so both escapes
        /// are caught here. The trailing separator is added so that C:\content2\a.txt does not pass
        /// as inside C:\content by a plain prefix match.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            var basePath = Path.GetFullPath(baseFolder);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar))
            {
                basePath += Path.DirectorySeparatorChar;
            }

            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        private async Task<bool> DownloadAttachmentFile(MAttachment attachment, string fullPath)
        {
            // An existing file causes the whole local attachment, its file and its database row,
            // to be deleted first. If that fails, no request is sent and false is returned.
            if (File.Exists(fullPath))
            {
                var (_, error) = DeleteLocalAttachment(attachment, fullPath);
                if (!string.IsNullOrWhiteSpace(error))
                {
                    Logger.Instance.Error("DownloadAttachmentFile failed with error = " + error + ". AttachmentId = " + attachment.attachment_id__sys);
                    return false;
                }
            }

            // ParseQueryString on an empty string yields a collection whose ToString URL-encodes
            // the pairs, giving parentObjectName=x&parentObjectId=y&attachmentId=z.
            var customNameValueCollection = HttpUtility.ParseQueryString(string.Empty);
            customNameValueCollection.Add(PARENT_OBJECT_NAME_QUERY_PARAM, attachment.object_name__sys);
            customNameValueCollection.Add(PARENT_OBJECT_ID_QUERY_PARAM, attachment.object_record_id__sys);
            customNameValueCollection.Add(ATTACHMENT_ID_QUERY_PARAM, attachment.attachment_id__sys);

            var requestUrl = _commFuncCaller.GetRestApiBaseUrl() + "/api/v1/gateway-webapi/attachments/vobjects" + "?" + (customNameValueCollection.ToString() ?? string.Empty);
            var rtsDownloader = CommonServiceLocator.ServiceLocator.Current.GetInstance<IAutoSyncDownloadWebApiClient>();
            // The device id is fetched once before the loop and sent with every attempt. It is
            // replaced only when the server asks for re-registration.
            var deviceID = await rtsDownloader.GetDeviceIDAsync(true, true, false);

            var success = false;
            var retryCount = 0;
            try
            {
                while (retryCount <= RETRYCOUNT && !success)
                {
                    // retryCount only grows and every failed attempt increments it, so this check
                    // runs exactly once, just before the second attempt. If authentication cannot
                    // be ensured, the download gives up with false.
                    if (retryCount == 1 && 
                        !await CommonServiceLocator
                        .ServiceLocator
                        .Current
                        .GetInstance<IAuthService>()
                        .EnsureAuthenticated(false))
                    {
                        return false;
                    }

                    var client = HttpClientInstanceAuth.Instance;
                    // A new request message is built for each attempt, because HttpClient refuses
                    // to send the same HttpRequestMessage twice.
                    using var requestMessage = _commFuncCaller.ConstructRestApiRequestFromUrl(HttpMethod.Get, requestUrl);
                    requestMessage.Headers.Add("device", "winmodern__v");
                    if (!string.IsNullOrWhiteSpace(deviceID))
                    {
                        requestMessage.Headers.Add("deviceId", deviceID);
                    }

                    requestMessage.Headers.Add("softwareVersion", _commFuncCaller.Version);
                    requestMessage.Headers.Add("Accept-Encoding", "gzip");
                    requestMessage.Headers.Add("X-SYNC-Device", "winmodern__v");
                    try
                    {
                        using var response = await client.SendAsync(requestMessage).ConfigureAwait(false);
                        if (response?.IsSuccessStatusCode ?? false)
                        {
                            try
                            {
                                // FileMode.Create truncates any partial file left by an earlier
                                // failed attempt.
                                using var writeStream = new FileStream(fullPath, FileMode.Create, FileAccess.ReadWrite);
                                // A Content-Length that differs from the recorded size, or is
                                // missing, only logs a warning. The body is still written and the
                                // download still counts as a success.
                                var fileSize = response.Content.Headers.ContentLength;
                                if (fileSize != attachment.size__sys)
                                {
                                    Logger.Instance.Warn(
                                        $"DownloadAttachmentFile unexpected file size {fileSize} vs {attachment.size__sys}, file: {fullPath}");
                                }

                                await response.Content.CopyToAsync(writeStream);
                                success = true;
                                Logger.Instance.Info("DownloadAttachmentFile Downloaded: " + fullPath);
                            }
                            catch (Exception exc)
                            {
                                Logger.WriteException("DownloadAttachmentFile Write Content", exc);
                                retryCount++;
                            }
                        }
                        else if (response?.StatusCode == HttpStatusCode.NotFound)
                        {
                            // A 404 removes the local database row for this attachment and ends
                            // without retrying.
                            DatabaseFunc.DeleteAttachment(attachment.id);
                            return false;
                        }
                        else if (response?.StatusCode == HttpStatusCode.BadRequest)
                        {
                            // A bad request that signals registration is required fetches a new
                            // device id, which later attempts send. Every bad request still uses
                            // up one retry.
                            if (await AutoSyncDownloadWebApiClient.ResponseIndicatesRegistrationRequired(response)) 
                            {
                                ActivityLog.updateActionLog("SyncError", "ContentDownloader", $"Sync server requires device ID re-registration. Requesting new device ID...");
                                deviceID = await rtsDownloader.GetDeviceIDAsync(true, true, true);
                            }

                            retryCount++;
                        }
                        else
                        {
                            retryCount++;
                        }
                    }
                    catch (Exception exc)
                    {
                        Logger.WriteException("DownloadAttachmentFile Sending Request", exc);
                        retryCount++;
                    }
                }
            }
            catch (Exception exc)
            {
                // Exceptions escaping the loop, such as one raised while building a request, are
                // logged, and false is returned because the loop only runs while success is false.
                Logger.WriteException("DownloadAttachmentFile", exc);
            }

            return success;
        }
    }
}
