/*
 * Declares access to the local database. Reads cover describe results for objects, layouts and tab
 * sets, user info, sync timestamps, login history and auto-sync device ids. Other members create
 * bookkeeping tables and delete whole databases. Most reads take an optional
 * SQLiteConnectionWithLock that defaults to null, while the table creators require a plain
 * SQLiteConnection. B-table members manage a second set of tables, and the Nitro members read
 * Nitro object descriptions.
 */
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using SQLite;
using System.Collections.Generic;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Sync.Nitro;

namespace SeltaVo.Service
{
    public interface IMetadataDbService
    {
        /// <summary>
        /// The three describe reads share one signature and are distinguished only by their plain,
        /// B and New suffixes.
        /// </summary>
        DescribeObjectResult GetDescribeObjectResult(string objectName, SQLiteConnectionWithLock connection = null);
        DescribeObjectResult GetDescribeObjectBResult(string objectName, SQLiteConnectionWithLock connection = null);
        DescribeObjectResult GetDescribeObjectNewResult(string objectName, SQLiteConnectionWithLock connection = null);
        DescribeLayoutResult GetDescribeLayoutResult(string objectName, SQLiteConnectionWithLock connection = null);
        bool DoesObjectExist(string objectName, string id, SQLiteConnectionWithLock connection = null);
        /// <summary>
        /// Takes a plain SQLiteConnection rather than the locked type used by its neighbours.
        /// </summary>
        bool DoesTableExist(string table, SQLiteConnection connection = null);
        DescribeTabSetResult GetDescribeTabSetResult(SQLiteConnectionWithLock connection = null);
        /// <summary>
        /// userName defaults to null here and in the sync-time variant below.
        /// </summary>
        GetUserInfoResult GetUserInfo(string userName = null, SQLiteConnectionWithLock connection = null);
        GetUserInfoResult GetUserInfoDuringSync(string userName = null, SQLiteConnectionWithLock connection = null);
        string GetCurrencyIsoCode(string currencyId, SQLiteConnectionWithLock connection = null);
        bool GetLastSyncRow();
        string GetLastSyncTimestamp();
        string GetLastAnalyticsSyncTimestamp();
        string GetLastRefreshTimestamp(SQLiteConnectionWithLock connection = null);
        IReadOnlyList<string> GetObjectNames();
        IReadOnlyList<MObjectType> GetObjectTypes(SQLiteConnectionWithLock connection = null);
        bool DeleteDb();
        bool DeleteAnalyticsDb();
        bool DeleteNitroDb();
        /// <summary>
        /// Each table creator takes a required plain connection, unlike ClearTimestampTable, whose
        /// connection is optional.
        /// </summary>
        void CreateDeletedTable(SQLiteConnection conn);
        void CreateUnlockedTable(SQLiteConnection conn);
        void CreateSyncLogTable(SQLiteConnection conn);
        void CreateActionLogTable(SQLiteConnection conn);
        void CreateAccountDelta(SQLiteConnection conn);
        void CreateObjectErrorTable(SQLiteConnection conn);
        void CreateUpdateErrorTable(SQLiteConnection conn);
        void CreateOrderErrorTable(SQLiteConnection conn);
        void CreateVodOptionsTable(SQLiteConnection conn);
        void CreateTimestampTable(SQLiteConnection conn);
        void ClearTimestampTable(SQLiteConnectionWithLock connection = null);
        void CreateCounterTable(SQLiteConnection conn);
        /// <summary>
        /// Returns a string, unlike DoesObjectExist, which returns a bool.
        /// </summary>
        string DoesObjectExistForError(string objectName, string id, SQLiteConnectionWithLock connection = null);
        /// <summary>
        /// Each tuple carries username, orgType and hashLoginTime.
        /// </summary>
        IEnumerable<(string username, string orgType, string hashLoginTime)> GetLoginHistory();
        string GetObjectNameFromId(string objectType, string id);
        void CancelDeleteObject(string id);
        /// <summary>
        /// parentId defaults to an empty string, not null, and triggerAutoSend defaults to true.
        /// </summary>
        void DeleteObject(string id, string table, string mobile_id, string name, string parentId = "", bool triggerAutoSend = true);
        bool IsExistingRow(string table, string keyName, string key, SQLiteConnection conn);
        string GetAutoSyncDeviceId(string orgId, string userId);
        void SaveAutoSyncDeviceId(string orgId, string userId, string deviceId);
        /// <summary>
        /// The only asynchronous member; it returns a Task wrapping a success flag.
        /// </summary>
        System.Threading.Tasks.Task<bool> SwapBTables();
        bool CreateBTable(string objectName, SQLiteConnectionWithLock conn);
        void DropAllBTables(SQLiteConnectionWithLock conn);
        void DropDescribeBTable(SQLiteConnection conn);
        /// <summary>
        /// Takes two connections and the list of field names for the analytics object.
        /// </summary>
        bool CreateAnalyticsBTable(SQLiteConnection conn, SQLiteConnection conn3, string objectName, List<string> fieldNames);
        bool SwapAnalyticsBTables(bool refresh);
        /// <summary>
        /// Both overloads compare field names case-sensitively unless caseSensitive is passed as
        /// false. This one checks an already-loaded description; the next looks up by object type
        /// over a connection.
        /// </summary>
        bool DoesNitroFieldExist(DescribeNitroObject describeNitroObject, string fieldName, bool caseSensitive = true);
        bool DoesNitroFieldExist(string objectType, string fieldName, SQLiteConnection conn, bool caseSensitive = true);
        /// <summary>
        /// Overloads with and without a connection, plus a B-table variant that requires one.
        /// </summary>
        DescribeNitroObject GetDescribeNitroObject(string objectName);
        DescribeNitroObject GetDescribeNitroObject(string objectName, SQLiteConnection conn);
        DescribeNitroObject GetDescribeNitroObject_B(string objectName, SQLiteConnection conn);
    }
}
