/*
 * Decides which actions a medical inquiry page shows, and builds them into the title bar's right
 * panel and into the action flyout. DisplayButton is the shared visibility gate: both builders
 * look up layout buttons by name in DescribePage.TortenexButtons and add an item only when
 * DisplayButton approves, so changing its rules changes both places. Submitted inquiries get call
 * and email actions unless Multi_Products is set, while edit mode offers sign, cancel, save and
 * submit instead. Each finished list is wrapped in VMActionItems and stored on the DataContext for
 * binding.
 */
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using global::Metadata.SeltaVo.Metadata.VaultLayout;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Settings;
using SeltaVo.View.Controls;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;
using SeltaVo.Utils;

namespace SeltaVo.View.MedicalInquiry
{
    class VMedicalInqPage : TortenexPage
    {
        /// <summary>
        /// This is resolved once per page instance and used to read the edit layout and the update
        /// permission.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public VMedicalInqPage(Metadata.DescribePageConfigBase descr) : base(descr)
        {
        }

        /// <summary>
        /// This returns false for every action until a VMMedicalInquiry with a loaded
        /// MedicalInquiry is bound. Every allowed path ends in base.DisplayButton, so this override
        /// can only hide buttons the base would show and never shows one the base hides.
        /// </summary>
        internal override bool DisplayButton(DescribeLayoutAction detail)
        {
            var vm = DataContext as VMMedicalInquiry;
            if (vm == null || vm.MedicalInquiry == null)
            {
                return false;
            }

            // In view mode on a submitted inquiry, only three actions are allowed. For example,
            // record_call__v with Multi_Products false and ShowRecordCall true goes on to the base
            // check, while any unlisted name returns false.
            if (ViewMode)
            {
                if (vm.MedicalInquiry.medical_inquiry_status__v == "submitted__v")
                {
                    // Email and call are suppressed for multi-product inquiries and are further
                    // gated by their Show flags; clone is passed to the base check
                    // unconditionally.
                    if (detail.Name == "sent_email_action__v" && !vm.Multi_Products && vm.ShowSendEmail)
                    {
                        return base.DisplayButton(detail);
                    }
                    else if (detail.Name == "record_call__v" && !vm.Multi_Products && vm.ShowRecordCall)
                    {
                        return base.DisplayButton(detail);
                    }
                    else if (detail.Name == "clone__v")
                    {
                        return base.DisplayButton(detail);
                    }
                    return false;
                }
                // When the inquiry is not submitted, recording a call is still hidden in view
                // mode.
                if (detail.Name == "record_call__v")
                {
                    return false;
                }
            }
            else { 
                // Signing is hidden while editing when the record type's edit layout does not
                // contain signature_date__v; record call is never offered in edit mode.
                if (detail.Name == "sign__v" && !this._metadataProvider.IsFieldOnEditLayout("medical_inquiry__v", vm.RecordTypeId, "signature_date__v")) return false;
                if (detail.Name == "record_call__v") return false;
            }
            return base.DisplayButton(detail);
        }

        /// <summary>
        /// Rebuilds the title bar and its right-panel actions. Returns early unless the title bar's
        /// DataContext is a VMTortenexTitlebar with a ParentVM.
        /// </summary>
        internal override void ConstructTitlebar(Controls.TortenexTitlebar titlebar)
        {
            if (titlebar == null || titlebar.DataContext == null || !(titlebar.DataContext is VMTortenexTitlebar) || (titlebar.DataContext as VMTortenexTitlebar).ParentVM == null)
            {
                return;
            }
            // Without a loaded inquiry, the base title bar is used unchanged and no custom
            // right-panel actions are built.
            var vm = DataContext as VMMedicalInquiry;
            if (vm == null || vm.MedicalInquiry == null)
            {
                base.ConstructTitlebar(titlebar);
                return;
            }

            // Edit mode clears the title bar and puts only the built title in the left panel;
            // other modes keep the base layout.
            if (IsEditMode)
            {
                titlebar.CleanTitlebar();
                var textBlock = buildTitleForTitleBar(titlebar);
                titlebar.LeftPanel.Children.Add(textBlock);
            }
            else
            {
                base.ConstructTitlebar(titlebar);
            }

            // The branches below are exclusive and checked in order, so a submitted inquiry gets
            // the call and email set even if the view model reports edit mode.
            List<ActionItem> items = new List<ActionItem>();

            if (vm.MedicalInquiry.IsSubmitted())
            {
                if (!vm.Multi_Products)
                {
                    // FirstOrDefault means only the first layout button with this name counts, and
                    // a missing button just skips the item.
                    var recordCallBtn = DescribePage.TortenexButtons.FirstOrDefault<TortenexButton>(x => x.DescribeLayoutAction.Name == "record_call__v");
                    if (recordCallBtn != null && DisplayButton(recordCallBtn.DescribeLayoutAction))
                    {
                        // The command parameter binds to the element itself, and ActionTag carries
                        // a bottom-left-aligned flyout placement for this item.
                        var item = new ActionItem()
                        {
                            DisplayName = recordCallBtn.DescribeLayoutAction.Label,
                            CommandPath = "Commandrecord_call__v",
                            CommandParameterBinding = new Binding() { RelativeSource = new RelativeSource() { Mode = RelativeSourceMode.Self } },
                            DSButtonStyle = DSButtonStyle.Default,
                            DSButtonType = DSButtonType.IconWithLabel,
                            DSIconType = DSIconType.CallMove,
                            ActionTag = Microsoft.UI.Xaml.Controls.Primitives.FlyoutPlacementMode.BottomEdgeAlignedLeft,
                        };
                        items.Add(item);
                    }

                    var sendEmailBtn = DescribePage.TortenexButtons.FirstOrDefault<TortenexButton>(x => x.DescribeLayoutAction.Name == "sent_email_action__v");
                    if (sendEmailBtn != null && DisplayButton(sendEmailBtn.DescribeLayoutAction))
                    {
                        var item = new ActionItem()
                        {
                            DisplayName = sendEmailBtn.DescribeLayoutAction.Label,
                            CommandPath = "Commandsend_email__v",
                            DSButtonStyle = DSButtonStyle.Default,
                            DSButtonType = DSButtonType.IconWithLabel,
                            DSIconType = DSIconType.MailSending,
                        };
                        items.Add(item);
                    }
                }

                // The defaults are appended through ref after call and email, so they follow those
                // items in the panel; with Multi_Products set, only the defaults appear.
                AddDefaultItemForTitlebarRightPanel(ref items);
            }
            else if (vm.IsEditMode())
            {
                var signBtn = DescribePage.TortenexButtons.FirstOrDefault<TortenexButton>(x => x.DescribeLayoutAction.Name == "sign__v");
                if (signBtn != null && DisplayButton(signBtn.DescribeLayoutAction))
                {
                    var item = buildTitleSign(signBtn.DescribeLayoutAction.Label, false);
                    items.Add(item);
                }

                // Cancel and More are added whenever editing, even when the sign button is hidden.
                items.Add(buildTitleCancelItem());

                var moreItem = buildTitleMoreButton();
                items.Add(moreItem);
            }
            else if (DataContext != null && DataContext.ActionFlyoutVM != null && DataContext.ActionFlyoutVM.ActionItems.Count > 0)
            {
                // In read mode on an unsubmitted inquiry, only a More button is shown, and only
                // when ActionFlyoutVM, set by InitVMActionFlyout, already holds items.
                var item = buildTitleMoreButton();
                items.Add(item);
            }

            // One assignment stores the view model on the DataContext and binds the right-panel
            // control to it; an empty list still replaces the previous actions.
            titlebar.RightPlanelBtnsCtrl.DataContext = DataContext.TitleBarRightPanelActionsVM = new VMActionItems(DataContext, items);
            titlebar.ClearButonsFromRightPlanel();
        }

        /// <summary>
        /// This builds the overflow flyout in a fixed order: base setup first, then sign, then call
        /// and email for submitted single-product inquiries, then either the edit actions or the
        /// base defaults followed by submit.
        /// </summary>
        internal override void InitVMActionFlyout()
        {
            base.InitVMActionFlyout();
            var vm = DataContext as VMMedicalInquiry;

            List<ActionItem> items = new List<ActionItem>();

            var signBtn = DescribePage.TortenexButtons.FirstOrDefault<TortenexButton>(x => x.DescribeLayoutAction.Name == "sign__v");
            if (signBtn != null && DisplayButton(signBtn.DescribeLayoutAction))
            {
                var item = buildTitleSign(signBtn.DescribeLayoutAction.Label, true);
                items.Add(item);
            }

            // Call and email are offered only for a submitted inquiry with Multi_Products false.
            if (vm.MedicalInquiry.IsSubmitted() && !vm.Multi_Products)
            {
                var recordCallBtn = DescribePage.TortenexButtons.FirstOrDefault<TortenexButton>(x => x.DescribeLayoutAction.Name == "record_call__v");
                if (recordCallBtn != null && DisplayButton(recordCallBtn.DescribeLayoutAction))
                {
                    // ShowDrillInIcon is true only when the required call channel picker is
                    // enabled and the channel formula is not.
                    var item = new CallChannelActionItem()
                    {
                        Key = "record_call__v",
                        DisplayName = recordCallBtn.DescribeLayoutAction.Label,
                        DSButtonStyle = DSButtonStyle.TertiaryDestructive,
                        DSButtonType = DSButtonType.IconWithLabel,
                        DSIconType = DSIconType.CallMove,
                        CommandPath = "Commandrecord_call__v",
                        CommandParameterBinding = new Binding() { RelativeSource = new RelativeSource() { Mode = RelativeSourceMode.Self } },
                        ShowDrillInIcon = CallChannelUtils.IsRequiredCallChannelPickerEnabled && !CallChannelUtils.IsCallChannelFormulaEnabled,
                        ActionTag = Microsoft.UI.Xaml.Controls.Primitives.FlyoutPlacementMode.RightEdgeAlignedTop
                    };
                    items.Add(item);
                }


                var sendEmailBtn = DescribePage.TortenexButtons.FirstOrDefault<TortenexButton>(x => x.DescribeLayoutAction.Name == "sent_email_action__v");
                // ShowSendEmail is tested here as well as in DisplayButton, whose own test applies
                // only in view mode on a submitted inquiry.
                if (sendEmailBtn != null && DisplayButton(sendEmailBtn.DescribeLayoutAction) && vm.ShowSendEmail)
                {
                    var item = new ActionItem()
                    {
                        DisplayName = sendEmailBtn.DescribeLayoutAction.Label,
                        CommandPath = "Commandsend_email__v",
                        DSButtonStyle = DSButtonStyle.TertiaryDestructive,
                        DSButtonType = DSButtonType.IconWithLabel,
                        DSIconType = DSIconType.MailSending,
                    };
                    items.Add(item);
                }
            }

            // The split flag marks the last of the sign, call and email items, before any edit or
            // default items are appended. For example, with sign and call added, call is marked;
            // with none added, nothing is marked.
            var lastItem = items.LastOrDefault();
            if (lastItem != null)
            {
                lastItem.IsSplitItem = true;
            }

            if (vm.IsEditMode())
            {
                var cameraBtn = DescribePage.TortenexButtons.FirstOrDefault<TortenexButton>(x => x.DescribeLayoutAction.Name == "addattachment__v");
                // Attachment also requires update permission on medical_inquiry__v, beyond the
                // layout check.
                if (cameraBtn != null && DisplayButton(cameraBtn.DescribeLayoutAction) && _metadataProvider.CanUpdate("medical_inquiry__v", true))
                {
                    var item = buildTitleCameraAttachment(cameraBtn.DescribeLayoutAction.Label);
                    items.Add(item);
                }

                var saveBtn = DescribePage.TortenexButtons.FirstOrDefault<TortenexButton>(x => x.DescribeLayoutAction.Name == "save__v");
                // Save and submit both need a command binding on the layout button. Save then runs
                // SaveBtnClick, while submit reuses the button's binding path.
                if (saveBtn != null && saveBtn.CommandBinding != null && DisplayButton(saveBtn.DescribeLayoutAction))
                {
                    var item = new ActionItem()
                    {
                        DisplayName = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SAVE, MessageCatalogConstants.MSG_CAT_COMMON, "Save"),
                        ActionItemClick = SaveBtnClick,
                        DSButtonStyle = DSButtonStyle.TertiaryDestructive,
                        DSButtonType = DSButtonType.Text,
                    };
                    items.Add(item);
                }

                var submitBtn = DescribePage.TortenexButtons.FirstOrDefault<TortenexButton>(x => x.DescribeLayoutAction.Name == "submit__v");
                // CommandPath ends up null when the binding has no Path, through the
                // null-conditional access.
                if (submitBtn != null && submitBtn.CommandBinding != null && DisplayButton(submitBtn.DescribeLayoutAction))
                {
                    var item = new ActionItem()
                    {
                        DisplayName = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SUBMIT, MessageCatalogConstants.MSG_CAT_COMMON, "Submit"),
                        CommandPath = submitBtn.CommandBinding.Path?.Path,
                        DSButtonStyle = DSButtonStyle.TertiaryDestructive,
                        DSButtonType = DSButtonType.Text,
                    };
                    items.Add(item);
                }
            }
            else
            {
                // Outside edit mode, the base default items come first and submit is appended
                // after them.
                AddDefaultItemsForActionFlyout(ref items);
                var submitBtn = DescribePage.TortenexButtons.FirstOrDefault<TortenexButton>(x => x.DescribeLayoutAction.Name == "submit__v");
                if (submitBtn != null && submitBtn.CommandBinding != null && DisplayButton(submitBtn.DescribeLayoutAction))
                {
                    var item = new ActionItem()
                    {
                        DisplayName = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SUBMIT, MessageCatalogConstants.MSG_CAT_COMMON, "Submit"),
                        CommandPath = submitBtn.CommandBinding.Path?.Path,
                        DSButtonStyle = DSButtonStyle.TertiaryDestructive,
                        DSButtonType = DSButtonType.Text,
                    };
                    items.Add(item);
                }
            }
            // This is assigned last, so it overwrites whatever ActionFlyoutVM held, including
            // anything set by the base call at the start.
            DataContext.ActionFlyoutVM = new VMActionItems(DataContext, items);
        }

        /// <summary>
        /// This returns true in every state, so the page always reports having a record-errors
        /// button.
        /// </summary>
        internal override bool HasRecordErrorsButton()
        {
            return true;
        }
    }
}
