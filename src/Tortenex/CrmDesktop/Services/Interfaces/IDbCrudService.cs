using SQLite;
using Tortenex.CrmDesktop.Common.Interfaces;
using System.Linq.Expressions;
using Common.Models.Settings;

namespace Tortenex.CrmDesktop.Services.Interfaces
{
    /// <summary>
    /// Contract for loading rows of T from SQLite. Overloads that take an optional connection let
    /// callers reuse an open connection; passing null leaves the implementation to supply its own.
    /// C# overload resolution matters here: a call with only a table name and tuple filters binds
    /// to the first LoadItems, not the one with a connection parameter.
    /// </summary>
    public interface IDbCrudService<T> : IService
    {
        /// <summary>
        /// Loads items from the specified database table, optionally filtering by a column value.
        /// </summary>
        /// <param name="filters">
        /// An optional list of filters to apply when loading items.
        /// </param>
        /// <returns>
        /// A task that represents the asynchronous load operation. The result contains the list of loaded items.
        /// </returns>
        /// <remarks>
        /// This version establishes its own database connection.
        /// </remarks>
        Task<List<T>> LoadItems(string tableName, params (string columnName, object value)[] filters);

        /// <summary>
        /// Loads items from the specified database table, optionally filtering by a column value.
        /// </summary>
        /// <param name="filters">
        /// An optional list of filters to apply when loading items.
        /// </param>
        /// <returns>
        /// A task that represents the asynchronous load operation. The result contains the list of loaded items.
        /// </returns>
        /// <remarks>
        /// This version accepts an existing database connection.
        /// </remarks>
        Task<List<T>> LoadItems(string tableName, SQLiteConnection inputConnection = null, params (string columnName, object value)[] filters);

        /// <summary>
        /// Loads items from the database based on a predicate
        /// </summary>
        /// <param name="predicate">Predicate filter for the query. Example: exp =&gt; exp.tableId = tableId</param>
        /// <returns>A list of items</returns>
        Task<IList<T>> LoadItemsAsync(Expression<Func<T, bool>> predicate, SQLiteConnection inputConnection = null);


        /// <summary>
        /// Loads items from the database based on a predicate
        /// </summary>
        /// <param name="predicate">Predicate filter for the query. Example: exp =&gt; exp.tableId = tableId</param>
        /// <returns>A list of items</returns>
        IList<T> LoadItems(Expression<Func<T, bool>> predicate, SQLiteConnection inputConnection = null);

    }
}
