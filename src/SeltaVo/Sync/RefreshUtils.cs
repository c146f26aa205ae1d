/*
 * Decides between a full sync and a targeted refresh by comparing the freshly received object
 * descriptions in DescribeObjectNew with the stored ones in DescribeObject, and it also counts
 * local changes not yet uploaded. GetSyncType first seeds the refresh set from a stored option and
 * checks for a last sync timestamp. It then walks a CRC join row by row and calls
 * isObjectRefreshNeeded only for objects whose second CRC part changed. countPendingChanges opens
 * its own connection and sums counts from several change-tracking tables. Metadata services are
 * looked up through the service locator on each access.
 */
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Database;
using SeltaVo.Service;
using SeltaVo.Settings;

namespace SeltaVo.Sync
{

    public class RefreshUtils
    {
        /// <summary>
        /// Resolved from the service locator on every access rather than cached, so the current
        /// registration is always used.
        /// </summary>
        private static IMetadataProvider MetadataProvider => ServiceLocator.Current.GetInstance<IMetadataProvider>();
        private static IMetadataDbService MetadataDbService => ServiceLocator.Current.GetInstance<IMetadataDbService>();

        /// <summary>
        /// Determine whether a full sync or a refresh is needed, and collect the objects to refresh.
        /// </summary>
        public static SyncType GetSyncType(SQLiteConnection conn, ref ISet<string> objectsToRefresh)
        {
            // The stored option holds object names separated by semicolons, for example
            // "account__v;call2__v", and each piece is added as is to the caller's set. The set
            // must already exist, and these names stay in it whichever sync type is returned.
            string oldObjectNames = TortenexOptions.getVodOption(TortenexOptions.OBJECTSTOREFRESH, conn);
            if (!string.IsNullOrWhiteSpace(oldObjectNames))
            {
                foreach (string objectType in oldObjectNames.Split(';'))
                {
                    objectsToRefresh.Add(objectType);
                }
            }

            // Without a last sync timestamp there is nothing to compare against, so a full sync is
            // returned before any describe data is read.
            string lastModifiedDate = MetadataDbService.GetLastSyncTimestamp();
            if (string.IsNullOrEmpty(lastModifiedDate))
            {
                ActivityLog.updateActionLog("Sync", "", "No last update timestamp found. Forcing full refresh.", ActivityLog.logid.Restart_Sync_Error);
                return SyncType.Full;
            }
            // The left join keeps every object in DescribeObjectNew, and an object absent from
            // DescribeObject gets a null Old_CRC.
            SQLiteCommand cmd = conn.CreateCommand("Select a.ObjectName, a.CRC AS New_CRC, b.CRC AS Old_CRC from DescribeObjectNew a Left Outer Join DescribeObject b on b.ObjectName=a.ObjectName");

            try
            {
                using (SQLiteDataReader result = cmd.ExecuteReader())
                {
                    int objectNameIndex = result.GetOrdinal("ObjectName");
                    int newCrcIndex = result.GetOrdinal("New_CRC");
                    int oldCrcIndex = result.GetOrdinal("Old_CRC");
                    while (result.Read())
                    {
                        string objectType = result.ValString(objectNameIndex);
                        string newCrc = result.ValString(newCrcIndex);
                        // A null old CRC becomes "," so it passes the comma check below and splits
                        // into two empty parts. A new object then counts as changed whenever the
                        // second part of its new CRC is not empty.
                        string oldCrc = result.IsDBNull(oldCrcIndex) ? "," : result.ValString(oldCrcIndex);
                        // Each CRC is expected as two comma-separated parts. If either side lacks
                        // a comma, the whole sync becomes full at the first such row and reading
                        // stops there.
                        if (!newCrc.Contains(",") || !oldCrc.Contains(","))
                        {
                            ActivityLog.updateActionLog("Sync", "", "Old CRCs found. Forcing full refresh.", ActivityLog.logid.Restart_Sync_Info);
                            return SyncType.Full;
                        }

                        string[] newCrcArray = newCrc.Split(',');
                        string[] oldCrcArray = oldCrc.Split(',');
                        // Only the second CRC part decides the change: new "17,abc" against old
                        // "42,abc" is no change, while "17,abd" against "17,abc" is one.
                        if (!newCrcArray[1].Equals(oldCrcArray[1]))
                        {
                            ActivityLog.updateActionLog("Sync", "", objectType + " has changed shape, triggering Refresh.", ActivityLog.logid.Sync_Refresh);
                            // A changed CRC alone does not add the object, because the field-level
                            // comparison must also find a difference.
                            if (isObjectRefreshNeeded(objectType))
                            {
                                objectsToRefresh.Add(objectType);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                //will fall here if DescribeObject doesn't exist, that means this is the first time refresh so full sync
                Logger.Info("IsRefreshNeeded", e.Message);

                // Any failure in the query or while reading lands here. A missing DescribeObject
                // table gives full; otherwise refresh is returned with the names collected so far,
                // and the user__sys rule below is skipped.
                if (!MetadataDbService.DoesTableExist("DescribeObject"))
                    return SyncType.Full;
                else
                    return SyncType.Refresh;
            }

            // Refreshing user__sys also pulls in user_territory__v, and the set ignores it if it
            // is already present.
            if (objectsToRefresh.Contains("user__sys"))
            {
                objectsToRefresh.Add("user_territory__v");
            }

            return SyncType.Refresh;
        }

        /// <summary>
        /// Compares the old and new describes of one object field by field, returns true at the
        /// first difference it finds and logs the reason.
        /// </summary>
        internal static bool isObjectRefreshNeeded(string objectType)
        {
            IMetadataProvider metadataProvider = MetadataProvider;
            bool isRefreshNeeded = false;
            DescribeObjectResult oldDescribeResult = metadataProvider.GetDescribeObjectResult(objectType);
            // No stored describe means the object is new, so it always needs a refresh.
            if (oldDescribeResult == null)
            {
                ActivityLog.updateActionLog("Sync", "", "New object " + objectType + " found. Refreshing object " + objectType, ActivityLog.logid.Sync_Refresh_Object);
                return true;
            }
            // The new describe is the one just received into DescribeObjectNew.
            DescribeObjectResult newDescribeResult = metadataProvider.GetDescribeObjectNewResult(objectType);

            // Without a new describe there is nothing to compare, so false is returned.
            if (newDescribeResult == null)
                return isRefreshNeeded;

            //Find new fields
            foreach (Field newField in newDescribeResult.Fields)
            {
                bool fieldFound = false;
                // Fields are matched by name with a linear search, so a renamed field shows up as
                // an added one.
                foreach (Field oldField in oldDescribeResult.Fields)
                {
                    if (newField.Name.Equals(oldField.Name))
                    {
                        fieldFound = true;
                        if (!newField.Type.Equals(oldField.Type))
                        {
                            ActivityLog.updateActionLog("Sync", "", "Field " + newDescribeResult.Name + "." + newField.Name + " changed type from " + oldField.Type.ToString() + " to " + newField.Type.ToString() + ". Refreshing object" + objectType, ActivityLog.logid.Sync_Refresh_Field_Type);
                            return true;
                        }
                        else if (newField.Formula != null && !newField.Formula.Equals(oldField.Formula))
                        {
                            // The formula check runs only when the new field has a formula, so a
                            // formula that went from set to null does not trigger a refresh here.
                            ActivityLog.updateActionLog("Sync", "", "Field " + newDescribeResult.Name + "." + newField.Name + " changed formula from " + oldField.Formula + " to " + newField.Formula + ". Refreshing object" + objectType, ActivityLog.logid.Sync_Refresh_Field_Formula);
                            return true;
                        }

                        // Names are treated as unique, so the search stops at the first match.
                        break;
                    }
                }
                if (!fieldFound)
                {
                    ActivityLog.updateActionLog("Sync", "", "Field " + newField.Name + " added to " + newDescribeResult.Name + ". Refreshing object " + objectType, ActivityLog.logid.Sync_Refresh_Object);
                    return true;
                }
            }

            //Find removed fields.If the old object has more fields than the new one, then we can return true since there's a field removed
            if (oldDescribeResult.Fields.Length > newDescribeResult.Fields.Length)
            {
                // By this point every new field name was found among the old ones, so an old list
                // longer than the new one means at least one old field is gone. With equal lengths
                // and no difference found above, false is returned.
                ActivityLog.updateActionLog("Sync", "", "At least one field removed. Refreshing object.", (ActivityLog.logid)(-1));
                return true;
            }

            return isRefreshNeeded;
        }

        /// <summary>
        /// Sums rows from several local tracking tables to get the number of pending changes. Each
        /// query runs in its own try, so a failing or missing table is logged and adds nothing
        /// while the other tables still count.
        /// </summary>
        public static int countPendingChanges()
        {
            Int32 totalCount = 0;
            IMetadataProvider metadataProvider = MetadataProvider;
            // Opens a separate connection that is disposed when the block ends, and one command is
            // reused with its text replaced before each query.
            using (SQLiteConnection conn = DbFunc.NewDbConn)
            {
                SQLiteCommand cmd = conn.CreateCommand();
                // Object tables are queried only when metadata describes that object, and call2__v
                // counts only top-level calls, those with an empty parent_call__v.
                if (metadataProvider.GetDescribeObjectResult("call2__v") != null)
                {
                    cmd.CommandText = "Select count(*) from call2__v where parent_call__v='' and (IsNew_vod='true' or IsChanged_vod='true')";
                    try
                    {
                        using (SQLiteDataReader result = cmd.ExecuteReader())
                        {
                            if (result.Read())
                            {
                                totalCount += result.VGetInt32(0).Value;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.WriteException("CommFunc countNewChangedCallReports", e);
                    }
                }
                if (metadataProvider.GetDescribeObjectResult("order__v") != null)
                {
                    cmd.CommandText = "Select count(*) from order__v where IsNew_vod='true' or IsChanged_vod='true'";
                    try
                    {
                        using (SQLiteDataReader result = cmd.ExecuteReader())
                        {
                            if (result.Read())
                            {
                                totalCount += result.VGetInt32(0).Value;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.WriteException("CommFunc countNewChangedOrders", e);
                    }
                }
                if (metadataProvider.GetDescribeObjectResult("inventory_monitoring__v") != null)
                {
                    cmd.CommandText = "Select count(*) from inventory_monitoring__v where IsNew_vod='true' or IsChanged_vod='true'";
                    try
                    {
                        using (SQLiteDataReader result = cmd.ExecuteReader())
                        {
                            if (result.Read())
                            {
                                totalCount += result.VGetInt32(0).Value;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.WriteException("CommFunc countNewIM", e);
                    }
                }
                if (metadataProvider.GetDescribeObjectResult("data_change_request__v") != null)
                {
                    // Only new data change requests are counted here, not changed ones.
                    cmd.CommandText = "Select count(*) from data_change_request__v where IsNew_vod='true'";
                    try
                    {
                        using (SQLiteDataReader result = cmd.ExecuteReader())
                        {
                            if (result.Read())
                            {
                                totalCount += result.VGetInt32(0).Value;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.WriteException("CommFunc countNewDCRs", e);
                    }
                }
                cmd.CommandText = "Select count(*) from DeletedObjects";
                try
                {
                    using (SQLiteDataReader result = cmd.ExecuteReader())
                    {
                        if (result.Read())
                        {
                            totalCount += result.VGetInt32(0).Value;
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteException("CommFunc countPendingChanges", e);
                }
                // A record with several UpdateLog_vod rows counts once, because distinct ids are
                // counted.
                cmd.CommandText = "Select count(distinct id) from UpdateLog_vod";

                try
                {
                    using (SQLiteDataReader result = cmd.ExecuteReader())
                    {
                        if (result.Read())
                        {
                            totalCount += result.VGetInt32(0).Value;
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteException("CommFunc countPendingChanges", e);
                }
                cmd.CommandText = "Select count(*) from AddLog_vod Where ObjectType != 'sync_tracking__v'";

                try
                {
                    using (SQLiteDataReader result = cmd.ExecuteReader())
                    {
                        if (result.Read())
                        {
                            totalCount += result.VGetInt32(0).Value;
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteException("CommFunc countPendingChanges", e);
                }
                // Unlocked medical inquiries count only when their id is not already in
                // UpdateLog_vod, so no record is counted by both queries. For example, two
                // unlocked inquiries, one of which is also in the update log, add one.
                cmd.CommandText = "Select count(*) from Unlocked_vod where SObjectType='medical_inquiry__v' and id not in(Select Distinct(id) from UpdateLog_vod)";
                try
                {
                    using (SQLiteDataReader result = cmd.ExecuteReader())
                    {
                        if (result.Read())
                        {
                            totalCount += result.VGetInt32(0).Value;
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteException("CommFunc countPendingChanges", e);
                }
                cmd.CommandText = "Select count(*) from UpdateQueue_vod";
                try
                {
                    using (SQLiteDataReader result = cmd.ExecuteReader())
                    {
                        if (result.Read())
                        {
                            totalCount += result.VGetInt32(0).Value;
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteException("CommFunc countPendingChanges", e);
                }
            }
            // Example: with 2 top-level calls, 1 order, 3 UpdateLog_vod rows for the same id and
            // the other tables empty, the total is 2 + 1 + 1 = 4.
            return totalCount;
        }
    }

}
