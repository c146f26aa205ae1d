/*
 * Creates, changes and reads account lists and their member items through the data service layer.
 * Instance methods create a list, rename it, recolour it or add accounts to it. Static methods
 * read a list's member ids, load the current user's lists with counts, remove members, and convert
 * between colour names and the numeric strings stored as icon values. Every write first switches
 * the auto-sync merge status off. It then saves through a data service set up with an object name
 * and field set, triggers an auto-send, and finally sets merge status to what the current
 * navigation reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using SeltaVo.Metadata;
using Tortenex.CrmDesktop.SynoTor;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Sync;
using SeltaVo.Sync.AutoSyncMerge;
using CommonServiceLocator;
using System.Threading.Tasks;

namespace SeltaVo.ViewModel
{
    /// <summary>
    /// In-memory form of one account list: id, name, icon value, owner and member count. The
    /// instance id is the key that addAccounts and setAccountListColor act on.
    /// </summary>
    public class AccountList
    {
        /// <summary>
        /// The position of a name in this array is the value stored as a list's icon, so reordering
        /// or inserting entries changes the colour existing lists map to. There are 25 entries, so
        /// valid indices run from 0 to 24.
        /// </summary>
        public static string[] ColorNames = new string[] { "red__v", "orange__v", "peach__v", "yellow__v", "green__v", "teal__v", "olive__v", "blue__v", "purple__v", "maroon__v",
                    "steel__v", "darksteel__v", "gray__v", "darkgray__v", "black__v", "darkred__v", "darkorange__v", "darkpeach__v",
                    "darkyellow__v", "darkgreen__v", "darkteal__v", "darkolive__v", "darkblue__v", "darkpurple__v", "darkmaroon__v"};

        private string id;
        private string name;
        private string icon;
        private string ownerId;
        private int count;

        /// <summary>
        /// Resolved from the service locator on each access rather than cached.
        /// </summary>
        static Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider MetadataProvider => ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();

        internal string Id
        {
            get { return id; }
            set { id = value; }
        }

        internal string Name
        {
            get { return name; }
            set { name = value; }
        }

        internal string Icon
        {
            get { return icon; }
            set { icon = value; }
        }

        internal string OwnerId
        {
            get { return ownerId; }
            set { ownerId = value; }
        }

        internal int Count
        {
            get { return count; }
            set { count = value; }
        }

        /// <summary>
        /// Used by getMyAccountLists for rows read from the database, and to hold the values that
        /// create saves; create replaces the id.
        /// </summary>
        internal AccountList(string id, string name, string icon, string ownerId, int count)
        {
            this.id = id;
            this.name = name;
            this.icon = icon;
            this.ownerId = ownerId;
            this.count = count;
        }

        /// <summary>
        /// Writes only the icon of the existing record identified by this instance's id. The value
        /// is stored as given; getColorName maps numeric strings such as "5" back to teal__v.
        /// </summary>
        internal void setAccountListColor(string value)
        {
            // Merge status stays off until the save and auto-send are done; the last line restores
            // it from the current navigation state.
            ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false);
            // Unlike create, which takes its id from CreateNewInstance, this object is given the
            // id of the list being changed.
            MAccountList accountList = (MAccountList)SObjectBuilder.CreateInstance("account_list__v");
            accountList.id = id;
            accountList.icon_name__v = value;

            var ds = DataServiceFactory.GetInstance();
            ds.ObjectName = "account_list__v";
            ds.SelectFields = new HashSet<string>()
            {
                "icon_name__v"
            };
            ds.Save(accountList);
            RealTimeSyncUtils.TriggerAutoSend();
            ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());
        }
        /// <summary>
        /// The new record's id comes from CreateNewInstance and is copied into this instance before
        /// saving. Later calls on the same object, such as addAccounts, therefore target the new
        /// list.
        /// </summary>
        internal void create()
        {
            ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false);
            MAccountList accountList = SObjectBuilder.CreateNewInstance("account_list__v", null) as MAccountList;
            id = accountList.id;
            accountList.name__v = this.name;
            accountList.icon_name__v = this.icon;
            accountList.ownerid__v = this.ownerId;

            var ds = DataServiceFactory.GetInstance();
            ds.ObjectName = "account_list__v";
            ds.SelectFields = new HashSet<string>()
            {
                "name__v",
                "ownerid__v",
                "icon_name__v"
            };
            ds.Save(accountList);
            RealTimeSyncUtils.TriggerAutoSend();
            ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());
        }

        /// <summary>
        /// Adds one account_list_item__v per account that is not already a member, and changes the
        /// caller's list in place. Example: with members A and B and ids [B, C, C], B is removed,
        /// leaving [C, C], and Distinct saves a single item for C. If no ids are left, nothing is
        /// saved and no auto-send runs, but merge status is still restored.
        /// </summary>
        internal void addAccounts(List<string> ids)
        {
            ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false);
            List<string> existingIds = getAccounts(this.id);
            foreach (string existingId in existingIds)
            {
                if (ids.Contains(existingId))
                    ids.RemoveAll(x => x == existingId);
            }

            if (ids.Count > 0)
            {
                List<SObject> accountListItems = new List<SObject>();
                foreach (string accountId in ids.Distinct())
                {
                    MAccountListItem item = SObjectBuilder.CreateNewInstance("account_list_item__v", null) as MAccountListItem;
                    item.account__v = accountId;
                    item.account_list__v = this.Id;
                    accountListItems.Add(item);
                }
                var ds = DataServiceFactory.GetInstance();
                ds.ObjectName = "account_list_item__v";
                ds.SelectFields = new HashSet<string>()
                {
                    "account__v",
                    "account_list__v"
                };
                ds.Save(accountListItems);
                RealTimeSyncUtils.TriggerAutoSend();
            }
            ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());
        }

        /// <summary>
        /// Returns the account id of every item in the given list, in the order the data service
        /// yields them. Single quotes in the id are doubled inside the where-clause literal, and a
        /// null id gives the literal ''.
        /// </summary>
        internal static List<string> getAccounts(string accountListId)
        {
            List<string> accountIdsToReturn = new List<string>();

            var ds = DataServiceFactory.GetInstance();
            ds.ObjectName = "account_list_item__v";
            ds.SelectFields = new HashSet<string>()
            {
                "account__v"
            };
            ds.WhereClause = "account_list__v='" + accountListId?.Replace("'", "''") + "'";
            ds.Execute();

            foreach (MAccountListItem item in ds.GetSObjects())
            {
                accountIdsToReturn.Add(item.account__v);
            }

            return accountIdsToReturn;
        }

        /// <summary>
        /// Loads the current user's lists with member counts through a direct SQLite query. Without
        /// user info, the owner filter compares against an empty string. On a query error, the
        /// exception is logged and the lists read so far are returned, so the result may be empty
        /// or partial.
        /// </summary>
        internal static List<AccountList> getMyAccountLists()
        {
            var accountLists = new List<AccountList>();
            SQLiteCommand cmd = ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IDbConnectionProvider>().SqliteConn.CreateCommand();
            string userId = "";
            var userInfo = MetadataProvider.GetUserInfo();
            if (userInfo != null)
            {
                userId = userInfo.userId;
            }

            // CT counts only items whose account also exists in account__v. The ORDER BY puts
            // lists that have a display_order__v first, in that order, and lists without one last.
            // Example: orders 2, null and 1 come out as 1, 2, then the null one.
            cmd.CommandText = "Select a.id, a.name__v, a.icon_name__v, a.ownerid__v, (Select count(*) from account_list_item__v b, account__v c where b.account_list__v=a.id and b.account__v=c.id) AS CT from account_list__v a where ownerid__v='" + userId?.Replace("'", "''") + "' order by CASE WHEN display_order__v Is NULL Then 1 Else 0 End, display_order__v";
            SQLiteDataReader r = null;

            try
            {
                r = cmd.ExecuteReader();
                int idOrdinal = r.GetOrdinal("id");
                int nameOrdinal = r.GetOrdinal("name__v");
                int iconOrdinal = r.GetOrdinal("icon_name__v");
                int ownerOrdinal = r.GetOrdinal("ownerid__v");
                int countOrdinal = r.GetOrdinal("CT");

                while (r.Read())
                {
                    string id = r.VGetString(idOrdinal);
                    string name = r.VGetString(nameOrdinal);
                    string icon = r.VGetString(iconOrdinal);
                    string ownerId = r.VGetString(ownerOrdinal);
                    // A count(*) column always holds a number, so .Value is taken without a check.
                    int count = r.VGetInt32(countOrdinal).Value;

                    accountLists.Add(new AccountList(id, name, icon, ownerId, count));
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("getMyAccountLists", e);
            }
            finally
            {
                // Runs whether or not the read failed; r is still null here if ExecuteReader
                // itself threw.
                cmd.VDispose(r);
            }

            return accountLists;
        }

        /// <summary>
        /// Renames the list named by the Id argument, which need not be this instance's id. Only
        /// name__v is written, and this instance's Name keeps its old value.
        /// </summary>
        internal void renameAccountList(string Id, string newName)
        {
            ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false);
            MAccountList accountList = (MAccountList)SObjectBuilder.CreateInstance("account_list__v");
            accountList.id = Id;
            accountList.name__v = newName;
            var ds = DataServiceFactory.GetInstance();
            ds.ObjectName = "account_list__v";
            ds.SelectFields = new HashSet<string>()
            {
                "name__v"
            };
            ds.Save(accountList);
            RealTimeSyncUtils.TriggerAutoSend();
            ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());
        }

        /// <summary>
        /// Deletes the items that link the given accounts to the list. The query and the deletes
        /// run on a thread-pool task; merge status is turned off inside the task and restored after
        /// the task completes.
        /// </summary>
        internal async static Task removeAccounts(string accountListId, List<string> ids)
        {
            await Task.Run(() =>
            {
                ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false);

                var ds = DataServiceFactory.GetInstance();
                ds.ObjectName = "account_list_item__v";
                System.Text.StringBuilder whereBuf = new System.Text.StringBuilder();
                string escapedListId = accountListId?.Replace("'", "''");

                // An id longer than 20 characters may be an old mobile id. When the mobile_id__v
                // field exists, the clause also matches items of the list whose mobile_id__v
                // equals that value.
                bool containsOldAccountListId = !string.IsNullOrEmpty(accountListId) && accountListId.Length > 20;
                if (containsOldAccountListId && MetadataProvider.DoesFieldExist("account_list__v", "mobile_id__v"))
                {
                    whereBuf.Append($"(account_list__v = '{escapedListId}' or account_list__v = (Select id from {"account_list__v"} where {"mobile_id__v"} = '{escapedListId}')) and account__v in (");
                }
                else
                {
                    whereBuf.Append($"account_list__v = '{escapedListId}' and account__v in (");
                }
                // Builds a quoted, comma-separated IN list with single quotes doubled. Example:
                // list L with ids A1 and B'2 gives account_list__v = 'L' and account__v in
                // ('A1','B''2').
                bool first = true;
                foreach (string accountId in ids)
                {
                    if(first)
                    {
                        first = false;
                    }
                    else
                    {
                        whereBuf.Append(",");
                    }
                    whereBuf.Append("'").Append(accountId?.Replace("'", "''")).Append("'");
                }
                whereBuf.Append(")");

                ds.WhereClause = whereBuf.ToString();
                ds.Execute();

                foreach (MAccountListItem item in ds.GetSObjects())
                {
                    ds.Delete(item);
                };
                RealTimeSyncUtils.TriggerAutoSend();
            });
            ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());
        }

        /// <summary>
        /// Returns the name's index as a string; for example, "teal__v" gives "5". An unknown or
        /// null name gives "-1", which getColorName turns into red__v.
        /// </summary>
        internal static string getColorValue(string colorName)
        {
            int index = ColorNames.ToList<string>().IndexOf(colorName);
            return index.ToString();
        }

        /// <summary>
        /// Any non-numeric value, or one outside 0 to 24, falls back to the first entry. Example:
        /// "24" gives darkmaroon__v and "25" gives red__v.
        /// </summary>
        internal static string getColorName(string colorValue)
        {
            int index = 0;
            if (int.TryParse(colorValue, out index) && index >= 0 && index < ColorNames.Length)
            {
                return ColorNames[index];
            }
            else
            {
                return ColorNames[0];
            }
        }
    }
}
