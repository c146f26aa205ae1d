/*
 * A sample inventory record page built from a layout description. It adds an item section, hides
 * Edit on submitted inventories in view mode, and in edit mode turns the title bar into Cancel
 * plus a flyout of the layout's save and submit buttons. Submitting first checks for a network
 * connection and runs the submit command. Pending local changes are then uploaded under a spinner
 * modal before the inventory opens in the browser; if nothing is pending, it opens straight away.
 */
using Metadata.SeltaVo.Metadata.VaultLayout;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SeltaVo.Model;
using SeltaVo.Sync;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.MySample;
using SeltaVo.ViewModel;
using Microsoft.UI.Xaml.Media;
using CommunityToolkit.WinUI.UI.Controls;
using static SeltaVo.View.Utility.SunrisebarUtils;
using static SeltaVo.View.Utility.TitlebarUtils;

using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.ValroNor;
using SeltaVo.Repository;
using SeltaVo.Utils;
using Tortenex.CrmDesktop.ViewModels;
using Tortenex.CrmDesktop.ViewModels.Features;
using Tortenex.CrmDesktop.ViewModels.Modals;
using Tortenex.CrmDesktop.Models;
using SeltaVo.View.Controls;
using Microsoft.UI.Xaml.Navigation;
using Windows.System;
using SeltaVo.Settings;

namespace SeltaVo.View.MySample
{
    public class VSampleInvPage : TortenexPage
    {
        private Microsoft.UI.Xaml.Controls.Button _submitBtn;
        /// <summary>
        /// Holds the error count from the last upload run by ExecuteUpload. SyncAction reads it
        /// after the awaited spinner modal closes, so the two methods share it. It starts at zero.
        /// </summary>
        private int _errorCount = 0;
        public VSampleInvPage(DescribePageConfigBase descr) : base(descr)
        {

        }

        public override void InitControls(bool withoutRelatedLists)
        {
            base.InitControls(withoutRelatedLists);
            // The item section is appended to VSections after the base initialization has run.
            SampleInvItemSection itemSection = new (this);
            VSections.Add(itemSection);
        }

        internal override bool DisplayButton(DescribeLayoutAction detail)
        {
            VMSampleInventory? vm = this.DataContext as VMSampleInventory;

            // Without a sample inventory view model and a loaded model, no layout button is shown.
            if (vm != null && vm.Model != null)
            {
                // In view mode, a record whose status is exactly submitted__v hides its edit__v
                // action. A null status or any other status falls through to the base rule.
                if (ViewMode && vm.SampleInv.sample_inventory_status__v != null && vm.SampleInv.sample_inventory_status__v.Equals("submitted__v") && detail.Name == "edit__v")
                {
                    return false;
                }

                return base.DisplayButton(detail);
            }

            return false;
        }

        /// <summary>
        /// Runs as the Continue handler of the upload warning. The browser opens only when the
        /// modal ends in Success and the upload reported zero errors; otherwise an upload error
        /// message is shown.
        /// </summary>
        private async void SyncAction(object s, RoutedEventArgs e)
        {
            // The modal runs ExecuteUpload as its background task. Any result other than Success
            // ends this handler with nothing opened and no message shown.
            var vm = new SpinnerModalVM
            {
                Title = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SM_SENDING_SAMPLE_INVENTORY, MessageCatalogConstants.MSG_CAT_SAMPLES_MGMT, "Sending Sample Inventory"),
                ButtonLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel"),
                BackgroundTask = ExecuteUpload
            };

            var res = await ServiceLocator.Current.GetInstance<IMediaLibraryRootVMCommon>().ShowModal(vm);
            if (res == Tortenex.CrmDesktop.Common.Features.ExecResult.Success)
            {
                // With zero upload errors, the inventory is opened in the browser using its id and
                // object name. Any non-zero count shows the upload error message instead.
                if (_errorCount == 0)
                {
                    var vmSampleInventory = this.DataContext as VMSampleInventory;

                    if (vmSampleInventory != null)
                    {
                        string url = await WebUtils.GetEditingOnlineUrl(vmSampleInventory.SampleInv.id, "sample_inventory__v");
                        LauncherOptions options = new LauncherOptions();
                        options.DesiredRemainingView = Windows.UI.ViewManagement.ViewSizePreference.UseNone;
                        // The launch is not awaited, and its result is discarded.
                        _ = Windows.System.Launcher.LaunchUriAsync(new Uri(url), options);
                    }
                }
                else
                {
                    TortenexMessageOK msg = new (MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SM_UPLOAD_ERROR, MessageCatalogConstants.MSG_CAT_SAMPLES_MGMT, "Upload Error"),
                    MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SM_UPLOAD_ERROR_BODY, MessageCatalogConstants.MSG_CAT_SAMPLES_MGMT, "Unable to send inventory data online. Try again later."));
                    msg.Show();
                }
            }
        }

        private async Task ExecuteUpload()
        {
            // The update queue is built on the local SQLite connection before the upload runs. The
            // upload's returned count then replaces _errorCount for SyncAction to check.
            RealTimeSyncUtils.SyncBuildUpdateQueue(ServiceLocator.Current.GetInstance<IDbConnectionProvider>().SqliteConn, false);
            _errorCount = await CommFunc.RawAutoSyncUpload(CancellationToken.None);
        }

        internal override void ConstructTitlebar(TortenexTitlebar titlebar)
        {
            base.ConstructTitlebar(titlebar);
            // Edit mode replaces the right-panel actions with Cancel, plus More only when the
            // action flyout already holds items. More therefore appears only if InitVMActionFlyout
            // has filled the flyout before this runs.
            if (IsEditMode)
            {
                var buttons = new List<ActionItem>();
                buttons.Add(buildTitleCancelItem());
                if (DataContext != null && DataContext.ActionFlyoutVM != null && DataContext.ActionFlyoutVM.ActionItems.Count > 0)
                {
                    ActionItem moreBtn = buildTitleMoreButton();
                    buttons.Add(moreBtn);
                }
                // A single assignment both stores the new VMActionItems on the data context and
                // binds it to the title bar's right panel.
                titlebar.RightPlanelBtnsCtrl.DataContext = DataContext.TitleBarRightPanelActionsVM = new VMActionItems(DataContext, buttons);
                titlebar.ClearButonsFromRightPlanel();
            }
        }

        internal override void InitVMActionFlyout()
        {
            List<ActionItem> actionItems = new List<ActionItem>();
            // In edit mode the flyout holds only save and then submit. Each is added only if the
            // layout defines a save__v or submit__v button. With neither, the flyout is empty and
            // ConstructTitlebar leaves out More.
            if (IsEditMode)
            {
                // Adding logic to only construct flyout actions if save/submit buttons are present on screen layout
                var saveBtn = DescribePage.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "save__v");
                if (saveBtn != null)
                {
                    ActionItem saveButtonEditMode = new ActionItem(null) { DisplayName = saveBtn.DescribeLayoutAction.Label, ActionItemClick = SaveBtnClick, DSButtonStyle = Tortenex.CrmDesktop.Common.Features.DSButtonStyle.Accent, DSButtonType = Tortenex.CrmDesktop.Common.Features.DSButtonType.Regular };
                    actionItems.Add(saveButtonEditMode);
                }

                var submitBtn = DescribePage.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "submit__v");
                if (submitBtn != null)
                {
                    ActionItem submitButtonEditMode = new ActionItem(null) { DisplayName = submitBtn.DescribeLayoutAction.Label, ActionItemClick = SubmitBtnClick, DSButtonStyle = Tortenex.CrmDesktop.Common.Features.DSButtonStyle.Accent, DSButtonType = Tortenex.CrmDesktop.Common.Features.DSButtonType.Regular };
                    actionItems.Add(submitButtonEditMode);
                }

                // The flyout is replaced even when it is empty. View mode uses the base flyout
                // instead.
                DataContext.ActionFlyoutVM = new VMActionItems(this.DataContext, actionItems);
            }
            else
            {
                base.InitVMActionFlyout();
            }
        }

        internal async void SubmitBtnClick(object sender, RoutedEventArgs e)
        {
            // When offline, submission is refused with a warning that has a single Yes button, and
            // nothing is submitted.
            if (CommFunc.IsInternet() == false)
            {
                string yes = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_YES, MessageCatalogConstants.MSG_CAT_COMMON, "Yes");
                TortenexWarning msg = new TortenexWarning(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SM_SAMPLE_INVENTORY_NETWORK_ERROR, MessageCatalogConstants.MSG_CAT_SAMPLES_MGMT, "You must be connected to the network in order to submit an inventory."), yes, string.Empty, null, null);
                msg.Show(sender);
            }
            else
            {
                var vm = this.DataContext as VMSampleInventory;
                // The submit command runs first. Any record errors it leaves stop the flow before
                // anything goes online.
                vm.SubmitCmdVM.Command.ExecuteSafe();
                if (vm.RecordErrors.Count > 0)
                {
                    return;
                }

                // Pending local changes must be uploaded first. For example, a count of 3 shows
                // the upload warning, whose Continue button runs SyncAction, while a count of 0
                // opens the inventory online directly.
                int count = RefreshUtils.countPendingChanges();

                if(count > 0)
                {
                    //There are pending changes, force online
                    string message = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SM_INVENTORY_UPLOAD_MESSAGE, MessageCatalogConstants.MSG_CAT_SAMPLES_MGMT, "Inventory data will be sent online. Continue online to submit sample inventory.");
                    TortenexWarning msg = new TortenexWarning(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SM_INVENTORY_UPLOAD, MessageCatalogConstants.MSG_CAT_SAMPLES_MGMT, "Inventory Upload"), message,
                        MessageManager.getMessageCatalogWithDefault("CONTINUE", MessageCatalogConstants.MSG_CAT_COMMON, "Continue"), MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel"), SyncAction, null, null, true);
                    msg.Show();
                }
                else
                {
                    //No pending changes, open the inventory online
                    string url = await WebUtils.GetEditingOnlineUrl(vm.SampleInv.id, "sample_inventory__v");
                    LauncherOptions options = new LauncherOptions();
                    options.DesiredRemainingView = Windows.UI.ViewManagement.ViewSizePreference.UseNone;
                    _ = Windows.System.Launcher.LaunchUriAsync(new Uri(url), options);
                }
            }
        }
    }
}
