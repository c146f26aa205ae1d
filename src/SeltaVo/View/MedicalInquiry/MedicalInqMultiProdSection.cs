/*
 * Shows a primary medical inquiry and its sibling inquiries as a list of blocks inside an
 * expander, one block per inquiry. Each block is a MedicalInqSection placed in a grid and wrapped
 * in a Border whose Tag holds the inquiry view model. The block's copy and remove buttons carry
 * that Border in their own Tag, so click handlers reach the view model through two Tag steps. The
 * primary inquiry is built first and supplies this section's VMFields, and siblings marked removed
 * are skipped. Adding, copying and removing change the shared _itemsControl directly, while
 * Refresh rebuilds it from the view model.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using System.Collections.Generic;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.Metadata;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Views.Controls.DesignSystem;
using SeltaVo.Settings;
using SeltaVo.Model;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Input;
using SeltaVo.ViewModel.Email;
using CommonServiceLocator;
using ICommand = System.Windows.Input.ICommand;

namespace SeltaVo.View.MedicalInquiry;

class MedicalInqMultiProdSection : TortenexControlSection
{
    public List<MedicalInqSection> MedicalInfoSections { get; } = [];
    /// <summary>
    /// This is true when the page shows a saved record or its history. It is fixed at construction
    /// and decides, for every block, between editing buttons and record-call/send-email buttons.
    /// </summary>
    private bool _viewMode;
    /// <summary>
    /// A single list holds one Border per inquiry block, in display order. The initial build, add,
    /// copy, remove and Refresh all change this same instance.
    /// </summary>
    private readonly ItemsControl _itemsControl = new();

    public MedicalInqMultiProdSection(TortenexPage parentPage, DescribeSectionConfig descr, VMMedicalInquiry vm)
        : base(parentPage, descr)
    {
        _viewMode = ParentPage.VMState == eObjectState.TortenexObjectView ||
            ParentPage.VMState == eObjectState.TortenexObjectViewHistory;
        MIData = vm;
    }

    public VMMedicalInquiry MIData { get; }

    /// <summary>
    /// The section only counts as having a control once a medical inquiry view model was supplied.
    /// </summary>
    protected override bool HasTortenexControl
    {
        get { return MIData != null; }
    }

    /// <summary>
    /// The blocks go into a collapsible Expander titled from the section description, with MIData
    /// passed to the Expander. The margin and dataContext arguments are not used here.
    /// </summary>
    public override FrameworkElement BuildToggleSection(Thickness margin,
        VMBase dataContext = null, bool showBorders = true,
        TypographyThemeResourceKey headerTypographyKey = TypographyThemeResourceKey.HeadlineLW400)
    {
        FrameworkElement controls = BuildSectionControls();
        return new SeltaVo.View.Controls.Expander(DescribeSection.Title, controls, DescribeSection.SectionHeaderButtonInfo,
            MIData,
            showBorders, headerTypographyKey, true);
    }

    private FrameworkElement BuildSectionControls()
    {
        var stack = new StackPanel();

        _itemsControl.Margin = new Thickness(16, 2, 16, 0);
        // The primary inquiry comes first and is built with itself set to true. That way it
        // supplies this section's VMFields and never gets a remove button.
        FrameworkElement section = BuildSection(MIData, true);
        _itemsControl.Items.Add(section);
        foreach (VMMedicalInquiry vmMI in MIData.SilbingMIs)
        {
            if (vmMI.IsRemoved)
                continue;
            FrameworkElement sectionControl = CreateNewSection(vmMI);
            _itemsControl.Items.Add(sectionControl);
        }

        stack.Children.Add(_itemsControl);


        // The add button appears only when editing an unsigned primary inquiry that shows the
        // group identifier and allows multiple products.
        if (!_viewMode && !MIData.HasSignatureDate && MIData.GroupIdentifierVisible && MIData.Multi_Products)
        {
            var addMIBtn = new DSButton
            {
                Style = Application.Current.Resources["AddIconBeforeHyperlinkDSButtonStyle"] as Style,
                Margin = new Thickness(16),
                Text = MIData.AddMIButtonLabel
            };
            addMIBtn.Click += ExecuteAddMICommand;
            stack.Children.Add(addMIBtn);
        }

        return stack;
    }


    /// <summary>
    /// Rebuilds every block; as in the first build, removed siblings are skipped here.
    /// </summary>
    public void Refresh()
    {
        // Clearing first makes the border check in BuildSection see zero items again, so the
        // primary block again gets no top divider.
        _itemsControl.Items.Clear();
        FrameworkElement section = BuildSection(MIData, true);
        _itemsControl.Items.Add(section);

        foreach (VMMedicalInquiry mi in MIData.SilbingMIs)
        {
            if (mi.IsRemoved)
                continue;
            FrameworkElement sectionControl = BuildSection(mi, false);
            _itemsControl.Items.Add(sectionControl);
        }
    }

    /// <summary>
    /// Builds one inquiry block: the inquiry's own section fields go in the grid's right column,
    /// with optional buttons on the left or in the top row, all wrapped in a Border. Every field
    /// created is registered on vmMI through AddVMFields. When itself is true, the same fields also
    /// replace this section's VMFields.
    /// </summary>
    private FrameworkElement BuildSection(VMMedicalInquiry vmMI, bool itself)
    {
        var section = new MedicalInqSection(ParentPage, this.DescribeSection, vmMI);
        section.InitControls();
        FrameworkElement control = section.BuildSection();
        vmMI.AddVMFields(section.VMFields);
        if (itself)
        {
            VMFields.Clear();
            VMFields.AddRange(section.VMFields);
        }

        // The divider is decided before the block is added. With an empty list (the first block)
        // the top thickness is 0; with one or more blocks already present it is 1. So dividers
        // appear only between blocks.
        var border = new Border
        {
            BorderBrush = Application.Current.Resources["DividerStrokeColorDefaultSolid"] as SolidColorBrush,
            BorderThickness = _itemsControl.Items.Count > 0 ? new Thickness(0, 1, 0, 0) : new Thickness(0, 0, 0, 0)
        };

        // Column 0 sizes to the action buttons and column 1 takes the remaining width. Row 0 holds
        // the view-mode buttons and row 1 the fields.
        var outer = new Grid();
        outer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0, GridUnitType.Auto) });
        outer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90, GridUnitType.Star) });

        outer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) });
        outer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

        outer.Margin = new Thickness(0, 5, 0, 0);

		Grid.SetRow(control, 1);
        Grid.SetColumn(control, 1);
        outer.Children.Add(control);

        // In the editing branch, an unsigned inquiry that allows multiple products gets a vertical
        // button stack to the left of its fields.
        if (!_viewMode && !vmMI.HasSignatureDate && vmMI.Multi_Products)
        {
            var stackPanel = new StackPanel { Margin = new Thickness(0, 0, 16, 0), 
                Orientation = Orientation.Vertical,
                HorizontalAlignment = HorizontalAlignment.Left /*[ADDMI]*/
            };
            if (vmMI.GroupIdentifierVisible)
            {
                // Copy and remove buttons keep the wrapping Border in Tag, and the click handlers
                // read the inquiry back from that Border's Tag.
                var copyButton = new DSButton()
                {
                    DSButtonStyle = DSButtonStyle.Borderless,
                    DSButtonType = DSButtonType.Regular,
                    DSIconType = DSIconType.DuplicateMedium,
                    Tag = border
                };
                copyButton.Click += copyButton_Click;
				copyButton.Margin = new Thickness(0, 0, 0, 10); /*[ADDMI]*/
                stackPanel.Children.Add(copyButton);
            }

            var removeButton = new DSButton()
            {
                DSButtonStyle = DSButtonStyle.Borderless,
                DSButtonType = DSButtonType.Regular,
                DSIconType = DSIconType.TrashMedium,
                Tag = border
            };
            removeButton.Click += removeButton_Click;
            // The remove button is shown only for sibling blocks. It also requires that delete is
            // permitted for medical_inquiry__v and that the inquiry reports itself deletable.
            if (ServiceLocator.Current.GetInstance<IMetadataProvider>().CanDelete("medical_inquiry__v")
                && vmMI.MedicalInquiry.IsDeleteable())
            {
                if (!itself)
                    stackPanel.Children.Add(removeButton);
            }

            Grid.SetRow(stackPanel, 1);
            Grid.SetColumn(stackPanel, 0);
            outer.Children.Add(stackPanel);
        }
        else if (MIData.GroupIdentifierVisible && _viewMode)
        {
            var copyborder = new Border
            {
                BorderThickness = new Thickness(0, 0, 0, 1),
                BorderBrush = Application.Current.Resources["LineGrey"] as SolidColorBrush
            };

            var ButtonsGrid = new Grid();
            copyborder.Child = ButtonsGrid;
            ButtonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            ButtonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            if (vmMI.ShowRecordCall == true)
            {
                // The label is taken from the page layout's record_call__v action. Without that
                // action it falls back to the message catalog entry, which defaults to "Record a
                // Call".
                string recordCallLabel = DescribeSection.ParentPage.DescribeLayoutActions
                    .Find(x => x.Name == "record_call__v")?.Label
                    ?? MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_RECORD_CALL,
                        MessageCatalogConstants.MSG_CAT_TABLET, "Record a Call");
                var recordButton = new DSButton
                {
                    DSButtonType = DSButtonType.Primary,
                    DSIconType = DSIconType.CallReport,
                    DSButtonStyle = DSButtonStyle.Borderless,
                    Text = recordCallLabel,
                    Margin = new Thickness(0, 16, 0, 16),
                    Command = vmMI.Commandrecord_call__v,
                    Tag = FlyoutPlacementMode.BottomEdgeAlignedLeft
                };
                // The command receives the button itself as its parameter, so the placement value
                // in its Tag travels with it.
                recordButton.CommandParameter = recordButton;
                AutomationProperties.SetName(recordButton, recordCallLabel);
                ButtonsGrid.Children.Add(recordButton);
            }

            if (vmMI.ShowSendEmail == true)
            {
                string sendEmailLabel = DescribeSection.ParentPage.DescribeLayoutActions
                    .Find(x => x.Name == "send_email__v")?.Label
                    ?? MessageManager.getMessageCatalogWithDefault("SEND_EMAIL_BUTTON",
                        MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Send Email");
                var sendEmailButton = new DSButton
                {
                    DSButtonType = DSButtonType.Primary,
                    DSIconType = DSIconType.EmailMedium,
                    DSButtonStyle = DSButtonStyle.Borderless,
                    Text = sendEmailLabel,
                    Margin = new Thickness(0, 16, 0, 16)
                };
                sendEmailButton.Click += sendEmailButton_Click;
                AutomationProperties.SetName(sendEmailButton, sendEmailLabel);
                sendEmailButton.Tag = vmMI;
                // Send Email moves to the second column when Record Call occupies the first;
                // otherwise it takes the first column.
                Grid.SetColumn(sendEmailButton, vmMI.ShowRecordCall == true ? 1 : 0);
                ButtonsGrid.Children.Add(sendEmailButton);
            }

            // The action row is added above the fields, in column 1, only when at least one button
            // was created.
            if (ButtonsGrid.Children.Count > 0)
            {
                Grid.SetRow(copyborder, 0);
                Grid.SetColumn(copyborder, 1);
                outer.Children.Add(copyborder);
            }
        }

        border.Child = outer;
        // The click handlers and RemoveMIData recover the inquiry from this Tag.
        border.Tag = vmMI; //[ADDMI]
        return border;
    }

    private void sendEmailButton_Click(object sender, RoutedEventArgs e)
    {
        // Only the account id is filled in on the MAccount. The approved email page receives that
        // single account together with the inquiry model.
        if (sender is Button btn && btn.Tag is VMMedicalInquiry data && data.MedicalInquiry != null)
        {
            var acc = new MAccount();
            acc.id = data.MedicalInquiry.account__v;

            new MedicalInquirySendEmail(new List<MAccount>() { acc }, data.MedicalInquiry).ToApprovedEmailPage();
        }
    }

    private void ExecuteAddMICommand(object sender, RoutedEventArgs e)
    {
        // MIData creates the new inquiry, and its block is appended at the end of the list as a
        // sibling.
        VMMedicalInquiry newVM = MIData.AddNewMedicalInquiry();
        FrameworkElement newSection = CreateNewSection(newVM);
        _itemsControl.Items.Add(newSection);
    }

    private FrameworkElement CreateNewSection(VMMedicalInquiry newVM)
    {
        return BuildSection(newVM, false);
    }


    private void removeButton_Click(object sender, RoutedEventArgs e)
    {
        if (sender is Button button)
        {
            // The Tag here is the block's Border. Deletion runs only after the user confirms in
            // the warning shown to the right of the button.
            if (button.Tag is FrameworkElement section)
            {
                // Warning message to confirm delete.
                var warning = new TortenexWarning(MessageManager.getMessageCatalogWithDefault("GENERIC_DELETE_TITLE",
                        MessageCatalogConstants.MSG_CAT_CALLREPORT, "Delete"),
                    MessageManager.getMessageCatalogWithDefault("GENERIC_DELETE_BODY",
                        MessageCatalogConstants.MSG_CAT_CALLREPORT, "Are you sure you want to delete?"),
                    MessageManager.getMessageCatalogWithDefault("DELETE",
                        MessageCatalogConstants.MSG_CAT_COMMON, "Delete"),
                    MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL,
                        MessageCatalogConstants.MSG_CAT_COMMON, "Cancel"),
                    (s, a) => { RemoveMIData(section); });
                warning.Show(sender, PlacementMode.Right);
            }
        }
    }

    /// <summary>
    /// The block always leaves the list. The sibling is removed from MIData by model id only while
    /// TotalMIs is above 1.
    /// </summary>
    private void RemoveMIData(FrameworkElement section)
    {
        _itemsControl.Items.Remove(section);
        if (section.Tag != null)
        {
            var vmMI = (VMMedicalInquiry)section.Tag;
            if (MIData.TotalMIs > 1)
                MIData.RemoveSibling(vmMI.Model.id);
        }
    }

    private void copyButton_Click(object sender, RoutedEventArgs e)
    {
        if (sender is Button button)
        {
            if (button.Tag is FrameworkElement section)
            {
                if (section.Tag is VMMedicalInquiry vmMI)
                {
                    // The clone comes from MIData.CloneMedicalInquiry and gets a new block, built
                    // as a sibling and appended at the end.
                    FrameworkElement newSection = BuildSection(MIData.CloneMedicalInquiry(vmMI), false);
                    _itemsControl.Items.Add(newSection);
                }
            }
        }
    }
}
