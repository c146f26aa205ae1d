/*
 * Declares lookups that load SObject records by id, by mobile id or by query text, each optionally
 * limited to a field list or a result Type. Each lookup ends with an optional
 * SQLiteConnectionWithLock that defaults to null, so callers may supply their own connection.
 */
using System;
using System.Collections.Generic;
using SQLite;
using SeltaVo.Model;

namespace SeltaVo.Repository
{
    public interface IDataServiceUtilsAgent
    {
        SObject GetObjectFromId(string sobj, string id, ICollection<string> fields, Type result, SQLiteConnectionWithLock connectionOveride = null);
        SObject GetObjectFromId(string sobjType, string id, SQLiteConnectionWithLock connectionOveride = null);
        SObject GetObjectFromId(string sobj, string id, ICollection<string> fields, SQLiteConnectionWithLock connectionOveride = null);
        SObject GetObjectFromMobileId(string sobjType, string mobileId, SQLiteConnectionWithLock connectionOveride = null);
        SObject GetObjectFromMobileId(string sobj, string mobileId, ICollection<string> fields, SQLiteConnectionWithLock connectionOveride = null);
        SObject GetObjectFromMobileId(string sobj, string mobileId, ICollection<string> fields, Type result, SQLiteConnectionWithLock connectionOveride = null);
        IList<SObject> GetObjectsByQuery(string sobj, ICollection<string> fields, string query, SQLiteConnectionWithLock connectionOveride = null);
        IList<SObject> GetObjectsByQuery(string sobj, string query, SQLiteConnectionWithLock connectionOveride = null);
        /// <summary>
        /// Unlike the other lookups, returns a raw object array for one named field and accepts no
        /// connection override.
        /// </summary>
        object[] GetFieldValueFromSObjectIdRaw(string sobj, string id, string fieldname);
    }
}
