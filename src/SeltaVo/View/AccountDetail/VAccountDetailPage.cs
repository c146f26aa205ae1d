/*
 * Builds the account detail page on top of TortenexPage. The title bar's right panel gets a
 * record-call and a launch-media button when the page description lists them, a cancel item in
 * edit mode, and a "more" button whose laser pointer marks a pending AOC signature or sample
 * opt-in. The "more" flyout is filled by AccountMoreButtonUtils plus the default items. A
 * view-mode info bar comes from the view model's "OptInSignature" parameter. Dynamic attribute
 * sections are rebuilt for saved records. ConstructTitlebar reads ActionFlyoutVM, which
 * InitVMActionFlyout sets; while it is null the pointer stays off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using SeltaVo.Service;
using SeltaVo.ViewModel;
using SeltaVo.View.Controls;
using SeltaVo.Metadata;
using SeltaVo.ViewModel.Account;
using SeltaVo.View.Metadata;
using SeltaVo.View.Metadata.Account;
using Tortenex.CrmDesktop.Common.Features;
using CommonServiceLocator;

namespace SeltaVo.View.AccountDetail
{
    public class VAccountDetailPage : TortenexPage
    {
        /// <summary>
        /// Returns the same list instance that InitControls clears and refills, so holders of this
        /// reference see the rebuilt sections.
        /// </summary>
        internal IList<DynamicAttributeSection> VDASections
        {
            get { return _vDASections; }
        }

        private IList<DynamicAttributeSection> _vDASections = new List<DynamicAttributeSection>();

        public VAccountDetailPage(DescribePageConfigBase descr) : base(descr)
        {
        }

        /// <summary>
        /// Construct titlebar with buttons on the left and right panels
        /// </summary>
        internal override void ConstructTitlebar(TortenexTitlebar titlebar)
        {
            base.ConstructTitlebar(titlebar);
            // New and cloned records keep only the base title bar: no action buttons, cancel item
            // or more button are added, and the right panel is left as the base built it.
            if (VMState == eObjectState.Create || VMState == eObjectState.Clone)
            {
                return;
            }
            List<ActionItem> actionItems = new List<ActionItem>();
            foreach (var button in DescribePage.TortenexButtons)
            {
                // DescribeLayoutAction may be null for buttons
                if (button != null && button.DescribeLayoutAction != null &&
                    !string.IsNullOrEmpty(button.DescribeLayoutAction.Name) && button.CommandBinding != null)
                {
                    // Only these two action names produce buttons; any other layout action is
                    // skipped. Button order follows DescribePage.TortenexButtons.
                    switch (button.DescribeLayoutAction.Name)
                    {
                        case "record_call__v":
                            {
                                // The self RelativeSource passes the button itself as the command
                                // parameter; the media button below has no parameter binding.
                                var recordCallButton = new ActionItem()
                                {
                                    DSIconType = DSIconType.PhoneCallFilled,
                                    DSButtonStyle = DSButtonStyle.Borderless,
                                    DSButtonType = DSButtonType.DefaultStroke,
                                    CommandPath = nameof(VMAccountDetail.ACT_RecordACall),
                                    CommandParameterBinding = new() { RelativeSource = new RelativeSource() { Mode = RelativeSourceMode.Self } },
                                    Key = "record_call__v"
                                };
                                actionItems.Add(recordCallButton);
                            }
                            break;
                        case "launch_media__v":
                            {
                                var launchMetadataButton = new ActionItem()
                                {
                                    DSIconType = DSIconType.VirtualMeetingFilled,
                                    DSButtonStyle = DSButtonStyle.Borderless,
                                    DSButtonType = DSButtonType.DefaultStroke,
                                    CommandPath = nameof(VMAccountDetail.ACT_LaunchMedia),
                                    Key = "launch_media__v"
                                };
                                actionItems.Add(launchMetadataButton);
                            }
                            break;
                    }
                }
            }
            if (IsEditMode)
            {
                actionItems.Add(buildTitleCancelItem());                
            }

            // The cast result is used without a null check, so DataContext must be a
            // VMAccountDetail by this point or the next line throws.
            var vmAccDetail = (DataContext as VMAccountDetail);
            // For example, AOCCount 2 with a "sign_aoc__v" item in the flyout gives true, as does
            // an invalid sample opt-in with a "sample_opt_in__v" item; a null item list gives
            // false.
            bool showLaserPointer = vmAccDetail.ActionFlyoutVM?.ActionItems != null &&
                                    ((vmAccDetail.AOCCount > 0 && vmAccDetail.ActionFlyoutVM.ActionItems.FirstOrDefault(x => x.Key == "sign_aoc__v") != null) ||
                                    (!vmAccDetail.HasValidSampleOptIn && vmAccDetail.ActionFlyoutVM.ActionItems.FirstOrDefault(x => x.Key == "sample_opt_in__v") != null));
            var btnMore = buildTitleMoreButton();
            btnMore.DSButtonStyle = DSButtonStyle.Borderless;
            btnMore.ShowLaserPointer = showLaserPointer;
            btnMore.Key = "Nav_More";
            actionItems.Add(btnMore);
            // The same VMActionItems becomes both the view model's right-panel actions and the
            // panel control's data context, after which buttons already placed on the panel are
            // cleared.
            titlebar.RightPlanelBtnsCtrl.DataContext = DataContext.TitleBarRightPanelActionsVM = new VMActionItems(DataContext, actionItems);
            titlebar.ClearButonsFromRightPlanel();
        }

        internal override void InitVMActionFlyout()
        {
            // Init more flyout
            base.InitVMActionFlyout();
            VMAccountDetail vmAcc = DataContext as VMAccountDetail;
            // When DataContext is not a VMAccountDetail, both arguments are null.
            List<ActionItem> actionItems = AccountMoreButtonUtils.GetAccountActionItems(vmAcc?.RecordTypeId, vmAcc);
            AddDefaultItemsForActionFlyout(ref actionItems);            
            DataContext.ActionFlyoutVM = new VMActionItems(DataContext, actionItems);
        }
        
        internal override InfoBar BuildUserInfoBar()
        {
            // The opt-in info bar is shown only in view mode; other modes return null.
            if (ViewMode)
            {
                var vmAcc = DataContext as VMAccountDetail;
                if (vmAcc != null)
                {
                    var key = "OptInSignature";
                    vmAcc.Parameters.TryGetValue(key, out var optInSignature);
                    // The parameter is used only when it holds an InfoBar; any other value yields
                    // null.
                    if (optInSignature != null && optInSignature is InfoBar infoBar)
                    {
                        var currentState = ServiceLocator.Current.GetInstance<INavigationService>()?.Peek();
                        if (currentState != null)
                        {
                            var hasOptInSignature = currentState.Parameters?.ContainsKey(key);
                            if (hasOptInSignature == true)
                            {
                                // The key is removed from the top navigation entry's parameters,
                                // while the info bar is still returned; vmAcc.Parameters is not
                                // changed here.
                                currentState.Parameters.Remove(key);
                            }
                        }
                        return infoBar;
                    }
                }
            }
            return null;
        }
        public override void InitControls(bool withoutRelatedLists)
        {
            base.InitControls(withoutRelatedLists);
            // Clear existent controls
            VDASections.Clear();

            // Sections are built only for a saved record (non-empty id) that is not being cloned;
            // otherwise the list stays empty after the clear above.
            if (DataContext != null && DataContext.Model != null && !string.IsNullOrEmpty(DataContext.Model.id) &&
                DataContext.VMState != eObjectState.Clone)
            {                
                // Dynamic Attribute sections
                foreach (DescribeDynamicAttributeSection descrDASect in (DescribePage as DescribeAccountPage).DASections)
                {
                    var sect = descrDASect.CreateTortenexSection(this);
                    // CreateTortenexSection may return null; those entries are skipped rather than
                    // added as empty sections.
                    if (sect != null)
                    {
                        // Each section initializes its own controls before it joins VDASections.
                        sect.InitControls();                        
                        VDASections.Add(sect as DynamicAttributeSection);
                    }
                }                
            }            
        }
    }
}
