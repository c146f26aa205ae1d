/*
 * Builds the title bar for the commercial insight page. The left panel gets two columns: an
 * auto-width column for the back button and a star column for the title. In edit mode the right
 * panel holds Cancel and Save, and also Submit when the submit command is allowed and showing. In
 * view mode the left panel gets a back button and the right panel a More button when the action
 * flyout has items. The right-panel items are wrapped in a VMActionItems, stored on the view model
 * and used as the right panel control's DataContext.
 */
using Microsoft.UI.Xaml.Controls;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata.CommercialInsight;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using System.Collections.Generic;
using System.Linq;

namespace SeltaVo.View.CommercialInsights
{
    public class VCommercialInsightPage : TortenexPage2<DescribeCommercialInsightPage, VMCommercialInsight>
    {
        public VCommercialInsightPage(DescribePageConfigBase descr) : base(descr) { }
        internal override void ConstructTitlebar(TortenexTitlebar titlebar)
        {
            // Leaves the title bar untouched unless it has a VMTortenexTitlebar with a parent view
            // model.
            if (titlebar == null || titlebar.DataContext == null || (!(titlebar.DataContext is VMTortenexTitlebar)) ||
                (titlebar.DataContext as VMTortenexTitlebar).ParentVM == null)
            {
                return;
            }

            // The title bar is cleaned before columns and children are added, so building it again
            // does not duplicate them.
            titlebar.CleanTitlebar();
            titlebar.LeftPanel.ColumnDefinitions.Add(new ColumnDefinition() { Width = Microsoft.UI.Xaml.GridLength.Auto });
            titlebar.LeftPanel.ColumnDefinitions.Add(new ColumnDefinition() { Width = new Microsoft.UI.Xaml.GridLength(1, Microsoft.UI.Xaml.GridUnitType.Star) });

            List<ActionItem> itemsToRightPanel = new List<ActionItem>();
            
            if (IsEditMode)
            {
                itemsToRightPanel.Add(buildTitleCancelItem());

                var saveAction = DescribePage.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "save__v");
                
                // The Save label comes from the layout's save__v button and falls back to "Save"
                // when that button or its label is absent.
                ActionItem titleSaveItem = buildSaveActionItem(saveAction?.DescribeLayoutAction?.Label ?? "Save");

                itemsToRightPanel.Add(titleSaveItem);

                var sumbitCmd = ViewModel.SubmitCmdVM;
                if (sumbitCmd != null && sumbitCmd.IsAllowing && sumbitCmd.IsShowing)
                {
                    ActionItem submitItem = new ActionItem(null)
                    {
                        DisplayName = ViewModel.SubmitCmdVM.Label,
                        OverrideCommand = ViewModel.SubmitCmdVM.Command,
                        DSButtonType = Tortenex.CrmDesktop.Common.Features.DSButtonType.None,
                        DSButtonStyle = Tortenex.CrmDesktop.Common.Features.DSButtonStyle.Default
                    };

                    itemsToRightPanel.Add(submitItem);

                    // Save is given the accent style only when Submit is also shown. Otherwise it
                    // keeps the style buildSaveActionItem gave it.
                    titleSaveItem.DSButtonStyle = Tortenex.CrmDesktop.Common.Features.DSButtonStyle.Accent;
                }
            }
            else
            {
                Button backBtn = buildTitleBackButton();
                titlebar.LeftPanel.Children.Add(backBtn);

                Grid.SetColumn(backBtn, 0);

                // The More button is added only when the flyout has at least one action to show.
                if (DataContext != null && DataContext.ActionFlyoutVM != null && DataContext.ActionFlyoutVM.ActionItems.Count > 0)
                {
                    // add more actions to the right bar.
                    ActionItem editItem = buildTitleMoreButton();
                    itemsToRightPanel.Add(editItem);
                }
            }
  
            // add those stuff to the titlebar's right planel
            if (DataContext != null)
            {
                // Without a DataContext the collected items are discarded and the right panel is
                // left as it was.
                titlebar.RightPlanelBtnsCtrl.DataContext = DataContext.TitleBarRightPanelActionsVM = new VMActionItems(DataContext, itemsToRightPanel);
                titlebar.ClearButonsFromRightPlanel();
            }

            // The title goes into the star column, column 1, so it fills the width left after the
            // back button.
            var title = buildTitleForTitleBar(titlebar);
            titlebar.LeftPanel.Children.Add(title);
            Grid.SetColumn(title, 1);
        }
    }
}
