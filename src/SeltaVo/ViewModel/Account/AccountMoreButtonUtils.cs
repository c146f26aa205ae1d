/*
 * Builds the ordered list of action items for an account's "more" flyout from the account page
 * layout for one record type. Each known layout action is looked up by name, and an item is added
 * only when the layout has it, DisplayButton accepts it for the given account view model, and any
 * extra check for that button passes. Items are appended in a fixed order, and the last one added
 * before the account summary is flagged as the split item, so the summary, when present, sits
 * after that split. DisplayButton holds the per-action visibility rules and also covers action
 * names this builder never asks about.
 */
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Manager.Settings.EmailSettings;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Navigation;
using SeltaVo.Repository;
using SeltaVo.Utils;
using SeltaVo.View;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Navigation;
using Tortenex.CrmDesktop.Views.Buttons;
using DescribeLayoutAction = Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutAction;
using MetadataUtils = SeltaVo.Utils.MetadataUtils;

namespace SeltaVo.ViewModel.Account
{
    /// <summary>
    /// Has only static members and keeps no state of its own; each call rebuilds its result from
    /// metadata and the passed view model.
    /// </summary>
    public class AccountMoreButtonUtils
    {

        /// <summary>
        /// Each access asks the service locator again rather than caching the provider, so it
        /// always uses the instance the locator currently returns.
        /// </summary>
        static IMetadataProvider MetadataProvider => CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// Returns null when the layout cannot be built and a list, possibly empty, otherwise.
        /// DataContext.AOCCount is read before any null check, so callers must pass a non-null view
        /// model even when the layout has none of the buttons.
        /// </summary>
        public static List<ActionItem> GetAccountActionItems(string recordTypeId, VMAccountDetail DataContext)
        {
            var pageConfig = View.Metadata.DescribePageBuilder.CreatePageConfig("account__v", recordTypeId, true);
            // Callers must tell this null apart from an empty list: null means no layout config
            // for this record type, while an empty list means no button passed its checks.
            if (pageConfig == null)
                return null;

            List<ActionItem> list = new List<ActionItem>();

            // add Record Call button
            TortenexButton btnRecordCall = pageConfig.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "record_call__v");
            // FirstOrDefault takes the first layout action with this name, so a duplicate later in
            // the layout is ignored.
            if (btnRecordCall != null && DisplayButton(btnRecordCall.DescribeLayoutAction, DataContext))
            {
                // Uses the call-channel subtype, and the Self relative source binds the command
                // parameter to the flyout element that hosts the item.
                var callAction = new Call.CallChannelActionItem {
                    Key = "record_call__v",
                    DisplayName = btnRecordCall.DescribeLayoutAction.Label,
                    DSButtonStyle = DSButtonStyle.Flyout,
                    DSButtonType = DSButtonType.DSPrimaryButton,
                    DSIconType = DSIconType.DSRecordCallIcon,
                    CommandPath = "ACT_RecordACallFromMoreBtn",
                    CommandParameterBinding = new Microsoft.UI.Xaml.Data.Binding() { 
                            RelativeSource = new Microsoft.UI.Xaml.Data.RelativeSource() { Mode = Microsoft.UI.Xaml.Data.RelativeSourceMode.Self } 
                        },
                    ShowDrillInIcon = CallChannelUtils.IsRequiredCallChannelPickerEnabled && !CallChannelUtils.IsCallChannelFormulaEnabled
            };
                list.Add(callAction);
            }

            // add Launch Media button
            TortenexButton btnLaunchMedia = pageConfig.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "launch_media__v");
            if (btnLaunchMedia != null && DisplayButton(btnLaunchMedia.DescribeLayoutAction, DataContext))
            {
                ActionItem actionItem = new ActionItem() {
                    Key = "launch_media__v",
                    DisplayName = btnLaunchMedia.DescribeLayoutAction.Label,
                    CommandPath = "ACT_LaunchMedia",
                    DSButtonStyle = DSButtonStyle.Flyout,
                    DSButtonType = DSButtonType.DSPrimaryButton,
                    DSIconType = DSIconType.DSPresentationIcon
            };
                list.Add(actionItem);
            }

            // Samples Opt-in
            TortenexButton btnSampleOptIn = pageConfig.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "sample_opt_in__v");
            if (btnSampleOptIn != null && DisplayButton(btnSampleOptIn.DescribeLayoutAction, DataContext))
            {
                // Checked even when the account already has a valid opt-in, though in that case
                // the result does not affect visibility.
                bool isMultichannelConsentObjectTypeExist =
                    MetadataProvider.GetObjectTypeByApiName("sample_consent__v", "multichannel_consent__v", ObjectTypeFilter.Groups) != null;
                bool hideButton = false;

                // Samples Opt-in button is hidden when there is no valid opt-in
                // and a 'multichannel_consent__v' record can't be created
                if (!DataContext.HasValidSampleOptIn)
                {
                    // Hidden only when there is no valid opt-in and either creation is not allowed
                    // or the object type is missing. Example: no valid opt-in, creation allowed,
                    // type missing gives hidden; a valid opt-in always keeps the button.
                    if (!MetadataProvider.CanCreateWithoutLayable("multichannel_consent__v") || !isMultichannelConsentObjectTypeExist) 
                    {
                        hideButton = true;
                    }
                }

                // add sample opt-in action
                if (!hideButton) 
                {
                    ActionItem actionItem = new ActionItem()
                    {
                        Key = "sample_opt_in__v",
                        DisplayName = btnSampleOptIn.DescribeLayoutAction.Label,
                        CommandPath = "ACT_Sample_Opt_In",
                        CommandParameter = "PlacementTargetButton",
                        ShowExtraImgBindingPath = "HasValidSampleOptIn",
                        DSButtonStyle = DSButtonStyle.Flyout,
                        DSButtonType = DSButtonType.DSPrimaryButton,
                        DSIconType = DSIconType.DSShareIcon
                    };
                    list.Add(actionItem);
                }
            }

            // New Content Acknowledgement button
            TortenexButton btnSignAoc = pageConfig.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "sign_aoc__v");
            // The signature date field must exist on the acknowledgement object for the button to
            // make sense, and it is looked up even when the layout has no such button.
            global::Metadata.SeltaVo.Metadata.VaultObject.Field aocSignatureField = MetadataProvider.GetObjectField("signature_date__v", "content_acknowledgement__v", true);
            // AOCCount is tested first, so an account with 0 acknowledgements never shows the
            // button even if the layout and field are present; ExtraNumberBindingPath then
            // displays that count on the item.
            if ((DataContext.AOCCount > 0) && (aocSignatureField != null) && btnSignAoc != null && DisplayButton(btnSignAoc.DescribeLayoutAction, DataContext))
            {
                ActionItem actionItem = new ActionItem() { Key = "sign_aoc__v", 
                    DisplayName = btnSignAoc.DescribeLayoutAction.Label,
                    CommandPath = "Commandsign_aoc__v", 
                    ExtraNumberBindingPath = "AOCCount",
                    DSButtonStyle = DSButtonStyle.Flyout,
                    DSButtonType = DSButtonType.DSPrimaryButton,
                    DSIconType = DSIconType.DSCustomIcon
                };
                list.Add(actionItem);
            }
            
            // Consent Confirmation button
            TortenexButton btnOptIn = pageConfig.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "email_opt_in_action__v");
            // Besides layout and DisplayButton, the email opt-in feature must be on in the email
            // settings.
            if (btnOptIn != null && ApprovedEmailUtils.IsEmailOptInEnabledInEmailSetting() && DisplayButton(btnOptIn.DescribeLayoutAction, DataContext))
            {
                ActionItem actionItem = new ActionItem() { 
                    Key = "email_opt_in_action__v",
                    DisplayName = btnOptIn.DescribeLayoutAction.Label,
                    DSButtonStyle = DSButtonStyle.Flyout,
                    DSButtonType = DSButtonType.DSPrimaryButton,
                    DSIconType = DSIconType.DSComposeEmailIcon,
                    CommandPath = "Command_email_optin"
                };
                list.Add(actionItem);
            }

            // Consent Capture button
            TortenexButton btnConsentCapture = pageConfig.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "consent_capture_action__v");
            // Besides layout and DisplayButton, consent capture must be on in the email settings.
            if (btnConsentCapture != null && ApprovedEmailUtils.IsConsentCaptureEnabledInEmailSetting() && DisplayButton(btnConsentCapture.DescribeLayoutAction, DataContext))
            {
                ActionItem actionItem = new ActionItem() {
                    Key = "consent_capture_action__v",
                    DisplayName = btnConsentCapture.DescribeLayoutAction.Label,
                    DSButtonStyle = DSButtonStyle.Flyout,
                    DSButtonType = DSButtonType.DSPrimaryButton,
                    DSIconType = DSIconType.DSEditEmailIcon,
                    CommandPath = "Commandconsent_capture__v"
                };

                list.Add(actionItem);
            }

            // Send Approved Email button
            TortenexButton btnSendApprovedEmail = pageConfig.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "send_approved_email__v");
            // CommandBinding must be present because CommandPath copies the path string of the
            // layout button's own binding, so this item runs the same command as the layout
            // button; if that binding has no Path, CommandPath ends up null.
            if (btnSendApprovedEmail != null && DisplayButton(btnSendApprovedEmail.DescribeLayoutAction, DataContext) && btnSendApprovedEmail.CommandBinding != null)
            {
                ActionItem actionItem = new ActionItem() { 
                    Key = "send_approved_email__v", 
                    DisplayName = btnSendApprovedEmail.DescribeLayoutAction.Label,
                    DSButtonStyle = DSButtonStyle.Flyout,
                    DSButtonType = DSButtonType.DSPrimaryButton,
                    DSIconType = DSIconType.DSViewEmailIcon,
                    CommandPath = btnSendApprovedEmail?.CommandBinding.Path?.Path,
                    CommandParameter = "PlacementTargetButton"
                };
                list.Add(actionItem);
            }

            // Create Medical Inquiry button
            TortenexButton btnMedicalInquiry = pageConfig.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "create_medical_inquiry__v");
            if (btnMedicalInquiry != null && DisplayButton(btnMedicalInquiry.DescribeLayoutAction, DataContext))
            {
                // The Key differs from the layout action name, so code that finds items by Key
                // must use the value set here.
                ActionItem actionItem = new ActionItem()
                {
                    Key = "new_medical_inquiry__v",
                    DisplayName = btnMedicalInquiry.DescribeLayoutAction.Label,
                    DSButtonStyle = DSButtonStyle.Flyout,
                    DSButtonType = DSButtonType.DSPrimaryButton,
                    DSIconType = DSIconType.DSMedInqIcon,
                    CommandPath = "ACT_NewMedicalInquiry",
                    CommandParameter = "PlacementTargetButton"
                };
                
                list.Add(actionItem);
            }

            // Create Order button
            TortenexButton btnNewOrder = pageConfig.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "new_order__v");
            // DisplayButton already requires a default order type on the account; CreateNewObject
            // must also be true on the layout button. The Key here is order__v, not the action
            // name.
            if (btnNewOrder != null && DisplayButton(btnNewOrder.DescribeLayoutAction, DataContext) && btnNewOrder.CreateNewObject)
            {
                ActionItem actionItem = new ActionItem()
                {
                    Key = "order__v",
                    DisplayName = btnNewOrder.DescribeLayoutAction.Label,
                    DSButtonStyle = DSButtonStyle.Flyout,
                    DSButtonType = DSButtonType.DSPrimaryButton,
                    DSIconType = DSIconType.DSOrderingIcon,
                    CommandPath = "ACT_Order",
                    CommandParameter = "PlacementTargetButton"
                }; 
                list.Add(actionItem);
            }
          
            // Create Inventory Monitoring button
            TortenexButton btnNewIM = pageConfig.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "new_inventory_monitoring__v");
            // DisplayButton defers to the account's CanNewInventoryMonitoring, and CreateNewObject
            // must also be true; the Key differs from the action name.
            if (btnNewIM != null && DisplayButton(btnNewIM.DescribeLayoutAction, DataContext) && btnNewIM.CreateNewObject)
            {
                ActionItem actionItem = new ActionItem()
                {
                    Key = "inventory_monitoring__v",
                    DisplayName = btnNewIM.DescribeLayoutAction.Label,
                    DSButtonStyle = DSButtonStyle.Flyout,
                    DSButtonType = DSButtonType.DSPrimaryButton,
                    DSIconType = DSIconType.DSInvMonitIcon,
                    CommandPath = "ACT_InvMonitor",
                    CommandParameter = "PlacementTargetButton"
                };
                list.Add(actionItem);
            }

            // Create Contract button
            TortenexButton btnNewContract = pageConfig.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "new_contract__v");
            // Unlike most items here, no CommandParameter is set, so the command receives none.
            if (btnNewContract != null && DisplayButton(btnNewContract.DescribeLayoutAction, DataContext))
            {
                ActionItem actionItem = new ActionItem()
                {
                    Key = "new_contract__v",
                    DisplayName = btnNewContract.DescribeLayoutAction.Label,
                    DSButtonStyle = DSButtonStyle.Flyout,
                    DSButtonType = DSButtonType.DSPrimaryButton,
                    DSIconType = DSIconType.DSContractIcon,
                    CommandPath = "ACT_NewContract"
                };
                list.Add(actionItem);
            }

            // Create Commercial Insights button
            TortenexButton btnCreateCommercialInsight = pageConfig.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "create_commercial_insight__v");
            if (btnCreateCommercialInsight != null && DisplayButton(btnCreateCommercialInsight.DescribeLayoutAction, DataContext))
            {
                ActionItem actionItem = new ActionItem()
                {
                    Key = "create_commercial_insight__v",
                    DisplayName = btnCreateCommercialInsight.DescribeLayoutAction.Label,
                    DSButtonStyle = DSButtonStyle.Flyout,
                    DSButtonType = DSButtonType.DSPrimaryButton,
                    DSIconType = DSIconType.DSReportIcon,
                    CommandPath = "CreateCommercialInsightCommand",
                    CommandParameter = "PlacementTargetButton"
                };
                list.Add(actionItem);
            }

            // Create Key Medical Insights button
            TortenexButton btnCreateMedicalInsight = pageConfig.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "create_medical_insight__v");
            if (btnCreateMedicalInsight != null && DisplayButton(btnCreateMedicalInsight.DescribeLayoutAction, DataContext))
            {
                // Shares the report icon with the commercial insight item; the Key differs from
                // the action name.
                ActionItem actionItem = new ActionItem()
                {
                    Key = "new_key_medical_insight__v",
                    DisplayName = btnCreateMedicalInsight.DescribeLayoutAction.Label,
                    DSButtonStyle = DSButtonStyle.Flyout,
                    DSButtonType = DSButtonType.DSPrimaryButton,
                    DSIconType = DSIconType.DSReportIcon,
                    CommandPath = "ACT_MedicalInsight",
                    CommandParameter = "PlacementTargetButton"
                };
                list.Add(actionItem);
            }

            // Create New Account button
            TortenexButton btnCreateNewAccount = pageConfig.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "new_account__v");
            if (btnCreateNewAccount != null && DisplayButton(btnCreateNewAccount.DescribeLayoutAction, DataContext))
            {
                ActionItem actionItem = new ActionItem()
                {
                    Key = "new_account__v",
                    DisplayName = btnCreateNewAccount.DescribeLayoutAction.Label,
                    DSButtonStyle = DSButtonStyle.Flyout,
                    DSButtonType = DSButtonType.DSPrimaryButton,
                    DSIconType = DSIconType.DSNewAccountIcon,
                    CommandPath = "ACT_New_Account",
                    CommandParameter = "PlacementTargetButton"
                };
                list.Add(actionItem);
            }

            // Flags whichever item was added last so far as the split item; if nothing was added,
            // nothing is flagged. Example: with only record call and new account present, new
            // account is flagged and the summary, if added, goes after it.
            ActionItem lastActionItem = list.LastOrDefault();
            if (lastActionItem != null)
            {
                lastActionItem.IsSplitItem = true;
            }

            // Account summary
            TortenexButton btnDownload = pageConfig.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "account_summary__v");
            // Like send approved email, this takes its command path from the layout button's
            // binding, so that binding must exist.
            if (btnDownload != null && DisplayButton(btnDownload.DescribeLayoutAction, DataContext) && btnDownload.CommandBinding != null)
            {
                // Styled as a text button with no icon, unlike the primary-button items above the
                // split.
                ActionItem actionItem = new ActionItem()
                {
                    Key = "account_summary__v",
                    DisplayName = btnDownload.DescribeLayoutAction.Label,
                    DSButtonStyle = DSButtonStyle.Flyout,
                    DSButtonType = DSButtonType.DSTextButton,
                    CommandPath = btnDownload?.CommandBinding.Path?.Path
                };
                list.Add(actionItem);
            }

            return list;
        }

        /// <summary>
        /// Returns true for any action name without a rule below. Only order, inventory monitoring,
        /// ratings, delete and edit have rules, and each returns false when the view model or its
        /// model is null.
        /// </summary>
        internal static bool DisplayButton(DescribeLayoutAction detail, VMAccountDetail DataContext)
        {
            VMAccountDetail accountVm = DataContext;

            if (detail.Name == "new_order__v")
            {
                // An order can be started only when the account model has a default order type.
                if (accountVm != null && accountVm.Model != null && (accountVm.Model as MAccount).DefaultOrderType != null)
                {
                    return true;
                }
                return false;
            }
            else if (detail.Name == "new_inventory_monitoring__v")
            {
                if (accountVm != null && accountVm.Model != null && (accountVm.Model as MAccount).CanNewInventoryMonitoring())
                {
                    return true;
                }
                return false;
            }
            else if (detail.Name == "ratings__v" && MetadataProvider.GetDescribeObjectResult("product_metrics__v") == null)
            {
                return false;
            }
            else if (detail.Name == "delete__v")
            {
                // Delete and edit defer to the view model's own permission checks.
                return (accountVm != null && accountVm.IsDeleteable());
            }
            else if (detail.Name == "edit__v")
            {
                return (accountVm != null && accountVm.IsEditable());
            }
            return true;
        }
    }
}
