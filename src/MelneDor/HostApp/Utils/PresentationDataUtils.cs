/*
 * Keeps an in-memory cache of Presentation_data rows (id, favorite flag, last-opened) keyed by id.
 * The cache loads lazily from the main database on first lookup and is kept in step with writes.
 * All cache access goes through _presDataLock; because C# locks are re-entrant, methods already
 * holding it can call loadIfNotLoaded and IsPresDataRowExists. ClearPresData drops the cache so
 * the next lookup reloads it, and UpsertPresData creates the table if needed, writes the row and
 * then updates the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Wrappers;
using SeltaVo.Model;

namespace MelneDor.HostApp.Utils
{
	public class PresentationDataUtils : IPresentationDataUtils
	{
		private readonly ILogWrapper _logger;
		private readonly IDataBaseService _dataBaseService;
		/// <summary>
		/// Null means not loaded yet; a query that returns null leaves an empty dictionary here
		/// instead.
		/// </summary>
		private Dictionary<string, PresentationData> _presData = null;
		private object _presDataLock = new object();

		public PresentationDataUtils(IDataBaseService dataBaseService, ILogWrapper logger)
		{
			_dataBaseService = dataBaseService;
			_logger = logger;
		}

		public void ClearPresData()
		{
			lock (_presDataLock)
			{
				_presData = null;
			}
		}

		public PresentationData GetPresData(string presId, string mobilePresId)
		{
			if (string.IsNullOrEmpty(presId) && string.IsNullOrEmpty(mobilePresId))
			{
				return null;
			}
			lock (_presDataLock)
			{
				if (!this.loadIfNotLoaded())
				{
					return null;
				}
				// presId takes precedence; mobilePresId is consulted only when presId is empty or
				// not cached.
				if (!string.IsNullOrEmpty(presId) && _presData.ContainsKey(presId))
				{
					return _presData[presId];
				}
				else if (!string.IsNullOrEmpty(mobilePresId) && _presData.ContainsKey(mobilePresId))
				{
					return _presData[mobilePresId];
				}
				return null;
			}
		}

		private bool loadIfNotLoaded()
		{
			lock (_presDataLock)
			{
				// Only a null cache triggers a load; an empty dictionary counts as loaded.
				if (_presData == null)
				{
					return this.loadPresData();
				}
				return true;
			}
		}

		public bool IsPresDataRowExists(string presId, string mobilePresId)
		{
			// Unlike GetPresData, an empty presId returns false even when mobilePresId is given.
			if (string.IsNullOrEmpty(presId))
			{
				return false;
			}
			lock (_presDataLock)
			{
				if (!this.loadIfNotLoaded())
				{
					return false;
				}
				return this._presData.ContainsKey(presId)
					   || (!string.IsNullOrEmpty(mobilePresId) && this._presData.ContainsKey(mobilePresId));
			}
		}

		private bool loadPresData()
		{
			try
			{
				// A missing table returns false and leaves the cache null, so every later lookup
				// checks for the table again.
				if (!_dataBaseService.DoesTableExist(_dataBaseService.MainDbConn, "Presentation_data"))
				{
					return false;
				}
				string queryStr = "SELECT id, IsFavorite, LastOpened FROM Presentation_data";
				var queryResult = _dataBaseService.Query<PresentationData>(_dataBaseService.MainDbConn, queryStr);
				if (queryResult != null)
				{
					// ToDictionary throws on duplicate ids; the catch logs it and returns false,
					// leaving the cache null.
					_presData = queryResult.ToDictionary(x => x.id);
					return true;
				}
				// The cache becomes empty, but false is returned, so this caller finds nothing and
				// later calls treat the cache as loaded.
				_presData = new Dictionary<string, PresentationData>();
				return false;
			}
			catch (Exception ex)
			{
				_logger.Error(ex);
				return false;
			}
		}

		private bool createTable()
		{
			try
			{
				// Making id the primary key lets the REPLACE INTO below overwrite an existing row
				// with the same id.
				StringBuilder strDblCreation = new StringBuilder("CREATE table Presentation_data ");
				strDblCreation.Append("(id TEXT primary key, ");
				strDblCreation.Append("IsFavorite Boolean, ");
				strDblCreation.Append("LastOpened TEXT)");
				_dataBaseService.ExecuteNonQuery(_dataBaseService.MainDbConn, strDblCreation.ToString());
				return true;
			}
			catch (Exception ex)
			{
				_logger.Error(ex);
				return false;
			}
		}

		public bool UpsertPresData(PresentationData presentationData)
		{
			try
			{
				if (!_dataBaseService.DoesTableExist(_dataBaseService.MainDbConn, "Presentation_data"))
				{
					if (!createTable())
						return false;
				}
				var columns = new List<string>()
				{
					"id",
					"IsFavorite",
					"LastOpened"
				};
				// One "?" per column gives "REPLACE INTO Presentation_data
				// (id,IsFavorite,LastOpened) VALUES (?,?,?)", with the values bound from
				// queryParams in the same order.
				var columnValues = new List<object>();
				foreach (string columnName in columns)
				{
					columnValues.Add("?");
				}
				string insertStatement = $"REPLACE INTO Presentation_data ({string.Join(",", columns)}) VALUES ({string.Join(",", columnValues)})";
				List<object> queryParams = new List<object>()
				{
					presentationData.id,
					presentationData.IsFavorite,
					presentationData.LastOpened
				};
				this._dataBaseService.ExecuteNonQuery(_dataBaseService.MainDbConn, insertStatement, queryParams.ToArray());                
				lock (_presDataLock)
				{
					// The same id is passed as both arguments; if the cache was not loaded, this
					// call loads it, and the load already includes the row just written, so the
					// indexer branch runs.
					if (this.IsPresDataRowExists(presentationData.id, presentationData.id))
					{
						this._presData[presentationData.id] = presentationData;
					}
					else
					{
						this._presData.Add(presentationData.id, presentationData);
					}
				}
				return true;
			}
			catch (Exception ex)
			{
				// Any failure in table creation, the write or the cache update is logged and
				// reported as false; a failure in the cache update comes after the database write
				// has already run.
				this._logger.Error(ex);
				return false;
			}
		}
	}
}
