/*
 * Offers to add one account to the user's territories and, once the user agrees, imports the
 * account and runs a mini sync. AddAccountToTerritoryAsync is the entry point. It shows a
 * territory-picking popup when a setting and create permission on account_territory_loader__v both
 * hold and the user has more than one territory. Otherwise it shows a yes/no confirmation,
 * provided the user has at least one territory. Both paths call AssignTerritoryAsync behind a
 * spinner modal and then send a TerritoryAddMiniSyncCompletedMessage.
 */
using CommonServiceLocator;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Services.Dto.GlobalAccountSearch;
using Tortenex.CrmDesktop.Services.Interfaces;
using Tortenex.CrmDesktop.ViewModels.Modals;
using SeltaVo.Logging;
using SeltaVo.Model;
using SeltaVo.Navigation;
using SeltaVo.Repository;
using SeltaVo.Resources;
using SeltaVo.Settings;
using SeltaVo.Sync;
using static SeltaVo.Utils.AppMessage;
using SeltaVo.View;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.SphereOfInfluence;

namespace SeltaVo.ViewModel
{
    public class VMOutOfTerritoryAccount : TortenexObservableObject
    {
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// Sent as AccountId in the import request and set only by the constructor.
        /// </summary>
        private string _accountId;

        private ObservableCollection<ITerritoryObject> _userTerritories;

        public VMOutOfTerritoryAccount(string accountId)
        {
            _accountId = accountId;
        }

        public ObservableCollection<ITerritoryObject> UserTerritories 
        { 
            get
            {
                // Loaded from RepoTerritory on first read only; later reads return the same
                // collection, so territory changes made after that are not picked up.
                if (_userTerritories == null)
                {
                    _userTerritories = new ObservableCollection<ITerritoryObject>(RepoTerritory.GetUserTerritories());
                }
                return _userTerritories;
            }
        }

        public async Task AddAccountToTerritoryAsync()
        {            
            bool bHasUserAssignedTerritoryPermission = TortenexSettings.GetBooleanWithDefault("enable_user_assigned_territory__v", false, "tortenex_settings__v");
            bool bHasAccountTerritoryLoaderCreatePermission = _metadataProvider.GetDescribeObjectResult("account_territory_loader__v")?.Creatable ?? false;
            // With exactly one territory the confirmation path is used even when both permissions
            // hold; with zero territories nothing is shown and no import happens.
            if (bHasUserAssignedTerritoryPermission && bHasAccountTerritoryLoaderCreatePermission && UserTerritories != null && UserTerritories.Count > 1)
            {
                await DisplayAssignTerritoryPopupAsync();
            }
            else if (UserTerritories != null && UserTerritories.Count > 0)
            {
                await DisplayAutoAddAccountPopupAsync(UserTerritories);    
            }
        }

        private async Task DisplayAssignTerritoryPopupAsync()
        {
            AssignTerritoriesControl assignTerritoryPopup = new AssignTerritoriesControl();
            // Lets the popup bind to UserTerritories on this instance.
            assignTerritoryPopup.DataContext = this;
            // Any exception from showing the popup or assigning territories is swallowed here, so
            // the caller's task still completes normally.
            try
            {
                await assignTerritoryPopup.ShowAsync();
                if (assignTerritoryPopup.IsSubmitClicked)
                {
                    await OnAssignTerritoryPopup_SubmitClicked(assignTerritoryPopup.SelectedTerritories);
                }
            }
            catch (Exception)
            {
            }
        }

        private async Task OnAssignTerritoryPopup_SubmitClicked(IList<ITerritoryObject> selectedTerritories)
        {
            // A null or empty selection does nothing: no import and no completion message.
            if (selectedTerritories != null && selectedTerritories.Count > 0)
            {
                // The import starts before the modal opens, and the modal gets a delegate
                // returning this already running task rather than starting new work.
                Task<bool> backgroundTask = AssignTerritoryAsync(selectedTerritories);
                var spinnerModal = new SpinnerModalVM { TransparentBackground = true, BackgroundTask = () => backgroundTask };
                await ServiceLocator.Current.GetInstance<IMediaLibraryRootVMCommon>().ShowModal(spinnerModal);
                // Sent with true after the modal returns, whatever AssignTerritoryAsync returned.
                TerritoryAddMiniSyncCompletedMessage.Send(new BoolMessage(true));
            }
        }

        private async Task DisplayAutoAddAccountPopupAsync(IEnumerable<ITerritoryObject> territories)
        {
            string confirmationMsg = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_NETWORK_CONFIRM_ADD_ACCOUNT, MessageCatalogConstants.MSG_CAT_NETWORK, "Add account to your territory?");
            string msgYes = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_YES, MessageCatalogConstants.MSG_CAT_COMMON, "Yes");
            string msgNo = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_NO, MessageCatalogConstants.MSG_CAT_COMMON, "No");

            // The import runs only from the callback handed to TortenexWarning, not directly from
            // this method.
            TortenexWarning ansPopup = new TortenexWarning(confirmationMsg, msgYes, msgNo, async (s, e) => await AutoAddAccountAsync(territories));

            await ansPopup.Show();
        }

        private async Task AutoAddAccountAsync(IEnumerable<ITerritoryObject> territories)
        {
            var bAssignAll = TortenexSettings.IsNetworkAssigningAllTerrs();
            // When the setting is off, only the first territory is used. For example, three
            // territories with the setting off give a list of one. First cannot fail on the shown
            // call path, because the caller requires Count > 0.
            var selectedTerritories = bAssignAll ? new List<ITerritoryObject>(territories) : new List<ITerritoryObject>() { territories.First() };
            Task<bool> backgroundTask = AssignTerritoryAsync(selectedTerritories);
            var spinnerModal = new SpinnerModalVM { TransparentBackground = true, BackgroundTask = () => backgroundTask };
            await ServiceLocator.Current.GetInstance<IMediaLibraryRootVMCommon>().ShowModal(spinnerModal);
            TerritoryAddMiniSyncCompletedMessage.Send(new BoolMessage(true));
        }

        internal async Task<bool> AssignTerritoryAsync(IList<ITerritoryObject> selectedTerritories)
        {

            var GlobalAccountImportService = ServiceLocator.Current.GetInstance<IGlobalAccountImportService>();

            // No parent accounts are sent, and TerritoryToAdd holds the ApiName of each selected
            // territory.
            var importAccountRequest = new GlobalAccountImportRequestDto
            {
                AccountId = _accountId,
                ParentAccountIds = new List<string>(),
                TerritoryToAdd = selectedTerritories.Select(x => x.ApiName).ToList()
            };

            var importAccountResponse = await GlobalAccountImportService.ImportAccountAsync(importAccountRequest, Tortenex.CrmDesktop.Common.Features.GlobalAccountImportSource.AccountDetails);
            // The import counts as successful only if the response is non-null, its status matches
            // "success" via IsSameAs, and Data is non-null. Otherwise the method returns false
            // without saving or syncing.
            if (importAccountResponse != null && importAccountResponse.ResponseStatus != null &&
                importAccountResponse.ResponseStatus.IsSameAs("success") && importAccountResponse.Data != null)
            {
                var AccountImportService = ServiceLocator.Current.GetInstance<IAccountImportService>();
                var AccIds = new List<string>();
                var accounts = AccountImportService.SaveImportedAccounts(importAccountResponse.Data);
                AccIds.AddRange(accounts.Select(acc => acc.id));
                // Collects the ids of the saved accounts under the key "account__v" for the mini
                // sync, whose result becomes this method's result.
                Dictionary<string, List<string>> temp = new Dictionary<string, List<string>>();

                temp.Add("account__v", AccIds);
                return await CommFunc.MiniSync(temp);
            }
            else
                return false;
        }
    }
}
