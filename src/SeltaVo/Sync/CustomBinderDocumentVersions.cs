/*
 * Handles document records whose _composite_upload__x is "true" by keeping one non-terminal
 * version per document_id in the local store. A CustomBinderReapplyBatch is built from error
 * objects and then from queued objects. It records every version key, which keys were queued, the
 * last key seen per document, and the key applied as current per document. The static rules query
 * documents for other live versions, mark them superseded__v, and rebuild a document's
 * ActiveDocuments and ActiveBinderNodes rows from its chosen version. The batch's
 * RefreshActiveRows replays that rebuild for each document marked as applied.
 */
using System.Collections.Generic;
using SQLite;

namespace SeltaVo.Sync
{
    public static class CustomDocumentVersionRules
    {
        /// <summary>
        /// The SQL statements below repeat these two values as literals, so any change here has to
        /// be made in those statements too.
        /// </summary>
        public static readonly IReadOnlySet<string> TerminalStatuses =
            new HashSet<string> { "superseded__v", "expired__v" };

        /// <summary>
        /// Only an exact, case-sensitive "true" counts; a missing key, any other value or null data
        /// gives false.
        /// </summary>
        public static bool IsCustomBinderVersion(
            string objectType,
            IReadOnlyDictionary<string, string> data) =>
            objectType == "documents" &&
            data != null &&
            data.TryGetValue("_composite_upload__x", out var upload) &&
            upload == "true";

        /// <summary>
        /// True only when the row found by id or mobile_id__v has a terminal status. An empty id, a
        /// non-document type, no matching row or a null status all give false.
        /// </summary>
        public static bool IsRetired(SQLiteConnection conn, string objectType, string id)
        {
            if (string.IsNullOrEmpty(id) || objectType != "documents")
            {
                return false;
            }
            var s = conn.CreateCommand();
            s.CommandText = "SELECT status__v FROM documents WHERE id = ? OR mobile_id__v = ?";
            s.Bind(id);
            s.Bind(id);
            var status = s.ExecuteScalar<string>();
            return status != null && TerminalStatuses.Contains(status);
        }

        public static bool HasCurrentVersionOutsideBatch(
            SQLiteConnection conn,
            string documentId,
            string versionKey,
            CustomBinderReapplyBatch batch)
        {
            var s = conn.CreateCommand();
            // ifnull keeps rows with a null status or a null mobile id in play; without it, the
            // NOT IN and <> tests would yield NULL and drop those rows. The key is bound against
            // both id and mobile_id__v, so the version itself is excluded under either identifier.
            s.CommandText = "SELECT id, ifnull(mobile_id__v, '') " +
                              "FROM documents " +
                             "WHERE document_id = ? " +
                               "AND ifnull(status__v, '') NOT IN ('superseded__v', 'expired__v') " +
                               "AND id <> ? " +
                               "AND ifnull(mobile_id__v, '') <> ?";
            s.Bind(documentId);
            s.Bind(versionKey);
            s.Bind(versionKey);
            using var r = s.ExecuteReader();
            while (r.Read())
            {
                // A row counts only if neither of its identifiers is in the batch. For example,
                // document D has v1, which is not in the batch, and v2, which is the key: v1 is
                // returned and is not in the batch, so the result is true.
                if (!batch.Contains(r.ValString(0)) && !batch.Contains(r.ValString(1)))
                {
                    return true;
                }
            }
            return false;
        }

        public static void RetireOtherVersions(
            SQLiteConnection conn,
            string documentId,
            string versionKey)
        {
            var s = conn.CreateCommand();
            // Uses the same filter as HasCurrentVersionOutsideBatch but ignores any batch, so
            // every other live version of the document is superseded, including versions a batch
            // holds.
            s.CommandText = "UPDATE documents SET status__v = 'superseded__v' " +
                             "WHERE document_id = ? " +
                               "AND ifnull(status__v, '') NOT IN ('superseded__v', 'expired__v') " +
                               "AND id <> ? " +
                               "AND ifnull(mobile_id__v, '') <> ?";
            s.Bind(documentId);
            s.Bind(versionKey);
            s.Bind(versionKey);
            s.ExecuteNonQuery();
        }

        public static void RefreshActiveRows(
            SQLiteConnection conn,
            string documentId,
            string versionKey)
        {
            // Each mirror table is refreshed only if it exists. Deleting first clears every active
            // row for the document before the one chosen version is copied in. SELECT * requires
            // ActiveDocuments to match the column layout of documents.
            if (conn.DoesTableExist("ActiveDocuments"))
            {
                var del = conn.CreateCommand();
                del.CommandText = "DELETE FROM ActiveDocuments WHERE document_id = ?";
                del.Bind(documentId);
                del.ExecuteNonQuery();

                var ins = conn.CreateCommand();
                ins.CommandText =
                    "INSERT OR REPLACE INTO ActiveDocuments " +
                    "SELECT * FROM documents WHERE id = ? OR mobile_id__v = ?";
                ins.Bind(versionKey);
                ins.Bind(versionKey);
                ins.ExecuteNonQuery();
            }

            if (!conn.DoesTableExist("ActiveBinderNodes"))
            {
                return;
            }

            // Removes nodes whose parent is the mobile id of any version of this document, or the
            // document id itself, so nodes of older versions do not remain.
            var delNodes = conn.CreateCommand();
            delNodes.CommandText =
                "DELETE FROM ActiveBinderNodes WHERE parent_binder_id__sys IN " +
                "(SELECT mobile_id__v FROM documents WHERE document_id = ? UNION SELECT ?)";
            delNodes.Bind(documentId);
            delNodes.Bind(documentId);
            delNodes.ExecuteNonQuery();

            var insNodes = conn.CreateCommand();
            insNodes.CommandText =
                "INSERT OR REPLACE INTO ActiveBinderNodes " +
                "SELECT n.* FROM binder_node__sys n " +
                "JOIN (SELECT major_version_number__v AS major, minor_version_number__v AS minor " +
                       "FROM documents WHERE id = ? OR mobile_id__v = ? LIMIT 1) d " +
                  "ON n.parent_binder_major_version__sys = d.major " +
                 "AND n.parent_binder_minor_version__sys = d.minor " +
                 "WHERE n.parent_binder_id__sys IN (?, ?)";
            // Binding follows placeholder order: two values for the version lookup in the
            // subquery, then versionKey and documentId for the parent IN list. LIMIT 1 keeps the
            // join to a single version even if id and mobile id match different rows.
            insNodes.Bind(versionKey);
            insNodes.Bind(versionKey);
            insNodes.Bind(versionKey);
            insNodes.Bind(documentId);
            insNodes.ExecuteNonQuery();
        }

        public static string GetVersionKey(IReadOnlyDictionary<string, string> data)
        {
            // Prefers a non-empty mobile id, then id, and otherwise returns null; {mobile_id__v:
            // "", id: "42"} gives "42".
            if (data.TryGetValue("mobile_id__v", out var mobileId) &&
                !string.IsNullOrEmpty(mobileId))
            {
                return mobileId;
            }

            return data.TryGetValue("id", out var id) ? id : null;
        }
    }

    public sealed class CustomBinderReapplyBatch
    {
        /// <summary>
        /// Error objects are added before queued ones, so when both hold versions of one document,
        /// the last queued version becomes the latest. For example, with error v1 and queued v2
        /// then v3 for D, Contains is true for all three, only v2 and v3 count as queued, and the
        /// latest is v3.
        /// </summary>
        public static CustomBinderReapplyBatch Create(
            IEnumerable<ObjectSync> errorObjects,
            IEnumerable<ObjectSync> queuedObjectsInQueueOrder)
        {
            var batch = new CustomBinderReapplyBatch();
            batch.Add(errorObjects, isQueuedForUpload: false);
            batch.Add(queuedObjectsInQueueOrder, isQueuedForUpload: true);
            return batch;
        }

        private readonly HashSet<string> _versionKeys = new();
        private readonly HashSet<string> _queuedVersionKeys = new();
        private readonly Dictionary<string, string> _latestVersionKeyByDocumentId = new();
        private readonly Dictionary<string, string> _appliedAsCurrentByDocumentId = new();

        private void Add(
            IEnumerable<ObjectSync> objectsInSaveOrder,
            bool isQueuedForUpload)
        {
            foreach (var obj in objectsInSaveOrder)
            {
                // Deletes, non-binder records and records without a version key are left out
                // entirely.
                if (obj.IsDelete ||
                    !CustomDocumentVersionRules.IsCustomBinderVersion(
                        obj.SObjectType,
                        obj.Data))
                {
                    continue;
                }

                var versionKey = CustomDocumentVersionRules.GetVersionKey(obj.Data);
                if (string.IsNullOrEmpty(versionKey))
                {
                    continue;
                }

                _versionKeys.Add(versionKey);
                if (isQueuedForUpload)
                {
                    _queuedVersionKeys.Add(versionKey);
                }

                // A version without a document_id is still tracked by key, but it never becomes
                // the latest for any document.
                if (obj.Data.TryGetValue("document_id", out var documentId) &&
                    !string.IsNullOrEmpty(documentId))
                {
                    _latestVersionKeyByDocumentId[documentId] = versionKey;
                }
            }
        }

        public bool Contains(string idOrMobileId) =>
            !string.IsNullOrEmpty(idOrMobileId) && _versionKeys.Contains(idOrMobileId);

        public bool IsQueuedForUpload(string versionKey) =>
            !string.IsNullOrEmpty(versionKey) && _queuedVersionKeys.Contains(versionKey);

        public bool IsLatestInBatch(string documentId, string versionKey) =>
            _latestVersionKeyByDocumentId.TryGetValue(documentId, out var latest) &&
            latest == versionKey;

        /// <summary>
        /// A later call for the same document replaces the earlier key, so RefreshActiveRows
        /// rebuilds each document once, from the last version marked.
        /// </summary>
        public void MarkAppliedAsCurrent(string documentId, string versionKey)
        {
            _appliedAsCurrentByDocumentId[documentId] = versionKey;
        }

        public void RefreshActiveRows(SQLiteConnection conn)
        {
            foreach (var applied in _appliedAsCurrentByDocumentId)
            {
                CustomDocumentVersionRules.RefreshActiveRows(
                    conn,
                    applied.Key,
                    applied.Value);
            }
        }
    }
}
