/*
 * Modal view model holding the accounts offered for selection and its title label. The label
 * starts as "Select Accounts" and is replaced on each activation by the catalog message, which
 * falls back to the same text.
 */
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
using DynamicData.Binding;
using SeltaVo.BusinessLogic;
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
    public class SelectAccountsVM : ModalVM, ISelectAccountsVM
    {
        /// <summary>
        /// The collection instance never changes and nothing in this class fills it, so callers
        /// must add the account details.
        /// </summary>
        [Reactive]
        public ObservableCollectionExtended<AccountDetail> AccountDetails { get; } = new ObservableCollectionExtended<AccountDetail>();

        [Reactive]
        public string SelectAccountsLabel { get; private set; } = "Select Accounts";

        public SelectAccountsVM() : base()
        {
        }

        protected override bool Activated(System.Reactive.Disposables.CompositeDisposable disposable)
        {
            bool isNewActivation =  base.Activated(disposable);

            SelectAccountsLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SELECT_ACCOUNTS, MessageCatalogConstants.MSG_CAT_COMMON, "Select Accounts");

            return isNewActivation;
        }

    }
}
