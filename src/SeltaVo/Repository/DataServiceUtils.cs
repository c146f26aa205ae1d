/*
 * Exposes static lookup helpers over the local SQLite store and forwards every call, with its
 * arguments unchanged, to one swappable agent held in a static field. The default agent is
 * DataServiceUtilsAgent. An agent set through SetAgent_OnlyUsedByUnitTestModule serves all later
 * calls in the process, because the field is static. The overloads differ only in whether select
 * fields, a result type or a connection are supplied.
 */
using System;
using System.Collections.Generic;
using SQLite;
using SeltaVo.Metadata;
using SeltaVo.Repository;
using SeltaVo.Model;

namespace SeltaVo.Repository
{
    /// <summary>
    /// This class is responsible for maintaing the clean room for all data calls to the local SQLite DB via static method calls. 
    /// It provides these methods as virtual invokables and delegates them to an instance of IDataServiceUtilsAgent.
    /// This enables the DataServiceUtils class to be easily mocked by unit test harness agents and deliver clen data back for testing.
    /// </summary>
    public class DataServiceUtils
    {

        /// <summary>
        /// One agent is shared by the whole process, and reads and writes to it are not
        /// synchronised.
        /// </summary>
        private static IDataServiceUtilsAgent _agent = new DataServiceUtilsAgent();

        /// <summary>
        /// This is the single indirection point, so changing the agent changes the behaviour of
        /// every method below.
        /// </summary>
        private static IDataServiceUtilsAgent toAgent()
        {
            return _agent;
        }

        /// <summary>
        /// The replacement stays in place until it is set again. It must not be null, because every
        /// static method calls through it directly.
        /// </summary>
        public static void SetAgent_OnlyUsedByUnitTestModule(IDataServiceUtilsAgent unitTestAgent)
        {
            _agent = unitTestAgent;
        }

        /// <summary>
        /// The caller fixes both the selected fields and the model type that the result is mapped
        /// to.
        /// </summary>
        public static SObject GetObjectFromId(string sobj,
			                                  string id,
			                                  ICollection<string> fields,
			                                  Type result,
			                                  SQLiteConnectionWithLock connectionOveride = null)
        {
            return toAgent().GetObjectFromId(sobj, id, fields, result, connectionOveride);
        }

        /// <summary>
        /// Without a field list, the agent decides which fields are read.
        /// </summary>
        public static SObject GetObjectFromId(string sobjType, string id, SQLiteConnectionWithLock connectionOveride = null)
        {
            return toAgent().GetObjectFromId(sobjType, id, connectionOveride);
        }

        public static SObject GetObjectFromId(string sobj, string id, ICollection<string> fields, SQLiteConnectionWithLock connectionOveride = null)
        {
            return toAgent().GetObjectFromId(sobj, id, fields, connectionOveride);
        }

        /// <summary>
        /// Looks the record up by its mobile id instead of its id.
        /// </summary>
        public static SObject GetObjectFromMobileId(string sobjType, string mobileId, SQLiteConnectionWithLock connectionOveride = null)
        {
            return toAgent().GetObjectFromMobileId(sobjType, mobileId, connectionOveride);
        }

        public static SObject GetObjectFromMobileId(string sobj,
			                                        string mobileId,
			                                        ICollection<string> fields,
			                                        SQLiteConnectionWithLock connectionOveride = null)
        {
            return toAgent().GetObjectFromMobileId(sobj, mobileId, fields, connectionOveride);
        }

        /// <summary>
        /// Same as the fields overload, but the caller supplies the result type.
        /// </summary>
        public static SObject GetObjectFromMobileId(string sobj,
			                                        string mobileId,
			                                        ICollection<string> fields,
			                                        Type result,
			                                        SQLiteConnectionWithLock connectionOveride = null)
        {
            return toAgent().GetObjectFromMobileId(sobj, mobileId, fields, result, connectionOveride);
        }

        /// <summary>
        /// Here query is where-clause text for the object's table, not a full SQL statement.
        /// </summary>
        public static IList<SObject> GetObjectsByQuery(string sobj,
			                                           ICollection<string> fields,
			                                           string query,
			                                           SQLiteConnectionWithLock connectionOveride = null)
        {
            return toAgent().GetObjectsByQuery(sobj, fields, query, connectionOveride);
        }

        /// <summary>
        /// Without a field list, the agent decides the columns.
        /// </summary>
        public static IList<SObject> GetObjectsByQuery
			(string sobj, string query, SQLiteConnectionWithLock connectionOveride = null)
        {
            return toAgent().GetObjectsByQuery(sobj, query, connectionOveride);
        }

        /// <summary>
        /// Returns raw column values instead of a mapped SObject.
        /// </summary>
        public static object[] GetFieldValueFromSObjectIdRaw(string sobj, string id, string fieldname)
        {
            return toAgent().GetFieldValueFromSObjectIdRaw(sobj, id, fieldname);
        }
    }
}
