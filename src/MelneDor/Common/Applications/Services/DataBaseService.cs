using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using System.Web;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.ThreadSafety;
using SQLite;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.DisplayFunctions;
using MelneDor.Common.Wrappers;
using SeltaVo.Model;

namespace MelneDor.Common.Applications.Services
{
    /// <summary>
    /// Thread-safe access to SQLite DB.
    /// </summary>
    public class DataBaseService : IDataBaseService
    {
        private ILogWrapper _logger;
        private SemaphoreSlim _connectionAcquisitionLock;
        
        public DataBaseService(ILogWrapper logger)
        {
            _logger = logger;
            // A 1/1 semaphore admits one holder at a time; nothing in this class waits on it.
            _connectionAcquisitionLock = new SemaphoreSlim(1, 1);
        }
        
        /// <summary>
        /// Null whenever MainDbConn is null, so callers must check before entering the lock.
        /// </summary>
        public ReaderWriterLockSlim MainDbLock => MainDbConn?.LockSlim;
        
        /// <summary>
        /// Resolved through the service locator on every read, so it follows the connection of
        /// whichever user is current.
        /// </summary>
        public SQLiteConnectionWithLock MainDbConn
        {
            get
            {
                // If there is no active user or the database doesn't exist, return null.
                // Fixes a shutdown bug when DBCommitTask queries the database after the user has logged off and similar.
                if (CommonServiceLocator.ServiceLocator.Current.GetInstance<ICommonFolderPathProvider>().UserIdentifier.IsNothing(true))
                {
                    return null;
                }
                // Reached only when a user identifier is present; the provider's connection is
                // returned as is.
                return CommonServiceLocator.ServiceLocator.Current.GetInstance<IDbConnectionProvider>().SqliteConn;
            }
        }
        
        /// <summary>
        /// Make DB query and get results with given conn
        /// </summary>
        /// <param name="conn">given database connection</param>
        /// <param name="qry">query string</param>
        /// <param name="obj">object type</param>
        /// <returns></returns>
        public IEnumerable<SObject> QueryVObject(SQLiteConnectionWithLock conn, string qry, string obj)
        {
            try
            {
                // An empty query or object name yields null, not an empty sequence, so callers
                // must check for null.
                if (string.IsNullOrEmpty(qry) || string.IsNullOrEmpty(obj))
                {
                    return null;
                }
                // The conn argument is not used on this path; the repository picks its own
                // connection.
                return SeltaVo.Repository.DataServiceUtils.GetObjectsByQuery(obj, qry, null);
            }
            catch (Exception e)
            {
                // Failures are logged and turned into null, so a bad query and an empty argument
                // look the same to the caller.
                _logger.Error(e);
            }
            return null;
        }
        /// <summary>
        /// Approximate Object "Type" for the result from the sql statement
        /// </summary>
        /// <param name="qry"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public IEnumerable<Object> QueryObject(SQLiteConnectionWithLock conn, string qry, string obj)
        {
            try
            {
                if (string.IsNullOrEmpty(qry) || string.IsNullOrEmpty(obj))
                {
                    return null;
                }

                // Names with no known model type are rejected before any reflection work is done.
                if (SObjectBuilder.GetModelType(obj) == null)
                {
                    return null;
                }

                IEnumerable<SQLite.SQLiteConnection.ColumnInfo> fields = null;
                // The table layout is read under the read lock; the type is built afterwards,
                // outside the lock.
                using (conn.Lock(false))
                {
                    fields = conn.GetTableInfo(obj);
                }

                // Every call defines a new dynamic assembly holding one type named after the
                // object, so repeated calls build repeated types.
                TypeBuilder tb = getTypeBuilder(obj);

                foreach (var field in fields)
                {
                    // Every column becomes a string property whatever its SQLite type, so callers
                    // see text values only.
                    createProperty(tb, field.Name, typeof(string));
                }

                // CreateTypeInfo seals the builder, so all properties must be added before this
                // line.
                Type typeThisClass = tb.CreateTypeInfo().AsType();

                // The mapping comes from the generated type, so each result row is an instance of
                // that type with string properties.
                return Query(conn, qry, conn.GetMapping(typeThisClass));
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
            return null;
        }
        /// <summary>
        /// Run the database query
        /// </summary>
        /// <param name="conn">given database connection</param>
        /// <param name="qry">query string</param>
        /// <param name="map">table mapping type</param>
        /// <returns></returns>
        public IEnumerable<object> Query(SQLiteConnectionWithLock conn, string qry, TableMapping map)
        {
            return Query(conn, qry, map, new object[] { });
        }
        /// <summary>
        /// Run the database query
        /// </summary>
        /// <param name="conn">given database connection</param>
        /// <param name="qry">query string</param>
        /// <param name="map">table mapping type</param>
        /// <param name="args">parameters for the query</param>
        /// <returns></returns>
        public IEnumerable<object> Query(SQLiteConnectionWithLock conn, string qry, TableMapping map, object[] args)
        {
            // A null conn skips the lock, and the null-conditional below then gives null.
            using (conn?.Lock(false))
            {
                List<object> result = null;
                try
                {
                    // Any query error is swallowed and gives null, which callers cannot tell apart
                    // from a null connection.
                    result = conn?.Query(map, qry, args);
                }
                catch (Exception)
                {
                }
                return result;
            }
        }
        /// <summary>
        /// Run the database query
        /// </summary>
        /// <typeparam name="T">T which has to be new()</typeparam>
        /// <param name="conn">given database connection</param>
        /// <param name="qry">query string</param>
        /// <returns></returns>
        public IEnumerable<T> Query<T>(SQLiteConnectionWithLock conn, string qry) where T : new()
        {
            return Query<T>(conn, qry, new object[] { });
        }
        /// <summary>
        /// Run the database query to get the results with given database connection, query string and parameter objects. 
        /// This function locks database and converts the results to a list.
        /// </summary>
        /// <typeparam name="T">T which has to be new()</typeparam>
        /// <param name="conn">given database connection</param>
        /// <param name="qry">query string</param>
        /// <param name="args">parameters for the query</param>
        /// <returns></returns>
        public IEnumerable<T> Query<T>(SQLiteConnectionWithLock conn, string qry, object[] args) where T : new()
        {
            using (conn?.Lock(false))
            {
                try
                {
                    // ToList runs the query to the end while the lock is held; a lazy sequence
                    // would be read after the lock was released.
                    return conn?.Query<T>(qry, args)?.ToList();
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// Run the database query to get the results as a dictionary with given database connection, query string and parameter objects. 
        /// This function locks database and converts the results to a dictionary.
        /// </summary>
        /// <param name="conn">given database connection</param>
        /// <param name="qry">query string</param>
        /// <returns></returns>
        public List<Dictionary<String, String>> QueryAsDict(SQLiteConnectionWithLock conn, string qry)
        {
            List<Dictionary<String, String>> queryResults = new List<Dictionary<string, string>>();

            using (conn.Lock(false))
            {
                // The reader is disposed before the lock is released, so no statement is left open
                // outside the lock.
                using (SQLiteDataReader reader = conn.CreateCommand(qry).ExecuteReader(false))
                {
                    while (reader.Read())
                    {
                        int iterationsRequired = reader.NumColumns;
                        Dictionary<String, String> row = new Dictionary<string, string>();

                        for (int i = 0; i < iterationsRequired; i++)
                        {
                            // TryAdd keeps the first value when two columns share a name, for
                            // example two "Id" columns from a join.
                            row.TryAdd(reader.GetName(i), reader.VGetString(i));
                        }

                        queryResults.Add(row);
                    }
                    
                }
            }
            return queryResults;
        }
        /// <summary>
        /// Run the database query to get the results with given database connection, query string and parameter objects. 
        /// This function doesn't lock database and converts the results to a list.
        /// </summary>
        /// <typeparam name="T">T which has to be new()</typeparam>
        /// <param name="conn">given database connection</param>
        /// <param name="qry">query string</param>
        /// <returns></returns>
        public IEnumerable<T> QueryNoLock<T>(SQLiteConnectionWithLock conn, string qry) where T : new()
        {
            return QueryNoLock<T>(conn, qry, new object[] { });
        }
        /// <summary>
        /// Run the database query to get the results with given database connection, query string and parameter objects. 
        /// This function doesn't lock database and converts the results to a list.
        /// </summary>
        /// <typeparam name="T">T which has to be new()</typeparam>
        /// <param name="conn">given database connection</param>
        /// <param name="qry">query string</param>
        /// <param name="args">parameters for the query</param>
        /// <returns></returns>
        public IEnumerable<T> QueryNoLock<T>(SQLiteConnectionWithLock conn, string qry, object[] args) where T : new()
        {
            // No lock is taken; the caller must already hold the connection lock or accept
            // concurrent access.
            return conn?.Query<T>(qry, args)?.ToList();
        }

        /// <summary>
        /// Run the database query to get the first result with given database connection, query string and parameter objects. 
        /// This function doesn't lock database.
        /// </summary>
        /// <param name="conn">given database connection</param>
        /// <param name="qry">query string</param>
        /// <returns></returns>
        public T QueryScalarNoLock<T>(SQLiteConnectionWithLock conn, string qry)
        {
            return QueryScalarNoLock<T>(conn, qry, new object[] { });
        }
        /// <summary>
        /// Run the database query to get the first result with given database connection, query string and parameter objects. 
        /// This function doesn't lock database.
        /// </summary>
        /// <param name="conn">given database connection</param>
        /// <param name="qry">query string</param>
        /// <param name="args">parameters for the query</param>
        /// <returns></returns>
        public T QueryScalarNoLock<T>(SQLiteConnectionWithLock conn, string qry, object[] args)
        {
            // Unlike the locked queries, a null conn throws here and query errors propagate.
            return conn.ExecuteScalar<T>(qry, args);
        }
        /// <summary>
        /// Run the database query to get the first result with given database connection, query string and parameter objects. 
        /// This function locks database.
        /// </summary>
        /// <param name="conn">given database connection</param>
        /// <param name="qry">query string</param>
        /// <returns></returns>
        public T QueryScalar<T>(SQLiteConnectionWithLock conn, string qry, object[] args)
        {
            using (conn.Lock(false))
            {
                return conn.ExecuteScalar<T>(qry, args);
            }
        }
        /// <summary>
        /// Run the database query to get the first result with given database connection, query string and parameter objects. 
        /// This function locks database.
        /// </summary>
        /// <param name="conn">given database connection</param>
        /// <param name="qry">query string</param>
        /// <returns></returns>
        public T QueryScalar<T>(SQLiteConnectionWithLock conn, string qry)
        {
            return QueryScalar<T>(conn, qry, new object[] { });
        }
        /// <summary>
        /// Query the table for the given database connection and the given table name
        /// </summary>
        /// <typeparam name="T">T which has to be new()</typeparam>
        /// <param name="conn">given database connection</param>
        /// <param name="tableName">database table name</param>
        /// <returns></returns>
        public IEnumerable<T> QueryTable<T>(SQLiteConnectionWithLock conn, string tableName) where T : new()
        {
            // If the table name is empty or the table doesn't exist, return null.
            if (string.IsNullOrEmpty(tableName) || !DoesTableExist(conn, tableName))
            {
                return null;
            }
            // The table name is joined into the SQL without quoting; the existence check above
            // only rules out names that are not tables.
            return Query<T>(conn, "SELECT * FROM " + tableName, new object[] { });
        }
        /// <summary>
        /// Get the table information for the given table with data.
        /// </summary>
        /// <typeparam name="T">T which has to be new()</typeparam>
        /// <param name="conn">given database connection</param>
        /// <returns></returns>
        public IEnumerable<T> Table<T>(SQLiteConnectionWithLock conn) where T : new()
        {
            try
            {
                using (conn.Lock(false))
                {
                    // ToList materialises the rows inside the lock; errors, including a null conn,
                    // give null.
                    return conn?.Table<T>().ToList();
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        ///  Create sqlite command for the given database connection and parameters
        /// </summary>
        /// <param name="conn">given database connection</param>
        /// <param name="qry">query string</param>
        /// <param name="args">parameters for the query</param>
        /// <returns></returns>
        public SQLiteCommand CreateCommand(SQLiteConnectionWithLock conn, string qry, params object[] args)
        {
            // The command is only created, not run, so locking is left to whoever executes it.
            return conn.CreateCommand(qry, args);
        }
        /// <summary>
        /// Excute the query with the given database connection and parameter objects without locking database
        /// </summary>
        /// <param name="conn">given database connection</param>
        /// <param name="qry">query string</param>
        /// <param name="args">parameters for the query</param>
        /// <returns></returns>
        public int ExecuteNonQueryNoLock(SQLiteConnectionWithLock conn, string qry, object[] args)
        {
            return CreateCommand(conn, qry, args).ExecuteNonQuery();
        }
        /// <summary>
        /// Excute the query with the given database connection and parameter objects without locking database
        /// </summary>
        /// <param name="conn">given database connection</param>
        /// <param name="qry">query string</param>
        /// <returns></returns>
        public int ExecuteNonQueryNoLock(SQLiteConnectionWithLock conn, string qry)
        {
            return ExecuteNonQueryNoLock(conn, qry, new object[] { });
        }
        /// <summary>
        /// Run the query with given database connection and parameter objects
        /// </summary>
        /// <param name="conn">given database connection</param>
        /// <param name="qry">query string</param>
        /// <param name="args">parameters for the query</param>
        /// <returns></returns>
        public int ExecuteNonQuery(SQLiteConnectionWithLock conn, string qry, object[] args)
        {
            // A null connection returns -1, a value ExecuteNonQuery never reports, so callers can
            // tell it from zero rows.
            if (conn is null)
                return -1;
            
            // A write lock is taken because the statement may change data.
            using (conn.Lock(true))
            {
                return CreateCommand(conn, qry, args).ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Run the query with given database connection and parameter objects
        /// </summary>
        /// <param name="conn">given database connection</param>
        /// <param name="qry">query string</param>
        /// <returns></returns>
        public int ExecuteNonQuery(SQLiteConnectionWithLock conn, string qry)
        {
            return ExecuteNonQuery(conn, qry, new object[] { });
        }
        /// <summary>
        /// Run the given list of queries with object parameters at one transaction
        /// </summary>
        /// <param name="cmds">list of the queires</param>
        public void ExecuteNonQuerysInBulk(List<SQLiteCommand> cmds)
        {
            // Null or empty input does nothing, and no transaction is opened.
            if (cmds == null || cmds.Count == 0) return;
            
            // All commands are assumed to share the first command's connection; only that
            // connection is locked and used for the transaction.
            SQLiteConnectionWithLock connWithLock = cmds[0].Conn as SQLiteConnectionWithLock;
            
            if (connWithLock is null)
                return;

            using (connWithLock.Lock(true))
            {
                try
                {
                    connWithLock.BeginTransaction();
                    foreach (SQLiteCommand cmd in cmds)
                    {
                        try
                        {
                            // A failing command is logged and skipped, so the remaining commands
                            // still run and commit together.
                            cmd.ExecuteNonQuery();
                        }
                        catch (SQLiteException ex)
                        {
                            // Constraint violations are logged only as duplicate IDs, without the
                            // exception.
                            if (ex.Result == SQLite3.Result.Constraint)
                            {
                                _logger.Error("Duplicate ID found", false);
                            }
                        }
                        catch (Exception e)
                        {
                            _logger.Error(e);
                        }
                    }
                    connWithLock.Commit();
                }
                catch
                {
                    // Rollback runs only when Begin or Commit itself throws, because per-command
                    // errors are already caught above.
                    connWithLock.Rollback();
                }
            }
        }
        /// <summary>
        /// Begins the database transaction for the given database connect
        /// </summary>
        /// <param name="conn"></param>
        public void BeginTransaction(SQLiteConnectionWithLock conn)
        {
            // This takes no lock; the caller must hold the write lock until Commit or Rollback.
            conn.BeginTransaction();
        }

        /// <summary>
        /// Commits the database transaction for the given database connect
        /// </summary>
        /// <param name="conn"></param>
        public void Commit(SQLiteConnectionWithLock conn)
        {
            conn.Commit();
        }
        /// <summary>
        /// Rollbacks the database transaction for the given database connect
        /// </summary>
        /// <param name="conn"></param>
        public void Rollback(SQLiteConnectionWithLock conn)
        {
            conn.Rollback();
        }
        /// <summary>
        /// This uses the same check as DoesTableExist but without the read lock; the caller must
        /// hold it.
        /// </summary>
        public bool DoesTableExistNoLock(SQLiteConnectionWithLock conn, string tableName)
        {
            try
            {
                IEnumerable<SQLite.SQLiteConnection.ColumnInfo> fields = conn?.GetTableInfo(tableName);
                // A missing table gives an empty column list, not an exception, so Any() is the
                // real existence test.
                return fields != null && fields.Any();
            }
            catch (Exception)
            {
                // doesn't exist
            }
            return false;
        }
        /// <summary>
        /// Check if the given database connection, the given table name exists 
        /// </summary>
        /// <param name="conn"></param>
        /// <returns></returns>
        public bool DoesTableExist<T>(SQLiteConnectionWithLock conn)
        {
            // This uses the mapped table name of T, which can differ from the class name when
            // attributes rename it.
            var tableName = conn.GetMapping<T>().TableName;
            return DoesTableExist(conn, tableName);
        }
        /// <summary>
        /// Check if the given database connection, the given table name exists 
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public bool DoesTableExist(SQLiteConnectionWithLock conn, string tableName)
        {
            try
            {
                IEnumerable<SQLite.SQLiteConnection.ColumnInfo> fields = null;
                // using on null is legal in C#, so a null conn skips the lock and reports false.
                using(conn?.Lock(false)) {
                    fields = conn?.GetTableInfo(tableName);
                }
                return fields != null && fields.Any();
            }
            catch (Exception)
            {
                // doesn't exist
            }
            return false;
        }
        /// <summary>
        /// Check if the table has data
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public bool DoesTableHasData(SQLiteConnectionWithLock conn, string tableName)
        {
            try
            {
                // Double quotes inside the name are doubled, so a name such as a"b is read as one
                // quoted identifier.
                string query = $"select * from \"{tableName?.Replace("\"", "\"\"")}\" limit 1";
                // Only one row is fetched, so the check costs the same on large tables.
                IEnumerable<SObject> tableDetails = Query<SObject>(conn, query);
                if (tableDetails == null || !tableDetails.Any())
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error("DoesTableHasData throws exception " + ex.Message, false);
                return false;
            }
        }
        /// <summary>
        /// Check if the table has the given column in the given table and database connection.
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public bool DoesTableColumnExist(SQLiteConnectionWithLock conn, string tableName, string columnName)
        {
            try
            {
                IEnumerable<SQLite.SQLiteConnection.ColumnInfo> fields = null;
                
                using(conn?.Lock(false)) {
                   fields = conn?.GetTableInfo(tableName);
                }
                 
                // Column names are compared with IsSameAs, not with ==.
                if ((fields == null) || (!fields.Any(x => x.Name.IsSameAs(columnName))))
                {
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                // doesn't exist
            }
            return false;
        }
        /// <summary>
        /// Creates a sqlite table with the given type.
        /// </summary>
        /// <param name="type">sqlite table type</param>
        /// <returns></returns>
        public bool CreateTable(SQLiteConnectionWithLock conn, System.Type type)
        {
            bool flag = false;
            try
            {
                // Only a read lock is held even though CreateTable changes the schema.
                using (conn.Lock(false))
                {
                    // The result is true only when CreateTable reports a value above zero; errors
                    // give false.
                    flag = conn.CreateTable(type) > 0;
                }
            }
            catch (Exception)
            {
                flag = false;
            }
            return flag;
        }
        /// <summary>
        /// creates a sqlite table with the given type T if it doesn't exist.
        /// </summary>
        /// <typeparam name="T">T table type</typeparam>
        /// <returns></returns>
        public bool CreateTableIfNotExists<T>(SQLiteConnectionWithLock conn)
        {
            // This relies on CreateTable leaving an existing table in place, which sqlite-net
            // does.
            return CreateTable(conn, typeof(T));
        }
        /// <summary>
        /// Truncates the given table with the given database connection.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="conn"></param>
        /// <returns></returns>
        public bool TruncateTable<T>(SQLiteConnectionWithLock conn)
        {
            bool flag = false;
            // GetMapping is called before the null check, so a null conn throws here and the check
            // below never sees null.
            TableMapping mapping = conn.GetMapping<T>();
            if (conn != null)
            {
                // DELETE removes all rows but keeps the table and its schema; the result is true
                // even if nothing was deleted.
                ExecuteNonQuery(conn, "DELETE FROM " + mapping?.TableName);
                flag = true;
            }
            return flag;
        }
        private TypeBuilder getTypeBuilder(string typeSignature)
        {
            // The type gets its own run-only assembly named after it, which cannot be saved to
            // disk.
            AssemblyName assemblyName = new AssemblyName(typeSignature);
            AssemblyBuilder assemblyBuilder = AssemblyBuilder.DefineDynamicAssembly(
                assemblyName,
                AssemblyBuilderAccess.Run);
            ModuleBuilder moduleBuilder = assemblyBuilder.DefineDynamicModule("MainModule");

            TypeBuilder tb = moduleBuilder.DefineType(
              typeSignature,
              TypeAttributes.Public |
              TypeAttributes.AutoClass |
              TypeAttributes.AnsiClass |
              TypeAttributes.BeforeFieldInit, null);

            // A public parameterless constructor is needed so the query mapper can create rows.
            tb.DefineDefaultConstructor(MethodAttributes.Public);

            return tb;

        }

        private void createProperty(TypeBuilder tb, string propertyName, System.Type propertyType)
        {
            // The backing field is the property name with a leading underscore, for example Name
            // is stored in _Name.
            FieldBuilder fieldBuilder = tb.DefineField("_" + propertyName, propertyType, FieldAttributes.Private);

            PropertyBuilder propertyBuilder = tb.DefineProperty(propertyName, System.Reflection.PropertyAttributes.HasDefault, propertyType, null);
            // get_/set_ names with SpecialName make the methods real property accessors that
            // reflection can find.
            MethodBuilder getPropertyMethodBuilder = tb.DefineMethod("get_" + propertyName, MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.HideBySig, propertyType, Type.EmptyTypes);
            ILGenerator getIl = getPropertyMethodBuilder.GetILGenerator();

            getIl.Emit(OpCodes.Ldarg_0);
            getIl.Emit(OpCodes.Ldfld, fieldBuilder);
            getIl.Emit(OpCodes.Ret);

            MethodBuilder setPropertyMethodBuilder = tb.DefineMethod("set_" + propertyName, MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.HideBySig, null, new[] { propertyType });

            ILGenerator setIl = setPropertyMethodBuilder.GetILGenerator();
            // Both labels fall through in order, so the setter only stores the value and returns.
            Label modifyProperty = setIl.DefineLabel();
            Label exitSet = setIl.DefineLabel();

            setIl.MarkLabel(modifyProperty);
            setIl.Emit(OpCodes.Ldarg_0);
            setIl.Emit(OpCodes.Ldarg_1);
            setIl.Emit(OpCodes.Stfld, fieldBuilder);

            setIl.Emit(OpCodes.Nop);
            setIl.MarkLabel(exitSet);
            setIl.Emit(OpCodes.Ret);

            propertyBuilder.SetGetMethod(getPropertyMethodBuilder);
            propertyBuilder.SetSetMethod(setPropertyMethodBuilder);


        }

        #region Functions

        #region InformationFunctions
        /// <summary>
        /// Checks whether the given table exists for the given database connection.
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public bool IsTableExisting(SQLiteConnection conn, string tableName)
        {
            // This uses a plain connection with no lock, and the command is not disposed here.
            SQLiteCommand cmd = conn.CreateCommand();
            bool TableExists = false;

            cmd.CommandText = "select name from SQLITE_MASTER where (tbl_name = ?) and type ='table'";
            // The name is bound as a parameter, so quotes in it do not change the SQL.
            cmd.Bind(tableName);
            using (SQLiteDataReader rdr = cmd.ExecuteReader(false))
            {
                while (rdr.Read())
                {
                    TableExists = true;
                    break;
                }
               
            }
            return TableExists;
        }
        #endregion InformationFunctions


        #endregion Functions
    }
}
