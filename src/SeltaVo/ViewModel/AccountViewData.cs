/*
 * Sets up the state behind an account view: the view and territory shown, whether the view is an
 * account list, its definition, and flags for the column groups it queries. The constructor first
 * settles the territory. It stops early without user info; otherwise it calls initialize to
 * resolve the view id and load the definition. It then saves view and territory as preferences
 * unless the caller asks to skip that. Later TerrId changes save preferences again through
 * updatePreferences.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SeltaVo.Service;
using SeltaVo.Settings;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using System.Security.AccessControl;
using SeltaVo.Model;
using CommonServiceLocator;

namespace SeltaVo.ViewModel
{
    public class AccountViewData
    {
        private string viewId;
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        private readonly IMetadataDbService _metadataDbService = ServiceLocator.Current.GetInstance<IMetadataDbService>();
        private SeltaVo.Metadata.GetUserInfoResult userInfo;
        private ObservableCollection<ResultRow> resultSet = new ObservableCollection<ResultRow>();
        private Dictionary<string, AccountRow> origResults = new Dictionary<string, AccountRow>();
        private List<string> labelList = new List<string>();
        private List<global::Metadata.SeltaVo.Metadata.VaultObject.Field> fieldList = new List<global::Metadata.SeltaVo.Metadata.VaultObject.Field>();
        private AccountViewDefn avDefn;
        private AccountUtility utility;
        private IPreferencesProvider preferences;
        private bool formatted;
        private string terrId;
        private bool hasAddressColumn;
        private bool hasTSFColumn;
        private bool hasTerritoryField;
        /// <summary>
        /// Keeps the sort passed to the constructor, while ColSort can be changed afterwards.
        /// </summary>
        private string origColsort;
        private string colsort;
        private bool isList;

        public ObservableCollection<ResultRow> ResultSet
        {
            get
            {
                return resultSet;
            }
        }

        public AccountViewDefn AvDefn
        {
            get
            {
                return avDefn;
            }
        }

        public string ColSort
        {
            get
            {
                return colsort;
            }
            set
            {
                colsort = value;
            }
        }

        public string TerrId
        {
            get
            {
                return terrId;
            }

            // Setting the territory saves preferences at once, and an empty value is replaced by
            // the last territory or "all"; without user info there are no preferences to save.
            set
            {
                terrId = value;
                if (preferences != null)
                {
                    updatePreferences();
                }
            }
        }

        public bool IsList
        {
            get
            {
                return isList;
            }
        }

        public IPreferencesProvider Preference
        {
            get
            {
                return preferences;
            }
        }
        public bool IsChildAccountView { get; private set; }

        /// <summary>
        /// terrId must not be null, since it is compared with "all" first. If "all" is requested
        /// but the user's territories lack that key, the first key the dictionary enumerates is
        /// used; with no territories, "all" stays.
        /// </summary>
        public AccountViewData(string viewId, string terrId, string colsort, bool formatted, bool isList, MyAccountsData myAccts, bool isChildAccountView)
        {
            this.viewId = viewId;
            this.formatted = formatted;
            this.terrId = terrId;
            IsChildAccountView = isChildAccountView;

            if (terrId.Equals("all"))
            {
                Dictionary<string, string> terrs = AccountUtility.getInstance().UserTerritories;
                if (!terrs.ContainsKey("all") && terrs.Count > 0)
                {
                    foreach (KeyValuePair<string, string> terr in terrs)
                    {
                        this.terrId = terr.Key.ToString();
                        break;
                    }
                }
            }

            this.origColsort = colsort;
            this.colsort = colsort;
            this.isList = isList;

            userInfo = _metadataProvider.GetUserInfo();
            // Stopping here leaves preferences, utility and avDefn null, and the TerrId setter
            // then skips saving.
            if (userInfo == null)
            {
                return;
            }

            preferences = ServiceLocator.Current.GetInstance<IPreferencesProvider>();

            utility = AccountUtility.getInstance();

            initialize(myAccts);

            // A null myAccts counts as not asking to skip.
            if (myAccts == null || !myAccts.SkipSavePreferences)
            {
                updatePreferences();
            }
        }

        /// <summary>
        /// A null viewId forces non-list mode. An empty viewId is replaced by the last saved view,
        /// or else by the first view in myAccts. isList is then true only if an account_list__v
        /// record with that id exists. Any other id keeps the isList value passed in.
        /// </summary>
        private void initialize(MyAccountsData myAccts)
        {
            if (viewId == null)
            {
                isList = false;
            }
            else if (viewId.Length == 0)
            {
                viewId = preferences.LastViewId;
                if (viewId.Length == 0 && myAccts != null && myAccts.Views.Count != 0)
                {
                    viewId = myAccts.Views[0].ViewId;
                }

                isList = _metadataDbService.DoesObjectExist("account_list__v", viewId, null);
            }

            // On success, the definition's own ViewId replaces the requested one. On failure, the
            // default view ("" and not a list) is tried. If that fails too, avDefn and viewId stay
            // null and the column flags stay false.
            try
            {
                avDefn = AccountViewDefn.GetAcctViewDefn(viewId, isList, IsChildAccountView);
                viewId = avDefn.ViewId;
            }
            catch (Exception e)
            {
                Logger.Error("initializeView", e.Message);
                viewId = null;
                try
                {
                    avDefn = AccountViewDefn.GetAcctViewDefn("", false, IsChildAccountView);
                    viewId = avDefn.ViewId;
                }
                catch (Exception e2)
                {
                    Logger.Error("initializeView", e2.Message);
                    viewId = null;
                    avDefn = null;
                    return;
                }
            }

            // Flags come from substring searches in each column name, so tsf__v.territory__v sets
            // both hasTSFColumn and hasTerritoryField.
            string[] columns = avDefn.QueryColumns;
            if (columns != null)
            {
                foreach (string s in columns)
                {
                    if (s.LastIndexOf("address__v.") >= 0)
                    {
                        hasAddressColumn = true;
                    }
                    if (s.LastIndexOf("tsf__v.") >= 0)
                    {
                        hasTSFColumn = true;
                    }
                    if (s.LastIndexOf("tsf__v.territory__v") >= 0)
                    {
                        hasTerritoryField = true;
                    }
                }
            }
        }

        /// <summary>
        /// Requires preferences, which both callers ensure: the constructor calls it only after
        /// user info was found, and the TerrId setter checks for null. viewId may be null here if
        /// no definition loaded.
        /// </summary>
        private void updatePreferences()
        {
            if (terrId == null || terrId.Length == 0)
            {
                terrId = preferences.LastTerrId;
                if (terrId == null)
                    terrId = "all";
            }

            preferences.Save(viewId, terrId);
        }
    }
}
