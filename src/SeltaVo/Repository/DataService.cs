using System;
using System.Collections.Generic;
using System.Globalization;
using SQLite;
using CommonServiceLocator;
using SeltaVo.Service;
using SeltaVo.Model;
using SeltaVo.Database;
using SeltaVo.Metadata;
using SeltaVo.Settings;
using System.Linq;
using System.Text;
using SeltaVo.Localization;
using Tortenex.CrmDesktop.Common.Localization;
using Tortenex.CrmDesktop.Common.Extensions;
using Tortenex.CrmDesktop.Common.Utilities;
using Metadata.SeltaVo.Metadata.VaultObject;
using MelneDor.Common.Wrappers;
using System.Reflection;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.Repository
{
	public class DataService : IDataService
	{
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
		public virtual string ObjectName
		{
			get { return _objectName; }
			set
			{
				_objectName = value;
                _descr = _metadataProvider.GetDescribeObjectResult(_objectName) ?? _metadataProvider.GetDescribeObjectBResult(_objectName);
			}
		}
		
		private string _objectName = null;
		public string WhereClause
		{
			get { return _where; }
			set { _where = value; _extendedWhere = value; Query = null; }
		}
        public string OrderByClause { get; set; }
        public bool UseBTable { get; set; }
		public bool SkipUploadLog { get; set; }
        public ISet<string> SelectFields { get; set; }
		public ISet<string> ReadOnlyFieldsToSave { get; set; }
		public string Query { get; set; }
		public string ReferenceField { get; set; } = null;
		public DescribeObjectResult Descr { get {return _descr;} }
		
		private string _where = null;
		private DescribeObjectResult _descr = null;
		public string Key { get; set; } = null;

        private IList<object> _bindVars = null;
		private Type _resultType = null;
		public System.Type ResultType
		{
			get
			{
				return _resultType ?? (_resultType = GetResultType());
			}
            set
            {
                _resultType = value;
            }
		}

        string _extendedWhere = null;

        public static bool ShouldRouteUpdateThroughAddLog(string sObjectType)
        {
            return _updatesRoutedThroughAddLog.Contains(sObjectType);
        }

        public virtual SQLiteConnectionWithLock SQLConnection
		{
			get { return _conn; }
			set
			{
				_conn = value;
				foreach (IDataService obj in _parents.Values)
				{
					obj.SQLConnection = _conn;
				}
				foreach (IDataService obj in _children.Values)
				{
					obj.SQLConnection = _conn;
				}
			}
		}

        public Dictionary<string, SObject> SObjects { get; protected set; } = new Dictionary<string, SObject>();

        protected IDictionary<string, IDataService> _parents = new Dictionary<string, IDataService>();
		protected IDictionary<string, IDataService> _children = new Dictionary<string, IDataService>();
        private SQLiteConnectionWithLock _conn = null;
		
		public DataService()
		{
			ReadOnlyFieldsToSave = new HashSet<string>() { "name__v", "ispersonaccount__v" };

			IDbConnectionProvider dbConn = ServiceLocator.Current.GetInstance<IDbConnectionProvider>();
			_conn = dbConn.SqliteConn;
		}
		
		public void Execute(bool clear, bool loadDependencies)
		{
			execute(clear, loadDependencies);
		}

		public virtual void Execute(bool loadDependencies = true)
		{
			execute(true, loadDependencies);
		}

		public System.Threading.CancellationToken? CancelToken { get; set;} = null;

        public RawResults GetRawSQLResults()
        {
            List<object[]> tmp = null;
			try 
			{ 
				BuildQuery();
				tmp = RunQuery();
			}
			catch (SQLiteException ex)
			{
                SeltaVo.Service.Logger.Error("Execute", ex.Message + Query);
                return new RawResults(ex.Message + Query);
    		}
            return new RawResults(tmp);
		}

        public int ExecuteCountQuery()
        {
            var tableName = ObjectName;
            if (UseBTable)
                tableName = tableName + "_b";
            var children = _children.Where(ch => !string.IsNullOrEmpty(ch.Value.WhereClause));
            // Every child that has a where clause adds an inner JOIN on <child>n.<table> =
            // <table>n.id. COUNT(DISTINCT) stops a parent with several matching children from
            // being counted more than once.
            var queryForJoinTables = string.Join(' ', children.Select(crit => $" JOIN {crit.Value.ObjectName} {crit.Value.ObjectName}n ON {crit.Value.ObjectName}n.{tableName} = {tableName}n.id"));
            var whereClauses = children.Select(crit => crit.Value.ObjectName + "n." + crit.Value.WhereClause).ToList();
            var extendedWhereClause = string.IsNullOrEmpty(_extendedWhere) ? string.Empty : " where " + _extendedWhere;
            var moerWhereClause = whereClauses.Any() ? " where " + string.Join(" AND ", whereClauses) : string.Empty;
            
            var query = $@"SELECT COUNT(DISTINCT {tableName}n.id) FROM (SELECT * FROM {tableName}{extendedWhereClause}) {tableName}n{queryForJoinTables}{moerWhereClause}";
            var conn = SQLConnection;
			using (conn.Lock())
            {
				var cmd = conn.CreateCommand(query);
                try
                {
                    return cmd.ExecuteScalar<int>();
                }
                catch(Exception e)
                {
                    Logger.WriteException("ExecuteCountQuery", e);
                }
                finally
				{
					cmd.Dispose();
				}
			}
            // Zero is returned when the count query throws.
            return 0;
        }

        private Type GetResultType()
		{
            return SObjectBuilder.GetModelType(ObjectName);
		}

        private void execute(bool clear, bool loadDependencies = true)
        {
			if (clear)
				CleanupResult();

			try
			{
				BuildQuery();
				load(loadDependencies);
			}
			catch (SQLiteException ex)
			{
                SeltaVo.Service.Logger.Error("Execute", ex.Message + Query);
			}
        }

		public void SetBindVariables(IList<object> bindVars)
		{
			_bindVars = bindVars;
		}

		public IList<SObject> GetSObjects()
		{
			return SObjects.Values.ToList();
		}


		/// <summary> Add a parent to be retrieved with the result set. </summary> 
		///<param name="key">the object type relationship name for the model to store this parent's instance</param>
		///<param name="parent">IDataService for the parent object to be retrieved with this query</param>
		public virtual void AddParent(string key, IDataService parent)
		{
			if (string.IsNullOrEmpty(key) || parent == null || _descr == null)
                return; 

			Field field = _descr.Fields.FirstOrDefault(x => x.RelationshipOutboundName == key);
            if (field == null)
                return;

			parent.ReferenceField = field.Name;
			_parents[key] = parent;
		}


		/// <summary> Add a child to be retrieved with the result set. </summary> 
		///<param name="key">the object type relationship name for the model to store this child's instance</param>
		///<param name="child">IDataService for the child object to be retrieved with this query</param>
		public virtual void AddChild(string key, IDataService child)
		{
			if (string.IsNullOrEmpty(key) || child == null || _descr == null)
				return;

            ChildRelationship rel = _descr.ChildRelationships.FirstOrDefault(x => x.Name == key);
			if (rel != null)
			{
                var descr = (child as DataService)._descr;
                if (descr != null)
				{
					Field field = descr.Fields.FirstOrDefault(x => x.Name == rel.Field);
					if (field != null)
					{
						child.ReferenceField = field.Name;
						_children[key] = child;
					}
				}
			}
		}

        private IList<Field> _retrievableFields;
        public IList<Field> RetrievableFields
        {
            get { return _retrievableFields; }
            protected set { _retrievableFields = value; }
        }

        public static DataService CloneDataServce(IDataService origSvc)
        {
            var clone = new DataService();
            clone.ObjectName = origSvc.ObjectName;
            clone.Query = origSvc.Query;
            clone.ReadOnlyFieldsToSave = new HashSet<string>(origSvc.ReadOnlyFieldsToSave);
            clone.ReferenceField = origSvc.ReferenceField;
            clone.SelectFields = new HashSet<string>(origSvc.SelectFields);
            clone.WhereClause = origSvc.WhereClause;

            foreach (var child in origSvc.GetChildren())
            {
                var childClone = CloneDataServce(child.Value);
                clone.AddChild(child.Key, childClone);
            }

            foreach( var parent in origSvc.GetParents())
            {
                var parentClone = CloneDataServce(parent.Value);
                clone.AddParent(parent.Key, parentClone);
            }

            return clone;
        }

        /// <summary>
        /// Visible for testing
        /// </summary>
		protected virtual void BuildQuery()
		{
			// A query that is already set is kept. Setting WhereClause resets Query to null, which
			// forces a rebuild.
			if (Query != null)
				return;
			
			// The column order here fixes the row layout: RunQuery maps row[i] to
			// _retrievableFields[i].
			getRetrievableFields();
			bool first = true;
			StringBuilder sbQuery = new StringBuilder();
			foreach (var field in _retrievableFields)
			{
				if (CancelToken != null && CancelToken.Value.IsCancellationRequested)
					break;

				if (first)
				{
					first = false;
					sbQuery.Append("select ");
                    sbQuery.Append(DBUtils.Esc(field.Name));
                }
				else
				{
					sbQuery.Append(",");
                    sbQuery.Append(DBUtils.Esc(field.Name));
				}
			}

			// if no readable fields found, return empty
			if (sbQuery.Length == 0)
				return;

			string objName = ObjectName;
            if (UseBTable)
                objName = objName + "_b";
            sbQuery.Append(" from ").Append(objName);
			
			if (!string.IsNullOrEmpty(_extendedWhere))
				sbQuery.Append(" where ").Append(_extendedWhere);
			
			if (!string.IsNullOrEmpty(OrderByClause))
				sbQuery.Append(" ").Append(OrderByClause);

			Query = sbQuery.ToString();
		}

		private void getRetrievableFields()
		{
			//if not already built, build list of fields to retrieve. Once built don't need to build again.
			if (_retrievableFields != null)
				return;
			_retrievableFields = new List<Field>();

			//if no attributes describe, return empty
			if (_descr == null)
				return;

			//add fields selected in init.
			if (SelectFields == null) SelectFields = new HashSet<string>();
			SelectFields.Add("id");
			SelectFields.Add("name__v");
			// There is special DB handling for types & pick lists, so always bring in the type
			SelectFields.Add("object_type__v");
			if(_metadataProvider.DoesFieldExist(ObjectName, "mobile_id__v"))
				SelectFields.Add("mobile_id__v");
			if (ObjectName == "product__v")
				{ SelectFields.Add("product_type__v"); SelectFields.Add("parent_product__v"); }
			else if (ObjectName == "account__v")
				SelectFields.Add("formatted_name__v");
			else if (ObjectName == "event_attendee__v")
			{
				// For attendees signed through Engage, there is a signature file corresponding to the signature of the attendee
				SelectFields.Add("signature_datetime__v");
				SelectFields.Add("signature__v");
				SelectFields.Add("event_attendee_status__v");	// Used for filtering attendees when there are unaccepted attendees
			}
			
			//first, find the fields for parents to be retrieved, these may be automatically add to child query, if they are not already there
			foreach (var parent in _parents)
			{
				if (CancelToken != null && CancelToken.Value.IsCancellationRequested)
					break;

				Field field = _descr.Fields.FirstOrDefault(x => (x.RelationshipOutboundName == parent.Key)
                    && x.ReferenceTo == parent.Value.ObjectName);
				if (field != null && !_retrievableFields.Contains(field))
					_retrievableFields.Add(field);
			}

			foreach (var child in _children)
			{
				if (CancelToken != null && CancelToken.Value.IsCancellationRequested)
					break;

				// Each child must select its reference field so that its rows can be attached to
				// their parents in BuildSObjectsChildren.
				if (child.Value.SelectFields == null) child.Value.SelectFields = new HashSet<string>();
				child.Value.SelectFields.Add(child.Value.ReferenceField);
			}

			foreach (var fieldname in SelectFields)
			{
				if (CancelToken != null && CancelToken.Value.IsCancellationRequested)
					return;

				Field field = _descr.Fields.FirstOrDefault(x => x.Name == fieldname);
				if (field != null && !_retrievableFields.Contains(field))
					_retrievableFields.Add(field);
			}
		}


		/// <summary> load SObjects from the database.</summary>
		/// <param name="loadDependencies">if true, load parent objects as well</param>
		private void load(bool loadDependencies) 
		{
			// clear result.
			SObjects = new Dictionary<string, SObject>();

			//execute query to build intial content
			RunQuery();
			
			//if we've loaded content - build dependencies
			if (loadDependencies && SObjects.Count > 0)
			{
                //for each parent, build a query, and run it
                foreach (var parent in _parents)
				{
					if (CancelToken != null && CancelToken.Value.IsCancellationRequested)
						break;

					//build parent query
					buildParentQuery(parent);
					((parent.Value as DataService)).execute(false);
                    var parentSObjects = parent.Value.SObjects;
                    Dictionary<string, string> parentMobileIds = new Dictionary<string, string>();

                    // This is a bit convoluted, but here goes. The parents that were retreived included the mobile ids as well as
                    // the IDs. We need the mobile IDs to provide the correct key to the child data structures (e.g. findSampleLimit()).
                    // Easiest way to do this is with a new map that maps the mobile IDs to the IDs that were retreived

                    if (_metadataProvider.DoesFieldExist(parent.Value.ObjectName, "mobile_id__v"))
                    {
                        foreach (var p in parentSObjects.Values.ToList())
                        {
                            if (!string.IsNullOrEmpty(p.mobile_id__v))
                                parentMobileIds[p.mobile_id__v] = p.id;
                        }
                    }

					//assign mapped sobjects to their children.
					var parentProperty = ResultType.GetRuntimeProperty(parent.Value.ReferenceField);
					foreach (SObject child in SObjects.Values)
					{
						if (CancelToken != null && CancelToken.Value.IsCancellationRequested)
							break;

                        // Parent keys may hold a mobile id. They are mapped to server ids first,
                        // and a child with no matching parent gets an empty parent instance.
                        var key = parentProperty != null 
							? parentProperty.GetValue(child) as string 
							: child.CustomFields[parent.Value.ReferenceField] as string;
						bool foundParent = false;
                        if (key != null && parentMobileIds.ContainsKey(key))
                            key = parentMobileIds[key];

                        if (!string.IsNullOrEmpty(key) && parentSObjects.ContainsKey(key))
						{
							foundParent = true;
							child.References[parent.Key] = parentSObjects[key];
						}
						if (!foundParent)
						    child.References[parent.Key] = Activator.CreateInstance(parent.Value.ResultType) as SObject;
					}
				}
			
                //finally, retrieve children after the parents are set
                if (_children.Count > 0)
                {
                    foreach (var child in _children)
                    {
                        if (CancelToken != null && CancelToken.Value.IsCancellationRequested)
                            return;

                        child.Value.BuildSObjectsChildren(SObjects, child.Key);
                    }
                }
            }
        }

        /// <returns>A list of returned rows</returns>
		private List<object[]> RunQuery()
        {
            List<object[]> fieldValues = new List<object[]>();
            //run query
            if (string.IsNullOrEmpty(Query))
                return fieldValues;
			var conn = SQLConnection;
			using (conn.Lock())
			{
				var cmd = conn.CreateCommand(Query);
				ExecuteCommand(cmd, fieldValues);
			}
			//create sobject instances 
			if (fieldValues.Count > 0)
			{
				foreach (var row in fieldValues)
				{
					if (CancelToken != null && CancelToken.Value.IsCancellationRequested)
						break;

					SObject sobj = Activator.CreateInstance(ResultType) as SObject;
					if (sobj.SObjName == null)
					{
						sobj.SObjName = ObjectName;
					}
					for (int i = 0; i < row.Length; i++)
					{
						sobj.SetValue(_retrievableFields[i].Name, row[i]);
					}
					//finalize instantiation to initialize the extended properties such as CustomFields
					sobj.InitInstance(null);
					//ensure the changed flag is not set.
					sobj.IsChanged_vod = false;
					lock(_lockObj)
					{
						// Rows are keyed by id, so a later row with the same id replaces an
						// earlier one.
						SObjects[sobj.id] = sobj;
					}
				}
			}
            return fieldValues;
        }

        /// <summary>
        /// visible for testing
        /// </summary>
        /// <param name="cmd">the current SQLite Command</param>
        /// <param name="fieldValues">what is returned from the DB</param>
        protected virtual void ExecuteCommand(SQLite.SQLiteCommand cmd, List<object[]> fieldValues)
        {
            if (_bindVars != null)
            {
                foreach (var obj in _bindVars)
                {
                    cmd.Bind(obj);
                }
            }

            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    if (CancelToken != null && CancelToken.Value.IsCancellationRequested)
                        break;

                    Field field = null;
                    // A field that fails to read is logged and left null in the row. Reading
                    // continues with the next column.
                    object[] row = new object[_retrievableFields.Count];
                    for (int i = 0; i < _retrievableFields.Count; i++)
                    {
                        if (CancelToken != null && CancelToken.Value.IsCancellationRequested)
                            break;

                        field = _retrievableFields[i];
                        //bool returned as string
                        try
                        {
                            switch (field.Type)
                            {
                                //bool is a string in the db, bool simply has a value of 0 or 1
                                case FieldType.Boolean:
                                    row[i] = reader.ValStringAsBool(i);
                                    break;
                                case FieldType.Number:
                                    if (field.IsIntegralType)
                                    {
                                        if (field.IsSystemInt32)
                                        {
                                            row[i] = reader.VGetInt32(i);
                                        }
                                        else
                                        {
                                            long? l = reader.VGetInt64(i);
                                            // Support a decimal value.
                                            // The problem with this is that it probably results in temporary garbage on the getter
                                            if (!l.HasValue)
                                            {
                                                decimal? dvalue = reader.VGetDecimal(i, field.Scale);
                                                if (dvalue != null)
                                                    l = (long)dvalue.Value;
                                            }
                                            // Integral values with precision up to 9 are narrowed
                                            // to int. Wider values stay as long.
                                            if (field.Precision <= 9 && l.HasValue)
                                            {
                                                row[i] = (int)l.Value;
                                            }
                                            else
                                            {
                                                row[i] = l;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Precision 15 and above is parsed from text as decimal,
                                        // so no digits are lost.
                                        if (field.Precision < 15)
                                            row[i] = reader.VGetDecimal(i, field.Scale);
                                        else
                                        {
                                            string decimalStr = reader.ValString(i);
                                            if (!string.IsNullOrEmpty(decimalStr))
                                                row[i] = decimal.Parse(decimalStr, NumberStyles.Any, CultureInfo.InvariantCulture);
                                        }
                                    }
                                    break;
                                case FieldType.DateTime:
                                    row[i] = reader.VGetDateTime(i);
                                    break;
                                case FieldType.Date:
                                    row[i] = reader.VGetDate(i);
                                    break;
                                case FieldType.Time:
                                    row[i] = (field.IsTimeOnly ? reader.VGetTime(i) : reader.Val(i)) ?? string.Empty;
                                    break;
                                default:
                                    row[i] = reader.Val(i);
                                    if (row[i] == null)
                                        row[i] = string.Empty;
                                    break;
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.Error("load", e.Message  + (field == null ? "" : (" " + field.Name + " " + field.Type.ToString())));
                        }
                    }
                    fieldValues.Add(row);
                }
            }
        }


		/// <summary> build batch retrieval query for list of child objects using references to parent sobjects.</summary>
		/// <param name="sobjects">map of parent sObjects indexed by local sobject ids</param>
		/// <param name="key">the object type relationship name for the model to load the results into</param>
		public virtual void BuildSObjectsChildren(IDictionary<string, SObject> sobjects, string key)
		{
			//build child query, using specific child methods if they exist
			DataService obj = this;
            // Children are matched on both parent ids and parent mobile ids. A child's reference
            // value that holds a mobile id is mapped back to the parent's id below.
            string ids = StringUtils.ToCommaSeperated(sobjects.Values.Select(x => x.id).Union(sobjects.Values.Select(x => x.mobile_id__v)));

            Dictionary<string, string> mobileIdMap = new Dictionary<string, string>();

            if (sobjects.Count > 0)
            {
                string sobjName = sobjects.First().Value.SObjName;
                if (_metadataProvider.DoesFieldExist(sobjName, "mobile_id__v"))
                {
                    foreach (var p in sobjects.Values.ToList())
                    {
                        if (!string.IsNullOrEmpty(p.mobile_id__v))
                            mobileIdMap[p.mobile_id__v] = p.id;
                    }
                }
            }

            if (string.IsNullOrEmpty(ids))
				return;

			obj.buildChildQuery(ids, this);
			obj.execute(false);
			foreach (SObject child in obj.GetSObjects())
			{
				if (obj.ReferenceField != null)
				{
					string parentId = child.GetValue(obj.ReferenceField)?.ToString();
                    if (parentId != null && mobileIdMap.ContainsKey(parentId))
                        parentId = mobileIdMap[parentId];
					if (parentId != null && sobjects.ContainsKey(parentId))
					{
						IDictionary<string, List<SObject>> parentChildren = sobjects[parentId].Children;
						if (parentChildren.ContainsKey(key))
						{
							parentChildren[key].Add(child);
						}
						else
						{
							List<SObject> childSObjects = new List<SObject>{ child };
							parentChildren[key] = childSObjects;
						}
					}
				}
			}
		}


		/// <summary> By default, child objects are queries using the referenceField of the child with the id's of the parent in the filter. </summary>
		/// <param name="ids">A comma-joined string of ids of the parent records</param>
		/// <param name="childObj">Wrapper of the object holding the queriable info</param>
		private void buildChildQuery(string ids, IDataService childObj)
		{
			//if child object type is not included in the schema
			if (_metadataProvider.GetDescribeObjectResult(childObj.ObjectName) == null)
			{
				childObj.Query = "";
				return;
			}
			
			//if the reference to the parent object is not set, no query
			if (childObj.ReferenceField == null)
			{
				childObj.Query = "";
				return;
			}

			StringBuilder whereClause = new StringBuilder();
			
			whereClause.Append(childObj.ReferenceField).Append(" in ").Append(ids);

			if (childObj.WhereClause != null)
			{
				whereClause.Append(" and (").Append(childObj.WhereClause).Append(")");
			}
			((childObj as DataService))._extendedWhere = whereClause.ToString();
			childObj.Query = null;
		}


		/// <summary> By default, parent objects are queried by id using the referenceField of the child object to bind to the parent id. </summary>
		/// <param name="parent">Wrapper of the object holding queriable info, the Value contains the IDataService for the parent obejct and the Key is the key by which the parent is referenced in the child</param>
		private void buildParentQuery(KeyValuePair<string, IDataService> parent)
		{
			IDataService parentObj = parent.Value;

			if (_descr == null)
				return;

			//if the reference to the parent object is not set, no query
			if (parentObj.ReferenceField == null)
			{
				parentObj.Query = "";
				return;
			}

            var property = ResultType.GetRuntimeProperty(parentObj.ReferenceField);
            // The distinct reference values of the loaded rows become the parent "id in" list.
            // Where parents have mobile_id__v, the same list is also tried against that column.
            var keys = new HashSet<string>(SObjects.Values.Select(x => property != null 
                ? property.GetValue(x) as string 
                : x.CustomFields[parentObj.ReferenceField] as string));
            var ids = StringUtils.ToCommaSeperated(keys);
            // An empty query means no parent rows are loaded.
            if (ids == null)
            {
                parentObj.Query = "";
                return;
            }

            StringBuilder whereClause = new StringBuilder("id in ");
            whereClause.Append(ids);
            if (_metadataProvider.DoesFieldExist(parentObj.ObjectName, "mobile_id__v"))
            {
                whereClause.Insert(0, "(");
                whereClause.Append(" OR mobile_id__v IN ");
                whereClause.Append(ids);
                whereClause.Append(")");
            }

            if (parentObj.WhereClause != null)
			{
				whereClause.Append(" and (").Append(parentObj.WhereClause).Append(")");
			}
			(parentObj as DataService)._extendedWhere = whereClause.ToString();
			parentObj.Query = null;
		}

		public void ResetResult()
		{
            SObjects = null;
			foreach (KeyValuePair<string, IDataService> c in _parents) 
			{
				c.Value.ResetResult();
			}
			foreach (KeyValuePair<string, IDataService> c in _children) 
			{
				c.Value.ResetResult();
			}
		}
		
		/// <summary>
		/// Saves all objects in one transaction and stops at the first failure. The transaction is
		/// committed only if every save succeeded, and the IsNew_vod flags are cleared only after
		/// the commit.
		/// </summary>
		public virtual bool Save(ICollection<SObject> sobjects, ISet<string> relationships = null)
		{
			bool success = true;
			var conn = SQLConnection;
			using (conn.Lock(true))
			{
				try
				{
					conn.BeginTransaction();
					foreach (SObject obj in sobjects)
					{
						if (!(success = Save(obj, relationships, conn)))
							break;
					}
				}
				catch (SQLiteException ex)
				{
	                SeltaVo.Service.Logger.Critical("Save", ex.Message);
	                success = false;
				}
				finally
				{
					if (success)
					{
						conn.Commit();
	                    foreach (SObject obj in sobjects)
	                    {
	                        ClearStatusFlag(obj, relationships);
	                    }
					}
					else
						conn.Rollback();	// always rollback if an error occurred
				}
			}
			return success;
		}

		/// <summary>
		/// Save single object 
		/// </summary>
		/// <param name="sobject">
		/// A <see cref="SObject"/>
		/// </param>
		/// <param name="relationships">
		/// A <see cref="ISet.<System.String>"/>
		/// </param>
		/// <returns>
		/// A <see cref="System.Boolean"/>
		/// </returns>
		public virtual bool Save(SObject sobject, ISet<string> relationships = null)
		{
			if (sobject == null)
				return false;
			bool success = true;
			var conn = SQLConnection;
			using (conn.Lock(true))
			{
				try
				{
					conn.BeginTransaction();
					success = Save(sobject, relationships, conn);
				}
				catch (SQLiteException ex)
				{
					SeltaVo.Service.Logger.Critical("Save", ex.Message + " " + sobject.ToString());
					success = false;
				}
				finally
				{
					if (success)
					{
						conn.Commit();
						ClearStatusFlag(sobject, relationships);
					}
					else
						conn.Rollback();
				}
			}
			return success;
		}

		/// <summary>
		/// Saves the object alone, none of its related children (AccountImportService).
		/// </summary>
		public virtual bool Save(SObject sobject)
		{
			return Save(sobject, null);
		}

        /// <summary>
        /// Visible for testing
        /// </summary>
        /// <param name="sobject"></param>
        /// <param name="relationships"></param>
        /// <param name="conn"></param>
        /// <returns></returns>
		public virtual bool Save(SObject sobject, ISet<string> relationships, SQLiteConnection conn)
		{
			//insert 
			bool success = true;

			// Children are processed only while success is true. Insert and update throw on SQLite
			// errors instead of returning false.
			if (sobject.IsDeleted)
			{
				success &= delete(conn, sobject);
			}
			else if (sobject.IsNew_vod || sobject.IsShadowNew_vod)
			{
                insert(sobject, conn);
            }
			//update
            else if (sobject.IsSObjectChanged())
			{
                update(sobject, conn);
            }

			if (success && relationships != null)
			{
				foreach (string relationship in relationships)
				{
					foreach (SObject childSObj in sobject.GetChild(relationship))
					{
						if (childSObj.IsDeleted)
						{
							success = Delete(conn, childSObj);
						}
						else if (childSObj.IsNew_vod || string.IsNullOrEmpty(childSObj.id))
						{
							// New entries for child objects lack references to their parents since the IDs for the parent are not known
							// until after the SQLite insert has been done.
							if (_children.ContainsKey(relationship))
							{
								// For this particular child object, we know that it should reference its parent, so insert the parent ID.
								childSObj.SetValue(_children[relationship].ReferenceField, sobject.id);
								// The parent's id is written into the child's reference field
								// before insert, because new children do not yet know their
								// parent's id. A child whose relationship is not registered is
								// skipped.
								success = ((_children[relationship] as DataService)).Insert(conn, childSObj);
							}
						}
						else if (childSObj.IsSObjectChanged())
						{
							if (_children.ContainsKey(relationship))
							{
								success = ((_children[relationship] as DataService)).Update(conn, childSObj);
							}
						}
						if (!success)
							break;
					}
					if (!success)
						break;
				}
			}
			return success;
		}

        public bool Update(SQLiteConnection conn, SObject sobject)
        {
            if (sobject == null || conn == null || string.IsNullOrEmpty(sobject.id))
                return true;

            try
            {
                update(sobject, conn);
                return true;
            }
            catch (SQLiteException ex)
            {
                SeltaVo.Service.Logger.Critical("Update", ex.Message + ": " + sobject.name__v);
                return false;
            }
        }

        public bool Insert(SQLiteConnection conn, SObject sobject)
        {
            if (sobject == null || conn == null)
                return true;

            try
            {
               insert(sobject, conn);
               return true;            
            }
            catch (SQLiteException ex)
            {
                SeltaVo.Service.Logger.Critical("Insert", ex.Message + ": " + sobject.name__v);
                return false;
            }
        }

		protected virtual void ClearStatusFlag(SObject sobject, ISet<string> relationships)
		{
			if (sobject == null)
                return;
			
			sobject.IsNew_vod = false;
			
			if (relationships != null)
			{
                foreach (var relationship in relationships)
                {
                    foreach (var childSObj in sobject.GetChild(relationship))
                    {
                        childSObj.IsNew_vod = false;
                    }
                }
			}
		}

        /// <summary>
        /// Deletes an object from the database
        /// </summary>
        /// <param name="sobject">
        /// A SObject that contains an id of the object to be deleted</param>
        public virtual bool Delete(SObject sobject, ISet<string> allIds = null)
        {
            var conn = SQLConnection;
			using (conn.Lock(true))
				return Delete(conn, sobject, allIds);
        }

        public virtual bool Delete(SQLiteConnection conn, SObject sobject, ISet<string> allIds = null)
        {
            try
            {
                delete(conn, sobject, allIds);
                return true;
            }
            catch (SQLiteException ex)
            {
                SeltaVo.Service.Logger.Critical("Delete", ex.Message);
                return false;
            }
        }

        #region helper database access methods
        /// <summary>
        /// Inserts the record and assigns a new mobile id when id is empty. An empty mobile_id__v
        /// is set equal to the id.
        /// </summary>
        protected virtual int insert(SObject sobject, SQLiteConnection conn)
        {
            if (sobject is MAccount)
                InvalidateAccountCacheing();

            sobject.IsChanged_vod = false;
            if (string.IsNullOrEmpty(sobject.id))
            {
                sobject.id = SObject.GetNewMobileID();
            }
            if (string.IsNullOrEmpty(sobject.mobile_id__v))
            {
                sobject.mobile_id__v = sobject.id;
            }
            StringBuilder sbColNames = new StringBuilder("Insert into ").Append(sobject.SObjName).Append("(");
            StringBuilder sbColVals = new StringBuilder(" values (");
            bool createShadowAccount = (sobject is MAccount) && SeltaVo.Service.TortenexSettingsHelper.CanCreateUnverifiedAccount 
                    || (sobject is MAddress) && SeltaVo.Service.TortenexSettingsHelper.CanCreateUnverifiedAddress
                    || (sobject is MChildAccount) && SeltaVo.Service.TortenexSettingsHelper.CanCreateUnverifiedChildAccount;
            
            var bufferValues = ToBufferValues(sobject, false, createShadowAccount);
            // Shadow-new records are written as if they were already synced: IsNew_vod is "false"
            // and mobile_id__v is emptied. They are not added to the add log.
            if (sobject.IsShadowNew_vod)
            {
                bufferValues["IsNew_vod"] = "false";
                sobject.mobile_id__v = string.Empty;
            }
            else if (!SkipUploadLog)
            {
                bufferValues["IsNew_vod"] = "true";
            }
            bufferValues["IsChanged_vod"] = "false";
            bufferValues["IsDeleted"] = "false";

            bufferValues["id"] = sobject.id;
            bufferValues["mobile_id__v"] = sobject.mobile_id__v;

            if (!string.IsNullOrEmpty(sobject.object_type__v))
            {
                // This specific object type value is never written. The column is left for the
                // database to fill.
                if (sobject.object_type__v != "012000000000000AAA")
                {
                    bufferValues["object_type__v"] = sobject.object_type__v;
                }
                // else - non-record type or record type that I don't know how to handle - leave out and let DB figure out what to do
                else
                {
                    bufferValues.Remove("object_type__v");
                }
            }

            RemoveObjectTypeFromBufferIfNecessary(sobject.SObjName, bufferValues);
            SQLiteCommand cmd = conn.CreateCommand();
            int index = 1;
            foreach (var pairs in bufferValues)
            {
                // Null values are left out of both the column list and the parameters, so the
                // placeholder numbers stay consecutive. For example, three non-null values bind
                // :1, :2 and :3.
                if (pairs.Value != null)
                {
                    if (index != 1)
                    {
                        sbColNames.Append(",");
                        sbColVals.Append(",");
                    }
                    sbColNames.Append(DBUtils.Esc(pairs.Key));
                    sbColVals.Append(":").Append(index);
                    cmd.Bind(":" + index.ToString(), pairs.Value);
                    index++;
                }
            }
            sbColVals.Append(")");
            sbColNames.Append(")").Append(sbColVals.ToString());
            cmd.CommandText = sbColNames.ToString();

            //if table requires sync, index, add row id to sync_updates table
            if (CanSObjUpdateSyncTable(sobject, false) && !sobject.IsShadowNew_vod && !sobject.SkipAddLog && !SkipUploadLog)
            {
                // The add log row is written before the INSERT runs, on the same connection. A
                // failure in either one throws, and the caller's transaction rolls both back.
                RepoSync.addObject(sobject.id, sobject.SObjName, conn);
            }

            return cmd.ExecuteNonQuery();
        }

        public void RemoveObjectTypeFromBufferIfNecessary(string sobjectName, Dictionary<string, string> bufferValues)
        {
            if (bufferValues.ContainsKey("object_type__v") && !_metadataProvider.DoesFieldExist(sobjectName, "object_type__v"))
            {
                bufferValues.Remove("object_type__v");
            }
        }

        /// <summary>
        /// Builds "Update &lt;table&gt; set col=:1,... where id=:n [or mobile_id__v=:n+1]" from the
        /// buffered values. It records changed fields in the update log against the stored original
        /// values.
        /// </summary>
        protected virtual int update(SObject sobject, SQLiteConnection conn)
        {
            //set all buffered fields
            StringBuilder sb = new StringBuilder("Update ").Append(sobject.SObjName).Append(" set ");
            var bufferValues = ToBufferValues(sobject, true);
            if (!SkipUploadLog)
            {
                bufferValues["IsChanged_vod"] = "true";
            }
            if (_metadataProvider.DoesFieldExist(sobject.SObjName, "IsDeleted"))
            {
				bufferValues["IsDeleted"] = "false";
			}

            SQLiteCommand cmd = conn.CreateCommand();
            int index = 1;

            // An object already in the error list is written back as new with IsNew_vod "true".
            // Its per-field originals are not saved; it is re-added to the add log further below.
            bool isErrorObject = SeltaVo.Sync.MobileTransactionUtils.checkForExistingErrorObject(conn, sobject.id, SeltaVo.Sync.TransactionType.ObjectSync);
            if (isErrorObject) //Always set value of "New" 
            {
                bufferValues["IsNew_vod"] = "true";
            }

            var originalValues = RepoSync.getOriginalValues(sobject.id, sobject.SObjName);

            var canAddToUpdateLog = false;
            // canAddToUpdateLog becomes true as soon as one loggable field differs from its
            // original value. If none differ, UploadTimeStamp is dropped so that the upload time
            // is not bumped.
            if (CanSObjUpdateSyncTable(sobject, true) && !isErrorObject)
            {
                foreach (var key in bufferValues.Keys)
                {
                    if (CanAddtoUpdateLog(sobject, key))
                    {
                        string originalValue = null;
                        if (originalValues.TryGetValue(key, out originalValue))
                        {
                            if (!StringUtils.Escape(bufferValues[key]).Equals(StringUtils.Escape(originalValue)))
                            {
                                Field fld = _metadataProvider.GetObjectField(key, sobject.SObjName, true);
                                // For decimal fields with a scale, a difference only in the text
                                // form counts as unchanged. For example, "1.50" and "1.5" compare
                                // equal as decimals, so the loop moves on to the next key.
                                if (fld != null && fld.IsNumberFieldType && fld.Scale > 0 && !string.IsNullOrEmpty(originalValue) && !string.IsNullOrEmpty(bufferValues[key]))
                                {
                                    decimal? oldVal;
                                    if (fld.Precision < 15)
                                        oldVal = ValueFormatter.ValueToDecimal(originalValue, CultureInfo.InvariantCulture, fld.Scale);
                                    else
                                        oldVal = decimal.Parse(originalValue, NumberStyles.Any, CultureInfo.InvariantCulture);
                                    if (oldVal.HasValue && oldVal.Equals(sobject.GetValue(key)))
                                    {
                                        continue;
                                    }
                                    canAddToUpdateLog = true;
                                    break;
                                }
                                
                                canAddToUpdateLog = true;
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                canAddToUpdateLog = true;
            }

            if (!canAddToUpdateLog)
            {
                if (bufferValues.ContainsKey("UploadTimeStamp"))
                    bufferValues.Remove("UploadTimeStamp");
            }

            foreach (var pairs in bufferValues)
            {
                // For attachments, id and attachment_id__sys are never rewritten. They are used
                // only in the WHERE clause below.
                if (ObjectName == "attachment__sys" &&
                    (pairs.Key == "id"
                     || pairs.Key == "attachment_id__sys")) continue;
                if (index != 1)
                    sb.Append(",");
                sb.Append(DBUtils.Esc(pairs.Key)).Append("=:").Append(index);
                cmd.Bind(":" + index.ToString(), pairs.Value);
                index++;

                //if table requires sync, index, add row id to sync_updates table
                if (CanSObjUpdateSyncTable(sobject, true) && CanAddtoUpdateLog(sobject, pairs.Key))
                {
                    string originalValue = null;
                    if (originalValues.TryGetValue(pairs.Key, out originalValue))
                    {
                        if (!StringUtils.Escape(pairs.Value).Equals(StringUtils.Escape(originalValue)))
                        {
							Field fld = _metadataProvider.GetObjectField(pairs.Key, sobject.SObjName, true);
                            if (fld != null && fld.IsNumberFieldType && fld.Scale > 0 && !string.IsNullOrEmpty(originalValue) && !string.IsNullOrEmpty(pairs.Value))
                            {
                                decimal? oldVal;
                                if (fld.Precision < 15)
                                    oldVal = ValueFormatter.ValueToDecimal(originalValue, CultureInfo.InvariantCulture, fld.Scale);
                                else
                                    oldVal = decimal.Parse(originalValue, NumberStyles.Any, CultureInfo.InvariantCulture);
                                if (oldVal.HasValue && oldVal.Equals(sobject.GetValue(pairs.Key)))
                                {
                                    continue;
                                }
                                else
                                {
                                    // The original value is stored in its parsed decimal form, so
                                    // the next comparison against it is consistent.
                                    originalValue = oldVal.ToString();//we need to replace in purpose of original value comparison above
                                }
                            }

                            // Per-field originals are saved only for objects that are not error
                            // objects, whose type is not routed through the add log, and when
                            // upload logging is on.
                            if (!isErrorObject)
                                if (!ShouldRouteUpdateThroughAddLog(sobject.SObjName) && !SkipUploadLog)
                                    RepoSync.saveOriginalValue(sobject.id, pairs.Key, sobject.SObjName, originalValue, pairs.Value, conn);
                        }
                    }
                }
            }

            if (!SkipUploadLog)
            {
                // Types routed through the add log, such as sent_email__v, and error objects are
                // queued as whole-object adds instead of field updates.
                if (ShouldRouteUpdateThroughAddLog(sobject.SObjName) ||
                    (isErrorObject && CanSObjUpdateSyncTable(sobject, false)))
                    RepoSync.addObject(sobject.id, sobject.SObjName, conn);
            }

			string whereQuery;
			if (ObjectName == "attachment__sys")
			{
				MAttachment att = sobject as MAttachment;
				if (att != null)
				{
					if (string.IsNullOrEmpty(sobject.id))
					{
						// An attachment without an id is matched only by attachment_id__sys. When
						// attachment_id__sys is null it is bound as an empty string.
						whereQuery = " where attachment_id__sys = :" + index.ToString();
						cmd.Bind(":" + index.ToString(), att.attachment_id__sys ?? string.Empty);
						index++;
                        sb.Append(whereQuery);
					}
					else
					{
						whereQuery = " where id = :" + index.ToString() + " OR attachment_id__sys = :" + (index + 1).ToString();
						cmd.Bind(":" + index.ToString(), sobject.id);
						cmd.Bind(":" + (index + 1).ToString(), att.attachment_id__sys ?? string.Empty);
						index += 2;
                        sb.Append(whereQuery);
					}
				}
				else
				{
					sb.Append(" where id = :").Append(index);
					cmd.Bind(":" + index.ToString(), sobject.id ?? string.Empty);
					index++;
				}
			}
			else
			{
				sb.Append(" where id = :").Append(index);
				cmd.Bind(":" + index.ToString(), sobject.id ?? string.Empty);
				index++;
			}

            // Ids longer than 20 characters are treated as mobile ids, so rows stored under their
            // server id are also matched through mobile_id__v.
            if (sobject != null && !string.IsNullOrEmpty(sobject.id) && sobject.id.Length > 20)
            {

                if (_metadataProvider.DoesFieldExist(sobject.SObjName, "mobile_id__v") || ConstantsAPI.NO_MOBILE_ID_OBJECTS.Contains(sobject.SObjName))
                {
                    sb.Append(" or mobile_id__v = :").Append(index);
                    cmd.Bind(":" + index.ToString(), sobject.id);
                    index++;
                }
            }
            cmd.CommandText = sb.ToString();
            return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Types in the exclusion list never touch the sync tables. Documents do so only when they
        /// are presentations, or slides in update mode.
        /// </summary>
        protected virtual bool CanSObjUpdateSyncTable(SObject sobject, bool updateMode)
        {
            if (_doNotUpdateSyncTableObjects.Contains(sobject.SObjName))
                return false;

            MDocument document = sobject as MDocument;
            if (document != null && document.type__v != "presentation__v")
            {
                if (document.type__v != "slide__v" || !updateMode)
                    return false;
            }
            return true;
        }

        #endregion

        private static List<string> _doNotUpdateSyncTableObjects = new List<string>() { 
                                                                                    "call2__v",
																					"call_clickstream__v",
																					"call2_detail__v",
																					"call2_sample__v",
																					"call2_key_message__v",
																					"call2_discussion__v",
																					"call2_expense__v",
																					"Task",
																					"order__v",
																					"order_line__v",
                                                                                    "expense_header__v",
                                                                                    "expense_line__v",
                                                                                    "expense_attribution__v",
                                                                                    "sample_limit__v",
                                                                                    "inventory_monitoring__v", 
                                                                                    "inventory_monitoring_line__v",
                                                                                    "data_change_request__v", 
                                                                                    "data_change_request_line__v",
                                                                                    "medical_discussion__v", 
                                                                                    "medical_inquiry_fulfillment__v",
                                                                                    "medical_inquiry_fulfillment_response__v",
                                                                                    "content_acknowledgement__v", 
                                                                                    "content_acknowledgement_item__v",
                                                                                    "sample_inventory__v",
                                                                                    "sample_inventory_item__v",
                                                                                    "call_objective__v",
                                                                                    "expense__v",
                                                                                    "call_objective__v",
                                                                                    "call_followup_task__v"
                                                                                    };

        private static readonly HashSet<string> _updatesRoutedThroughAddLog = new HashSet<string>() { "sent_email__v" };
        private static List<string> _doNotAddToDeletedObjects = new List<string>() { "call2_detail__v" };
        private static object _lockObj = new object();

        #region static helper methods

        /// <summary>
        /// Deletes an object from the database
        /// </summary>
        /// <param name="conn">
        /// SQLite connection string</param>
        /// <param name="sobject">
        /// A SObject that contains an id of the object to be deleted</param>
        protected virtual bool delete(SQLiteConnection conn, SObject sobject, ISet<string> allIds = null)
		{
			if (conn == null || sobject == null || string.IsNullOrEmpty(sobject.id))
				return true;

            if (sobject is MAccount)
                InvalidateAccountCacheing();
            SQLiteCommand cmd = conn.CreateCommand();

            DateTime now = DateTime.Now;
            try
            {
                bool shouldLogDelete = true;
                //Check if the object is been marked for error - in that case we should not add it to DeleteTracking
                bool isErrorObject = SeltaVo.Sync.MobileTransactionUtils.checkForExistingErrorObject(conn, sobject.id, SeltaVo.Sync.TransactionType.ObjectSync);
                if (isErrorObject)
                {
                    shouldLogDelete = false;
                }

                if (SeltaVo.Sync.MobileTransactionUtils.IsObjectInDeleteTrackting(conn, sobject.id))
                {
                    //we are in sync, we should not add to delete tracking
                    shouldLogDelete = false;                    
                }
                var server_id = string.Empty;
                if (sobject != null && !string.IsNullOrEmpty(sobject.id) && sobject.id.Length > 20)
                {
                    // An id longer than 20 characters is treated as a mobile id. When a synced row
                    // carries it in mobile_id__v, sobject.id is replaced by that row's server id,
                    // so the delete log and the cascade use the server id. If several rows match,
                    // the last row read wins.
                    SQLiteCommand selectCmd = conn.CreateCommand($"Select id from {sobject.SObjName} where mobile_id__v = ?", sobject.id);
                    using (var reader = selectCmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            server_id = reader.ValString(0);
                            sobject.id = server_id;

                        }
                    }
                }
                if (!_doNotAddToDeletedObjects.Contains(sobject.SObjName)&shouldLogDelete)
                {
                    // The delete is logged before the row is removed so that a later sync can send
                    // it to the server. Rows already in delete tracking, error objects and types
                    // in _doNotAddToDeletedObjects are never logged. The non-short-circuit '&'
                    // evaluates both operands, but the result is the same as '&&' because both are
                    // plain bools.
                    conn.CreateCommand("REPLACE into DeletedObjects (id, ObjectType, mobile_id__v, ObjectName, TimeStamp, ParentId) values (?,?,?,?,?,?)",
                                        sobject.id ?? string.Empty, sobject.SObjName ?? string.Empty, sobject.mobile_id__v ?? string.Empty,
                                        sobject.name__v ?? string.Empty, now.ToString("yyyy-MM-ddTHH:mm:ss.fffK"), sobject.Parent_Id ?? string.Empty).ExecuteNonQuery();
                }

                if (sobject != null && !string.IsNullOrEmpty(sobject.id) && sobject.id.Length > 20)
                {
                    // The row is matched on both id and mobile_id__v because a record created
                    // offline may be stored under either one.
                    conn.CreateCommand($"DELETE from {sobject.SObjName} where id = ? or mobile_id__v = ?", sobject.id, sobject.id).ExecuteNonQuery();
                }
                else
                {
                    conn.CreateCommand($"DELETE from {sobject.SObjName} where id = ?", sobject.id ?? string.Empty).ExecuteNonQuery();
                }

                if (sobject.SObjName == "call2__v")
                {
                    SeltaVo.Service.ActivityLog.updateActionLog("Delete",
                        "call2__v",
                        $"Delete Call with id = {sobject.id}, Mobile ID = {sobject.mobile_id__v}", /*arbitrary*/ (SeltaVo.Service.ActivityLog.logid)(-1));
                }

                Dictionary<string, ISet<string>> cascadeIds = new Dictionary<string, ISet<string>>();
                //find all object in the relationship that needs cascade delete;
                cascadeDelete(conn, sobject.SObjName, sobject.id, sobject.mobile_id__v, cmd, cascadeIds);
                if (allIds == null)
                    allIds = new HashSet<string>();
                allIds.Add(sobject.id);
                // For example, deleting a call that has two detail rows gives cascadeIds = {
                // "call2_detail__v": {d1, d2} }. That produces one DELETE with "id in (d1,d2)",
                // and d1 and d2 are added to allIds.
                foreach (var pair in cascadeIds.AsEnumerable())
                {
                    //first build the ids for this sobject, without deletetracking the id since the delete record stores on the parent id only
                    var idList = StringUtils.ToCommaSeperated(pair.Value);
                    
                    // The mobile_id__v branch is taken only if at least one collected id is longer
                    // than 20 characters and the child table has that column.
                    if (pair.Value.Any(x => x.Length > 20) && _metadataProvider.DoesFieldExist(pair.Key, "mobile_id__v"))
                    {
                        cmd.CommandText = "DELETE from " + pair.Key +
                            " where id in " + idList +
                            " or mobile_id__v in " + idList;
                    }
                    else
                    {
                        cmd.CommandText = "DELETE from " + pair.Key + " where id in " + idList;
                    }
                    cmd.ExecuteNonQuery();

                    //track the deteleted ids
                    allIds.UnionWith(pair.Value);
                }
                
                // MIFR rows are cascaded only for calls whose id is longer than 20 characters.
                // Fulfillments with status completed__v are kept.
                if (sobject.SObjName == "call2__v" && sobject.id.Length > 20)
                {
                    //cascade the delete to MIFRs for only offline Calls. This is needed when a user deletes a line from an offline call with an inserted MIFR
                    foreach (var mifr in RepoMedicalInqFF.GetMIFRs(sobject.id, sobject.mobile_id__v))
                    {
                        if (mifr.medical_inquiry_fulfillment_respo_status__v != "completed__v")
                            Delete(mifr, null);
                    }
                }
                if (conn.DoesTableExist("DeleteTracking_vod"))
                {
                    foreach (string allid in allIds)
                    {
                        // The root id is left out of DeleteTracking_vod because the DeletedObjects
                        // entry above already covers it. Only cascaded ids are tracked here.
                        if (allid != sobject.id)
                        {
                            conn.CreateCommand("REPLACE INTO DeleteTracking_vod (id, DeleteDate) VALUES (?, date('now'))",
                                            allid ?? string.Empty).ExecuteNonQuery();
                        }
                    }
                }
                // Every pending log and error entry is purged for the root and all cascaded ids,
                // so that sync does not upload rows that no longer exist. allIds always contains
                // at least the root id, so the list is never empty.
                var ids = StringUtils.ToCommaSeperated(allIds);
                cmd.CommandText = "DELETE from UpdateLog_vod where id in " + ids;
                cmd.ExecuteNonQuery();

                cmd.CommandText = "DELETE from AddLog_vod where id in " + ids;
                cmd.ExecuteNonQuery();

                cmd.CommandText = "DELETE from ErrorList_vod where id in " + ids;
                cmd.ExecuteNonQuery();

                cmd.CommandText = "DELETE from ErrorTransactions_vod where SObjectId in " + ids;
                cmd.ExecuteNonQuery();

                if (isErrorObject)
                {
                    SeltaVo.Sync.MobileTransactionUtils.deleteErrorTransactionAndList(conn, sobject.id,sobject.mobile_id__v);
                }
            }            
			catch (SQLiteException ex)
			{
				SeltaVo.Service.Logger.Critical("Delete", ex.Message + " " + sobject.ToString());
				return false;
			}
			return true;
        }

        /// <summary>
        /// Recursively fills cascadeIds with child table name -&gt; ids of the rows to remove. The
        /// caller deletes them. Relationships without HasCascadeDelete are skipped, except where
        /// special handling below applies.
        /// </summary>
        protected void cascadeDelete(SQLiteConnection conn, string sobjectName, string sobjectId, string sobjectMobileId,
                SQLiteCommand Cmd, Dictionary<string, ISet<string>> cascadeIds)
        {
            //first find all child relationship that has cascaded delete
            var describe = _metadataProvider.GetDescribeObjectResult(sobjectName);
            if (describe == null || describe.ChildRelationships == null)
                return;

            foreach (ChildRelationship childRelationship in describe.ChildRelationships)
            {
                if (!childRelationship.HasCascadeDelete)
                {
                    //relationship that needs special handling
                    string sChildField = childRelationship.Field;
                    string sChildObject = childRelationship.ChildObject;
                    // For references from call2__v or interaction__v to the listed object types,
                    // the child keeps its row and only the reference column is blanked.
                    if (sChildField.Equals("call2__v")
                        || sChildField.Equals("interaction__v"))
                    {
                        if ((sChildObject.Equals("medical_inquiry__v") || sChildObject.Equals("medical_insight__v") ||
                            sChildObject.Equals("commercial_insight__v") || sChildObject.Equals("inventory_monitoring__v") ||
                            sChildObject.Equals("order__v") || sChildObject.Equals("action_item__v") || "call_objective__v".Equals(sChildObject)))
                        {
                            //only checking object presence
							if (_metadataProvider.GetDescribeObjectResult(childRelationship.ChildObject) == null)
							{
								continue;
							}
                            // Call objectives that support recurring and parent links get their
                            // own handling. Only the objectives that have no parent lose their
                            // call reference, and they are marked changed for sync.
                            if ("call_objective__v".Equals(childRelationship.ChildObject) && _metadataProvider.DoesFieldExist("call_objective__v", "recurring__v") && _metadataProvider.DoesFieldExist("call_objective__v", "parent_objective__v"))
                            {
                                RemoveCallObjectiveReference(conn, sobjectId, sobjectMobileId);
                            }
                            else
                            {
								//Either Id / object has sanitized mobile Id, remove all recordsin required database
								if (sobjectId == sobjectMobileId || string.IsNullOrEmpty(sobjectMobileId))
	                            	conn.CreateCommand($"Update {childRelationship.ChildObject} set {childRelationship.Field} = '' where {childRelationship.Field} = ?", sobjectId).ExecuteNonQuery();
								else
									conn.CreateCommand($"Update {childRelationship.ChildObject} set {childRelationship.Field} = '' where ({childRelationship.Field}=? OR {childRelationship.Field}=?)", sobjectId, sobjectMobileId).ExecuteNonQuery();
                                continue;
                            }
                        }
                    }
                    //unfortunately, if the sobject is a call or inserted event, removing call_objective__v will wipe out the call objective for ALL calls on a given day
                    //bearing in mind we can create inserted calls and inserted events.
                    if (!"call_objective__v".Equals(childRelationship.ChildObject))
                    {
                        bool allowByPassInsertCall = (sobjectName == "call2__v" && childRelationship.ChildObject.Equals("call2__v") && childRelationship.Field.Equals("parent_call__v"));
                        if (sobjectId.Length < 20 && !allowByPassInsertCall)
                        {
                            //only check inserted call's relationship.
                            continue;
                        }
                    }
                }
                var childSafeTableName = _metadataProvider.GetSafeName(childRelationship.ChildObject);
                //check if the table exist
                if (CommonServiceLocator.ServiceLocator.Current.GetInstance<SeltaVo.Service.IMetadataDbService>().DoesTableExist(childSafeTableName, conn))
                {
                    //get all children id with the relational field
                    HashSet<string> ids = new HashSet<string>();
                    var mobileMapping = new Dictionary<string, string>();
                    //search mobile id for call object and call objective.
                    bool searchMobileId = "call_objective__v".Equals(childRelationship.ChildObject) 
                                            && _metadataProvider.DoesFieldExist("call_objective__v", "recurring__v")
                                            && _metadataProvider.DoesFieldExist("call_objective__v", "parent_objective__v");
                    var queryCols = _metadataProvider.DoesFieldExist(childSafeTableName, "mobile_id__v") 
                        ? "id, mobile_id__v"
                        : "id";
                    var conditions = string.Empty;
                    if (searchMobileId)
                    {
                        // Only non-recurring objectives that have a parent objective are collected
                        // here. They are deleted and each one also gets its own DeletedObjects
                        // entry below.
                        conditions = " AND recurring__v='false' AND parent_objective__v <> '' AND parent_objective__v IS NOT NULL";
                        if (_metadataProvider.DoesFieldExist("call_objective__v", "name__v"))
                            queryCols = $"{queryCols}, name__v";

                        if (_metadataProvider.DoesFieldExist("call_objective__v", "Parent_Id"))
                            queryCols = $"{queryCols}, Parent_Id";                       
                    }
                    string selectQuery;
                    object[] selectArgs;
                    if (string.IsNullOrEmpty(sobjectMobileId) || string.Equals(sobjectId, sobjectMobileId))
                    {
                        selectQuery = $"Select {queryCols} from {childSafeTableName} where {childRelationship.Field}=?";
                        selectArgs = new object[] { sobjectId };
                    }
                    else
                    {
                        selectQuery = $"Select {queryCols} from {childSafeTableName} where ({childRelationship.Field}=? or {childRelationship.Field}=?)";
                        selectArgs = new object[] { sobjectId, sobjectMobileId };
                    }
                    if (!string.IsNullOrEmpty(conditions))
                        selectQuery += conditions;//addtional condition for sql

                    var deleteTrackingRef = new Dictionary<string, Tuple<string, string, string>>();
                    SQLiteCommand selectCmd = conn.CreateCommand(selectQuery, selectArgs);
                    using (var reader = selectCmd.ExecuteReader())
                    {
                        int columnIndex = reader.GetOrdinal("id");
                        // When the table has no mobile_id__v, this column lookup is expected to
                        // return a negative index, so mobile_id stays empty.
                        int mobileColumnIndex = reader.GetOrdinal("mobile_id__v");
                        int nameIndex = -1, parentIdIndex = -1;
                        if (searchMobileId)
                        {
                            nameIndex = reader.GetOrdinal("name__v");
                            parentIdIndex = reader.GetOrdinal("Parent_Id");
                        }	
                        while (reader.Read())
                        {
                            string child_id = reader.ValString(columnIndex);
                            string mobile_id = string.Empty;
                            if (mobileColumnIndex >= 0)
                            {
                                mobile_id = reader.ValString(mobileColumnIndex);
                            }
                            //in a circular relationship, since a previously ran cmd sets a field to '', we need to avoid deleting the same relationship again.
                            //in particular this happens on sampleline, but could happen on any circular relationship queries
                            if (!string.IsNullOrEmpty(child_id))
                            {
                                // Ids already collected for this table are skipped. This ends the
                                // recursion on circular relationships, where an earlier update has
                                // already blanked the field.
                                if (!cascadeIds.ContainsKey(childSafeTableName) || !cascadeIds[childSafeTableName].Contains(child_id))
                                {
                                    mobileMapping[child_id] = mobile_id;
                                    // Both the id and the mobile id are added to the delete set so
                                    // that the later "id in ... or mobile_id__v in ..." clause
                                    // matches either form.
                                    ids.Add(child_id);//whichever has id is a new id
                                    if (!string.IsNullOrEmpty(mobile_id))//resolve mobile id if it is
                                        ids.Add(mobile_id);
                                    if (searchMobileId)
                                    {
                                        var nameValue = string.Empty;
                                        if (nameIndex >= 0)
                                        {
                                            //object missing name should also be included
                                            nameValue = reader.ValString(nameIndex);
                                        }
                                        var parentValue = string.Empty;
                                        if (parentIdIndex >= 0)
                                        {
                                            parentValue = reader.ValString(parentIdIndex);
                                        }
                                        deleteTrackingRef[child_id] = new Tuple<string, string, string>(mobile_id, nameValue, parentValue);
                                    }
                                }
                            }
                        }
                    }

                    if(deleteTrackingRef.Count > 0)
                    {
                        foreach(var pair in deleteTrackingRef)
                        {
                            conn.CreateCommand("REPLACE into DeletedObjects (id, ObjectType, mobile_id__v, ObjectName, TimeStamp, ParentId) values (?,?,?,?,?,?)",
                                pair.Key, "call_objective__v", pair.Value.Item1 ?? string.Empty, pair.Value.Item2 ?? string.Empty,
                                DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.fffK"), pair.Value.Item3 ?? string.Empty).ExecuteNonQuery();
                        }
                    }

                    // now add all children relationship onto the cascade query
                    if (ids.Count > 0)
                    {
                        if (cascadeIds.ContainsKey(childSafeTableName))
                        {
                            cascadeIds[childSafeTableName].UnionWith(ids);
                        }
                        else
                        {
                            cascadeIds.Add(childSafeTableName, ids);
                        }

                        //cehck if any of the new cascaed id contains relationship that also needs to be cascadeded
                        foreach (var pair in mobileMapping)
                        {
                            string cIdNew = pair.Key;
                            string mIdNew = pair.Value;
                            // The recursion follows each newly collected child using its own id
                            // and mobile id. The shared cascadeIds map is what stops repeats.
                            cascadeDelete(conn, childSafeTableName, cIdNew, mIdNew, Cmd, cascadeIds);
                        }  
                    
                    }
                }
            }
        }

        protected void InvalidateAccountCacheing()
        {
            CommonServiceLocator.ServiceLocator.Current.GetInstance<SeltaVo.Cache.IAccountViewCountCache>().Clear();
        }

        //handles delete of call objectives: draft calls that have inserted call objectives created from this call can still be deleted,
        //only the reference of the call objective to the call is cleared
        private void RemoveCallObjectiveReference(SQLiteConnection conn, string sobjectId, string sobjectMobileId )
        {
            SQLiteCommand cmd = conn.CreateCommand();
            if (sobjectId == sobjectMobileId || string.IsNullOrEmpty(sobjectMobileId))
            {
                cmd.CommandText = "Update call_objective__v set call2__v = '', IsChanged_vod='true' where call2__v =? AND (parent_objective__v = '' OR parent_objective__v IS NULL)";
                cmd.Bind(sobjectId ?? string.Empty);
            }
            else
            {
                cmd.CommandText = "Update call_objective__v set call2__v = '', IsChanged_vod='true' where (call2__v=? OR call2__v=?) AND (parent_objective__v = '' OR parent_objective__v IS NULL)";
                cmd.Bind(sobjectId ?? string.Empty);
                cmd.Bind(sobjectMobileId);
            }

            cmd.ExecuteNonQuery();
		}

        /// <summary>
        /// Tranform SObject to SQL entries based on metadata.
        /// </summary>
        /// <param name="sobject"></param>
        /// <returns></returns>
        public virtual Dictionary<string, string> ToBufferValues(SObject sobject, bool update, bool createShadowAccount = false)
        {
            // Returns column name -> value text in invariant culture. Fields outside SelectFields
            // are skipped when SelectFields is set, except when inserting a field that has a
            // default value formula.
            Dictionary<string, string> bufferValues = new Dictionary<string, string>();   
            List<string> sysFieldList = _metadataProvider.GetSysFields(sobject.SObjName, update).ToList();
            if (sysFieldList != null && !SkipUploadLog)
            {
                sysFieldList.Add("UploadTimeStamp");
            }
            DescribeObjectResult describe = _metadataProvider.GetDescribeObjectResult(sobject.SObjName);
            //if describe is null, it means schema for this object does not exist, shouldn't proceed further
            if (describe == null)
                return bufferValues;

            foreach (Field field in describe.Fields)
            {
                /*
                * Field list will cause the app to go into either of 3 different code paths for building the query - first if, second if, or neither.
                * 
                * The first if is if you're creating a new object. In this case, you have a name (no default value for name is provided, but I assume it would follow suit), and a formula-based default value, indicating some value will be calculated based on the input. 
                * This formula may generate a value even if the field is not visible on the layout, so this screen should only populate the fields that were not visible on the layout and added the formula value.. 
                * We assume that the formula-populated fields are added to the select fields
                * 
                * The second if is if you're editing an object, or robustification for a new object (probably creating a new SObject with the one argument new constructor for sObject), in this case you start with no information about the object, so you must generate all fields of the object. This is a pretty heavy request.
                * 
                * Neither if is meant to catch anything that's just going through a straightforward save, in which case the select fields will be null and you have no default value
                * */
                if (SelectFields != null && !SelectFields.Contains(field.Name) && (update || string.IsNullOrEmpty(_metadataProvider.GetDefaultValueFormula(sobject.SObjName, field.Name, sobject.object_type__v))))
                    continue;
                // With createShadowAccount every described field is written, even fields that are
                // not editable or creatable.
                if ((
                        field.Editable || field.Creatable || ReadOnlyFieldsToSave.Contains(field.Name) || field.FormulaField ||
                        field.IsLookupField || field.Rollup) || createShadowAccount)
                {
                    bufferValues.Add(field.Name, ValueFormatterAPI.ValueToString(sobject.GetValue(field.Name), field, CultureInfo.InvariantCulture, true));
                }
            }

            string userId = _metadataProvider.GetUserInfo()?.userId ?? string.Empty;
            #region map special fields to actual values
            for (int i = 0; i < sysFieldList.Count; i++)
            {
                string syskey = sysFieldList[i];
                switch (syskey)
                {
                    case "created_by__v":
                        bufferValues["created_by__v"] = userId;
                        break;

                    case "created_date__v":
                    case "mobile_created_datetime__v":
                        bufferValues[syskey] = LocalizationUtils.convertSourceDatetimeToDBString(DateTime.Now);
                        break;

                    case "last_device__v":
                        var picklists = _metadataProvider.GetPicklistEntries(sobject.SObjName, "last_device__v", sobject.object_type__v);
                        bufferValues["last_device__v"] = picklists.Any(x => "winmodern__v".Equals(x.Name)) ? "winmodern__v" : string.Empty;
                        break;

                    case "modified_by__v":
                        bufferValues["modified_by__v"] = userId;
                        break;

                    case "modified_date__v":
                    case "mobile_last_modified_datetime__v":
                        bufferValues[syskey] = LocalizationUtils.convertSourceDatetimeToDBString(DateTime.Now);
                        break;

                    case "UploadTimeStamp":
                        // UploadTimeStamp is set one year ahead, and only when upload logging is
                        // on.
                        bufferValues[syskey] = LocalizationUtils.convertSourceDatetimeToDBString(DateTime.Now.AddYears(1));
                        break;

                    case "ownerid__v":
                        string val = null;
                        bufferValues.TryGetValue("ownerid__v", out val);
                        // An owner that is blank is set to the current user, both in the buffer
                        // and on the object itself.
                        if (string.IsNullOrWhiteSpace(val))
                        {
                            bufferValues["ownerid__v"] = userId;	// setup the default owner
                            sobject.SetValue("ownerid__v", userId);
                        }
                        break;

                    default:
                        break;
                }
            }
            #endregion
            return bufferValues;
        }

		/// <summary>Get the parent for the provided relationship key if it exists. </summary> 
		///<param name="key">the relationship name of the parent</param>
		///<returns>the relationship's parent</returns>
		///<returns>If the key is not in the parents of tihs dataservice, this returns null</returns>
		public IDataService GetParent(string key)
		{
			if (key == null)
				return null;
			IDataService parent = null;
			_parents.TryGetValue(key, out parent);
			return parent;
		}
		/// <summary>Get the child for the provided relationship key if it exists. </summary> 
		///<param name="key">the relationship name of the child</param>
		///<returns>the relationship's child</returns>
		///<returns>If the key is not in the children of tihs dataservice, this returns null</returns>
		public IDataService GetChild(string key)
		{
			if (key == null)
				return null;
			IDataService child = null;
			_children.TryGetValue(key, out child);
			return child;
		}

		public IDictionary<string, IDataService> GetParents()
		{
			return _parents;
		}

		public IDictionary<string, IDataService> GetChildren()
		{
			return _children;
		}

		public IList<object> GetBindValues()
		{
			return _bindVars;
		}

        public void CleanupResult() 
        {
            if (SObjects != null)
                SObjects.Clear();
            foreach (KeyValuePair<string, IDataService> c in _children) 
			{
				c.Value.CleanupResult();
			}
            foreach (KeyValuePair<string, IDataService> p in _parents) 
			{
				p.Value.CleanupResult();
			}
        }
        /// <summary>
        /// Name on person accounts, primary_parent__v under simple hierarchy, attachment
        /// BodyLength, and bookkeeping fields are never recorded in the update log.
        /// </summary>
        private bool CanAddtoUpdateLog(SObject sObject, string fieldName)
        {
            if (sObject is MAccount)
            {
                if (fieldName.Equals("name__v") && (sObject as MAccount).ispersonaccount__v)
                {
                    return false;
                }
                if (fieldName.Equals("primary_parent__v") && TortenexSettings.GetBooleanWithDefault("enable_simple_hierarchy__v", false))
                {
                    return false;
                }
            }
            else if(sObject is MAttachment && fieldName == "BodyLength")
            {
                return false;
            }

            if (fieldName == "UploadTimeStamp" || fieldName == "id" 
                || fieldName == "modified_by__v" || fieldName == "modified_date__v"
                || fieldName == "IsChanged_vod")
            {
                return false;
            }

            return true;
        }
        #endregion
    }
}
