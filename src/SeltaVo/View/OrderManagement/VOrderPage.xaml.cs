/*
 * Drives one order page that has two shapes: a read-only view mode and an edit mode. DisplayButton
 * filters each layout action by order state, overlay state, lock state and a settings value.
 * InitVMActionFlyout, BuildViewModeTitle and ConstructTitlebar all call it to decide which
 * ActionItems go into the overflow flyout and the right-hand title bar panel. In edit mode,
 * BuildExtraElements adds a selector bar whose tabs switch ViewModel.RelatedObjToDisplay between
 * header, contract, order lines and report, feeding the contract and report views that
 * GetAdditionalViews creates. BuildAdditionalEditPopups binds two popups to view-model flags.
 * Cleanup undoes the message registration, popup contexts and selector handlers set up along the
 * way.
 */
using Metadata;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Metadata;
using SeltaVo.Settings;
using SeltaVo.ViewModel;
using CommonServiceLocator;
using SeltaVo.View.Converter;
using SeltaVo.Utils;
using SeltaVo.View.Controls;
using SeltaVo.Model.OrderManagement;
using SeltaVo.ViewModel.OrderManagement;
using SeltaVo.View.Metadata.OrderManagement;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel.OrderManagement.OrderLine;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using SeltaVo.View.Metadata;
using SeltaVo.View.Controls.Email;
using Windows.Foundation;
using SeltaVo.ViewModel.Email;
using Microsoft.UI.Xaml.Automation;
using Tortenex.CrmDesktop.Views.Features;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Data;


namespace SeltaVo.View.OrderManagement
{
    /// <summary>
    /// Page for a VMOrder view model, configured by DescribeOrderPageConfig. The inherited ViewMode
    /// and IsEditMode flags choose which branch each builder below takes.
    /// </summary>
    public class VOrderPage : TortenexPage2<DescribeOrderPageConfig, VMOrder>
    {
        private Button _cancelBtn;
        /// <summary>
        /// Set only when OrderReport_Click has initialised the XPage host with a selected report.
        /// Cleanup logs a report summary only when this is true.
        /// </summary>
        private bool _isReportOpened = false;
        /// <summary>
        /// Tab items are created in BuildExtraElements only when the matching layout action exists,
        /// so any of them may stay null. The selection handler compares against them by reference.
        /// </summary>
        private SelectorBarItem _orderHeader;
        private SelectorBarItem _contractBtn;
        private SelectorBarItem _orderLineBtn;
        private SelectorBarItem _orderReport;
        /// <summary>
        /// The edit-mode tab strip, kept so that Cleanup can detach the handlers attached to it.
        /// </summary>
        private SelectorBar _viewSelector;

        public VOrderPage(DescribePageConfigBase descr) : base(descr) { }

        /// <summary>
        /// Decides whether one layout action is visible. The checks run in order and the first one
        /// that returns wins. Example: split__v on an unlocked, editable, non-delivery order with
        /// an order date returns true without reaching the base rules. On a locked order, any
        /// action other than clone__v returns false.
        /// </summary>
        internal override bool DisplayButton(DescribeLayoutAction detail)
        {
            // With no order loaded nothing is shown. This also keeps every later ViewModel.Order
            // access from dereferencing null.
            if (ViewModel == null || ViewModel.Order == null)
                return false;

            // Copy is hidden while viewing an order that carries a return state.
            if (ViewModel.ReturnState != null && ViewModel.IsViewMode() && detail.Name == "clone__v")
                return false;

            // Submit, sign, cancel and save are suppressed while an overlay is active and can be
            // closed.
            if (detail.Name == "submit__v" || detail.Name == "sign__v" || detail.Name == "cancel__v" || detail.Name == "save__v")
            {
                OverlayController overlayController = ServiceLocator.Current.GetInstance<OverlayController>();
                if (overlayController.IsOverlayActive && overlayController.CanOverlayBeClosed)
                    return false;
            }

            if ((detail.Name == "submit__v"))
            {
                // For an order in NORMAL or NEW state, submit survives only when
                // order_submit_mode__v equals 1. A missing setting yields the default 0, which
                // hides it. Orders in other states skip this test and fall through to the
                // remaining checks.
                if (ViewModel.VMState == eObjectState.NORMAL || ViewModel.VMState == eObjectState.NEW)
                {
                    if (TortenexSettings.GetIntegerWithDefault("order_submit_mode__v", null, null, 0, "tortenex_settings__v") != 1)
                        return false;
                }
            }

            // On a locked order only clone__v passes this point, and clone still goes on to the
            // later checks.
            if (ViewModel.Order.IsOrderLocked() && detail.Name != "clone__v")
            {
                return false;
            }

            // split__v is decided entirely inside this block and never reaches the base
            // implementation.
            if (detail.Name == "split__v")
            {
                // Split is hidden when the old split mode is disabled, when the page is not
                // editable, for delivery orders, and for orders without an order date.
                if (MOrder.OldSplitModeDisabled())
                    return false;


                if (!ViewModel.IsEditable())
                    return false;


                if (ViewModel.Order.delivery_order__v || !ViewModel.Order.order_date__v.HasValue)
                    return false;

                return true;
            }
            // Sign and line deletion are offered only on non-delivery orders, and this result also
            // bypasses the base rules.
            if (detail.Name == "sign__v" || detail.Name == "deleteline__v")
            {
                return !ViewModel.Order.delivery_order__v;
            }

            // Every other action, including a submit that passed the settings test, falls back to
            // the base visibility rules.
            return base.DisplayButton(detail);
        }

        /// <summary>
        /// Only view mode gets the validation error bar. Edit mode returns null, and
        /// ConstructTitlebar adds error and warning buttons to the title bar instead.
        /// </summary>
        internal override ValidationErrorInfoBar BuildValidationErrorsInfoBar()
        {
            if (ViewMode)
                return base.BuildValidationErrorsInfoBar();
            else
                return null;
        }

        /// <summary>
        /// Fills DataContext.ActionFlyoutVM. BuildViewModeTitle and ConstructTitlebar add their
        /// More button only when this list has items, so the title bar matches the flyout only if
        /// this runs first.
        /// </summary>
        internal override void InitVMActionFlyout()
        {
            if (ViewMode)
            {
                // The base flyout is built first, and its ActionFlyoutVM is replaced at the end of
                // this branch.
                base.InitVMActionFlyout();
                List<ActionItem> items = new List<ActionItem>();

                // GetStandardItemFromButton builds an item only for sign__v, so this loop collects
                // at most the visible sign actions. Each kept button is built once in the filter
                // and again in the body.
                foreach (TortenexButton hl in Configuration.TortenexButtons.Where(x => DisplayButton(x.DescribeLayoutAction) && GetStandardItemFromButton(x, true) != null))
                {
                    ActionItem r = GetStandardItemFromButton(hl, true);
                    if (r != null)
                        items.Add(r);
                }

                // Marks the last standard item with IsSplitItem. When there are no standard items,
                // nothing is marked.
                ActionItem lastACI = items.LastOrDefault();
                if (lastACI != null)
                    lastACI.IsSplitItem = true;

                // Go Online is offered only when the record id is shorter than 20 characters and
                // the page was not opened with a ParentCallReport parameter. Example: an
                // 18-character id qualifies, but a 20-character id does not.
                if (DataContext?.Model?.id != null && DataContext.Model.id.Length < 20 && !DataContext.Parameters.ContainsKey("ParentCallReport"))
                {
                    // Object names for which Go Online is never added. The page's own SObjectName
                    // is checked against this list.
                    List<string> objectsThatDontSupportGoOnline = new List<string>(new string[] { "call2__v", "key_message__v" });
                    if (!objectsThatDontSupportGoOnline.Contains(DataContext.SObjectName))
                    {
                        // The literal string PlacementTargetButton is passed as the command
                        // parameter to GoOnlineCommand.
                        ActionItem goOnline = new ActionItem
                        {
                            Key = "GO_ONLINE",
                            DisplayName = MessageManager.getMessageCatalogWithDefault("GO_ONLINE", MessageCatalogConstants.MSG_CAT_TABLET, "Go Online"),
                            CommandPath = "GoOnlineCommand",
                            CommandParameter = "PlacementTargetButton",
                            DSButtonStyle = DSButtonStyle.Default,
                            DSButtonType = DSButtonType.Normal
                        };
                        items.Add(goOnline);
                    }
                }

                // Copy needs a bound command, because its CommandPath is read from the button's
                // binding path. An empty layout label falls back to the copy__v catalog message
                // with the default text Copy.
                TortenexButton cloneBtn = Configuration.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "clone__v");
                if (cloneBtn != null && cloneBtn.CommandBinding != null && DisplayButton(cloneBtn.DescribeLayoutAction))
                {
                    ActionItem copyButton = new ActionItem
                    {
                        Key = "Clone",
                        DisplayName = string.IsNullOrEmpty(cloneBtn.DescribeLayoutAction.Label) ? MessageManager.getMessageCatalogWithDefault("copy__v", MessageCatalogConstants.MSG_CAT_VAULTCRM_COMMON, "Copy") : cloneBtn.DescribeLayoutAction.Label,
                        CommandPath = cloneBtn.CommandBinding.Path?.Path,
                        DSButtonStyle = DSButtonStyle.Default,
                        DSButtonType = DSButtonType.Normal
                    };
                    items.Add(copyButton);
                }

                // Split uses the fixed CommandSplit path, and all split-specific rules were
                // already applied by DisplayButton.
                TortenexButton splitBtn = Configuration.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "split__v");
                if (splitBtn != null && DisplayButton(splitBtn.DescribeLayoutAction))
                {
                    ActionItem copyButton = new ActionItem
                    {
                        DisplayName = splitBtn.DescribeLayoutAction.Label,
                        CommandPath = "CommandSplit",
                        DSButtonStyle = DSButtonStyle.Default,
                        DSButtonType = DSButtonType.Normal
                    };
                    items.Add(copyButton);
                }

                // Like Copy, Edit takes its command path from the button's binding, but its label
                // always comes from the common message catalog.
                TortenexButton editButton = Configuration.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "edit__v");
                if (editButton != null && editButton.CommandBinding != null && DisplayButton(editButton.DescribeLayoutAction))
                {
                    ActionItem editActionItem = new ActionItem
                    {
                        Key = "Edit",
                        DisplayName = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_EDIT, MessageCatalogConstants.MSG_CAT_COMMON, "EDIT"),
                        CommandPath = editButton.CommandBinding.Path?.Path,
                        DSButtonStyle = DSButtonStyle.Default,
                        DSButtonType = DSButtonType.Normal
                    };
                    items.Add(editActionItem);
                }

                // Submit skips path lookup and uses the submit command view model's command
                // directly.
                TortenexButton submitBtn = Configuration.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "submit__v");
                if (submitBtn != null && DisplayButton(submitBtn.DescribeLayoutAction))
                {
                    ActionItem copyButton = new ActionItem
                    {
                        DisplayName = submitBtn.DescribeLayoutAction.Label,
                        OverrideCommand = DataContext.SubmitCmdVM.Command,
                        DSButtonStyle = DSButtonStyle.Default,
                        DSButtonType = DSButtonType.Normal
                    };
                    items.Add(copyButton);
                }

                // Void binds by the fixed Commandvoid__v path and shows the layout label.
                TortenexButton voidBtn = Configuration.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "void__v");
                if (voidBtn != null && DisplayButton(voidBtn.DescribeLayoutAction))
                {
                    ActionItem copyButton = new ActionItem
                    {
                        DisplayName = voidBtn.DescribeLayoutAction.Label,
                        CommandPath = "Commandvoid__v",
                        DSButtonStyle = DSButtonStyle.Default,
                        DSButtonType = DSButtonType.Normal
                    };
                    items.Add(copyButton);
                }

                // Delete runs no command directly. It opens the confirmation in DeleteBtn_Click
                // and is drawn in red.
                TortenexButton deleteBtn = Configuration.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "delete__v");
                if (deleteBtn != null && DisplayButton(deleteBtn.DescribeLayoutAction))
                {
                    ActionItem copyButton = new ActionItem
                    {
                        DisplayName = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_DELETE, MessageCatalogConstants.MSG_CAT_COMMON, "Delete"),
                        ActionItemClick = DeleteBtn_Click,
                        IsRedColor = true,
                        DSButtonStyle = DSButtonStyle.Default,
                        DSButtonType = DSButtonType.Normal
                    };
                    items.Add(copyButton);
                }

                // The finished list, in insertion order, becomes the flyout's new view model.
                DataContext.ActionFlyoutVM = new VMActionItems(DataContext, items);
            }
            else
            {
                // Edit-mode flyout: standard items first, then attachment, save and submit, each
                // added only when DisplayButton allows it.
                List<ActionItem> items = new();

                // Build action buttons for the title bar hamburger
                List<TortenexButton> actionButtons = Configuration.TortenexButtons.ToList();
                if (actionButtons.Count > 0)
                {
                    // ToList materialises the filtered set so that buttons can be removed from
                    // actionButtons during the loop. Removed buttons are then excluded from the
                    // searches below.
                    foreach (TortenexButton templateButton in actionButtons.Where(x => GetStandardItemFromButton(x, true) != null && DisplayButton(x.DescribeLayoutAction)).ToList())
                    {
                        items.Add(GetStandardItemFromButton(templateButton, true));
                        actionButtons.Remove(templateButton);
                    }
                    var lastACI = items.LastOrDefault();
                    if (lastACI != null)
                        lastACI.IsSplitItem = true;
                }

                // Add camera and attachment display
                TortenexButton plusBtn = actionButtons.FirstOrDefault(x => DisplayButton(x.DescribeLayoutAction) && x.DescribeLayoutAction.Name == "addattachment__v");
                // The attachment entry uses the layout label of the first visible addattachment__v
                // action.
                if (plusBtn != null)
                {
                    items.Add(buildTitleCameraAttachment(plusBtn.DescribeLayoutAction.Label));
                }

                // Save passes true as its command parameter to the save command view model's
                // command.
                TortenexButton saveBtn = actionButtons.FirstOrDefault(x => DisplayButton(x.DescribeLayoutAction) && x.DescribeLayoutAction.Name == "save__v");
                if (saveBtn != null)
                {
                    ActionItem copyButton = new ActionItem
                    {
                        DisplayName = saveBtn.DescribeLayoutAction.Label,
                        OverrideCommand = DataContext.SaveCmdVM.Command,
                        CommandParameter = true,
                        DSButtonStyle = DSButtonStyle.Default,
                        DSButtonType = DSButtonType.Normal
                    };
                    items.Add(copyButton);
                }

                // Submit appears here only if DisplayButton allowed it, which includes the
                // order_submit_mode__v test for NORMAL and NEW orders.
                TortenexButton submitBtn = actionButtons.FirstOrDefault(x => DisplayButton(x.DescribeLayoutAction) && x.DescribeLayoutAction.Name == "submit__v");
                if (submitBtn != null)
                {
                    ActionItem copyButton = new ActionItem
                    {
                        DisplayName = submitBtn.DescribeLayoutAction.Label,
                        OverrideCommand = DataContext.SubmitCmdVM.Command,
                        DSButtonStyle = DSButtonStyle.Default,
                        DSButtonType = DSButtonType.Normal
                    };
                    items.Add(copyButton);
                }

                DataContext.ActionFlyoutVM = new VMActionItems(DataContext, items);
            }
        }

        /// <summary>
        /// Returns a title item only for sign__v and null for every other action. Callers use that
        /// null as their filter. includeLabel is passed on to buildTitleSign.
        /// </summary>
        private ActionItem GetStandardItemFromButton(TortenexButton btn, bool includeLabel)
        {
            if (btn.DescribeLayoutAction.Name == "sign__v")
                return buildTitleSign(btn.DescribeLayoutAction.Label, includeLabel);

            return null;
        }

        /// <summary>
        /// The edit-mode cancel item goes through cancelBtn_Click, so unsaved changes prompt a
        /// confirmation before cancelling.
        /// </summary>
        protected override ActionItem buildTitleCancelItem()
        {
            return new ActionItem()
            {
                ActionItemClick = cancelBtn_Click,
                DSButtonType = DSButtonType.Normal,
                DisplayName = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel"),
                DSButtonStyle = DSButtonStyle.Tertiary
            };
        }

        /// <summary>
        /// View-mode right panel: up to three standard items, followed by a More button when the
        /// flyout has items. Example: with no visible sign action the list starts empty, so More is
        /// added alone and without the split flag.
        /// </summary>
        private void BuildViewModeTitle(TortenexTitlebar titlebar)
        {
            base.ConstructTitlebar(titlebar);

            // The loop stops as soon as three items have been added. The filter already drops null
            // items, so the inner null check only protects the count.
            int maxActionsCount = 3;
            int actionsCount = 0;
            List<ActionItem> items = new List<ActionItem>();
            IEnumerable<TortenexButton> availableActions = Configuration.TortenexButtons.Where(x => DisplayButton(x.DescribeLayoutAction) && GetStandardItemFromButton(x, false) != null);
            foreach (TortenexButton templateButton in availableActions)
            {
                ActionItem standardeButton = GetStandardItemFromButton(templateButton, false);
                if (standardeButton != null)
                {
                    items.Add(standardeButton);
                    actionsCount++;
                }
                if (actionsCount == maxActionsCount)
                {
                    break;
                }
            }

            // More depends on ActionFlyoutVM, which InitVMActionFlyout fills.
            if (DataContext.ActionFlyoutVM != null && DataContext.ActionFlyoutVM.ActionItems.Count > 0)
            {
                ActionItem hambergerItem = buildTitleMoreButton();
                if (items.Count > 0)
                {
                    // More is split from earlier items only when at least one standard item
                    // precedes it.
                    hambergerItem.IsSplitItem = true;
                }
                items.Add(hambergerItem);
            }

            // The new item list is stored on DataContext.TitleBarRightPanelActionsVM and also set
            // as the panel's data context.
            titlebar.RightPlanelBtnsCtrl.DataContext = DataContext.TitleBarRightPanelActionsVM = new VMActionItems(DataContext, items);
            titlebar.ClearButonsFromRightPlanel();
        }

        /// <summary>
        /// Registers ShowIMWarning on every call, and Cleanup unregisters that same handler. When
        /// not in edit mode, it builds the view-mode title and returns. Otherwise it builds the
        /// edit title with the order date and an action row.
        /// </summary>
        internal override void ConstructTitlebar(TortenexTitlebar titlebar)
        {
            AppMessage.ShowOrderImWarningMessage.Register(this, ShowIMWarning);

            if (!IsEditMode)
            {
                BuildViewModeTitle(titlebar);
                return;
            }

            // Edit mode needs a VMTortenexTitlebar data context with a parent view model. Without
            // one the title bar is left as it was.
            if (titlebar == null || titlebar.DataContext == null || !(titlebar.DataContext is VMTortenexTitlebar) || (titlebar.DataContext as VMTortenexTitlebar).ParentVM == null)
                return;

            titlebar.CleanTitlebar();

            // o is null when the parent is not a VMOrder, and the overlay check below allows for
            // that.
            VMOrder o = (titlebar.DataContext as VMTortenexTitlebar).ParentVM as VMOrder;
            TextBlock titleTextBlock = buildTitleForTitleBar(titlebar);

            StackPanel stackPanel = new StackPanel { Orientation = Orientation.Vertical };
            stackPanel.Children.Add(titleTextBlock);

            // Caption under the title, bound one-way to order_date__v on ViewModel.Order through
            // DateTimeToDateConverter.
            TextBlock orderDateTextBlock = new TextBlock
            {
                Style = Application.Current.Resources["SecondaryFillCaptionTextBlockStyle"] as Style,
                DataContext = ViewModel?.Order
            };

            Binding orderDateBinding = new Binding
            {
                Path = new PropertyPath("order_date__v"),
                Converter = new DateTimeToDateConverter(),
                Mode = BindingMode.OneWay
            };

            orderDateTextBlock.SetBinding(TextBlock.TextProperty, orderDateBinding);

            stackPanel.Children.Add(orderDateTextBlock);
            titlebar.LeftPanel.Children.Add(stackPanel);

            List<ActionItem> actionItems = new List<ActionItem>();
            // Error and warning buttons are always added first. As a result, actionItems is never
            // empty below, and every Count > 0 test in this method is true.
            actionItems.Add(buildTitleErrorButton());
            actionItems.Add(BuildTitleWarningButton());

            // Inside an overlay with a close button, Done replaces sign, cancel and More. Its
            // split divider's visibility follows WarningAndErrorCount through CountToVisibility.
            if (o != null && o.ShowOverlayCloseButton)
            {
                ActionItem overlayClose = buildTitleOverlayDoneButton();
                if (actionItems.Count > 0)
                {
                    overlayClose.IsSplitItem = true;
                    overlayClose.SplitVisibilityBinding = "WarningAndErrorCount";
                    overlayClose.SplitVisibilityConverter = new CountToVisibility();
                }

                actionItems.Add(overlayClose);
            }
            else
            {
                //Sign Button in Edit Mode
                bool isSplit = false;
                // Takes the first visible action that yields a standard item, which can only be a
                // sign__v action.
                TortenexButton signBtn = Configuration.TortenexButtons.Where(x => DisplayButton(x.DescribeLayoutAction) && GetStandardItemFromButton(x, false) != null).FirstOrDefault();
                if (signBtn != null)
                {
                    ActionItem signACI = GetStandardItemFromButton(signBtn, false);
                    if (signACI != null)
                    {
                        actionItems.Add(signACI);
                        if (actionItems.Count > 0)
                        {
                            signACI.IsSplitItem = true;
                            signACI.SplitVisibilityBinding = "WarningAndErrorCount";
                            signACI.SplitVisibilityConverter = new CountToVisibility();
                            isSplit = true;
                        }
                    }
                }

                //Cancel Button
                ActionItem cancelItem = buildTitleCancelItem();
                // Cancel always gets IsSplitItem, but it binds split visibility to
                // WarningAndErrorCount only when sign did not already do so. That way only one
                // divider follows the error count.
                if (actionItems.Count > 0)
                {
                    cancelItem.IsSplitItem = true;
                    if (!isSplit)
                    {
                        cancelItem.SplitVisibilityBinding = "WarningAndErrorCount";
                        cancelItem.SplitVisibilityConverter = new CountToVisibility();
                    }
                }
                actionItems.Add(cancelItem);

                // More is added only when InitVMActionFlyout produced flyout items.
                if (DataContext.ActionFlyoutVM != null && DataContext.ActionFlyoutVM.ActionItems.Count > 0)
                {
                    ActionItem menuACI = buildTitleMoreButton();
                    actionItems.Add(menuACI);
                }
            }

            titlebar.RightPlanelBtnsCtrl.DataContext = DataContext.TitleBarRightPanelActionsVM = new VMActionItems(DataContext, actionItems);
            titlebar.ClearButonsFromRightPlanel();
        }

        /// <summary>
        /// Edit mode only. Builds the tab strip, adding a tab only for each layout action present
        /// in the configuration. View mode returns null.
        /// </summary>
        public override UIElement BuildExtraElements()
        {
            if (ViewMode)
                return null;

            _viewSelector = new SelectorBar();
            _viewSelector.DataContext = ViewModel;
            _viewSelector.SelectionChanged += _viewSelector_SelectionChanged;
            _viewSelector.Loaded += _viewSelector_Loaded;
            _viewSelector.HorizontalAlignment = HorizontalAlignment.Left;
            _viewSelector.Margin = new Thickness(24, 0, 32, 0);

            // The header tab starts selected, and _viewSelector_Loaded may move the selection
            // afterwards.
            TortenexButton orderHeaderButton = Configuration.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "orderheader__v");
            if (orderHeaderButton != null)
            {
                _orderHeader = new SelectorBarItem();
                _orderHeader.IsSelected = true;
                _viewSelector.Items.Add(_orderHeader);
                _orderHeader.Text = orderHeaderButton.DescribeLayoutAction.Label;
                AutomationProperties.SetName(_orderHeader, orderHeaderButton.DescribeLayoutAction.Label);
            }

            TortenexButton contractButton = Configuration.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "contract__v");
            if (contractButton != null)
            {
                _contractBtn = new SelectorBarItem();
                _viewSelector.Items.Add(_contractBtn);
                // The selector's data context is the view model, so the contract tab is enabled
                // through StringToBoolean applied to OrderContract.id.
                _contractBtn.SetBinding(SelectorBarItem.IsEnabledProperty, new Binding { Path = new PropertyPath("OrderContract.id"), Converter = new StringToBoolean() });
                AutomationProperties.SetName(_contractBtn, contractButton.DescribeLayoutAction.Label);
                _contractBtn.Text = contractButton.DescribeLayoutAction.Label;
            }

            TortenexButton orderLinesButton = Configuration.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "orderlines__v");
            if (orderLinesButton != null)
            {
                _orderLineBtn = new SelectorBarItem();
                _viewSelector.Items.Add(_orderLineBtn);
                AutomationProperties.SetName(_orderLineBtn, orderLinesButton.DescribeLayoutAction.Label);
                // The order lines tab text comes from LinesLabel rather than the layout label. The
                // label is used only for the automation name.
                _orderLineBtn.SetBinding(SelectorBarItem.TextProperty, new Binding { Path = new PropertyPath("LinesLabel") });
            }

            TortenexButton orderReportButton = Configuration.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "orderreport__v");
            if (orderReportButton != null)
            {
                _orderReport = new SelectorBarItem();
                _viewSelector.Items.Add(_orderReport);
                AutomationProperties.SetName(_orderReport, orderReportButton.DescribeLayoutAction.Label);
                _orderReport.Text = orderReportButton.DescribeLayoutAction.Label;

                // If GetAdditionalViews already created the report view, it receives the current
                // view model here.
                if (_reportObjView != null)
                    _reportObjView.VMOrder = ViewModel;

            }

            return _viewSelector;
        }

        /// <summary>
        /// When the selector loads, restores the tab named by RelatedObjToDisplay, and an empty
        /// value selects the header. Any exception while selecting, such as from a tab that was
        /// never created, is discarded.
        /// </summary>
        private void _viewSelector_Loaded(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                try
                {
                    if (ViewModel.RelatedObjToDisplay == "contract__v")
                    {
                        _contractBtn.IsSelected = true;
                    }

                    if (ViewModel.RelatedObjToDisplay == "order_line__v")
                    {
                        _orderLineBtn.IsSelected = true;
                    }

                    if (ViewModel.RelatedObjToDisplay == "OrderReport")
                    {
                        _orderReport.IsSelected = true;
                    }

                    if (String.IsNullOrEmpty(ViewModel.RelatedObjToDisplay))
                    {
                        _orderHeader.IsSelected = true;
                    }
                }
                catch (Exception)
                {

                }
            }


        }

        /// <summary>
        /// Dispatches to a tab handler by comparing references with the tab fields. A selection
        /// matching none of them does nothing.
        /// </summary>
        private void _viewSelector_SelectionChanged(SelectorBar sender, SelectorBarSelectionChangedEventArgs args)
        {
            if (sender.SelectedItem == _orderHeader)
            {
                OrderHeader_Click();
            }
            else if (sender.SelectedItem == _contractBtn)
            {
                Contract_Click();
            }
            else if (sender.SelectedItem == _orderLineBtn)
            {
                OrderLine_Click();
            }
            else if (sender.SelectedItem == _orderReport)
            {
                OrderReport_Click();
            }
        }

        /// <summary>
        /// Header tab: clears RelatedObjToDisplay, both line selections and the product search
        /// selections. It then closes the order line list's product info popup if that control
        /// exists.
        /// </summary>
        private void OrderHeader_Click()
        {
            ViewModel.RelatedObjToDisplay = String.Empty;
            ViewModel.SelectedLine = null;
            ViewModel.RLSelectedLine = null;
            ViewModel.ProductSearch.ClearSelections();

            OrderLineRelatedList orderLineRL = VRelatedLists.FirstOrDefault(x => x.DescribeControl.ObjectName == "order_line__v") as OrderLineRelatedList;
            if (orderLineRL != null && orderLineRL.Control != null)
                ((ViewOrderLine)orderLineRL.Control).CloseProdInfoPopup();
        }

        private void Contract_Click()
        {
            ViewModel.RelatedObjToDisplay = "contract__v";
            ViewModel.SelectedLine = null;
            ViewModel.RLSelectedLine = null;
            ViewModel.ProductSearch.ClearSelections();

            // The contract view is reloaded only when the order's contract differs from the one it
            // already holds, so revisiting the tab keeps the existing view.
            if (_contractObjView != null && _contractObjView.Contract != ViewModel.OrderContract)
            {
                _contractObjView.Contract = ViewModel.OrderContract;
                _contractObjView.GetObjectView();
            }

            OrderLineRelatedList orderLineRL = VRelatedLists.FirstOrDefault(x => x.DescribeControl.ObjectName == "order_line__v") as OrderLineRelatedList;
            if (orderLineRL != null && orderLineRL.Control != null)
                ((ViewOrderLine)orderLineRL.Control).CloseProdInfoPopup();
        }

        private void OrderLine_Click()
        {
            if (ViewModel == null)
                return;

            // Selecting the lines tab while already on it does nothing. Unlike the other tabs,
            // this handler never clears SelectedLine or RLSelectedLine.
            if (ViewModel.RelatedObjToDisplay == "order_line__v")
                return;

            ViewModel.RelatedObjToDisplay = "order_line__v";

            OrderLineRelatedList orderLineRL = VRelatedLists.FirstOrDefault(x => x.DescribeControl.ObjectName == "order_line__v") as OrderLineRelatedList;
            // The order line control takes keyboard focus, closes any product info popup,
            // refreshes, and then opens its helicopter view.
            if (orderLineRL != null && orderLineRL.Control != null)
            {
                ((ViewOrderLine)orderLineRL.Control).Focus(FocusState.Keyboard);
                ((ViewOrderLine)orderLineRL.Control).CloseProdInfoPopup();
                ((ViewOrderLine)orderLineRL.Control).RefreshRLView();
                ((ViewOrderLine)orderLineRL.Control).OpenOrderLineHelicopterView();
            }


            // Product search hits are updated only when a product search object exists.
            if (ViewModel.ProductSearch != null)
                ViewModel.ProductSearch.UpdateHits();
        }

        private void OrderReport_Click()
        {
            ViewModel.RelatedObjToDisplay = "OrderReport";
            ViewModel.SelectedLine = null;
            ViewModel.RLSelectedLine = null;
            ViewModel.ProductSearch.ClearSelections();

            // CommandMemorySave runs with a null parameter before the report view is given the
            // view model and built.
            ViewModel.CommandMemorySave.Execute(null);

            if (_reportObjView != null)
            {
                _reportObjView.VMOrder = ViewModel;
                _reportObjView.GetObjectView();
            }

            // The XPage host is initialised only when a report is selected and the report view
            // exists. Only then is _isReportOpened set for Cleanup's summary logging.
            if (ViewModel.SelectedReport != null && _reportObjView != null)
            {
                _reportObjView.XPageHost.Init(ViewModel.VMOrderXPage);
                _isReportOpened = true;
            }

            OrderLineRelatedList orderLineRL = VRelatedLists.FirstOrDefault(x => x.DescribeControl.ObjectName == "order_line__v") as OrderLineRelatedList;
            if (orderLineRL != null && orderLineRL.Control != null)
                ((ViewOrderLine)orderLineRL.Control).CloseProdInfoPopup();
        }

        /// <summary>
        /// Warning button shown only while Warnings.Count is non-zero, with the count shown as a
        /// number. Clicking it builds a flyout listing the warnings.
        /// </summary>
        protected virtual ActionItem BuildTitleWarningButton()
        {
            return new ActionItem
            {
                DisplayName = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_WARNING, MessageCatalogConstants.MSG_CAT_COMMON, "Warning"),
                ActionItemClick = (s, e) =>
                {
                    // The repeater binds Warnings on the page's DataContext as it is at click
                    // time, 288 wide, with 16 between entries.
                    VMBase newDataContext = DataContext;

                    ItemsRepeater ir = new ItemsRepeater()
                    {
                        Layout = new StackLayout()
                        {
                            Orientation = Orientation.Vertical,
                            Spacing = 16
                        },
                        ItemTemplate = Application.Current.Resources["BodyTextBlockDataTemplate"] as DataTemplate,
                        Width = 288,
                        DataContext = newDataContext
                    };
                    ir.SetBinding(ItemsRepeater.ItemsSourceProperty, new Binding { Path = new PropertyPath("Warnings") });
                    // A flyout is attached only when the sender is a DSButton. Other senders get
                    // nothing.
                    if (s is Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton button)
                    { button.Flyout = new Flyout { AreOpenCloseAnimationsEnabled = false, Content = ir, ShouldConstrainToRootBounds = false, Placement = Microsoft.UI.Xaml.Controls.Primitives.FlyoutPlacementMode.BottomEdgeAlignedLeft }; }
                },
                VisibilityPath = "Warnings.Count",
                VisibilityConverter = new CountToVisibility(),
                ExtraNumberBindingPath = "Warnings.Count",
                DSButtonStyle = DSButtonStyle.Borderless,
                DSButtonType = DSButtonType.Icon,
                IsCautionColor = true,
                FontIconGlyph = FontIconGlyphLookup.LookupGlyph(FontIconType.AlertTriangle),
                ButtonPaddingOverride = new Thickness(8)
            };
        }

        /// <summary>
        /// Deletes RLSelectedLine and moves the selection to a nearby open line. Before deleting,
        /// it picks among lines whose section is open: the previous line if there is one, otherwise
        /// the next. Example: with open lines A, B, C, selecting B gives A and selecting A gives B.
        /// A selection not among the open lines has index -1, which picks A whenever the list has
        /// entries.
        /// </summary>
        internal void DeleteLine(object sender, RoutedEventArgs e)
        {
            OrderLineRelatedList orderLineRL = VRelatedLists.FirstOrDefault(x => x.DescribeControl.ObjectName == "order_line__v") as OrderLineRelatedList;

            if (ViewModel == null || orderLineRL == null)
                return;

            VMOrderLine nextIndex = null;
            var currentOrderLines = ViewModel.DisplayLines.Where(x => x is VMOrderLine && ((VMOrderLine)x).IsSectionOpen).Cast<VMOrderLine>().ToList();
            var currentSelectedOrderLine = ViewModel.RLSelectedLine;
            if (currentSelectedOrderLine != null)
            {
                var indexCurrentSelectedOrderLine = currentOrderLines.IndexOf(currentSelectedOrderLine);
                if (indexCurrentSelectedOrderLine > 0)
                {
                    nextIndex = currentOrderLines[indexCurrentSelectedOrderLine - 1];
                }
                else if (indexCurrentSelectedOrderLine < currentOrderLines.Count - 1)
                {
                    nextIndex = currentOrderLines[indexCurrentSelectedOrderLine + 1];
                }
            }
            // The delete command runs even when no line is selected, and its outcome is checked
            // afterwards.
            ViewModel.CommandDeleteLine.Execute(currentSelectedOrderLine);
            // The selection changes only if the line actually left OrderLines. The chosen
            // neighbour is used only if it is still in DisplayLines; otherwise the selection is
            // cleared.
            if (!ViewModel.OrderLines.Contains(currentSelectedOrderLine))
            {
                if (nextIndex != null)
                {
                    if (ViewModel.DisplayLines.Contains(nextIndex))
                    {
                        ViewModel.RLSelectedLine = nextIndex;
                    }
                    else
                    {
                        ViewModel.RLSelectedLine = null;
                    }
                }
                else
                {
                    ViewModel.RLSelectedLine = null;
                }
            }
        }

        /// <summary>
        /// Senders that are not Buttons are ignored. With unsaved changes, a yes/no warning
        /// anchored on the button runs Commandcancel__v from its callback. With no changes, the
        /// command runs at once.
        /// </summary>
        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn == null)
                return;

            if (ViewModel.HasChanges)
            {
                TortenexWarningYesNo dialog = new TortenexWarningYesNo(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OM_UNSAVED_ORDER_WARNING,
                                                                MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT, "You have an unsaved order open. Any changes will be lost. Are you sure you wish to continue?"),
                                                                (obj, arg) =>
                                                                {
                                                                    ViewModel.Commandcancel__v.Execute(null);
                                                                });
                dialog.Show(btn);
            }
            else
            {
                ViewModel.Commandcancel__v.Execute(null);
            }
        }

        /// <summary>
        /// The READ state gets no record errors button, and every other state gets one.
        /// </summary>
        internal override bool HasRecordErrorsButton()
        {
            if (VMState == eObjectState.READ)
                return false;
            return true;
        }

        /// <summary>
        /// Shows a Delete/Cancel confirmation anchored on the sender. Confirm_Delete_Click handles
        /// Delete, and null is passed for the cancel action.
        /// </summary>
        internal async override void DeleteBtn_Click(object sender, RoutedEventArgs e)
        {
            TortenexWarning deleteConfirmation = new TortenexWarning(
                MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_COMMON_CONFIRM_DELETE, MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT),
                MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_DELETE, MessageCatalogConstants.MSG_CAT_COMMON, "Delete"),
                MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel"),
                Confirm_Delete_Click, null);
            await deleteConfirmation.Show(sender);
        }

        /// <summary>
        /// Edit mode creates new contract and report views and returns them. The fields keep them
        /// for the tab handlers and Cleanup. View mode returns the base views and leaves both
        /// fields unchanged.
        /// </summary>
        internal override IList<IObjectView> GetAdditionalViews()
        {
            if (ViewMode)
                return base.GetAdditionalViews();

            List<IObjectView> viewList = new List<IObjectView>();

            if (Configuration.IsContractOnLayout)
            {
                _contractObjView = new ContractObjectView();
                viewList.Add(_contractObjView);
            }

            TortenexButton orderReportButton = Configuration.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "orderreport__v");
            if (orderReportButton != null)
            {
                _reportObjView = new ReportObjectView();
                viewList.Add(_reportObjView);
            }

            return viewList;
        }

        /// <summary>
        /// Created in GetAdditionalViews and null when the layout has no contract section or report
        /// action, so each use checks for null.
        /// </summary>
        ContractObjectView _contractObjView;
        ReportObjectView _reportObjView;

        /// <summary>
        /// Logs the report summary only if a report was opened through OrderReport_Click, and does
        /// so before base cleanup. It then unregisters the IM warning handler, cleans up the order
        /// line control, releases the popup contexts and detaches the selector handlers.
        /// </summary>
        public override void Cleanup()
        {
            if (ViewModel?.SelectedReport != null && _isReportOpened == true)
            {
                HTMLReportsUtils.LogMyInsightsReportSummary(ViewModel.SelectedReport.HTMLReport);
            }

            base.Cleanup();
            AppMessage.ShowOrderImWarningMessage.UnRegister(this, ShowIMWarning);

            OrderLineRelatedList orderLineRL = VRelatedLists.FirstOrDefault(x => x.DescribeControl.ObjectName == "order_line__v") as OrderLineRelatedList;
            if (orderLineRL != null && orderLineRL.Control != null)
                ((ViewOrderLine)orderLineRL.Control).CleanUp();

            // Clearing the data contexts detaches both smart edit elements from
            // ViewModel.VMSmartEditWarning.
            if (_smartEditControl != null)
            {
                _smartEditControl.DataContext = null;
            }

            if (_smartEditPopup != null)
            {
                _smartEditPopup.DataContext = null;
            }

            if (_reportObjView != null)
            {
                _reportObjView.Cleanup();
            }

            if (_viewSelector != null)
            {
                _viewSelector.SelectionChanged -= _viewSelector_SelectionChanged;
                _viewSelector.Loaded -= _viewSelector_Loaded;
            }

        }

        /// <summary>
        /// Handler for ShowOrderImWarningMessage. It shows the text in an OK dialog and discards
        /// any exception raised while showing it.
        /// </summary>
        private void ShowIMWarning(string message)
        {
            try
            {
                TortenexMessageOK tortenexWarning = new TortenexMessageOK(message);
                tortenexWarning.Show();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Adds a smart edit warning popup and a bundle pack warning popup. Each opens and closes
        /// through a two-way IsOpen binding to a flag on its own view model. Without a ViewModel,
        /// only the base popups are built.
        /// </summary>
        internal override void BuildAdditionalEditPopups()
        {
            base.BuildAdditionalEditPopups();

            if (ViewModel == null)
                return;

            _smartEditPopup = new Popup
            {
                XamlRoot = App.XamlRoot,
                IsLightDismissEnabled = false,
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalOffset = 0.0,
                HorizontalOffset = 0.0
            };

            ViewModel.VMSmartEditWarning.IsPopupAttached = true;
            _smartEditControl = new SmartEditWarningControl
            {
                DataContext = ViewModel.VMSmartEditWarning,
            };
            _smartEditPopup.Child = _smartEditControl;
            _smartEditPopup.DataContext = ViewModel.VMSmartEditWarning;
            Binding smartEditOpenBinding = new Binding
            {
                Mode = BindingMode.TwoWay,
                Path = new PropertyPath("ShowSmartEditPopup")
            };
            // The binding is two-way, so IsOpen changes made by the popup are written back to
            // ShowSmartEditPopup.
            _smartEditPopup.SetBinding(Popup.IsOpenProperty, smartEditOpenBinding);

            //Build Bundle Pack warning section
            _bundleWarningControl = new WarningPopup();

            _bundlePackWarningPopup = new Popup
            {
                XamlRoot = App.XamlRoot,
                IsLightDismissEnabled = false,
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalOffset = 0.0,
                HorizontalOffset = 0.0
            };
            // Both the control and its popup share ViewModel.VMWarningPopup, whose ShowWarning
            // flag drives IsOpen.
            _bundleWarningControl.DataContext = ViewModel.VMWarningPopup;
            _bundlePackWarningPopup.DataContext = ViewModel.VMWarningPopup;
            _bundlePackWarningPopup.Child = _bundleWarningControl;
            Binding bundlePackWarningOpenBinding = new Binding
            {
                Mode = BindingMode.TwoWay,
                Path = new PropertyPath("ShowWarning")
            };
            _bundlePackWarningPopup.SetBinding(Popup.IsOpenProperty, bundlePackWarningOpenBinding);

            // Set after the binding exists, so the popup opens at once when the order asks for
            // smart edit to be displayed.
            if (ViewModel.DisplaySmartEdit)
            {
                ViewModel.VMSmartEditWarning.ShowSmartEditPopup = true;
            }
        }
        /// <summary>
        /// Popups and controls built in BuildAdditionalEditPopups. Cleanup clears the data contexts
        /// of the smart edit pair.
        /// </summary>
        Popup _smartEditPopup;
        SmartEditWarningControl _smartEditControl;
        Popup _bundlePackWarningPopup;
        SeltaVo.View.Controls.Email.WarningPopup _bundleWarningControl;
    }
}
