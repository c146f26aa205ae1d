/*
 * Address record page that fills the title bar's right panel and the More flyout with call and
 * media actions. In view state, the title bar gets accent icon buttons for record_call__v and
 * launch_media__v, plus the More button. In Add or Edit state, it keeps only the base setup. The
 * flyout list comes from a fresh address__v page config and is filtered by DisplayButton.
 * DisplayButton hides both actions for inactive addresses, for accounts whose object type allows
 * no call object types, and outside view mode.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SeltaVo.Common;
using SeltaVo.Model;
using SeltaVo.Utility;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using Windows.System;
using Microsoft.UI.Xaml.Controls;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Features;
using Metadata.SeltaVo.Metadata.VaultLayout;
using eObjectState = SeltaVo.Metadata.eObjectState;

namespace SeltaVo.View.Address
{
    class VAddressPage : TortenexPage
    {
        /// <summary>
        /// Resolved from the service locator when the page is constructed, and used only by
        /// DisplayButton to check allowed call object types.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public VAddressPage(DescribePageConfigBase descr) : base(descr)
        {
        }

        internal override void ConstructTitlebar(TortenexTitlebar titlebar)
        {
            base.ConstructTitlebar(titlebar);
            //if vmState is 'Edit' or 'Add'
            if (VMState == eObjectState.Add || VMState == eObjectState.Edit)
            {
                // In Add and Edit states the method keeps what the base title bar built, and this
                // method adds no right-panel action items.
                return;
            }
            //set right pannel
            List<ActionItem> actionItems = new List<ActionItem>();
            foreach (var tortenexButton in DescribePage.TortenexButtons)
            {
                // Buttons lacking an action, an action name or a CommandBinding are skipped
                // without adding anything.
                if (tortenexButton == null
                    || tortenexButton.DescribeLayoutAction == null
                    || string.IsNullOrEmpty(tortenexButton.DescribeLayoutAction.Name)
                    || tortenexButton.CommandBinding == null)
                {
                    continue;
                }

                // Only the two named actions become icons, in the order they appear in
                // TortenexButtons; every other name is ignored here.
                switch (tortenexButton.DescribeLayoutAction.Name)
                {
                    case "record_call__v":
                        {
                            var actionItem = new ActionItem()
                            {
                                DSIconType = DSIconType.subject_line__v,
                                DSButtonStyle = DSButtonStyle.Accent,
                                DSButtonType = DSButtonType.icon__v,
                                CommandPath = "Commandrecord_call__v"
                            };
                            actionItems.Add(actionItem);
                        }
                        break;
                    case "launch_media__v":
                        {
                            var actionItem = new ActionItem()
                            {
                                DSIconType = DSIconType.media_presentation_1__v,
                                DSButtonStyle = DSButtonStyle.Accent,
                                DSButtonType = DSButtonType.icon__v,
                                CommandPath = "Commandlaunch_media__v"
                            };
                            actionItems.Add(actionItem);
                        }
                        break;
                }
            }
            // The More button is appended last, so it is present even when no action matched.
            actionItems.Add(buildTitleMoreButton());
            //title
            titlebar.RightPlanelBtnsCtrl.DataContext
             = DataContext.TitleBarRightPanelActionsVM
             = new VMActionItems(DataContext, actionItems);
            // By this point the new VMActionItems is both the right panel's data context and
            // DataContext.TitleBarRightPanelActionsVM, through the chained assignment.
            titlebar.ClearButonsFromRightPlanel();
        }

        /// <summary>
        /// 处理右侧更多的ActionFlyout事件
        /// </summary>
        internal override void InitVMActionFlyout()
        {
            base.InitVMActionFlyout();
            List<ActionItem> actionItems = GetAddressActionItems();
            // The list is passed by ref, so the call may change or replace it before it is wrapped
            // in the flyout view model.
            this.AddDefaultItemsForActionFlyout(ref actionItems);//添加默认项
            this.DataContext.ActionFlyoutVM = new VMActionItems(this.DataContext, actionItems);
        }

        /// <summary>
        /// 获取VAddress事件
        /// </summary>
        /// <returns></returns>
        public List<ActionItem> GetAddressActionItems()
        {
            var vmAddress = this.DataContext as VMAddress;
            // A new page config is built from the address's record type, state and country code.
            // If that config is null, the method returns null rather than an empty list.
            var descr = DescribePageBuilder.CreatePageConfig("address__v", vmAddress.RecordTypeId, vmAddress.VMState, vmAddress.CountryCode);
            //address__v,RecordTypeid,vaddress.veevastate
            if (descr == null)
            {
                return null;
            }

            // Edit and Add states get an empty list, so no address actions reach the flyout.
            if (vmAddress.VMState != eObjectState.View)
            {
                return new List<ActionItem>();
            }

            List<ActionItem> actionItems = new List<ActionItem>();

            // FirstOrDefault takes the first matching button. An action that is missing from the
            // layout, or one that DisplayButton rejects, adds nothing.
            var record_call = descr.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "record_call__v");
            if (record_call != null && DisplayButton(record_call.DescribeLayoutAction))
            {
                var actionItem = new ActionItem()
                {
                    Key = record_call.DescribeLayoutAction.Name,
                    DisplayName = record_call.DescribeLayoutAction.Label,
                    DSIconType = DSIconType.subject_line__v,
                    DSButtonStyle = DSButtonStyle.Flyout,
                    DSButtonType = DSButtonType.icon_text_left__v,
                    CommandPath = "Commandrecord_call__v"
                };
                actionItems.Add(actionItem);
            }
            var launch_media = descr.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "launch_media__v");
            if (launch_media != null && DisplayButton(launch_media.DescribeLayoutAction))
            {
                var actionItem = new ActionItem()
                {
                    Key = launch_media.DescribeLayoutAction.Name,
                    DisplayName = launch_media.DescribeLayoutAction.Label,
                    DSIconType = DSIconType.media_presentation_1__v,
                    DSButtonStyle = DSButtonStyle.Flyout,
                    DSButtonType = DSButtonType.icon_text_left__v,
                    CommandPath = "Commandlaunch_media__v"
                };
                actionItems.Add(actionItem);
            }


            return actionItems;
        }

        //需要判断当前地址的协作状态是什么，active__v/inactive__v
        internal override bool DisplayButton(DescribeLayoutAction detail)
        {
            var vmAddress = this.DataContext as VMAddress;
            // With no address view model or no model, no button is shown, even one the base would
            // allow.
            if (vmAddress == null || vmAddress.Model == null)
            {
                return false;
            }
            var model = vmAddress.Model as MAddress;
            // In view mode, a model that is not an MAddress skips these checks and defers to the
            // base.
            if (vmAddress.IsViewMode() && model != null)
            {
                if (detail.Name == "record_call__v" || detail.Name == "launch_media__v")
                {
                    if (model.inactive__v)
                    {
                        return false;
                    }

                    // The account check applies only when account__vr holds an MAccount. An empty
                    // result from GetAllowedCallObjectTypes hides both actions, so an active
                    // address whose account type allows no call types shows neither.
                    if (model.References["account__vr"] is MAccount account && _metadataProvider.GetAllowedCallObjectTypes(account.object_type__v).Any() == false)
                    {
                        return false;
                    }
                }
            }
            else if (!vmAddress.IsViewMode())
            {
                // Outside view mode the two actions are always hidden, whatever the base would
                // decide.
                if (detail.Name == "record_call__v" || detail.Name == "launch_media__v")
                {
                    return false;
                }
            }
            // Any other action, and a call or media action that passes the checks above, is
            // decided by the base.
            return base.DisplayButton(detail);
        }

    }

}
