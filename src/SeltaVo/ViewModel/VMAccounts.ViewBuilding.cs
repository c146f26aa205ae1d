/*
 * Loads account records for the selected territory and turns them into the rows of the accounts
 * list view. GetAccounts puts the selected territory on a view definition, runs that definition's
 * data service and returns the records. rebuildView then filters those records against the view's
 * criteria, marks which TSF and address child records to show through their _Display flags, and
 * flattens each kept account into AccountDetail rows. The _Display flags set in the first pass are
 * the only link to the second pass, so both passes must run in that order on the same objects.
 * Also here are the hierarchy-indicator load, header-click sorting and the command wiring.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading;
using SQLite;
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using SeltaVo.Database;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Service.Descriptors;
using SeltaVo.ViewModel.Interfaces;
using Newtonsoft.Json;
using Tortenex.CrmDesktop.Common.Extensions;
using Tortenex.CrmDesktop.ViewModels.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.SynoTor.LegacyFramework;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.ViewModel
{
    public partial class VMAccounts : ViewModelBase
    {
        #region private methods

        /// <summary>
        /// Produces the display rows for origList, whose items must be MAccount because every loop
        /// casts to it. The first pass builds filteredAccts and sets _Display and
        /// _DisplayAsPreferredAddress on child TSF and address records. The second pass reads those
        /// flags back and emits rows in the order of filteredAccts. A null definition falls back to
        /// _viewDefn.
        /// </summary>
        private List<MyAccounts.AccountDetail> rebuildView(IList<SObject> origList, AccountViewDefn acctViewDefn = null)
        {
            if (acctViewDefn == null)
            {
                acctViewDefn = _viewDefn;
            }

            List<MAccount> filteredAccts = new List<MAccount>();

            List<MyAccounts.AccountDetail> orderedList = new List<MyAccounts.AccountDetail>();

            // The first owned territory stands for the user's territory when the view spans all
            // territories. Both values stay empty when the user owns none, so the name comparisons
            // below then match only TSFs whose territory name is empty.
            string firstTerrName = "";
            string firstTerrId = "";
            if (_userOwnedTerritories.Count > 0)
            {
                firstTerrName = _userOwnedTerritories[0].Value;
                firstTerrId = _userOwnedTerritories[0].Key;
            }

            // Step 1: Filter based on view criteria and output with display properties, but unsorted, list
            foreach (MAccount acct in origList)
            {
                List<SObject> mtsfList = acct.GetChild("tsf__vr");
                // With a TSF criterion, an account with no TSFs is dropped. Otherwise only the
                // first TSF whose territory name the user owns is marked for display, and the
                // account stays in the list even when none matches.
                if (acctViewDefn.HasCriteriaTSF)
                {
                    // if criteria on TSF exists, then only include accounts with criteria matching TSF for the given account
                    if (mtsfList.Count == 0)
                    {
                        continue;
                    }
                    else
                    {
                        // The set is rebuilt for each account. The null-conditional and
                        // empty-string fallback let a null entry in the TSF list be looked up
                        // without throwing.
                        var userTerrNames = _userOwnedTerritories.Select(x => x.Value).ToHashSet();

                        foreach (MTSF mtsf in mtsfList)
                        {
                            if (userTerrNames.Contains(mtsf?.territory_name__v ?? String.Empty))
                            {
                                mtsf._Display = true;
                                break;
                            }
                        }
                    }
                }
                else if (acctViewDefn.HasColumnTSF)
                {
                    // If view is for TSFs and view is not scoped to a specific territory i.e. using the ALL territory,
                    // then we also need to include accounts for which the account is not in the current user's TSF
                    // but them exists at least one TSF for the current account, e.g. the account is in a sibling territory
                    if (acctViewDefn.QueryTerrIsAll)
                    {
                        // Looks for the TSF of the first owned territory. If found, it is marked.
                        // If not, and no TSF carries that territory's id, a placeholder TSF with
                        // the first owned territory's id and name is appended and marked, so the
                        // account still gets a territory row. Example: with TSFs only for a
                        // sibling territory, the list gains one placeholder.
                        MTSF firstSiblingTerrTSF = null;
                        // find the TSF record for the territory in the user view context, usually, this will be the first/top sibling territory that matches the current user
                        foreach (MTSF tsf in mtsfList)
                        {
                            if (firstTerrName.Equals(tsf.territory_name__v))
                            {
                                firstSiblingTerrTSF = tsf;
                                break;
                            }
                        }

                        // if none found, this means that the account is not in the current user's territory
                        if (firstSiblingTerrTSF != null)
                        {
                            firstSiblingTerrTSF._Display = true;
                        }
                        else if (!ExistsIdInSObjList(mtsfList, firstTerrId))
                        {
                            firstSiblingTerrTSF = new MTSF();
                            firstSiblingTerrTSF.id = firstTerrId;
                            firstSiblingTerrTSF.territory_name__v = firstTerrName;
                            firstSiblingTerrTSF._Display = true;
                            mtsfList.Add(firstSiblingTerrTSF);
                        }
                    }
                    else
                    {
                        // With the view scoped to one territory, only the first TSF is marked,
                        // because the loop breaks after its first pass. An account with no TSFs
                        // marks nothing here.
                        foreach (MTSF mtsf in mtsfList)
                        {
                            mtsf._Display = true;
                            break;
                        }
                    }
                }

                List<SObject> mProdMetricsList = acct.GetChild("product_metrics__vr");
                // With a product-metric criterion, an account without metrics is dropped.
                // Otherwise each criterion must be matched by at least one metric.
                if (acctViewDefn.HasCriteriaProdMetrics)
                {
                    // if criteria on product metrics exists, then only include accounts with criteria matching product metric sfor the given account
                    if (mProdMetricsList.Count == 0)
                    {
                        continue;
                    }
                    else
                    {
                        // Starts true and turns false as soon as a well-formed criterion finds no
                        // matching metric; the account is then dropped. Criteria that don't parse
                        // are ignored, so an account whose criteria all fail to parse is kept.
                        bool shouldSkipAccount = true;
                        foreach (string criteria in acctViewDefn.QueryCriteria)
                        {
                            // A criterion must split on ":::" into exactly three parts. Its first
                            // part, split on '.', needs at least three segments: the third is the
                            // product name and an optional fourth is the detail group. Example:
                            // "a.b.P1.G1:::x:::y" needs a metric with products__v "P1" and
                            // detail_group__v "G1".
                            string[] arr = criteria.Split(new string[] { ":::" }, StringSplitOptions.None);
                            if (arr.Length == 3)
                            {
                                string[] arr2 = arr[0].Split('.');
                                if (arr2.Length >= 3)
                                {
                                    string detailGroup = null;
                                    if (arr2.Length == 4)
                                    {
                                        detailGroup = arr2[3];
                                    }
                                    string fieldName = arr2[2];

                                    bool addedAccount = false;
                                    foreach (MProductMetrics prodMetrics in mProdMetricsList)
                                    {                                        
                                        if (prodMetrics.products__v.Equals(fieldName))
                                        {
                                            // If the criteria specifies a detail group, verify that they're the same
                                            if (!String.IsNullOrEmpty(detailGroup))
                                            {
                                                // A metric for the right product but another detail
                                                // group doesn't count, and the search moves on to
                                                // the next metric.
                                                if (!prodMetrics.detail_group__v.Equals(detailGroup))
                                                {
                                                    continue;
                                                }
                                                else
                                                {
                                                    addedAccount = true;
                                                    break;
                                                }
                                            }
                                            else
                                            {
                                                addedAccount = true;
                                                break;
                                            }
                                        }
                                    }
                                    if (!addedAccount)
                                    {
                                        shouldSkipAccount = false;
                                        break;
                                    }
                                }
                            }
                        }

                        if (!shouldSkipAccount)
                        {
                            continue;
                        }
                    }
                }

                // Dynamic attribute children are copied onto the account only when the view shows
                // or filters on them. A null or empty child list leaves the account as it is.
                if (acctViewDefn.HasColumnDynamicAttributes || acctViewDefn.HasCriteriaDynamicAttributes)
                {
                    List<SObject> dynamicAttributes = acct.GetChild("dynamic_attributes__vr");
                    if(dynamicAttributes != null && dynamicAttributes.Count > 0)
                    {
                        RepoDynamicAttribute.SetDynamicAttributeData(acct, dynamicAttributes.Cast<MDynamicAttribute>().ToList());
                    }
                }

                // OfType keeps only MAddress children. The sort by MAddress.CompareByIdDesc fixes
                // which address sits at index 0, and that address is the last fallback for the
                // preferred address further down.
                List<MAddress> addrList = acct.GetChild("address__vr").OfType<MAddress>().ToList();
                if (addrList.Count > 1)
                {
                    addrList.Sort(MAddress.CompareByIdDesc);
                }

                // With an address criterion, an account without addresses is dropped before any
                // scope handling.
                if (acctViewDefn.HasCriteriaAddress)
                {
                    if (addrList.Count == 0)
                    {
                        continue;
                    }

                    // For the user's own address scope, the address id comes from a TSF. In
                    // all-territories mode only the first owned territory's TSF counts; otherwise
                    // the first TSF with any address counts. Without such an id, the primary
                    // address is shown instead.
                    if (acctViewDefn.AddressScopeMine)
                    {
                        // Need to determine address from user territory context
                        // take the first address from the list
                        bool foundAddr = false;
                        string addrId = null;
                        if (acctViewDefn.QueryTerrIsAll)
                        {
                            foreach (MTSF mtsf in mtsfList)
                            {
                                if (firstTerrName.Equals(mtsf.territory_name__v) && !String.IsNullOrEmpty(mtsf.address__v))
                                {
                                    addrId = mtsf.address__v;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            foreach (MTSF mtsf in mtsfList)
                            {
                                if (!String.IsNullOrEmpty(mtsf.address__v))
                                {
                                    addrId = mtsf.address__v;
                                    break;
                                }
                            }
                        }

                        if (String.IsNullOrEmpty(addrId))
                        {
                            foreach (var maddr in addrList)
                            {
                                if (maddr.primary_cda__v)
                                {
                                    foundAddr = true;
                                    maddr._Display = true;

                                    // When the primary address stands in for a missing TSF address
                                    // in all-territories mode, a placeholder TSF for the first
                                    // owned territory is added, unless one with that id already
                                    // exists.
                                    if (acctViewDefn.QueryTerrIsAll && !ExistsIdInSObjList(mtsfList, firstTerrId))
                                    {
                                        MTSF tmpMtsf = new MTSF();
                                        tmpMtsf.id = firstTerrId;
                                        tmpMtsf.territory_name__v = firstTerrName;
                                        tmpMtsf._Display = true;
                                        mtsfList.Add(tmpMtsf);
                                    }

                                    break;
                                }
                            }
                        }
                        else
                        {
                            foreach (var maddr in addrList)
                            {
                                if (maddr.id.Equals(addrId))
                                {
                                    foundAddr = true;
                                    maddr._Display = true;
                                    break;
                                }
                            }
                        }

                        // The account is dropped when the TSF's address id is not in addrList, or
                        // when there is no TSF address and no primary address.
                        if (!foundAddr)
                        {
                            continue;
                        }
                    }
                    else
                    {
                        // For any other address scope, an address column shows every address;
                        // without one, no address is marked here.
                        if (acctViewDefn.HasColumnAddress)
                        {
                            // need to show all addresses
                            foreach (var maddr in addrList)
                            {
                                maddr._Display = true;
                            }
                        }
                    }
                }
                // Iff both criteria and column on address exist, then the add account is added to the result list as part of bullet point
                //   "If criteria on Address exists, then include the account further refine that address has to match the criteria"
                // Below is equivalent to an OR operator on whether the criteria includes the address object or whether the address object has a column defined
                bool isCriteriaAndColumnAddressObj = (acctViewDefn != null) && (acctViewDefn.AddressScopeAll && acctViewDefn.HasColumnAddress);
                // When the scope covers all addresses and an address column exists, every address
                // is shown and the account is added right here. Every later Add is guarded by this
                // flag, so the account appears in filteredAccts once.
                if (isCriteriaAndColumnAddressObj)
                {
                    foreach (var maddr in addrList)
                    {
                        maddr._Display = true;
                    }
                    filteredAccts.Add(acct);
                }

                // Chooses the preferred address when there is no address criterion, or in the
                // all-scope-with-column case above.
                if (!acctViewDefn.HasCriteriaAddress || isCriteriaAndColumnAddressObj)
                {
                    string addrId = null;
                    // For a single queried territory, its name is looked up in _userTerritories,
                    // or taken as empty when the id is missing. The first TSF with that name and a
                    // non-empty address gives addrId.
                    if (mtsfList.Count > 0 && !acctViewDefn.QueryTerrIsAll)
                    {
                        // get the address for this territory.
                        // There can be only one such address since we have search by name filter and not account filter
                        string currentTerrName = _userTerritories.ContainsKey(acctViewDefn.QueryTerrId)
                            ? _userTerritories[acctViewDefn.QueryTerrId]
                            : string.Empty;

                        foreach (MTSF tsf in mtsfList)
                        {
                            if (tsf.territory_name__v.Equals(currentTerrName) && !String.IsNullOrEmpty(tsf.address__v))
                            {
                                addrId = tsf.address__v;
                                break;
                            }
                        }

                        // set the address that matches the address id, if found, otherwise set the primary
                        bool isFound = false;
                        // With an addrId only an exact id match is accepted, and primary addresses
                        // are not considered. Without one, the first primary address wins.
                        foreach (MAddress addr in addrList)
                        {
                            if (!String.IsNullOrEmpty(addrId))
                            {
                                //if id is fond, then simply compare the id otherwise look for primary
                                if (!addr.id.Equals(addrId))
                                {
                                    continue;
                                }
                                else
                                {
                                    addr._Display = addr._DisplayAsPreferredAddress = true;
                                    isFound = true;
                                    break;
                                }
                            }
                            else if (addr.primary_cda__v)
                            {
                                addr._Display = addr._DisplayAsPreferredAddress = true;
                                isFound = true;
                                break;
                            }
                        }

                        // Couldn't find the preferred address, set first address as preferred address
                        if (!isFound && addrList.Count > 0)
                        {
                            addrList[0]._Display = addrList[0]._DisplayAsPreferredAddress = true;
                        }
                    }
                    else
                    {
                        // All-territories mode with TSFs. Only the first TSF named after the first
                        // owned territory is marked, since found blocks later matches. Its address
                        // id, or the primary address when that id is empty, becomes preferred.
                        if (mtsfList.Count > 0 && acctViewDefn.QueryTerrIsAll)
                        {
                            // either show the address of the first TSF found or the primary address
                            bool found = false;
                            bool foundAddress = false;

                            foreach (MTSF tsf in mtsfList)
                            {
                                if (String.Equals(tsf.territory_name__v, firstTerrName) && found.Equals(false))
                                {
                                    tsf._Display = true;
                                    found = true;

                                    // Find and set address to display
                                    addrId = tsf.address__v;

                                    foreach (MAddress addr in addrList)
                                    {
                                        if (!String.IsNullOrEmpty(addrId))
                                        {
                                            //if id is fond, then simply compare the id otherwise look for primary
                                            if (!addrId.Equals(addr.id))
                                            {
                                                continue;
                                            }
                                            else
                                            {
                                                foundAddress = true;
                                                addr._Display = addr._DisplayAsPreferredAddress = true;
                                                break;
                                            }
                                        }
                                        else if (addr.primary_cda__v)
                                        {
                                            foundAddress = true;
                                            addr._Display = addr._DisplayAsPreferredAddress = true;
                                            break;
                                        }
                                    }
                                }
                            }

                            // Could not find a sibling TSF address, show the primary address
                            if (!found && !foundAddress)
                            {
                                // Find and set address to display
                                foreach (MAddress addr in addrList)
                                {
                                    if (addr.primary_cda__v)
                                    {
                                        foundAddress = true;
                                        addr._Display = addr._DisplayAsPreferredAddress = true;
                                        break;
                                    }
                                }

                                // Add firstOwnedId TSF
                                if (!ExistsIdInSObjList(mtsfList, firstTerrId))
                                {
                                    MTSF tmpMtsf = new MTSF();
                                    tmpMtsf.id = firstTerrId;
                                    tmpMtsf.territory_name__v = firstTerrName;
                                    tmpMtsf._Display = true;
                                    mtsfList.Add(tmpMtsf);
                                }
                            }

                            // Could not find a primary address either, show the first address
                            if (!foundAddress)
                            {
                                // Find and set address to display
                                foreach (MAddress addr in addrList)
                                {
                                    foundAddress = true;
                                    addr._Display = addr._DisplayAsPreferredAddress = true;
                                    break;
                                }
                            }

                            // The account is added here, and continue skips the TSF-column check
                            // and the final Add below.
                            if (!isCriteriaAndColumnAddressObj)
                            {
                                filteredAccts.Add(acct);
                            }

                            continue;
                        }
                        else
                        {
                            // With no TSFs at all, only a primary address is shown. There is no
                            // first-address fallback on this path.
                            if (mtsfList.Count == 0)
                            {
                                foreach (MAddress addr in addrList)
                                {
                                    if (addr.primary_cda__v)
                                    {
                                        addr._Display = addr._DisplayAsPreferredAddress = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // With a TSF column and at least one TSF, the account is added and continue
                    // skips the final Add. The else branch applies the same rule when an address
                    // criterion was already handled above.
                    if (acctViewDefn.HasColumnTSF && mtsfList.Count > 0)
                    {
                        if (!isCriteriaAndColumnAddressObj)
                        {
                            filteredAccts.Add(acct);
                        }

                        continue;
                    }
                }
                else
                {
                    if (acctViewDefn.HasColumnTSF && mtsfList.Count > 0)
                    {
                        if (!isCriteriaAndColumnAddressObj)
                        {
                            filteredAccts.Add(acct);
                        }

                        continue;
                    }
                }

                // Default: every account that reaches here without a continue is kept, unless the
                // address all-scope branch already added it.
                if(!isCriteriaAndColumnAddressObj)
                {
                    filteredAccts.Add(acct);
                }
            }

            // Runs before _acctsInTerritory is read in the second pass below.
            ProcessAccountsInTerritoryForView(acctViewDefn);

            // Name looked up for the queried territory id. It is matched against an account's
            // territoryName in the isTerritory test.
            var queryTerrType = _metadataDbService.GetObjectNameFromId(RepoTerritory.QueryService.GetTerritoryObjectName(), acctViewDefn.QueryTerrId);

            // Step 2: Sort filtered list and transform to flat list for display model
            foreach (MAccount acct in filteredAccts)
            {
                //cannot trust that the territory ids (unique keys) in metadynamic table territory names are the actual id of the territory object
                bool isTerritory = (acctViewDefn.QueryTerrIsAll || _acctsInTerritory == null || _acctsInTerritory.Contains(acct.id)) || (acct.id.Length >= 20 && (acct.territoryName == null || acct.territoryName.Contains(queryTerrType)));

                // An account produces rows when the view spans all territories, when
                // _acctsInTerritory is null or holds its id, or when its id has at least 20
                // characters and its territoryName is null or contains queryTerrType. Other kept
                // accounts produce no rows.
                if (isTerritory)
                {

                    // lastParent holds the row just built. Each new row first pushes the pending
                    // one into orderedList, and the final pending row is added at the end. Rows
                    // therefore come out in creation order.
                    MyAccounts.AccountDetail lastParent = null;
                    bool hasChildren = false;
                    List<SObject> tsfList = acct.GetChild("tsf__vr");
                    List<SObject> addrList = acct.GetChild("address__vr");
                    foreach (MTSF tsf in tsfList)
                    {
                        if (tsf._Display)
                        {
                            bool isAddressTSF = false;
                            // For the user's own address scope, a TSF pairs with its own address
                            // only if that address is displayed. Clearing _Display afterwards
                            // stops another TSF that names the same address from pairing with it
                            // again.
                            if (acctViewDefn.AddressScopeMine)
                            {
                                string addr = tsf.address__v;
                                if (!String.IsNullOrEmpty(addr))
                                {
                                    MAddress foundAddr = FindInSObjList(addrList, addr) as MAddress;
                                    if (foundAddr != null && foundAddr._Display)
                                    {
                                        if (hasChildren)
                                        {
                                            orderedList.Add(lastParent);
                                        }
                                        lastParent = new MyAccounts.AccountDetail(acct, foundAddr, tsf);
                                        hasChildren = true;
                                        isAddressTSF = true;
                                        foundAddr._Display = false;
                                    }
                                }
                                else
                                {
                                    // A TSF with no address id pairs with every displayed address.
                                    // Each pairing becomes a separate row.
                                    foreach (MAddress addr2 in addrList)
                                    {
                                        if (addr2._Display)
                                        {
                                            if (hasChildren)
                                            {
                                                orderedList.Add(lastParent);
                                            }
                                            lastParent = new MyAccounts.AccountDetail(acct, addr2, tsf);
                                            hasChildren = true;
                                            isAddressTSF = true;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // For other scopes, the TSF's own address is marked preferred, and
                                // the TSF then pairs with every displayed address. Example: TSF T1
                                // with displayed A1 and A2 gives rows (T1,A1) and (T1,A2).
                                string addr = tsf.address__v;
                                if (!String.IsNullOrEmpty(addr))
                                {
                                    MAddress foundAddr = FindInSObjList(addrList, addr) as MAddress;
                                    if (foundAddr != null)
                                    {
                                        foundAddr._DisplayAsPreferredAddress = true;
                                    }
                                }

                                foreach (MAddress addr2 in addrList)
                                {
                                    if (addr2._Display)
                                    {
                                        if (hasChildren)
                                        {
                                            orderedList.Add(lastParent);
                                        }
                                        lastParent = new MyAccounts.AccountDetail(acct, addr2, tsf);
                                        hasChildren = true;
                                        isAddressTSF = true;
                                    }
                                }
                            }

                            // A displayed TSF that paired with no address still gets a row, with a
                            // null address.
                            if (!isAddressTSF)
                            {
                                // defaut where there is a tsf but no address
                                if (hasChildren)
                                {
                                    orderedList.Add(lastParent);
                                }
                                lastParent = new MyAccounts.AccountDetail(acct, null, tsf);
                                hasChildren = true;
                            }
                        }
                    }

                    // if didn't use TSFs, use any children address (child object being addresses)
                    if (!hasChildren)
                    {
                        // When no TSF produced a row, each displayed address becomes a row without
                        // a TSF.
                        foreach (MAddress addr in addrList)
                        {
                            if (addr._Display)
                            {
                                if (hasChildren)
                                {
                                    orderedList.Add(lastParent);
                                }

                                lastParent = new MyAccounts.AccountDetail(acct, addr, null);
                                hasChildren = true;
                            }
                        }
                    }

                    // default in no children
                    if (!hasChildren)
                    {
                        // With no displayed TSF or address, the account still gets one bare row.
                        // So every account that passes isTerritory yields at least one row.
                        lastParent = new MyAccounts.AccountDetail(acct, null, null);
                    }

                    if (lastParent != null)
                    {
                        orderedList.Add(lastParent);
                    }
                }
            }

            return orderedList;
        }

        /// <summary>
        /// Collects the distinct non-empty values of one column from the child_account__v table
        /// while holding the pooled connection's lock. A query or read error is swallowed, and the
        /// values read before it are returned.
        /// </summary>
        private List<string> GetDistinctHierarchy(string columnName)
        {
            List<string> distinctAccounts = new List<string>();

            SQLiteConnectionWithLock dbConn = DbFunc.NewPooledConn;
            using (dbConn.Lock())
            {
                SQLiteCommand dbCmd = dbConn.CreateCommand();
                // The column name is placed in the SQL text as given. The only callers here pass
                // the two fixed names from LoadHierarchyData.
                dbCmd.CommandText = String.Format("SELECT DISTINCT {0} FROM {1}", columnName, "child_account__v");

                try
                {
                    using (SQLiteDataReader reader = dbCmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string accountId = reader.VGetString(0);
                            if (!String.IsNullOrEmpty(accountId))
                            {
                                distinctAccounts.Add(accountId);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            return distinctAccounts;
        }

        /// <summary>
        /// Rebuilds _mapHierarchyIndicator so that every id appearing as either child or parent in
        /// child_account__v maps to true. Clearing first removes ids from an earlier load. The
        /// ContainsKey check is needed because an id can appear in both columns, and Add would
        /// reject the duplicate.
        /// </summary>
        private void LoadHierarchyData()
        {
            string[] hierarchyColumn = new string[] { "child_account__v", "parent_account__v" };

            _mapHierarchyIndicator.Clear();
            foreach (string columName in hierarchyColumn)
            {
                List<string> ids = GetDistinctHierarchy(columName);
                foreach (string id in ids)
                {
                    if (!_mapHierarchyIndicator.ContainsKey(id))
                    {
                        _mapHierarchyIndicator.Add(id, true);
                    }
                }
            }
        }

        /// <summary>
        /// Creates a fresh MyAccountsData and copies the preference-skip setting and the selected
        /// view onto it before reading Data. The view definition taken from Data becomes _viewDefn,
        /// the default for the build and query methods.
        /// </summary>
        private void PrepareView()
        {
            _acctData = new MyAccountsData();
            _acctData.SkipSavePreferences = SkipSavePreferences;
            _acctData.ActiveView = SelectedDataView;
            var acctViewData = _acctData.Data;

            _viewDefn = acctViewData.AvDefn;
        }

        /// <summary>
        /// Returns the accounts for the selected territory, or an empty list when there are no
        /// territories, when the view is invalid, when no data service exists or when its Execute
        /// throws. The cancel token and loadDependencies are passed through to the data service.
        /// </summary>
        private IList<SObject> GetAccounts(AccountViewDefn acctViewDefn = null, bool loadDependencies = true, CancellationToken? cancelToken = null)
        {
            if (DataTerritories == null || DataTerritories.Count == 0)
            {
                return new List<SObject>();
            }

            // Defaults to the first territory. _isUpdateTerAllKeyValue is raised only for the
            // duration of this assignment.
            if (SelectedDataTerritory == null)
            {
                _isUpdateTerAllKeyValue = true;
                SelectedDataTerritory = DataTerritories[0];
                _isUpdateTerAllKeyValue = false;
            }

            if (_viewDefn == null)
            {
                PrepareView();
            }

            if (acctViewDefn == null)
            {
                acctViewDefn = _viewDefn;
            }

            // The query territory list holds one quoted, escaped name, for example 'North'.
            acctViewDefn.QueryTerrId = SelectedDataTerritory.Key;
            acctViewDefn.QueryTerrList = "'" + MetadataProvider.EscapeSingleQuotes(SelectedDataTerritory.Value) + "'";
            // when querying all territories make sure it's only related to the current account filter

            if (!acctViewDefn.IsChildAccountView && acctViewDefn.QueryTerrIsAll)
            {
                // For non-child views spanning all territories, the list becomes every user
                // territory except the key "all", quoted and comma-separated. Example: North and
                // South give 'North','South'.
                StringBuilder terrStringBuilder = new StringBuilder("");
                foreach (var terrNameIdPair in _userTerritories)
                {
                    if (!terrNameIdPair.Key.Equals("all"))
                    {
                        if (terrStringBuilder.Length > 0)
                        {
                            terrStringBuilder.Append(",");
                        }
                        terrStringBuilder.Append("'").Append(MetadataProvider.EscapeSingleQuotes(terrNameIdPair.Value)).Append("'");
                    }
                }
                acctViewDefn.QueryTerrList = terrStringBuilder.ToString();
            }
            if (acctViewDefn != null && !acctViewDefn.IsValidView)
            {
                return new List<SObject>();
            }
            IDataService ds = acctViewDefn.GetAccountDataService();
            // fault stays false only when a data service exists and Execute returns normally. On
            // an exception the service's result is cleaned up in the catch.
            bool fault = false;
            try
            {
                if (ds != null)
                {
                    ds.CancelToken = cancelToken;
                    ds.Execute(loadDependencies);
                }
                else
                {
                    fault = true;
                }
            }
            catch
            {
                fault = true;
                ds.CleanupResult();
            }
            if (!fault)
            {
                // Results are fetched before CleanupResult runs. For non-child views each account
                // keeps a reference to the service that loaded it.
                var retObj = ds.GetSObjects();
                ds.CleanupResult();
                if(!acctViewDefn.IsChildAccountView)
                    retObj.Cast<MAccount>().ToList().ForEach(a => a.AccountDataService = ds);
                return retObj;
            }
            return new List<SObject>();
        }


        /// <summary>
        /// Sets up the territory context the same way as GetAccounts but runs a count query. It
        /// returns 0 when there are no territories, when the view is invalid or when no data
        /// service exists. There is no try/catch here, so an exception from the count query reaches
        /// the caller.
        /// </summary>
        private int GetAccountsCount(AccountViewDefn acctViewDefn = null)
        {
            if (DataTerritories == null || DataTerritories.Count == 0)
            {
                return 0;
            }

            if (SelectedDataTerritory == null)
            {
                _isUpdateTerAllKeyValue = true;
                SelectedDataTerritory = DataTerritories[0];
                _isUpdateTerAllKeyValue = false;
            }

            if (_viewDefn == null)
            {
                PrepareView();
            }

            if (acctViewDefn == null)
            {
                acctViewDefn = _viewDefn;
            }

            acctViewDefn.QueryTerrId = SelectedDataTerritory.Key;
            acctViewDefn.QueryTerrList = "'" + MetadataProvider.EscapeSingleQuotes(SelectedDataTerritory.Value) + "'";
            // when querying all territories make sure it's only related to the current account filter

            if (!acctViewDefn.IsChildAccountView && acctViewDefn.QueryTerrIsAll)
            {
                StringBuilder terrStringBuilder = new StringBuilder("");
                foreach (var terrNameIdPair in _userTerritories)
                {
                    if (!terrNameIdPair.Key.Equals("all"))
                    {
                        if (terrStringBuilder.Length > 0)
                        {
                            terrStringBuilder.Append(",");
                        }
                        terrStringBuilder.Append("'").Append(MetadataProvider.EscapeSingleQuotes(terrNameIdPair.Value)).Append("'");
                    }
                }
                acctViewDefn.QueryTerrList = terrStringBuilder.ToString();
            }
            if (acctViewDefn != null && !acctViewDefn.IsValidView)
            {
                return 0;
            }
            IDataService ds = acctViewDefn.GetAccountDataService(true);
            if (ds != null)
            {
                int acctsCount = ds.ExecuteCountQuery();
                ds.CleanupResult();
                return acctsCount;
            }
            return 0;
        }

        #endregion

        #region commands

        private void InitializeCommands()
        {
            // A null selection does nothing. Otherwise the view model for the selected account is
            // built with its object type and opened.
            ItemSelectedCommand = new RelayCommand<MyAccounts.AccountDetail>((selected) =>
            {
                if (selected != null) _navigationService.Navigate("account__v", ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(selected.Account.id, "account__v", selected.Account.object_type__v));
            });

            // Empty ids are ignored. In a child-account view the child_account__v view model is
            // tried first, and the account__v view is used when that yields nothing or has no
            // Model.
            NameClickedCommand = new RelayCommand<String>((id)=> 
            {
                if(!String.IsNullOrEmpty(id))
                {
                    if (IsChildAccount == false)
                        _navigationService.Navigate("account__v", ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(id, "account__v", null));
                    else
                    {
                        var vmObject = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(id, "child_account__v", null);
                        if (vmObject != null && vmObject.Model != null)
                        {
                            _navigationService.Navigate("child_account__v", vmObject);
                        }
                        else
                        {
                            _navigationService.Navigate("account__v", ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(id, "account__v", null));
                        }
                    }
                    
                }            
            });

            // Clearing _pageStateCache first means the clicked column, not a restored cached sort,
            // reaches SetSortColumn and later one-argument SortList calls. The selection is
            // cleared after sorting.
            ListViewHeaderClickCommand = new RelayCommand<object>((column) =>
            {
                if (!String.IsNullOrEmpty(Convert.ToString(column)))
                {
                    _pageStateCache = null;
                    if (_viewDefn != null && _viewDefn.IsChildAccountView)
                    {
                        ProcessSortForChildAccount(Convert.ToString(column), true);
                    }
                    else
                    {
                        ProcessSort(Convert.ToString(column), true);
                    }
                    SelectedAccount = null;
                }
            });

            GoBack = new RelayCommand(() =>
            {
                _navigationService.GoBack();
            });
        }

        /// <summary>
        /// SetSortColumn resolves the column and the toggled order. Nothing changes when it returns
        /// null or when there are no child accounts.
        /// </summary>
        private void ProcessSortForChildAccount(string column, bool toggleSortOrder)
        {
            HeaderColumn hc = HeaderData.SetSortColumn(column, toggleSortOrder, _pageStateCache);
            if (DataChildAccounts != null && DataChildAccounts.Count > 0 && hc != null)
            {
                MyAccountsGenericFilters<ChildAccountDetail> filterChildAccounts = new MyAccountsGenericFilters<ChildAccountDetail>();
                List<ChildAccountDetail> listSortedAccount = null;
                List<ChildAccountDetail> listSortedAccountNotNull = null;
                List<ChildAccountDetail> listSortedAccountNull = null;
                bool fieldExists = false;
                try
                {
                    // When the column maps to a field, the whole list is sorted by it directly.
                    // Otherwise the rows are split with the null and not-null expressions.
                    var columnSelector = filterChildAccounts.GetSortExpression(column, out fieldExists);
                    if (fieldExists)
                    {
                        if (HeaderData.SortAscendingPrimary)
                        {
                            listSortedAccount = DataChildAccounts.AsQueryable().OrderBy(columnSelector).ToList();
                        }
                        else
                        {
                            listSortedAccount = DataChildAccounts.AsQueryable().OrderByDescending(columnSelector).ToList();
                        }
                    }
                    else
                    {
                        Expression<Func<ChildAccountDetail, bool>> notNullExpression = filterChildAccounts.GetSortNotNullExpression();
                        Expression<Func<ChildAccountDetail, bool>> nullExpression = filterChildAccounts.GetSortNullExpression();

                        listSortedAccountNull = DataChildAccounts.AsQueryable().Where(nullExpression).ToList();
                        // If the null expression selects no rows, the whole list is sorted by
                        // columnSelector. If it selects rows but no non-null rows exist,
                        // listSortedAccount stays null and the list is left unchanged.
                        if (listSortedAccountNull != null && listSortedAccountNull.Count > 0)
                        {
                            listSortedAccountNotNull = DataChildAccounts.AsQueryable().Where(notNullExpression).ToList();
                            if (listSortedAccountNotNull != null && listSortedAccountNotNull.Count > 0)
                            {
                                if (HeaderData.SortAscendingPrimary)
                                {
                                    // Ascending puts the null group first, then the sorted
                                    // non-null rows. Descending puts the sorted non-null rows
                                    // first, then the null group. Example: B, null, A becomes
                                    // null, A, B ascending and B, A, null descending.
                                    List<ChildAccountDetail> listSortedWithNull = listSortedAccountNotNull.AsQueryable().OrderBy(columnSelector).ToList();
                                    listSortedAccount = listSortedAccountNull;
                                    foreach (ChildAccountDetail childAccountDetail in listSortedWithNull)
                                    {
                                        listSortedAccount.Add(childAccountDetail);
                                    }
                                }
                                else
                                {
                                    listSortedAccount = listSortedAccountNotNull.AsQueryable().OrderByDescending(columnSelector).ToList();
                                    foreach (ChildAccountDetail childAccountDetail in listSortedAccountNull)
                                    {
                                        listSortedAccount.Add(childAccountDetail);
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (HeaderData.SortAscendingPrimary)
                            {
                                listSortedAccount = DataChildAccounts.AsQueryable().OrderBy(columnSelector).ToList();
                            }
                            else
                            {
                                listSortedAccount = DataChildAccounts.AsQueryable().OrderByDescending(columnSelector).ToList();
                            }
                        }
                    }

                }
                catch (Exception exp)
                {

                    // A sorting error is logged, and DataChildAccounts keeps its current order.
                    Logger.Critical("ProcessSortForChildAccount method in VMAccount", exp.Message);
                }
                // Only a non-empty result replaces DataChildAccounts, and it does so as a new list
                // rather than by reordering the old one.
                if (listSortedAccount != null && listSortedAccount.Count > 0)
                {
                    DataChildAccounts = new List<ChildAccountDetail>(listSortedAccount);

                }

            }

        }


        /// <summary>
        /// Sorts the flat account rows with the three-argument SortList and assigns the result back
        /// to DataAccounts.
        /// </summary>
        private void ProcessSort(string column, bool toggleSortOrder)
        {
            DataAccounts = SortList(DataAccounts, column, toggleSortOrder);
        }

        /// <summary>
        /// Stores the cache before sorting, so that SetSortColumn and SortList both see it. The
        /// cached column is then applied through the path that matches the view type.
        /// </summary>
        public void RestorePageStateFromCache(PageStateCache pageStateCache)
        {
            _pageStateCache = pageStateCache;
            if (_viewDefn != null && _viewDefn.IsChildAccountView)
            {
                ProcessSortForChildAccount(_pageStateCache.SortColumn, true);
            }
            else
            {
                ProcessSort(_pageStateCache.SortColumn, true);
            }
        }

        /// <summary>
        /// Uses the cached sort column when a page state exists, and an empty column otherwise. In
        /// both cases the sort order is not toggled.
        /// </summary>
        private List<MyAccounts.AccountDetail> SortList(List<MyAccounts.AccountDetail> list)
        {

            if (_pageStateCache != null)
            {
                return SortList(list, _pageStateCache.SortColumn, false);
            }
            return SortList(list, "", false);
        }



        #endregion
    
    }

}
