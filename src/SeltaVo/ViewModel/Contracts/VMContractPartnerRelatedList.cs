/*
 * Row actions for a list of contract partners; each command receives the selected row as an
 * SObject. Sign builds an edit-state partner view model, initializes it and opens the signature
 * page with it. Activate locks the row, marks it activated, saves just those two fields, triggers
 * auto-send and goes back. Edit opens the parent contract in edit state when it is an agreement
 * contract, and otherwise opens the partner itself.
 */
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using SeltaVo.Model;
using SeltaVo.Metadata;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Sync;
using SeltaVo.Sync.AutoSyncMerge;
using SeltaVo.ViewModel.Interfaces;

namespace SeltaVo.ViewModel.Contracts
{
    class VMContractPartnerRelatedList : VMRelatedList
    {
        /// <summary>
        /// Resolved once when the list is created and shared by the sign and activate commands.
        /// </summary>
        INavigationService _navigationService = ServiceLocator.Current.GetInstance<INavigationService>();

        /// <summary>
        /// Launch to contract signature page.
        /// </summary>
        public RelayCommand<SObject> Commandsign__v
        {
            get
            {
                return new RelayCommand<SObject>(new Action<SObject>(selected =>
                {
                    VMContractPartner vmcp = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(selected.id, selected.SObjName, selected.object_type__v, eObjectState.Edit, null) as VMContractPartner;
                    // PostInitInstance is called here so the contract and its date strings are
                    // resolved before the signature page shows.
                    vmcp.PostInitInstance();
                    _navigationService.Navigate("ContractPartnerSignaturePage", vmcp);
                }));
            }
        }

        /// <summary>
        /// Activate the Object record
        /// </summary>
        public RelayCommand<SObject> CommandActivate
        {
            get
            {
                return new RelayCommand<SObject>(new Action<SObject>(selected =>
                {
                    // The selected row is changed and saved as it is, without reloading it or
                    // checking whether it can be activated.
                    MContractPartner cp = selected as MContractPartner;
                    cp.lock__v = true;
                    cp.contract_partner_status__v = "activated__v";
                    // Merge status is off only around the save and is then restored from the
                    // current navigation state.
                    ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false);
                    IDataService ds = DataServiceFactory.GetInstance();
                    ds.ObjectName = "contract_partner__v";
                    ds.SelectFields = new HashSet<string> { "lock__v", "contract_partner_status__v" };
                    ds.Save(cp);
                    RealTimeSyncUtils.TriggerAutoSend();
                    ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());
                    _navigationService.GoBack();
                }));
            }
        }

        /// <summary>
        /// Normal edit behavior will go to contract directly
        /// If contract is not agreement contract, open that contract
        /// </summary>
        public override RelayCommand<SObject> Commandedit__v
        {
            get
            {
                return new RelayCommand<SObject>(new Action<SObject>(selected =>
                {
                    MContractPartner def = selected as MContractPartner;
                    if (def == null)
                    {
                        return;
                    }
                    // Only contract__v is loaded for the selected partner id, and then only id,
                    // agreement__v and object_type__v of the contract.
                    string contractId = (DataServiceUtils.GetObjectFromId("contract_partner__v", def.id, new List<string>{"contract__v"}) as MContractPartner).contract__v;
                    MContract contract = null;
                    if (!string.IsNullOrEmpty(contractId))
                    {
                        contract = DataServiceUtils.GetObjectFromId("contract__v", contractId, new List<string>{"id", "agreement__v", "object_type__v"}) as MContract;
                    }
                    // A missing contract id or contract counts as a non-agreement contract, so the
                    // partner is opened instead.
                    if (contract != null && contract.agreement__v)
                    {
                        var param = new Dictionary<string, object>();
                        param.Add("SObjName", "contract__v");
                        param.Add("ContractId", contract.id);
                        param.Add("LoadExistingContract", true);
                        ServiceLocator.Current.GetInstance<INavigationService>().Navigate("contract__v", ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(contract.id, "contract__v", contract.object_type__v, eObjectState.Edit, param));
                    }
                    else
                    {
                        ServiceLocator.Current.GetInstance<INavigationService>().Navigate(selected.SObjName, ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(selected.id, selected.SObjName, selected.object_type__v, eObjectState.Edit, null));
                    }
                }));
            }
        }
    }
}
