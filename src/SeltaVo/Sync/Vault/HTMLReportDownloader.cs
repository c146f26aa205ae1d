/*
 * Downloads report attachments into per-record subfolders of the HTML reports folder, using an
 * empty marker file to record which version of each attachment is already on disk.
 * DownloadHTMLReportsFromIds creates the reports folder, loads the attachment rows and runs
 * DownloadHTMLReportFile for up to five attachments at once. That method checks the record folder
 * and file names against their base folders and skips the request when the marker exists.
 * Otherwise it fetches the content with the same retry, authentication and device-id handling as
 * the plain attachment download. Zip content is extracted into the record folder, and anything
 * else is written under its own file name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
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
    public class HTMLReportDownloader : IHTMLReportDownloader
    {
        private string PARENT_OBJECT_NAME_QUERY_PARAM = "parentObjectName";
        private string PARENT_OBJECT_ID_QUERY_PARAM = "parentObjectId";
        private string ATTACHMENT_ID_QUERY_PARAM = "attachmentId";
        /// <summary>
        /// The loop runs while the counter is at most this value, which allows up to six attempts.
        /// </summary>
        private static int RETRYCOUNT = 5;
        private readonly ICommonFolderPathProvider _commonFolderPathProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<ICommonFolderPathProvider>();
        private readonly ICommFuncCallerEx _commFuncCaller = CommonServiceLocator.ServiceLocator.Current.GetInstance<ICommFuncCallerEx>();
        private readonly IContentNameProvider _contentNameProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IContentNameProvider>();

        /// <summary>
        /// A folder creation failure is logged and ends the call before any row is loaded.
        /// Downloads run at most five at a time, and their bool results are discarded.
        /// </summary>
        public async Task DownloadHTMLReportsFromIds(List<string> attachmentIds, bool useBTable = false)
        {
            DirectoryInfo HTMLFolder = null;
            try
            {
                 HTMLFolder = DirectoryHelpers.CreateDirectory(_commonFolderPathProvider.HtmlReportsFolder);
            }
            catch (Exception exc)
            {
                Logger.WriteException("DownloadHTMLReportsFromIds Error Creating Folder", exc);
                return;
            }

            var attachments = RepoAttachment.GetAttachmentsFromIds(attachmentIds, useBTable);
            var parallelOptions = new ParallelOptions
            {
                MaxDegreeOfParallelism = 5
            };
            await Parallel.ForEachAsync(attachments, parallelOptions, async (attachment, cancellationToken) =>
            {
                await DownloadHTMLReportFile(attachment, HTMLFolder);
            });
        }

        private async Task<bool> DownloadHTMLReportFile(MAttachment attachment, DirectoryInfo folder)
        {
            // An empty record id would put files directly in the reports folder, and a record id
            // with path segments could resolve outside it. Both are rejected before any folder is
            // created.
            if (string.IsNullOrWhiteSpace(attachment.object_record_id__sys) ||
                !IsInsideFolder(folder.FullName, Path.Combine(folder.FullName, attachment.object_record_id__sys)))
            {
                Logger.Instance.Error("DownloadHTMLReportFile invalid record folder for AttachmentId = " + attachment.attachment_id__sys);
                return false;
            }

            var reportFolder = DirectoryHelpers.CreateDirectory(folder.FullName, attachment.object_record_id__sys);
            // The marker name joins the attachment id and the recorded size, so id A1 with size
            // 2048 gives A1_2048.txt. A new size for the same attachment misses the marker and
            // triggers a fresh download.
            var fileName = $"{attachment.attachment_id__sys}_{attachment.size__sys}.txt";
            var textFileFullPath = Path.Combine(reportFolder.FullName, fileName);
            if (!IsInsideFolder(reportFolder.FullName, textFileFullPath))
            {
                Logger.Instance.Error("DownloadHTMLReportFile invalid file name for AttachmentId = " + attachment.attachment_id__sys);
                return false;
            }

            // A present marker means this attachment at this size was already fetched, so no
            // request is sent.
            if (File.Exists(textFileFullPath))
            {
                return true;
            }

            // Non-zip content is saved under the attachment's own file name, which must also stay
            // inside the record folder.
            var fullPath = Path.Combine(reportFolder.FullName, attachment.file_name__sys);
            if (!IsInsideFolder(reportFolder.FullName, fullPath))
            {
                Logger.Instance.Error("DownloadHTMLReportFile invalid file name for AttachmentId = " + attachment.attachment_id__sys);
                return false;
            }
            var customNameValueCollection = HttpUtility.ParseQueryString(string.Empty);
            customNameValueCollection.Add(PARENT_OBJECT_NAME_QUERY_PARAM, attachment.object_name__sys);
            customNameValueCollection.Add(PARENT_OBJECT_ID_QUERY_PARAM, attachment.object_record_id__sys);
            customNameValueCollection.Add(ATTACHMENT_ID_QUERY_PARAM, attachment.attachment_id__sys);

            var requestUrl = _commFuncCaller.GetRestApiBaseUrl() + "/api/v1/gateway-webapi/attachments/vobjects" + "?" + (customNameValueCollection.ToString() ?? string.Empty);
            var rtsDownloader = CommonServiceLocator.ServiceLocator.Current.GetInstance<IAutoSyncDownloadWebApiClient>();
            // Fetched once and reused by every attempt, unless the server demands re-registration.
            var deviceID = await rtsDownloader.GetDeviceIDAsync(true, true, false);

            var success = false;
            var retryCount = 0;
            try
            {
                while (retryCount <= RETRYCOUNT && !success)
                {
                    // retryCount only grows and each failed attempt increments it, so this runs
                    // once, before the second attempt. If authentication cannot be ensured, the
                    // download ends with false.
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
                    // A fresh request message is needed for each attempt, because HttpClient does
                    // not send the same message twice.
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
                            // This attachment's old markers (another size) are cleared only after
                            // a successful response, so a failed request leaves the previous
                            // report in place; the new content overwrites its files, and the
                            // record's other attachments keep theirs.
                            var existingFiles = reportFolder.GetFiles($"{attachment.attachment_id__sys}_*.txt");
                            if (existingFiles != null && existingFiles.Length > 0)
                            {
                                try
                                {
                                    // A failed delete is logged, and writing continues.
                                    Array.ForEach(existingFiles, existingFile => existingFile.Delete());
                                }
                                catch (Exception exc)
                                {
                                    Logger.WriteException("DownloadHTMLReportFile Delete Folder", exc);
                                }

                                reportFolder = DirectoryHelpers.CreateDirectory(folder.FullName, attachment.object_record_id__sys);
                            }

                            // The file name's extension, compared ignoring case, decides between
                            // extraction and a plain write.
                            if (attachment.file_name__sys.EndsWith(".zip", StringComparison.CurrentCultureIgnoreCase))
                            {
                                using var responseStream = await response.Content.ReadAsStreamAsync();
                                // A false result from extraction counts as a failed attempt, and
                                // the whole request is sent again on the next pass.
                                if (ZipUtils.UnZipStream(reportFolder, responseStream))
                                {
                                    success = true;
                                }
                                else
                                {
                                    retryCount++;
                                }
                            }
                            else
                            {
                                try
                                {
                                    // FileMode.Create overwrites a file of the same name left by
                                    // an earlier download.
                                    using var writeStream = new FileStream(fullPath, FileMode.Create, FileAccess.ReadWrite);
                                    await response.Content.CopyToAsync(writeStream);
                                    success = true;
                                }
                                catch (Exception exc)
                                {
                                    Logger.WriteException("DownloadHTMLReportFile Write Content", exc);
                                    retryCount++;
                                }
                            }

                            // The empty marker file is created only after the content is written.
                            // If extraction or writing fails, no marker is left, so later calls
                            // download the report again.
                            if (success)
                            {
                                using (var textFileStream = new FileStream(textFileFullPath, FileMode.Create, FileAccess.ReadWrite))
                                {
                                }
                            }
                        }
                        else if (response?.StatusCode == HttpStatusCode.NotFound)
                        {
                            // A 404 removes the attachment's database row and stops, without
                            // retrying or writing a marker.
                            DatabaseFunc.DeleteAttachment(attachment.id);
                            return false;
                        }
                        else if (response?.StatusCode == HttpStatusCode.BadRequest)
                        {
                            // When the server reports that registration is required, a new device
                            // id is requested and sent on later attempts. Every bad request still
                            // uses up one retry.
                            if (await AutoSyncDownloadWebApiClient.ResponseIndicatesRegistrationRequired(response)) 
                            {
                                ActivityLog.updateActionLog("SyncError", "HTMLReportDownloader", $"Sync server requires device ID re-registration. Requesting new device ID...");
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
                        Logger.WriteException("DownloadHTMLReportFile Sending Request", exc);
                        retryCount++;
                    }
                }
            }
            catch (Exception exc)
            {
                // Exceptions outside the per-attempt handler are logged, and the current success
                // flag is returned.
                Logger.WriteException("DownloadHTMLReportFile", exc);
                return success;
            }

            return success;
        }

        /// <summary>
        /// Both paths are fully resolved and the base gets a trailing separator, so ".." segments
        /// or a rooted name cannot escape. The separator also keeps C:\reports2\x from counting as
        /// inside C:\reports.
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
    }
}
