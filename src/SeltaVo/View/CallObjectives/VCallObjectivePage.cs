/*
 * Page for a call objective shown within a call report. In view mode, it adds a record-new-call or
 * view-call button to both the title bar and the action flyout, built from the objective. It also
 * hides the delete action when the objective's linked call is submitted. Outside view mode, or for
 * other data contexts, each override defers to the base behaviour.
 */
using System.Collections.Generic;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Model;
using SeltaVo.Navigation;
using SeltaVo.Repository;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;
using DescribeLayoutAction = global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutAction;

namespace SeltaVo.View.CallObjectives
{
    internal class VCallObjectivePage : TortenexPage
    {
        public VCallObjectivePage(DescribePageConfigBase descr) : base(descr)
        {}

        internal override void ConstructTitlebar(TortenexTitlebar titlebar)
        {
            base.ConstructTitlebar(titlebar);

            // The title bar's right panel actions are rebuilt only in view mode for a
            // VMCallObjectiveInCallReport.
            if (ViewMode && DataContext is VMCallObjectiveInCallReport vmCallObjective)
            {

                var mObjective = vmCallObjective.Objective;
                var availableMasterViewActions = new List<ActionItem>();

                if (mObjective != null)
                {
                    // The title bar variant passes true; the flyout variant passes false. A null
                    // result adds no button.
                    var recordCallButton = new RecordNewCAllFromCallObjective(mObjective).GetRecordNewCallOrViewCallButton(true);
                    if (recordCallButton != null)
                        availableMasterViewActions.Add(recordCallButton);
                }
                // The more button is added even when the objective is null, so the panel is never
                // empty.
                availableMasterViewActions.Add(buildTitleMoreButton());

                // One VMActionItems instance becomes both the panel's DataContext and the page's
                // TitleBarRightPanelActionsVM. Existing right-panel buttons are cleared
                // afterwards.
                titlebar.RightPlanelBtnsCtrl.DataContext = DataContext.TitleBarRightPanelActionsVM = new VMActionItems(DataContext, availableMasterViewActions);
                titlebar.ClearButonsFromRightPlanel();
            }
        }

        internal override void InitVMActionFlyout()
        {
            base.InitVMActionFlyout();

            if(ViewMode && DataContext is VMCallObjectiveInCallReport vmCallObjective)
            {
                var mObjective = vmCallObjective.Objective;
                var availableCallActions = new List<ActionItem>();

                if (mObjective != null)
                {
                    var recordCallButton = new RecordNewCAllFromCallObjective(mObjective).GetRecordNewCallOrViewCallButton(false);
                    if (recordCallButton != null)
                        availableCallActions.Add(recordCallButton);
                }

                // Default flyout items are appended after the call button, so the call button
                // comes first.
                AddDefaultItemsForActionFlyout(ref availableCallActions);

                DataContext.ActionFlyoutVM = new VMActionItems(this.DataContext, availableCallActions);
            }
        }
        internal override bool DisplayButton(DescribeLayoutAction detail)
        {
            // The delete action is hidden only for an objective whose call2__v id resolves to a
            // call with status submitted__v. For example, an objective linked to a submitted call
            // shows no delete button.
            if (detail.Name == "delete__v" && DataContext != null && 
                DataContext is VMCallObjectiveInCallReport vCallObjective && vCallObjective.Objective is { } callObjective)
            {
                var currCallId = callObjective.call2__v;
                if (!string.IsNullOrEmpty(currCallId))
                {
                    // Only the call2_status__v field is requested. If the lookup returns nothing,
                    // the decision falls through to the base method.
                    var currCall = DataServiceUtils.GetObjectFromId("call2__v", currCallId, new List<string> { "call2_status__v" }) as MCall;
                    if (currCall != null)
                        if (currCall.call2_status__v == "submitted__v")
                            return false;
                }
            }
            return base.DisplayButton(detail);
        }
    }
}
