/*
 * Builds the follow-up part of a call report page, showing one bordered row for each
 * `VMCallFollowup` in `CallData.CallFollowups` and an add button when the report is not in view
 * mode. `BuildSectionControls` creates the first set of rows through `BuildPage` and then
 * subscribes `CallFollowupsOnCollectionChanged`. From then on the rows follow the collection: the
 * add button and each row's delete button only change the collection, and the handler adds or
 * removes the matching rows. Each row is a `Grid` whose `Tag` holds its view model, and that link
 * is how rows are found again. `CleanUp` detaches the handler.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Specialized;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Logging;
using Tortenex.CrmDesktop.Common.Services;
using Tortenex.CrmDesktop.Views.Controls.DesignSystem;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.View.Utility;
using SeltaVo.Settings;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call.CallFollowup;
using CommonServiceLocator;
using Microsoft.UI.Xaml.Data;
using Expander = SeltaVo.View.Controls.Expander;

namespace SeltaVo.View.Call.CallFollowup
{
    public class CallFollowupControlSection : CallControlSection
    {
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        private readonly string _objectTypeName;

        public CallFollowupControlSection(TortenexPage parentPage, DescribeSectionConfig section) : base(parentPage, section)
        {
            var objectType = _metadataProvider.GetDefaultObjectType("call_followup_template__v", true);
            _objectTypeName = objectType?.ObjectName;
        }

        private ItemsControl _itemControl;

        protected override FrameworkElement GetTortenexControl()
        {
            // The section is shown only if the `call_followup_template__v` describe object exists
            // and the report allows follow-ups; in any other case it is collapsed and gives no
            // control.
            if (HasTortenexControl && CallData.CanDisplayCallFollowup)
            {
                return BuildSectionControls();
            }
            Visible = Visibility.Collapsed;
            return null;
        }

        protected override bool HasTortenexControl =>
            _metadataProvider.GetDescribeObjectResult("call_followup_template__v") != null;

        // Data Context
        private VMCallReport CallData => ParentPage.DataContext as VMCallReport;

        public override FrameworkElement BuildToggleSection(Thickness margin, VMBase dataContext = null,
            bool showBorders = true, TypographyThemeResourceKey headerTypographyKey = TypographyThemeResourceKey.Subtitle1)
        {
            section.Margin = margin;
            // Render width is the page width minus both horizontal margins, so a page of 800 with
            // margins of 16 on each side renders at 768; when nothing renders, no control is
            // returned.
            if (!RenderSection(ParentPage.PageWidth - (margin.Left + margin.Right), dataContext))
            {
                return null;
            }
            if (!DescribeSection.UseHeading)
            {
                return section;
            }
            // With a heading configured, the rendered section is wrapped in an `Expander`; without
            // one it is returned bare.
            return new Expander(DescribeSection.Title, section, DescribeSection.SectionHeaderButtonInfo, ParentPage.DataContext, showBorders, headerTypographyKey, true);
        }

        private FrameworkElement BuildSectionControls()
        {
            // Without call data or a default template object type name there is nothing to build.
            if (CallData == null || string.IsNullOrWhiteSpace(_objectTypeName))
            {
                return null;
            }
            var section = new StackPanel();
            _itemControl = new ItemsControl();
            // Rows for follow-ups that already exist are built once here; later changes reach the
            // list only through the collection-changed handler.
            foreach (var page in CallData.CallFollowups.Select(BuildPage))
            {
                _itemControl.Items.Add(page);
            }
            section.Children.Add(_itemControl);
            var canEdit = !CallData.IsViewMode();
            // The add button appears only in edit mode; clicking it adds a follow-up to the view
            // model, and the new row comes from the Add branch of the handler.
            if (canEdit)
            {
                var newSecBtnLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ADD_FOLLOWUP_LINE, MessageCatalogConstants.MSG_CAT_CALLREPORT, "Add Followup");
                var button = new DSButton()
                {
                    Text =  newSecBtnLabel,
                    Style = Application.Current.Resources["AddIconBeforeHyperlinkDSButtonStyle"] as Style,
                    Margin = new Thickness(0, 0, 0, 16),
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Left,
                };
                AutomationProperties.SetName(button, newSecBtnLabel);
                button.Click += newSecBtn_Click;
                section.Children.Add(button);
            }
            // Detaching before attaching leaves exactly one subscription if this method runs again
            // against the same collection, so rows are not added twice.
            CallData.CallFollowups.CollectionChanged -= CallFollowupsOnCollectionChanged;
            CallData.CallFollowups.CollectionChanged += CallFollowupsOnCollectionChanged;
            return section;
        }

        /// <summary>
        /// Keeps `_itemControl` in step with the collection. Remove drops the rows whose `Tag` is
        /// the removed view model, Add builds a row for each new item, and Reset clears all rows.
        /// Replace and Move are not handled.
        /// </summary>
        private void CallFollowupsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (var removedCallFollowup in e.OldItems?.OfType<VMCallFollowup>() ?? Array.Empty<VMCallFollowup>())
                {
                    // Rows are matched by reference against the `Tag` set in `BuildPage`; a view
                    // model with no row is skipped.
                    var removeItem = _itemControl.Items.OfType<Grid>().FirstOrDefault(x => x.Tag == removedCallFollowup);
                    if (removeItem != null)
                    {
                        _itemControl.Items.Remove(removeItem);
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Add)
            {
                FrameworkElement addedDetail = null;
                foreach (var vm in e.NewItems?.OfType<VMCallFollowup>() ?? Array.Empty<VMCallFollowup>())
                {
                    addedDetail = BuildPage(vm);
                    _itemControl.Items.Add(addedDetail);
                }
                // When several items arrive in one event, only the last added row is scrolled into
                // view.
                if (addedDetail != null)
                {
                    // `ContainerFromItem` may give no element, for example when no container has
                    // been generated yet, and then no scrolling happens.
                    if (_itemControl.ItemContainerGenerator.ContainerFromItem(addedDetail) is FrameworkElement frameworkElement)
                    {
                        frameworkElement.StartBringIntoView();
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                _itemControl.Items.Clear();
            }
        }

        private void newSecBtn_Click(object sender, RoutedEventArgs e)
        {
            if (CallData == null)
            {
                return;
            }
            CallData.AddNewCallFollowup();
        }

        /// <summary>
        /// Builds one row for a follow-up. A full page is created for the view model, but only its
        /// visible `details__c` sections that render are kept. Their fields are collected by
        /// definition name and handed to the view model through `SetVMFields`, so the view model
        /// can reach the fields shown in its row.
        /// </summary>
        private FrameworkElement BuildPage(VMCallFollowup vm)
        {
            var vmFields = new Dictionary<string, VMField>();

            var tortenexPage = TortenexPageBuilder.CreateTortenexPage(vm, null);
            tortenexPage.PageWidth = ViewUtils.GetVerticalPageWidth();

            var sectionControls = new ItemsControl { DataContext = vm };
            foreach (var detailSection in tortenexPage.VSections.Where(s=>s.DescribeSection.DescrSection.Name== "details__c"))
            {
                if (detailSection.ToRender() == Visibility.Collapsed)
                {
                    continue;
                }
                detailSection.DataContext = vm;
                var childControl = detailSection.BuildToggleSection(new Thickness(0), null, false);
                if (childControl == null)
                {
                    continue;
                }

                // The map is keyed by field definition name, so when two sections hold the same
                // name, the field from the later section replaces the earlier entry.
                foreach (var vmField in detailSection.VMFields.Concat(detailSection.AddedVMFields))
                {
                    vmFields[vmField.DescribeControl.DefnField.Name] = vmField;
                }

                sectionControls.Items.Add(childControl);
            }

            vm.SetVMFields(vmFields);

            var grid = new Grid()
            {
                Margin = new Thickness(0, 0, 0, 16),
                BorderThickness = new Thickness(0, 0, 0, 1),
                BorderBrush = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.Color_Border_LayoutBorders)
            };
            // Column 0 sizes to the delete-button panel. Column 1 is the only star column, so it
            // takes all remaining width whatever its weight.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0, GridUnitType.Auto) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90, GridUnitType.Star) });
            Grid.SetColumn(sectionControls, 1);
            grid.Children.Add(sectionControls);

            // If `CallData` is null the comparison with false fails, so no button panel is added,
            // just as in view mode.
            if (CallData?.IsViewMode() == false)
            {
                var leftPanel = CreateButtonPanel(grid, vm);
                Grid.SetColumn(leftPanel, 0);
                grid.Children.Add(leftPanel);
            }
            // This `Tag` is what the collection-changed handler and the delete button use to link
            // the row to its view model.
            grid.Tag = vm;
            return grid;
        }


        private StackPanel CreateButtonPanel(Grid grid, VMCallFollowup vm)  
        {
            var butPanel = new StackPanel
            {
                Orientation = Orientation.Vertical,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(0, 0, 16, 0)
            };
            // The button's `Tag` holds the row grid, so a click can go from the button to the grid
            // and then to the view model.
            var moveButton = new DSButton
            {
                Tag = grid,
                Visibility = GetRemoveButtonVisibility(vm),
                Style = Application.Current.Resources["DeleteIconOnlyDSButtonStyle"] as Style
            };
            moveButton.Click += RemoveButton_Click;
            butPanel.Children.Add(moveButton);
            return butPanel;
        }

        private Visibility GetRemoveButtonVisibility(VMCallFollowup vm)
        {
            // Deletion rights come from the `call_followup_task__v` describe object. The button is
            // hidden when that object is missing, not deletable, or the follow-up is read-only.
            var descrObj = _metadataProvider.GetDescribeObjectResult("call_followup_task__v");
            var isDeleteable = descrObj != null && descrObj.Deletable;
            return vm.IsReadOnly || !isDeleteable ? Visibility.Collapsed : Visibility.Visible;
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button button))
            {
                return;
            }
            // The handler is detached on the first click, so repeated clicks on the same button
            // cannot try to remove the follow-up again.
            button.Click -= RemoveButton_Click;
            if (!(((Button)sender)?.Tag is FrameworkElement gridSection))
            {
                return;
            }
            if (gridSection.Tag is VMCallFollowup vm)    
            {
                // Only the collection is changed here; the row leaves the list through the Remove
                // branch of `CallFollowupsOnCollectionChanged`.
                CallData?.CallFollowups.Remove(vm);
            }
        }

        public override void CleanUp()
        {
            base.CleanUp();
            if (CallData?.CallFollowups != null)
            {
                // Detaching stops the collection from calling back into this section once it is
                // cleaned up.
                CallData.CallFollowups.CollectionChanged -= CallFollowupsOnCollectionChanged;
            }
        }
    }
}
