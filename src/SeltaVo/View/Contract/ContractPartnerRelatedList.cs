/*
 * Customizes a related list of contract partner records: it decides which per-row buttons appear,
 * whether a row may be edited, how a row is deleted and how the list is sorted. Locked partners
 * get only a View button, while unlocked ones get Sign and Activate buttons when the record allows
 * them, wired to commands on the list's view model with the row as parameter. Editing is blocked
 * once the partner has a signature time or its contract is a signed agreement. Deleting a partner
 * also deletes its contract when that contract is an agreement, with auto-sync merging switched
 * off during the deletions. Sorting drops partners whose contract is a template before replacing
 * the shown items.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.ViewModel;
using SeltaVo.Settings;
using SeltaVo.ViewModel.Contracts;
using SeltaVo.Utils;
using SeltaVo.Repository;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Universal;
using SeltaVo.Sync;
using CommonServiceLocator;
using SeltaVo.Service;
using SeltaVo.Sync.AutoSyncMerge;
using static SeltaVo.ViewModel.LookupDataFetcher;
using SeltaVo.View.Controls;

namespace SeltaVo.View.Contract
{
    class ContractPartnerRelatedList : TortenexRelatedList
    {
        /// <summary>
        /// Returns an empty list for locked partners, so a locked row gets no Sign or Activate
        /// button; its View button comes from BuildCommonButtons instead.
        /// </summary>
        internal override List<ButtonBase> BuildCustomLeftPanelButtons(SObject sobj)
        {
            List<ButtonBase> buttons = new List<ButtonBase>();

            MContractPartner contractPartner = sobj as MContractPartner;
            if (contractPartner.lock__v)
            {
                return buttons;
            }

            // Buttons are built only when the data context is the contract partner list view model
            // with a base data context, because both commands come from that view model.
            VMContractPartnerRelatedList rl = DataContext as VMContractPartnerRelatedList;
            if ((contractPartner != null) && (rl != null) && (rl.BaseDataContext != null))
            {
                if (contractPartner.canSign())
                {
                    Button button = new Button();
                    // The style is fetched by key from application resources; the as cast yields
                    // null if that resource is not a Style.
                    button.Style = Application.Current.Resources["SignTortenexAppBarButtonStyle"] as Style;
                    AutomationProperties.SetName(button,
                        MessageManager.getMessageCatalogWithDefault("SIGN", MessageCatalogConstants.MSG_CAT_TABLET, "Sign"));
                    button.Command = rl.Commandsign__v;
                    // The row object is the command parameter, so the shared command knows which
                    // partner to act on.
                    button.CommandParameter = sobj;
                    buttons.Add(button);
                }
                if (contractPartner.canActivate())
                {
                    Button button = new Button();
                    button.Style = Application.Current.Resources["SubmitTortenexAppBarButtonStyle"] as Style;
                    AutomationProperties.SetName(button,
                        MessageManager.getMessageCatalogWithDefault("ACTIVATE", "Engage", "Activate"));
                    button.Command = rl.CommandActivate;
                    button.CommandParameter = sobj;
                    buttons.Add(button);
                }
            }
            return buttons;
        }

        /// <summary>
        /// Locked partners get a single View button bound to the data context's view command in
        /// place of the base buttons; unlocked partners get whatever the base class builds.
        /// </summary>
        internal override void BuildCommonButtons(SObject sobj, List<ButtonBase> buttons)
        {
            MContractPartner contractPartner = sobj as MContractPartner;
            if (contractPartner.lock__v)
            {
                Button button = new Button();
                button.Style = Application.Current.Resources["ViewTortenexAppBarButtonStyle"] as Style;
                AutomationProperties.SetName(button,
                    MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_VIEW, MessageCatalogConstants.MSG_CAT_COMMON, "View"));
                button.Command = DataContext.CommandView;
                button.CommandParameter = sobj;
                buttons.Add(button);
            }
            else
            {
                base.BuildCommonButtons(sobj, buttons);
            }
        }

        /// <summary>
        /// Starts from the base decision and can only narrow it: a true result may become false,
        /// but a false result is never turned true.
        /// </summary>
        protected override bool IsEditablefromRL(SObject sObject)
        {
            bool isEditable = base.IsEditablefromRL(sObject);
            if (isEditable)
            {
                MContractPartner contractPartner = (MContractPartner)sObject;
                // A signature timestamp on the partner makes the row non-editable.
                if (contractPartner.signature_datetime__v != null)
                {
                    isEditable = false;
                }

                // Only the agreement flag and status of the parent contract are loaded; for
                // example agreement__v true with status signed__v gives false even when the
                // partner has no signature.
                SObject contract = DataServiceUtils.GetObjectFromId("contract__v", contractPartner.contract__v, new List<string>() { "agreement__v", "contract_status__v" });
                if (contract != null)
                {
                    MContract contract_n = (MContract)contract;
                    if (contract_n.agreement__v && contract_n.contract_status__v == "signed__v")
                        isEditable = false;
                }
            }
            return isEditable;
        }

        /// <summary>
        /// Merging is turned off before any deletion and restored afterward from the current
        /// navigation state, so it stays off while both records are deleted.
        /// </summary>
        internal override void Delete(SObject obj)
        {
            IAutoSyncMergeManager autoSyncMergeManager = ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>();
            autoSyncMergeManager.SetMergeStatus(false);

            MContractPartner contractPartner = obj as MContractPartner;
            // The contract id is taken from the stored partner record, fetching only contract__v.
            string contract_id = (DataServiceUtils.GetObjectFromId("contract_partner__v",
                contractPartner.id, new List<string>() { "contract__v" }) as MContractPartner).contract__v;
            MContract contract = null;
            if (!string.IsNullOrEmpty(contract_id))
               contract = DataServiceUtils.GetObjectFromId("contract__v", contract_id, 
                    new List<string>() { "id", "agreement__v", "object_type__v" }) as MContract;
            
            IDataService dataService = DataServiceFactory.GetInstance();
            // Only an agreement contract is deleted along with the partner; for any other contract
            // just the partner is removed.
            if (contract != null && contract.agreement__v)
            {
                //Agreement
                dataService.Delete(contract);
                ActivityLog.updateActionLog("Delete", contract.SObjName,
                        string.Format("Delete {0} with id {1}", contract.SObjName, contract.id));
                DataFetcher.NotifyChanged(contract);
            }

            //Contract Partner
            dataService.Delete(contractPartner);

            // Sending is triggered after both deletions and before the merge status is restored.
            RealTimeSyncUtils.TriggerAutoSend();

            autoSyncMergeManager.SetMergeStatus(ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());

            //log
            ActivityLog.updateActionLog("Delete", contractPartner.SObjName,
                        string.Format("Delete {0} with id {1}", contractPartner.SObjName, contractPartner.id));
            // Each deleted record is logged and passed to NotifyChanged, the agreement first when
            // it was deleted.
            DataFetcher.NotifyChanged(contractPartner);
        }

        /// <summary>
        /// A null parameter leaves the list unchanged.
        /// </summary>
        internal override void Sort(RelatedlistSortCmdParam param)
        {
            if (param == null)
            {
                return;
            }
            
            // FilteredSource is sorted in place with a comparer built from the model type, sort
            // field, direction and reference field.
            List<SObject> sources = FilteredSource;
            RelatedListComparer comparer = new RelatedListComparer(SObjectBuilder.GetModelType(param.SObjectName), param.SortFieldName, param.Ascending, param.RefFieldName);
            sources.Sort(comparer);

            var removedContractSource = new List<SObject>();
            var slectContractIdContract = new List<string>();
            // Each sorted partner's contract id is collected so one query can fetch the template
            // flag of every contract.
            foreach (var item in sources)
            {
                var contractid = (item as MContractPartner).contract__v;
                slectContractIdContract.Add(contractid);
                removedContractSource.Add(item);
            }

            var dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = "contract__v";
            dataService.SelectFields = new HashSet<string> { "id", "template__v" };
            // The where clause lists all collected contract ids at once, selecting only id and
            // template__v.
            dataService.WhereClause = "id in " + slectContractIdContract.ToCommaSeperated();
            dataService.Execute(true);
            var templateContractList = dataService.GetSObjects();
            var removedContractPartnerSource = new List<MContractPartner>();
            foreach (var item in removedContractSource)
            {
                var contractPartner = (MContractPartner)item;
                // A partner is dropped only when its contract is returned and marked as template;
                // partners whose contract is not found stay in the list.
                var contract = templateContractList.FirstOrDefault(x => x.id == contractPartner.contract__v) as MContract;
                if (contract != null && contract.template__v)
                {
                    removedContractPartnerSource.Add(contractPartner);
                }
            }
            // Removal runs in a separate pass because removing from removedContractSource while
            // iterating it in the loop above would throw; despite its name, that list holds the
            // rows that are kept.
            foreach (var item in removedContractPartnerSource)
            {
                removedContractSource.Remove(item);
            }
            
            // The shown collection becomes the sorted list minus template-contract partners,
            // keeping the sort order.
            SourceColl.ReplaceDumblogic(removedContractSource);
        }
    }
}
