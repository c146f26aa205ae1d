/*
 * Builds the data behind a database settings screen: localized captions, the last sync and refresh
 * times, the pending change count, the database file size and a per-object record count table.
 * DBSize and ObjInfo each take a pooled connection, hold its lock for the whole query, and log and
 * swallow any query error rather than throw. ObjInfo stores the list it builds in _objInfo, and
 * Sort later reorders that stored list. So ObjInfo must be read before Sort is called.
 */
using System;
using System.Linq;
using SeltaVo.Database;
using SQLite;
using SeltaVo.Localization;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Sync;

namespace SeltaVo.ViewModel.SettingsPane
{
    public class VMDatabasePage : TortenexObservableObject
    {
        private readonly IMetadataDbService _metadataDbService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataDbService>();
        /// <summary>
        /// Holds the list built by the most recent ObjInfo read. Sort works on this field, so it is
        /// null until ObjInfo has been read once.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<ObjectInfo> _objInfo;

         /// <summary>
         /// Each LABEL_ property looks up a message catalog entry by key and category, and falls
         /// back to the given English text when no entry is found.
         /// </summary>
         public string LABEL_LASTSYNC
         {
              get
              {
                   return MessageManager.getMessageCatalogWithDefault( MessageCatalogConstants.MSG_TABLET_LAST_SYNC, MessageCatalogConstants.MSG_CAT_Blackberry, "Last Sync" );
              }
         }

         public string LABEL_SYNC
         {
              get
              {
                 return MessageManager.getMessageCatalogWithDefault( "REFRESH", MessageCatalogConstants.MSG_CAT_SYNC, "Refresh" );
              }
         }

         public string LABEL_PENDING_CHANGES
         {
              get
              {
                   return MessageManager.getMessageCatalogWithDefault( MessageCatalogConstants.MSG_TABLET_PENDING_CHANGES, MessageCatalogConstants.MSG_CAT_TABLET, "Pending changes" );
              }
         }

         public string LABEL_LAST_REFRESH
         {
              get
              {
                   return MessageManager.getMessageCatalogWithDefault( "LAST_REFRESH", MessageCatalogConstants.MSG_CAT_IPAD, "Last Refresh" );
              }
         }

         public string LABEL_DATABASE_SIZE
         {
              get
              {
                   return MessageManager.getMessageCatalogWithDefault( "DATABASE_SIZE", MessageCatalogConstants.MSG_CAT_Blackberry, "Database size" );
              }
         }

         public string LABEL_REFRESH
         {
              get
              {
                   return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_REFRESH_DB, MessageCatalogConstants.MSG_CAT_IPAD, "Refresh Database");
              }
         }

         public string LABEL_FULL_REFRESH
         {
             get
             {
                 return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_FULL_DATABASE_REFRESH, MessageCatalogConstants.MSG_CAT_OPTIONS, "Full Database Refresh");
             }
         }

         public string LABEL_OBJECT_NAME
         {
              get
              {
                   return MessageManager.getMessageCatalogWithDefault( "OBJECT_NAME", MessageCatalogConstants.MSG_CAT_IPAD, "Object Name" );
              }
         }

         public string LABEL_RECORD_COUNT
         {
              get
              {
                   return MessageManager.getMessageCatalogWithDefault( "RECORD_COUNT", MessageCatalogConstants.MSG_CAT_IPAD, "Record Count" );
              }
         }

         /// <summary>
         /// Both timestamps come from the metadata service and are formatted for the user's locale
         /// on every read. Nothing is cached.
         /// </summary>
         public string LastSync
         {
              get { return LocalizationUtils.convertDatetimeToLocalUserFormat(_metadataDbService.GetLastSyncTimestamp());}
         }

         public string LastRefresh
         {
              get { return LocalizationUtils.convertDatetimeToLocalUserFormat(_metadataDbService.GetLastRefreshTimestamp());}
         }

         /// <summary>
         /// Counts the pending changes again on each read and returns the number as text for
         /// binding.
         /// </summary>
         public string PendingChangesCount
         {
              get { return RefreshUtils.countPendingChanges().ToString(); }
         }

         public string DBSize
         {
             get
             {
                 int pageCount = 0;
                 var conn = DbFunc.NewPooledConn;
                 using (conn.Lock())
                 {
                     var command = conn.CreateCommand();
                     command.CommandText = "Pragma page_count";
                     try
                     {
                         using (var readerPageCount = command.ExecuteReader())
                         {
                             readerPageCount.Read();
                             pageCount = Convert.ToInt32(readerPageCount.VGetString(0));
                         }
                     }
                     catch (Exception exception)
                     {
                         Service.Logger.WriteException("getPageCount", exception);
                     }

                     command.CommandText = "Pragma page_size";
                     try
                     {
                         using (var readerPageSize = command.ExecuteReader())
                         {
                             readerPageSize.Read();
                             // The multiply comes before the integer divide, so whole pages are
                             // not lost to rounding. For example, 2000 pages × 4096 bytes / 1024 =
                             // 8000, shown as "8000 KB".
                             pageCount = pageCount*Convert.ToInt32(readerPageSize.VGetString(0))/1024;
                         }
                     }
                     catch (Exception exception)
                     {
                         Service.Logger.WriteException("getPageSize", exception);
                     }

                     return pageCount + " KB";
                 }
             }
         }

         /// <summary>
         /// Runs one query for the object names, then one count query per object, all under a
         /// single connection lock. Every read of this property repeats all of these queries.
         /// </summary>
         public System.Collections.ObjectModel.ObservableCollection<ObjectInfo> ObjInfo
         {
             get
             {
                 // A new collection is made on each read and replaces _objInfo. Any view still
                 // bound to an earlier collection does not see later reads.
                 _objInfo = new System.Collections.ObjectModel.ObservableCollection<ObjectInfo>();
                 var conn = DbFunc.NewPooledConn;
                 using (conn.Lock())
                 {
                     var command = conn.CreateCommand();
                     command.CommandText = "Select ObjectName from DescribeObject order by ObjectName";
                     try
                     {
                         using (var readerName = command.ExecuteReader())
                         {
                             while (readerName.Read())
                             {
                                 var objName = readerName.VGetString(0);
                                 var command2 = conn.CreateCommand();
                                 // The object name is used as a quoted SQL identifier, with each
                                 // embedded double quote doubled. For example, a"b becomes "a""b".
                                 command2.CommandText = "Select Count(*) from \"" + objName.Replace("\"", "\"\"") + "\"";
                                 try
                                 {
                                     using (var readerCount = command2.ExecuteReader())
                                     {
                                         readerCount.Read();
                                         string count = readerCount.VGetString(0);
                                         _objInfo.Add(new ObjectInfo(objName, count));
                                     }
                                 }
                                 catch (Exception exception)
                                 {
                                     // When one object's count fails, only that object is left
                                     // out, and the loop goes on to the next name.
                                     Logger.WriteException("getCount", exception);
                                 }
                             }
                         }
                     }
                     catch (Exception exception)
                     {
                         // When the name query fails, the list keeps whatever rows were added
                         // before the failure and is still returned.
                         Logger.WriteException("getSObjectName", exception);
                     }
                 }

                 return _objInfo;
             }
         }

        /// <summary>
        /// Returns a new sorted collection and leaves _objInfo in its stored order. It depends on
        /// ObjInfo having been read first.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ObjectInfo> Sort( bool isAscend, string column )
        {
            // Any column value other than the two handled below keeps this ordering by name.
            var newOrderByClause = _objInfo.OrderBy( objectInfo => objectInfo.ObjectName ); // Default to sorting by object name.

            switch( column )
            {
                case "RecordCount":
                    // Ordering is on the count as a number, so "9" sorts before "10".
                    newOrderByClause = _objInfo.OrderBy( objectInfo => Convert.ToInt64( objectInfo.RecordCount ) );
                    break;
                case "ObjectName":
                    newOrderByClause = _objInfo.OrderBy( objectInfo => objectInfo.ObjectName );
                    break;
            }

            var newObservableCollection = new System.Collections.ObjectModel.ObservableCollection<ObjectInfo>( newOrderByClause );

            // Descending order is made by reversing the ascending result. Items with equal keys
            // therefore also come out in reverse of their stable ascending order.
            if( !isAscend )
            {
                newObservableCollection = new System.Collections.ObjectModel.ObservableCollection<ObjectInfo>( newObservableCollection.Reverse() );
            }

            return newObservableCollection;
        }
    }
}
