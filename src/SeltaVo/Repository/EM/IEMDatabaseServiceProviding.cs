/*
 * Data access by object name: reads fetch every record, records by id list, or records matching a
 * predicate, optionally limited to a field set, as a list or single object; writes create from
 * default values or update fields by name.
 */
using System.Collections.Generic;
using SeltaVo.Model;

namespace SeltaVo.Repository.EM
{
    public interface IEMDatabaseServiceProviding
    {
        List<T> GetAllObjects<T>(string name);

        List<T> GetObjects<T>(
            string name,
            string[] idNumbers);

        List<T> GetObjects<T>(
            string name,
            EMPredicate predicate);
        
        List<T> GetObjects<T>(
            string name,
            EMPredicate predicate,
            HashSet<string> fields);

        T GetObject<T>(
            string name,
            string idNumber);

        T GetObject<T>(
            string name,
            EMPredicate predicate);
        
        T GetObject<T>(
            string name,
            EMPredicate predicate,
            HashSet<string> fields);

        /// <summary>
        /// Only creation restricts T to SObject; the read methods accept any T.
        /// </summary>
        T CreateObject<T>(string name, Dictionary<string, object> defaultVals) where T : SObject;

        void UpdateObject(
            SeltaVo.Model.SObject obj,
            Dictionary<string, object> newValuesByFieldName,
            EMUpdateMode mode = EMUpdateMode.SaveAndUpload);
    }
}
