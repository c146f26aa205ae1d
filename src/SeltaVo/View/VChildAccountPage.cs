/*
 * Builds the title bar buttons and the action flyout for a child account record page, picking
 * actions by the record's state and its layout metadata. In Active state the title bar gets ghost
 * call and media buttons plus a more button. In other states it gets a cancel item plus either a
 * more button or the single flyout item. InitVMActionFlyout fills the flyout from
 * GetChildAccountActionItems, which rebuilds the page config and filters each action through
 * DisplayButton. DisplayButton adds child-account checks before deferring to the base rules. The
 * non-Active title bar reads the flyout items, so it depends on InitVMActionFlyout having run.
 */
using System.Diagnostics;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Exceptions;
using SeltaVo.Metadata;
using SeltaVo.Settings;
using SeltaVo.View.Metadata;
using SeltaVo.View.Controls;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Account;
using SeltaVo.ViewModel.Call;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Services.Interfaces;
using SeltaVo.Utils;
using SeltaVo.Model;
using SeltaVo.Repository;
using SQLite;
using SeltaVo.ViewModel.Account.Overview;

namespace SeltaVo.View;

internal class VChildAccountPage : TortenexPage
{
    /// <summary>
    /// Resolved once per page from the service locator; DisplayButton uses it for object describes,
    /// create permission and field metadata.
    /// </summary>
    private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

    public VChildAccountPage(DescribePageConfigBase descr)
        : base(descr)
    {

    }

    internal override void ConstructTitlebar(TortenexTitlebar titlebar)
    {
        base.ConstructTitlebar(titlebar);

        List<ActionItem> items = [];

        // Active is the view state with channel buttons; every other state gets the edit-style
        // buttons.
        if (VMState == eObjectState.Active)
        {
            // Layout actions with a null entry, null action or empty name are skipped.
            foreach (var vb in DescribePage.TortenexButtons)
            {
                if (null == vb || vb.DescribeLayoutAction == null || string.IsNullOrEmpty(vb.DescribeLayoutAction.Name))
                    continue;

                switch (vb.DescribeLayoutAction.Name)
                {
                    case "record_a_call__v":
                        // The Self relative source passes the button element itself as the command
                        // parameter.
                        ActionItem btnCall = new()
                        {
                            CommandPath = "Commandrecord_call__v",
                            CommandParameterBinding = new Binding()
                            {
                                RelativeSource = new RelativeSource { Mode = RelativeSourceMode.Self }
                            },
                            DSButtonStyle = DSButtonStyle.Default,
                            DSButtonType = DSButtonType.Ghost,
                            DSIconType = DSIconType.ChannelCall,
                        };
                        items.Add(btnCall);
                        break;
                    // Unlike the call button, launch media sets no command parameter.
                    case "launch_media__v":
                        ActionItem btnLaunchMedia = new()
                        {
                            CommandPath = "Commandlaunch_media__v",
                            DSButtonStyle = DSButtonStyle.Default,
                            DSButtonType = DSButtonType.Ghost,
                            DSIconType = DSIconType.ChannelEmail,
                        };
                        items.Add(btnLaunchMedia);
                        break;
                    default:
                        break;
                }
            }

            // The more button is appended after the channel buttons in the items list.
            var titleMoreButton = buildTitleMoreButton();
            items.Add(titleMoreButton);

            // The same VMActionItems instance is stored on the DataContext and set as the right
            // panel's data context.
            titlebar.RightPlanelBtnsCtrl.DataContext = DataContext.TitleBarRightPanelActionsVM = 
                new VMActionItems(DataContext, items);
            titlebar.ClearButonsFromRightPlanel();
        }
        else
        {
            // Cancel is always the first item outside Active state.
            items.Add(buildTitleCancelItem());

            //Save with dropdown
            VMChildAccount vm = DataContext as VMChildAccount;
            // Two or more flyout items, e.g. Save and save_primary__v, are put behind the more
            // button; exactly one is shown directly; none, or a non-VMChildAccount context, leaves
            // only cancel.
            if (vm != null && vm.ActionFlyoutVM.ActionItems.Count > 1)
            {
                ActionItem titleMoreButton = buildTitleMoreButton();
                items.Add(titleMoreButton);
            }
            else if(vm != null && vm.ActionFlyoutVM.ActionItems.Count == 1)
            {
                items.Add(vm.ActionFlyoutVM.ActionItems[0]);
            }

            titlebar.RightPlanelBtnsCtrl.DataContext = DataContext.TitleBarRightPanelActionsVM = new VMActionItems(DataContext, items);
            titlebar.ClearButonsFromRightPlanel();
        }
    }

    /// <summary>
    /// The base flyout is built first and then replaced by the child account items plus the
    /// defaults.
    /// </summary>
    internal override void InitVMActionFlyout()
    {
        base.InitVMActionFlyout();

        List<ActionItem> actionItems = GetChildAccountActionItems();
        // Passed by ref so the helper can add to or replace the list; it may arrive as null when
        // no page config exists.
        AddDefaultItemsForActionFlyout(ref actionItems);

        this.DataContext.ActionFlyoutVM = new VMActionItems(DataContext, actionItems);
    }

    public List<ActionItem> GetChildAccountActionItems()
    {
        VMChildAccount vmChildAccount = this.DataContext as VMChildAccount;
        // The config is rebuilt for child_account__v from the record type, state and country;
        // VMState is read without a null check, so the DataContext must be a VMChildAccount.
        DescribePageConfigBase describePageConfig = DescribePageBuilder.CreatePageConfig(
            "child_account__v", vmChildAccount?.RecordTypeId, vmChildAccount.VMState, vmChildAccount.CountryCode);
        if (describePageConfig == null)
        {
            // Returns null rather than an empty list when no layout config is found.
            return null;
        }

        List<ActionItem> items = [];

        if (vmChildAccount.VMState == eObjectState.Active)
        {
            // Only the first layout action with each name is used, and it must pass DisplayButton.
            TortenexButton btnCall = describePageConfig.TortenexButtons.FirstOrDefault(x =>
                x.DescribeLayoutAction?.Name == "record_a_call__v");
            if (btnCall != null && DisplayButton(btnCall.DescribeLayoutAction))
            {
                // This call item uses a separate command path from the title bar call button; the
                // drill-in icon shows only when the channel picker is required and the channel
                // formula is off.
                CallChannelActionItem item = new CallChannelActionItem
                {
                    Key = "record_a_call__v",
                    DisplayName = btnCall.DescribeLayoutAction.Label,
                    CommandPath = "CommandRecord_a_Call_vodFromMoreBtn",
                    CommandParameterBinding = new Binding()
                    {
                        RelativeSource = new RelativeSource { Mode = RelativeSourceMode.Self }
                    },
                    ShowDrillInIcon = CallChannelUtils.IsRequiredCallChannelPickerEnabled && !CallChannelUtils.IsCallChannelFormulaEnabled,
                    DSButtonStyle = DSButtonStyle.Default,
                    DSButtonType = DSButtonType.Secondary,
                    DSIconType = DSIconType.ChannelCall,
                };
                items.Add(item);
            }

            TortenexButton btnLaunchMedia = describePageConfig.TortenexButtons.FirstOrDefault(x =>
                x.DescribeLayoutAction?.Name == "launch_media__v");
            if (btnLaunchMedia != null && DisplayButton(btnLaunchMedia.DescribeLayoutAction))
            {
                ActionItem item = new ActionItem
                {
                    Key = "launch_media__v",
                    DisplayName = btnLaunchMedia.DescribeLayoutAction.Label,
                    CommandPath = "Commandlaunch_media__v",
                    DSButtonStyle = DSButtonStyle.Default,
                    DSButtonType = DSButtonType.Secondary,
                    DSIconType = DSIconType.ChannelEmail,
                };
                items.Add(item);
            }            
        }
        else
        {
            // Outside Active state only the save and save-primary actions are offered.
            TortenexButton saveBtn = describePageConfig.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction?.Name == "save__v");
            if (saveBtn != null && DisplayButton(saveBtn.DescribeLayoutAction))
            {
                // Save runs through a click handler, while the other items bind a command path.
                ActionItem item = new ActionItem
                {
                    Key = "Save",
                    DisplayName = saveBtn.DescribeLayoutAction.Label,
                    ActionItemClick = SaveBtnClick,
                    DSButtonStyle = DSButtonStyle.Default,
                    DSButtonType = DSButtonType.Primary,
                };
                items.Add(item);
            }

            TortenexButton savePrimaryBtn = describePageConfig.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction?.Name == "save_primary__v");
            if (savePrimaryBtn != null && DisplayButton(savePrimaryBtn.DescribeLayoutAction))
            {
                ActionItem item = new ActionItem
                {
                    Key = "save_primary__v",
                    DisplayName = savePrimaryBtn.DescribeLayoutAction.Label,
                    CommandPath = "Commandsave_primary__v",
                    DSButtonStyle = DSButtonStyle.Default,
                    DSButtonType = DSButtonType.Primary,
                };
                items.Add(item);
            }
        }

        return items;
    }

    internal override bool DisplayButton(global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutAction detail)
    {
        VMChildAccount vmChildAccount = this.DataContext as VMChildAccount;
        // Without a child account view model and model, every button is hidden.
        if (vmChildAccount == null || vmChildAccount.Model == null)
        {
            return false;
        }

        if (!vmChildAccount.IsEditMode())
        {
            // Call, hierarchy and media actions need both the child and parent account ids set,
            // e.g. an empty parent_account__v hides them.
            if (detail.Name.Equals("record_a_call__v") || detail.Name.Equals("view_hierarchy__v") || detail.Name.Equals("launch_media__v"))
            {
                if (vmChildAccount.Model == null
                    || string.IsNullOrWhiteSpace((vmChildAccount.Model as MChildAccount).child_account__v)
                    || string.IsNullOrWhiteSpace((vmChildAccount.Model as MChildAccount).parent_account__v))
                {
                    return false;
                }

                // Both referenced accounts must also exist locally.
                if (!AccountUtils.AccountExist((vmChildAccount.Model as MChildAccount).child_account__v)
                    || !AccountUtils.AccountExist((vmChildAccount.Model as MChildAccount).parent_account__v))
                {
                    //references to records removed that shouldn't be removed
                    Debug.Assert(false);
                    return false;
                }

                return true;
            }
            else if (detail.Name == "ratings__v")
            {
                // Ratings need the product_metrics__v describe and the EnableChildAccount setting.
                if (_metadataProvider.GetDescribeObjectResult("product_metrics__v") == null
                    || !TortenexSettings.EnableChildAccount)
                {
                    return false;
                }

                return true;
            }
            else if (detail.IsCustom)
            {
                // Custom actions are hidden in view mode.
                return false;
            }
        }
        else
        {
            // In edit mode only save_primary__v gets extra checks; other actions go straight to
            // the base rules.
            if (detail.Name.Equals("save_primary__v"))
            {
                // A new record needs create permission on child_account__v; an updated record
                // hides the button when data change request records can be created for accounts.
                if (vmChildAccount.VMState == eObjectState.New && !_metadataProvider.CanCreate("child_account__v", false))
                {
                    return false;
                }
                else if (vmChildAccount.VMState == eObjectState.Updated && ServiceLocator.Current.GetInstance<IDataChangeRequestService>().CanCreateDCRRecords(VObjectTypeName.Accounts))
                {
                    return false;
                }

                // The button also requires the account's primary_parent__v field to exist and be
                // editable.
                global::Metadata.SeltaVo.Metadata.VaultObject.Field accountField = _metadataProvider.GetObjectField("primary_parent__v", objectName: "account__v");
                if (accountField == null || !accountField.Editable)
                {
                    return false;
                }
            }
        }

        // Actions that pass these checks, and actions not named above, are still subject to the
        // base rules.
        return base.DisplayButton(detail);
    }
}
