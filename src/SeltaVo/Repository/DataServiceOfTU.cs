using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Newtonsoft.Json;
using System.Data;
using AutoMapper;
using CommonServiceLocator;

using SeltaVo.Metadata;
using SeltaVo.Model;
using SQLite;

namespace SeltaVo.Repository
{
    /// <summary>
    /// Query class for retrieving records from the database
    /// </summary>
    /// <typeparam name="T">The object class that the query results should be mapped to</typeparam>
    /// <typeparam name="U">The object that the query results should be temporarily mapped to in order to support the LINQ to SQL query</typeparam>
    public class DataService<T,U> : DataService
        where T : SObject, new()
        where U : new()
    {
        /// <summary>
        /// Holds results across queries until ExecuteQuery clears it. A direct Execute call appends
        /// to it.
        /// </summary>
        public List<T> QueryResults { get; } = new List<T>();

        /// <summary>
        /// Matches every row until a predicate is given.
        /// </summary>
        private Expression<Func<U, bool>> _predicate = x => true;

        private IMapper _mapper = ServiceLocator.Current.GetInstance<IMapper>();

        public DataService()
        {
            // Takes the object name from U's type name, so U must be named after its table. This
            // runs before AddRelationships, so overrides can rely on ObjectName.
            ObjectName = typeof(U).Name;
            AddRelationships();
        }

        /// <summary>
        /// Ignores the command text and row buffer. Rows are read through the connection by
        /// predicate and mapped from U to T.
        /// </summary>
        protected override void ExecuteCommand(SQLiteCommand cmd,List<object[]> a)
        {
            QueryResults.AddRange(cmd.Conn.GetMany<U>(_predicate).Select(u => _mapper.Map<T>(u)));
            // ToDictionary throws if two results share an id.
            SObjects = QueryResults.ToDictionary(x=>x.id, t=>(SObject)t);
        }

        // returns QueryResults for convenience too
        public List<T> ExecuteQuery(Expression<Func<U, bool>> predicate = null)
        {
            QueryResults.Clear();
            // A null predicate keeps the previous predicate rather than resetting to match all, so
            // the last filter stays in effect on this instance.
            _predicate = predicate ?? _predicate;
            Execute();
            return QueryResults;
        }

        /// <summary>
        /// Child classes should override this function in order to support foreign key relationships
        /// i.e.
        /// AddChildRelation(dsAccountAddress, "account_address__vr");
        /// </summary>
        protected virtual void AddRelationships() { }
    }
}
