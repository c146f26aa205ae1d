/*
 * Searches accounts for the multi-channel account picker and fills Accounts with one lookup entry
 * per match. Each entry holds the account, its primary parent name, and a single chosen address.
 */
using SeltaVo.Model;
using SeltaVo.DataAccess;
using SeltaVo.Model.Search;
using SeltaVo.Repository;
using SeltaVo.ViewModel.Call;
using SeltaVo.Settings;
using SeltaVo.Utilities;
using SeltaVo.Metadata;
using System.Threading.Tasks;
using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Utilities;
using System.Linq;
using CommonServiceLocator;
using Prism;

namespace SeltaVo.ViewModel.MySchedule
{
    class VMMultiChannelSelectAccountLookup : VMAccountsLookup
    {
        /// <summary>
        /// Accounts is cleared first, so an empty result leaves the list empty rather than showing
        /// stale matches.
        /// </summary>
        internal override async Task SearchAccounts(string searchString, bool cjk)
        {
            Accounts.Clear();
            HashSet<string> foundAccountIds = new HashSet<string>();
            // The full-text search service is resolved once and cached in the field for later
            // searches.
            _fts ??= ServiceLocator.Current.GetInstance<IFullTextSearch>();
            // Full-text search is used only when the setting is on and its initialization has
            // finished; otherwise the local account search applies the PersonOnly filter.
            if (TortenexSettings.IsAdvancedSearchEnabled && _fts.IsInitializationCompleted)     // if advanced search is enabled and initialization is completed, use FTS
            {
                foundAccountIds = await AdvancedSearchAccounts(searchString);
            }
            else
            {
                foundAccountIds = MAccount.SearchAccount(searchString, cjk, PersonOnly, 0, false);
            }
            if (foundAccountIds.Count == 0)
            {
                return;
            }
            // Accounts are fetched in one batch and sorted before entries are built, so entries
            // appear in sorted order.
            foreach (var account in MAccount.Sort(FetchAccountObjects(foundAccountIds, ConstantsAPI.AccountFields)))
            {
                var addresses = account.GetChild("address__vr");

                // try to grab the primary parent name 
                string locName = string.Empty;
                // The location stays empty when the account has no primary parent.
                var primaryParent = account.GetParent("primary_parent__vr");
                if (primaryParent != null)
                {
                    locName = primaryParent.name__v;
                }

                // Grab Primary Address
                MAddress primaryAddress = null;
                if (addresses.Count > 0)
                {
                    // An address flagged primary_cda__v wins. Without one, the first address in
                    // OrderByAddressStrategy order is used. Accounts with no addresses get a null
                    // Address.
                    var primaryCDAObj = addresses.FirstOrDefault(x => (x as MAddress).primary_cda__v);
                    var primaryCDAAddress = primaryCDAObj as MAddress;

                    if (primaryCDAAddress != null)
                    {
                        primaryAddress = primaryCDAAddress;
                    }
                    else
                    {
                        primaryAddress = OrderByAddressStrategy(addresses.Select(x => x as MAddress)).FirstOrDefault();
                    }
                }
                Accounts.Add(new VMAccountLookup
                {
                    Account = account,
                    Location = locName,
                    Address = primaryAddress
                });
            }
        }
    }
}
