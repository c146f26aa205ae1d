/*
 * Runs single-record and filtered lookups against the local SQLite store. Each lookup configures a
 * fresh, uncached IDataService from DataServiceFactory with an object name, select fields, a where
 * clause, bind variables and a result type, then executes it. Overloads without a field list take
 * every field in the object's metadata describe and delegate to the overloads that take fields,
 * which resolve the model type through SObjectBuilder. Bad input is reported by return value, not
 * by exception: null for single lookups, and an empty list or null for queries depending on the
 * overload. GetFieldValueFromSObjectIdRaw skips model mapping and returns one raw row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using SeltaVo.Metadata;
using SeltaVo.Repository;
using SeltaVo.Model;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;

namespace SeltaVo.Repository
{
    /// <summary>
    /// This class is responsible for division of logic for all data calls to the local SQLite DB. 
    /// </summary>
    public class DataServiceUtilsWorker
    {

        private static IMetadataProvider MetadataProvider => ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public static SObject GetObjectFromId
(string sobj,
 string id,
 ICollection<string> fields,
 Type result,
 SQLiteConnectionWithLock connectionOveride = null)
        {
            // A blank id or object name returns null before any query runs.
            if (string.IsNullOrEmpty(id) ||
                string.IsNullOrEmpty(sobj))
            {
                return null;
            }

            // A null result type falls back to the model type registered for the object; if none
            // is registered, the lookup returns null.
            if (result == null)
            {
                result = SObjectBuilder.GetModelType(sobj);
            }

            if (result == null)
            {
                return null;
            }

            // The unkeyed factory path gives a new instance on every call, so no configuration
            // carries over between lookups.
            IDataService ds = DataServiceFactory.GetInstance();
            ds.ObjectName = sobj;
            // The fields are copied into a new set, so duplicates collapse; a null fields
            // collection makes the HashSet constructor throw ArgumentNullException.
            ds.SelectFields = new HashSet<string>(fields);
            // An id longer than 20 characters is matched against both id and mobile_id__v through
            // the same bind variable :1. This happens when the column exists or the object is
            // listed in ConstantsAPI.NO_MOBILE_ID_OBJECTS. For example, an 18-character id checks
            // only id, while a 36-character id checks both columns.
            if (id.Length > 20
                && (MetadataProvider.DoesFieldExist(sobj, "mobile_id__v") || ConstantsAPI.NO_MOBILE_ID_OBJECTS.Contains(sobj)))
                ds.WhereClause = "id = :1 or mobile_id__v = :1";
            else
                ds.WhereClause = "id = :1";
            ds.ResultType = result;
            // Without an override, the data service keeps its own connection.
            if (connectionOveride != null)
            {
                ds.SQLConnection = connectionOveride;
            }
            ds.SetBindVariables(new List<object> { id });

            // If more than one row matches, only the first mapped object is returned.
            ds.Execute();
            IList<SObject> objs = ds.GetSObjects();
            if (objs.Count > 0)
                return objs[0];
            else
                return null;
        }

        // add implicit selectFields collection
        public static SObject GetObjectFromId(string sobjType, string id, SQLiteConnectionWithLock connectionOveride = null)
        {
            if (string.IsNullOrEmpty(sobjType))
            {
                return null;
            }
            // An object with no describe result returns null instead of querying with no fields.
            global::Metadata.SeltaVo.Metadata.VaultObject.DescribeObjectResult descSObject = MetadataProvider.GetDescribeObjectResult(sobjType);
            if (descSObject == null)
                return null;
            List<string> selectFields = new List<string>();
            foreach (global::Metadata.SeltaVo.Metadata.VaultObject.Field field in descSObject.Fields)
            {
               selectFields.Add(field.Name);
            }

            // Passes every described field name on; the model type is resolved in the next
            // overload.
            return GetObjectFromId(sobjType, id, selectFields, connectionOveride);
        }

        public static SObject GetObjectFromId(string sobj,
 string id,
 ICollection<string> fields,
 SQLiteConnectionWithLock connectionOveride = null)
        {
            // If GetModelType returns null, the next overload tries it once more and then returns
            // null.
            return GetObjectFromId(sobj, id, fields, SObjectBuilder.GetModelType(sobj), connectionOveride);
        }

        // add implicit selectFields collection
        public static SObject GetObjectFromMobileId(string sobjType, string mobileId, SQLiteConnectionWithLock connectionOveride = null)
        {
            if (string.IsNullOrEmpty(sobjType))
            {
                return null;
            }
            global::Metadata.SeltaVo.Metadata.VaultObject.DescribeObjectResult descSObject = MetadataProvider.GetDescribeObjectResult(sobjType);
            if (descSObject == null)
                return null;
            // Every described field is selected, the same as in the id lookup.
            List<string> selectFields = new List<string>();
            foreach (global::Metadata.SeltaVo.Metadata.VaultObject.Field field in descSObject.Fields)
            {
                selectFields.Add(field.Name);
            }

            return GetObjectFromMobileId(sobjType, mobileId, selectFields, connectionOveride);
        }

        public static SObject GetObjectFromMobileId(string sobj
			, string mobileId
			, ICollection<string> fields
			, SQLiteConnectionWithLock connectionOveride = null)
        {
            // The model type is resolved here, and a null type is handled in the overload below.
            return GetObjectFromMobileId(sobj, mobileId, fields, SObjectBuilder.GetModelType(sobj), connectionOveride);
        }

        public static SObject GetObjectFromMobileId(string sobj
, string mobileId
, ICollection<string> fields
, Type result
, SQLiteConnectionWithLock connectionOveride = null)
        {
            // Blank input returns null with no query, the same as the id lookup.
            if (string.IsNullOrEmpty(mobileId) ||
                string.IsNullOrEmpty(sobj))
            {
                return null;
            }

            if (result == null)
            {
                result = SObjectBuilder.GetModelType(sobj);
            }

            if (result == null)
            {
                return null;
            }

            IDataService ds = DataServiceFactory.GetInstance();
            ds.ObjectName = sobj;
            ds.SelectFields = new HashSet<string>(fields);

            // Unlike the id lookup, this matches only mobile_id__v, with no length test and no
            // metadata check.
            ds.WhereClause = "mobile_id__v = :1";

            ds.ResultType = result;
            if (connectionOveride != null)
            {
                ds.SQLConnection = connectionOveride;
            }
            ds.SetBindVariables(new List<object> { mobileId });

            ds.Execute();
            IList<SObject> objs = ds.GetSObjects();
            if (objs.Count > 0)
                return objs[0];
            else
                return null;
        }

        /// <summary>
        /// The query text becomes the where clause as written, and no bind variables are set, so
        /// any values must already be inside the text.
        /// </summary>
        public static IList<SObject> GetObjectsByQuery(
          string sobj
			, ICollection<string> fields
			, string query
          , SQLiteConnectionWithLock connectionOveride = null)
        {
            if (string.IsNullOrEmpty(sobj) ||
                string.IsNullOrEmpty(query))
            {
                // Invalid input gives an empty list, so callers can loop over it without a null
                // check.
                return new List<SObject>();
            }

            Type result = SObjectBuilder.GetModelType(sobj);

            if (result == null)
            {
                return new List<SObject>();
            }

            IDataService ds = DataServiceFactory.GetInstance();
            ds.ObjectName = sobj;
            ds.SelectFields = new HashSet<string>(fields);

            ds.WhereClause = query;

            ds.ResultType = result;
            if (connectionOveride != null)
            {
                ds.SQLConnection = connectionOveride;
            }

            ds.Execute();
            return ds.GetSObjects();
        }

        /// <summary>
        /// Unlike the fields overload, this returns null rather than an empty list when the object
        /// name is blank or has no describe result.
        /// </summary>
        public static IList<SObject> GetObjectsByQuery
                                (string sobj, string query, SQLiteConnectionWithLock connectionOveride = null)
        {
            if (string.IsNullOrEmpty(sobj))
            {
                return null;
            }
            global::Metadata.SeltaVo.Metadata.VaultObject.DescribeObjectResult descSObject = MetadataProvider.GetDescribeObjectResult(sobj);
            if (descSObject == null)
                return null;
            List<string> selectFields = new List<string>();
            foreach (global::Metadata.SeltaVo.Metadata.VaultObject.Field field in descSObject.Fields)
            {
                selectFields.Add(field.Name);
            }

            return GetObjectsByQuery(sobj, selectFields, query, connectionOveride);
        }
        public static object[] GetFieldValueFromSObjectIdRaw(string sobj, string id, string fieldname)
        {
            IMetadataProvider metadata = MetadataProvider;

            // Both the object and the field must be known to metadata; otherwise the method
            // returns null without querying.
            if (metadata.GetDescribeObjectResult(sobj) == null)
                return null;

            if (metadata.GetObjectField(fieldname, sobj, true) == null)
                return null;

            // The cast to the concrete DataService is needed because GetRawSQLResults is called on
            // that type.
            DataService ds = DataServiceFactory.GetInstance() as DataService;
            ds.ObjectName = sobj;
            ds.SelectFields = new HashSet<string>(){ fieldname };
            // A null or empty id is allowed here and falls to the id-only clause with that value
            // bound. Unlike GetObjectFromId, NO_MOBILE_ID_OBJECTS is not consulted.
            if (!String.IsNullOrEmpty(id) && id.Length > 20 && metadata.DoesFieldExist(sobj, "mobile_id__v"))
            {
                ds.WhereClause = "id = :1 or mobile_id__v = :1";
            }
            else
            {
                ds.WhereClause = "id = :1";
            }

            ds.SetBindVariables(new List<object>() { id });

            // No ResultType is set, because the raw row arrays are read directly.
            RawResults rr = ds.GetRawSQLResults();

            // On success, FirstOrDefaultValue still gives null when no row came back or the first
            // row is empty; any error also yields null.
            if (rr.Success)
            {
                return rr.FirstOrDefaultValue;
            }
            return null;
        }
    }
}
