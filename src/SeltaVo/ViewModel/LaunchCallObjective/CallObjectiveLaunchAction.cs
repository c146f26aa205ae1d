/*
 * Drives what happens when a call objective is selected or cleared in a call report. The abstract
 * base holds the objective view model and launch flag that Prepare sets. Its default
 * SelectionChangedAction runs in three steps: it records the selection, links or unlinks the
 * objective from the call report, and then runs the subclass's LaunchAction. ContractLaunchAction
 * replaces that sequence and only launches. It checks the call report first and then either opens
 * a contract template lookup, builds a contract from a known template, or reopens the existing
 * contract. The lookup's completion handler navigates to the chosen template.
 */
using System;
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Common.Logging;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.View;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata.CallObjectives;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.Interfaces;

namespace SeltaVo.ViewModel.LaunchCallObjective
{
    public abstract class CallObjectiveLaunchAction : TortenexObservableObject
    {
        /// <summary>
        /// Backing field for TileBodyContent; the protected setter goes through SetProperty so
        /// bound views see the change.
        /// </summary>
        FrameworkElement _tileBodyContent;
        public abstract FrameworkElement BuildContentBody(Dictionary<string, List<DescribeCallObjectiveSection>> descCallObjSection, TortenexPage ParentPage, bool isViewMode);

        public abstract bool IsExitFromSelectionChanged(bool selected, ItemsControl listView);

        public abstract void AppStyleOnListItem(Grid grid, ItemsControl listView, ResourceDictionary resourceDir);

        public abstract bool IsOnByDefault();
        public abstract void AfterLaunchAndBackToCallPage(bool savedCallReport, object param);

        protected abstract void LaunchAction(bool selected);

        #region Properties

        public bool AbleToLaunch { get; private set; }
        /// <summary>
        /// Used by every method below without a null check, so Prepare (or a subclass) must set it
        /// before any selection is handled.
        /// </summary>
        protected VMCallObjectiveInCallReport VMco { get; private set; }

        public FrameworkElement TileBodyContent
        {
            get { return _tileBodyContent; }
            protected set { SetProperty(ref _tileBodyContent, value, "TileBodyContent"); }
        }

        #endregion

        #region Operation

        public void Prepare(VMCallObjectiveInCallReport vmco, bool ableToLaunch)
        {
            VMco = vmco;
            AbleToLaunch = ableToLaunch;
        }
        #endregion

        /// <summary>
        /// Does nothing when the objective is in the NONE or DELETE state. Otherwise it writes the
        /// association onto the objective model.
        /// </summary>
        virtual protected void UpdateCall2Vod(bool selected)
        {
            if (VMco.VMState == Metadata.eObjectState.NONE || VMco.VMState == Metadata.eObjectState.DELETE)
            {
                return;
            }

            // Selecting stores the call report's id in call2__v; deselecting stores an empty
            // string, which clears the link.
            var associationId = selected ? VMco.CallReport.Model.id : string.Empty;
            VMco.Objective.call2__v = associationId;

            // Only LOAD-state objectives get their cached call2__vr reference swapped for the call
            // report model, and only when that key already exists; no key is added.
            if (VMco.VMState == Metadata.eObjectState.LOAD)
            {
                if (VMco.Objective.References.ContainsKey("call2__vr"))
                {
                    VMco.Objective.References["call2__vr"] = VMco.CallReport.Model;
                }
            }
        }

        /// <summary>
        /// Order matters: Selected and call2__v are updated before LaunchAction, so the launch sees
        /// the new association.
        /// </summary>
        virtual public void SelectionChangedAction(bool selected)
        {
            VMco.Selected = selected;

            UpdateCall2Vod(selected);

            LaunchAction(selected);
        }
    }

    public class ContractLaunchAction : ContractPartnerLaunchAction
    {
        public ContractLaunchAction(VMCallObjectiveInCallReport vmco)
            : base(vmco) { }

        protected override void LaunchAction(bool selected)
        {
            // Deselection launches nothing.
            if (selected)
            {
                // If the call report fails validation, nothing is launched and no navigation
                // happens.
                if (!VMco.CallReport.Validate(true, true))
                {
                    return;
                }

                // No template id and no existing agreement means the user must pick a template
                // first; the rest continues in accountLookup_SearchCompleted.
                if (string.IsNullOrEmpty(VMco.Objective.contract__v) && VMco.Agreement == null)
                {
                    // launch contract template lookup, then contract
                    var accountLookup = new Lookup(MessageManager.getMessageCatalogWithDefault("SELECT_CONTRACT_TEMPLATE", MessageCatalogConstants.MSG_CAT_CONTRACTS, "Select Contract Template", Array.Empty<string>()), "contract__v", true);
                    accountLookup.SearchCompleted += accountLookup_SearchCompleted;
                    accountLookup.VMLinkLabel = new VMLinkLabel("contract__v", VMco.Objective.account__v, null, null);
                    accountLookup.open();

                }
                else if (VMco.Agreement == null)
                {
                    //launch contract by template
                    var dict = new Dictionary<string, object>();
                    dict.Add("ContractId", VMco.Objective.contract__v);
                    dict.Add("AccountId", VMco.Objective.account__v);
                    dict["NavigationState"] =
                        new TortenexNavigationState(VMco.CallReport, typeof(VerticalSectionPage), true);
                    dict.Add("CallObjective", VMco);

                    var destVM = ServiceLocator.Current.GetInstance<IViewModelBuilder>()
                        .CreateInstance(VMco.Objective.contract__v, "contract__v", null, Metadata.eObjectState.LOAD, dict);
                    ServiceLocator.Current.GetInstance<INavigationService>().Navigate("contract__v", destVM);
                }
                else
                {
                    //launch existing contract
                    var dict = new Dictionary<string, object>();
                    dict["NavigationState"] =
                        new TortenexNavigationState(VMco.CallReport, typeof(VerticalSectionPage), true);
                    dict.Add("LoadExistingContract", "true");
                    dict.Add("CallObjective", VMco);

                    var destVM = ServiceLocator.Current.GetInstance<IViewModelBuilder>()
                        .CreateInstance(VMco.Agreement.id, "contract__v", null, Metadata.eObjectState.EXISTING, dict);
                    ServiceLocator.Current.GetInstance<INavigationService>().Navigate("contract__v", destVM);
                }
            }
        }


        /// <summary>
        /// Skips the base steps, so VMco.Selected and call2__v are not changed here.
        /// </summary>
        public override void SelectionChangedAction(bool selected)
        {
            LaunchAction(selected);
        }

        public override void AfterLaunchAndBackToCallPage(bool savedCallReport, object param) { }

        /// <summary>
        /// Uses only the first added item, and only if it is a GenericObjectSummary. An empty
        /// selection or any other item type does nothing.
        /// </summary>
        private void accountLookup_SearchCompleted(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                var selItem = e.AddedItems[0] as GenericObjectSummary;
                if (selItem != null)
                {
                    var dict = new Dictionary<string, object>();
                    // Column5's display string is passed to CreateInstance as the third argument,
                    // which the branch in LaunchAction passes as null.
                    var templateName = selItem.Column5.DisplayString;
                    dict.Add("ContractId", selItem.Id);
                    dict.Add("AccountId", VMco.Objective.account__v);
                    dict["NavigationState"] =
                        new TortenexNavigationState(VMco.CallReport, typeof(VerticalSectionPage), true);
                    dict.Add("CallObjective", VMco);

                    var destVM = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(selItem.Id, "contract__v", templateName, Metadata.eObjectState.LOAD, dict);
                    ServiceLocator.Current.GetInstance<INavigationService>().Navigate("contract__v", destVM);
                }
            }
        }

        /// <summary>
        /// Returns true, after calling AddBackToSelectedItem, only when an item that is currently
        /// selected is being deselected and its objective has an association. Every other case
        /// returns false.
        /// </summary>
        public override bool IsExitFromSelectionChanged(bool selected, ItemsControl listView)
        {
            if (!selected && VMco.Selected)
            {
                if (VMco.Objective.HasAssociation)
                {
                    AddBackToSelectedItem(VMco, listView);
                    return true;
                }
            }

            return false;
        }
    }
}
