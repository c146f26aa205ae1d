/*
 * Customizes a TortenexPage for records whose data context is a VMAOC. It appends an
 * AOCItemsSection after the base sections and filters which layout buttons are shown. In view
 * mode, it puts a sign action ahead of the default items in both the action flyout and the
 * titlebar's right panel. Both menus check the sign button through DisplayButton, so its rules
 * govern the sign entry as well as the layout buttons.
 */
using Microsoft.UI.Xaml;
using Windows.UI.Popups;
using System.Collections.Generic;
using System.Linq;
using MetaView = SeltaVo.View.Metadata;
using SeltaVo.View.Metadata;
using SeltaVo.View.Controls;
using SeltaVo.ViewModel;
using SeltaVo.Service;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultLayout;
using SeltaVo.Model;
using System;
using SeltaVo.View.Converter;
using SeltaVo.Data;
using SeltaVo.ViewModel.Search;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.AOC
{
    class VAOCPage : TortenexPage
    {
        public VAOCPage(DescribePageConfigBase descr) : base(descr)
        {
        }
        /// <summary>
        /// The base setup runs first, so the items section is added after any sections the base has
        /// already placed in VSections.
        /// </summary>
        public override void InitControls(bool withoutRelatedLists)
        {
            base.InitControls(withoutRelatedLists);
            var section2 = new AOCItemsSection(this);
            VSections.Add(section2);
        }

        /// <summary>
        /// A false result here overrides the base rules; anything that passes these checks is
        /// decided by the base. Without a VMAOC context, or with no model loaded, no button is
        /// shown.
        /// </summary>
        internal override bool DisplayButton(DescribeLayoutAction detail)
        {
            VMAOC vmAoc = DataContext as VMAOC;
            if (vmAoc == null || vmAoc.Model == null) return false;
            if (ViewMode)
            {
                // A null status is treated as not completed, so the button is shown.
                if (string.Equals(vmAoc.AOC.content_acknowledgement_status__v, "completed__v") && detail.Name == "edit__v")
                    return false;
            }
            else
            {
                // Outside view mode the sign action is hidden regardless of status.
                if (detail.Name.Equals("sign__v"))
                    return false;
            }
            return base.DisplayButton(detail);
        }

        /// <summary>
        /// In view mode, the flyout model built by the base is replaced. If the page has a sign
        /// button that DisplayButton allows, the sign action is the first entry, and the default
        /// items follow it.
        /// </summary>
        internal override void InitVMActionFlyout()
        {
            base.InitVMActionFlyout();
            if (ViewMode)
            {
                List<ActionItem> actionVMList = new List<ActionItem>();
                TortenexButton b = DescribePage.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "sign__v");
                if (b != null && DisplayButton(b.DescribeLayoutAction))
                {
                    ActionItem item = buildTitleSign(b.DescribeLayoutAction.Label, true);
                    actionVMList.Add(item);
                }
                AddDefaultItemsForActionFlyout(ref actionVMList);
                DataContext.ActionFlyoutVM = new VMActionItems(DataContext, actionVMList);
            }
        }
        /// <summary>
        /// Mirrors InitVMActionFlyout for the titlebar's right panel, but passes false rather than
        /// true to buildTitleSign. The new VMActionItems is stored on the data context and bound to
        /// the panel, and then the panel's existing buttons are cleared.
        /// </summary>
        internal override void ConstructTitlebar(TortenexTitlebar titlebar)
        {
            base.ConstructTitlebar(titlebar);
            if (ViewMode)
            {
                List<ActionItem> actionVMList = new List<ActionItem>();
                TortenexButton b = DescribePage.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "sign__v");
                if (b != null && DisplayButton(b.DescribeLayoutAction))
                {
                    ActionItem item = buildTitleSign(b.DescribeLayoutAction.Label, false);
                    actionVMList.Add(item);
                }
                AddDefaultItemForTitlebarRightPanel(ref actionVMList);
                titlebar.RightPlanelBtnsCtrl.DataContext = DataContext.TitleBarRightPanelActionsVM = new VMActionItems(DataContext, actionVMList);
                titlebar.ClearButonsFromRightPlanel();
            }
        }
    }
}
