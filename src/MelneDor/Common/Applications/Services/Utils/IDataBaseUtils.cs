/*
 * Creates tables by object name, optionally with a describe result and connection, builds a search
 * index, returns a table's column names as a set, and maps a product id to a name.
 */
using Metadata.SeltaVo.Metadata.VaultObject;
using SQLite;

namespace MelneDor.Common.Applications.Services.Utils
{
    public interface IDataBaseUtils
    {
        bool CreateTable(string vObjectName);
        bool CreateTable(string vObjectName, DescribeObjectResult desc, SQLiteConnectionWithLock conn);
        bool BuildSearchIndex();
        System.Collections.Generic.HashSet<string> GetTableColumnNames(SQLiteConnectionWithLock conn, string objName);

        string ProductId2Name(string productId);
    }
}
