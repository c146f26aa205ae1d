/*
 * View model for a modal that picks parent accounts and territories. On activation it fills its
 * labels from the message catalog. It switches the title between an account prompt and a territory
 * prompt depending on whether any accounts are listed. It asks the positive command to re-check
 * itself whenever either selection changes. Accounts and Territories hold the choices, the two
 * Selected collections hold what the user picked, and all subscriptions are tied to the
 * activation's disposable.
 */
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Reactive.Disposables;
using Tortenex.CrmDesktop.ViewModels.Core;
using SeltaVo.Model;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel.Network
{
    public class VMAccountParentSelector : ModalVM, IVMAccountParentSelector
    {

        public ObservableCollectionExtended<MNetworkAccountParent> Accounts { get; } = new ObservableCollectionExtended<MNetworkAccountParent>();

        public ObservableCollectionExtended<MNetworkAccountParent> SelectedAccounts { get; } = new ObservableCollectionExtended<MNetworkAccountParent>();

        public ObservableCollectionExtended<ITerritoryObject> Territories { get; } = new ObservableCollectionExtended<ITerritoryObject>();

        public ObservableCollectionExtended<ITerritoryObject> SelectedTerritories { get; } = new ObservableCollectionExtended<ITerritoryObject>();

        [Reactive] public string TitleLabel { get; set; }
        [Reactive] public string ParentLabel { get; set; }
        [Reactive] public string TerritoryLabel { get; set; }

        /// <summary>
        /// Both titles are looked up once per activation and kept here, so the Accounts
        /// subscription can swap TitleLabel without reading the catalog again.
        /// </summary>
        string _accountTitle;
        string _territoryTitle;

        protected override bool Activated(CompositeDisposable disposable)
        {
            var result = base.Activated(disposable);

            _territoryTitle = MessageManager.getMessageCatalogWithDefault(
                MessageCatalogConstants.MSG_NETWORK_ASSIGN_TERRITORIES_HELP_TEXT,
                MessageCatalogConstants.MSG_CAT_NETWORK, "Choose Territories to Assign");

            _accountTitle = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_NETWORk_ADD_PARENT_ACCOUNTS,
                MessageCatalogConstants.MSG_CAT_NETWORK, "Select Parent Accounts");

            ParentLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_PARENT,
                MessageCatalogConstants.MSG_CAT_COMMON, "Parent");

            TerritoryLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_MYACCOUNTS_TERRITORY,
                MessageCatalogConstants.MSG_CAT_MYACCOUNTS, "Territory");

            // With one or more accounts the title asks for parent accounts; with none it shows the
            // territory prompt instead.
            Accounts.ToObservableChangeSet().Subscribe(_ =>
            {
                TitleLabel = Accounts.Count > 0 ? _accountTitle : _territoryTitle;
            })
                .DisposeWith(disposable);

            // Each change to either selection asks PositiveCmd to re-evaluate whether it can run;
            // the null-conditional covers a command that does not exist yet.
            SelectedAccounts.ToObservableChangeSet().Subscribe(_ =>
            {
                PositiveCmd?.NotifyCanExecuteChanged();
            })
                .DisposeWith(disposable);

            SelectedTerritories.ToObservableChangeSet().Subscribe(_ =>
            {
                PositiveCmd?.NotifyCanExecuteChanged();
            })
                .DisposeWith(disposable);

            return result;
        }

        /// <summary>
        /// Enabled when there are no territories to choose from or when at least one is selected;
        /// account selection plays no part here. For example, 3 territories with 0 selected keeps
        /// the button disabled.
        /// </summary>
        protected override bool EnablePositiveButton()
        {
            return Territories.Count == 0 || SelectedTerritories.Count > 0;
        }
    }
}
