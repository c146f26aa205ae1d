/*
 * Reads and writes records of a named object through the data service, using metadata to choose
 * fields and filters. Each query overload funnels into one of two core methods. These set the
 * object name, the select fields (every described field when none are given) and the rendered
 * where clause, then execute the query and cast the results to T. Record creation builds an
 * instance and applies defaults. Updates set only described fields, collect the ones that changed,
 * then save according to the update mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Extensions;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using SeltaVo.Model;
using SeltaVo.Utils;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Sync;

namespace SeltaVo.Repository.EM
{
    public class EMRepoService : IEMDatabaseServiceProviding
    {
        /// <summary>
        /// Resolved through the service locator on every access, not cached.
        /// </summary>
        private static IMetadataProvider MetadataProvider => CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();
        public List<T> GetAllObjects<T>(string name)
        {
            return this.GetObjects<T>(name, null, null);
        }
        
        /// <summary>
        /// A null idNumbers array makes the In predicate render null, so the where clause is null,
        /// the same as in GetAllObjects.
        /// </summary>
        public List<T> GetObjects<T>(string name, string[] idNumbers)
        {
            EMPredicate idPredicate = new EMPredicate("id", PredComp.In, idNumbers);
            return GetObjects<T>(name, idPredicate);
        }
    
        public List<T> GetObjects<T>(string name, EMPredicate predicate)
        {
            return GetObjects<T>(name, predicate, null);
        }

        public List<T> GetObjects<T>(
            string name,
            EMPredicate predicate,
            HashSet<string> fields)
        {
            // An empty list comes back when no fields were given and the object has no describe
            // result.
            var fs = fields ?? GetAvailableFields(name);
            fields = fs;
            HashSet<string> selectFields = fs;
            if (selectFields == null)
            {
                return new List<T>();
            }
            IDataService ds = DataServiceFactory.GetInstance();
            ds.ObjectName = name;
            ds.SelectFields = selectFields;
            ds.WhereClause = predicate?.ToWhereClause();
            ds.Execute(true);
            IList<SObject> objs = ds.GetSObjects();
            // Cast throws if a returned object is not a T.
            return objs.Cast<T>().ToList();
        }

        /// <summary>
        /// When the object has a mobile id field, the lookup matches either the server id or the
        /// mobile id, rendering (id = 'X' OR &lt;mobile id field&gt; = 'X') for idNumber X.
        /// </summary>
        public T GetObject<T>(string name, string idNumber)
        {
            EMPredicate predicate = new EMPredicate("id", PredComp.Equals, idNumber);
            if (MetadataProvider.DoesFieldExist(name, MSObject.FieldMobileId))
            {
                EMPredicate mobileIdPredicate =
                    new EMPredicate(MSObject.FieldMobileId, PredComp.Equals, idNumber);
                predicate = new EMCompoundPredicate(EMCompoundPredicateType.Or, new[] {predicate, mobileIdPredicate});
            }
            return GetObject<T>(name, predicate, null);
        }

        public T GetObject<T>(string name, EMPredicate predicate)
        {
            return GetObject<T>(name, predicate, null);
        }

        /// <summary>
        /// Unlike GetObjects, this dereferences the predicate directly, so it must not be null.
        /// Returns the first match, or default(T) when nothing matches or the object has no
        /// describe result.
        /// </summary>
        public T GetObject<T>(string name, EMPredicate predicate, HashSet<string> fields)
        {
            HashSet<string> selectFields = fields ?? GetAvailableFields(name);
            if (selectFields == null)
            {
                return default(T);
            }
            IDataService ds = DataServiceFactory.GetInstance();
            ds.ObjectName = name;
            ds.SelectFields = selectFields;
            ds.WhereClause = predicate.ToWhereClause();
            ds.Execute(true);
            IList<SObject> objs = ds.GetSObjects();
            return objs.Cast<T>().FirstOrDefault();
        }

        /// <summary>
        /// Supplies the default select list: field names from the object's describe result, or null
        /// when metadata has none for this object.
        /// </summary>
        private HashSet<string> GetAvailableFields(string objectName)
        {
            if (!(MetadataProvider.GetDescribeObjectResult(objectName) is DescribeObjectResult describeObjectResult))
            {
                return null;
            }
            return describeObjectResult.Fields.Choose((fld => fld?.Name)).ToHashSet();
        }
        /// <summary>
        /// Creates an instance of an SObject and sets the default values of the object when creating it.
        /// </summary>
        /// <typeparam name="T">The type of record to create (event, budget, team member, etc)</typeparam>
        /// <param name="name">The object's API name.</param>
        /// <param name="defaultVals">A dictionary of default values to set upon the object's creation.</param>
        public T CreateObject<T>(string name, Dictionary<string, object> defaultVals) where T : SObject
        {
            // A non-string object_type__v default yields null here; that default is still applied
            // as an ordinary field in the loop below.
            string objectType = defaultVals.TryGetValue("object_type__v", out var type) ? type as string : string.Empty;
            T newSObj = SObjectBuilder.CreateNewInstance(name, objectType) as T;
            // If the builder's instance is not a T, no defaults are set and null is returned.
            if (newSObj is T sObj)
            {
                foreach ((string fieldName, object value) in defaultVals)
                {
                    sObj.SetValue(fieldName, value);
                }
            }
            return newSObj;
        }

        /// <summary>
        /// For each pair in `newValuesByFieldName`,
        /// sets the value for system named `key` to the value of `value` in `obj`.
        /// Only changed fields will be saved.
        /// </summary>
        /// <param name="mode">Whether the object should be saved to the local DB only,
        /// saved in the local DB and uploaded to the server, or neither.</param>
        public void UpdateObject(SObject obj, Dictionary<string, object> newValuesByFieldName, EMUpdateMode mode = EMUpdateMode.SaveAndUpload)
        {
            IDataService ds = DataServiceFactory.GetInstance();
            ds.ObjectName = obj.SObjName;
            // The select list doubles as the set of changed fields handed to Save.
            ds.SelectFields = new HashSet<string>();
            DescribeObjectResult objResult = MetadataProvider.GetDescribeObjectResult(obj.SObjName);
            // Without a describe result the object is left untouched and nothing is saved.
            if (objResult == null) return;
            // Dictionary keys that are not described fields of the object are ignored.
            foreach (var field in objResult.Fields)
            {
                if (newValuesByFieldName.TryGetValue(field.Name, out var value))
                {
                    var wasChanged = ObjectToSObjectValueHelper.SetValueInSobjFromObj(obj, field, value);
                    if (wasChanged)
                    {
                        ds.SelectFields.Add(field.Name);
                    }
                }
            }
            // InMemoryOnly stops after setting values. LocalDBOnly saves with the upload log
            // skipped. SaveAndUpload saves without skipping it and then triggers an automatic
            // send. Save is called even when no field changed.
            if (mode != EMUpdateMode.InMemoryOnly)
            {
                ds.SkipUploadLog = mode == EMUpdateMode.LocalDBOnly;

                ds.Save(obj, null);
                if (mode == EMUpdateMode.SaveAndUpload)
                {
                    RealTimeSyncUtils.TriggerAutoSend();
                }
            }
        }
    }
}
