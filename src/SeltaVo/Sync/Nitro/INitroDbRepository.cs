/*
 * Operations on the Nitro store, whose signatures line up with the parser and web client types.
 * GetMetadataCRC and GetObjectsMaxEffectiveDates yield Dictionary<string, string>, the type that
 * SendReceiveMetadata and GetData accept. Timestamps travel as plain strings in both directions.
 */
using System.Collections.Generic;
using SQLite;

namespace SeltaVo.Sync.Nitro
{
    public interface INitroDbRepository
    {
        bool IsEnabled();

        Dictionary<string, string> GetObjectsMaxEffectiveDates(List<string> objectNameList);

        string GetLastSyncTimestamp();
        
        void CleanLastSyncTimestamp();

        void UpdateLastSyncTimestamp(string timestamp);

        Dictionary<string, string> GetMetadataCRC();

        /// <summary>
        /// Some methods take a nitroConnection from the caller, while others take none and must
        /// reach storage by themselves.
        /// </summary>
        void DropAndCreateDescribeNitroObjectBTable(SQLiteConnection nitroConnection);

        bool InsertOrUpdateDescribeNitroObject(SQLiteConnection nitroConnection, string objectName, string crc, string data);

        /// <summary>
        /// tempTable is true when omitted.
        /// </summary>
        bool CreateTable(SQLiteConnection nitroConnection, string objectName, bool tempTable = true);

        bool SwapBTables();

        /// <summary>
        /// The four parameter types match INitroMessageParser's NitroMetadataObjects, NitroSynced,
        /// NitroRefreshed and DeletedObjectRecords, in that order.
        /// </summary>
        bool CommitChanges(Dictionary<string, bool> syncedMetadataObjects, List<string> syncedTables, List<string> refreshedTables, Dictionary<string, List<string>> deletedObjectRecords);

        string DoIntegrityCheck();

        bool DeleteNitroDatabase();

        DescribeNitroObject GetDescribeNitroObject(string objectName);

        /// <summary>
        /// caseSensitive is true when omitted.
        /// </summary>
        bool DoesNitroFieldExist(DescribeNitroObject describeNitroObject, string fieldName, bool caseSensitive = true);

        List<Dictionary<string, object>> QueryNitroData(string queryText);
    }
}
