/*
 * Provides view-model items for the scheduler. CalendarItem is a selectable calendar entry that
 * reports each real change of its selection to its owning sidebar. SchedulerItemBase is an
 * abstract base that copies an account's or child account's fields into read-only properties when
 * it is built, either from a LookupData record or from a child account with an optional account.
 * After construction only the name content, preferred-location fields, hierarchy flags and
 * calendar item can change. Its metadata provider is a static field shared by all instances,
 * resolved from the service locator when the type is first initialized.
 */
using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using SeltaVo.Sync;
using SeltaVo.Base;
using SeltaVo.Common;
using SeltaVo.Global;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.ViewModel.MyAccounts;
using static SeltaVo.Settings.MessageCatalogConstants;
using SeltaVo.ViewModel.MySchedule;
using SeltaVo.Model.ModalData.Recurrence;
using SeltaVo.Settings;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Localization;
using SeltaVo.ViewModel.MyAccounts.Controls;
using SeltaVo.ViewModel.EM_ManageSheet;
using SeltaVo.Service;

using SeltaVo.Calendar.Types.Exchange.Native;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Service.DataCache;
using SeltaVo.ViewModel.Dialog;

namespace SeltaVo.ViewModel
{
    public class CalendarItem(VMSchedulerSidebarCalendars parent) : ObservableObject
    {
        /// <summary>
        /// Kept so selection changes can be routed back to the owning sidebar; Name, Id and Type
        /// are plain settable values that raise no change notification.
        /// </summary>
        private readonly VMSchedulerSidebarCalendars _parent = parent;

        bool _isSelected;

        public string Name { get; set; }

        public string Id { get; set; }

        public CalendarType Type { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // SetProperty returns true only when the value actually differs, so assigning the
                // same selection again does not call the parent, and the parent already sees the
                // updated IsSelected when it is called.
                if (SetProperty(ref _isSelected, value))
                {
                    _parent.CalendarSelectionChangedCommand(this);
                }
            }
        }
           
    }

    [DebuggerDisplay("Account = {AccountNameContent}")]
    public abstract class SchedulerItemBase : TortenexObservableObject
    {

        #region Properties
        public abstract bool IsSidebarMode { get; }

        private bool _isHierarchyExpandable;
        private bool _showHierarchyIcon;

        public string AccountId { get; } = string.Empty;
        public string AccountName { get; } = string.Empty;
        public string AccountRecordTypeId { get; } = string.Empty;
        public string AccountIdentifier { get; } = string.Empty;

        protected LookupData? _lookupData { get; }
        public bool IsChildAccount { get; }

        /// <summary>
        /// Recomputed on every read from the record type id and kol__v; for child items built from
        /// LookupData, kol__v is never set and stays false.
        /// </summary>
        public Microsoft.UI.Xaml.Media.Imaging.BitmapImage AccountIcon => MAccount.GetAccountIcon(AccountRecordTypeId, kol__v);

        public string? AccountNameContent { get; protected set; }

        public string? PreferredLocation { get; protected set; }
        public bool ShowPreferredLocation { get; protected set; }

        public bool IsPersonAccount { get; }

        public string AccountFormattedName { get; } = string.Empty;
        public string AccountFurigana { get; } = string.Empty;
        public string AccountSearch_FirstLast { get; } = string.Empty;
        public string AccountSearch_LastFirst { get; } = string.Empty;

        public bool kol__v { get; }
        public MChildAccount? ChildAccount { get; }

        public bool IsHierarchyExpandable
        {
            get => _isHierarchyExpandable;
            set => SetProperty(ref _isHierarchyExpandable, value);
        }

        public bool ShowHierarchyIcon
        {
            get => _showHierarchyIcon;
            set => SetProperty(ref _showHierarchyIcon, value);
        }

        /// <summary>
        /// Returns the same instance every time, so bindings to it only re-evaluate when
        /// RaiseOwnItemChanged raises a change for it.
        /// </summary>
        public SchedulerItemBase OwnItem => this;

        public void RaiseOwnItemChanged()
        {
            RaisePropertyChanged(nameof(this.OwnItem));
        }

        public VMCalendarItem? CalendarItem { get; set; }

        /// <summary>
        /// Queries the metadata provider on every read and is true only when it returns a non-empty
        /// object type id.
        /// </summary>
        public bool IsBusinessProfessionalActive => !string.IsNullOrEmpty(_metadataProvider.GetActiveBusinessProfessionalObjectTypeId());

        #endregion

        #region Constructor
        /// <summary>
        /// Because this is a static initializer, the service locator must already be able to supply
        /// an IMetadataProvider when SchedulerItemBase is first used, or type initialization fails.
        /// </summary>
        protected static readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// Account fields always come from data.MAcct, but the identity fields depend on
        /// isChildAccount. For a child account, the id, identifier and display name come from
        /// data.MChildAcct, and the display name falls back from parent_child_name__v to
        /// child_name__v when the former is blank. Otherwise they come from the account and
        /// data.AcctFormattedName, and only this path sets kol__v.
        /// </summary>
        public SchedulerItemBase(LookupData data, bool isChildAccount)
        {
            _lookupData = data;
            IsChildAccount = isChildAccount;

            AccountRecordTypeId = data.MAcct.object_type__v;
            IsPersonAccount = data.MAcct.ispersonaccount__v;
            AccountName = data.MAcct.name__v;
            AccountFormattedName = data.MAcct.formatted_name__v;
            AccountFurigana = data.MAcct.furigana__v;
            AccountSearch_FirstLast = data.MAcct.account_search_firstlast__v;
            AccountSearch_LastFirst = data.MAcct.account_search_lastfirst__v;
            if (isChildAccount)
            {
                ChildAccount = data.MChildAcct;
                AccountId = ChildAccount.id;
                AccountIdentifier = ChildAccount?.child_account_identifier__v ?? string.Empty;
                AccountNameContent = string.IsNullOrWhiteSpace(ChildAccount.parent_child_name__v) ? ChildAccount.child_name__v : ChildAccount.parent_child_name__v;
            }
            else
            {
                AccountId = data.MAcct.id;

                AccountNameContent = data.AcctFormattedName;
                AccountIdentifier = data.MAcct.account_identifier__v ?? string.Empty;
                kol__v = data.MAcct.kol_cda__v;
            }
        }

        /// <summary>
        /// Builds a child-account item without LookupData, so _lookupData is null. AccountId is the
        /// account's id, or empty when account is null, and AccountNameContent is
        /// parent_child_name__v with no fallback to child_name__v.
        /// </summary>
        public SchedulerItemBase(MChildAccount childAccount, MAccount? account)
        {
            _lookupData = null;
            IsChildAccount = true;
            ChildAccount = childAccount;

            // When account is null, the account-derived fields stay null or false.
            AccountRecordTypeId = account?.object_type__v;
            IsPersonAccount = account?.ispersonaccount__v ?? false;
            AccountName = account?.name__v;
            AccountFormattedName = account?.formatted_name__v;
            AccountFurigana = account?.furigana__v;
            AccountSearch_FirstLast = account?.account_search_firstlast__v;
            AccountSearch_LastFirst = account?.account_search_lastfirst__v;
            AccountId = account == null ? string.Empty : account.id;
            kol__v = account?.kol_cda__v ?? false;
            AccountIdentifier = childAccount?.child_account_identifier__v ?? string.Empty;
            AccountNameContent = childAccount == null ? string.Empty : childAccount.parent_child_name__v;
        }
        #endregion



        #region Localization Properties
        public string ViewAccountDetailButtonLabel => MessageManager.getMessageCatalogWithDefault("VIEW_ACCOUNT", "Common", "View Account");
        public string ViewAccountCalendarLabel => MessageManager.getMessageCatalogWithDefault("VIEW_ACCOUNT_CALENDAR", MSG_CAT_COMMON, "View Account Calendar");

        public string ViewPlanDetailsLabel => CommonMessageManager.ViewPlanDetailsMessage;
        #endregion

        #region Hierarchy Properties
        /// <summary>
        /// Defaults that subclasses can override; both are false at this level.
        /// </summary>
        public virtual bool IsJapaneseSchedulerItem => false;
        public virtual bool IsHospitalVisible => false;
        #endregion
    }
}
