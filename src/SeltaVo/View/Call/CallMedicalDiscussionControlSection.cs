/*
 * Builds the medical discussion section of a call report, grouped by the record types of
 * medical_discussion__v. Each record type gets a header, an ItemsControl stored in _itemsControl
 * under the record type id and, outside view mode, an Add button tagged with that id. buildPage
 * renders each discussion as a card grid whose Tag holds its view model, and the card's copy and
 * remove buttons are tagged with that grid. The click handlers therefore go from button to grid to
 * view model. Adding, copying and removing change both the call's MedicalDiscussions through
 * VMCallReport methods and the matching ItemsControl.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Controller;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;
using vim = SeltaVo.ViewModel.Call;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Views.Controls.DesignSystem;
using System;
using Microsoft.UI.Xaml;using Microsoft.UI.Xaml.Controls;using Microsoft.UI.Xaml.Media;using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Automation;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.View.Call
{

    public class CallMedicalDiscussionControlSection : CallControlSection
    {
        private VMCallReport CallData
        {
            get { return ParentPage?.DataContext as VMCallReport; }
        }

        /// <summary>
        /// Resolved once from the service locator when the section is constructed.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// Keyed by record type id. The add, copy and remove handlers index this dictionary
        /// directly, so an entry must exist for any record type whose buttons can be clicked.
        /// </summary>
        Dictionary<String, ItemsControl> _itemsControl = new();


        public CallMedicalDiscussionControlSection(TortenexPage parentPage, DescribeSectionConfig section)
            : base(parentPage, section)
        { }

        /// <summary>
        /// The section exists only when the metadata describes medical_discussion__v.
        /// </summary>
        protected override bool HasTortenexControl => _metadataProvider.GetDescribeObjectResult("medical_discussion__v") != null;

        protected override FrameworkElement GetTortenexControl()
        {
            // When the describe is missing, the section also collapses itself before returning no
            // control.
            if (_metadataProvider.GetDescribeObjectResult("medical_discussion__v") == null)
            {
                Visible = Visibility.Collapsed;
                return null;
            }

            return BuildSectionControls();
        }

        private FrameworkElement BuildSectionControls()
        {
            var sectionPanel = new StackPanel();

            var recordTypes = _metadataProvider.GetObjectTypes("medical_discussion__v").ToList();
            for (int i = 0; i < recordTypes.Count; i++)
            {
                // In view mode a record type with no discussions is skipped entirely, header
                // included. In edit mode every record type is listed, so a discussion can be added
                // even when none exist yet.
                var recType = recordTypes[i];
                //check if any record exists

                if (this.CallData.IsViewMode() && !this.CallData.MedicalDiscussions.Any(x => x.RecordTypeId == recType.Id))
                {
                    continue;
                }
                Debug.Assert(recType.Label != null);

                TextBlock recHeaderTb = new TextBlock()
                {
                    Text = recType.Label,
                    Style = ResourceLookup.GetTypographyStyle(TypographyThemeResourceKey.TypographyTVA2412MulishSemiBold14LHVar1117),
                    Margin = new Thickness(0, 0, 0, 16),
                };

                sectionPanel.Children.Add(recHeaderTb);

                Button newSecBtn = null;
                // New Button
                if (!this.CallData.IsViewMode())
                {
                    // Localized label, falling back to "Add Discussion" when the catalog has no
                    // entry.
                    string message = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ADD_MEDICAL_DISCUSSION, MessageCatalogConstants.MSG_CAT_CALLREPORT, "Add Discussion");
                    newSecBtn = new DSButton
                    {
                        Text = message,
                        Style = (Style)Application.Current.Resources["AddIconBeforeHyperlinkDSButtonStyle"],
                        VerticalAlignment = VerticalAlignment.Center,
                        HorizontalAlignment = HorizontalAlignment.Left,
                        Tag = recType.Id,
                        Margin = new Thickness(0, 0, 0, 16),
                    };

                    AutomationProperties.SetName(newSecBtn, message);
                    newSecBtn.Click += newSecBtn_Click;
                }
                // The list for a record type is created only once and is reused on later builds.
                if (!_itemsControl.ContainsKey(recType.Id))
                {
                    _itemsControl[recType.Id] = new ItemsControl();
                }
                ItemsControl ic = _itemsControl[recType.Id];
                if (this.CallData.MedicalDiscussions.Any(x => x.RecordTypeId == recType.Id))
                {
                    foreach (var md in this.CallData.MedicalDiscussions.Where(x => x.RecordTypeId == recType.Id))
                    {
                        FrameworkElement page = buildPage(md);
                        // Inserting at index 0 reverses the order, so discussions A, B, C in
                        // MedicalDiscussions appear as C, B, A.
                        ic.Items.Insert(0, page);
                    }
                }

                Border ecBrd = new Border()
                {
                    BorderBrush = Application.Current.Resources["ColumnHeaderAccent"] as SolidColorBrush,
                    BorderThickness = new Thickness(0),
                    Margin = new Thickness(0, 0, 0, 0)
                };
                ecBrd.Child = ic;

                sectionPanel.Children.Add(ecBrd);


                // The Add button comes after the list, so a new card appended by the click handler
                // appears directly above it.
                if (newSecBtn != null)
                    sectionPanel.Children.Add(newSecBtn);
            }


            return sectionPanel;
        }

        private void newSecBtn_Click(object sender, RoutedEventArgs e)
        {

            Button button = sender as Button;
            // The record type id set as Tag in BuildSectionControls; it selects both the new
            // discussion's type and its list.
            string recordTypeId = button.Tag as string;

            vim.VMMedicalDiscussion md = this.CallData.addNewMedicalDiscussion(recordTypeId);
            FrameworkElement page = buildPage(md);
            // The new card goes at the end of the list, unlike the initial build, which inserts at
            // the front.
            _itemsControl[recordTypeId].Items.Add(page);
            // The container may not have been generated yet; in that case the card is not scrolled
            // into view.
            FrameworkElement pageContainer = _itemsControl[recordTypeId].ItemContainerGenerator.ContainerFromItem(page) as FrameworkElement;

            if (pageContainer != null)
            {
                pageContainer.StartBringIntoView();
            }
        }

        private FrameworkElement buildPage(vim.VMMedicalDiscussion vmDiscussion)
        {
            // Maps field name to VMField for every rendered section. When a name repeats, the last
            // one wins, so AddedVMFields override VMFields of the same name.
            Dictionary<String, VMField> dict = new Dictionary<string, VMField>();
            // The full page is built only to obtain its sections. Each visible section is rendered
            // on its own into vSec instead of showing the page.
            TortenexPage page = TortenexPageBuilder.CreateTortenexPage(vmDiscussion, null);

            page.PageWidth = ViewUtils.GetVerticalPageWidth();

            ItemsControl vSec = new ItemsControl();
            vSec.DataContext = vmDiscussion;
            foreach (TortenexSection vsec in page.VSections)
            {
                // Only visible sections that produce a toggle section contribute fields to dict;
                // skipped sections register none.
                if (vsec.ToRender() == Visibility.Visible)
                {
                    vsec.DataContext = vmDiscussion;

                    UIElement disSec = vsec.BuildToggleSection(new Thickness(16, 0, 16, 0), null, false, TypographyThemeResourceKey.TypographyTVA2412MulishSemiBold14LHVar1117);

                    if (disSec == null)
                        continue;

                    foreach (VMField vmf in vsec.VMFields)
                    {
                        dict[vmf.DescribeControl.DefnField.Name] = vmf;
                    }

                    foreach (VMField vmf in vsec.AddedVMFields)
                    {
                        dict[vmf.DescribeControl.DefnField.Name] = vmf;
                    }

                    vSec.Items.Add(disSec);
                }
            }

            vmDiscussion.SetVMFields(dict, false);

            Grid pageGrid = new Grid()
            {
                Style = Application.Current.Resources["GridQuinaryCardSurfaceStyle"] as Style,
                Margin = new Thickness(0, 0, 0, 16),
            };
            // Column 0 sizes to the copy/delete button stack, and column 1 takes the remaining
            // width for the discussion fields.
            pageGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0, GridUnitType.Auto) });
            pageGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(90, GridUnitType.Star) });
            Grid.SetColumn(vSec, 1);
            pageGrid.Children.Add(vSec);

            if (!this.CallData.IsViewMode())
            {
                var stackLeft = new StackPanel()
                {
                    Orientation = Orientation.Vertical,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Top,
                    Margin = new Thickness(0, 8, 0, 0),
                };

                // Both buttons carry the card grid in Tag, and the grid's own Tag carries the view
                // model, so the handlers need nothing else.
                var copyBtn = new DSButton()
                {
                    DSButtonStyle = DSButtonStyle.TertiaryDestructive,
                    DSButtonType = DSButtonType.Icon,
                    DSIconType = DSIconType.Copy,
                    Tag = pageGrid,
                    Margin = new Thickness(0, 0, 0, 8),
                };

                copyBtn.Click += copyButton_Click;

                stackLeft.Children.Add(copyBtn);

                // The delete button is offered only when the object describe reports it as
                // deletable; copy is always offered in edit mode.
                if (_metadataProvider.GetDescribeObjectResult("medical_discussion__v")?.Deletable == true)
                {
                    var removeButton = new DSButton()
                    {
                        DSButtonStyle = DSButtonStyle.TertiaryDestructive,
                        DSButtonType = DSButtonType.Icon,
                        DSIconType = DSIconType.Delete,
                        Tag = pageGrid,
                        Margin = new Thickness(0, 0, 0, 8),
                    };

                    removeButton.Click += removeButton_Click;

                    stackLeft.Children.Add(removeButton);
                }

                Grid.SetColumn(stackLeft, 0);
                pageGrid.Children.Add(stackLeft);
            }

            // Links the card to its view model for the remove and copy handlers.
            pageGrid.Tag = vmDiscussion;
            return pageGrid;
        }

        private void removeButton_Click(object sender, RoutedEventArgs e)
        {
            Button buttonSender = sender as Button;
            FrameworkElement section = buttonSender.Tag as FrameworkElement;
            if (section != null)
            {
                string accountTacticId = null;
                MMedicalDiscussion discussion = null;

                if (section.Tag != null)
                {
                    discussion = (section.Tag as vim.VMMedicalDiscussion).Model as MMedicalDiscussion;
                    if (discussion != null)
                    {
                        accountTacticId = discussion.account_tactic__v;
                    }
                }

                // A confirmation is needed only when the discussion's account tactic is used by
                // call objectives and HasAccountTacticAlreadySelected returns false for it.
                // Otherwise the discussion is removed at once.
                if (!String.IsNullOrEmpty(accountTacticId) && HasCallObjectivesRelatedToAccountTactic(accountTacticId))
                {
                    //alert user for removing Call Objective
                    if (!this.CallData.HasAccountTacticAlreadySelected(accountTacticId))
                    {
                        String message = "Selected Call Objectives will be removed from this Call Report.  Would you like to continue?";
                        new TortenexWarningYesNo(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_ALERT_TO_REMOVE_CALLOBJECTIVE, MessageCatalogConstants.MSG_CAT_CALLREPORT, message), delegate (object obj, RoutedEventArgs arg)
                        { // Yes
                            RemoveMedicalDiscussion(discussion, section);
                        }, delegate (object obj, RoutedEventArgs arg)
                        { // No
                        }).Show(sender);
                        // Returning here leaves removal to the Yes callback; choosing No leaves
                        // the discussion and its card untouched.
                        return;
                    }
                }
                RemoveMedicalDiscussion(discussion, section);
            }
        }

        private void RemoveMedicalDiscussion(MMedicalDiscussion discussion, FrameworkElement section)
        {
            // The list is found by the model's object_type__v, which must match the record type id
            // used as the key when the card was added.
            _itemsControl[discussion.object_type__v].Items.Remove(section);
            if (section.Tag != null)
            {
                VMMedicalDiscussion vmDiscussion = section.Tag as VMMedicalDiscussion;
                MMedicalDiscussion discussionModel = vmDiscussion.Model as MMedicalDiscussion;
                string accountTacticId = discussionModel.account_tactic__v;

                // When the tactic is not selected elsewhere, its relation on call objectives is
                // removed along with the discussion. Otherwise only the discussion is removed.
                if (!this.CallData.HasAccountTacticAlreadySelected(accountTacticId))
                {
                    this.CallData.MedicalDiscussions.Remove(section.Tag as VMMedicalDiscussion);
                    this.CallData.RemoveAccountTacticRelationOnCallObjective(accountTacticId);
                }
                else
                {
                    this.CallData.MedicalDiscussions.Remove(section.Tag as VMMedicalDiscussion);
                }
            }
        }
        /// <summary>
        /// Scans the call objectives and returns true at the first one whose model has this account
        /// tactic.
        /// </summary>
        private bool HasCallObjectivesRelatedToAccountTactic(string accountTacticId)
        {
            foreach (VMCallObjectiveInCallReport obj in this.CallData.CallObjectives)
            {
                if ((obj.Model as MCallObjective).account_tactic__v == accountTacticId)
                {
                    return true;
                }
            }
            return false;
        }

        private void copyButton_Click(object sender, RoutedEventArgs e)
        {
            Button buttonSender = sender as Button;
            FrameworkElement section = buttonSender.Tag as FrameworkElement;

            if (section != null)
            {
                VMMedicalDiscussion vmDiscussion = section.Tag as VMMedicalDiscussion;

                if (vmDiscussion != null)
                {
                    // The copy is made through the call report and rendered as a new card.
                    FrameworkElement newPage = buildPage(this.CallData.CloneMedicalDiscussionSection(vmDiscussion));

                    if (_itemsControl[vmDiscussion.RecordTypeId].Items.Contains(section))
                    {
                        int index = _itemsControl[vmDiscussion.RecordTypeId].Items.IndexOf(section);

                        // The copy goes right after its source. A source at index 1 of 3 gets its
                        // copy at 2; a source at the end is followed by an Add. A source not in
                        // the list gets its copy appended.
                        if ((index + 1) < _itemsControl[vmDiscussion.RecordTypeId].Items.Count)
                        {
                            _itemsControl[vmDiscussion.RecordTypeId].Items.Insert(index + 1, newPage);
                        }
                        else
                        {
                            _itemsControl[vmDiscussion.RecordTypeId].Items.Add(newPage);
                        }
                    }
                    else
                    {
                        _itemsControl[vmDiscussion.RecordTypeId].Items.Add(newPage);
                    }
                }
            }

        }
    }

    
}
