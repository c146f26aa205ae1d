/*
 * Prepares the My Accounts page. NavigateToPage reads the Territory, View and ScrollPosition
 * filters and the parameters from a TortenexNavigationContext. It reuses the view model given to
 * the constructor unless that is null or the account view count cache is empty, and otherwise
 * builds and initializes a new VMAccounts. It then restores the saved search text and maps a
 * "Selected Account" parameter onto the matching entry in the view model's list. NavigateFromPage
 * does nothing beyond a null check.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SeltaVo.Cache;
using SeltaVo.Repository;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.MyAccounts;
using CommonServiceLocator;

namespace SeltaVo.Service.InitializationHelpers
{
    public class VAccountListInitializer : IPageInitializer
    {
        /// <summary>
        /// View model from an earlier visit. Reusing it keeps its state and skips Init.
        /// </summary>
        private readonly VMAccounts _vmExisting = null;
        public VAccountListInitializer(VMAccounts vm = null)
        {
            _vmExisting = vm;
        }

        public async Task NavigateFromPage(BaseInitializationResult result)
        {
            if(result == null)
            {
                return;
            }

            VAccountListResult intializeResult = result as VAccountListResult;
        }
        

        public async Task<BaseInitializationResult> NavigateToPage(Type pageType, object parameter)
        {
            VAccountListResult result = new VAccountListResult();
            Dictionary<string, object> filters = null;
            Dictionary<string, object> parameters = null;

            // Any other parameter type leaves filters and parameters null, so defaults are used.
            TortenexNavigationContext navContext = parameter as TortenexNavigationContext;

            if (navContext != null)
            {
                filters = navContext.Filters;
                parameters = navContext.Parameters;
            }

            MyAccountsView viewToSelect = null;
            MyKeyValue terToSelect = null;
            if (filters != null)
            {
                foreach (var item in filters)
                {
                    switch (item.Key)
                    {
                        case "Territory":
                            // The as casts yield null for a value of the wrong type, which acts
                            // the same as a missing filter.
                            terToSelect = item.Value as MyKeyValue;
                            break;
                        case "View":
                            viewToSelect = item.Value as MyAccountsView;
                            break;
                        case "ScrollPosition":
                            // This is a direct cast, so a ScrollPosition value that is not a boxed
                            // double throws InvalidCastException.
                            result.LastScrollPosition = (double)item.Value;
                            break;
                    }
                }

            }

            IAccountViewCountCache accountCache = ServiceLocator.Current.GetInstance<IAccountViewCountCache>();
            VMAccounts myVieModel = _vmExisting;
            // The Territory and View filters take effect only here, through Init on a new view
            // model. A reused view model keeps its current territory and view. The old model is
            // cleaned up before being replaced.
            if (myVieModel == null || accountCache.IsEmpty)
            { 
                if(myVieModel != null)
                {
                    myVieModel.Cleanup();
                }
                myVieModel = new VMAccounts();
                await myVieModel.Init(terToSelect, viewToSelect);
            }
            
            result.VMAccounts = myVieModel;
            // The search text always comes from RepoAccounts.MyAccountsSearchCriteria, replacing
            // whatever the view model held.
            result.VMAccounts.SearchText = RepoAccounts.MyAccountsSearchCriteria;
            if (parameters != null)
            {
                // The "selected account" is a new AccountDetail object so comparing it to the other
                // values in myVMAccounts won't work. We need to search for the equivalent AccountDetail
                // by id and pass that equivalent one to VMAccounts rather than the actual "selected account"
                // that we were provided in the parameters.
                object selectedObject;
                parameters.TryGetValue("Selected Account", out selectedObject);
                var selectedAccount = selectedObject as AccountDetail;
                AccountDetail selectedEquivalent = null;
                if(null != selectedAccount)
                {
                    // The first entry for which Equals holds is used. If none matches,
                    // SelectedAccount is left unchanged.
                    foreach(var account in result.VMAccounts.DataAccounts)
                    {
                        if(selectedAccount.Equals(account))
                        {
                            selectedEquivalent = account;
                            break;
                        }
                    }
                    if(null != selectedEquivalent)
                    {
                        result.VMAccounts.SelectedAccount = selectedEquivalent;
                    }
                }
            }

            return result;
        }
    }

}
