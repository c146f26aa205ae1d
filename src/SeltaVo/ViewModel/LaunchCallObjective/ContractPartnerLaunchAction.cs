/*
 * Handles a call objective linked to a contract partner record: the partner is loaded by the id on
 * the objective, the tile's launch button navigates to the partner page, and the outcome decides
 * whether the objective stays selected. Launching validates the call report, marks the objective
 * selected and stamps it with the call id before navigating in New or EditDraft state. On return
 * the partner is reloaded, and unless it reports locked the call link and selection are cleared.
 * Deselecting is refused while the objective has an association or its partner is locked.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SeltaVo.Model;
using SeltaVo.View;
using SeltaVo.View.Controls.Call;
using SeltaVo.View.Metadata.CallObjectives;
using SeltaVo.View.Themes;
using SeltaVo.Metadata;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.Call;
using SeltaVo.Repository;
using CommonServiceLocator;
using SeltaVo.Utils;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.Service;

namespace SeltaVo.ViewModel.LaunchCallObjective
{
    public class ContractPartnerLaunchAction : CallObjectiveLaunchAction
    {
        protected Grid _grid;
        protected ItemsControl _itemsRepeater;
        private MContractPartner _mcp;

        public ContractPartnerLaunchAction(VMCallObjectiveInCallReport vmco)
        {
            Prepare(vmco, true);
            // Cached so GoToContractPartner can navigate without another fetch;
            // AfterLaunchAndBackToCallPage replaces it.
            _mcp = GetMContractPartner(VMco);
        }

        public override FrameworkElement BuildContentBody(Dictionary<string, List<DescribeCallObjectiveSection>> descCallObjSection, TortenexPage parentPage, bool isViewMode)
        {
            // Outside view mode, or with any input missing, no body is built and the cached body
            // is cleared.
            if (VMco == null || descCallObjSection == null || parentPage == null || !isViewMode)
            {
                TileBodyContent = null;
                return TileBodyContent;
            }

            try
            {
                var selected = VMco.Selected;
                var objectType = VMco.Objective.object_type__v;
                var itemStackPanel = new StackPanel();
                itemStackPanel.Tag = VMco;
                // The body is shown only while the objective is selected.
                itemStackPanel.Visibility = selected ? Visibility.Visible : Visibility.Collapsed;

                // A missing object type key throws KeyNotFoundException, which the catch below
                // turns into a null body.
                foreach (var subSection in descCallObjSection[objectType])
                {
                    var controlToAdd = BuildSubSection(subSection, parentPage, VMco);
                    if (controlToAdd != null)
                    {
                        itemStackPanel.Children.Add(controlToAdd);
                    }
                }

                TileBodyContent = itemStackPanel;

                return TileBodyContent;
            }
            catch (Exception e)
            {
                TileBodyContent = null;
                return TileBodyContent;
            }
        }

        public override void AppStyleOnListItem(Grid grid, ItemsControl itemsRepeater, ResourceDictionary resourceDir)
        {
            _grid = grid;
            _itemsRepeater = itemsRepeater;

            var btn = _grid.FindName("CallObjectiveTileTemplateLaunch_Button") as Button;

            if (_grid != null)
            {
                SetUpButtonSizeAndClick(btn);
            }
        }

        public override bool IsOnByDefault()
        {
            // Every objective that exists starts on, regardless of its own settings.
            if (VMco == null || VMco.Objective == null)
                return false;

            return true;
        }

        /// <summary>
        /// Returns true to tell the caller the deselection was undone; it only intervenes when the
        /// objective is currently selected and the new state is unselected.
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

                MContractPartner mcp = GetMContractPartner(VMco);
                var isPartnerInActivatedState = IsContractPartnerInActivatedState(mcp);
                if (isPartnerInActivatedState.HasValue && isPartnerInActivatedState.Value)
                {
                    AddBackToSelectedItem(VMco, listView);
                    return true;
                }
            }
            return false;
        }

        protected override void LaunchAction(bool selected)
        {
            VMco.Selected = selected;
            if (selected)
            {
                GoToContractPartner();
            }
        }

        public override void AfterLaunchAndBackToCallPage(bool savedCallReport, object param)
        {
            // Reloaded because the partner page may have changed the record; a missing partner
            // (null) counts as not locked, so the objective is also reset then.
            _mcp = GetMContractPartner(VMco);
            var isPartnerInActivatedState = IsContractPartnerInActivatedState(_mcp);
            if (!(isPartnerInActivatedState.HasValue && isPartnerInActivatedState.Value))
            {
                VMco.Objective.call2__v = string.Empty;
                VMco.Selected = false;
            }
        }

        /// <summary>
        /// Each described section yields an empty Grid, so the body holds one blank grid per
        /// section.
        /// </summary>
        private UIElement BuildSubSection(DescribeCallObjectiveSection subSection, TortenexPage parentPage, VMCallObjectiveInCallReport vmco)
        {
            return new Grid();
        }

        private void ResetSelectedLaunchedObjective()
        {
            VMco.Selected = false;
        }

        private void SetUpButtonSizeAndClick(Button btn)
        {
            if (btn != null)
            {
                btn.Click += btn_Click;
            }
        }

        private void btn_Click(object sender, RoutedEventArgs e)
        {
            LaunchAction(true);
        }

        /// <summary>
        /// Re-selects the objective; listView is not used.
        /// </summary>
        protected void AddBackToSelectedItem(VMCallObjectiveInCallReport vmco, ItemsControl listView)
        {
            vmco.Selected = true;
        }

        private void GoToContractPartner()
        {
            // Without a call report or a loaded partner the click is undone by clearing the
            // selection.
            if (VMco == null || VMco.CallReport == null || _mcp == null)
            {
                ResetSelectedLaunchedObjective();
                return;
            }

            if (!VMco.CallReport.Validate())
            {
                ResetSelectedLaunchedObjective();
                return;
            }

            VMco.Selected = true;
            // Links the objective to the current call before leaving the page; a call without an
            // id yields an empty string.
            VMco.Objective.call2__v = VMco.CallReport.Call.id ?? string.Empty;

            var localMcp = _mcp;

            var parameters = CallObjectiveUtils.PrepareNavigationParameters(VMco);

            var state = ContractPartnerState(VMco, localMcp);

            var vmcp = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(localMcp.id, "contract_partner__v", localMcp.object_type__v, state, parameters);
            ServiceLocator.Current.GetInstance<INavigationService>().Navigate("contract_partner__v", vmcp);
        }

        ///<summary>Get CP State</summary>
        ///<returns>Return the state for the contract partner</returns>
        private eObjectState ContractPartnerState(VMCallObjectiveInCallReport vmco, MContractPartner mcp)
        {
            // Example: a call report in any state other than ReadOnly or EditDraft opens the
            // partner as New; in those two states an unlocked partner opens as EditDraft, while a
            // locked or missing one still opens as New.
            if (vmco.CallReport.VMState != eObjectState.ReadOnly &&
              vmco.CallReport.VMState != eObjectState.EditDraft)
            {
                return eObjectState.New;
            }

            var isPartnerInActivatedState = IsContractPartnerInActivatedState(mcp);
            if (isPartnerInActivatedState.HasValue && !isPartnerInActivatedState.Value)
            {
                return eObjectState.EditDraft;
            }

            return eObjectState.New;
        }

        /// <summary>
        /// Null means no partner record was loaded; otherwise the result of
        /// IsContractPartnerLocked.
        /// </summary>
        private bool? IsContractPartnerInActivatedState(MContractPartner mcp)
        {
            if (mcp == null)
            {
                return null;
            }

            return CallObjectiveUtils.IsContractPartnerLocked(mcp);
        }

        private MContractPartner GetMContractPartner(VMCallObjectiveInCallReport vmco)
        {
            // Returns null when the objective has no partner id, or when the fetched object is not
            // an MContractPartner.
            if (vmco.Objective == null ||
              string.IsNullOrEmpty(vmco.Objective.contract_partner__v))
            {
                return null;
            }
            return DataServiceUtils.GetObjectFromId("contract_partner__v", vmco.Objective.contract_partner__v,
              new List<string>
              {
                  "signature_datetime__v",
                  "contract_partner_status__v",
                  "signature__v",
                  "Activated_vod",
                  "lock__v",
                  "acceptance_id__v",
                  "object_type__v",
                  "call2__v"
              }) as MContractPartner;
        }
    }
}
