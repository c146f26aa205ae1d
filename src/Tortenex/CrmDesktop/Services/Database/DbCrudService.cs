/*
 * Reads rows of type T from SQLite through sqlite-net, either from a named table with optional
 * column filters or from T's mapped table with a LINQ predicate. Every read first checks that the
 * table exists and returns an empty list instead of querying when it does not. Each method uses
 * the connection passed in or, when that is null, the provider's SqliteConn, and none of them
 * closes or disposes it. The async variants run the same synchronous work on the thread pool.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using Tortenex.CrmDesktop.Services.Base;
using System.Threading.Tasks;
using SQLite;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Services.Interfaces;
using MelneDor.Common.Wrappers;

namespace Tortenex.CrmDesktop.Services.Database;

public class DbCrudService<T> : ServiceBase, IDbCrudService<T>, IService where T : class, new()
{
    private readonly IDbConnectionProvider _dbConnectionProvider;

    private readonly ILogWrapper _logWrapper;

    private const string _TABLENAME_ = "<TABLENAME>";

    private const string _selectAll = "SELECT * FROM <TABLENAME>";

    private const string _selectAllFiltered = "SELECT * FROM <TABLENAME> WHERE ";

    private const bool _closeCreatedConnections = false;

    public DbCrudService(IDbConnectionProvider DbConnectionProvider, ILogWrapper LogWrapper)
    {
        _dbConnectionProvider = DbConnectionProvider;
        _logWrapper = LogWrapper;
    }

    /// <summary>
    /// Passes a null connection so the read goes through the provider's connection.
    /// </summary>
    public Task<List<T>> LoadItems(string tableName, params (string columnName, object value)[] filters)
    {
        return LoadItems(tableName, null, filters);
    }

    public async Task<List<T>> LoadItems(string tableName, SQLiteConnection inputConnection = null, params (string columnName, object value)[] filters)
    {
        return await Task.Run(delegate
        {
            // The table name is inserted in double quotes with inner quotes doubled, so my"tbl
            // becomes "my""tbl"; the WHERE form is chosen only when at least one filter is given.
            string cmd = ((filters.Length != 0) ? _selectAllFiltered : _selectAll).Replace(_TABLENAME_, QuoteIdentifier(tableName));
            SQLiteConnection connection = CreateConnection(inputConnection);
            List<T> result = new List<T>();
            try
            {
                // Checks the table by the given name, not the table mapped from T.
                if (DoesTableExist(tableName, connection))
                {
                    result = connection.QueryFiltered<T>(cmd, filters);
                }
            }
            finally
            {
            }
            return result;
        });
    }

    public async Task<IList<T>> LoadItemsAsync(Expression<Func<T, bool>> predicate, SQLiteConnection inputConnection = null)
    {
        return await Task.Run(() => LoadItems(predicate, inputConnection));
    }

    public IList<T> LoadItems(Expression<Func<T, bool>> predicate, SQLiteConnection inputConnection = null)
    {
        SQLiteConnection connection = CreateConnection(inputConnection);
        IList<T> result = new List<T>();
        try
        {
            // This overload checks the table mapped from T rather than a named one.
            if (DoesTableExist(connection))
            {
                result = connection.GetMany(predicate);
            }
        }
        finally
        {
        }
        return result;
    }

    public bool DoesTableExist(SQLiteConnection inputConnection = null)
    {
        SQLiteConnection connection = CreateConnection(inputConnection);
        try
        {
            // GetTableInfo lists the table's columns, so an empty list means the table is absent;
            // any error is logged and also counts as absent.
            return connection.GetTableInfo<T>().Any();
        }
        catch (Exception e)
        {
            _logWrapper.WriteException("DoesTableExist", e);
        }
        finally
        {
        }
        return false;
    }

    public bool DoesTableExist(string table, SQLiteConnection inputConnection = null)
    {
        SQLiteConnection connection = CreateConnection(inputConnection);
        try
        {
            return connection.GetTableInfo(table).Any();
        }
        catch (Exception e)
        {
            _logWrapper.WriteException("DoesTableExist", e);
        }
        finally
        {
        }
        return false;
    }

    private SQLiteConnection CreateConnection(SQLiteConnection connection = null)
    {
        return connection ?? _dbConnectionProvider.SqliteConn;
    }

    private static string QuoteIdentifier(string name)
    {
        return "\"" + name?.Replace("\"", "\"\"") + "\"";
    }
}
