/*
 * Declares a query-and-persistence contract over SObject records. Query inputs are settable
 * properties: object name, where and order-by clauses, select fields, a raw query and bind
 * variables. Execute takes a loadDependencies flag that defaults to true, and results are exposed
 * through GetSObjects and the SObjects dictionary. Instances can be linked into a tree with
 * AddParent and AddChild under string keys, and ReferenceField names the parent-to-children field.
 * Save and Delete accept SObject input, with overloads for a collection, a single record and an
 * explicit SQLite connection.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Model;

namespace SeltaVo.Repository
{
    public interface IDataService
    {
        Dictionary<string, SObject> SObjects { get; }
        string ObjectName { get; set; }
        string WhereClause { get; set; }
        bool UseBTable { get; set; }
        bool SkipUploadLog { get; set; }
        string OrderByClause { get; set; }
        string Query { get; set; }
        ISet<string> SelectFields { get; set; }
        ISet<string> ReadOnlyFieldsToSave { get; set; }

        /// <summary>
        /// Read-only, unlike the query inputs above it.
        /// </summary>
        DescribeObjectResult Descr { get; }
        SQLite.SQLiteConnectionWithLock SQLConnection { get; set; }
        IList<SObject> GetSObjects();
        int ExecuteCountQuery();
        void ResetResult();
        /// <summary>
        /// Returns a string-to-string map, so every field value is carried as text;
        /// createShadowAccount defaults to false.
        /// </summary>
        Dictionary<string, string> ToBufferValues(SObject sobject, bool update, bool createShadowAccount = false);
        void RemoveObjectTypeFromBufferIfNecessary(string sobjectName, Dictionary<string, string> bufferValues);
        /// <summary>
        /// The collection and single-record overloads default relatedObjNames to null; the
        /// connection overload below requires its relationship set.
        /// </summary>
        bool Save(ICollection<SObject> sobject, ISet<string> relatedObjNames = null);
        bool Save(SObject sobject, ISet<string> relatedObjNames = null);
        bool Save(SObject sobject, ISet<string> relationships, SQLite.SQLiteConnection conn);
        /// <summary>
        /// allIds defaults to null, so a single record can be deleted without a wider id set.
        /// </summary>
        bool Delete(SObject sobject, ISet<string> allIds = null);
        void Execute(bool loadDependencies = true);
        void AddParent(string key, IDataService parent);
        void AddChild(string key, IDataService child);

        /// <summary>
        /// This is the name of the field for the
        /// one parent to many children relationship.
        /// e.g Product_vod__c.Country_vod__c
        /// </summary>
        string ReferenceField { get; set; }

        void SetBindVariables(IList<object> bindVars);

        string Key { get; set; }
        Type ResultType { get; set; }
        IDataService GetChild(string child);
        IDataService GetParent(string key);
        IDictionary<string, IDataService> GetParents();
        IDictionary<string, IDataService> GetChildren();
        void CleanupResult();
        /// <summary>
        /// Nullable, so a service can run without a cancellation token.
        /// </summary>
        CancellationToken? CancelToken { get; set; }
        void BuildSObjectsChildren(IDictionary<string, SObject> sobjects, string key);
    }
}
