/*
 * Clears the IsNew_vod and IsChanged_vod flags in the local SQLite store for one master record and
 * its related detail records. clearRealTimeFlags updates the SObjectType table for Id, then the
 * ChildSObjectType table for every key in RelatedMDIds, binding values as positional parameters.
 * Each update logs its SQL, and any exception it throws is logged and not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SeltaVo.Service;
using SQLite;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using System.Linq;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Utilities;

namespace SeltaVo.Sync
{
	[DataContract]
	public class MasterDetailObjectInfo
	{
		private IMetadataProvider _metadataProvider;

		/// <summary>
		/// Resolved from the ServiceLocator on first access and then cached, so the locator must be
		/// configured before clearRealTimeFlags runs.
		/// </summary>
		private IMetadataProvider MetadataProvider
		{
			get { return _metadataProvider ?? (_metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>()); }
		}

		[DataMember]
		public string Id { get; set; }

		[DataMember]
		public bool IsNew { get; set; }

		[DataMember]
		public string SObjectType { get; set; }

		[DataMember]
		public string ChildSObjectType { get; set; }

		[DataMember]
		public string ParentFieldName { get; set; }

		[DataMember]
		public string MobileId { get; set; }

		private Dictionary<string, bool> _relatedMDIds = new Dictionary<string, bool>();
		
		[DataMember]
		public Dictionary<string, bool> RelatedMDIds
		{
			get { return _relatedMDIds; }
			set { _relatedMDIds = value; }
		}


		/// <summary>
		/// DataContract deserialization skips field initializers, so this puts back an empty
		/// dictionary when the stream carried none; clearRealTimeFlags reads its keys.
		/// </summary>
		[OnDeserialized]
		private void OnDeserialized(StreamingContext c)
		{
			if (_relatedMDIds == null)
			{
				_relatedMDIds = new Dictionary<string, bool>();
			}
		}


		public void clearRealTimeFlags(SQLiteConnection conn)
		{
			SQLiteCommand sQLiteCommand = conn.CreateCommand();
			// Ids longer than 20 characters also match on mobile_id__v when SObjectType has that
			// field; e.g. a 36-character Id is bound twice, once per placeholder.
			if (!string.IsNullOrEmpty(Id) && Id.Length > 20 && MetadataProvider.DoesFieldExist(SObjectType, "mobile_id__v"))
			{
				sQLiteCommand.CommandText = $"Update {SObjectType} set IsNew_vod = 'false', IsChanged_vod = 'false' where id = ? or mobile_id__v = ?";
				sQLiteCommand.Bind(Id);
				sQLiteCommand.Bind(Id);
			}
			else
			{
				sQLiteCommand.CommandText = $"Update {SObjectType} set IsNew_vod = 'false', IsChanged_vod = 'false' where id = ?";
				sQLiteCommand.Bind(Id);
			}
			Logger.Info("SQL", sQLiteCommand.CommandText);
			try
			{
				sQLiteCommand.ExecuteNonQuery();
			}
			catch (Exception ex)
			{
				Logger.WriteException("master detail clearFlags", ex);
			}
			
			IEnumerable<string> relatedMDs = RelatedMDIds.Select(x => x.Key);
			// Skipped when there are no keys, which also keeps BindInList from producing an empty
			// IN list.
			if(relatedMDs.Any())
			{
				sQLiteCommand = conn.CreateCommand();
				if (MetadataProvider.GetFieldDefn(ChildSObjectType, "mobile_id__v", true) != null)
				{
					if (relatedMDs.Any(x => x != null && x.Length > 20))
					{
						// Parameters are positional, so the id list must be bound before the
						// mobile id list to match their order in the SQL text.
						string vodids = BindInList(sQLiteCommand, relatedMDs);
						string mobileids = BindInList(sQLiteCommand, relatedMDs.Where(x => x != null && x.Length > 20));
						sQLiteCommand.CommandText = $"Update {ChildSObjectType} set IsNew_vod='false', IsChanged_vod='false' where id IN {vodids} OR {"mobile_id__v"} IN {mobileids}";
					}
					else
					{
						sQLiteCommand.CommandText = "Update " + ChildSObjectType + " set IsNew_vod='false', IsChanged_vod='false' where id IN " + BindInList(sQLiteCommand, relatedMDs);
					}
				}
				else
				{
					sQLiteCommand.CommandText = "Update " + ChildSObjectType + " set IsNew_vod='false', IsChanged_vod='false' where id IN " + BindInList(sQLiteCommand, relatedMDs);
				}
				Logger.Info("SQL", sQLiteCommand.CommandText);
				try
				{
					sQLiteCommand.ExecuteNonQuery();
				}
				catch (Exception exception)
				{
					Logger.WriteException("master detail clearFlags related objects", exception);
				}
			}
		}

		/// <summary>
		/// Binds each value in order and returns one placeholder per value; e.g. three values give
		/// (?,?,?).
		/// </summary>
		private static string BindInList(SQLiteCommand command, IEnumerable<string> values)
		{
			List<string> placeholders = new List<string>();
			foreach (string value in values)
			{
				command.Bind(value);
				placeholders.Add("?");
			}
			return "(" + string.Join(",", placeholders) + ")";
		}
		
	}
}
