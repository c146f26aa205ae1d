/*
 * Builds, once per instance, a map from account id to the account, one chosen TSF record and a
 * resolved preferred account, and answers name lookups from it. The constructor does the whole
 * load: accounts are queried with their tsf__v children limited to the user's territories, and one
 * child is picked per account. A second pass over the finished map then resolves the preferred
 * accounts. Lookups never query again.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Constants;
using SeltaVo.Localization;
using SeltaVo.Logging;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using Windows.UI.Popups;
using SeltaVo.View;

namespace SeltaVo.ViewModel
{
    public class AccountPreferredOrPrimary
    {
        readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();
        Dictionary<string, ClassAccountTSF> mapAccountTSF = new Dictionary<string, ClassAccountTSF>();

        public AccountPreferredOrPrimary()
        {
            LoadAccounts();
        }

        /// <summary>
        /// Returns the formatted name of the resolved preferred account, or "" when the id is
        /// unknown or nothing was resolved. For example, if A's chosen TSF names B and B is loaded
        /// as "North Clinic", A's id returns "North Clinic".
        /// </summary>
        public string GetNameAccountPreferredOrPrimary(string acctId)
        {
            string name = "";
            ClassAccountTSF accountTSF = null;

            if (mapAccountTSF.TryGetValue(acctId, out accountTSF) && accountTSF.AccountPreferred != null)
            {
                name = accountTSF.AccountPreferred.formatted_name__v;
            }

            return name;
        }

        void LoadAccounts()
        {
            Repository.IDataService dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = "account__v";
            dataService.SelectFields = new HashSet<string> { "formatted_name__v", "primary_parent__v", "ispersonaccount__v" };

            Repository.IDataService childDataService = DataServiceFactory.GetInstance();
            childDataService.ObjectName = "tsf__v";
            childDataService.SelectFields = new HashSet<string> { "preferred_account__v", "modified_date__v" };
            dataService.AddChild("tsf__vr", childDataService);
            HashSet<string> names = new HashSet<string>();

            var terrs = RepoTerritory.GetUserTerritories();
            foreach (var terr in terrs)
            {
                names.Add(terr.Name);
            }

            // The set removes duplicate territory names. When the user has none, no where clause
            // is set, so the child query is not limited by territory here.
            if (names.Count == 1)
            {
                childDataService.WhereClause = $"territory_name__v = '{names.ElementAt(0)?.Replace("'", "''")}'";
            }
            else if (names.Count > 1)
            {
                childDataService.WhereClause = $"territory_name__v in {StringUtils.ToCommaSeperated(names)}";
            }

            dataService.Execute(true);
            var bpType = _metadataProvider.GetActiveBusinessProfessionalObjectTypeId();

            foreach (MAccount account in dataService.GetSObjects()) 
            {
                var tsfs = account.GetChild("tsf__vr");
                tsfs.Sort(SObject.CompareByLastModifiedDate);
                MTSF tsf = null;
                // Business professional accounts take the first TSF whose preferred account equals
                // their primary parent, and get none if no TSF matches. Other accounts take the
                // first TSF, or none when the list is empty.
                if (account.object_type__v == bpType)
                {
                    var customTsf = tsfs.FirstOrDefault(x => ((x as MTSF).preferred_account__v == account.primary_parent__v));
                    if (customTsf != null) tsf = customTsf as MTSF;
                }
                else if (tsfs.Count > 0)
                {
                    tsf = tsfs[0] as MTSF;
                }
                // Dictionary.Add throws if the same account id comes back twice.
                mapAccountTSF.Add(account.id, new ClassAccountTSF(account, tsf));
            }

            ClassAccountTSF accPrefTSF = null;

            // Runs only after every account is in the map, since a preferred account or parent may
            // come later in the results.
            foreach(var kv in mapAccountTSF)
            {
                var AccountTSF = kv.Value;

                // The TSF's preferred account is used only when that account was loaded and has a
                // non-empty formatted name.
                if (AccountTSF.TSF != null && !string.IsNullOrEmpty(AccountTSF.TSF.preferred_account__v)
                    && mapAccountTSF.TryGetValue(AccountTSF.TSF.preferred_account__v, out accPrefTSF)
                    && !string.IsNullOrEmpty(accPrefTSF.Account.formatted_name__v))
                {
                    AccountTSF.AccountPreferred = accPrefTSF.Account;
                }

                // Fallback for person accounts: the primary parent is used if it was loaded, with
                // no check on its formatted name, so the lookup can still return "".
                if (AccountTSF.AccountPreferred == null && AccountTSF.Account.ispersonaccount__v && !string.IsNullOrEmpty(AccountTSF.Account.primary_parent__v))
                {
                    if (mapAccountTSF.TryGetValue(AccountTSF.Account.primary_parent__v, out accPrefTSF))
                    {
                        AccountTSF.AccountPreferred = accPrefTSF.Account;
                    }
                }
            }
        }
    }

    public class ClassAccountTSF
    {
        public MAccount Account { get; set; }
        public MAccount AccountPreferred { get; set; }
        public MTSF TSF { get; set; }
        public ClassAccountTSF(MAccount account, MTSF tsf)
        {
            Account = account;
            TSF = tsf;
        }
    }

}
