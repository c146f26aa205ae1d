/*
 * Keeps SObject records in a private in-memory SQLite database. Setting ObjectName, or adding a
 * child or parent service, creates the matching table if it is missing, and each added child or
 * parent is switched onto this service's connection. Save deletes, inserts or updates a record
 * depending on IsDeleted and whether its id already exists, then does the same for its children in
 * the given relationships through the child services' Insert and Update. The insert and update
 * overrides build parameterized SQL from ToBufferValues and set the status columns, while delete
 * removes by id or mobile id and cascades to children. CloneDataServce copies a service's settings
 * and tree into new in-memory services, and CleanUp disposes the connection.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using SeltaVo.Database;
using SeltaVo.Model;
using SeltaVo.Utils;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Utilities;


namespace SeltaVo.Repository
{
    public class InMemoryDataService: DataService
    {
        /// <summary>
        /// The connection this instance opened. It is kept here so CleanUp can dispose it even
        /// after SQLConnection has been changed.
        /// </summary>
        SQLiteConnectionWithLock _conn;

        /// <summary>
        /// Counts tables in sqlite_master whose name matches the bound parameter, so the result is
        /// 0 when the table is absent.
        /// </summary>
        private const string TableExistsQry = "SELECT Count() FROM sqlite_master WHERE type='table' AND name=?;";
        /// <summary>
        /// string.Format fills in the table name, and the id is bound as a parameter.
        /// </summary>
        private const string RecordExistsQry = "Select Count() FROM {0} Where id = ?;";
        /// <summary>
        /// Resolved when the service is created. Used to check whether a table has the IsDeleted or
        /// mobile_id__v column before those columns are written or matched.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public InMemoryDataService()
            : base()
        {
            // A ":memory:" database lives only as long as this connection, and every new instance
            // gets its own empty database.
            _conn = new SQLiteConnectionWithLock(new SQLiteConnectionString(":memory:", false), default);
            this.SQLConnection = _conn;
        }

        #region public override methods
        public override string ObjectName
        {
            get
            {
                return base.ObjectName;
            }
            set
            {
                base.ObjectName = value;
                // The table is created when the name is assigned, so ObjectName must be set before
                // any record of that type is saved.
                CheckSObjectSchema(value);
            }
        }
        #endregion

        /// <summary>
        /// Runs the table-exists count under the connection lock and creates the table with
        /// DatabaseFunc.createTable only when the count is 0. A repeated call finds count 1 and
        /// returns without changes.
        /// </summary>
        private void CheckSObjectSchema(string SObjName)
        {
            string qry = TableExistsQry;
            int result = 0;
            using (SQLConnection.Lock())
            {
                result = this.SQLConnection.CreateCommand(qry, SObjName).ExecuteScalar<int>();
            }
            if(0 < result)
            {
                return;
            }


            DatabaseFunc.createTable(SObjName, this.SQLConnection);
        }

        #region override methods
        public override void AddChild(string key, IDataService child)
        {
            base.AddChild(key, child);
            // The child is changed only if the base actually holds it under this key afterwards.
            // It then shares this connection, and its table is created in this database.
            if(_children.ContainsKey(key))
            {
                child.SQLConnection = this.SQLConnection;
                CheckSObjectSchema(child.ObjectName);
            }
        }

        public override void AddParent(string key, IDataService parent)
        {
            base.AddParent(key, parent);
            // Same rule as AddChild: a parent held under the key is moved onto this connection,
            // and its table is created here.
            if(_parents.ContainsKey(key))
            {
                parent.SQLConnection = this.SQLConnection;
                CheckSObjectSchema(parent.ObjectName);
            }
        }

        /// <summary>
        /// Returns false if the record's delete fails or any child save fails. The return values of
        /// the parent's own insert and update are not checked, so those paths leave result true.
        /// </summary>
        public override bool Save(SObject sobject, ISet<string> relationships, SQLiteConnection conn)
        {
            bool result = true;
            bool allSaved = true;
            if (sobject.IsDeleted)
            {
                // result starts true, so this is simply the outcome of delete.
                result &= delete(conn, sobject);
            }
            else
            {
                //check sobject's existance
                if (string.IsNullOrEmpty(sobject.id))
                {
                    // insert gives the record a new mobile id when it has none.
                    insert(sobject, conn);
                }
                else
                {
                    // The existence check runs on SQLConnection, but the insert or update runs on
                    // the passed conn. Example: id "a1" with count 0 is inserted keeping "a1";
                    // with count 1 it is updated.
                    string qry = string.Format(RecordExistsQry, sobject.SObjName);
                    int cnt = 0;
                    using (SQLConnection.Lock())
                    {
                        cnt = this.SQLConnection.CreateCommand(qry, sobject.id).ExecuteScalar<int>();
                    }
                    if (0 == cnt)
                    {
                        insert(sobject, conn);
                    }
                    else
                    {
                        update(sobject, conn);
                    }
                }
            }

            // Children are processed only when the parent's own delete did not fail.
            if (result && relationships != null)
            {
                foreach (string key in relationships)
                {
                    foreach (var child in sobject.GetChild(key))
                    {
                        if (child.IsDeleted)
                        {
                            result = Delete(conn, child);
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(child.id))
                            {
                                result = ((DataService)_children[key]).Insert(conn, child);
                            }
                            else
                            {
                                string qry = string.Format(RecordExistsQry, child.SObjName);
                                int cnt = 0;
                                using (SQLConnection.Lock())
                                {
                                    cnt = this.SQLConnection.CreateCommand(qry, child.id).ExecuteScalar<int>();
                                }
                                if (0 == cnt)
                                {
                                    // Only a child whose id is not yet stored gets its
                                    // ReferenceField set to the parent's id before the insert.
                                    child.SetValue(_children[key].ReferenceField, sobject.id);
                                    result = ((DataService)_children[key]).Insert(conn, child);
                                }
                                else
                                {
                                    result = ((DataService)_children[key]).Update(conn, child);
                                }

                            }
                        }

                        // break leaves only this relationship's loop, and later relationships
                        // still run and overwrite result. allSaved keeps the failure, so Save
                        // still returns false.
                        if (false == result)
                        {
                            allSaved = false;
                            break;
                        }
                    }

                }
            }

            return result && allSaved;
        }

        /// <summary>
        /// Leaves IsNew_vod, IsChanged_vod and IsDeleted as insert and update wrote them.
        /// </summary>
        protected override void ClearStatusFlag(SObject sobject, ISet<string> relationships)
        {
            //nothing to do here
        }

        protected override int insert(SObject sobject, SQLiteConnection conn)
        {
            if(sobject is MAccount)
            {
                InvalidateAccountCacheing();
            }

            // The new id is stored on the object itself, so the caller sees the id the row was
            // written with.
            if(string.IsNullOrEmpty(sobject.id))
            {
                sobject.id = SObject.GetNewMobileID();
            }

            StringBuilder qrySB = new StringBuilder("Insert into ").Append(sobject.SObjName).Append("(");
            StringBuilder valuesSB = new StringBuilder(" values (");

            var bufferValues = this.ToBufferValues(sobject, false);

            // Status flags are stored as the strings "true" and "false", and id and mobile_id__v
            // always come from the object.
            bufferValues["IsNew_vod"] = "true";
            bufferValues["IsChanged_vod"] = "false";
            bufferValues["IsDeleted"] = "false";
            bufferValues["id"] = sobject.id;
            bufferValues["mobile_id__v"] = sobject.mobile_id__v;
            if (false == string.IsNullOrEmpty(sobject.object_type__v))
            {
                // When object_type__v equals this literal, the column is left out of the row. Any
                // other non-empty value is written.
                if (sobject.object_type__v != "012000000000000AAA")
                {
                    bufferValues["object_type__v"] = sobject.object_type__v;
                }
                else
                {
                    bufferValues.Remove("object_type__v");
                }
            }

            RemoveObjectTypeFromBufferIfNecessary(sobject.SObjName, bufferValues);

            var cmd = conn.CreateCommand();
            int seq = 1;
            foreach (var entry in bufferValues)
            {
                // Null values are skipped and seq advances only for bound values, so placeholders
                // stay consecutive. For example, two non-null entries give "(col1,col2) values
                // (:1,:2)".
                if (entry.Value != null)
                {
                    if (1 != seq)
                    {
                        qrySB.Append(",");
                        valuesSB.Append(",");
                    }

                    qrySB.Append(DBUtils.Esc(entry.Key));
                    valuesSB.Append(":").Append(seq);
                    cmd.Bind(":" + seq.ToString(), entry.Value);

                    seq++;
                }
            }

            valuesSB.Append(")");
            qrySB.Append(")").Append(valuesSB.ToString());

            cmd.CommandText = qrySB.ToString();
            // Returns the number of rows affected.
            return cmd.ExecuteNonQuery();
        }

        protected override int update(SObject sobject, SQLiteConnection conn)
        {
            StringBuilder qrySB = new StringBuilder("Update ").Append(sobject.SObjName).Append(" set ");
            // Unlike insert, null values are bound here too, so a null field clears its column.
            var bufferValues = this.ToBufferValues(sobject, true);

            bufferValues["IsChanged_vod"] = "true";
            // IsDeleted is reset only when the table defines that column.
            if (_metadataProvider.DoesFieldExist(sobject.SObjName, "IsDeleted"))
            {
                bufferValues["IsDeleted"] = "false";
            }

            var cmd = conn.CreateCommand();

            int seq = 1;
            foreach(var entry in bufferValues)
            {
                if(1 != seq)
                {
                    qrySB.Append(",");
                }

                qrySB.Append(DBUtils.Esc(entry.Key)).Append("=:").Append(seq);
                cmd.Bind(":" + seq.ToString(), entry.Value);
                seq++;
            }

            // The id takes the next parameter number, with an empty string when id is null.
            qrySB.Append(" where id = :").Append(seq);
            cmd.Bind(":" + seq.ToString(), sobject.id ?? string.Empty);
            // Ids longer than 20 characters also match mobile_id__v by reusing the same parameter.
            // For example, three fields use :1 to :3, and then "where id = :4 or mobile_id__v =
            // :4".
            if (sobject != null && !string.IsNullOrEmpty(sobject.id) && sobject.id.Length > 20
                 && _metadataProvider.DoesFieldExist(sobject.SObjName, "mobile_id__v"))
            {
                qrySB.Append(" or mobile_id__v = :").Append(seq);
            }

            cmd.CommandText = qrySB.ToString();
            return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns true when there is nothing to delete: no connection, no object, or an empty id.
        /// Returns false only when SQLite throws, after logging the error.
        /// </summary>
        protected override bool delete(SQLiteConnection conn, SObject sobject, ISet<string> allIds = null)
        {
            if(conn == null || sobject == null)
            {
                return true;
            }

            if (null == sobject || string.IsNullOrEmpty(sobject.id))
            {
                return true;
            }

            if (sobject is MAccount)
            {
                InvalidateAccountCacheing();
            }

            var cmd = conn.CreateCommand();

            try
            {
                // The id is placed in the SQL text as a quoted literal, so single quotes are
                // doubled.
                string escapedId = sobject.id.Replace("'", "''");
                if (sobject.id.Length > 20 &&
                    _metadataProvider.DoesFieldExist(sobject.SObjName, "mobile_id__v"))
                {
                    cmd.CommandText = $"DELETE from {sobject.SObjName} where id = '{escapedId}' or mobile_id__v = '{escapedId}'";
                }
                else
                {
                    cmd.CommandText = $"DELETE from {sobject.SObjName} where id = '{escapedId}'";
                }
                cmd.ExecuteNonQuery();

                // cascadeDelete fills the map with child table names and the ids to remove. Each
                // table is then cleared in one statement using an IN list built by
                // ToCommaSeperated.
                Dictionary<string, ISet<string>> childrenAndIds = new Dictionary<string, ISet<string>>();
                // cascade delete children
                cascadeDelete(conn, sobject.SObjName, sobject.id, sobject.mobile_id__v, cmd, childrenAndIds);
                foreach (var child in childrenAndIds.AsEnumerable())
                {
                    string childrenIdsString = childrenAndIds[child.Key].ToCommaSeperated();
                    // mobile_id__v is matched as well when any id in the set is longer than 20
                    // characters and the child table has that column.
                    if (child.Value.Any(x => x.Length > 20) && _metadataProvider.DoesFieldExist(child.Key, "mobile_id__v"))
                    {
                        cmd.CommandText = "DELETE from " + child.Key + " where id in " + childrenIdsString
                                            + " or mobile_id__v in " + childrenIdsString;
                    }
                    else
                    {
                        cmd.CommandText = "DELETE from " + child.Key + " where id in " + childrenIdsString;
                    }
                    cmd.ExecuteNonQuery();

                    
                }

            }
            catch (SQLiteException se)
            {
                // DELETEs that already ran in this method are not undone here.
                Service.Logger.Critical("Delete", se.Message + " " + sobject);
                return false;
            }            

            return true;
        }

        #endregion

        /// <summary>
        /// Disposing the connection discards every table held in this in-memory database.
        /// </summary>
        public void CleanUp()
        {
                _conn.Dispose();
                SQLConnection = null;
        }

        /// <summary>
        /// Recursively clones the settings and the child and parent services, but no data. Each
        /// clone opens its own database, and AddChild and AddParent then move every direct child
        /// and parent onto the new clone's connection.
        /// </summary>
        static public InMemoryDataService CloneDataServce(IDataService origSvc)
        {
            // Setting ObjectName in the initializer creates the table in the clone's database.
            var newSvc = new InMemoryDataService()
            {
                ObjectName = origSvc.ObjectName,
                Key = origSvc.Key,
                Query = origSvc.Query,
                ReadOnlyFieldsToSave = origSvc.ReadOnlyFieldsToSave,
                ReferenceField = origSvc.ReferenceField,
                SelectFields = origSvc.SelectFields,
                WhereClause = origSvc.WhereClause,
            };
            foreach(var child in origSvc.GetChildren())
            {
                var childSvc = CloneDataServce(child.Value);
                newSvc.AddChild(child.Key, childSvc);             
            }
            foreach(var parent in origSvc.GetParents())
            {
                var parentSvc = CloneDataServce(parent.Value);
                newSvc.AddParent(parent.Key, parentSvc);
            }

            return newSvc;
        }
    }
}
