/*
 * Adapts the generic section and page to documented-interest records. As each field is created,
 * the section decides whether to force it read-only from the parent view-model's view mode and
 * object state. In overlay mode the section uses a fixed tighter margin and a lighter expander
 * header. In view mode the page fills the action flyout with an optional go-online entry and an
 * edit entry. In overlay mode it replaces the standard titlebar with only the title.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Universal;
using SeltaVo.Settings;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Account;
using SeltaVo.ViewModel.DocumentedInterest;
using System.Linq;

namespace SeltaVo.View.DocumentedInterest;

//Section for DI
class DocumentedInterestSection : TortenexSection
{
    public DocumentedInterestSection(TortenexPage parent, DescribeSectionConfig section) : base(parent, section)
    {
    }

    protected override TortenexPageField CreateTortenexPageField(DescribeFieldConfig descrField)
    {
        TortenexPageField rc = base.CreateTortenexPageField(descrField);
        // The read-only rules apply only when the page's DataContext is a VMDocumentedInterest;
        // any other context keeps the base field as built.
        if (ParentPage.DataContext is VMDocumentedInterest parentVM)
        {
            // Checked in order, and ReadOnly is only ever set, never cleared. View mode locks
            // every field. A new record locks only expiration_date__v. A copy locks every field
            // except expiration_date__v unless AllowFullEdit returns true. Example: a copy with
            // AllowFullEdit false leaves the expiration date as the base made it and locks the
            // rest.
            if (parentVM.InViewMode)
            {
                rc.VMField.ReadOnly = true;
            }
            else if (ParentPage.DataContext.VMState == eObjectState.New && "expiration_date__v".Equals(descrField.DescribeField.DefnField.Name))
            {
                rc.VMField.ReadOnly = true;
            }
            else if (ParentPage.DataContext.VMState == eObjectState.Copy && !parentVM.AllowFullEdit() && !"expiration_date__v".Equals(descrField.DescribeField.DefnField.Name))
            {
                rc.VMField.ReadOnly = true;
            }
        }

        return rc;
    }

    public override FrameworkElement BuildToggleSection(Thickness margin, VMBase dataContext = null, bool showBorders = true, TypographyThemeResourceKey headerTypographyKey =  TypographyThemeResourceKey.Header1)
    {
        if (dataContext?.IsInOverlayMode == true)
        {
            margin = new Thickness(8, 16, 8, 0);
            section.Margin = margin;
            // The width passed is the page width minus the 16 of horizontal margin, e.g. 400
            // becomes 384; if RenderSection returns false, null is returned and nothing is shown
            // for this section.
            if (RenderSection(ParentPage.PageWidth - (margin.Left + margin.Right), dataContext))
            {
                if (DescribeSection.UseHeading)
                {
                    // The expander gets Header3 typography. Its button padding is set and its
                    // height and backgrounds are cleared, so the header takes its natural height
                    // and inherits the surrounding background.
                    Controls.Expander collapsibleSection = new Controls.Expander(DescribeSection.Title, section, DescribeSection.SectionHeaderButtonInfo, ParentPage.DataContext, false, TypographyThemeResourceKey.Header3, false);
                    collapsibleSection.ToggleButton.Padding = new Thickness(8, 0, 8, 0);     
                    collapsibleSection.ToggleButton.ClearValue(FrameworkElement.HeightProperty);
                    collapsibleSection.ExpanderPanel.ClearValue(Panel.BackgroundProperty);
                    collapsibleSection.HeaderGrid.ClearValue(Panel.BackgroundProperty);
                    return collapsibleSection;
                }
                return section;
            }
            return null;
        }
        // Outside overlay mode the caller's margin, borders and typography pass straight to the
        // base layout.
        return base.BuildToggleSection(margin, dataContext, showBorders, headerTypographyKey);
    }
}

//DI page
class VDocumentedInterestPage : TortenexPage
{
    public VDocumentedInterestPage(DescribePageConfigBase descr) : base(descr)
    {
    }

    internal override void InitVMActionFlyout()
    {
        var vm = DataContext as VMDocumentedInterest;
        // Non-documented-interest contexts leave the flyout untouched; outside view mode it is not
        // touched either.
        if (vm == null)
        {
            return;
        }
        if (ViewMode)
        {
            List<ActionItem> listMenuItems = new List<ActionItem>();
            // The go-online entry is offered only when the model id is shorter than 20 characters.
            if (DataContext != null && DataContext.Model != null && DataContext.Model.id.Length < 20)
            {
                var goOnlineCommand = new ActionItem(null) { Key = "GO_ONLINE", DisplayName = MessageManager.getMessageCatalogWithDefault("GO_ONLINE", MessageCatalogConstants.MSG_CAT_TABLET, "Go Online"), CommandPath = "GoOnlineCommand", CommandParameter = "PlacementTargetButton", DSButtonStyle = DSButtonStyle.Flyout, DSButtonType = DSButtonType.DSButtonForegroundPrimary };
                listMenuItems.Add(goOnlineCommand);
            }
            // The edit entry reuses the command path of the layout's edit__v button. It is added
            // only when that button has a binding, DisplayButton allows it and EditActionLabel
            // returns a non-empty label.
            var editCommand = DescribePage.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "edit__v");
            if (editCommand != null && editCommand.CommandBinding != null && DisplayButton(editCommand.DescribeLayoutAction))
            {
                string label = vm.EditActionLabel();
                if (!string.IsNullOrEmpty(label))
                {
                    ActionItem editItem = new ActionItem(null) { Key = "Edit", DisplayName = label, CommandPath = editCommand.CommandBinding.Path?.Path, DSButtonStyle = DSButtonStyle.Flyout, DSButtonType = DSButtonType.DSButtonForegroundPrimary };
                    listMenuItems.Add(editItem);
                }
            }

            // In view mode the flyout is always replaced, even when no entries qualified and the
            // list is empty.
            DataContext.ActionFlyoutVM = new VMActionItems(DataContext, listMenuItems);
        }
    }

    internal override void ConstructTitlebar(TortenexTitlebar titlebar)
    {
        // In overlay mode the titlebar is cleared and holds only the title with an 8-unit side
        // margin; the base construction is skipped.
        if ((DataContext as VMDocumentedInterest)?.IsInOverlayMode == true)
        {
            //When the DI below the drawer, use a different rendering of the titlebar for Tortenex Callout
            titlebar.CleanTitlebar();
            var title = buildTitleForTitleBar(titlebar);
            title.Margin = new Thickness(8, 0, 8, 0);
            titlebar.LeftPanel.Children.Add(title);
            return;
        }
        base.ConstructTitlebar(titlebar);
    }
}
