/*
 * Modal view model that lists account views for editing. The constructor keeps the message manager
 * and starts with empty labels. Each activation fills the Edit Lists, Name and Color labels from
 * the message catalog, with English defaults. When a list is reported deleted it is removed from
 * AccountLists, and once the collection is empty the modal is dismissed through NegativeCmd.
 */
using System.Collections.Generic;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Universal.Helpers;
using SeltaVo.Settings;
using SeltaVo.Service;
using SeltaVo.Utils;
using SeltaVo.ViewModel.MyAccounts;
using Tortenex.CrmDesktop.ViewModels.Core;
using Tortenex.CrmDesktop.ViewModels.Interfaces;
using Tortenex.CrmDesktop.SynoTor;
using System.Linq;
using DynamicData.Binding;
using SeltaVo.FilteringSortingModel;
using GeoLib;
using SeltaVo;
using Tortenex.CrmDesktop.Common.Core;
using CommunityToolkit.Mvvm.Input;
using DynamicData;
using ReactiveUI.Fody.Helpers;
using Tortenex.CrmDesktop.Common.Exceptions;
using Newtonsoft.Json;

namespace SeltaVo.ViewModel.MyAccounts
{
    public class EditAccountListVM : ModalVM, IEditAccountListVM
    {
        private ITortenexMessageManager _messageMgr;

        public EditAccountListVM(IMetadataProvider MetadataProvider, ITortenexMessageManager MessageManager) : base()
        {
            _messageMgr = MessageManager;
            AccountLists = new ObservableCollectionExtended<MyAccountsView>();
            EditListsLabel = string.Empty;
            NameLabel = string.Empty;
            ColorLabel = string.Empty;
        }

        [Reactive]
        public ObservableCollectionExtended<MyAccountsView> AccountLists { get; }

        [Reactive]
        public string EditListsLabel { get; private set; }

        [Reactive]
        public string NameLabel { get; private set; }

        [Reactive]
        public string ColorLabel { get; private set; }

        /// <summary>
        /// Has a public setter and is never assigned in this class, so the command must be supplied
        /// from outside.
        /// </summary>
        [Reactive]
        public RelayCommand<MyAccountsView> DeleteCmd { get; set; }

        protected override bool Activated(System.Reactive.Disposables.CompositeDisposable disposable)
        {
            bool isNewActivation = base.Activated(disposable);

            EditListsLabel = _messageMgr.GetMessageCatalogWithDefault("EDIT_LIST", MessageCatalogConstants.MSG_CAT_COMMON, "Edit Lists");
            NameLabel = _messageMgr.GetMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_NAME, MessageCatalogConstants.MSG_CAT_COMMON, "Name");
            ColorLabel = _messageMgr.GetMessageCatalogWithDefault("MENU_COLOR", MessageCatalogConstants.MSG_CAT_TABLET, "Color");
            return isNewActivation;
        }

        public  void NotifyAccountListDeleted(string accoutListViewId)
        {
            // Lists are matched by ViewId. An unknown id removes nothing, but the empty check
            // below still runs, so a call made when the collection is already empty also closes
            // the modal.
            MyAccountsView accountListDeleted = AccountLists.FirstOrDefault(x => x.ViewId == accoutListViewId);
            if (accountListDeleted != null)
            {
                AccountLists.Remove(accountListDeleted);
                
            }
            if (AccountLists.Count == 0)
            {
                NegativeCmd.Execute(null);
            }

        }
    }
}
