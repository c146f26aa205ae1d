/*
 * Reads a local SQLite store whose DescribeObject table holds a JSON description and a name for
 * each object, and turns query rows into dictionaries typed by those descriptions. Each public
 * method first calls CheckWMConn. That call fetches a pooled connection from the service-located
 * IDbConnectionProvider on first use and keeps it for the life of the instance. RunQueryOnWM runs
 * the given SQL under the connection lock and loads the description of the table behind the first
 * column. It then converts each column according to its field's type. Descriptions are cached per
 * instance, while object names sit in one static list shared by every instance.
 */
using Metadata.SeltaVo.Metadata.VaultObject;
using System.Collections.Generic;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Wrappers;
using System;
using SeltaVo.Metadata.Utilities;
using System.Linq;
using System.Globalization;
using SQLite;
using System.Threading.Tasks;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace MelneDor.Common.Applications.Data
{
    public class WMDataQuery : IWMDataQuery
    {
        private ILogWrapper _logWrapper;
        private SQLiteConnectionWithLock _wmConn;
        /// <summary>
        /// Static, so the names read by the first successful call are reused by all instances for
        /// the rest of the process.
        /// </summary>
        private static List<string> _sObjectNames;
        /// <summary>
        /// Per-instance cache with the default case-sensitive string comparer; it only ever
        /// receives non-null descriptions.
        /// </summary>
        private Dictionary<string, DescribeObjectResult> describeVObjectCache = new Dictionary<string, DescribeObjectResult>();

        public WMDataQuery(ILogWrapper logWrapper)
        {
            _logWrapper = logWrapper;
        }

        /// <summary>
        /// Returns null when no connection can be obtained, as does describeVObject for an empty
        /// name, an unknown object or a read error.
        /// </summary>
        public async Task<DescribeObjectResult> DescribeVObjectAsync(string VObjectName)
        {
            var success = await CheckWMConn();
            if (!success)
            {
                return null;
            }
            return describeVObject(VObjectName, _wmConn);
        }
        public async Task<List<string>> GetObjectNames()
        {
            var success = await CheckWMConn();
            if (!success)
            {
                return null;
            }
            return GetVObjectNames(_wmConn);
        }

        /// <summary>
        /// Item1 is false with a null list when no connection is available or when an exception
        /// escapes the row loop; otherwise Item1 is true and the list holds one dictionary per row.
        /// </summary>
        public async Task<Tuple<bool, List<Dictionary <string, object>>>> RunQueryOnWM(string qry)
        {
            List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();
            bool success = await CheckWMConn();
            if (!success)
            {
                return new Tuple<bool, List<Dictionary<string, object>>>(success, null);
            }

            try
            {
                SQLiteCommand txtCmd = _wmConn.CreateCommand(qry);
                // The lock is held for the whole read, including the describeVObject call, which
                // takes no lock of its own.
                using (_wmConn.Lock())
                using (SQLiteDataReader reader = txtCmd.ExecuteReader())
                {
                    // The table reported for column 0 selects the single description used to type
                    // every column of the result.
                    string objName = reader.GetTableName(0);
                    // A null description makes the Fields loop below throw, which the outer catch
                    // turns into (false, null).
                    DescribeObjectResult notebookObj = describeVObject(objName, _wmConn);

                    Dictionary<string, Field> fieldMap = new Dictionary<string, Field>();
                    foreach (Field f in notebookObj.Fields)
                    {
                        // A repeated field name makes Add throw, which also ends in the outer
                        // catch.
                        fieldMap.Add(f.Name, f);
                    }

                    while (reader.Read())
                    {
                        Dictionary<string, object> r = new Dictionary<string, object>();
                        for (int i = 0; i < reader.NumColumns; i++)
                        {
                            string col = reader.GetName(i);
                            Field f;
                            // Columns with no matching field in the description are left out of
                            // the row dictionary.
                            if (fieldMap.TryGetValue(col, out f))
                            {
                                try
                                {
                                    switch (f.Type)
                                    {
                                        case FieldType.Boolean:
                                            r.Add(col, reader.ValStringAsBool(i));
                                            break;
                                        case FieldType.Number:
                                            // For 9+ precision, we should load as long (except integers can still load as long)
                                            // BigInts in objects are not supported.
                                            if (f.Scale == 0)
                                            {
                                                // The value is tried first as Int32, then as Int64,
                                                // then as a decimal cast to long, which drops any
                                                // fraction, so 12.7 becomes 12.
                                                long? n = reader.VGetInt32(i);
                                                if (n == null)
                                                {
                                                    n = reader.VGetInt64(i);
                                                }

                                                if (n == null)
                                                {
                                                    var dec = reader.VGetDecimal(i, f.Scale);
                                                    if (dec != null)
                                                    {
                                                        n = (long)dec;
                                                    }
                                                }

                                                // Silliness because Newtonsoft Json.NET serialized integers < C# Int32.MaxValue into BigI
                                                // when the incoming type (i.e. - n) is a long versus an int (documented behavior
                                                // according to Newtonsoft docs, but incorrect (and not intuitive) nevertheless
                                                // for a given developer.
                                                if (f.Precision <= 9 && n != null)
                                                {
                                                    // A precision of 9 or less holds at most
                                                    // 999,999,999, which fits in an int; precision 9
                                                    // with 123456789 is stored as int, precision 12
                                                    // stays long. A null n goes to the else branch and
                                                    // the column is added as null.
                                                    r.Add(col, (int)n);
                                                }
                                                else
                                                {
                                                    r.Add(col, n);
                                                }
                                            }
                                            else
                                            {    
                                                // Below precision 15 the decimal comes from
                                                // VGetDecimal with the field's scale. At 15 and
                                                // above it is parsed from text with the invariant
                                                // culture, and NumberStyles.Any accepts forms such
                                                // as "1,234.50" or "1.5E3".
                                                if (f.Precision < 15)
                                                {
                                                    r.Add(col, reader.VGetDecimal(i, f.Scale));
                                                }
                                                else
                                                {
                                                    string val = reader.ValString(i); 
                                                    if (!string.IsNullOrEmpty(val))
                                                    {
                                                        // A parse failure throws into the inner catch, which
                                                        // drops only this column.
                                                        r.Add(col, decimal.Parse(val,NumberStyles.Any,CultureInfo.InvariantCulture));
                                                    }
                                                    else
                                                    {
                                                        // Null or empty text is stored as a null value
                                                        // rather than skipped, so the key is still present.
                                                        r.Add(col, null);
                                                    }
                                                }
                                            }        
                                            break;
                                        case FieldType.DateTime:
                                            r.Add(col, reader.VGetDateTime(i));
                                            break;
                                        case FieldType.Date:
                                            r.Add(col, reader.VGetDate(i));
                                            break;
                                        case FieldType.Time:
                                            // Time-only fields go through VGetTime, other time
                                            // fields keep the raw value; a null becomes an empty
                                            // string.
                                            r.Add(col, (f.IsTimeOnly ? reader.VGetTime(i) : reader.Val(i)) ?? string.Empty);
                                            break;
                                        default:
                                            // Every other field type keeps the raw value, with
                                            // null replaced by an empty string.
                                            r.Add(col, reader.Val(i) ?? string.Empty);
                                            break;            
                                    }
                                }
                                catch 
                                {
                                    // continue moves to the next column, so a failed conversion
                                    // omits one key while the row itself is still added.
                                    continue;
                                }
                            }
                        }

                        // A row is added even when none of its columns matched a field, giving an
                        // empty dictionary.
                        result.Add(r);
                    }

                    return new Tuple<bool, List<Dictionary<string, object>>>(true, result);
                }
            }
            catch
            {
                return new Tuple<bool, List<Dictionary<string, object>>>(false, null);
            }
        }
        private async Task<bool> CheckWMConn()
        {
            // Once a connection is held it is not checked again. A null from the provider leaves
            // _wmConn null, so the next call tries again.
            if (_wmConn != null)
            {
                return true;
            }

            var dbProvider = ServiceLocator.Current.GetInstance<IDbConnectionProvider>();
            _wmConn = dbProvider.GetPooledConnection(dbProvider.DbName);
            return _wmConn != null;
        }


        public string GetMetadataDBPath()
        {
            // The path comes from the provider's SqliteConn, not from _wmConn, and no connection
            // check is made first.
            var dbProvider = ServiceLocator.Current.GetInstance<IDbConnectionProvider>();
            return dbProvider.SqliteConn.DatabasePath;
        }


        /// <summary>
        /// An empty DescribeObject table caches an empty list, which is then returned on every
        /// later call without reading again.
        /// </summary>
        internal static List<string> GetVObjectNames(SQLiteConnectionWithLock conn)
        {
            // On an error partway through, nothing is cached and null is returned, so the next
            // call reads the names again.
            if (_sObjectNames == null)
            {
                try
                {
                    _sObjectNames = new List<string>();
                    using (conn.Lock())
                    {
                        SQLiteCommand sqliteCmd = conn.CreateCommand("select ObjectName from DescribeObject");
                        using (SQLiteDataReader reader = sqliteCmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                string objName = reader.ValString(0);
                                // Rows with a null or empty name are skipped.
                                if (!string.IsNullOrEmpty(objName))
                                {
                                    _sObjectNames.Add(objName);
                                }
                            }
                        }
                    }
                }
                catch (System.Exception)
                {
                    _sObjectNames = null;
                }
            }
            return _sObjectNames;
        }

        /// <summary>
        /// Runs its command without taking conn.Lock().
        /// </summary>
        private DescribeObjectResult describeVObject(string objectName, SQLiteConnectionWithLock conn)
        {
            if (string.IsNullOrEmpty(objectName))
            {
                return null;
            }

            // A cache hit returns before the patch below runs. The cached object is the same one
            // that was patched on first load, so it already carries the change.
            if (describeVObjectCache.ContainsKey(objectName))
            {
                return describeVObjectCache[objectName];
            }

            DescribeObjectResult description = null;
            try
            {
                string qry = "select Data from DescribeObject where ObjectName = ?";
                SQLiteCommand txtCmd = conn.CreateCommand(qry, objectName);
                using (SQLiteDataReader reader = txtCmd.ExecuteReader())
                {
                    // If several rows match, the last one read wins.
                    while (reader.Read())
                    {
                        description = SerializeUtility.MetaDeserializeJson<DescribeObjectResult>(reader.ValString(0));
                    }

                    // Warns both when no row matches and when the stored JSON deserializes to
                    // null.
                    if (description == null)
                    {
                        _logWrapper.Warn("VObject '" + objectName + "' not found.");
                    }
                }
            }
            catch (System.Exception ex)
            {
                // After an error the description stays null, so nothing is cached and the next
                // call reads the table again.
                _logWrapper.Error(ex);
            }

            try
            {
                if (!describeVObjectCache.ContainsKey(objectName) && description != null)
                {
                    describeVObjectCache.Add(objectName, description);
                }
            }
            catch { }

            // For inventory_monitoring__v, related_order__v is retyped as a lookup to order__v
            // with a fixed relationship name. The object changed is the one just cached, so the
            // change persists for later cache hits.
            if (objectName == "inventory_monitoring__v" && description != null)
            {
                var relatedOrder = description.Fields.FirstOrDefault(x => x.Name == "related_order__v");
                if (relatedOrder != null)
                {
                    relatedOrder.Type = FieldType.Lookup;
                    relatedOrder.ReferenceTo = "order__v";
                    relatedOrder.RelationshipOutboundName = "DummyRelationshipNameDontCopy";
                }
            }

            return description;
        }
    }
}
