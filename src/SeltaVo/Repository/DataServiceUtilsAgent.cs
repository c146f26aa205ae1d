/*
 * Implements IDataServiceUtilsAgent by passing each call, with the same arguments, to the matching
 * static method of DataServiceUtilsWorker, and adds no logic of its own. As the default agent
 * installed by DataServiceUtils, it passes the worker's null and empty-list results through
 * unchanged. Because the worker methods are static, this instance layer is where calls can be
 * redirected.
 */
using SQLite;
using System;
using System.Collections.Generic;
using SeltaVo.Model;

namespace SeltaVo.Repository
{
    /// <summary>
    /// this class is  a simple pass through to DataServiceUtilsWorker
    /// This layer enables the DataServiceUtils class to be easily mocked by unit test harness agents and delivering clean data back for testing.
    /// </summary>
    public class DataServiceUtilsAgent : IDataServiceUtilsAgent
    {

        /// <summary>
        /// Passes the explicit result type through, including null, which the worker replaces with
        /// the model type for the object.
        /// </summary>
        public SObject GetObjectFromId(string sobj,
			                                  string id,
			                                  ICollection<string> fields,
			                                  Type result,
			                                  SQLiteConnectionWithLock connectionOveride = null)
        {
            return DataServiceUtilsWorker.GetObjectFromId(sobj, id, fields, result, connectionOveride);
        }

        /// <summary>
        /// The worker fills in every described field for the object.
        /// </summary>
        public SObject GetObjectFromId(string sobjType, string id, SQLiteConnectionWithLock connectionOveride = null)
        {
            return DataServiceUtilsWorker.GetObjectFromId(sobjType, id, connectionOveride);
        }

        /// <summary>
        /// The worker resolves the model type from the object name.
        /// </summary>
        public SObject GetObjectFromId(string sobj, string id, ICollection<string> fields, SQLiteConnectionWithLock connectionOveride = null)
        {
            return DataServiceUtilsWorker.GetObjectFromId(sobj, id, fields, connectionOveride);
        }

        /// <summary>
        /// The worker selects every described field before it matches on mobile id.
        /// </summary>
        public SObject GetObjectFromMobileId(string sobjType, string mobileId, SQLiteConnectionWithLock connectionOveride = null)
        {
            return DataServiceUtilsWorker.GetObjectFromMobileId(sobjType, mobileId, connectionOveride);
        }

        /// <summary>
        /// The worker resolves the model type from the object name for this lookup.
        /// </summary>
        public SObject GetObjectFromMobileId(string sobj,
			                                        string mobileId,
			                                        ICollection<string> fields,
			                                        SQLiteConnectionWithLock connectionOveride = null)
        {
            return DataServiceUtilsWorker.GetObjectFromMobileId(sobj, mobileId, fields, connectionOveride);

        }

        /// <summary>
        /// Passes a caller-chosen result type through to the mobile id lookup.
        /// </summary>
        public SObject GetObjectFromMobileId(string sobj,
			                                        string mobileId,
			                                        ICollection<string> fields,
			                                        Type result,
			                                        SQLiteConnectionWithLock connectionOveride = null)
        {
            return DataServiceUtilsWorker.GetObjectFromMobileId(sobj, mobileId, fields, result, connectionOveride);
        }

        /// <summary>
        /// The worker returns an empty list, not null, for a blank object name, a blank query or an
        /// unknown model type.
        /// </summary>
        public IList<SObject> GetObjectsByQuery(string sobj,
			                                           ICollection<string> fields,
			                                           string query,
			                                           SQLiteConnectionWithLock connectionOveride = null)
        {
            return DataServiceUtilsWorker.GetObjectsByQuery(sobj, fields, query, connectionOveride);
        }

        /// <summary>
        /// The worker returns null when the object name is blank or has no describe result.
        /// </summary>
        public IList<SObject> GetObjectsByQuery
			(string sobj, string query, SQLiteConnectionWithLock connectionOveride = null)
        {
            return DataServiceUtilsWorker.GetObjectsByQuery(sobj, query, connectionOveride);
        }

        /// <summary>
        /// Returns one raw row, or null when the worker finds no usable row.
        /// </summary>
        public object[] GetFieldValueFromSObjectIdRaw(string sobj, string id, string fieldname)
        {
            return DataServiceUtilsWorker.GetFieldValueFromSObjectIdRaw(sobj, id, fieldname);
        }

    }
}
