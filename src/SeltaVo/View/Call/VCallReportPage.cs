/*
 * Builds the call report page for a call2__v record: its title bar actions, the "more actions"
 * flyout of object-creation and command items, an optional switch between an agentic view and the
 * call report, and the popups and spinners that follow remote meeting work. ConstructTitlebar and
 * InitVMActionFlyout turn view model flags and layout configuration into ActionItem lists, which
 * they hand to the view model as VMActionItems models. InitControls subscribes to view model
 * property changes, and VmCallReport_PropertyChanged routes each named change to a handler that
 * shows or closes a popup or rebuilds the flyout. ProcessSchedulingButtons prepends remote meeting
 * entries to the current flyout model, guarded by a lock and a flag that InitVMActionFlyout
 * resets. Cleanup detaches the handlers the page attached and closes the popups it opened.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Windows.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Email;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.Call;
using SeltaVo.View.Controls.Email;
using SeltaVo.Utils;
using SeltaVo.View.EM.General;
using SeltaVo.View.Metadata;
using SeltaVo.View.Metadata.Call;
using SeltaVo.ViewModel.Call;
using Windows.Foundation;
using System.Linq.Expressions;
using SeltaVo.ViewModel.EM;
using Tortenex.CrmDesktop.Views.Controls.DesignSystem;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.ValroNor;
using Tortenex.CrmDesktop.Views;
using Tortenex.CrmDesktop.ViewModels.Features;
using CommonServiceLocator;

namespace SeltaVo.View.Call
{
    public class VCallReportPage : TortenexPage2<DescribeCallPageConfig, VMCallReport>
    {
        /// <summary>
        /// Cache behind CallChannelControlledFields. Null means it has not been built yet, and
        /// Cleanup sets it back to null so the next read loads it from metadata again.
        /// </summary>
        private List<global::Metadata.SeltaVo.Metadata.VaultObject.Field> _callChannelControlledFields;
        protected Button _saveBtn;
        /// <summary>
        /// Call channel picker for the title bar, kept so that Cleanup can detach its selection
        /// handler.
        /// </summary>
        private CallChannelActionItem _callChannelItem;
        private GenericPagePopup _spinnerScheduleMeeting;
        private GenericPagePopup _spinnerStartMeeting;
        /// <summary>
        /// Hold the most recent flyouts that menu_Tapped built for a medical insight or medical
        /// inquiry; each click replaces them.
        /// </summary>
        private TortenexFlyout _attendeesFlyout;
        private TortenexFlyout _recordTypeFlyout;
        private GenericPagePopup _spinnerPopup;
        /// <summary>
        /// Shared by the Engage and the Microsoft Teams meeting editors, so CloseAndNullEditPopup
        /// closes whichever editor was opened last.
        /// </summary>
        private GenericPagePopup _editRemoteMeetingPopup;
        /// <summary>
        /// Zero-size popup that stays open while the Teams share view model is set.
        /// </summary>
        private GenericPagePopup _shareRemoteMeetingFakePopup;
        /// <summary>
        /// Created and dropped only inside ToggleSchedulingSpinner, under _spinnerSchedulingLock.
        /// </summary>
        private GenericPagePopup _spinnerScheduling;
        /// <summary>
        /// Becomes true once ProcessSchedulingButtons has claimed the current flyout model. It is
        /// read and written only under _schedulingLock.
        /// </summary>
        private bool _hasSchedulingBeenChecked = false;
        /// <summary>
        /// The selector and its two radio buttons are kept so that Cleanup can remove their event
        /// handlers.
        /// </summary>
        private StackPanel _viewSelector;
        private RadioButton _agenticViewItem;
        private RadioButton _callReportItem;
        /// <summary>
        /// Warning popup for an account that failed validation. BuildAdditionalEditPopups creates
        /// it only for person accounts.
        /// </summary>
        private Popup _NotValidatedPopup;
        private WarningPopup _warnPopupCtl;

        /// <summary>
        /// Lists the call2__v fields whose ControllingField is call_channel__v, meaning picklists
        /// that depend on the chosen channel. The list is built from the metadata provider on first
        /// read and cached after that. A field with a null or empty ControllingField is skipped
        /// before the comparison, which is ordinal and case-sensitive.
        /// </summary>
        private List<global::Metadata.SeltaVo.Metadata.VaultObject.Field> CallChannelControlledFields
        {
            get
            {
                if (_callChannelControlledFields == null)
                {
                    _callChannelControlledFields = [];
                    var fields = _metadataProvider.GetObjectFields("call2__v");
                    foreach (global::Metadata.SeltaVo.Metadata.VaultObject.Field @field in fields)
                    {
                        if (!string.IsNullOrEmpty(@field.ControllingField) && @field.ControllingField.Equals("call_channel__v"))
                        {
                            _callChannelControlledFields.Add(@field);
                        }
                    }
                }
                return _callChannelControlledFields;
            }
        }

        /// <summary>
        /// Guards creating and hiding _spinnerScheduling.
        /// </summary>
        private readonly object _spinnerSchedulingLock = new();
        /// <summary>
        /// Guards the check-and-set of _hasSchedulingBeenChecked, so that two concurrent callers
        /// cannot both add meeting entries to one flyout model.
        /// </summary>
        private readonly object _schedulingLock = new();
        /// <summary>
        /// Resolved through the service locator when the page instance is constructed. Only
        /// CallChannelControlledFields reads it.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public VCallReportPage(DescribePageConfigBase descr) : base(descr) { }

        /// <summary>
        /// Rebuilds the right-panel action list from scratch on each call. The order is an optional
        /// jump-to item, then the call channel picker, then, in Edit or Create state, the sign,
        /// launch media, cancel and more items. The result replaces
        /// ViewModel.TitleBarRightPanelActionsVM and becomes the right panel's DataContext. Finally
        /// the agentic view selector is added on the left when the feature is on.
        /// </summary>
        internal override void ConstructTitlebar(TortenexTitlebar titlebar)
        {
            base.ConstructTitlebar(titlebar);
            List<ActionItem> actions = [];

            // The base version returns null, so only a subclass that overrides
            // buildJumpToActionButton adds this item.
            var jumpToDetailsAction = this.buildJumpToActionButton();
            if (jumpToDetailsAction != null)
            {
                actions.Add(jumpToDetailsAction);
            }

            // Both Edit and Create count here. View state gets none of the sign, media, cancel or
            // more items.
            var isCallReportEditOrObjectMode = ViewModel?.VMState == eObjectState.Edit || ViewModel?.VMState == eObjectState.Create;

            // The picker appears only when the required picker setting is on. When the channel
            // comes from a formula, it also appears only if the current value is one of the
            // standard options.
            if (ViewModel != null && CallChannelUtils.IsRequiredCallChannelPickerEnabled)
            {
                if (!CallChannelUtils.IsCallChannelFormulaEnabled || CallChannelUtils.IsStandardCallChannelOption(ViewModel.Call.call_channel__v))
                {
                    _callChannelItem = new CallChannelActionItem();
                    // Child calls never show the picker. shouldContinue starts false for them, so
                    // the item is built but is neither subscribed nor added.
                    bool shouldContinue = !ViewModel.IsChildCallMode;

                    // View state always makes the picker read-only. The branches below can set
                    // more flags.
                    if (ViewModel.VMState == eObjectState.View)
                    {
                        _callChannelItem.ReadOnly = true;
                    }
                    // A submitted call freezes the picker and closes its flyout. With no channel
                    // value stored there is nothing to display, so the picker is hidden.
                    if (shouldContinue && "submitted__v" == ViewModel.Call.call2_status__v)
                    {
                        _callChannelItem.ReadOnly = true;
                        _callChannelItem.IsFormulaNotSubmitted = false;
                        _callChannelItem.IsCallChannelCtrlFlyoutOpen = false;
                        if (string.IsNullOrEmpty(ViewModel.Call.call_channel__v))
                        {
                            shouldContinue = false;
                        }
                    }
                    else if (shouldContinue && "submitted__v" != ViewModel.Call.call2_status__v && CallChannelUtils.IsCallChannelFormulaEnabled && ViewModel.VMState != eObjectState.View)
                    {
                        _callChannelItem.ReadOnly = true;
                        _callChannelItem.IsFormulaNotSubmitted = true;
                    }
                    // Preselects the stored channel. For a submitted call whose value matches no
                    // option, the picker is hidden instead of being shown blank.
                    if (shouldContinue && !string.IsNullOrEmpty(ViewModel.Call.call_channel__v))
                    {
                        _callChannelItem.SelectedOption = _callChannelItem.GetOption(ViewModel.Call.call_channel__v);
                        if ("submitted__v" == ViewModel.Call.call2_status__v && _callChannelItem.SelectedOption == null)
                        {
                            shouldContinue = false;
                        }
                    }
                    // A read-only picker that cannot display the stored value is hidden. For
                    // example, in View state a channel value that GetOption does not find removes
                    // the picker.
                    if (shouldContinue && _callChannelItem.ReadOnly && _callChannelItem.GetOption(ViewModel.Call.call_channel__v) == null)
                    {
                        shouldContinue = false;
                    }
                    // Only a kept picker is wired to the selection handler and published as
                    // CallChannelVM, which CallChannelItem_CallChannelOptionSelected reads back.
                    if (shouldContinue)
                    {
                        _callChannelItem.CallChannelOptionSelected += CallChannelItem_CallChannelOptionSelected;
                        ViewModel.CallChannelVM = _callChannelItem;
                    }
                    if (shouldContinue)
                    {
                        actions.Add(_callChannelItem);
                    }
                }
            }

            if (isCallReportEditOrObjectMode)
            {
                // Title-bar variant of the sign item. Its "PlacementTargetButton" parameter and
                // Bottom placement differ from the flyout variant built in InitVMActionFlyout.
                if (ViewModel.SignCmdVM.IsAllowing && ViewModel.SignCmdVM.IsShowing)
                {
                    ActionItem signItem = this.BuildSignActionItem(ViewModel.SignCmdVM.Command, ViewModel.SignCmdVM.Label);
                    signItem.CommandParameter = "PlacementTargetButton";
                    signItem.FlyoutPlacementModeOverride = FlyoutPlacementMode.Bottom;
                    actions.Add(signItem);
                }

                if (ViewModel.LaunchMediaCmdVM.IsAllowing && ViewModel.LaunchMediaCmdVM.IsShowing)
                {
                    actions.Add(this.BuildLaunchMediaActionItem(ViewModel.LaunchMediaCmdVM.Command, ViewModel.LaunchMediaCmdVM.Label));
                }

                // Cancel is added in every Edit or Create state, with no permission check.
                var cancelActionItem = buildTitleCancelItem();
                actions.Add(cancelActionItem);

                // The more button is added only when ActionFlyoutVM exists and holds at least one
                // item at this moment.
                if (ViewModel?.ActionFlyoutVM != null && ViewModel.ActionFlyoutVM.ActionItems.Count > 0)
                {
                    var moreActionItem = buildTitleMoreButton();
                    actions.Add(moreActionItem);
                }
            }

            // The new VMActionItems is stored on the view model and also becomes the right panel's
            // DataContext, through a single assignment chain.
            titlebar.RightPlanelBtnsCtrl.DataContext = ViewModel.TitleBarRightPanelActionsVM = new VMActionItems(ViewModel, actions);

            titlebar.ClearButonsFromRightPlanel();

            // The view selector is added only when the agentic call feature is on.
            if (IsAgenticCallEnabled())
            {
                AddViewSelectorToTitlebar(titlebar);
            }
        }

        /// <summary>
        /// Inserts a separator and the view selector into the title bar's left grid. It needs at
        /// least two columns and otherwise returns without changing anything. Column 1 is made Auto
        /// and three columns are appended. With exactly two existing columns they become index 2
        /// for the separator, index 3 for the selector and index 4, a star column, which takes the
        /// remaining width.
        /// </summary>
        private void AddViewSelectorToTitlebar(TortenexTitlebar titlebar)
        {
            if (titlebar?.LeftPanel == null || titlebar.LeftPanel.ColumnDefinitions.Count < 2)
            {
                return;
            }

            titlebar.LeftPanel.ColumnDefinitions[1].Width = GridLength.Auto;

            titlebar.LeftPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            titlebar.LeftPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            titlebar.LeftPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var separator = new Border
            {
                Width = 1,
                Height = 20,
                VerticalAlignment = VerticalAlignment.Center,
                Background = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.Gray10),
                Margin = new Thickness(8, 0, 8, 0)
            };
            Grid.SetColumn(separator, 2);
            titlebar.LeftPanel.Children.Add(separator);

            var viewSelector = BuildViewSelector();
            Grid.SetColumn(viewSelector, 3);
            titlebar.LeftPanel.Children.Add(viewSelector);
        }

        /// <summary>
        /// Runs when the user picks a channel. The value is written to the call first, and then
        /// every field controlled by call_channel__v goes through ResetPicklistValues. Nothing
        /// changes when there is no CallChannelVM or no selected option.
        /// </summary>
        private void CallChannelItem_CallChannelOptionSelected(object sender, object e)
        {
            if (ViewModel?.CallChannelVM != null && ViewModel.CallChannelVM.SelectedOption != null)
            {
                ViewModel.Call.call_channel__v = ViewModel.CallChannelVM.SelectedOption.Value;
                foreach (var field in CallChannelControlledFields)
                {
                    ViewModel.ResetPicklistValues(field, true);
                }
            }
        }

        /// <summary>
        /// Hook for subclasses. Returning null leaves the jump-to item out of the title bar.
        /// </summary>
        protected virtual ActionItem buildJumpToActionButton()
        {
            return null;
        }

        /// <summary>
        /// Uses the layout's cancel__v action when one is configured, so the label and the
        /// automation name both come from its DescribeLayoutAction, and a click runs
        /// cancelBtn_Click. When FirstOrDefault finds no such action, the base button is used.
        /// </summary>
        protected override Button buildTitleCancelButton()
        {
            var cancelConfig = Configuration.TortenexButtons.FirstOrDefault((x) => x.DescribeLayoutAction.Name == "cancel__v");
            if (cancelConfig != null)
            {
                var cancelButton = new Button()
                {
                    Content = cancelConfig.DescribeLayoutAction.Label,
                    Style = Application.Current.Resources["SunriseButtonBaseStyle"] as Style,
                };
                AutomationProperties.SetName(cancelButton, cancelConfig.DescribeLayoutAction.Label);
                cancelButton.Click += cancelBtn_Click;
                return cancelButton;
            }
            return base.buildTitleCancelButton();
        }

        /// <summary>
        /// Rebuilds the more-actions flyout. Object-creation entries are collected only for an
        /// unsubmitted call. The generic commands (camera attachment, save, submit, delete) are
        /// appended for any call whose command is both allowed and shown. The list then replaces
        /// ActionFlyoutVM, and ProcessSchedulingButtons prepends meeting entries to it.
        /// </summary>
        internal override void InitVMActionFlyout()
        {
            List<ActionItem> items = [];
            if (ViewModel?.Call != null && !ViewModel.Call.IsSubmitted())
            {
                // The base flyout setup runs only for unsubmitted calls, and before this method
                // collects its own items.
                base.InitVMActionFlyout();

                if (ViewModel.LaunchMediaCmdVM.IsAllowing && ViewModel.LaunchMediaCmdVM.IsShowing)
                {
                    items.Add(this.BuildLaunchMediaMoreActionItem(ViewModel.LaunchMediaCmdVM.Command, ViewModel.LaunchMediaCmdVM.Label));
                }

                if (ViewModel.SignCmdVM.IsAllowing && ViewModel.SignCmdVM.IsShowing)
                {
                    ActionItem signItem = this.BuildSignMoreActionItem(ViewModel.SignCmdVM.Command, ViewModel.SignCmdVM.Label);
                    // Flyout variant of the sign item, with a different command parameter and a
                    // right-edge placement.
                    signItem.CommandParameter = "ActionItemParentButton";
                    signItem.FlyoutPlacementModeOverride = FlyoutPlacementMode.RightEdgeAlignedTop;
                    items.Add(signItem);
                }

                // The email entry needs only its layout entry; unlike the entries below, it is not
                // checked by canLaunchObject.
                var sendEmailAction = Configuration.MoreActions.FirstOrDefault(x => x.ObjectName == "sent_email__v");
                if (sendEmailAction != null)
                {
                    ActionItem actionItem = this.BuildSendEmailMoreActionItem(sendEmailAction.Label);
                    items.Add(actionItem);
                }

                var medInsightAction = Configuration.MoreActions.FirstOrDefault((x) => x.ObjectName == "medical_insight__v");
                // Each of these entries is offered only when the layout lists the object in
                // MoreActions and canLaunchObject allows it.
                if (medInsightAction != null && canLaunchObject("medical_insight__v"))
                {
                    // The shared MoreAction from Configuration gets fresh parameters on every
                    // rebuild. menu_Tapped casts the clicked button's Tag to MoreAction and writes
                    // navigation state into these same parameters.
                    medInsightAction.CommandParameters = this.ViewModel.GetCommandNewParameters(medInsightAction.ObjectName);
                    ActionItem actionItem = new ActionItem()
                    {
                        DisplayName = medInsightAction.Label,
                        ActionItemClick = menu_Tapped,
                        ActionTag = medInsightAction,
                        CommandParameter = "PlacementTargetButton",
                        DSIconType = DSIconType.MedicalInformation,
                        DSButtonType = DSButtonType.Primary,
                        DSButtonStyle = DSButtonStyle.Tonal,
                    };
                    items.Add(actionItem);
                }

                var medInquiryAction = Configuration.MoreActions.FirstOrDefault((x) => x.ObjectName == "medical_inquiry__v");
                if (medInquiryAction != null && canLaunchObject("medical_inquiry__v"))
                {
                    medInquiryAction.CommandParameters = this.ViewModel.GetCommandNewParameters(medInquiryAction.ObjectName);
                    ActionItem actionItem = new ActionItem()
                    {
                        DisplayName = medInquiryAction.Label,
                        ActionTag = medInquiryAction,
                        ActionItemClick = menu_Tapped,
                        CommandParameter = "PlacementTargetButton",
                        DSIconType = DSIconType.MedicalInquiry,
                        DSButtonType = DSButtonType.Primary,
                        DSButtonStyle = DSButtonStyle.Tonal,
                    };
                    items.Add(actionItem);
                }

                var orderAction = Configuration.MoreActions.FirstOrDefault((x) => x.ObjectName == "order__v");
                if (orderAction != null && canLaunchObject("order__v"))
                {
                    orderAction.CommandParameters = this.ViewModel.GetCommandNewParameters(orderAction.ObjectName);
                    ActionItem actionItem = new ActionItem()
                    {
                        DisplayName = orderAction.Label,
                        ActionTag = orderAction,
                        ActionItemClick = menu_Tapped,
                        DSIconType = DSIconType.DSOrder,
                        DSButtonType = DSButtonType.Primary,
                        DSButtonStyle = DSButtonStyle.Tonal
                    };
                    items.Add(actionItem);

                    // Review Order appears only under a creatable order action, and only when the
                    // call already has related orders. The drill-in icon shows when there is more
                    // than one order, which matches openOrder_Tapped opening a single order
                    // directly but listing several.
                    if (ViewModel.RelatedOrders.Any())
                    {
                        ActionItem drillInActionItem = new ActionItem()
                        {
                            DisplayName = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OM_REVIEW_ORDER, MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT, "Review Order"),
                            DSIconType = DSIconType.DSClock,
                            DSButtonType = DSButtonType.Primary,
                            DSButtonStyle = DSButtonStyle.Tonal,
                            ActionItemClick = openOrder_Tapped,
                            ShowDrillInIcon = ViewModel.RelatedOrders.Count > 1,
                            CommandParameter = "PlacementTargetButton"
                        };
                        items.Add(drillInActionItem);
                    }
                }

                var invMonAction = Configuration.MoreActions.FirstOrDefault((x) => x.ObjectName == "inventory_monitoring__v");
                if (invMonAction != null && canLaunchObject("inventory_monitoring__v"))
                {
                    invMonAction.CommandParameters = this.ViewModel.GetCommandNewParameters(invMonAction.ObjectName);
                    ActionItem actionItem = new ActionItem()
                    {
                        DisplayName = invMonAction.Label,
                        ActionTag = invMonAction,
                        ActionItemClick = menu_Tapped,
                        DSIconType = DSIconType.InventoryMonitoring,
                        DSButtonType = DSButtonType.Primary,
                        DSButtonStyle = DSButtonStyle.Tonal
                    };
                    items.Add(actionItem);
                }
            }

            // The last object-creation item is marked IsSplitItem, so the mark falls on the
            // boundary before the generic commands appended below. For a submitted call the list
            // is empty at this point and nothing is marked.
            var item = items.LastOrDefault();
            if (item != null)
            {
                item.IsSplitItem = true;
            }

            if (ViewModel.AddAttachmentCmdVM.IsAllowing && ViewModel.AddAttachmentCmdVM.IsShowing)
            {
                items.Add(this.buildTitleCameraAttachment(ViewModel.AddAttachmentCmdVM.Label));
            }

            if (ViewModel.SaveCmdVM.IsAllowing && ViewModel.SaveCmdVM.IsShowing)
            {
                items.Add(this.BuildActionItem(ViewModel.SaveCmdVM));
            }

            if (ViewModel.SubmitCmdVM.IsAllowing && ViewModel.SubmitCmdVM.IsShowing)
            {
                items.Add(this.BuildActionItem(ViewModel.SubmitCmdVM));
            }

            if (ViewModel.DeleteCmdVM.IsAllowing && ViewModel.DeleteCmdVM.IsShowing)
            {
                // Delete is the only command built in the red style.
                items.Add(this.BuildActionItem(ViewModel.DeleteCmdVM, true));
            }

            // This replaces the whole flyout model, so any scheduling buttons inserted earlier are
            // dropped. The once-only flag is cleared so that ProcessSchedulingButtons adds them
            // to the new model.
            ViewModel.ActionFlyoutVM = new VMActionItems(ViewModel, items);
            lock (_schedulingLock)
            {
                _hasSchedulingBeenChecked = false;
            }
            ProcessSchedulingButtons();
        }

        /// <summary>
        /// Wraps a view model command as a flyout entry, taking the label and the command from the
        /// VMCommand. isRedColor marks destructive entries such as delete.
        /// </summary>
        private ActionItem BuildActionItem<T, U>(VMCommand<T, U> vmCommand, bool isRedColor = false)
        {
            ActionItem actionItem = new ActionItem()
            {
                DisplayName = vmCommand.Label,
                OverrideCommand = vmCommand.Command,
                IsRedColor = isRedColor,
                DSButtonType = DSButtonType.Default,
                DSButtonStyle = DSButtonStyle.Tonal
            };
            return actionItem;
        }

        /// <summary>
        /// Builds an entry bound directly to an ICommand instance, with an image icon. logoIconPath
        /// must be an absolute URI such as an ms-appx path, because new Uri throws on relative or
        /// empty strings. children are copied into a new collection for a submenu, and a null array
        /// passes null instead.
        /// </summary>
        protected virtual ActionItem BuildActionItem(string label, ICommand overrideCommand, string logoIconPath, params ActionItem[] children)
        {
            ActionItem actionItem = new ActionItem(children != null ? [.. children] : null)
            {
                DisplayName = label,
                OverrideCommand = overrideCommand,
                DSButtonStyle = DSButtonStyle.Tonal,
                DSButtonType = DSButtonType.Primary,
                ActionIconSource = new Uri(logoIconPath)
            };
            return actionItem;
        }

        /// <summary>
        /// Like the overload above, but the command is named through CommandPath instead of being
        /// passed as an instance. ProcessSchedulingButtons uses it for the switch entries and for
        /// the Teams schedule and meet-now entries.
        /// </summary>
        protected virtual ActionItem BuildActionItem(string label, string commandPath, string logoIconPath,
            params ActionItem[] children)
        {
            ActionItem actionItem = new ActionItem(children != null ? [.. children] : null)
            {
                DisplayName = label,
                CommandPath = commandPath,
                DSButtonStyle = DSButtonStyle.Tonal,
                DSButtonType = DSButtonType.Primary,
                ActionIconSource = new Uri(logoIconPath)
            };
            return actionItem;
        }

        /// <summary>
        /// Variant with a DSIconType icon. ProcessSchedulingButtons passes an empty commandPath and
        /// two children, which makes a parent entry whose choices sit in its submenu.
        /// </summary>
        protected virtual ActionItem BuildActionItem(string label, string commandPath, DSIconType iconType,
            params ActionItem[] children)
        {
            ActionItem actionItem = new ActionItem(children != null ? [.. children] : null)
            {
                DisplayName = label,
                CommandPath = commandPath,
                DSButtonType = DSButtonType.Primary,
                DSButtonStyle = DSButtonStyle.Tonal,
                DSIconType = iconType
            };
            return actionItem;
        }

        /// <summary>
        /// Decides whether a creatable object may be offered from this call. Only three object
        /// names have rules; any other name, medical_insight__v included, returns true.
        /// </summary>
        private bool canLaunchObject(string ObjectName)
        {
            switch (ObjectName)
            {
                case "medical_inquiry__v":
                    {
                        // An inquiry needs an account, no inquiry already linked to the call, and
                        // an account page config whose layout has a medical_inquiry__v related
                        // list.
                        if ((ViewModel.Account == null))
                        {
                            return false;
                        }
                        else
                        {
                            var AccountDescr = DescribePageBuilder.CreatePageConfig("account__v", ViewModel?.Account?.object_type__v, eObjectState.View);

                            if (string.IsNullOrEmpty(ViewModel.Call.medical_inquiry__v) && AccountDescr != null && AccountDescr.HasRelatedList("medical_inquiry__v"))
                            {
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }

                // Inventory monitoring and orders both need an account and a call that is not in
                // child mode. Inventory monitoring also needs CanNewInventoryMonitoring, and
                // orders need a default order type on the account.
                case "inventory_monitoring__v":
                    if ((ViewModel.Account != null) && ViewModel.Account.CanNewInventoryMonitoring())
                    {
                        if (!ViewModel.IsChildCallMode)
                        {
                            return true;
                        }
                        return false;
                    }
                    return false;
                case "order__v":
                    if ((ViewModel.Account != null) && (ViewModel.Account.DefaultOrderType != null))
                    {
                        if (!ViewModel.IsChildCallMode)
                        {
                            return true;
                        }
                        return false;
                    }
                    return false;
            }
            return true;
        }

        /// <summary>
        /// edit - child can't edit
        /// delete - if located on Edit Page
        /// </summary>
        /// <param name="detail"></param>
        /// <returns></returns>
        [Obsolete]
        internal override bool DisplayButton(global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutAction detail)
        {
            // Edit is hidden for child calls and otherwise left to the base rules.
            if (detail.Name == "edit__v")
            {
                if (ViewModel.IsChildCallMode)
                {
                    return false;
                }
            }
            else if (detail.Name == "delete__v")
            {
                // Delete is decided here and never reaches the base rules. It needs Edit state, a
                // call not in child mode, no signed or UUID-populated attendee in a unique group,
                // no pending async remote signature on a person call, and a deletable call.
                if (ViewModel.VMState != eObjectState.Edit)
                {
                    return false;
                }
                if (ViewModel.IsChildCallMode)
                {
                    return false;
                }
                if ((ViewModel.IsGroupUnique && ViewModel.HasSignedAttendee) || (ViewModel.IsGroupUnique && ViewModel.HasUUIDPopulatedAttendee))
                {
                    return false;
                }
                if (ViewModel.IsPersonCall() &&
                    ViewModel.Entity.IsAsyncRemoteSignatureRequestPending)
                {
                    return false;
                }
                if (ViewModel.Call.IsDeleteable())
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else if (detail.Name == "submit__v" || detail.Name == "attachfromcamera__v")
            {
                // Submit and camera attachment are hidden for child calls; in other cases the base
                // rules decide.
                if (ViewModel.IsChildCallMode)
                {
                    return false;
                }
            }

            return base.DisplayButton(detail);
        }

        /// <summary>
        /// Changes only the automation name that assistive tools read, not the button's visible
        /// content.
        /// </summary>
        protected virtual void SetSaveButtonName(string name)
        {
            AutomationProperties.SetName(_saveBtn, name);
        }

        private Windows.Foundation.Size estimateWidth()
        {
            // Get the Calibri width
            // assumes width == height
            TextBlock block = new()
            {
                Text = "A",
                FontSize = 16,
                FontFamily = new FontFamily("Calibri")
            };
            block.Measure(new Windows.Foundation.Size(double.PositiveInfinity, double.PositiveInfinity));
            return new Windows.Foundation.Size(block.DesiredSize.Width, block.DesiredSize.Height);
        }

        private void ToApprovedEmailPage()
        {
            new CallReportSendEmail(ViewModel).ToApprovedEmailPage();
        }

        /// <summary>
        /// Runs the view model's cancel__v command with no parameter. Subclasses can override it.
        /// </summary>
        protected virtual void cancelBtn_Click(object s, RoutedEventArgs e)
        {
            ViewModel.Commandcancel__v.Execute(null);
        }

        /// <summary>
        /// Handles Review Order. With no related orders it does nothing, and with exactly one it
        /// opens that order directly. With more than one, it attaches to the clicked button a
        /// flyout that lists the related orders, using the view model as the list's DataContext.
        /// </summary>
        private void openOrder_Tapped(object s, RoutedEventArgs e)
        {
            if (s is not Button btn)
            {
                return;
            }

            if (ViewModel.RelatedOrders.Count == 0)
            {
                return;
            }
            else if (ViewModel.RelatedOrders.Count == 1)
            {
                ViewModel.CommandOpenRelatedOrder.Execute(ViewModel.RelatedOrders[0]);
                return;
            }

            var ApproveMoreButtonFlyoutContent = new CallRelatedOrderList
            {
                DataContext = ViewModel
            };

            Flyout ApproveMoreFlyout = new Flyout()
            {
                Content = ApproveMoreButtonFlyoutContent,
                Placement = FlyoutPlacementMode.RightEdgeAlignedTop,
                ShouldConstrainToRootBounds = false,
                FlyoutPresenterStyle = (Application.Current.Resources["MoreButtonFlyoutStyle"] as Style),
            };
            btn.Flyout = ApproveMoreFlyout;
        }

        /// <summary>
        /// Handles object-creation entries from the flyout. Only MoreActions whose CommandProperty
        /// is "CommandNew" are acted on; others are ignored. It first stores a NavigationState in
        /// the action's parameters, which records where the new record returns to, and then
        /// branches by object name.
        /// </summary>
        private void menu_Tapped(object s, RoutedEventArgs e)
        {
            if (s is not Button btn)
            {
                return;
            }

            MoreAction clickedMoreAction = (btn.Tag as MoreAction);

            if (clickedMoreAction.CommandProperty == "CommandNew")
            {
                // Child calls and orders return to this same view model on a VerticalSectionPage.
                // Other objects return by reopening the call2__v record by id and record type, in
                // View state when the page is in view mode and in Edit state otherwise.
                if (ViewModel.IsChildCallMode || clickedMoreAction.ObjectName == "order__v")
                {
                    TortenexNavigationState navigationState = new TortenexNavigationState(ViewModel, typeof(VerticalSectionPage), true);
                    clickedMoreAction.CommandParameters["NavigationState"] = navigationState;
                }
                else
                {
                    TortenexNavigationState navigationState = new TortenexNavigationState("call2__v", ViewModel.Model.id, ViewModel.RecordTypeId, ViewModel.IsViewMode() ? eObjectState.View : eObjectState.Edit);
                    clickedMoreAction.CommandParameters["NavigationState"] = navigationState;
                }

                if (clickedMoreAction.ObjectName.Equals("medical_insight__v"))
                {
                    // A failed validation stops here, before any flyout is built.
                    if (!this.ViewModel.Validate(false, true))
                    {
                        return;
                    }

                    // cmdLine is the action's own dictionary, so ParentCallReport and
                    // NavigationState stay on the shared MoreAction until the next flyout rebuild
                    // replaces its parameters.
                    var cmdLine = clickedMoreAction.CommandParameters;
                    cmdLine["ParentCallReport"] = ViewModel;
                    var relatedAccounts = ViewModel.AccountsForMedicalInsight;

                    //Only 1 account
                    if (relatedAccounts.Count == 1)
                    {
                        _recordTypeFlyout = new()
                        {
                            IsOpen = false,
                        };
                        if (btn.CommandParameter is not null)
                        {
                            _recordTypeFlyout.PlacementTarget = btn.CommandParameter as Button;
                        }
                        _recordTypeFlyout.Content = new RecordTypeSelector(ViewModel, _recordTypeFlyout, cmdLine);
                    }

                    //multiple accounts
                    else if (relatedAccounts.Count > 1)
                    {
                        _attendeesFlyout = new TortenexFlyout()
                        {
                            IsOpen = false
                        };
                        if (btn.CommandParameter is not null)
                        {
                            _attendeesFlyout.PlacementTarget = btn.CommandParameter as Button;
                        }
                        _attendeesFlyout.Content = new SelectAttendee(ViewModel, _attendeesFlyout, cmdLine, false, relatedAccounts)
                        {
                            Title = MessageManager.getMessageCatalogWithDefault("CALL_MEDICAL_INSIGHT_ACCOUNT", MessageCatalogConstants.MSG_CAT_CALLREPORT, "Select One Attendee for a Medical Insight", "Medical Insight")
                        };
                    }
                    return;
                }
                else if (clickedMoreAction.ObjectName.Equals("medical_inquiry__v"))
                {
                    if (!this.ViewModel.Validate(false, true))
                    {
                        return;
                    }

                    var cmdLine = clickedMoreAction.CommandParameters;
                    cmdLine["ParentCallReport"] = ViewModel;
                    var relatedAccounts = ViewModel.AccountsForMedicalInquiry;

                    //Only 1 account
                    if (relatedAccounts.Count == 1)
                    {
                        // A single account is prefilled as account__v. It is also set as the
                        // account__vr reference when the parameters carry a References dictionary
                        // of SObject values; a References entry of any other type is left alone.
                        cmdLine["account__v"] = relatedAccounts.First().Entity.id;

                        if (cmdLine.TryGetValue("References", out var refList) &&
                            refList is Dictionary<string, SObject> r)
                        {
                            r["account__vr"] = relatedAccounts.First().Entity;
                        }

                        _recordTypeFlyout = new()
                        {
                            IsOpen = false,
                        };
                        if (btn.CommandParameter is Button btnTarget)
                        {
                            _recordTypeFlyout.PlacementTarget = btnTarget;
                        }

                        _recordTypeFlyout.Content = new RecordTypeSelector(ViewModel, _recordTypeFlyout, cmdLine);
                    }
                    //multiple accounts
                    else if (relatedAccounts.Count > 1)
                    {
                        _attendeesFlyout = new()
                        {
                            IsOpen = false
                        };
                        if (btn.CommandParameter is Button btnTarget)
                        {
                            _attendeesFlyout.PlacementTarget = btnTarget;
                        }

                        _attendeesFlyout.Content = new SelectAttendee(ViewModel, _attendeesFlyout, cmdLine, false, relatedAccounts)
                        {
                            Title = MessageManager.getMessageCatalogWithDefault("CALL_MEDICAL_INQUIRY_ACCOUNT", MessageCatalogConstants.MSG_CAT_CALLREPORT, "Select One Attendee for a Medical Inquiry", "Medical Inquiry")
                        };
                    }
                    else
                    {
                        // With no attendee, the catalog error is added once; the Contains check
                        // keeps repeated clicks from adding duplicates.
                        var noAttendeeError = MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_TABLET_NO_ATTENDEE, MessageCatalogConstants.MSG_CAT_TABLET, "At least one attendee must be selected.");

                        if (!ViewModel.RecordErrors.Contains(noAttendeeError))
                        {
                            this.ViewModel.RecordErrors.Add(noAttendeeError);
                        }
                    }
                    return;
                }
                //If this involves child calls
                else if (clickedMoreAction.CommandParameters.ContainsKey("object_type__v"))
                {
                    // Parameters that already name an object type skip record type selection and
                    // run CommandNew at once.
                    ViewModel.CommandNew.Execute(clickedMoreAction.CommandParameters);
                }
                //Other cases
                else
                {
                    // The remaining objects open a record type selector placed below the clicked
                    // button.
                    TortenexFlyout RecordTypeFlyout = new()
                    {
                        PlacementTarget = btn,
                        Placement = PlacementMode.Bottom
                    };
                    RecordTypeFlyout.Content = new RecordTypeSelector(ViewModel, RecordTypeFlyout, clickedMoreAction.CommandParameters);
                }
            }
        }

        /// <summary>
        /// The Save button runs the same command as the flyout's save entry.
        /// </summary>
        internal override void SaveBtnClick(object sender, RoutedEventArgs e)
        {
            ViewModel.SaveCmdVM.Command.ExecuteSafe();
        }

        private static bool IsAgenticCallEnabled()
        {
            return AgenticCallStamping.IsAgenticCallEnabled();
        }

        /// <summary>
        /// Supplies the agentic call view as an extra object view, but only when there is a view
        /// model and the feature is on; otherwise it returns an empty list.
        /// GetAdditionalViewsForView below returns the same.
        /// </summary>
        internal override IList<IObjectView> GetAdditionalViews()
        {
            if (ViewModel == null || !IsAgenticCallEnabled())
            {
                return new List<IObjectView>();
            }
            var ret = new[] { new AgenticCallView(ViewModel) };
            return ret?.ToList<IObjectView>() ?? new List<IObjectView>();
        }

        internal override IList<IObjectView> GetAdditionalViewsForView()
        {
            if (ViewModel == null || !IsAgenticCallEnabled())
            {
                return new List<IObjectView>();
            }
            var ret = new[] { new AgenticCallView(ViewModel) };
            return ret?.ToList<IObjectView>() ?? new List<IObjectView>();
        }

        /// <summary>
        /// Builds two radio buttons in one group, so checking one unchecks the other. The initial
        /// state is applied in ViewSelector_Loaded rather than here, and both buttons share
        /// ViewSelectorItem_Checked.
        /// </summary>
        private StackPanel BuildViewSelector()
        {
            _viewSelector = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                Style = Application.Current.Resources["BubbleStackPanelCallReportRadioButtonsStyle"] as Style
            };

            _viewSelector.Loaded += ViewSelector_Loaded;

            var radioButtonStyle = Application.Current.Resources["BubbleRadioButtonStyle"] as Style;

            _agenticViewItem = new RadioButton
            {
                Content = new DSIcon { DSIconType = DSIconType.Engage, Width = 14, Height = 16, HorizontalAlignment = HorizontalAlignment.Center },
                GroupName = "CallReportViewBar",
                Style = radioButtonStyle,
                Margin = new Thickness(-1, -1, 0, -1),
                MinWidth = 20
            };
            AutomationProperties.SetName(_agenticViewItem, "Agentic View");

            _callReportItem = new RadioButton
            {
                Content = new DSIcon { DSIconType = DSIconType.DSDocument, Width = 14, Height = 16, HorizontalAlignment = HorizontalAlignment.Center },
                GroupName = "CallReportViewBar",
                Style = radioButtonStyle,
                Margin = new Thickness(-1, -1, -1, -1),
                MinWidth = 20
            };
            AutomationProperties.SetName(_callReportItem, "Call Report");

            _agenticViewItem.Checked += ViewSelectorItem_Checked;
            _callReportItem.Checked += ViewSelectorItem_Checked;

            _viewSelector.Children.Add(_agenticViewItem);
            _viewSelector.Children.Add(_callReportItem);

            return _viewSelector;
        }

        /// <summary>
        /// Outside edit mode the agentic view starts selected; in edit mode the call report does.
        /// Setting IsChecked to true raises Checked, which pushes the choice into
        /// RelatedObjToDisplay.
        /// </summary>
        private void ViewSelector_Loaded(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null)
            {
                return;
            }

            var isAgenticCallView = !ViewModel.IsEditMode();
            _agenticViewItem.IsChecked = isAgenticCallView;
            _callReportItem.IsChecked = !isAgenticCallView;
        }

        /// <summary>
        /// Reads the agentic button rather than the sender, so an event from either button gives
        /// the same result. The value is "AgenticCallView" when the agentic button is checked and
        /// an empty string otherwise.
        /// </summary>
        private void ViewSelectorItem_Checked(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null)
            {
                return;
            }

            ViewModel.RelatedObjToDisplay = _agenticViewItem?.IsChecked == true
                ? "AgenticCallView"
                : string.Empty;
        }

        /// <summary>
        /// Runs the base cleanup first, then removes the selector and picker handlers and closes
        /// the edit popup. It also ends scheduling, stops listening to the view model, hides both
        /// spinners and detaches the warning popup from its view model.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();

            if (_viewSelector != null)
            {
                _viewSelector.Loaded -= ViewSelector_Loaded;
                _viewSelector = null;
            }

            if (_agenticViewItem != null)
            {
                _agenticViewItem.Checked -= ViewSelectorItem_Checked;
                _agenticViewItem = null;
            }

            if (_callReportItem != null)
            {
                _callReportItem.Checked -= ViewSelectorItem_Checked;
                _callReportItem = null;
            }

            CloseAndNullEditPopup();

            if (_callChannelItem != null)
            {
                _callChannelItem.CallChannelOptionSelected -= CallChannelItem_CallChannelOptionSelected;
                _callChannelItem = null;
            }

            // Dropping the cache makes the next read of CallChannelControlledFields load the
            // fields from metadata again.
            if (_callChannelControlledFields != null)
            {
                _callChannelControlledFields = null;
            }

            // ToggleSchedulingSpinner(false) is called directly, so the spinner is hidden whether
            // or not the property handler reacts to the IsScheduling change.
            ViewModel.IsScheduling = false;
            ViewModel.PropertyChanged -= VmCallReport_PropertyChanged;
            ToggleSchedulingSpinner(false);
            CloseStartMeetingSpinner();

            // Clearing DataContext detaches the warning control and the popup, including the
            // two-way IsOpen binding, from the wizard's view model.
            if (_warnPopupCtl != null)
            {
                _warnPopupCtl.DataContext = null;
            }

            if (_NotValidatedPopup != null)
            {
                _NotValidatedPopup.DataContext = null;
            }
        }

        /// <summary>
        /// After the base builds the controls, the page listens to the view model and, when
        /// present, to its remote meeting view model. It then brings the Engage edit modal and both
        /// spinners in line with the current state, so an operation already under way when the page
        /// opens shows at once.
        /// </summary>
        public override void InitControls(bool withoutRelatedLists)
        {
            base.InitControls(withoutRelatedLists);
            ViewModel.PropertyChanged += VmCallReport_PropertyChanged;
            if (ViewModel.RemoteMeetingVM != null)
            {
                ViewModel.RemoteMeetingVM.PropertyChanged += VMRemoteMeeting_PropertyChanged;
            }
            ShowOrCloseRemoteMeetingEngageModal();
            ShowOrCloseStartRemoteMeetingSpinner();
            ShowOrCloseScheduleRemoteMeetingBusySpinner();
        }

        /// <summary>
        /// Meeting entries wait for the user check to finish; when it completes,
        /// ProcessSchedulingButtons gets its chance to add them.
        /// </summary>
        void VMRemoteMeeting_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "IsUserEngageCheckComplete")
            {
                ProcessSchedulingButtons();
            }
        }

        /// <summary>
        /// Prepends remote meeting entries to the current flyout model. The flag check-and-set runs
        /// under the lock, while the entries are built and inserted outside it.
        /// </summary>
        private void ProcessSchedulingButtons()
        {
            var canRun = false;
            lock (_schedulingLock)
            {
                // The scheduling buttons are added at most once per flyout model, and only after
                // the user check has finished. InitVMActionFlyout clears this flag when it replaces
                // the model, so the meeting buttons are not prepended repeatedly to one model.
                if (!_hasSchedulingBeenChecked && ViewModel.RemoteMeetingVM.IsUserEngageCheckComplete)
                {
                    _hasSchedulingBeenChecked = true;
                    canRun = true;
                }

            }

            if (canRun)
            {
                // Entries are built only for an unsubmitted call outside view mode when the user
                // can access the call date and time. The flag stays set even when this check
                // fails, so the same model gets no second attempt until InitVMActionFlyout
                // rebuilds it.
                if (ViewModel?.Call != null && !ViewModel.Call.IsSubmitted() &&
                        (!ViewModel.IsViewMode() && ViewModel.CanAccessCallDateTime))
                {
                    var items = new List<ActionItem>();

                    bool canScheduleEngageMeeting = ViewModel.CanScheduleEngageMeeting;
                    bool canScheduleMSTeamsMeeting = ViewModel.CanScheduleMSTeamsMeeting;

                    // A block on Engage at call level overrides the view model's permission.
                    if (ViewModel.Call.IsEngageMeetingBlocked)
                    {
                        canScheduleEngageMeeting = false;
                    }

                    // A meeting counts as Engage when it is scheduled, the call's type is not
                    // MSTeams and remote_meeting__v is set. It counts as Teams when it is
                    // scheduled, typed MSTeams and ms_teams_remote_meeting__v is set. The type
                    // tests exclude each other, so at most one of the two holds.
                    bool isRemoteMeetingEngage = ViewModel?.RemoteMeetingVM?.RemoteMeeting?.scheduled__v == true &&
                                                  ViewModel.Call.RemoteMeetingType != RemoteMeetingType.MSTeams && ViewModel.Call.remote_meeting__v.IsSomething();

                    bool isRemoteMeetingMSTeams = ViewModel?.RemoteMeetingVM?.RemoteMeeting?.scheduled__v == true &&
                                                   ViewModel.Call.RemoteMeetingType == RemoteMeetingType.MSTeams &&
                                                   ViewModel.Call.ms_teams_remote_meeting__v.IsSomething();

                    // When both providers are possible and nothing is scheduled, there are two
                    // parent entries, Schedule and Meet Now, each with an Engage child and a
                    // Microsoft Teams child.
                    if (canScheduleEngageMeeting && canScheduleMSTeamsMeeting && !isRemoteMeetingEngage && !isRemoteMeetingMSTeams)
                    {
                        ActionItem engageMeetingButton = BuildActionItem("Engage", ViewModel.RemoteMeetingVM.CommandScheduleRemoteMeeting, "ms-appx:///CRMDesktopResources/Logos/Engage.png");
                        ActionItem msTeamsMeetingButton = BuildActionItem("Microsoft Teams", ViewModel.CommandScheduleMSTeams, "ms-appx:///CRMDesktopResources/Logos/MicrosoftTeams.png");
                        items.Add(BuildActionItem(ViewModel.ScheduleMeetingLabel, string.Empty, DSIconType.DSAccountPlan, engageMeetingButton, msTeamsMeetingButton));

                        ActionItem engageMeetingNowButton = BuildActionItem("Engage", ViewModel.RemoteMeetingVM.CommandMeetNow, "ms-appx:///CRMDesktopResources/Logos/Engage.png");
                        ActionItem msTeamsMeetingNowButton = BuildActionItem("Microsoft Teams", ViewModel.CommandMeetNowMSTeams, "ms-appx:///CRMDesktopResources/Logos/MicrosoftTeams.png");
                        items.Add(BuildActionItem(ViewModel.MeetNowLabel, string.Empty, DSIconType.DSAccountPlan, engageMeetingNowButton, msTeamsMeetingNowButton));
                    }
                    else if (isRemoteMeetingEngage)
                    {
                        // A scheduled meeting offers only a switch to the other provider, and only
                        // when that provider is allowed; otherwise no meeting entry appears.
                        if (canScheduleMSTeamsMeeting)
                        {
                            items.Add(BuildActionItem(ViewModel.SwitchToMSTeamsLabel, "CommandSwitchToMSTeams", "ms-appx:///CRMDesktopResources/Logos/MicrosoftTeams.svg"));
                        }
                    }
                    else if (isRemoteMeetingMSTeams)
                    {
                        if (canScheduleEngageMeeting)
                        {
                            items.Add(BuildActionItem(ViewModel.SwitchToEngageLabel, "CommandSwitchToEngage", "ms-appx:///CRMDesktopResources/Logos/Engage.svg"));
                        }
                    }
                    else if (canScheduleEngageMeeting)
                    {
                        // When only one provider is available and nothing is scheduled, that
                        // provider gets separate Schedule and Meet Now entries.
                        items.Add(BuildActionItem(ViewModel.ScheduleEngageLabel, ViewModel.RemoteMeetingVM.CommandScheduleRemoteMeeting, "ms-appx:///CRMDesktopResources/Logos/Engage.svg"));
                        items.Add(BuildActionItem(ViewModel.MeetNowLabel, ViewModel.RemoteMeetingVM.CommandMeetNow, "ms-appx:///CRMDesktopResources/Logos/Engage.svg"));
                    }
                    else if (canScheduleMSTeamsMeeting)
                    {
                        items.Add(BuildActionItem(ViewModel.ScheduleMSTeamsLabel, "CommandScheduleMSTeams", "ms-appx:///CRMDesktopResources/Logos/MicrosoftTeams.svg"));
                        items.Add(BuildActionItem(ViewModel.MeetNowLabel, "CommandMeetNowMSTeams", "ms-appx:///CRMDesktopResources/Logos/MicrosoftTeams.svg"));
                    }

                    if (items.Any())
                    {
                        // Reversing first and then inserting each item at index 0 keeps the built
                        // order at the top. For example, [Schedule, MeetNow] becomes [MeetNow,
                        // Schedule]; inserting MeetNow and then Schedule at 0 gives [Schedule,
                        // MeetNow, existing items].
                        items.Reverse();
                        foreach (var item in items)
                        {
                            this.ViewModel.ActionFlyoutVM.ActionItems.Insert(0, item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Routes view model property changes by property name and ignores senders that are not
        /// VMCallReport. A change to either scheduling permission rebuilds the whole flyout, which
        /// also resets and reruns the meeting entries.
        /// </summary>
        private void VmCallReport_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender is not VMCallReport callReport)
            {
                return;
            }

            if (e.PropertyName == "ScheduleRemoteMeetingBusy")
            {
                ShowOrCloseScheduleRemoteMeetingBusySpinner();
            }
            else if (e.PropertyName == "RemoteMeetingEngageEdit")
            {
                ShowOrCloseRemoteMeetingEngageModal();
            }
            else if (e.PropertyName == "IsScheduling")
            {
                ToggleSchedulingSpinner(callReport.IsScheduling);
            }
            else if (e.PropertyName == "RemoteMeetingMSTeamsEdit")
            {
                // A non-null Teams edit view model opens a new popup that hosts the Teams editor;
                // null closes the current editor popup.
                if (callReport.RemoteMeetingMSTeamsEdit != null)
                {
                    var RemoteMeetingMSTeamsEditControl = new VRemoteMeetingMSTeamsEdit
                    {
                        DataContext = callReport.RemoteMeetingMSTeamsEdit
                    };
                    _editRemoteMeetingPopup = new GenericPagePopup(RemoteMeetingMSTeamsEditControl);
                    _editRemoteMeetingPopup.Show(false);
                }
                else { CloseAndNullEditPopup(); }
            }
            else if (e.PropertyName == "IsStartingRemoteMeeting")
            {
                ShowOrCloseStartRemoteMeetingSpinner();
            }
            else if (e.PropertyName == "RemoteMeetingMSTeamsShare")
            {
                // The zero-size popup, which hosts an empty 0x0 control, is shown while the share
                // view model exists and closed once it is cleared.
                if (callReport.RemoteMeetingVM.RemoteMeetingMSTeamsShare != null)
                {
                    _shareRemoteMeetingFakePopup = new GenericPagePopup(new UserControl() { Width = 0, Height = 0 });
                    _shareRemoteMeetingFakePopup.Show(false);
                }
                else
                {
                    var popupCtrl = _shareRemoteMeetingFakePopup?.CtrlPopup;
                    if (popupCtrl != null)
                    {
                        popupCtrl.IsOpen = false;
                        _shareRemoteMeetingFakePopup = null;
                    }
                }
            }
            else if (e.PropertyName == "CanScheduleEngageMeeting")
            {
                InitVMActionFlyout();
            }
            else if (e.PropertyName == "CanScheduleMSTeamsMeeting")
            {
                InitVMActionFlyout();
            }
        }

        /// <summary>
        /// Remove the existing edit popup page if it exists
        /// </summary>

        private void CloseAndNullEditPopup()
        {
            // Does nothing when no popup control exists. Otherwise it closes the popup, clears its
            // DataContext and drops the reference.
            var popupCtrl = _editRemoteMeetingPopup?.CtrlPopup;
            if (popupCtrl != null)
            {
                popupCtrl.IsOpen = false;
                _editRemoteMeetingPopup.DataContext = null;
                _editRemoteMeetingPopup = null;
            }
        }

        /// <summary>
        /// Show the modal dialog box for editing Engage RemoteMeeting attributes
        /// </summary>
        private void ShowOrCloseRemoteMeetingEngageModal()
        {
            // Reads the view model from the page's DataContext and returns when it is not a
            // VMCallReport. A non-null Engage edit view model opens the Engage editor in the
            // shared edit popup field; null closes the current popup.
            if (DataContext is not VMCallReport callReport)
            {
                return;
            }

            if (callReport.RemoteMeetingEngageEdit != null)
            {
                var RemoteMeetingEngageEditControl = new VRemoteMeetingEngageEdit
                {
                    DataContext = callReport.RemoteMeetingEngageEdit
                };
                _editRemoteMeetingPopup = new GenericPagePopup(RemoteMeetingEngageEditControl);
                _editRemoteMeetingPopup.Show(false);
            }
            else
            {
                var popupCtrl = _editRemoteMeetingPopup?.CtrlPopup;
                if (popupCtrl != null)
                {
                    popupCtrl.IsOpen = false;
                    _editRemoteMeetingPopup = null;
                }
            }
        }

        /// <summary>
        /// Shows or hides the scheduling spinner under its lock. A spinner that already exists is
        /// shown again rather than rebuilt, so it keeps the message read when it was created.
        /// Hiding drops the instance, so the next show reads the current message.
        /// </summary>
        private void ToggleSchedulingSpinner(bool isBusy)
        {
            lock (_spinnerSchedulingLock)
            {
                if (isBusy)
                {
                    if (_spinnerScheduling == null)
                    {
                        var spinnerControl = new SpinnerControl(ViewModel.MessageScheduleRemoteMeetingBusy);
                        _spinnerScheduling = new GenericPagePopup(spinnerControl);
                    }

                    _spinnerScheduling.Show(false);
                }
                else
                {
                    _spinnerScheduling?.Hide();
                    _spinnerScheduling = null;
                }
            }
        }
        /// <summary>
        /// When busy, any existing schedule spinner is closed before a new one is created with the
        /// current message, so repeated busy notifications leave a single popup.
        /// </summary>
        private void ShowOrCloseScheduleRemoteMeetingBusySpinner()
        {
            if (DataContext is not VMCallReport callReport)
            {
                return;
            }

            if (callReport.ScheduleRemoteMeetingBusy)
            {
                var popupCtrl = _spinnerScheduleMeeting?.CtrlPopup;
                if (popupCtrl != null)
                {
                    popupCtrl.IsOpen = false;
                    _spinnerScheduleMeeting = null;
                }

                var spinnerControl = new SpinnerControl(callReport.MessageScheduleRemoteMeetingBusy);
                _spinnerScheduleMeeting = new GenericPagePopup(spinnerControl);
                _spinnerScheduleMeeting.Show(false);
            }
            else
            {
                var popupCtrl = _spinnerScheduleMeeting?.CtrlPopup;
                if (popupCtrl != null)
                {
                    popupCtrl.IsOpen = false;
                    _spinnerScheduleMeeting = null;
                }
            }
        }

        /// <summary>
        /// Opens a starting-meeting spinner while IsStartingRemoteMeeting is true and closes it
        /// through CloseStartMeetingSpinner otherwise.
        /// </summary>
        private void ShowOrCloseStartRemoteMeetingSpinner()
        {
            if (DataContext is not VMCallReport callReport)
            {
                return;
            }

            if (callReport.IsStartingRemoteMeeting)
            {
                var spinnerControl = new SpinnerControl(callReport.MessageStartingRemoteMeeting);
                _spinnerStartMeeting = new GenericPagePopup(spinnerControl);
                _spinnerStartMeeting.Show(false);
            }
            else
            {
                CloseStartMeetingSpinner();
            }
        }

        /// <summary>
        /// Does nothing when there is no popup; otherwise it closes the popup and drops the
        /// reference. Cleanup calls it as well.
        /// </summary>
        private void CloseStartMeetingSpinner()
        {
            var popupCtrl = _spinnerStartMeeting?.CtrlPopup;
            if (popupCtrl != null)
            {
                popupCtrl.IsOpen = false;
                _spinnerStartMeeting = null;
            }
        }

        /// <summary>
        /// Adds the account validation warning popup after the base popups. It is built only for a
        /// person account with a business location wizard on a call not in child mode.
        /// </summary>
        internal override void BuildAdditionalEditPopups()
        {
            base.BuildAdditionalEditPopups();

            if (DataContext is not VMCallReport callReport)
            {
                return;
            }

            if (callReport.Entity != null && callReport.BusinessLocationWizard != null && callReport.Entity.IsPersonAccount && !callReport.IsChildCallMode)
            {
                // Light dismiss is off, so clicks outside do not close it. It is stretched across
                // the application's XamlRoot with no offset.
                _NotValidatedPopup = new Popup()
                {
                    XamlRoot = App.XamlRoot,
                    IsLightDismissEnabled = false,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalOffset = 0,
                    HorizontalOffset = 0,
                };

                _warnPopupCtl = new();
                _warnPopupCtl.DataContext = callReport.BusinessLocationWizard.AccountNotValidWarningPopupVM;
                // Binds IsOpen two-way to ShowWarning, so the view model opens and closes the
                // popup and a close is written back as false. The binding has no Source, so it
                // resolves against the popup's DataContext, which is set next.
                Microsoft.UI.Xaml.Data.Binding warnPopupBindg = new()
                {
                    Path = new PropertyPath("ShowWarning"),
                    Mode = Microsoft.UI.Xaml.Data.BindingMode.TwoWay,
                };

                _NotValidatedPopup.DataContext = callReport.BusinessLocationWizard.AccountNotValidWarningPopupVM;
                _NotValidatedPopup.Child = _warnPopupCtl;
                _NotValidatedPopup.SetBinding(Popup.IsOpenProperty, warnPopupBindg);
            }
        }
    }
}
