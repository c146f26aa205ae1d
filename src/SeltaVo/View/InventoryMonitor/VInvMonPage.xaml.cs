/*
 * Drives the page for one inventory monitoring record on top of TortenexPage2. It decides which
 * layout actions appear, fills the view-model action flyout and the edit-mode titlebar, and in
 * edit or create mode builds a row of grouped radio buttons that switch the shown section by
 * writing a key into VMInvMon.RelatedObjToDisplay. The same keys (empty for the header,
 * "contract__v", "inventory_monitoring_line__v", "InvMonReport") are read back when the buttons
 * are built to choose the checked one, so they must stay in step. GetAdditionalViews creates the
 * contract and report object views that the click handlers later refresh. ConstructTitlebar
 * registers the warning message handler, and Cleanup unregisters it and unhooks the four section
 * click handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.VelreVo;
using SeltaVo.Metadata;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.View.Metadata.InventoryMonitor;
using SeltaVo.View.OrderManagement;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.InventoryMonitor;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using SeltaVo.View.Converter;
using Tortenex.CrmDesktop.Common.Features;
using System.Windows.Input;

namespace SeltaVo.View.InventoryMonitor
{
    internal class VInvMonPage : TortenexPage2<DescribeInvMonPage, VMInvMon>
    {
        internal Button BtnSelectAll;
        internal Button BtnAddSelected;
        internal Button BtnDeselect;
        internal ListView mainListView;
        /// <summary>
        /// Created by GetAdditionalViews only when the layout includes the contract; Contract_Click
        /// reloads it when the view model's contract differs from the one it holds.
        /// </summary>
        private ContractObjectView _contractObjView;
        /// <summary>
        /// Set once OrderReport_Click initialises the report host for a selected report; Cleanup
        /// logs the report summary only when this is true.
        /// </summary>
        private bool _isReportOpened = false;
        /// <summary>
        /// The four section radio buttons stay null until BuildExtraElements creates the ones whose
        /// layout action exists, so Cleanup checks each before unhooking it.
        /// </summary>
        private TopMenuRadioButton _InvMonHeader;
        private TopMenuRadioButton _contractBtn;
        private TopMenuRadioButton _InvMonLineBtn;
        private TopMenuRadioButton _InvMonReport;
        /// <summary>
        /// Created by GetAdditionalViews when the invmonreport__v action is on the layout;
        /// OrderReport_Click hands it the view model and rebuilds it.
        /// </summary>
        private ReportIMObjectView _reportObjView;
       
        

        // Constructor
        public VInvMonPage(DescribePageConfigBase descr) : base(descr) { }

        /// <summary>
        /// Hides every action when there is no VMInvMon or it has no InvMon record. For a locked
        /// record only clone__v goes on to the base check, and in all other cases the base class
        /// decides.
        /// </summary>
        internal override bool DisplayButton(global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutAction detail)
        {
            var vm = this.DataContext as VMInvMon;
            if (vm != null && vm.InvMon != null)
            {
                if (vm.IsLocked())
                {
                    //delete should not appear locked
                    if(detail.Name != "clone__v")
                    {
                        return false;
                    }
                }
            }
            else
            {
                return false;
            }
            return base.DisplayButton(detail);
        }

        /// <summary>
        /// Logs the report summary first, but only if a report was opened on this page. It then
        /// releases the message registration, the line list control and the report view, and
        /// finally detaches and unchecks the section buttons.
        /// </summary>
        public override void Cleanup()
        {
            var vm = this.DataContext as VMInvMon;
            if (vm != null && vm.SelectedReport != null && this._isReportOpened)
            {
                HTMLReportsUtils.LogMyInsightsReportSummary(vm.SelectedReport.HTMLReport);
            }
            base.Cleanup();
            // Pairs with the registration made in ConstructTitlebar.
            AppMessage.ShowOrderImWarningMessage.UnRegister(this, ShowIMWarning);
            //Clean up related list videos and such
            InvMonLineRelatedList voRL = VRelatedLists.FirstOrDefault(x => x.DescribeControl.ObjectName == "inventory_monitoring_line__v") as InvMonLineRelatedList;
            if (voRL != null && voRL.Control != null)
            {
                (voRL.Control as ViewInvMonLine).CleanUp();
            }

            // clean up the report object view
            if (this._reportObjView != null)
            {
                this._reportObjView.Cleanup();
            }

            if (this._InvMonHeader != null)
            {
                this._InvMonHeader.Click -= this.Header_Click;
                this._InvMonHeader.IsChecked = false;
            }
            if (this._contractBtn != null)
            {
                this._contractBtn.Click -= this.Contract_Click;
                this._contractBtn.IsChecked = false;
            }
            if (this._InvMonLineBtn != null)
            {
                this._InvMonLineBtn.Click -= this.OrderLine_Click;
                this._InvMonLineBtn.IsChecked = false;
            }
            if (this._InvMonReport != null)
            {
                this._InvMonReport.Click -= this.OrderReport_Click;
                this._InvMonReport.IsChecked = false;
            }
        }

        /// <summary>
        /// Shows the warning in an OK dialog; any exception from building or showing it is
        /// swallowed, so the message callback never throws.
        /// </summary>
        private void ShowIMWarning(string message)
        {
            try
            {
                TortenexMessageOK msg = new TortenexMessageOK(message);
                msg.Show();
            }
            catch
            {
                // ignore for now
            }
        }

        /// <summary>
        /// A record still in the Created state gets no record-errors button; every other state gets
        /// one.
        /// </summary>
        internal override bool HasRecordErrorsButton()
        {
            if (this.VMState == eObjectState.Created)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Replaces ActionFlyoutVM on each call, with one item set for view mode and another for
        /// edit or create mode.
        /// </summary>
        internal override void InitVMActionFlyout()
        {
            if (this.ViewMode)
            {
                List<ActionItem> listActionItem = new List<ActionItem>();

                // Go Online is offered only when the model id is shorter than 20 characters and
                // the object is not one of the two listed names. It bypasses DisplayButton, so it
                // also appears on a locked record, where DisplayButton leaves Clone as the only
                // other item that can appear.
                if (DataContext != null && DataContext.Model != null && DataContext.Model.id.Length < 20)
                {
                    List<string> NOT_ALLOWED = new List<string> { "call2__v", "key_message__v" };
                    //Go Online command
                    if (!NOT_ALLOWED.Contains(DataContext.SObjectName))
                    {
                        ActionItem goOnline = new ActionItem(null) { Key = "GO_ONLINE", DisplayName = MessageManager.getMessageCatalogWithDefault("GO_ONLINE", MessageCatalogConstants.MSG_CAT_TABLET, "Go Online"), CommandPath = "GoOnlineCommand", CommandParameter = "PlacementTargetButton", DSButtonStyle = DSButtonStyle.Flyout, DSButtonType = DSButtonType.MenuItem };
                        listActionItem.Add(goOnline);
                    }
                }

                //Clone command
                TortenexButton clone = this.DescribePage.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "clone__v");
                // Clone and Edit need a command binding because each item runs the command at that
                // binding's path. The Clone label falls back to the catalogued Copy text when the
                // layout label is empty.
                if (clone != null && clone.CommandBinding != null && DisplayButton(clone.DescribeLayoutAction))
                {
                    ActionItem gotoClone = new ActionItem(null) { Key = "Clone", DisplayName = string.IsNullOrEmpty(clone.DescribeLayoutAction.Label) ? MessageManager.getMessageCatalogWithDefault("copy__v", MessageCatalogConstants.MSG_CAT_VAULTCRM_COMMON, "Copy") : clone.DescribeLayoutAction.Label, CommandPath = clone.CommandBinding.Path?.Path, DSButtonStyle = DSButtonStyle.Flyout, DSButtonType = DSButtonType.MenuItem };
                    listActionItem.Add(gotoClone);
                }

                //Edit command
                TortenexButton edit = this.DescribePage.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "edit__v");
                if (edit != null && edit.CommandBinding != null && DisplayButton(edit.DescribeLayoutAction))
                {
                    ActionItem gotoEdit = new ActionItem(null) { Key = "Edit", DisplayName = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_EDIT, MessageCatalogConstants.MSG_CAT_COMMON, "EDIT"), CommandPath = edit.CommandBinding.Path?.Path, DSButtonStyle = DSButtonStyle.Flyout, DSButtonType = DSButtonType.MenuItem };
                    listActionItem.Add(gotoEdit);
                }

                //Submit command
                TortenexButton submit = this.DescribePage.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "submit__v");
                // Submit runs the view model's submit command directly, and Delete calls
                // DeleteBtn_Click and is drawn in red. The flyout keeps this order: Go Online,
                // Clone, Edit, Submit, Delete.
                if (submit != null && DisplayButton(submit.DescribeLayoutAction))
                {
                    ActionItem itmSubmit = new ActionItem(null) { DisplayName = submit.DescribeLayoutAction.Label, OverrideCommand = this.DataContext.SubmitCmdVM.Command, DSButtonStyle = DSButtonStyle.Flyout, DSButtonType = DSButtonType.MenuItem };
                    listActionItem.Add(itmSubmit);
                }

                //Delete command
                TortenexButton delete = this.DescribePage.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "delete__v");
                if (delete != null && DisplayButton(delete.DescribeLayoutAction))
                {
                    ActionItem gotoDelete = new ActionItem(null) { DisplayName = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_DELETE, MessageCatalogConstants.MSG_CAT_COMMON, "Delete"), ActionItemClick = this.DeleteBtn_Click, IsRedColor = true, DSButtonStyle = DSButtonStyle.Flyout, DSButtonType = DSButtonType.MenuItem };
                    listActionItem.Add(gotoDelete);

                }
                this.DataContext.ActionFlyoutVM = new VMActionItems(this.DataContext, listActionItem);
            }
            else //Edit/Create Mode
            {
                List<ActionItem> listActionItem = new List<ActionItem>();

                // Works on a copy of the layout buttons, so entries moved into the item list can
                // be removed without touching DescribePage.
                List<TortenexButton> buttons = this.DescribePage.TortenexButtons.ToList();

                if (buttons.Count > 0)
                {

                    // The filter is turned into a list before looping because the body removes
                    // from buttons, which would otherwise change the list being enumerated.
                    // Removed buttons are no longer found by the lookups below, and the last item
                    // taken here is marked as the split item.
                    foreach (TortenexButton btn in buttons.Where(x => getStandardItemFromButton(x) != null && DisplayButton(x.DescribeLayoutAction)).ToList())
                    {
                        listActionItem.Add(getStandardItemFromButton(btn));
                        buttons.Remove(btn);
                    }
                    ActionItem last = listActionItem.LastOrDefault();
                    if (last != null)
                    {
                        last.IsSplitItem = true;
                    }
                }

                // Show Take Photo action item
                TortenexButton cameraButton = buttons.FirstOrDefault(x => DisplayButton(x.DescribeLayoutAction) && x.DescribeLayoutAction.Name == "addattachment__v");
                if (cameraButton != null)
                {
                    listActionItem.Add(buildTitleCameraAttachment(cameraButton.DescribeLayoutAction.Label));
                }

                //Save command
                TortenexButton btnSave = buttons.FirstOrDefault(x => DisplayButton(x.DescribeLayoutAction) && x.DescribeLayoutAction.Name == "save__v");
                if (btnSave != null)
                {
                    ActionItem itmSave = new ActionItem(null) { DisplayName = btnSave.DescribeLayoutAction.Label, ActionItemClick = this.SaveBtnClick, DSButtonStyle = DSButtonStyle.Flyout, DSButtonType = DSButtonType.MenuItem };
                    listActionItem.Add(itmSave);
                }

                //Submit command
                TortenexButton btnSubmit = buttons.FirstOrDefault(x => DisplayButton(x.DescribeLayoutAction) && x.DescribeLayoutAction.Name == "submit__v");
                if (btnSubmit != null)
                {
                    var itmSaveSubmit = new ActionItem(null) { DisplayName = btnSubmit.DescribeLayoutAction.Label, OverrideCommand = this.DataContext.SubmitCmdVM.Command, DSButtonStyle = DSButtonStyle.Flyout, DSButtonType = DSButtonType.MenuItem };
                    listActionItem.Add(itmSaveSubmit);
                }

                this.DataContext.ActionFlyoutVM = new VMActionItems(this.DataContext, listActionItem);
            }
        }

        private ActionItem getStandardItemFromButton(TortenexButton btn)
        {
            return null;
        }

        /// <summary>
        /// Registers the warning message on every call in either mode. View mode uses the base
        /// titlebar, while edit mode rebuilds it with Cancel on the left and a right panel of
        /// action items.
        /// </summary>
        internal override void ConstructTitlebar(TortenexTitlebar titlebar)
        {
            AppMessage.ShowOrderImWarningMessage.Register(this, ShowIMWarning);
            if (!this.IsEditMode)
            {
                base.ConstructTitlebar(titlebar);
            }
            else
            {
                // Returns without changes unless the titlebar has a VMTortenexTitlebar data context
                // with a parent view model.
                if (titlebar == null || titlebar.DataContext == null || !(titlebar.DataContext is VMTortenexTitlebar) || (titlebar.DataContext as VMTortenexTitlebar).ParentVM == null)
                { return; }

                titlebar.CleanTitlebar();

                //Put the cancel button on the leftbar
                Button btnCancel = buildTitleCancelButton();
                titlebar.LeftPanel.Children.Add(btnCancel);

                //Add to the right panel the first 3 command buttons and more button

                List<ActionItem> titlebarActionItems = new List<ActionItem>();

                // At most three action items are collected. i counts only items actually added,
                // and the loop stops when it reaches 3, before the More item is appended as the
                // last entry.
                IEnumerable<TortenexButton> actionButtons = DescribePage.TortenexButtons.Where(x => DisplayButton(x.DescribeLayoutAction) && getStandardItemFromButton(x) != null);
                int i = 0;
                foreach (TortenexButton btn in actionButtons)
                {
                    var actionItem = getStandardItemFromButton(btn);
                    if (actionItem != null)
                    {
                        titlebarActionItems.Add(actionItem);
                        i++;
                    }

                    if (i == 3)
                    {
                        break;
                    }
                }

                ActionItem itmMore = buildTitleMoreButton();
                titlebarActionItems.Add(itmMore);

                // The same VMActionItems instance is stored on the view model and set as the right
                // panel's data context; the panel's existing buttons are cleared after that.
                titlebar.RightPlanelBtnsCtrl.DataContext = DataContext.TitleBarRightPanelActionsVM = new VMActionItems(this.DataContext, titlebarActionItems);
                titlebar.ClearButonsFromRightPlanel();
            }
        }

        /// <summary>
        /// Returns a left-aligned rounded grid with one radio button for each section action on the
        /// layout, in the order header__v, contract__v, lines__v, invmonreport__v. Returns null in
        /// view mode.
        /// </summary>
        public override UIElement BuildExtraElements()
        {
            //No element on page in View Mode
            if (this.ViewMode)
            {
                return null;
            }

            Brush borderBrush = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.Tortenex_Border2_Subdued_Color);

            Grid grid = new Grid() { DataContext = this.ViewModel, BorderThickness = new Thickness(1.0), BorderBrush = borderBrush, CornerRadius = new CornerRadius(5), HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(24, 0, 32, 0) };
            Style style = Application.Current.Resources["titleBarSelectorRadio"] as Style;
            // index is the next free column, and each present action adds a star-sized column so
            // the buttons share the width equally. For example, with only header__v and lines__v
            // on the layout, they take columns 0 and 1.
            var index = 0;
            Thickness thickness = new Thickness(10, 5, 10, 5);
            TortenexButton voHeaderButton = this.DescribePage.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "header__v");
            if (voHeaderButton != null)
            {
                ColumnDefinition def = new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) };
                grid.ColumnDefinitions.Add(def);
                // All four buttons share one group name, so checking one unchecks the others. The
                // header is checked when RelatedObjToDisplay is empty, and each other button when
                // it holds that button's key.
                _InvMonHeader = new TopMenuRadioButton() { IsChecked = true, GroupName = "inventory_monitoring__v" };
                _InvMonHeader.Style = style;
                _InvMonHeader.Padding = thickness;
                Grid.SetColumn(_InvMonHeader, index);
                ++index;
                grid.Children.Add(_InvMonHeader);
                _InvMonHeader.CornerRadius = new CornerRadius(5, 0, 0, 5);
                AutomationProperties.SetName(_InvMonHeader, voHeaderButton.DescribeLayoutAction.Label);
                _InvMonHeader.Content = voHeaderButton.DescribeLayoutAction.Label;
                _InvMonHeader.Click += new RoutedEventHandler(this.Header_Click);
                VMInvMon vm = this.DataContext as VMInvMon;
                if (vm != null)
                {
                    if (string.IsNullOrEmpty(vm.RelatedObjToDisplay))//Only header checked by default
                    {
                        _InvMonHeader.IsChecked = true;
                    }
                    else
                    {
                        _InvMonHeader.IsChecked = false;
                    }
                }
            }
            // last tracks the most recently added non-header button so its right corners can be
            // rounded after all buttons are built; the header rounds its own left corners.
            TopMenuRadioButton last = null;
            TortenexButton voContractButton = this.DescribePage.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "contract__v");
            if (voContractButton != null)
            {
                ColumnDefinition def = new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) };
                grid.ColumnDefinitions.Add(def);
                _contractBtn = new TopMenuRadioButton() { IsChecked = false, GroupName = "inventory_monitoring__v" };
                last = _contractBtn;
                _contractBtn.Style = style;
                _contractBtn.Padding = thickness;
                _contractBtn.BorderBrush = borderBrush;
                _contractBtn.BorderThickness = new Thickness(1.0, 0.0, 0.0, 0.0);
                // The contract button is enabled through a StringToBoolean conversion of the
                // record's contract__v field.
                _contractBtn.SetBinding(Control.IsEnabledProperty, new Binding { Path = new PropertyPath("InvMon.contract__v"), Converter = new StringToBoolean() });
                Grid.SetColumn(_contractBtn, index);
                ++index;
                grid.Children.Add(_contractBtn);
                AutomationProperties.SetName(_contractBtn, voContractButton.DescribeLayoutAction.Label);
                _contractBtn.Content = voContractButton.DescribeLayoutAction.Label;
                _contractBtn.Click += new RoutedEventHandler(this.Contract_Click);
                VMInvMon vm = this.DataContext as VMInvMon;
                if (vm != null)
                {
                    if (vm.RelatedObjToDisplay == "contract__v")
                    {
                        _contractBtn.IsChecked = true;
                    }
                    else
                    {
                        _contractBtn.IsChecked = false;
                    }
                }
            }

            TortenexButton voLinesButton = this.DescribePage.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "lines__v");
            if (voLinesButton != null)
            {
                ColumnDefinition def = new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) };
                grid.ColumnDefinitions.Add(def);
                _InvMonLineBtn = new TopMenuRadioButton() { IsChecked = false, GroupName = "inventory_monitoring__v" };
                last = _InvMonLineBtn;
                _InvMonLineBtn.Style = style;
                _InvMonLineBtn.Padding = thickness;
                Grid.SetColumn(_InvMonLineBtn, index);
                ++index;
                _InvMonLineBtn.BorderBrush = borderBrush;
                _InvMonLineBtn.BorderThickness = new Thickness(1.0, 0.0, 0.0, 0.0);
                grid.Children.Add(_InvMonLineBtn);
                // The lines label comes from LinesLabel on the grid's data context, both for
                // display and for the automation name, instead of from the layout label.
                _InvMonLineBtn.SetBinding(AutomationProperties.NameProperty, new Binding { Path = new PropertyPath("LinesLabel") });
                _InvMonLineBtn.SetBinding(ContentControl.ContentProperty, new Binding { Path = new PropertyPath("LinesLabel") });
                _InvMonLineBtn.Click += new RoutedEventHandler(this.OrderLine_Click);
                VMInvMon vm = this.DataContext as VMInvMon;
                if (vm != null)
                {
                    if (vm.RelatedObjToDisplay == "inventory_monitoring_line__v")
                    {
                        _InvMonLineBtn.IsChecked = true;
                    }
                    else
                    {
                        _InvMonLineBtn.IsChecked = false;
                    }
                }
            }

            TortenexButton voReportBtn = this.DescribePage.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "invmonreport__v");
            if (voReportBtn != null)
            {
                ColumnDefinition def = new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) };
                grid.ColumnDefinitions.Add(def);
                _InvMonReport = new TopMenuRadioButton() { IsChecked = false, GroupName = "inventory_monitoring__v" };
                last = _InvMonReport;
                _InvMonReport.Style = style;
                _InvMonReport.Padding = thickness;
                _InvMonReport.BorderBrush = borderBrush;
                _InvMonReport.BorderThickness = new Thickness(1.0, 0.0, 0.0, 0.0);
                Grid.SetColumn(_InvMonReport, index);
                ++index;
                grid.Children.Add(_InvMonReport);
                AutomationProperties.SetName(_InvMonReport, voReportBtn.DescribeLayoutAction.Label);
                _InvMonReport.Content = voReportBtn.DescribeLayoutAction.Label;
                VMInvMon vm = this.DataContext as VMInvMon;

                // The report view receives the view model here only if GetAdditionalViews has
                // already created it.
                if (this._reportObjView != null)
                {
                    this._reportObjView.VMInvMon = vm;
                }

                _InvMonReport.Click += new RoutedEventHandler(this.OrderReport_Click);
                if (vm != null)
                {
                    if (vm.RelatedObjToDisplay == "InvMonReport")
                    {
                        _InvMonReport.IsChecked = true;
                    }
                    else
                    {
                        _InvMonReport.IsChecked = false;
                    }
                }

            }
            // With header, contract, lines and report all present, the report button is last and
            // gets corners 0,5,5,0, while the header keeps 5,0,0,5.
            if (last != null)
            {
                last.CornerRadius = new CornerRadius(0, 5, 5, 0);
            }


            return grid;
        }

        /// <summary>
        /// Switches to the header by clearing RelatedObjToDisplay and drops both line selections
        /// and the product search selections. It then closes the line list's product info popup.
        /// </summary>
        private void Header_Click(object sender, RoutedEventArgs e)
        {
            VMInvMon vm = this.DataContext as VMInvMon;

            vm.RelatedObjToDisplay = string.Empty; // clear related list view
            vm.SelectedLine = null;
            vm.RLSelectedLine = null;
            vm.ProductSearch.ClearSelections();
            // Get rid of the related list info popup error
            InvMonLineRelatedList voRL = VRelatedLists.FirstOrDefault(x => x.DescribeControl.ObjectName == "inventory_monitoring_line__v") as InvMonLineRelatedList;
            if (voRL != null && voRL.Control != null)
            {
                (voRL.Control as ViewInvMonLine).CloseProdInfoPopup();
            }
        }

        /// <summary>
        /// Works like the header switch but with the contract key. The contract view is reloaded
        /// only when the view model's contract is a different object from the one it already shows.
        /// </summary>
        private void Contract_Click(object sender, RoutedEventArgs e)
        {
            VMInvMon vm = this.DataContext as VMInvMon;

            vm.RelatedObjToDisplay = "contract__v";
            vm.SelectedLine = null;
            vm.RLSelectedLine = null;
            vm.ProductSearch.ClearSelections();

            if (this._contractObjView != null && this._contractObjView.Contract != vm.Contract)
            {
                this._contractObjView.Contract = vm.Contract;
                this._contractObjView.GetObjectView();

            }
            // Get rid of the related list info popup error
            InvMonLineRelatedList voRL = VRelatedLists.FirstOrDefault(x => x.DescribeControl.ObjectName == "inventory_monitoring_line__v") as InvMonLineRelatedList;
            if (voRL != null && voRL.Control != null)
            {
                (voRL.Control as ViewInvMonLine).CloseProdInfoPopup();
            }
        }

        /// <summary>
        /// Unlike the other section switches, this keeps the current line selections; it closes the
        /// popup and refreshes the related list view.
        /// </summary>
        private void OrderLine_Click(object sender, RoutedEventArgs e)
        {
            VMInvMon vm = this.DataContext as VMInvMon;

            vm.RelatedObjToDisplay = "inventory_monitoring_line__v";

            // Get rid of the related list info popup error
            InvMonLineRelatedList voRL = VRelatedLists.FirstOrDefault(x => x.DescribeControl.ObjectName == "inventory_monitoring_line__v") as InvMonLineRelatedList;
            if (voRL != null && voRL.Control != null)
            {
                (voRL.Control as ViewInvMonLine).CloseProdInfoPopup();
                (voRL.Control as ViewInvMonLine).RefreshRLView();
            }
        }

        /// <summary>
        /// Saves the view model's in-memory state through CommandMemorySave before rebuilding the
        /// report view. It then initialises the report page host only when a report is selected,
        /// which marks the report as opened for the summary logged in Cleanup.
        /// </summary>
        private void OrderReport_Click(object sender, RoutedEventArgs e)
        {
            VMInvMon vm = this.DataContext as VMInvMon;

            vm.RelatedObjToDisplay = "InvMonReport";
            vm.SelectedLine = null;
            vm.RLSelectedLine = null;
            vm.ProductSearch.ClearSelections();

            vm.CommandMemorySave.Execute(null);
            if (this._reportObjView != null)
            {
                this._reportObjView.VMInvMon = vm;
                this._reportObjView.GetObjectView();
            }
            if (vm.SelectedReport != null && this._reportObjView != null)
            {
                this._reportObjView.XPageHost.Init(vm.VMInvMonXPage);
                this._isReportOpened = true;
            }

            // Get rid of the related list info popup error
            InvMonLineRelatedList voRL = VRelatedLists.FirstOrDefault(x => x.DescribeControl.ObjectName == "inventory_monitoring_line__v") as InvMonLineRelatedList;
            if (voRL != null && voRL.Control != null)
            {
                (voRL.Control as ViewInvMonLine).CloseProdInfoPopup();
            }
        }

        // Handle successful deletion of object
        internal void DeleteLine(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as VMInvMon;

            var vrl = VRelatedLists.FirstOrDefault(x => x.DescribeControl.ObjectName == "inventory_monitoring_line__v") as InvMonLineRelatedList;

            // Does nothing unless both the view model and the line related list exist.
            if (vm == null || vrl == null)
            {
                return;
            }

            // by asssortment ?
            if ((vm.SelectedAssortment == null) || (vm.SelectedAssortment == IMAssortment.AssortmentNone))
            {
                // Without an assortment, the list index is read before the selected line is
                // deleted, then adjusted: it moves back by one, moves back again if it equals the
                // last index of InvMonLines, and is clamped at -1. For example, index 0 becomes -1
                // and stays there; with no lines left, Count - 1 is -1, so index drops to -2 and
                // is clamped to -1.
                int index = -1;
                if (vrl.Control != null)
                {
                    index = (vrl.Control as ViewInvMonLine).GetSelectedIndex();
                }

                vm.SelectedLine.CommandDelete.Execute(null);

                if (vrl.Control != null)
                {
                    index--;

                    if (index == vm.InvMonLines.Count - 1)
                    {
                        index--;
                    }

                    if (index < -1)
                    {
                        index = -1;
                    }

                    (vrl.Control as ViewInvMonLine).SetSelectedIndex(index);

                    // MoveDown is called from the restored index; when it returns false, the
                    // selected line is cleared.
                    if ((vrl.Control as ViewInvMonLine).MoveDown() == false)
                    {
                        vm.SelectedLine = null;
                    }
                }
            }
            else
            { // when a sub-assortment group is selected, we need to select another product in the same group after delete is done
                // In an assortment, the neighbour is looked up before the delete runs, trying the
                // next line and then the previous one. RLSelectedLine is then set to that
                // neighbour, or to null when none was found or RLSelectedLine was already null.
                VMInvMonLine nextLine = null;
                if (vm.RLSelectedLine != null)
                {
                    nextLine = vm.VMAssortment.FindNextLine(vm.RLSelectedLine);
                    if (nextLine == null)
                    {
                        nextLine = vm.VMAssortment.FindPreviousLine(vm.RLSelectedLine);
                    }
                    vm.RLSelectedLine.CommandDelete.Execute(null);
                }
                else
                {
                    vm.SelectedLine.CommandDelete.Execute(null);
                }
                vm.RLSelectedLine = nextLine;
            }

        }/*DeleteLine*/

        /// <summary>
        /// View mode uses the base views. Otherwise it returns a new list holding the contract view
        /// when the layout includes the contract and the report view when invmonreport__v is
        /// present, replacing any instances the fields held before.
        /// </summary>
        internal override IList<IObjectView> GetAdditionalViews()
        {
            if (this.ViewMode)
            {
                return base.GetAdditionalViews();
            }

            List<IObjectView> listObjView = new List<IObjectView>();

            DescribeInvMonPage page = this.DescribePage as DescribeInvMonPage;
            if (page.IsContractOnLayout)
            {
                _contractObjView = new ContractObjectView();
                listObjView.Add(_contractObjView);
            }

            // is there an InvMonReport to display for this IM
            TortenexButton voReportBtn = this.DescribePage.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "invmonreport__v");
            if (voReportBtn != null)
            {
                this._reportObjView = new ReportIMObjectView();
                listObjView.Add(this._reportObjView);
            }

            return listObjView;
        }

    }
}
