using System;
using System.Collections;
using System.Reflection;
using System.Text.RegularExpressions;

using SQLite;

// In the global namespace like SQLiteExtensions: the client calls these as members of
// sqlite-net's connection and command, also from files that do not import SQLite.
/// <summary>
/// More calls the client makes on sqlite-net's command and connection: dropping a command's bound
/// arguments to reuse it, disposing a command with its reader, and table checks and copies.
/// </summary>
public static class SQLiteCommandHelpers
{
    private static readonly FieldInfo s_bindings =
        typeof(SQLiteCommand).GetField("_bindings", BindingFlags.Instance | BindingFlags.NonPublic);

    private static readonly FieldInfo s_conn =
        typeof(SQLiteCommand).GetField("_conn", BindingFlags.Instance | BindingFlags.NonPublic);

    extension(SQLiteCommand cmd)
    {
        /// <summary>The connection the command was created on.</summary>
        public SQLiteConnection Conn => (SQLiteConnection)s_conn.GetValue(cmd);
    }

    /// <summary>
    /// Drops the arguments bound so far, so the command can be bound and run again with new ones.
    /// </summary>
    public static void ClearBinding(this SQLiteCommand cmd)
    {
        (s_bindings?.GetValue(cmd) as IList)?.Clear();
    }

    /// <summary>
    /// Closes the reader (when given) and disposes the command.
    /// </summary>
    public static void VDispose(this SQLiteCommand cmd, IDisposable reader = null)
    {
        reader?.Dispose();
        cmd.Dispose();
    }

    /// <summary>
    /// Whether the table has a column of that name (names compare without case, as SQLite's do);
    /// false for a table that does not exist.
    /// </summary>
    public static bool DoesTableColumnExist(this SQLiteConnection conn, string tableName, string columnName)
    {
        return conn.ExecuteScalar<int>(
            "SELECT count(*) FROM pragma_table_info(?) WHERE name = ? COLLATE NOCASE", tableName, columnName) > 0;
    }

    /// <summary>
    /// Whether the table exists and holds at least one row.
    /// </summary>
    public static bool DoesTableHaveAnyData(this SQLiteConnection conn, string tableName)
    {
        if (!conn.DoesTableExist(tableName))
        {
            return false;
        }
        return conn.ExecuteScalar<int>("SELECT EXISTS (SELECT 1 FROM \"" + tableName.Replace("\"", "\"\"") + "\")") == 1;
    }

    /// <summary>
    /// Creates an empty table with the schema of an existing one (columns, keys and constraints,
    /// taken from its CREATE statement), as a TEMP table when temporary is set.
    /// </summary>
    public static void CopyTable(this SQLiteConnection conn, string tableName, string newTableName, bool temporary = false)
    {
        var sql = conn.ExecuteScalar<string>("SELECT sql FROM sqlite_master WHERE type = 'table' AND name = ? COLLATE NOCASE", tableName);
        if (string.IsNullOrEmpty(sql))
        {
            throw SQLiteException.New(SQLite3.Result.Error, "no such table: " + tableName);
        }
        var create = new Regex(@"^\s*CREATE\s+TABLE\s+(IF\s+NOT\s+EXISTS\s+)?(""[^""]+""|\[[^\]]+\]|`[^`]+`|\S+?)(?=\s*\()", RegexOptions.IgnoreCase);
        var copy = create.Replace(sql, (temporary ? "CREATE TEMP TABLE " : "CREATE TABLE ") + "\"" + newTableName.Replace("\"", "\"\"") + "\"", 1);
        conn.Execute(copy);
    }
}
