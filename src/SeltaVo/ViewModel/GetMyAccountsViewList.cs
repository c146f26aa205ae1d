/*
 * Builds the lists of account views and account lists a user can pick from, each returned as
 * MyAccountsView items. Standard views are read from view__v through the CRUD service.
 * Child-location views are read from view__v, and account lists from account_list__v, by SQL on
 * the pooled connection, holding its lock while the command and reader are open. The SQL methods
 * log any exception and return whatever rows were read before it. Each method returns an empty
 * list for a null user or empty userId, and the first two add a fallback entry when nothing
 * matches.
 */
using CommonServiceLocator;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Factories;
using Tortenex.CrmDesktop.Common.Interfaces.FW;
using Tortenex.CrmDesktop.Common.Interfaces.Managers;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Models.Database;
using Tortenex.CrmDesktop.Common.Models.DataAccess;
using Tortenex.CrmDesktop.Common.Models.Metadata;
using Tortenex.CrmDesktop.Managers;
using Tortenex.CrmDesktop.Services.Interfaces;
using Tortenex.CrmDesktop.ValroNor.Models;
using SeltaVo.Database;
using SeltaVo.Metadata;
using SeltaVo.Security;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel
{
    public class GetMyAccountsViewList
    {
        /// <summary>
        /// Resolved from the service locator on every access, not cached.
        /// </summary>
        private static IMetadataProvider MetadataProvider => ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// A view is kept when the user owns it, when it is public with an empty profile, or when
        /// it is public and its profile string contains the user's application profile. When
        /// hasFLSAccess is true, views whose source is account_location__v are left out.
        /// </summary>
        public static async Task<List<MyAccountsView>> GetAccountViewList (GetUserInfoResult user, bool hasFLSAccess)
        {
            List<MyAccountsView> toRet = new List<MyAccountsView>();

            if (user == null || string.IsNullOrEmpty (user.userId))
            {
                return toRet;
            }
            IList<view__v> viewList = await ServiceLocator.Current.GetInstance<IDbCrudService<Tortenex.CrmDesktop.Common.Models.Database.view__v>>()
                .LoadItemsAsync(x => (!hasFLSAccess || x.source__v != "account_location__v") &&
                                     ((x.ownerid__v == user.userId) ||
                                     ((x.public__v == "true") && (x.profile__v == string.Empty)) ||
                                      ((x.public__v == "true") && (x.profile__v != null) && (x.profile__v.Contains(user.applicationProfile)))));
            // OrderBy uses the default culture-sensitive string comparison, not the COLLATE NOCASE
            // ordering the SQL queries use.
            viewList = viewList.OrderBy(x => x.name__v).ToList();
            toRet.AddRange(viewList.Select(x => new MyAccountsView(x.id, x.name__v, false) { IsChildAccountView = false }));
            // With no matching views, one "My Accounts" entry, whose id and name are both that
            // text, takes their place.
            if (toRet.Count == 0)
            {
                toRet.Add(new MyAccountsView("My Accounts", "My Accounts", false));
            }

            return toRet;
        }

        /// <summary>
        /// Matches views whose source is the account-location constant, with the same visibility
        /// rules as GetAccountViewList written in SQL. The profile test is LIKE '%profile%', and a
        /// null applicationProfile becomes an empty pattern that matches any non-null profile.
        /// Returns empty when child accounts are disabled in settings or the view__v metadata has
        /// no source field.
        /// </summary>
        public static List<MyAccountsView> GetChildAccountViewList(GetUserInfoResult user)
        {
            List<MyAccountsView> toRet = new List<MyAccountsView>();

            //hide this option if child accounts are disabled or there is no source__v
            if (user == null || string.IsNullOrEmpty(user.userId) || !TortenexSettings.EnableChildAccount ||
               !MetadataProvider.DoesFieldExist<view__v>(view__v._SOURCE__V) )
            {
                return toRet;
            }

            using (DbFunc.NewPooledConn.Lock())
            {
                var command = DbFunc.NewPooledConn.CreateCommand();
                // Single quotes in userId and the profile are doubled so they stay inside the SQL
                // string literals; a userId of O'Neil becomes 'O''Neil'.
                command.CommandText = "Select id, name__v, source__v from view__v where source__v = '" +
                                      view__v.SOURCE_ACCOUNT_LOCATION__V
                                      + "'" + " And ((ownerid__v = '" + user.userId.Replace("'", "''") + "') Or (public__v = 'true' and profile__v='') Or (public__v='true' and profile__v like '%" + (user.applicationProfile ?? string.Empty).Replace("'", "''") + "%')) Order By " + view__v._NAME__V + " COLLATE NOCASE";

                SQLiteDataReader dataReader = null;
                try
                {
                    dataReader = command.ExecuteReader();

                    // Column ordinals are looked up by name once, before the read loop.
                    var idIndex = dataReader.GetOrdinal(view__v._ID);
                    var nameIndex = dataReader.GetOrdinal(view__v._NAME__V);
                    var sourceIndex = dataReader.GetOrdinal(view__v._SOURCE__V);

                    while (dataReader.Read())
                    {    
                        MyAccountsView activityView = new MyAccountsView(dataReader.VGetString(idIndex), dataReader.VGetString(nameIndex), false) {IsChildAccountView = true};
                        toRet.Add(activityView);
                    }

                    // No locations configured, then show the users all accounts as a grouping
                    // UI — All Locations grouping 
                    if (toRet.Count == 0)
                    {
                        // The label comes from the message catalog, falling back to "All
                        // Locations". The id stays the fixed text "All Locations" whatever the
                        // label.
                        var message = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_ALL_LOCATIONS, MessageCatalogConstants.MSG_CAT_COMMON, "All Locations");
                        MyAccountsView activityView = new MyAccountsView("All Locations", message, false);
                        activityView.IsChildAccountView = true;
                        toRet.Add(activityView);
                    }

                    dataReader.Close();
                    dataReader.Dispose();
                }
                catch (Exception exc)
                {
                    // Only the exception message is logged. If the failure comes before the
                    // fallback step, the caller gets the rows read so far and no All Locations
                    // entry.
                    Service.Logger.Error("GetChildAccountViewList", exc.Message);
                }
                finally 
                {
                    // Closes the reader even when reading threw. The command is disposed in every
                    // case.
                    if (dataReader != null) {
                        dataReader.Close();
                        dataReader.Dispose();
                    }
                    command.Dispose();
                }
            }

            return toRet;
        }

        /// <summary>
        /// Returns the user's own account lists, ordered by name without regard to case, each with
        /// its icon name. Nothing is queried when the metadata has no describe result for
        /// account_list__v, and then the list is empty with no fallback entry.
        /// </summary>
        public static List<MyAccountsView> GetAcctList(GetUserInfoResult user)
        {
            List<MyAccountsView> toRet = new List<MyAccountsView>(); 

            if (user == null || string.IsNullOrEmpty(user.userId))
            {
                return toRet;
            }

            using (DbFunc.NewPooledConn.Lock())
            {
                var command = DbFunc.NewPooledConn.CreateCommand();
                SQLiteDataReader dataReader = null;
                try
                {
                    if (MetadataProvider.GetDescribeObjectResult(account_list__v.NAME) != null)
                    {
                        command.CommandText = "Select id, name__v, icon_name__v from account_list__v where ownerid__v = '" + user.userId.Replace("'", "''") + "' Order By " + account_list__v._NAME__V + " COLLATE NOCASE";

                        dataReader = command.ExecuteReader();

                        var idIndex = dataReader.GetOrdinal(account_list__v._ID);
                        var nameIndex = dataReader.GetOrdinal(account_list__v._NAME__V);
                        var iconIndex = dataReader.GetOrdinal(account_list__v._ICON_NAME__V);

                        while (dataReader.Read())
                        {
                            MyAccountsView activityView = new MyAccountsView(dataReader.VGetString(idIndex), dataReader.VGetString(nameIndex), dataReader.VGetString(iconIndex));
                            toRet.Add(activityView);
                        }
                    }
                }
                catch (Exception exc)
                {
                    // As in GetChildAccountViewList, the error is logged and the rows read before
                    // it are returned.
                    Service.Logger.Error("GetAcctList", exc.Message);
                }
                finally
                {
                    if (dataReader != null)
                    {
                        dataReader.Close();
                        dataReader.Dispose();
                    }

                    command.Dispose();
                }
            }
            return toRet;
        }
    }
}
