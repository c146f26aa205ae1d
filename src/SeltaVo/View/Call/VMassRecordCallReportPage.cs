/*
 * Call report page for mass recording that builds only control sections and no field sections. The
 * titlebar shows Cancel and Done actions in edit mode or a back button otherwise, with the title
 * beside them. When related lists are requested, each control config in the page description that
 * yields a control section is created, initialised and added, and the attendee section gets a
 * sorting index of -1.
 */
using System.Collections.Generic;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Enums;

using MelneDor.Common;

using SeltaVo.Common;
using SeltaVo.Data;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.View.Controls;
using SeltaVo.View.Converter;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Call
{
    public class VMassRecordCallReportPage : VCallReportPage
    {
        public VMassRecordCallReportPage(DescribePageConfigBase descr) : base(descr)
        {
        }

        internal override void ConstructTitlebar(TortenexTitlebar titlebar)
        {
            titlebar.CleanTitlebar();
            // Auto sizes column 0 to its content, and the star column gives the title all the
            // remaining width.
            titlebar.LeftPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });   // "back button"/"edit buttons"
            titlebar.LeftPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });    // "title"

            if (IsEditMode)
            {
                List<ActionItem> actions = new List<ActionItem>();
                string doneString = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_DONE, MessageCatalogConstants.MSG_CAT_COMMON, "Done");
                actions.Add(buildTitleCancelItem());
                actions.Add(buildSaveActionItem(doneString));

                // Without a DataContext the action list is built but never shown, and the existing
                // right-panel buttons stay in place.
                if (DataContext != null)
                {
                    // The actions view model is stored on the context as
                    // TitleBarRightPanelActionsVM and also becomes the right panel's DataContext
                    // before the old buttons are removed.
                    titlebar.RightPlanelBtnsCtrl.DataContext = DataContext.TitleBarRightPanelActionsVM = new VMActionItems(DataContext, actions);
                    titlebar.ClearButonsFromRightPlanel();
                }
            }
            else
            {
                Button backButton = buildTitleBackButton();

                titlebar.LeftPanel.Children.Add(backButton);
                Grid.SetColumn(backButton, 0);
            }

            TextBlock title = buildTitleForTitleBar(titlebar);
            titlebar.LeftPanel.Children.Add(title);
            Grid.SetColumn(title, 1);
        }

        public override void InitControls(bool withoutRelatedLists)
        {
            // Field sections are cleared and never rebuilt here. With withoutRelatedLists true
            // nothing new is built, and VControls keeps whatever it held before.
            VSections.Clear();
            if (!withoutRelatedLists)
            {
                InitRelatedListsAndControls();
            }
        }

        protected override void InitRelatedListsAndControls()
        {
            VRelatedLists.Clear();

            VControls.Clear();

            foreach (var controlConfig in DescribePage.VControls)
            {
                // Null configs and configs that don't create a TortenexControlSection are skipped.
                if (controlConfig != null)
                {
                    TortenexControlSection aControlSection = controlConfig.CreateTortenexSection(this) as TortenexControlSection;

                    if (aControlSection != null)
                    {
                        // Each section initialises its controls before it is added to VControls.
                        aControlSection.InitControls();
                        
                        //set call attendee section to last in control section order
                        if (aControlSection is CallAttendeeControlSection)
                        {
                            // This writes to the section's DescribeSection config object, so
                            // anything else that reads that config sees the new index.
                            aControlSection.DescribeSection.DescrSection.SortingIndex = -1;
                        }

                        VControls.Add(aControlSection);
                    }
                }
            }
        }
    }
}
