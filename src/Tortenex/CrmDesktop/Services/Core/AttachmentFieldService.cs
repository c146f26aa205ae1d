/*
 * Keeps a local SQLite cache of attachment-field file contents keyed by the MD5 hash of their
 * bytes, fills it from a REST API, and uploads new content to a file staging area. A read goes
 * from a file handle to metadata in the main data database, then to a cached row by hash, and
 * falls back to a download that is saved under the hash of the bytes received. An upload tries the
 * file first, creates the folder only if that fails, then retries once. A bulk pass prunes cached
 * rows nothing references and downloads missing ones. EnsureDatabaseStatus must run before the two
 * local tables are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CommonServiceLocator;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Models.Services;
using Tortenex.CrmDesktop.Common.Utilities;
using MelneDor.Common;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Wrappers;
using SeltaVo.Service;

namespace Tortenex.CrmDesktop.Services.Core
{
    /// <summary>
    /// Holds no cached data in fields: connections, session and logger are resolved from the
    /// service locator on every call, so the semaphore is the only state shared across calls.
    /// </summary>
    public class AttachmentFieldService : IAttachmentFieldService
    {
        /// <summary>
        /// A count of one lets only one cleanup pass run at a time on this instance; a second
        /// caller waits for the first to finish rather than skipping its own pass.
        /// </summary>
        private SemaphoreSlim _lockForCleanup = new SemaphoreSlim(1,1);
        /// <summary>
        /// Reads at most one cached row for a hash; only its FileBytes are used.
        /// </summary>
        private const string _attachmentFieldInfoQuery = "SELECT * FROM AttachmentFieldInfo WHERE Md5Hash = ? LIMIT 1";
        /// <summary>
        /// These four names are used both as the remote query functions and as the suffixes of the
        /// column aliases that GetAttachmentFieldMetadata later splits off and matches in its
        /// switch.
        /// </summary>
        private const string FILESIZE = "FILESIZE";
        private const string MIMETYPE = "MIMETYPE";
        private const string FILENAME = "FILENAME";
        private const string MD5CHECKSUM = "MD5CHECKSUM";

        /// <summary>
        /// Idempotent: each table is created only when missing, so it is safe to call before every
        /// cache access, and the cleanup and string reads do so.
        /// </summary>
        public void EnsureDatabaseStatus()
        {
            var conn = ServiceLocator.Current.GetInstance<IDbConnectionProvider>().AttachmentFileDbConn;

            if (!conn.DoesTableExist("AttachmentFieldInfo"))
            {
                conn.CreateTable<AttachmentFieldInfo>();
            }

            if (!conn.DoesTableExist("AttachmentFieldUploadMap"))
            {
                conn.CreateTable<AttachmentFieldUploadMap>();
            }
        }

        /// <summary>
        /// Example: deviceId "dev1", fieldName "notes__c", objectId "abc" and extension "txt" give
        /// "/dev1/notes__c-abc-&lt;unix seconds&gt;.txt". A null or empty objectId gets a new GUID,
        /// so such calls yield distinct paths. The result always starts with a folder segment,
        /// which the upload methods need because they split on the last '/'.
        /// </summary>
        public string GenerateUploadFilePath(string deviceId, string fieldName, string extension = "txt", string objectId = null)
        {
            //Generate an ID if object doesn't have one
            var objId = string.IsNullOrEmpty(objectId) ? Guid.NewGuid().ToString() : objectId;
            var deviceFolderName = string.IsNullOrEmpty(deviceId) ? "temp" : deviceId;

            return $"/{deviceFolderName}/{fieldName}-{objId}-{DateTimeOffset.Now.ToUnixTimeSeconds()}.{extension}";
        }

        /// <summary>
        /// Returns false without any network call when the path or content is empty or the session
        /// has no REST parameters. The UploadFileToStaging and CreateFolderOnStaging calls below
        /// rely on this check, because they read those parameters without null checks.
        /// </summary>
        public async Task<bool> UploadStringAttachmentFieldToStaging(string path, string uploadContent)
        {
            var sessCtx = ServiceLocator.Current.GetInstance<SessionContextProvider>();
            if (path.IsNothing() || uploadContent.IsNothing() || (sessCtx?.AuthContext?.RestApiParams == null))
            {
                return false;
            }

            // Example: "/dev1/notes.txt" gives folder "/dev1" and file name "notes.txt". The path
            // must contain a '/', which GenerateUploadFilePath output always does.
            var folder = path.Substring(0, path.LastIndexOf("/", StringComparison.Ordinal));
            var fileName = path.Substring(path.LastIndexOf("/", StringComparison.Ordinal) + 1);

            // A new content object is built for each attempt rather than reusing the one already
            // posted.
            var response = await UploadFileToStaging(fileName, path, new StringContent(uploadContent));
            if (IsSuccessfulRequest(response)) { return true;}

            // Any failed first attempt leads here, whether it was an HTTP error, an exception or a
            // non-SUCCESS status, since each of these yields null or an unsuccessful response. If
            // the folder cannot be created, no second upload is made.
            response = await CreateFolderOnStaging(folder);
            if (!IsSuccessfulRequest(response)) { return false;}

            response = await UploadFileToStaging(fileName, path, new StringContent(uploadContent));
            return IsSuccessfulRequest(response);
        }

        /// <summary>
        /// Same three-step upload as the string variant, but a null or zero-length array is
        /// rejected before any request.
        /// </summary>
        public async Task<bool> UploadBytesAttachmentFieldToStaging(string path, byte[] bytes)
        {
            var sessCtx = ServiceLocator.Current.GetInstance<SessionContextProvider>();
            if (path.IsNothing() || bytes == null || bytes.Length == 0 || (sessCtx?.AuthContext?.RestApiParams == null))
            {
                return false;
            }

            var folder = path.Substring(0, path.LastIndexOf("/", StringComparison.Ordinal));
            var fileName = path.Substring(path.LastIndexOf("/", StringComparison.Ordinal) + 1);

            var response = await UploadFileToStaging(fileName, path, new ByteArrayContent(bytes));
            if (IsSuccessfulRequest(response)) {return true;}

            response = await CreateFolderOnStaging(folder);
            if (!IsSuccessfulRequest(response)) {return false;}

            response = await UploadFileToStaging(fileName, path, new ByteArrayContent(bytes));
            return IsSuccessfulRequest(response);
        }

        /// <summary>
        /// Resolves an upload path to bytes in two steps: the upload map gives the hash, then the
        /// info table gives the bytes. Only content saved by SaveAttachmentField with a non-empty
        /// uploadPath has a map row. A missing mapping or any exception gives null.
        /// </summary>
        public byte[] GetAttachmentFieldBytesForUpload(string uploadPath)
        {
            if (uploadPath.IsNothing()) { return null; }
            try
            {
                var conn = ServiceLocator.Current.GetInstance<IDbConnectionProvider>().AttachmentFileDbConn;
                const string uploadMapQuery = "SELECT Md5Hash FROM AttachmentFieldUploadMap WHERE UploadPath = ?";

                var md5Checksum = conn.ExecuteScalar<string>(uploadMapQuery, uploadPath);
                if (md5Checksum.IsNothing()) { return null; }

                const string infoByHashQuery = "SELECT FileBytes FROM AttachmentFieldInfo WHERE Md5Hash = ?";
                return conn.ExecuteScalar<byte[]>(infoByHashQuery, md5Checksum);
            }
            catch (Exception ex)
            {
                ServiceLocator.Current.GetInstance<ILogWrapper>().WriteException(ex);
            }
            return null;
        }

        /// <summary>
        /// Prunes the cache and downloads every attachment listed in the main data database whose
        /// hash is not cached yet. The main database is attached only for the two cross-database
        /// statements and is detached before the downloads start.
        /// </summary>
        public async Task TriggerCleanupAndDownloadNewAttachmentFields()
        {
            // Awaited before the try, so Release in the finally runs only after the semaphore was
            // actually acquired.
            await _lockForCleanup.WaitAsync();
            try
            {
                var dbConnProvider = ServiceLocator.Current.GetInstance<IDbConnectionProvider>();
                var conn = dbConnProvider.AttachmentFileDbConn;
                // Both local tables must exist before the DELETE and SELECT below refer to them.
                EnsureDatabaseStatus();
                var attached = false;

                try
                {
                    //note that sqlite will throw an exception if you try to execute anything while another command is run in parallel
                    conn.Execute("ATTACH DATABASE '" + dbConnProvider.DbFilePath(dbConnProvider.DbName) + "' AS HPCR");
                    // Set only after ATTACH succeeds, so the catch block tries DETACH only when
                    // the alias is really in place.
                    attached = true;

                    //Start by removing any entries that are no longer used
                    conn.Execute(
                        "DELETE FROM AttachmentFieldInfo WHERE Md5Hash NOT IN (SELECT A.md5_checksum__sys FROM HPCR.attachment_field__sys as A UNION SELECT main.AttachmentFieldUploadMap.Md5Hash FROM main.AttachmentFieldUploadMap)");

                    //find any attachment_fields that exist which we haven't downloaded yet and download them
                    var getMissingForDownloadCmd = conn.CreateCommand(
                        "SELECT A.object_name__sys as ObjectName, A.record_id__sys as ObjectId, A.field_name__sys as FieldName FROM HPCR.attachment_field__sys AS A WHERE A.md5_checksum__sys NOT IN (SELECT main.AttachmentFieldInfo.Md5Hash FROM main.AttachmentFieldInfo)");


                    // All rows are copied into memory and the reader is closed by the using block
                    // before DETACH runs, so no statement on the attached database is still open.
                    List<(string ObjectName, string ObjectId, string FieldName)> missingAttachmentFields = new();
                    using (var reader = getMissingForDownloadCmd.ExecuteReader())
                    {
                        var objectOrdinal = reader.GetOrdinal("ObjectName");
                        var idOrdinal = reader.GetOrdinal("ObjectId");
                        var fldOrdinal = reader.GetOrdinal("FieldName");
                        while (reader.Read())
                        {
                            var id = reader.VGetString(idOrdinal);
                            var objName = reader.VGetString(objectOrdinal);
                            var fldName = reader.VGetString(fldOrdinal);
                            var item = (ObjectName: objName, ObjectId: id, FieldName: fldName);
                            missingAttachmentFields.Add(item);
                        }
                    }

                    // Detach runs before the parallel downloads start, so SaveAttachmentField
                    // writes to the main database only. If an earlier statement throws, the outer
                    // catch detaches the database instead.
                    conn.Execute("DETACH DATABASE HPCR");
                    attached = false;

                    // Limits the pass to five concurrent downloads.
                    var po = new ParallelOptions() { MaxDegreeOfParallelism = 5 };

                    // Each item is downloaded and saved independently. One failure is logged and
                    // does not stop the others. SaveAttachmentField takes the connection's write
                    // lock, so concurrent saves run one at a time. A row is stored under the hash
                    // of the downloaded bytes, not under the checksum read from the table.
                    await Parallel.ForEachAsync(missingAttachmentFields, po, async (missingFld, state) =>
                    {
                        try
                        {
                            //Next, download new attachment field info
                            var downloadedBytes =
                                await DownloadAttachmentFieldAsByte(missingFld.ObjectName, missingFld.ObjectId,
                                    missingFld.FieldName);
                            if (downloadedBytes != null)
                            {
                                SaveAttachmentField(missingFld.ObjectName, missingFld.ObjectId, missingFld.FieldName,
                                    downloadedBytes);
                            }
                        }
                        catch (Exception ex)
                        {
                            ServiceLocator.Current.GetInstance<ILogWrapper>().WriteException(ex);
                        }
                    });
                }
                catch (Exception exOuter)
                {
                    // Logs and, if ATTACH had succeeded, detaches so the connection does not keep
                    // the alias into the next pass, where attaching the same name again would
                    // fail. A failure in DETACH itself is only logged.
                    ServiceLocator.Current.GetInstance<ILogWrapper>().WriteException(exOuter);
                    if (attached)
                    {
                        try
                        {
                            conn.Execute("DETACH DATABASE HPCR");
                        }
                        catch (Exception exDetach)
                        {
                            ServiceLocator.Current.GetInstance<ILogWrapper>().WriteException(exDetach);
                        }
                    }
                }
            }
            finally
            {
                // Runs on every exit path, so an exception never leaves the semaphore held and
                // blocks later passes.
                _lockForCleanup.Release();
            }
        }

        /// <summary>
        /// Never downloads. It returns bytes only when the handle is found in the main data table
        /// and its hash is already cached; otherwise it returns null.
        /// </summary>
        public byte[] GetDownloadedBytesForFileHandle(string fileHandle)
        {
            var attachField = GetAttachmentFieldMetadataHPCR(new HashSet<string>(){fileHandle}).FirstOrDefault();
            if (attachField != null)
            {
                return GetDownloadedBytesForHash(attachField.Md5Hash);
            }

            return null;
        }

        /// <summary>
        /// Uses a read lock on the cache connection. A miss or any exception returns null, so
        /// callers cannot tell "not cached" from "failed".
        /// </summary>
        private byte[] GetDownloadedBytesForHash(string md5Hash)
        {
            try
            {
                var conn = ServiceLocator.Current.GetInstance<IDbConnectionProvider>().AttachmentFileDbConn;
                using (conn.Lock(false))
                {
                    var attachFields =
                        conn.Query<AttachmentFieldInfo>(_attachmentFieldInfoQuery, md5Hash);
                    if (attachFields != null && attachFields.Any())
                    {
                        return attachFields.FirstOrDefault()?.FileBytes;
                    }
                }
            }
            catch (Exception ex)
            {
                ServiceLocator.Current.GetInstance<ILogWrapper>().WriteException(ex);
            }
            
            return null;
        }

        /// <summary>
        ///     Get the bytes from the server for the attachment field
        /// </summary>
        /// <returns>The bytes or null if it doesn't exist</returns>
        public async Task<byte[]> GetAttachmentFieldBytes(string objectName, string objectId, string fieldName, string md5Hash )
        {
            // Cache first, then network. The cache lookup uses the caller's hash, while a download
            // is saved under the hash of the bytes received, so a later call hits the cache only
            // when the two agree. An empty download is treated as missing and is not saved.
            if (objectName.IsNothing() || objectId.IsNothing() || fieldName.IsNothing() || md5Hash.IsNothing()) return null;
            try
            {
                //Check local database cache first
                var md5CachedBytes = GetDownloadedBytesForHash(md5Hash);
                if (md5CachedBytes != null) return md5CachedBytes;

                var downloadedBytes =
                    await DownloadAttachmentFieldAsByte(objectName, objectId, fieldName);
                if (downloadedBytes != null && downloadedBytes.Length > 0)
                {
                    SaveAttachmentField(objectName, objectId, fieldName, downloadedBytes);
                    return downloadedBytes;
                }
            }
            catch (Exception ex)
            {
                ServiceLocator.Current.GetInstance<ILogWrapper>().WriteException(ex);
            }

            return null;
        }

        /// <summary>
        ///     Get the string from the server for the attachment field
        /// </summary>
        /// <returns>The string or null if it doesn't exist</returns>
        public async Task<string> GetAttachmentFieldString(string objectName, string objectId, string fieldName, string fileHandle)
        {
            // The file handle supplies only the hash. Object name, record id and field name for
            // any download come from the caller. Returns null when the handle is unknown or no
            // bytes are obtained; otherwise the bytes are decoded as UTF-8.
            EnsureDatabaseStatus();

            var metaData = GetAttachmentFieldMetadataHPCR(new HashSet<string>(){fileHandle}).FirstOrDefault();
            if (metaData == null) return null;

            var bytes = await GetAttachmentFieldBytes(objectName, objectId, fieldName, metaData.Md5Hash);
            if (bytes == null || bytes.Length <= 0) return null;

            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// Save downloaded attchment field to sqlite database
        /// </summary>
        /// <param name="objectName">objects's name</param>
        /// <param name="objectId">object's Id</param>
        /// <param name="fieldName">field's name</param>
        /// <param name="fileBytes">file as bytes</param>
        /// <returns>If successfully save to db, return true. Otherwise, return false</returns>
        public bool SaveAttachmentField(string objectName, string objectId, string fieldName, byte[] fileBytes, string uploadPath = "")
        {
            try
            {
                // Validation sits inside the try, so bad input and storage errors both end in a
                // false result.
                if (objectName.IsNothing() || objectId.IsNothing() || fieldName.IsNothing() || fileBytes == null || fileBytes.Length <= 0)
                    return false;

                // Keying by content hash deduplicates: two records whose files have identical
                // bytes share one row, and InsertOrReplace simply overwrites it with the same
                // bytes.
                var md5Hash = GetMd5Hash(fileBytes);
                var fileInfo = new AttachmentFieldInfo { Md5Hash = md5Hash, FileBytes = fileBytes };

                var conn = ServiceLocator.Current.GetInstance<IDbConnectionProvider>().AttachmentFileDbConn;
                // Holds the write lock for the whole transaction, so the info row and the optional
                // map row are committed together or not at all. On failure the transaction is
                // rolled back and the exception is rethrown to the outer catch, which logs it and
                // returns false.
                using (conn.Lock(true))
                {
                    try
                    {
                        conn.BeginTransaction();
                        conn.InsertOrReplace(fileInfo);

                        // The default empty uploadPath means downloads never create map rows. Only
                        // uploads do, and those rows are what GetAttachmentFieldBytesForUpload
                        // reads and what keeps content alive during cleanup.
                        if (uploadPath.IsSomething())
                        {
                            var map = new AttachmentFieldUploadMap { Md5Hash = md5Hash, UploadPath = uploadPath };
                            conn.InsertOrReplace(map);
                        }

                        conn.Commit();
                    }
                    catch
                    {
                        conn.Rollback();
                        throw;
                    }
                }
            }
            catch (Exception ex)
            {
                ServiceLocator.Current.GetInstance<ILogWrapper>().WriteException(ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Download remote attachement field as bytes
        /// </summary>
        /// <param name="objectName">object name</param>
        /// <param name="objectId">object id</param>
        /// <param name="fieldName">field name</param>
        /// <returns></returns>
        public async Task<byte[]> DownloadAttachmentFieldAsByte(string objectName, string objectId,
            string fieldName)
        {
            // Returns null before any request when an identifier is empty or the session lacks
            // REST parameters. The URL is built from the session's base address plus the object
            // name, record id and field name.
            var sessCtx = ServiceLocator.Current.GetInstance<SessionContextProvider>();
            if (objectName.IsNothing() || objectId.IsNothing() || fieldName.IsNothing() || sessCtx?.AuthContext?.RestApiParams == null)
                return null;
            try
            {
                var myHttpClient = CreateTortenexHttpClient();

                var url = $"{sessCtx.AuthContext.RestApiParams.BaseApiAddress}/api/v1/gateway-webapi/vault/vobjects/{objectName}/{objectId}/attachment_fields/{fieldName}/file";

                // Reading only headers first lets a response be rejected before its body is read.
                // A success status without a Content-Disposition header counts as no file. A
                // non-success status falls through to null.
                var response = await myHttpClient.GetAsync(new Uri(url), HttpCompletionOption.ResponseHeadersRead);
                if (response.IsSuccessStatusCode)
                {
                    if (response.Content.Headers.ContentDisposition == null) return null;

                    return await response.Content.ReadAsByteArrayAsync();
                }
            }
            catch (Exception ex)
            {
                ServiceLocator.Current.GetInstance<ILogWrapper>().WriteException(ex);
            }
            return null;
        }

        /// <summary>
        /// Builds one remote query that selects four metadata values per requested field and
        /// regroups the flat result columns into one object per record and field.
        /// </summary>
        public async Task<List<AttachmentFieldMetadata>> GetAttachmentFieldMetadata(string objectName,
            HashSet<string> ids, HashSet<string> fieldNames)
        {
            try
            {
                List<string> qryFields = new();
                Dictionary<string, string> queryFldToFldMap = new();
                foreach (var fieldName in fieldNames)
                {
                    // Aliases drop everything from the last "__" onward. Example: "report__c"
                    // becomes "report", with aliases "report_FILESIZE", "report_MIMETYPE" and so
                    // on. Each field name must contain "__", otherwise the Substring call throws
                    // and the catch returns an empty list.
                    var fld = fieldName.Substring(0, fieldName.LastIndexOf("__"));
                    queryFldToFldMap[fld] = fieldName;
                    qryFields.Add($"{FILESIZE}({fieldName}) AS {fld}_{FILESIZE}");
                    qryFields.Add($"{MIMETYPE}({fieldName}) AS {fld}_{MIMETYPE}");
                    qryFields.Add($"{FILENAME}({fieldName}) AS {fld}_{FILENAME}");
                    qryFields.Add($"{MD5CHECKSUM}({fieldName}) AS {fld}_{MD5CHECKSUM}");
                }

                var qry =
                    $"SELECT id, {string.Join(",", qryFields)} FROM {objectName} WHERE id CONTAINS {StringUtils.ToCommaSeperated(ids, false)}";
                var jsonItems = await QueryAsync(
                    qry);

                Dictionary<string, Dictionary<string, AttachmentFieldMetadata>> allFiles = new();
                
                // A null query result, which QueryAsync returns when the query fails, skips
                // parsing and yields an empty list.
                if (jsonItems != null && jsonItems.Count != 0)
                {
                    //Iterate through each object, field pair
                    foreach (var item in jsonItems)
                    {
                        // One item without values ends the whole call with null, discarding
                        // records already collected.
                        if (!item.HasValues || !item.Children().Any())
                        {
                            return null;
                        }

                        var fields = item.Children().OfType<JProperty>().ToList();
                        var idFld = fields.FirstOrDefault(x => x.Name == "id")?.Value.Value<string>();
                        if (idFld.IsSomething())
                        {
                            // Groups by record id and then by field, so the four aliased columns
                            // for one field fill a single metadata object.
                            if (!allFiles.TryGetValue(idFld, out var dict))
                            {
                                dict = new Dictionary<string, AttachmentFieldMetadata>();
                                allFiles[idFld] = dict;
                            }

                            foreach (var jtok in fields)
                            {
                                if (jtok.Name == "id") continue;
                                // Splitting at the last '_' reverses the aliasing. Example:
                                // "report_FILESIZE" splits into "report", mapped back to
                                // "report__c", and "FILESIZE". This works even when the shortened
                                // name contains underscores, because none of the four suffixes
                                // does. An alias missing from the map throws and the method
                                // returns an empty list.
                                var idx = jtok.Name.LastIndexOf('_');
                                var fldName = queryFldToFldMap[jtok.Name.Substring(0, idx)];
                                var metadata = jtok.Name.Substring(idx + 1);
                                if (!dict.TryGetValue(fldName, out var fldMeta))
                                {
                                    //If we haven't seen this field name yet, create a new object
                                    fldMeta = new AttachmentFieldMetadata();
                                    fldMeta.Id = idFld;
                                    fldMeta.FieldName = fldName;
                                    dict[fldName] = fldMeta;
                                }

                                // Columns with any other suffix are ignored.
                                switch (metadata)
                                {
                                    case FILENAME:
                                        fldMeta.FileName = jtok.Value.Value<string>();
                                        break;
                                    case MD5CHECKSUM:
                                        fldMeta.Md5Hash = jtok.Value.Value<string>();
                                        break;
                                    case MIMETYPE:
                                        fldMeta.MimeType = jtok.Value.Value<string>();
                                        break;
                                    case FILESIZE:
                                        fldMeta.FileSize = jtok.Value.Value<long>();
                                        break;
                                }
                            }
                        }
                    }
                }

                List<AttachmentFieldMetadata> finalItems = new();
                foreach (var itemKey in allFiles.Keys)
                {
                    finalItems.AddRange(allFiles[itemKey].Values);
                }

                return finalItems;
            }
            catch (Exception ex)
            {
                ServiceLocator.Current.GetInstance<ILogWrapper>().WriteException(ex);
            }

            // Exceptions give an empty list, unlike the item-without-values case above, which
            // gives null.
            return new List<AttachmentFieldMetadata>();
        }

        /// <summary>
        /// Reads the main data database rather than the attachment cache. It returns an empty list
        /// when that table is missing, when no handles are given, or on any error.
        /// </summary>
        public List<AttachmentFieldMetadata> GetAttachmentFieldMetadataHPCR(HashSet<string> fileHandles)
        {
            try
            {
                var conn = ServiceLocator.Current.GetInstance<IDbConnectionProvider>().SqliteConn;

                //local verification that the table exists, the db might not have been fully updated yet
                if (!conn.DoesTableExist("attachment_field__sys"))
                {
                    return new List<AttachmentFieldMetadata>();
                }

                if (fileHandles == null || fileHandles.Count == 0)
                {
                    return new List<AttachmentFieldMetadata>();
                }

                // The comma-separated form is only checked for emptiness. The query itself binds
                // each handle as a parameter. Example: three handles give "(?,?,?)" with the
                // handles as the arguments.
                var queryIds = StringUtils.ToCommaSeperated(fileHandles);

                if (string.IsNullOrEmpty(queryIds))
                {
                    return new List<AttachmentFieldMetadata>();
                }

                var handleArgs = fileHandles.Cast<object>().ToArray();
                var placeholders = "(" + string.Join(",", handleArgs.Select(_ => "?")) + ")";

                var attachFields = new List<AttachmentFieldMetadata>();
                // Uses a read lock on the main data connection while the reader is open.
                using (conn.Lock(false))
                {
                    var command = conn.CreateCommand(
                        "SELECT field_name__sys, file_name__sys, record_id__sys, mime_type__sys, md5_checksum__sys, file_size__sys FROM attachment_field__sys WHERE id IN " +
                        placeholders, handleArgs);

                    using (var reader = command.ExecuteReader())
                    {
                        //get ordinals
                        var fieldOrdinal = reader.GetOrdinal("field_name__sys");
                        var fileNameOrdinal = reader.GetOrdinal("file_name__sys");
                        var idOrdinal = reader.GetOrdinal("record_id__sys");
                        var mimeTypeOrdinal = reader.GetOrdinal("mime_type__sys");
                        var md5Ordinal = reader.GetOrdinal("md5_checksum__sys");
                        var fileSizeOrdinal = reader.GetOrdinal("file_size__sys");
                        while (reader.Read())
                        {
                            // Id is filled from record_id__sys, so it holds the owning record's
                            // id, not the file handle.
                            var attachField = new AttachmentFieldMetadata
                            {
                                FileSize = reader.VGetInt64(fileSizeOrdinal),
                                Id = reader.ValString(idOrdinal),
                                FieldName = reader.ValString(fieldOrdinal),
                                FileName = reader.ValString(fileNameOrdinal),
                                Md5Hash = reader.ValString(md5Ordinal),
                                MimeType = reader.ValString(mimeTypeOrdinal)
                            };
                            attachFields.Add(attachField);
                        }
                    }
                }

                return attachFields;
            }
            catch (Exception ex)
            {
                ServiceLocator.Current.GetInstance<ILogWrapper>().WriteException(ex);
            }

            return new List<AttachmentFieldMetadata>();
        }

        /// <summary>
        /// Returns the 16-byte MD5 as 32 lowercase hex characters, two per byte; for example, byte
        /// 0x0F becomes "0f". Because hashes are compared as strings, they must stay in this
        /// lowercase form to match.
        /// </summary>
        public static string GetMd5Hash(byte[] rawBytes)
        {
            using (var md5 = MD5.Create())
            {
                var hashBytes = md5.ComputeHash(rawBytes);

                var sb = new StringBuilder();
                foreach (var b in hashBytes)
                {
                    sb.Append(b.ToString("x2"));
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Posts a multipart form with a "file" part plus "kind"=file and the full path. A non-2xx
        /// status throws at EnsureSuccessStatusCode, and any exception, including an unparsable
        /// body or missing session parameters, is logged and returns null. A parsed body is still
        /// checked by IsSuccessfulRequest.
        /// </summary>
        private async Task<JObject> UploadFileToStaging(string filename, string path, HttpContent fileContent)
        {
            var sessCtx = ServiceLocator.Current.GetInstance<SessionContextProvider>();

            try
            {
                var myHttpClient = CreateTortenexHttpClient();

                //Upload to Content staging
                var address = sessCtx.AuthContext.RestApiParams.BaseApiAddress +
                              "/api/v1/gateway-webapi/vault/services/file_staging/items";

                var content = new MultipartFormDataContent();
                // Sets the form-data part name to "file" and attaches the file name taken from the
                // last path segment.
                fileContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name = "file", FileName = filename };

                /*
                 * Therefore, we use the following algorithm to make a valid upload:
                 * 1) try upload file
                 * 2) If fails, then try and create folder
                 * 3) If folder successfully created, try and upload file again
                 */
                content.Add(fileContent);
                content.Add(new StringContent("file"), "kind");
                content.Add(new StringContent(path), "path");

                var result = await myHttpClient.PostAsync(new Uri(address), content);

                result.EnsureSuccessStatusCode();

                return JObject.Parse(await result.Content.ReadAsStringAsync());
            }
            catch (Exception ex)
            {
                ServiceLocator.Current.GetInstance<ILogWrapper>().WriteException(ex);
            }

            return null;
        }

        /// <summary>
        /// Posts only "kind"=folder and the folder path, with no file part. Failures are handled as
        /// in the upload: logged, with null returned.
        /// </summary>
        private async Task<JObject> CreateFolderOnStaging(string folder)
        {
            var sessCtx = ServiceLocator.Current.GetInstance<SessionContextProvider>();
            try
            {
                var myHttpClient = CreateTortenexHttpClient();

                //Upload to Content staging
                var address = sessCtx.AuthContext.RestApiParams.BaseApiAddress +
                              "/api/v1/gateway-webapi/vault/services/file_staging/items";

                var folderContent = new MultipartFormDataContent();
                /*
                 * Therefore, we use the following algorithm to make a valid upload:
                 * 1) try upload file
                 * 2) If fails, then try and create folder
                 * 3) If folder successfully created, try and upload file again
                 */
                folderContent.Add(new StringContent("folder"), "kind");
                folderContent.Add(new StringContent(folder), "path");

                var createFolderResult = await myHttpClient.PostAsync(new Uri(address), folderContent);

                createFolderResult.EnsureSuccessStatusCode();

                return JObject.Parse(await createFolderResult.Content.ReadAsStringAsync());
            }
            catch (Exception ex)
            {
                ServiceLocator.Current.GetInstance<ILogWrapper>().WriteException(ex);
            }

            return null;
        }

        /// <summary>
        /// A 2xx HTTP status is not enough on its own. The JSON must carry responseStatus equal to
        /// "SUCCESS", ignoring case. A null response, from a failed request, counts as failure.
        /// </summary>
        private bool IsSuccessfulRequest(JObject response)
        {
            if (response == null) return false;

            if (response.TryGetValue("responseStatus", out var jToken))
            {
                var status = jToken.Value<string>();
                if (status != null && string.Equals(status, "SUCCESS", StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Creates a new client for each request and copies the session token and endpoint from the
        /// current session into default headers, together with a fixed capabilityLevel of "3".
        /// </summary>
        private HttpClientWithProxyCredentials CreateTortenexHttpClient()
        {
            var sessCtx = ServiceLocator.Current.GetInstance<SessionContextProvider>();

            var myHttpClient = new HttpClientWithProxyCredentials
            {
                DefaultRequestHeaders =
                    {
                        {
                            "X-Vault-Session",
                            sessCtx?.AuthContext?.RestApiParams?.SecurityToken
                        },
                        {
                            "X-Vault-Endpoint",
                            sessCtx?.AuthContext?.RestApiParams?.XVaultEndPoint
                        },
                        {  "capabilityLevel", "3" }
                    }
            };
            return myHttpClient;
        }

        /// <summary>
        /// Returns null when the query service reports failure or returns nothing. Otherwise each
        /// row is converted to a JToken, and rows that fail conversion are logged and left out, so
        /// the list can be shorter than the result set.
        /// </summary>
        private async Task<List<JToken>> QueryAsync(string qry)
        {
            var qryRes = await ServiceLocator.Current.GetInstance<IVaultDataQuery>().RunQuery(qry);
            if (qryRes == null || !qryRes.Item1)
            {
                return null;
            }

            var ret = new List<JToken>();
            foreach (var item in qryRes.Item2)
            {
                try
                {
                    ret.Add(JToken.FromObject(item));
                }
                catch (Exception ex)
                {
                    ServiceLocator.Current.GetInstance<ILogWrapper>().WriteException(ex);
                }
            }
            return ret;
        }
    }
}
