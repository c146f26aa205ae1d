using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.Describe;
using Metadata.SeltaVo.Metadata.VaultObject;
using SQLite;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Models.Visuals;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Universal;
using SeltaVo.Auth;
using SeltaVo.Database;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Model.GlobalAccounts;
using SeltaVo.Repository;
using SeltaVo.Service;
using static SeltaVo.Service.ActivityLog;
using SeltaVo.Settings;
using SeltaVo.Sync;
using SeltaVo.Sync.AutoSyncMerge;
using static SeltaVo.Utils.AppMessage;
using SeltaVo.View.Controls.SphereOfInfluence;
using SeltaVo.View.CallView;
using SeltaVo.View.Utility;
using SeltaVo.View.TortenexPopup;
using SeltaVo.ViewModel.CLM;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel.SphereOfInfluence;
using Windows.Storage;
using Windows.UI.Popups;
using Windows.Foundation;
using Windows.Storage.Streams;
using Windows.UI;
using Microsoft.UI.Xaml.Documents;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reflection;

namespace SeltaVo.ViewModel
{
    /// <summary>
    /// Setters here follow one pattern: SetProperty stores the value and its bool result gates
    /// extra RaisePropertyChanged calls for properties computed from it, such as
    /// IsAbleToShowMoreBtn from the call, media and order flags, or IsFilterDefined from the five
    /// filter selections.
    /// </summary>
    public class VMSOI : VMBase
    {
        /// <summary>
        /// Static, so all instances share one navigation service; every constructor reassigns it
        /// from the service locator, and the open-account, new-order and record-call handlers
        /// navigate through it.
        /// </summary>
        static INavigationService _navigationService;
        /// <summary>
        /// Example: 40 affiliations loaded with 12 passing the filter gives "12 / " followed by
        /// ViewUtils.CountText(40); with all 40 passing, only ViewUtils.CountText(40) is shown.
        /// Both counts are read at the moment the getter runs.
        /// </summary>
        public string CountText
        {
            // Shows "filtered / total" only when a filter hides something, otherwise just the
            // total.
            get { return (this.listFull.Count != this.listFilter.Count) ? ($"{this.listFilter.Count} / " + ViewUtils.CountText(this.listFull.Count)) : ViewUtils.CountText(this.listFull.Count); }
        }
        /// <summary>
        /// Scratch list rebuilt on each load: LoadAccountLocation and LoadPerson append one
        /// location per returned row, and the load then folds it into mapAccountContactLocation,
        /// keeping the first entry for each Id.
        /// </summary>
        private List<SOI_AccountPersonLocation> listAccountPersonLocation;

        private IAccountSunrisebar _AccountSunrisebar;
        /// <summary>
        /// Created lazily on first read and kept for the life of this view model;
        /// SetOriginalMainAccount pushes the centre's Id into it.
        /// </summary>
        public IAccountSunrisebar AccountSunrisebar
        {
            get
            {
                return _AccountSunrisebar ?? (_AccountSunrisebar = new VMAccountSunrisebar());
            }
        }

        /// <summary>
        /// The inequality guard means SetProperty only ever receives a changed value; the name is
        /// then raised a second time explicitly.
        /// </summary>
        private bool _isChildSelected;
        public bool IsChildSelected
        {
            get
            {
                return _isChildSelected;
            }
            set
            {
                if (_isChildSelected != value)
                {
                    SetProperty(ref _isChildSelected, value);
                    RaisePropertyChanged("IsChildSelected");
                }
            }
        }

        /// <summary>
        /// Written by SetSelectedContent for the selected row. IsAbleToShowMoreBtn reads this flag,
        /// so a real change also raises that name for bindings.
        /// </summary>
        private bool _isAbleToShowCallBtn;
        public bool IsAbleToShowCallBtn
        {
            get 
            {
                return _isAbleToShowCallBtn;
            }
            set
            {
                if (_isAbleToShowCallBtn != value)
                {
                    if (SetProperty(ref _isAbleToShowCallBtn, value))
                    {
                        RaisePropertyChanged("IsAbleToShowMoreBtn");
                    }
                    RaisePropertyChanged("IsAbleToShowCallBtn");
                }
            }
        }

        /// <summary>
        /// Set by SetSelectedContent to the call flag combined with VMCLM.IsClmEnabled(); like the
        /// call flag, a real change also raises IsAbleToShowMoreBtn.
        /// </summary>
        private bool _isAbleToShowMediaBtn;
        public bool IsAbleToShowMediaBtn
        {
            get 
            {
                return _isAbleToShowMediaBtn;
            }
            set
            {
                if (_isAbleToShowMediaBtn != value)
                {
                    if (SetProperty(ref _isAbleToShowMediaBtn, value))
                    {
                        RaisePropertyChanged("IsAbleToShowMoreBtn");
                    }
                    RaisePropertyChanged("IsAbleToShowMediaBtn");
                }
            }
        }

        private bool _isAbleToShowMoreBtn;
        public bool IsAbleToShowMoreBtn
        {
            get
            {
                // True when any of the call, media or order actions is available. Each of those
                // setters raises a change for this property.
                if (IsAbleToShowMediaBtn || IsAbleToShowCallBtn || CanCreateOrder)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Handed to the global accounts data provider as the last constructor argument when the
        /// fetch chain is built.
        /// </summary>
        public readonly int GAB_MAX_AFFILIATION_COUNT = 1000;
        /// <summary>
        /// Rebuilt by InitPicklistValues with only the active account object types. Its Id and
        /// Label pairs feed both record type lists, so the record type filter works on object type
        /// ids, not names.
        /// </summary>
        private List<ObjectType> ListAccountRecordType { get; set; } = new List<ObjectType>();

        private bool _displayBookmarkPopup;
        public bool DisplayBookmarkPopup
        {
            get
            {
                return this._displayBookmarkPopup;
            }
            set
            {
                this.SetProperty(ref _displayBookmarkPopup, value);
                RaisePropertyChanged("DisplayBookmarkPopup");
            }
        }

        /// <summary>
        /// Alias of DataUserTerritories; that property's setter raises UserTerritories whenever the
        /// collection instance is replaced, so bindings to either name follow the new list.
        /// </summary>
        public ObservableCollection<ITerritoryObject> UserTerritories { get { return this.DataUserTerritories; } }

        private string _newBookmarkName;
        public string NewBookmarkName
        {
            get
            {
                return _newBookmarkName;
            }
            set
            {
                SetProperty(ref _newBookmarkName, value);
                RaisePropertyChanged("NewBookmarkName");
            }
        }

        /// <summary>
        /// Cached result of SetVisibilityOfMainAccountActions. IsRecordACallVisible is the
        /// CanExecute predicate of RecordCallCommand, which is why the MainAccount setter
        /// recomputes the flags before calling NotifyCanExecuteChanged.
        /// </summary>
        private bool _isRecordACallVisible = false;

        public bool IsRecordACallVisible()
        {
            return _isRecordACallVisible;
        }

        /// <summary>
        /// Computed alongside the record-call flag; it can only be true when that flag is true and
        /// VMCLM.IsClmEnabled() returns true.
        /// </summary>
        private bool _isLaunchMediaVisible = false;

        public bool IsLaunchMediaVisible()
        {
            return _isLaunchMediaVisible;
        }

        /// <summary>
        /// Snapshot taken by SetOriginalMainAccount. MainAccount is reassigned by every load, so
        /// this keeps the centre as it was when the snapshot was taken; it is null if the centre at
        /// that moment was not an account or person location.
        /// </summary>
        private SOI_AccountPersonLocation _originalMainAccount;
        public SOI_AccountPersonLocation OriginalMainAccount
        {
            get { return _originalMainAccount; }
            set { SetProperty(ref this._originalMainAccount, value); }
        }

        /// <summary>
        /// Holds whatever the last load centred on: LoadAffiliations stores the location found for
        /// the centre id, LoadGlobalAccountData stores the affiliation it was given. Code that
        /// needs the account or person goes through GetMainAccountPersonLocation, which yields null
        /// whenever the stored object is not a location.
        /// </summary>
        private IAffiliation _mainAccount;
        public IAffiliation MainAccount
        {
            get
            {
                return _mainAccount;
            }
            set
            {
                // IsAddNewEnabled is raised a second time below even when the value did not
                // change, and the action visibility is always recomputed.
                if (SetProperty(ref _mainAccount, value))
                {
                    RaisePropertyChanged("IsAddNewEnabled");
                }
                // Runs on every assignment, changed or not, and before NotifyCanExecuteChanged so
                // that the command's predicate reads the freshly computed flag.
                SetVisibilityOfMainAccountActions(_mainAccount);
                _recordCallCommand?.NotifyCanExecuteChanged();
                RaisePropertyChanged("MainAccount");
                RaisePropertyChanged("IsAddNewEnabled");
            }
        }

        /// <summary>
        /// Decides both flags from the centre alone. Worked case: an account whose object type has
        /// a default call type, with do_not_call__v other than "yes__v", a record_call__v layout
        /// action and VMCLM.IsClmEnabled() true, gets record call and media both visible; remove
        /// the layout action and both turn false even with CLM on. A null centre, a centre that is
        /// not a location, or a location with no account also gives false for both.
        /// </summary>
        private void SetVisibilityOfMainAccountActions(IAffiliation mainAccount)
        {
            if (mainAccount != null)
            {
                SOI_AccountPersonLocation accountPersonLocation = mainAccount as SOI_AccountPersonLocation;
                if (accountPersonLocation != null && accountPersonLocation.Account != null)
                {
                    // A null id means the account's object type has no default call type, which
                    // hides both actions whatever the layout contains.
                    string callObjectTypeId = MetadataProvider.GetDefaultCallObjectTypeId(accountPersonLocation.Account.object_type__v);

                    // Record Call requires a default call type and the account not being flagged
                    // do not call. Media additionally requires CLM and the Record Call action
                    // being visible.
                    if (callObjectTypeId != null && accountPersonLocation.Account.do_not_call__v != "yes__v")
                    {
                        // The layout lookup uses the account's own object type, so two accounts of
                        // different types can get different results here even when they share a
                        // call type.
                        _isRecordACallVisible = MetadataProvider.GetDescribeLayoutAction("account__v",
                        accountPersonLocation.Account.object_type__v, "record_call__v") != null;

                        if (VMCLM.IsClmEnabled() && _isRecordACallVisible)
                        {
                            _isLaunchMediaVisible = true;
                        }
                        else
                        {
                            _isLaunchMediaVisible = false;
                        }
                    }
                    else
                    {
                        _isRecordACallVisible = false;
                        _isLaunchMediaVisible = false;
                    }
                }
                else
                {
                    _isRecordACallVisible = false;
                    _isLaunchMediaVisible = false;
                }
            }
            else
            {
                _isRecordACallVisible = false;
                _isLaunchMediaVisible = false;
            }
        }

        /// <summary>
        /// Null when nothing is centred or when the centre is not a location, for example after the
        /// global path stored an affiliation; callers apply the null-conditional operator to the
        /// result.
        /// </summary>
        public SOI_AccountPersonLocation GetMainAccountPersonLocation()
        {
            if (this.MainAccount != null && this.MainAccount is SOI_AccountPersonLocation)
                return this.MainAccount as SOI_AccountPersonLocation;
            return null;
        }

        /// <summary>
        /// Here it only feeds IsAbleToShowMoreBtn; a real change raises that name together with its
        /// own.
        /// </summary>
        private bool _createOrder;
        public bool CanCreateOrder
        {
            get
            {
                return _createOrder;
            }
            set
            {
                if (_createOrder != value)
                {
                    if (SetProperty(ref _createOrder, value))
                    {
                        RaisePropertyChanged("IsAbleToShowMoreBtn");
                    }
                    RaisePropertyChanged("CanCreateOrder");
                }
            }
        }

        private RelayCommand _openAccountCommand;
        public RelayCommand OpenAccountCommand
        {
            get
            {
                // Created on first read and reused afterwards, so every binding receives the same
                // command instance.
                return _openAccountCommand ?? (_openAccountCommand = new RelayCommand(OnOpenAccount));
            }
        }

        /// <summary>
        /// Opens the centre as an account when the location holds one, and opens a person only when
        /// there is no account. With no location, or one that holds neither, the handler does
        /// nothing.
        /// </summary>
        void OnOpenAccount()
        {
            MAccount mainAccount = this.GetMainAccountPersonLocation()?.Account;
            MPerson mainPerson = this.GetMainAccountPersonLocation()?.Person;
            if (mainAccount != null)
            {
                _navigationService.Navigate("account__v", ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(mainAccount.id, "account__v", mainAccount.object_type__v));
            }
            else if (mainPerson != null)
            {
                _navigationService.Navigate("person__sys", ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(mainPerson.id, "person__sys", mainPerson.object_type__v));
            }
        }

        private RelayCommand _newOrderCommand;
        public RelayCommand NewOrderCommand
        {
            get
            {
                return _newOrderCommand ?? (_newOrderCommand = new RelayCommand(OnNewOrder));
            }
        }

        void OnNewOrder()
        {
            // Returns without navigating when the centre is not a location holding an account,
            // such as a person centre or an affiliation stored by the global path.
            MAccount mainAccount = this.GetMainAccountPersonLocation()?.Account;
            if (mainAccount == null)
            {
                return;
            }
            // Creates the order from the account's default order type. Peek records the current
            // screen so the order view can return here.
            VMBase vmOrder = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(null, "order__v", mainAccount.DefaultOrderType.id, eObjectState.EDIT, mainAccount.GetNewOrderParameters());
            // Set return state to current navigation state.
            vmOrder.ReturnState = _navigationService.Peek();
            _navigationService.Navigate("order__v", vmOrder);
        }

        // Record Call button presenter for SOI
        private RelayCommand _recordCallCommand;
        public RelayCommand RecordCallCommand
        {
            get
            {
                // IsRecordACallVisible is passed as the CanExecute predicate, so the command's
                // enabled state follows the flag set in SetVisibilityOfMainAccountActions,
                // refreshed by the MainAccount setter.
                return _recordCallCommand ?? (_recordCallCommand = new RelayCommand(OnRecordACall, IsRecordACallVisible));
            }
        }

        // Tap handler for Record Call button presenter
        void OnRecordACall()
        {
            SOI_AccountPersonLocation accountPersonLocation = this.GetMainAccountPersonLocation();
            if (accountPersonLocation == null)
            {
                return;
            }
            // The dictionary becomes the new call's initial state handed to the view model
            // builder, carrying the centre location's Id under the account__v key.
            Dictionary<string, object> callState = new Dictionary<string, object>();
            // Pass account in to call
            callState.Add("account__v", accountPersonLocation.Id);

            // Repeats the default call type lookup made for visibility. The command's predicate is
            // true only after that lookup succeeded on a location with a loaded account, so
            // Account is set on this path while the command is enabled.
            string callRecordTypeId = MetadataProvider.GetDefaultCallObjectTypeId(accountPersonLocation.Account.object_type__v);
            VMBase vm = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(null, "call2__v", callRecordTypeId, eObjectState.EDIT, callState);

            _navigationService.Navigate("call2__v", vm);
        }

        /// <summary>
        /// Each label getter reads the message catalogue on every access; the last argument of
        /// getMessageCatalogWithDefault is the text returned when the catalogue has no entry.
        /// </summary>
        public string LabelNew
        {
            get
            {
                return CommonMessageManager.GetNewMessage();
            }
        }

        public string LabelEdit
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("Edit", SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON, "Edit");
            }
        }

        public string LabelDelete
        {
            get
            { 
                return MessageManager.getMessageCatalogWithDefault("DELETE", SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON, "Delete");
            }
        }

        public string LabelFilter
        {
            get
            {
                return TabletMessageManager.GetFilterMessage();
            }
        }

        public string LabelRecordCall
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("RECORD_CALL", SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_TABLET, "Record a Call");
            }
        }

        public string LabelViewAccount
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("VIEW_ACCOUNT", SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_IPAD, "View Account");
            }
        }

        /// <summary>
        /// Empty when order__v has no describe result; otherwise it is the common create-record
        /// message formatted with the order object's label.
        /// </summary>
        public string LabelNewOrder
        {
            get
            {
                DescribeObjectResult describeOrder = MetadataProvider.GetDescribeObjectResult("order__v");
                if(describeOrder != null)
                {
                    return MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_COMMON_CREATE_RECORD, MessageCatalogConstants.MSG_CAT_COMMON, describeOrder.Label);
                }

                return string.Empty;
            }
        }

        public string LabelBack
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_BACK, MessageCatalogConstants.MSG_CAT_COMMON, "Back");
            }
        }

        #region Control messages
        public string LabelAccountType
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("ACCT_TYPE_LABEL", SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_SPHEREOFINFLUENCE, "Account Type");
            }
        }

        public string LabelClear
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("CLEAR_LABEL", SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_SPHEREOFINFLUENCE, "Clear");
            }
        }

        public string LabelSave
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("SAVE_LABEL", SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_SPHEREOFINFLUENCE, "Save");
            }
        }

        public string LabelAddAccount
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_NETWORK_ADD_ACCOUNT, MessageCatalogConstants.MSG_CAT_NETWORK, "Add Account");
            }
        }

        public string LabelSaveAs
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SAVEAS, MessageCatalogConstants.MSG_CAT_COMMON, "Save As");
            }
        }

        public string LabelBMSave
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SAVE, MessageCatalogConstants.MSG_CAT_COMMON, "Save");
            }
        }

        public string LabelApply
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_APPLY, MessageCatalogConstants.MSG_CAT_COMMON, "Apply");
            }
        }

        public string NoneText
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_NONE, MessageCatalogConstants.MSG_CAT_COMMON, "--None--");
            }
        }

        public string LabelSelect
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SELECT, MessageCatalogConstants.MSG_CAT_COMMON, "Select");
            }
        }

        /// <summary>
        /// This label and the five that follow start empty and are filled by InitPicklistValues
        /// from field or object metadata, with English fallbacks where a field is not described.
        /// </summary>
        private string _labelBookmark = string.Empty;
        public string LabelBookmark
        {
            get
            {
                return _labelBookmark;
            }
            set
            {
                SetProperty(ref _labelBookmark, value);
            }
        }

        private string _labelRelationshipStrength = string.Empty;
        public string LabelRelationshipStrength
        {
            get
            {
                return _labelRelationshipStrength;
            }
            set
            {
                SetProperty(ref _labelRelationshipStrength, value);
            }
        }

        private string _labelTherapeuticArea = string.Empty;
        public string LabelTherapeuticArea
        {
            get
            {
                return _labelTherapeuticArea;
            }
            set
            {
                SetProperty(ref _labelTherapeuticArea, value);
            }
        }

        private string _labelRole = string.Empty;
        public string LabelRole
        {
            get
            {
                return _labelRole;
            }
            set
            {
                SetProperty(ref _labelRole, value);
            }
        }

        private string _labelInfluence = string.Empty;
        public string LabelInfluence
        {
            get
            {
                return _labelInfluence;
            }
            set
            {
                SetProperty(ref _labelInfluence, value);
            }
        }

        private string _labelComments = string.Empty;
        public string LabelComments
        {
            get
            {
                return _labelComments;
            }
            set
            {
                SetProperty(ref _labelComments, value);
            }
        }

        private bool _showBackButton;
        public bool ShowBackButton
        {
            get
            {
                return _showBackButton;
            }
            set
            {
                SetProperty(ref _showBackButton, value);
            }
        }

        /// <summary>
        /// True when affiliation__v has the to_account_name__v field. LoadAffiliations reads it:
        /// with the toggle hidden, affiliations whose target was not loaded locally are dropped;
        /// with it shown, account targets are kept and marked out of territory.
        /// </summary>
        private bool _showTerritoryToggle;
        public bool ShowTerritoryToggle
        {
            get
            {
                return _showTerritoryToggle;
            }
            set
            {
                SetProperty(ref _showTerritoryToggle, value);
            }
        }

        private bool _isInTerritoryToggleChecked;
        public bool IsInTerritoryToggleChecked
        {
            get
            {
                return _isInTerritoryToggleChecked;
            }
            set
            {
                SetProperty(ref _isInTerritoryToggleChecked, value);
            }
        }

        private bool _isOutOfTerritoryToggleChecked;
        public bool IsOutOfTerritoryToggleChecked
        {
            get
            {
                return _isOutOfTerritoryToggleChecked;
            }
            set
            {
                SetProperty(ref _isOutOfTerritoryToggleChecked, value);
            }
        }

        private ObservableCollection<ITerritoryObject> _dataUserTerritories = new ObservableCollection<ITerritoryObject>();
        public ObservableCollection<ITerritoryObject> DataUserTerritories
        {
            get
            {
                return _dataUserTerritories;
            }
            set
            {
                if (SetProperty(ref _dataUserTerritories, value))
                {
                    RaisePropertyChanged("UserTerritories");
                }
            }
        }

        /// <summary>
        /// Private setter; assigned on each InitPicklistValues call from whether affiliation__v has
        /// the to_account_record_type__v field.
        /// </summary>
        private bool _hasAccessToAccountRecordType;
        public bool HasAccessToAccountRecordType
        {
            get { return _hasAccessToAccountRecordType; }
            private set { SetProperty(ref _hasAccessToAccountRecordType, value); }
        }

        /// <summary>
        /// GetBookmarks replaces this with a freshly made None entry on every reload, so an earlier
        /// selection is lost after a reload unless SelectNewBookmark picks it again by name.
        /// </summary>
        private MBookmark _selectedBookmark;
        public MBookmark SelectedBookmark
        {
            get
            {
                return _selectedBookmark;
            }
            set
            {
                SetProperty(ref _selectedBookmark, value);
            }
        }

        /// <summary>
        /// ShowBookmark and the three bookmark permission flags below are set by InitPicklistValues
        /// from the bookmark__v describe result and the sphere_of_influence__v bookmark type; they
        /// keep their previous values when bookmark__v is not described.
        /// </summary>
        private bool _showBookmark;
        public bool ShowBookmark
        {
            get
            {
                return _showBookmark;
            }
            set
            {
                SetProperty(ref _showBookmark, value);
            }
        }

        private bool _bookmarkEditable;
        public bool BookmarkEditable
        {
            get
            {
                return _bookmarkEditable;
            }
            set
            {
                SetProperty(ref _bookmarkEditable, value);
            }
        }

        private bool _bookmarkDeletable;
        public bool BookmarkDeletable
        {
            get
            {
                return _bookmarkDeletable;
            }
            set
            {
                SetProperty(ref _bookmarkDeletable, value);
            }
        }

        private bool _bookmarkCreatable;
        public bool BookmarkCreatable
        {
            get
            {
                return _bookmarkCreatable;
            }
            set
            {
                SetProperty(ref _bookmarkCreatable, value);
            }
        }

        /// <summary>
        /// Cleared and refilled in place by GetBookmarks, so the instance bound to the view stays
        /// the same across reloads.
        /// </summary>
        private ObservableCollection<MBookmark> _dataBookmarks = new ObservableCollection<MBookmark>();
        public ObservableCollection<MBookmark> DataBookmarks
        {
            get
            {
                return _dataBookmarks;
            }
            set
            {
                SetProperty(ref _dataBookmarks, value);
            }
        }

        private bool _showRelationshipStrength;
        public bool ShowRelationshipStrength
        {
            get
            {
                return _showRelationshipStrength;
            }
            set
            {
                SetProperty(ref _showRelationshipStrength, value);
            }
        }

        private bool _relationshipStrengthEditable;
        public bool RelationshipStrengthEditable
        {
            get
            {
                return _relationshipStrengthEditable;
            }
            set
            {
                SetProperty(ref _relationshipStrengthEditable, value);
            }
        }

        private bool _showTherapeuticArea;
        public bool ShowTherapeuticArea
        {
            get
            {
                return _showTherapeuticArea;
            }
            set
            {
                SetProperty(ref _showTherapeuticArea, value);
            }
        }

        private bool _therapeuticAreaEditable;
        public bool TherapeuticAreaEditable
        {
            get
            {
                return _therapeuticAreaEditable;
            }
            set
            {
                SetProperty(ref _therapeuticAreaEditable, value);
            }
        }

        /// <summary>
        /// The picklist arrays start empty so the loops in InitPicklistValues always have something
        /// to iterate. Role, influence and comments are reassigned on every call, while
        /// relationship strength and therapeutic area are replaced only when their field is
        /// described and otherwise keep their last value.
        /// </summary>
        private PicklistEntry[] _affiliationPicklistRole = new PicklistEntry[0];
        public PicklistEntry[] Affiliation_picklist_Role
        {
            get
            {
                return _affiliationPicklistRole;
            }
            set
            {
                SetProperty(ref _affiliationPicklistRole, value);
            }
        }

        private PicklistEntry[] _affiliationPicklistInfluence = new PicklistEntry[0];
        public PicklistEntry[] Affiliation_picklist_Influence
        {
            get
            {
                return _affiliationPicklistInfluence;
            }
            set
            {
                SetProperty(ref _affiliationPicklistInfluence, value);
            }
        }

        private PicklistEntry[] _affiliationPicklistRelationshipStrength = new PicklistEntry[0];
        public PicklistEntry[] Affiliation_picklist_RelationshipStrength
        {
            get
            {
                return _affiliationPicklistRelationshipStrength;
            }
            set
            {
                SetProperty(ref _affiliationPicklistRelationshipStrength, value);
            }
        }

        private PicklistEntry[] _affiliationPicklistTherapeuticArea = new PicklistEntry[0];
        public PicklistEntry[] Affiliation_picklist_TherapeuticArea
        {
            get
            {
                return _affiliationPicklistTherapeuticArea;
            }
            set
            {
                SetProperty(ref _affiliationPicklistTherapeuticArea, value);
            }
        }

        private PicklistEntry[] _affiliationPicklistComments = new PicklistEntry[0];
        public PicklistEntry[] Affiliation_picklist_comments
        {
            get
            {
                return _affiliationPicklistComments;
            }
            set
            {
                SetProperty(ref _affiliationPicklistComments, value);
            }
        }

        /// <summary>
        /// True only when comments__v is described as a picklist; it stays true even when that
        /// picklist has no active values and the array stays empty.
        /// </summary>
        private bool _isCommentsPicklist;
        public bool IsCommentsPicklist
        {
            get
            {
                return _isCommentsPicklist;
            }
            set
            {
                SetProperty(ref _isCommentsPicklist, value);
            }
        }

        /// <summary>
        /// Each WithAll list starts with the entry ResetListWithAll leaves at index 0, followed by
        /// the picklist values; the list of the same name without the suffix holds the values
        /// alone. Filter selections point into the WithAll lists, and SetupPickListFilters later
        /// narrows them to values present in the loaded data, using the plain lists as the full
        /// source.
        /// </summary>
        private ObservableCollection<MyKeyValue> _dataAffiliationRoleWithAll = new ObservableCollection<MyKeyValue>();
        public ObservableCollection<MyKeyValue> DataAffiliationRoleWithAll
        {
            get
            {
                return _dataAffiliationRoleWithAll;
            }
            set
            {
                SetProperty(ref _dataAffiliationRoleWithAll, value);
            }
        }

        private ObservableCollection<MyKeyValue> _dataAffiliationInfluenceWithAll = new ObservableCollection<MyKeyValue>();
        public ObservableCollection<MyKeyValue> DataAffiliationInfluenceWithAll
        {
            get
            {
                return _dataAffiliationInfluenceWithAll;
            }
            set
            {
                SetProperty(ref _dataAffiliationInfluenceWithAll, value);
            }
        }

        private ObservableCollection<MyKeyValue> _dataAccountRecordTypeWithAll = new ObservableCollection<MyKeyValue>();
        public ObservableCollection<MyKeyValue> DataAccountRecordTypeWithAll
        {
            get
            {
                return _dataAccountRecordTypeWithAll;
            }
            set
            {
                SetProperty(ref _dataAccountRecordTypeWithAll, value);
            }
        }

        private ObservableCollection<MyKeyValue> _dataAffiliationRelationshipStrengthWithAll = new ObservableCollection<MyKeyValue>();
        public ObservableCollection<MyKeyValue> DataAffiliationRelationshipStrengthWithAll
        {
            get
            {
                return _dataAffiliationRelationshipStrengthWithAll;
            }
            set
            {
                SetProperty(ref _dataAffiliationRelationshipStrengthWithAll, value);
            }
        }

        private ObservableCollection<MyKeyValue> _dataAffiliationTherapeuticAreaWithAll = new ObservableCollection<MyKeyValue>();
        public ObservableCollection<MyKeyValue> DataAffiliationTherapeuticAreaWithAll
        {
            get
            {
                return _dataAffiliationTherapeuticAreaWithAll;
            }
            set
            {
                SetProperty(ref _dataAffiliationTherapeuticAreaWithAll, value);
            }
        }

        private ObservableCollection<MyKeyValue> _dataAffiliationCommentsPicklist = new ObservableCollection<MyKeyValue>();
        public ObservableCollection<MyKeyValue> DataAffiliationCommentsPicklist
        {
            get
            {
                return _dataAffiliationCommentsPicklist;
            }
            set
            {
                SetProperty(ref _dataAffiliationCommentsPicklist, value);
            }
        }

        private ObservableCollection<MyKeyValue> _dataAffiliationRole = new ObservableCollection<MyKeyValue>();
        public ObservableCollection<MyKeyValue> DataAffiliationRole
        {
            get
            {
                return _dataAffiliationRole;
            }
            set
            {
                SetProperty(ref _dataAffiliationRole, value);
            }
        }

        private ObservableCollection<MyKeyValue> _dataAffiliationInfluence = new ObservableCollection<MyKeyValue>();
        public ObservableCollection<MyKeyValue> DataAffiliationInfluence
        {
            get
            {
                return _dataAffiliationInfluence;
            }
            set
            {
                SetProperty(ref _dataAffiliationInfluence, value);
            }
        }

        private ObservableCollection<MyKeyValue> _dataAccountRecordType = new ObservableCollection<MyKeyValue>();
        public ObservableCollection<MyKeyValue> DataAccountRecordType
        {
            get
            {
                return _dataAccountRecordType;
            }
            set
            {
                SetProperty(ref _dataAccountRecordType, value);
            }
        }

        private ObservableCollection<MyKeyValue> _dataAffiliationRelationshipStrength = new ObservableCollection<MyKeyValue>();
        public ObservableCollection<MyKeyValue> DataAffiliationRelationshipStrength
        {
            get
            {
                return _dataAffiliationRelationshipStrength;
            }
            set
            {
                SetProperty(ref _dataAffiliationRelationshipStrength, value);
            }
        }

        /// <summary>
        /// Unlike the other picklist lists, this one holds picklist entries and is replaced by a
        /// new instance in InitPicklistValues rather than cleared; SetupPickListFilters uses it as
        /// the source for the therapeutic area WithAll list through the second
        /// PutFilteredDataInListWithAll overload.
        /// </summary>
        private ObservableCollection<TortenexPicklistEntry> _dataAffiliationTherapeuticArea = new ObservableCollection<TortenexPicklistEntry>();
        public ObservableCollection<TortenexPicklistEntry> DataAffiliationTherapeuticArea
        {
            get
            {
                return _dataAffiliationTherapeuticArea;
            }
            set
            {
                SetProperty(ref _dataAffiliationTherapeuticArea, value);
            }
        }
        
        /// <summary>
        /// listFull holds every kept affiliation sorted by Name, listFilter those whose
        /// FilterPassed is true, and listDisplay the current page of up to eight. These are public
        /// fields without change notification; the loads replace the listFull instance, while
        /// listFilter and listDisplay are cleared and refilled in place by LoadDisplayData.
        /// </summary>
        public ObservableCollection<SOI_Affiliation> listFull = new ObservableCollection<SOI_Affiliation>();
        public ObservableCollection<SOI_Affiliation> listFilter = new ObservableCollection<SOI_Affiliation>();
        public ObservableCollection<SOI_Affiliation> listDisplay = new ObservableCollection<SOI_Affiliation>();
        /// <summary>
        /// Maps an account or person Id to its loaded location. It is rebuilt from
        /// listAccountPersonLocation after each load, keeping the first entry per Id, and is used
        /// to attach locations to affiliations and, in LoadAffiliations, to find the centre.
        /// </summary>
        private Dictionary<string, SOI_AccountPersonLocation> mapAccountContactLocation = new Dictionary<string, SOI_AccountPersonLocation>();

        /// <summary>
        /// Custom field filter selections keyed by field; HasCustomFilter reads them, and
        /// IsFilterDefined includes that result.
        /// </summary>
        public ObservableDictionary<string, MyKeyValue> SelectedAffiliationCustomFields { get; } = new ObservableDictionary<string, MyKeyValue>();

        /// <summary>
        /// The "All" entry carries an empty key, so a filter counts as defined only when a real
        /// value is chosen in one of the five picklists or in a custom field.
        /// </summary>
        public bool IsFilterDefined
        { get { return (this.IsFilterRoleDefined || this.IsFilterInfluenceDefined || this.IsFilterRecordTypeDefined || IsFilterRelationshipStrengthDefined || IsFilterTherapeuticAreaDefined || this.HasCustomFilter); } }
        public bool IsFilterRoleDefined
        { get { return this.FilterRole.IsSomething(); } }
        public bool IsFilterInfluenceDefined
        { get { return this.FilterInfluence.IsSomething(); } }
        public bool IsFilterRecordTypeDefined
        { get { return this.FilterRecordType.IsSomething(); } }
        public bool IsFilterRelationshipStrengthDefined
        { get { return this.FilterRelationshipStrength.IsSomething(); } }
        public bool IsFilterTherapeuticAreaDefined
        { get { return this.FilterTherapeuticArea.IsSomething(); } }
        /// <summary>
        /// Each Filter property is the key of the matching selection, or empty when nothing is
        /// selected; the matching IsFilter...Defined property is true when that key is non-empty.
        /// </summary>
        public string FilterRole
        {
            get { return this.SelectedAffiliationRole?.Key ?? string.Empty; }
        }
        public string FilterInfluence
        {
            get { return this.SelectedAffiliationInfluence?.Key ?? string.Empty; }
        }
        public string FilterRecordType
        {
            get { return this.SelectedAccountRecordType?.Key ?? string.Empty; }
        }
        public string FilterRelationshipStrength
        {
            get { return this.SelectedAffiliationRelationshipStrength?.Key ?? string.Empty; }
        }
        public string FilterTherapeuticArea
        {
            get { return this.SelectedAffiliationTherapeuticArea?.Key ?? string.Empty; }
        }
        #endregion

        private bool _isTerritoryToggleChanged;
        public bool IsTerritoryToggleChanged
        {
            get
            {
                return _isTerritoryToggleChanged;
            }
            set
            {
                SetProperty(ref _isTerritoryToggleChanged, value);
            }
        }

        /// <summary>
        /// A custom field filter counts as set only when its selected key is non-empty.
        /// </summary>
        public bool HasCustomFilter
        { get { return this.SelectedAffiliationCustomFields.Any(x => x.Value.Key.IsSomething()); } }

        /// <summary>
        /// Each of the five selection setters raises its IsFilter...Defined, Filter... and
        /// IsFilterDefined names on a real change, because those getters are computed from the
        /// selection.
        /// </summary>
        private MyKeyValue _selectedAffiliationRole;
        public MyKeyValue SelectedAffiliationRole
        {
            get
            {
                return _selectedAffiliationRole;
            }
            set
            {
                if (SetProperty(ref _selectedAffiliationRole, value))
                {
                    RaisePropertyChanged("IsFilterRoleDefined");
                    RaisePropertyChanged("FilterRole");
                    RaisePropertyChanged("IsFilterDefined");
                }
            }
        }

        private MyKeyValue _selectedAffiliationInfluence;
        public MyKeyValue SelectedAffiliationInfluence
        {
            get
            {
                return _selectedAffiliationInfluence;
            }
            set
            {
                if (SetProperty(ref _selectedAffiliationInfluence, value))
                {
                    RaisePropertyChanged("IsFilterInfluenceDefined");
                    RaisePropertyChanged("FilterInfluence");
                    RaisePropertyChanged("IsFilterDefined");
                }
            }
        }

        private MyKeyValue _selectedAccountRecordType;
        public MyKeyValue SelectedAccountRecordType
        {
            get
            {
                return _selectedAccountRecordType;
            }
            set
            {
                if (SetProperty(ref _selectedAccountRecordType, value))
                {
                    RaisePropertyChanged("IsFilterRecordTypeDefined");
                    RaisePropertyChanged("FilterRecordType");
                    RaisePropertyChanged("IsFilterDefined");
                }
            }
        }

        private MyKeyValue _selectedAffiliationRelationshipStrength;
        public MyKeyValue SelectedAffiliationRelationshipStrength
        {
            get
            {
                return _selectedAffiliationRelationshipStrength;
            }
            set
            {
                if (SetProperty(ref _selectedAffiliationRelationshipStrength, value))
                {
                    RaisePropertyChanged("IsFilterRelationshipStrengthDefined");
                    RaisePropertyChanged("FilterRelationshipStrength");
                    RaisePropertyChanged("IsFilterDefined");
                }
            }
        }

        private MyKeyValue _selectedAffiliationTherapeuticArea;
        public MyKeyValue SelectedAffiliationTherapeuticArea
        {
            get
            {
                return _selectedAffiliationTherapeuticArea;
            }
            set
            {
                if (SetProperty(ref _selectedAffiliationTherapeuticArea, value))
                {
                    RaisePropertyChanged("IsFilterTherapeuticAreaDefined");
                    RaisePropertyChanged("FilterTherapeuticArea");
                    RaisePropertyChanged("IsFilterDefined");
                }
            }
        }

        /// <summary>
        /// Read-only and assigned in the constructor. The loads and LoadDisplayData write its
        /// TotalItemCount, and its PageIndex changes drive LoadDisplayData through
        /// OnPagingCtrlVM_PropertyChanged.
        /// </summary>
        private VMPagingCtrl _pagingCtrlVM;
        public VMPagingCtrl PagingCtrlVM
        {
            get
            {
                return _pagingCtrlVM;
            }
        }

        private IGlobalAccountsDataCache _globalAccountDataCache;

        private IJSONDataProvider<MAffiliation> _jsonDataProvider;

        /// <summary>
        /// Fetches global affiliations through the online JSON provider and the database cache
        /// built in the constructor; FetchGlobalAccountDataAsync calls it and Cleanup cancels it.
        /// </summary>
        private IGlobalAccountsDataProvider<MAffiliation> _globalAccountDataProvider;
        private IActivityLogWrapper _activityLogWrapper;
        /// <summary>
        /// The owning control; its RefreshPage is called after each page slice so the view redraws.
        /// </summary>
        private SOI_Control _mySOI;

        /// <summary>
        /// Every service comes from ServiceLocator.Current, so the locator must be configured
        /// before a VMSOI is built. The fetch chain is assembled here: the online JSON provider and
        /// the named database cache are both handed to the global accounts provider together with
        /// the count limit.
        /// </summary>
        public VMSOI(VMPagingCtrl pagingCtrlVM, SOI_Control mySOI)
        {
            ICommFuncCallerEx callerEx = ServiceLocator.Current.GetInstance<ICommFuncCallerEx>();
            IAuthLogger authLogger = ServiceLocator.Current.GetInstance<IAuthLogger>();
            this._activityLogWrapper = ServiceLocator.Current.GetInstance<IActivityLogWrapper>();
            // Global affiliations are cached under the "Affiliations" name and capped at
            // GAB_MAX_AFFILIATION_COUNT entries.
            _globalAccountDataCache = new GlobalAccountsDBCache("Affiliations", authLogger);
            _jsonDataProvider = new OnlineJsonDataProvider<MAffiliation>(callerEx, authLogger, this._activityLogWrapper);
            _globalAccountDataProvider = new GlobalAccountsDataProvider<MAffiliation>(
                _jsonDataProvider, _globalAccountDataCache, _activityLogWrapper, authLogger, this.GAB_MAX_AFFILIATION_COUNT
            );
            _navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
            _mySOI = mySOI;
            _pagingCtrlVM = pagingCtrlVM;
            // This must stay equal to the hard-coded page size of eight in LoadDisplayData and
            // OnPagingCtrlVM_PropertyChanged.
            pagingCtrlVM.NumberOfItemsPerPage = 8;
            // The paging view model holds this handler, and through it this instance, until
            // Cleanup removes the subscription.
            pagingCtrlVM.PropertyChanged += OnPagingCtrlVM_PropertyChanged;
        }

        /// <summary>
        /// Only PageIndex changes trigger a new slice; every other property change of the paging
        /// control is ignored.
        /// </summary>
        void OnPagingCtrlVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PageIndex")
            {
                // The paging control reports a StartIndex, and this converts it back to a page
                // number using the same eight items per page set in the constructor. The two
                // eights must stay equal, or pages will be skipped or overlap.
                this.LoadDisplayData(_pagingCtrlVM.StartIndex / 8);
                _mySOI.RefreshPage();
            }
        }

        /// <summary>
        /// Entry point for local data: LoadAffiliations fills listFull and sets the centre, then
        /// page 0 is built, which also recomputes the total from the filtered count. An empty id
        /// makes LoadAffiliations return early, so page 0 is rebuilt from whatever listFull already
        /// held.
        /// </summary>
        public void Initialize(string acctId)
        {
            LoadAffiliations(acctId);
            this.LoadDisplayData(0);
        }

        /// <summary>
        /// Prepares labels, bookmark state, picklist arrays and filter lists from metadata. The
        /// order matters: the WithAll lists are reset and their first entry selected before any
        /// values are appended. The whole method must run before LoadDisplayData, whose filter
        /// setup reads the selections' keys and index 0 of each WithAll list.
        /// </summary>
        public void InitPicklistValues()
        {
            ShowTerritoryToggle = MetadataProvider.DoesFieldExist("affiliation__v", "to_account_name__v");

            if (ShowTerritoryToggle)
            {
                IsInTerritoryToggleChecked = true;
                IsOutOfTerritoryToggleChecked = true;
            }
            // Replaced with a new collection through the setter, which also raises
            // UserTerritories.
            DataUserTerritories = new ObservableCollection<ITerritoryObject>(RepoTerritory.GetUserTerritories(false));

            HasAccessToAccountRecordType = MetadataProvider.DoesFieldExist("affiliation__v", "to_account_record_type__v");

            // Bookmark
            // Set bookmark state first.
            DescribeObjectResult describeBookmarksResult = MetadataProvider.GetDescribeObjectResult("bookmark__v");
            // The bookmark state is decided before the picklists. ShowBookmark first takes
            // Queryable, but it is then overridden by whether the sphere-of-influence bookmark
            // type exists.
            if (describeBookmarksResult != null)
            {
                ShowBookmark = describeBookmarksResult.Queryable;
                BookmarkEditable = describeBookmarksResult.Editable;
                ObjectType bookMarkType = MetadataProvider.GetObjectTypeByApiName("sphere_of_influence__v", "bookmark__v", ObjectTypeFilter.All);
                if (bookMarkType != null)
                {
                    BookmarkCreatable = bookMarkType.Creatable;
                    BookmarkDeletable = describeBookmarksResult.Deletable;
                    ShowBookmark = true;
                }
                else
                {
                    ShowBookmark = false;
                }
                if (ShowBookmark)
                {
                    LabelBookmark = describeBookmarksResult.Label;
                    // Bookmarks are loaded only when the sphere_of_influence__v bookmark type
                    // exists, because ShowBookmark is false otherwise.
                    GetBookmarks();
                }
            }

            #region Comments,Role,Influence, Relationship strength and Therapeutic area
            //get Role picklist values
            Field fieldObj = MetadataProvider.GetObjectField("role__v", "affiliation__v", true);
            // Only the label is taken here; the role values themselves are read again further
            // down, together with influence.
            LabelRole = (fieldObj == null) ? "Role" : fieldObj.Label;
            //get Influence picklist values
            fieldObj = MetadataProvider.GetObjectField("influence__v", "affiliation__v", true);
            LabelInfluence = (fieldObj == null) ? "Influence" : fieldObj.Label;
            //Get comments picklist
            fieldObj = MetadataProvider.GetObjectField("comments__v", "affiliation__v", true);
            LabelComments = (fieldObj == null) ? "Comments" : fieldObj.Label;
            //get relationship strength
            fieldObj = MetadataProvider.GetObjectField("relationship_strength__v", "affiliation__v", true);
            // A missing relationship strength field hides the column and forbids editing; when the
            // field is present, the column is shown and editing follows the field's Editable flag.
            // The therapeutic area block below follows the same rule.
            if (fieldObj == null)
            {
                LabelRelationshipStrength = "Relationship Strength";
                ShowRelationshipStrength = false;
                RelationshipStrengthEditable = false;
            }
            else
            {
                Affiliation_picklist_RelationshipStrength = fieldObj.ActivePicklistValues.ToArray();
                LabelRelationshipStrength = fieldObj.Label;
                ShowRelationshipStrength = true;
                if (!fieldObj.Editable)
                {
                    RelationshipStrengthEditable = false;
                }
                else
                {
                    RelationshipStrengthEditable = true;
                }
            }
            //get therapeutic area
            fieldObj = MetadataProvider.GetObjectField("therapeutic_area__v", "affiliation__v", true);
            if (fieldObj == null)
            {
                LabelTherapeuticArea = "Therapeutic Area";
                ShowTherapeuticArea = false;
                TherapeuticAreaEditable = false;
            }
            else
            {
                Affiliation_picklist_TherapeuticArea = fieldObj.ActivePicklistValues.ToArray();
                LabelTherapeuticArea = fieldObj.Label;
                ShowTherapeuticArea = true;
                if (!fieldObj.Editable)
                {
                    TherapeuticAreaEditable = false;
                }
                else
                {
                    TherapeuticAreaEditable = true;
                }
            }

            // Cleared here and read by GatherData to add custom fields to the affiliation query;
            // both loads call SOI_Utils.GetCustomFieldsInfo before gathering.
            SOI_Utils.DataAffiliationCustomAttributes.Clear();

            // Role and influence fall back to empty arrays when the field is not described, so
            // their loops below add nothing.
            fieldObj = MetadataProvider.GetObjectField("role__v", "affiliation__v", true);
            if (fieldObj != null)
            {
                Affiliation_picklist_Role = fieldObj.ActivePicklistValues.ToArray();
            }
            else
            {
                Affiliation_picklist_Role = new PicklistEntry[0];
            }

            fieldObj = MetadataProvider.GetObjectField("influence__v", "affiliation__v", true);
            if (fieldObj != null)
            {
                Affiliation_picklist_Influence = fieldObj.ActivePicklistValues.ToArray();
            }
            else
            {
                Affiliation_picklist_Influence = new PicklistEntry[0];
            }

            IsCommentsPicklist = false;
            Affiliation_picklist_comments = new PicklistEntry[0];
            fieldObj = MetadataProvider.GetObjectField("comments__v", "affiliation__v", true);
            // A comments field of any other type leaves the array empty, so
            // DataAffiliationCommentsPicklist ends up empty as well.
            if (fieldObj != null && fieldObj.Type == FieldType.Picklist)
            {
                IsCommentsPicklist = true;
                if (fieldObj.ActivePicklistValues.Any())
                {
                    Affiliation_picklist_comments = fieldObj.ActivePicklistValues.ToArray();
                }
            }
            #endregion

            // Only active account object types are kept, so inactive ones never appear in the
            // record type filter.
            this.ListAccountRecordType.Clear();
            ObjectType[] objectTypes = MetadataProvider.GetObjectTypes("account__v", ObjectTypeFilter.All).ToArray();
            foreach (ObjectType objecttype in objectTypes)
            {
                if (objecttype.Active)
                {
                    this.ListAccountRecordType.Add(objecttype);
                }
            }

            // The plain lists are cleared here and refilled from the arrays below; clearing first
            // keeps a repeated call from duplicating entries.
            DataAffiliationCommentsPicklist.Clear();
            DataAffiliationRole.Clear();
            DataAffiliationInfluence.Clear();
            DataAffiliationRelationshipStrength.Clear();
            if (this.DataAffiliationTherapeuticArea !=null )
            {
                DataAffiliationTherapeuticArea.Clear();
            }
            DataAccountRecordType.Clear();

            SOI_Utils.ResetListWithAll(DataAffiliationRoleWithAll);
            SOI_Utils.ResetListWithAll(DataAffiliationInfluenceWithAll);
            SOI_Utils.ResetListWithAll(DataAccountRecordTypeWithAll);
            SOI_Utils.ResetListWithAll(DataAffiliationRelationshipStrengthWithAll);
            SOI_Utils.ResetListWithAll(DataAffiliationTherapeuticAreaWithAll);

            // Index 0 is assumed to be the "All" entry left by ResetListWithAll, which is why the
            // reset must come before these assignments and before the picklist values are
            // appended.
            SelectedAffiliationRole = DataAffiliationRoleWithAll[0];
            SelectedAffiliationInfluence = DataAffiliationInfluenceWithAll[0];
            SelectedAccountRecordType = DataAccountRecordTypeWithAll[0];
            SelectedAffiliationRelationshipStrength = DataAffiliationRelationshipStrengthWithAll[0];
            SelectedAffiliationTherapeuticArea = DataAffiliationTherapeuticAreaWithAll[0];

            // Comments have no WithAll list and no filter selection; this list only supplies
            // picklist choices.
            foreach (PicklistEntry object_comment in Affiliation_picklist_comments)
            {
                DataAffiliationCommentsPicklist.Add(new MyKeyValue(object_comment.Name, object_comment.Label));
            }

            // Each value goes into both lists as separate MyKeyValue instances, so the plain and
            // WithAll lists never share objects.
            foreach (PicklistEntry object_role in Affiliation_picklist_Role)
            {
                DataAffiliationRole.Add(new MyKeyValue(object_role.Name, object_role.Label));
                DataAffiliationRoleWithAll.Add(new MyKeyValue(object_role.Name, object_role.Label));
            }
            foreach (PicklistEntry object_influence in Affiliation_picklist_Influence)
            {
                DataAffiliationInfluence.Add(new MyKeyValue(object_influence.Name, object_influence.Label));
                DataAffiliationInfluenceWithAll.Add(new MyKeyValue(object_influence.Name, object_influence.Label));
            }

            if (Affiliation_picklist_RelationshipStrength != null)
            {
                foreach (PicklistEntry object_relationshipStrength in Affiliation_picklist_RelationshipStrength)
                {
                    DataAffiliationRelationshipStrength.Add(new MyKeyValue(object_relationshipStrength.Name, object_relationshipStrength.Label));
                    DataAffiliationRelationshipStrengthWithAll.Add(new MyKeyValue(object_relationshipStrength.Name, object_relationshipStrength.Label));
                }
            }

            if (Affiliation_picklist_TherapeuticArea != null)
            {
                // A new collection instance is assigned here, so bindings are notified through the
                // property setter rather than by the clear above.
                DataAffiliationTherapeuticArea = new ObservableCollection<TortenexPicklistEntry>();
                foreach (PicklistEntry object_therapeuticArea in Affiliation_picklist_TherapeuticArea)
                {
                    // The entry constructor takes the label first and the name second, the reverse
                    // of MyKeyValue; the WithAll entry is keyed on the name.
                    DataAffiliationTherapeuticArea.Add(new TortenexPicklistEntry(object_therapeuticArea.Label, object_therapeuticArea.Name, false));
                    DataAffiliationTherapeuticAreaWithAll.Add(new MyKeyValue(object_therapeuticArea.Name, object_therapeuticArea.Label));
                }
            }

            // Record types are keyed by object type Id, so the record type filter compares ids
            // such as an account's object_type__v.
            foreach (ObjectType recordType in ListAccountRecordType)
            {
                DataAccountRecordType.Add(new MyKeyValue(recordType.Id, recordType.Label));
                DataAccountRecordTypeWithAll.Add(new MyKeyValue(recordType.Id, recordType.Label));
            }
        }

        /// <summary>
        /// Reloads the bookmarks of the sphere_of_influence__v type. If that type id is empty, the
        /// method returns before clearing anything, so the previous list and selection remain.
        /// </summary>
        public void GetBookmarks()
        {
            string type_id = MetadataProvider.GetObjectTypeIdByApi("sphere_of_influence__v", "bookmark__v");
            if (!string.IsNullOrEmpty(type_id))
            {
                this.DataBookmarks.Clear();
                IDataService svc = DataServiceFactory.GetInstance();
                svc.ObjectName = "bookmark__v";
                // Only these five fields are read for each bookmark.
                svc.SelectFields = new HashSet<string>
                {
                    "id",
                    "ownerid__v",
                    "name__v",
                    "object_type__v",
                    "filter_criteria__v",
                };
                // The type id sits inside a quoted literal after EscapeSqlValue has doubled any
                // single quote in it.
                svc.WhereClause = "object_type__v = '" + EscapeSqlValue(type_id) + "'";
                svc.Execute();

                // The None entry is always added first and becomes the selection, so index 0 means
                // no bookmark is selected. OrderBy never returns null, so the null check always
                // passes.
                var list = svc.GetSObjects().Select(x => x as MBookmark).ToList().OrderBy(x => x.name__v);
                if (list != null)
                {
                    MBookmark none = new MBookmark()
                    {
                        name__v = this.NoneText,
                    };
                    this.DataBookmarks.Add(this.SelectedBookmark = none);
                    // The real bookmarks follow None in ascending name__v order.
                    foreach (MBookmark bookmark in list)
                    {
                        this.DataBookmarks.Add(bookmark);
                    }
                }
            }
        }

        /// <summary>
        /// Reloads the list first so that a bookmark just saved appears in it. With no match,
        /// SelectedBookmark stays on the None entry GetBookmarks selected, or on the old selection
        /// if the bookmark type was missing.
        /// </summary>
        public void SelectNewBookmark(string bookMarkName)
        {
            GetBookmarks();
            if (this.DataBookmarks.Count > 0)
            {
                for (int i = 0; i < this.DataBookmarks.Count; i++)
                {
                    // Takes the first bookmark whose name matches exactly. When names are
                    // duplicated, a later one with the same name is never selected.
                    if (this.DataBookmarks[i].name__v.Equals(bookMarkName))
                    {
                        this.SelectedBookmark = this.DataBookmarks[i];
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Entry point for global data. It works from the result kept by the last Success or
        /// Incomplete FetchGlobalAccountDataAsync, so that call should complete first; page 0 is
        /// built afterwards.
        /// </summary>
        public void InitializeGlobalAccountData(SOI_Affiliation affiliation)
        {
            this.LoadGlobalAccountData(affiliation);
            this.LoadDisplayData(0);
        }

        /// <summary>
        /// Rebuilds listFull for a centre taken from the affiliation's to_account__v. Local
        /// affiliations of that account are merged with the kept fetch result, targets are looked
        /// up locally, unresolved account targets are marked out of territory, and the list is
        /// sorted by Name. Persons are not loaded on this path, so only account targets are kept. A
        /// missing centre id returns before anything is cleared.
        /// </summary>
        private void LoadGlobalAccountData(SOI_Affiliation mainAffiliation)
        {
            string mainAccountId = mainAffiliation?.Affiliation?.to_account__v;
            if (string.IsNullOrEmpty(mainAccountId))
            {
                return;
            }

            // The centre's own id is in the set so that its location is loaded together with the
            // targets.
            HashSet<string> accountIds = new HashSet<string> { mainAccountId };
            this.listFull.Clear();

            // Custom field info is gathered before the query so that GatherData can include those
            // fields.
            SOI_Utils.GetCustomFieldsInfo(MetadataProvider.GetDefaultObjectTypeId("affiliation__v", false));
            List<MAffiliation> mainAccountAffiliation = this.GetAffiliationDataFromAccount(mainAccountId);

            // The cached fetch result is only written by FetchGlobalAccountDataAsync on Success or
            // Incomplete, so it may still belong to an earlier fetch. When it is null, only the
            // main account's location gets loaded and the list stays empty.
            if (this._globalAccountDataFetchResult != null)
            {
                List<MAffiliation> filteredDataFetchResult;
                if (mainAccountAffiliation != null && mainAccountAffiliation.Any())
                {
                    // Starts from the local affiliations keyed by id, then lets each fetched
                    // global affiliation overwrite any local one with the same id. The result
                    // holds one entry per id, and where both sides have it the fetched copy wins.
                    // ToDictionary throws if the local list itself contains a duplicate id.
                    Dictionary<string, MAffiliation> deDupedDataFetchResult = mainAccountAffiliation.ToDictionary(a => a.id, a => a);
                    foreach (MAffiliation affiliation in this._globalAccountDataFetchResult)
                    {
                        deDupedDataFetchResult[affiliation.id] = affiliation;
                    }
                    filteredDataFetchResult = deDupedDataFetchResult.Values.ToList();
                }
                else
                {
                    // With no local affiliations the fetch result is used as it is, without
                    // de-duplication.
                    filteredDataFetchResult = this._globalAccountDataFetchResult;
                }
                // Affiliations with a blank target account are skipped; a target shared by several
                // affiliations appears once in the id set.
                foreach (MAffiliation fetchedAffiliation in filteredDataFetchResult.Where(affiliation => !string.IsNullOrWhiteSpace(affiliation.to_account__v)))
                {
                    accountIds.Add(fetchedAffiliation.to_account__v);
                    this.listFull.Add(new SOI_Affiliation(fetchedAffiliation, this));
                }
            }

            // A new list is started so that locations from an earlier load are not mixed in.
            this.listAccountPersonLocation = new List<SOI_AccountPersonLocation>();
            this.LoadAccountLocation(accountIds);

            this.mapAccountContactLocation.Clear();
            foreach (SOI_AccountPersonLocation item in this.listAccountPersonLocation)
            {
                // The first location for an id wins. The account and person queries can both
                // produce entries, and later duplicates are ignored.
                if (!this.mapAccountContactLocation.ContainsKey(item.Id))
                {
                    this.mapAccountContactLocation.Add(item.Id, item);
                }
            }
            // Walks the list backwards so that RemoveAt does not shift the indexes of items not
            // yet visited. An affiliation whose target account was not loaded locally is kept and
            // marked out of territory. One with no target account at all is dropped.
            for (int i = this.listFull.Count - 1; i >= 0; i--)
            {
                string id = string.Empty;
                SOI_Affiliation item = this.listFull[i];
                if (!string.IsNullOrEmpty(item.Affiliation.to_account__v))
                {
                    id = item.Affiliation.to_account__v;
                }
                SOI_AccountPersonLocation personLocation;
                if (this.mapAccountContactLocation.TryGetValue(id, out personLocation))
                {
                    // A found location also copies HasRelatedAccounts onto the row when it holds
                    // an account.
                    item.AccountPersonLocation = personLocation;
                    if (personLocation.Account != null)
                    {
                        item.HasRelatedAccounts = personLocation.Account.HasRelatedAccounts;
                    }
                }
                else if (!string.IsNullOrEmpty(item.Affiliation.to_account__v))
                {
                    item.IsOutofTerritory = true;
                }
                else
                {
                    this.listFull.RemoveAt(i);
                }
            }

            IOrderedEnumerable<SOI_Affiliation> list = this.listFull.OrderBy(x => x.Name);
            // Replaces the collection instance rather than sorting it in place, so any binding or
            // handler holding the old listFull reference keeps the unsorted list.
            this.listFull = new ObservableCollection<SOI_Affiliation>(list);

            // MainAccount becomes the given affiliation rather than a location from the map. Its
            // setter then recomputes action visibility, and WriteCenterAccountToActivityLog reads
            // the id from the affiliation's to_account__v.
            this.MainAccount = mainAffiliation;
            // This total counts all kept affiliations; the following LoadDisplayData(0) replaces
            // it with the filtered count.
            this.PagingCtrlVM.TotalItemCount = this.listFull.Count;
        }

        /// <summary>
        /// IndexSet is a zero-based page number. Every call rebuilds listFilter from listFull, so a
        /// changed filter takes effect on the next call; it then copies one page into listDisplay
        /// and logs the centre. An empty listFull returns before the total is updated or the log is
        /// written.
        /// </summary>
        public void LoadDisplayData(int IndexSet)
        {
            this.listFilter.Clear();
            this.listDisplay.Clear();
            // Runs before the empty-list return so that a stale picklist selection is reset to
            // "All" even when there are no affiliations.
            this.SetupPickListFilters(this.listFull);
            if (this.listFull.Count == 0)
            {
                return;
            }
            foreach (var item in this.listFull)
            {
                // Each affiliation was built with a reference to this view model and decides
                // FilterPassed itself.
                if (item.FilterPassed)
                {
                    this.listFilter.Add(item);
                }
            }

            // Slices one page of eight out of the filtered list. For example, page index 2 gives
            // start 16 and end 24; if only 20 items pass the filter, end is clamped to 20 and the
            // page shows four items. A start past the end of the list leaves the page empty
            // without throwing.
            var start = IndexSet * 8;
            var end = start + 8;
            if (end > this.listFilter.Count)
            {
                end = this.listFilter.Count;
            }
            for (int i = start; i < end; i++)
            {
                this.listDisplay.Add(this.listFilter[i]);
            }

            // Only the first page recalculates the total from the filtered count. On any later
            // page the total stays at its last value, so the number of pages does not change while
            // the user moves through them.
            if (IndexSet == 0)
            {
                this.PagingCtrlVM.TotalItemCount = this.listFilter.Count;
            }

            // Called on every non-empty page build, so moving between pages writes the log entry
            // again.
            this.WriteCenterAccountToActivityLog();
        }

        /// <summary>
        /// Writes one activity log line naming the centre, for example "Centered Internal Acct A1"
        /// for an in-territory account with id A1; the word is External when the centre is out of
        /// territory.
        /// </summary>
        private void WriteCenterAccountToActivityLog()
        {
            if (this.MainAccount == null)
            {
                return;
            }

            // Only an account with a resolvable id is logged. Person centres and empty ids are
            // skipped by the return below.
            string accountType = this.MainAccount.IsOutofTerritory ? "External" : "Internal";
            string accountId = string.Empty;
            SOI_AccountPersonLocation mainAccLocation = this.MainAccount as SOI_AccountPersonLocation;
            if (mainAccLocation != null)
            {
                // A location holding a person gives an empty id here, which ends the method
                // without logging.
                accountId = mainAccLocation.IsAccount ? mainAccLocation.Account.id : string.Empty;
            }
            else
            {
                SOI_Affiliation mainAffiliation = this.MainAccount as SOI_Affiliation;
                if (mainAffiliation != null)
                {
                    accountId = mainAffiliation?.Affiliation?.to_account__v;
                }
            }

            if (string.IsNullOrEmpty(accountId))
            {
                return;
            }
            this._activityLogWrapper.WriteToActivityLog("GlobalAccountBrowse", "SOI",
            "Centered " + accountType + " Acct " + accountId, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
        }

        private bool _isGlobalAccountDataFetchActive;
        /// <summary>
        /// Busy flag: true from the start of FetchGlobalAccountDataAsync until its await returns.
        /// </summary>
        public bool IsGlobalAccountDataFetchActive
        {
            get
            {
                return this._isGlobalAccountDataFetchActive;
            }
            set
            {
                this.SetProperty(ref this._isGlobalAccountDataFetchActive, value);
            }
        }

        /// <summary>
        /// Returns null rather than an empty list when the current page has no out-of-territory
        /// rows.
        /// </summary>
        private List<string> GetVisibleGlobalAccountIds()
        {
            // Collects the to_account__v of each out-of-territory row on the current page, in
            // display order.
            if (this.listDisplay != null)
            {
                if (this.listDisplay.Count(a => a.IsOutofTerritory) > 0)
                {
                    return this.listDisplay.Where(a => a.IsOutofTerritory).Select((a) => a.Affiliation.to_account__v).ToList();
                }
            }
            return null;
        }

        /// <summary>
        /// The last fetch result with status Success or Incomplete, kept across fetches;
        /// LoadGlobalAccountData reads it, and a later failed fetch does not clear it.
        /// </summary>
        private List<MAffiliation> _globalAccountDataFetchResult;

        /// <summary>
        /// Asks the global provider for the affiliations of the given account and returns its
        /// status, leaving the caller to decide whether to call InitializeGlobalAccountData.
        /// </summary>
        public async Task<DataFetchStatus> FetchGlobalAccountDataAsync(string globalAccountId)
        {
            this.IsGlobalAccountDataFetchActive = true;
            // The busy flag is cleared only when the await completes. If FetchAsync throws, the
            // flag stays true and the cached result is unchanged.
            var (status, affiliations) = await this._globalAccountDataProvider.FetchAsync(globalAccountId);
            // An Incomplete result is kept as well, presumably capped by GAB_MAX_AFFILIATION_COUNT
            // in the provider. Any other status leaves the earlier result in place.
            if ((status == DataFetchStatus.Success) || (status == DataFetchStatus.Incomplete))
            {
                this._globalAccountDataFetchResult = affiliations;
            }
            this.IsGlobalAccountDataFetchActive = false;
            return status;
        }

        /// <summary>
        /// Snapshots the centre and hands its Id to AccountSunrisebar. When MainAccount is set but
        /// is not a location, both become null.
        /// </summary>
        public void SetOriginalMainAccount()
        {
            if (this.MainAccount != null)
            {
                this.OriginalMainAccount = this.GetMainAccountPersonLocation();
                this.AccountSunrisebar.AccountId = this.GetMainAccountPersonLocation()?.Id;
            }
        }

        /// <summary>
        /// Saves an existing bookmark through a fresh data service, with the four fields as its
        /// select fields. Auto-send is triggered after the save and the merge status is then
        /// restored from the navigation helper; a null bookmark leaves everything untouched.
        /// </summary>
        internal void SaveBookmark(MBookmark bookMark)
        {
            if (bookMark != null)
            {
                // Merge is switched off around the save, then restored from the navigation helper.
                CommonServiceLocator.ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false);

                DataService svcBookmark = new DataService();
                svcBookmark.ObjectName = "bookmark__v";
                svcBookmark.SelectFields = new HashSet<string>()
            {
                    "ownerid__v",
                    "object_type__v",
                    "filter_criteria__v",
                    "name__v"
            };
                svcBookmark.Save(bookMark);

                RealTimeSyncUtils.TriggerAutoSend();
                CommonServiceLocator.ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(CommonServiceLocator.ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());
            }
        }

        /// <summary>
        /// Creates a new SOI Affiliation in memory
        /// </summary>
        /// <param name="affiliationId"></param>
        /// <returns></returns>
        public SOI_Affiliation CreateSOI_Affiliaiton(string affiliationId)
        {
            // The new affiliation runs from the centre location's Id to affiliationId; when the
            // centre is not a location, the from id is null. An empty affiliationId makes
            // CreateAffiliation return null, which is passed on here.
            MAffiliation newAffiliation = this.CreateAffiliation(this.GetMainAccountPersonLocation()?.Id, affiliationId);

            if (newAffiliation == null)
            {
                return null;
            }

            return new SOI_Affiliation(newAffiliation, this);
        }

        /// <summary>
        /// Checks metadata permission only; IsAddNewEnabled adds the requirement of an in-territory
        /// centre.
        /// </summary>
        public bool IsAbleToAdd
        {
            get
            {
                return MetadataProvider.CanCreate("affiliation__v");
            }
        }

        public bool IsAddNewEnabled
        {
            get
            {
                // Affiliations can only be added under a centre account that is within territory.
                if (this.MainAccount != null && !this.MainAccount.IsOutofTerritory)
                {
                    return true;
                }
                return false;
            }
        }

        public bool IsAbleToDelete
        {
            get
            {
                // Deleting, like editing, is never allowed for an out-of-territory selection,
                // regardless of metadata permission.
                return MetadataProvider.CanDelete("affiliation__v") && !this.IsSelectedOutOfTerritory;
            }
        }

        private bool _isSelectedOutOfTerritory;
        /// <summary>
        /// On a real change the dependent names are raised once, and they are raised again below on
        /// every assignment, so even assigning the same value refreshes the delete and edit
        /// permissions, which also read metadata.
        /// </summary>
        public bool IsSelectedOutOfTerritory
        {
            get
            {
                return this._isSelectedOutOfTerritory;
            }
            set
            {
                if (this.SetProperty(ref this._isSelectedOutOfTerritory, value))
                {
                    this.RaisePropertyChanged("IsAbleToDelete");
                    this.RaisePropertyChanged("IsAbleToEdit");
                }
                this.RaisePropertyChanged("IsSelectedOutOfTerritory");
                this.RaisePropertyChanged("IsAbleToDelete");
                this.RaisePropertyChanged("IsAbleToEdit");
            }
        }

        /// <summary>
        /// Like IsAbleToDelete: requires metadata update permission and is never true for an
        /// out-of-territory selection.
        /// </summary>
        public bool IsAbleToEdit
        {
            get
            {
                return MetadataProvider.CanUpdate("affiliation__v") && !this.IsSelectedOutOfTerritory;
            }
        }

        private string _bookMarkFilterCriteria;
        /// <summary>
        /// Filter criteria text set from outside this class; CreateNewBookmark saves nothing while
        /// it is empty.
        /// </summary>
        public string BookMarkFilterCriteria
        {
            get { return this._bookMarkFilterCriteria; }
            set { this.SetProperty(ref this._bookMarkFilterCriteria, value); }
        }

        /// <summary>
        /// Updates the row-level actions for the selected affiliation. Worked case: an in-territory
        /// account row with a loaded account, a creatable call2__v and a default call type gets the
        /// call button, and also the media button when VMCLM.IsClmEnabled() is true. A person row,
        /// an out-of-territory row or a null selection gets neither.
        /// </summary>
        public void SetSelectedContent(SOI_Affiliation soiAffi)
        {
            bool btnCallStatus = false;
            if (soiAffi != null)
            {
                // The call button is offered only for an in-territory account that has a loaded
                // account record and a default call type. A null selection leaves
                // IsSelectedOutOfTerritory unchanged.
                if (soiAffi.IsAccount && !soiAffi.IsOutofTerritory && soiAffi.AccountPersonLocation != null && soiAffi.AccountPersonLocation.Account != null)
                {
                    bool isCallCreatable = MetadataProvider.GetDescribeObjectResult("call2__v").Creatable;
                    string callObjectTypeId = MetadataProvider.GetDefaultCallObjectTypeId(soiAffi.AccountPersonLocation.Account.object_type__v);
                    if (isCallCreatable && callObjectTypeId != null)
                    {
                        btnCallStatus = true;
                    }
                    else
                    {
                        btnCallStatus = false;
                    }
                }
                else
                {
                    btnCallStatus = false;
                }

                if (soiAffi.IsOutofTerritory)
                {
                    IsSelectedOutOfTerritory = true;
                }
                else
                {
                    IsSelectedOutOfTerritory = false;
                }
            }
            this.IsAbleToShowCallBtn = btnCallStatus;
            // A bitwise & on two bools gives the same result as && here, but both sides are always
            // evaluated.
            this.IsAbleToShowMediaBtn = VMCLM.IsClmEnabled() & btnCallStatus;
        }

        /// <summary>
        /// Deletes the bookmark row directly in the local database under the pooled connection's
        /// lock, with the id bound as a parameter, then reloads the list after the lock is
        /// released. A null id takes the single-column branch and binds NULL, which matches no row.
        /// </summary>
        internal void DeleteBookmark(string id)
        {
            SQLiteConnectionWithLock connection = DbFunc.NewPooledConn;
            using (connection.Lock())
            {
                try
                {
                    SQLiteCommand queryBookMark = connection.CreateCommand();
                    // Ids longer than 20 characters may be mobile ids, so they are matched against
                    // both columns, but only when mobile_id__v exists on bookmark__v. Delete
                    // failures are logged and swallowed, and the bookmark list is reloaded either
                    // way.
                    if (!string.IsNullOrEmpty(id) && id.Length > 20 && MetadataProvider.DoesFieldExist("bookmark__v", "mobile_id__v"))
                    {
                        queryBookMark.CommandText = "Delete from bookmark__v Where id = ? or mobile_id__v = ?";
                        queryBookMark.Bind(id);
                        queryBookMark.Bind(id);
                    }
                    else
                    {
                        queryBookMark.CommandText = "Delete from bookmark__v Where id = ?";
                        queryBookMark.Bind(id);
                    }
                    Logger.Info("SQL", queryBookMark.CommandText);
                    queryBookMark.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    Logger.Error("DeleteBookmark method in VMSOI", ex.Message);
                }
            }
            this.GetBookmarks();
        }

        /// <summary>
        /// Builds an unsaved affiliation model through the view model builder in edit state and
        /// fills in both ends, parent__v true, empty comments and disable_trigger__v true. An empty
        /// target id returns null before anything is built.
        /// </summary>
        private MAffiliation CreateAffiliation(string fromId, string toId)
        {
            if (string.IsNullOrEmpty(toId))
            {
                return null;
            }

            var viewModelState = new Dictionary<string, object>
            {
                {
                    "ObjectName", "affiliation__v"
                }
            };

            // The builder is assumed to return an affiliation model. A null model or another type
            // would throw on the next line.
            MAffiliation affiliation = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(null, "affiliation__v", null, eObjectState.EDIT, viewModelState).Model as MAffiliation;
            affiliation.from_account__v = fromId;
            affiliation.to_account__v = toId;
            affiliation.parent__v = true;
            affiliation.comments__v = string.Empty;
            affiliation.disable_trigger__v = true;

            return affiliation;
        }

        /// <summary>
        /// base.Cleanup runs first; then the paging subscription is removed and the provider's
        /// fetch is cancelled.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            this.PagingCtrlVM.PropertyChanged -= OnPagingCtrlVM_PropertyChanged;
            // Unsubscribes from paging and cancels any fetch still in progress, so no page change
            // or fetch result reaches this instance after cleanup.
            this._globalAccountDataProvider.CancelDataFetch();
        }

        /// <summary>
        /// Rebuilds listFull from the local store for the centre account acctId. Worked case: with
        /// the toggle shown, an affiliation to a locally loaded account B gets B's location, one to
        /// an account C that was not loaded is kept as out of territory, and one to a person P that
        /// was not loaded is dropped; with the toggle hidden, C is dropped too. An empty id returns
        /// before anything is cleared.
        /// </summary>
        public void LoadAffiliations(string acctId)
        {
            if (string.IsNullOrEmpty(acctId))
            {
                return;
            }

            // create a list of account IDs
            HashSet<string> accountIDs = new HashSet<string>();
            // for person
            HashSet<string> personIDs = new HashSet<string>();
            // add parent account
            accountIDs.Add(acctId);
            this.listFull.Clear();

            SOI_Utils.GetCustomFieldsInfo(MetadataProvider.GetDefaultObjectTypeId("affiliation__v", false));
            // start gathering all the affiliations
            foreach (MAffiliation aff in this.GetAffiliationDataFromAccount(acctId))
            {
                // An affiliation with both targets set is treated as an account affiliation; one
                // with neither target is never added.
                if (!string.IsNullOrWhiteSpace(aff.to_account__v))
                {
                    accountIDs.Add(aff.to_account__v);

                    SOI_Affiliation sa = new SOI_Affiliation(aff, this);
                    listFull.Add(sa);
                }
                else if (!string.IsNullOrWhiteSpace(aff.to_person__v))
                {
                    personIDs.Add(aff.to_person__v);

                    SOI_Affiliation sa = new SOI_Affiliation(aff, this);
                    listFull.Add(sa);
                }
            }

            // The badge count is the number of kept affiliations, taken before any are dropped for
            // having no local record.
            if (SOI_Utils.CountBageEditable)
            {
                this.UpdateCountBadgeInAffiliations(acctId, this.listFull.Count);
            }

            this.listAccountPersonLocation = new List<SOI_AccountPersonLocation>();
            // The centre id is in accountIDs, so the centre's location is loaded too and can
            // become MainAccount below.
            this.LoadAccountLocation(accountIDs);
            this.LoadPerson(personIDs);

            this.mapAccountContactLocation.Clear();
            foreach (SOI_AccountPersonLocation item in this.listAccountPersonLocation)
            {
                if (!this.mapAccountContactLocation.ContainsKey(item.Id))
                {
                    this.mapAccountContactLocation.Add(item.Id, item);
                }
            }
            SOI_AccountPersonLocation location = null;
            // Iterates in reverse so removals do not disturb the indexes still to be visited. A
            // target with no loaded local record is dropped when the territory toggle is hidden.
            // When the toggle is shown, an account target becomes out of territory and a person
            // target is dropped.
            for (int i = this.listFull.Count - 1; i >= 0; i--)
            {
                string id = string.Empty;
                SOI_Affiliation item = this.listFull[i];
                if (!string.IsNullOrEmpty(item.Affiliation.to_account__v))
                {
                    id = item.Affiliation.to_account__v;
                }
                else if (!string.IsNullOrEmpty(item.Affiliation.to_person__v))
                {
                    id = item.Affiliation.to_person__v;
                }
                // The lookup key is the account target when present, otherwise the person target.
                if (this.mapAccountContactLocation.TryGetValue(id, out location))
                {
                    item.AccountPersonLocation = location;
                    if (location.Account != null)
                    {
                        item.HasRelatedAccounts = location.Account.HasRelatedAccounts;
                    }
                }
                else if (!this.ShowTerritoryToggle)
                {
                    this.listFull.RemoveAt(i);
                }
                else if (!string.IsNullOrEmpty(item.Affiliation.to_account__v))
                {
                    item.IsOutofTerritory = true;
                }
                else
                {
                    this.listFull.RemoveAt(i);
                }
            }

            IOrderedEnumerable<SOI_Affiliation> list = this.listFull.OrderBy(x => x.Name);
            // This creates a new collection instance, so earlier references to listFull no longer
            // see its contents.
            this.listFull = new ObservableCollection<SOI_Affiliation>(list);

            // MainAccount is only assigned when the centre account itself was loaded. If it was
            // not, the previous MainAccount is left in place.
            if (this.mapAccountContactLocation.ContainsKey(acctId))
                this.MainAccount = this.mapAccountContactLocation[acctId];
            // Counts all kept affiliations; the following LoadDisplayData(0) replaces it with the
            // filtered count.
            this.PagingCtrlVM.TotalItemCount = this.listFull.Count;
        }

        /// <summary>
        /// Gets all of the account's affiliations
        /// </summary>
        /// <param name="id"></param>
        /// <param name="isAccount"></param>
        /// <returns></returns>
        private List<MAffiliation> GatherData(string id, bool isAccount)
        {
            if (string.IsNullOrEmpty(id))
            {
                return new List<MAffiliation>();
            }

            // Reads the affiliations that leave id and excludes links back to itself; isAccount
            // chooses between from_account__v and from_person__v, and an empty id has already
            // returned an empty list without querying. The select list is the fixed fields plus
            // any custom attribute fields collected in SOI_Utils.
            IDataService svc = DataServiceFactory.GetInstance();
            svc.ObjectName = "affiliation__v";
            svc.SelectFields = new HashSet<string>()
            {
                "from_account__v",
                "from_person__v",
                "to_account__v",
                "to_person__v",
                "role__v",
                "influence__v",
                "comments__v",
                "relationship_strength__v",
                "therapeutic_area__v",
                "to_account_name__v",
                "to_account_identifier__v",
                "to_account_record_type__v",
                "to_account_affiliation_count__v",
                "parent__v",
            };

            if( SOI_Utils.DataAffiliationCustomAttributes?.Count > 0 )
            {
                HashSet<string> additionalFields = new HashSet<string>();
                foreach( SOI_Affiliation_CustomAttribute attr in SOI_Utils.DataAffiliationCustomAttributes )
                {
                    additionalFields.Add( attr.fieldName );
                }
                svc.SelectFields.UnionWith(additionalFields);
            }

            string safeId = EscapeSqlValue(id);
            string whereClause = string.Empty;
            if (isAccount)
            {
                // Looks the account up to learn whether it also has a mobile id. Worked case: id X
                // with mobile id M matches from_account__v X or M and excludes to_account__v X and
                // M; an account without a mobile id, or one not found, matches only the given id.
                SObject acctSObj = DataServiceUtils.GetObjectFromId("account__v", id, new List<string>() { "id", "mobile_id__v" });
                if (acctSObj != null)
                {
                    // An account with a mobile id can be referenced by either id, so both are
                    // matched on from_account__v. Self-links under either id are excluded.
                    if (string.IsNullOrEmpty(acctSObj.mobile_id__v))
                    {
                        whereClause = $" from_account__v='{safeId}' and to_account__v!='{safeId}'";
                    }
                    else
                    {
                        string safeAcctId = EscapeSqlValue(acctSObj.id);
                        string safeMobileId = EscapeSqlValue(acctSObj.mobile_id__v);
                        whereClause = $" (from_account__v='{safeAcctId}' or from_account__v='{safeMobileId}') and" +
                                    $" (to_account__v!='{safeAcctId}' and to_account__v!='{safeMobileId}')";
                    }
                }
                else
                {
                    whereClause = $" from_account__v='{safeId}' and to_account__v!='{safeId}'";
                }

                svc.WhereClause = whereClause;
            }
            else
            {
                svc.WhereClause = $" from_person__v='{safeId}' and to_person__v!='{safeId}'";
            }


            svc.Execute();

            // OfType drops any row that was not materialised as MAffiliation instead of failing a
            // cast.
            return svc.GetSObjects().OfType<MAffiliation>().ToList();
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal. For example,
        /// O'Neil becomes O''Neil. A null value stays null.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Requires a non-empty BookMarkFilterCriteria. After the save, the list is reloaded and
        /// the new name selected, and the selection's index is sent in the message.
        /// </summary>
        internal void CreateNewBookmark(string bookmarkName)
        {
            if (!string.IsNullOrEmpty(this.BookMarkFilterCriteria))
            {
                this.CreateBookmark(bookmarkName, this.BookMarkFilterCriteria);
                this.SelectNewBookmark(bookmarkName);
                // Sends the list index of the new bookmark. If the selection was not found, the
                // None entry stays selected and its index, 0, is sent.
                NewSOIBookmarkCreatedMessage.Send(new IntMessage(this.DataBookmarks.IndexOf(this.SelectedBookmark)));
            }
        }

        /// <summary>
        /// Always queries with isAccount true.
        /// </summary>
        private List<MAffiliation> GetAffiliationDataFromAccount(string acctId)
        {
            return this.GatherData(acctId, true);
        }

        /// <summary>
        /// Creates a bookmark of the creatable sphere_of_influence__v type through the view model
        /// builder, owned by the current user when user info is available, and saves it through the
        /// builder's data service. An empty name or criteria, a missing type, or a model of another
        /// type returns false without saving.
        /// </summary>
        private bool CreateBookmark(string bookmarkName, string filterCriteria)
        {
            bool bookMarkSaved = false;
            // Merge is switched off during the save and afterwards restored from the current
            // navigation state, whether or not the save succeeded. Auto-send is triggered only on
            // success.
            CommonServiceLocator.ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false);
            if (!string.IsNullOrEmpty(bookmarkName) && !string.IsNullOrEmpty(filterCriteria))
            {
                string type_id = MetadataProvider.GetObjectTypeIdByApi("sphere_of_influence__v", "bookmark__v", ObjectTypeFilter.Creatable);
                if (!string.IsNullOrEmpty(type_id))
                {
                    var result = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(null, "bookmark__v", type_id, eObjectState.EDIT,
                                                                                                        null);

                    if (result != null && result.Model != null && result.Model is MBookmark)
                    {
                        MBookmark bookmark = result.Model as MBookmark;
                        if (MetadataProvider.GetUserInfo() != null)
                        {
                            bookmark.ownerid__v = MetadataProvider.GetUserInfo().userId;
                        }
                        bookmark.object_type__v = type_id;
                        bookmark.name__v = bookmarkName;
                        bookmark.filter_criteria__v = filterCriteria;
                        var fields = new HashSet<string>
                        {
                            "ownerid__v",
                            "object_type__v",
                            "filter_criteria__v",
                            "name__v",
                        };
                        // The four fields just set are added to the data service's select fields
                        // so that they are part of the save.
                        result.DataSvc.SelectFields.UnionWith(fields);

                        bookMarkSaved = result.DataSvc.Save(bookmark);
                    }
                }
            }

            if (bookMarkSaved)
            {
                RealTimeSyncUtils.TriggerAutoSend();
            }

            CommonServiceLocator.ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(CommonServiceLocator.ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());

            return bookMarkSaved;
        }

        /// <summary>
        /// Loads the accounts for the given ids into listAccountPersonLocation and uses their
        /// tsf__v child rows to pick a preferred location name. Each property declared on MAccount
        /// itself is selected by name, so adding such a property adds a column to the query.
        /// </summary>
        private void LoadAccountLocation(ISet<string> ids)
        {
            // A null result means the id set gave nothing to query, and the method returns before
            // building a query.
            string ids_str = ids.ToCommaSeperated();
            if (ids_str == null)
            {
                return;
            }

            IDataService svc = DataServiceFactory.GetInstance();
            svc.ObjectName = "account__v";
            svc.SelectFields = new HashSet<string>();
            foreach (PropertyInfo prop in typeof(MAccount).GetTypeInfo().DeclaredProperties)
            {
                svc.SelectFields.Add(prop.Name);
            }
            if (MetadataProvider.GetObjectField("mobile_id__v", "account__v") != null)
            {
                // Ids longer than 20 characters are treated as mobile ids, so they are also
                // matched against mobile_id__v. DeleteBookmark uses the same length rule.
                if (ids.Any(x => x != null && x.Length > 20))
                {
                    // Worked case: ids A and M, where only M is longer than 20 characters, give id
                    // in the list of both and mobile_id__v in a list holding M alone.
                    string mobile_ids = ids.Where(x => x != null && x.Length > 20).ToCommaSeperated();

                    svc.WhereClause = $" id in {ids_str}" +
                            $" OR mobile_id__v in {mobile_ids}";
                }
                else
                {
                    svc.WhereClause = " id in " + ids_str;
                }
            }
            else
            {
                svc.WhereClause = " id in " + ids_str;
            }
            // The child-account relation is added only once per service instance, and only when
            // the child_account__v object is described.
            if ((MetadataProvider.GetDescribeObjectResult("child_account__v") != null) && (svc.GetChild("parent_account__vr") == null))
            {
                var svc_CHA = DataServiceFactory.GetInstance();
                svc_CHA.ObjectName = "child_account__v";
                svc_CHA.SelectFields = new HashSet<string>()
                {
                    "id",
                };
                svc.AddChild("parent_account__vr", svc_CHA);
            }

            // The tsf__v child rows are limited to the user's territories: one territory uses an
            // escaped equality match, several use an in list built by ToCommaSeperated.
            IDataService svc_TSF = DataServiceFactory.GetInstance();
            svc_TSF.ObjectName = "tsf__v";
            svc_TSF.SelectFields = new HashSet<string>()
            {
                "preferred_account__v",
                "modified_date__v",
            };
            svc.AddChild("tsf__vr", svc_TSF);
            HashSet<string> territories = new HashSet<string>();
            foreach (var user_tsf in RepoTerritory.GetUserTerritories(false))
            {
                territories.Add(user_tsf.Name);
            }
            // With no user territories no filter is set, so the tsf child query returns rows for
            // every territory.
            if (territories.Count == 1)
            {
                svc_TSF.WhereClause = "territory_name__v = '" +
                            EscapeSqlValue(territories.ElementAt(0)) + "'";
            }
            else if (territories.Count > 1)
            {
                svc_TSF.WhereClause = "territory_name__v in " +
                    territories.ToCommaSeperated();
            }

            svc.Execute();

            // Object type id of the business-professional type, compared with each account's
            // object_type__v below.
            string business_type = MetadataProvider.GetActiveBusinessProfessionalObjectTypeId();

            foreach (MAccount account in svc.GetSObjects())
            {
                SOI_AccountPersonLocation acct = new SOI_AccountPersonLocation();
                acct.Account = account;
                //Find the related tsf for this account
                var tsfs = account.GetChild("tsf__vr");
                // Sorts by last modified date so that, for non business-professional accounts, the
                // first row is the one picked as the preferred location.
                tsfs.Sort(SObject.CompareByLastModifiedDate);
                MTSF tsf = null;
                // For business-professional accounts, only the tsf whose preferred account matches
                // the account's primary parent is used. If none matches, PreferredLocation stays
                // unset.
                if (account.object_type__v == business_type)
                {
                    // For these accounts the chosen row is the first, in the comparer's order,
                    // whose preferred account equals the account's primary_parent__v.
                    SObject tsfResult = tsfs.FirstOrDefault(x => (x as MTSF).preferred_account__v == account.primary_parent__v);
                    if (tsfResult != null)
                    {
                        tsf = tsfResult as MTSF;
                    }
                }
                else
                {
                    if (tsfs.Count > 0)
                    {
                        tsf = tsfs[0] as MTSF;
                    }
                }
                if (tsf != null)
                {
                    // The preferred account's formatted_name__v becomes the location text; it
                    // stays null when that account is not found locally.
                    acct.PreferredLocation = (DataServiceUtils.GetObjectFromId("account__v", tsf.preferred_account__v, new[] { "formatted_name__v" }) as MAccount)?.formatted_name__v;
                }

                this.listAccountPersonLocation.Add(acct);
            }
        }

        /// <summary>
        /// Writes count into to_account_affiliation_count__v of every local affiliation that points
        /// at this account, so rows seen from other centres show the same badge. Failures are
        /// logged and swallowed.
        /// </summary>
        private void UpdateCountBadgeInAffiliations(string accountId, int count)
        {
            SQLiteConnectionWithLock connection = DbFunc.NewPooledConn;
            using (connection.Lock())
            {
                try
                {
                    SQLiteCommand queryUpdate = connection.CreateCommand();

                    string whereClause = " to_account__v = ? ";
                    List<object> args = new List<object> { accountId };
                    // When the account has a mobile id, both the server id and the mobile id are
                    // matched so that rows keyed by either one are updated.
                    var accObj = DataServiceUtils.GetObjectFromId("account__v", accountId, new List<string>() { "id", "mobile_id__v" });
                    if (accObj != null && !string.IsNullOrEmpty(accObj.mobile_id__v))
                    {
                        // Worked case: accountId A with mobile id M binds A's id and M here; in
                        // the person branch A is bound once more at the end, giving three
                        // parameters for three placeholders.
                        whereClause = " (to_account__v = ? or to_account__v = ?) ";
                        args = new List<object> { accObj.id, accObj.mobile_id__v };
                    }

                    if (MetadataProvider.GetDescribeObjectResult("person__sys") != null && MetadataProvider.DoesFieldExist("affiliation__v", "to_person__v"))
                    {
                        // The count is interpolated as an int, so only the account ids go through
                        // bound parameters. Parameters are bound in order, which is why accountId
                        // is appended last to match the trailing placeholder.
                        queryUpdate.CommandText = $"Update affiliation__v set to_account_affiliation_count__v = {count} where {whereClause} " +
                            "or to_account__v in (Select distinct id From person__sys " +
                            "where account_name__v = ?)";
                        args.Add(accountId);
                    }
                    else
                    {
                        queryUpdate.CommandText = $"Update affiliation__v set to_account_affiliation_count__v = {count} where {whereClause}";
                    }

                    foreach (object arg in args)
                    {
                        queryUpdate.Bind(arg);
                    }

                    Logger.Info("SQL", queryUpdate.CommandText);
                    queryUpdate.ExecuteNonQuery();

                }
                catch (Exception ex)
                {
                    Logger.Error("UpdateCountBadgeInAffiliations method in VMSOI", ex.Message);
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as LoadAccountLocation for persons: every property declared on
        /// MPerson is selected, there are no child queries, and each row becomes a location with
        /// Person set.
        /// </summary>
        private void LoadPerson(ISet<string> ids)
        {
            string ids_str = ids.ToCommaSeperated();
            if (ids_str == null)
            {
                return;
            }

            IDataService svc = DataServiceFactory.GetInstance();
            svc.ObjectName = "person__sys";
            svc.SelectFields = new HashSet<string>();
            foreach (PropertyInfo prop in typeof(MPerson).GetTypeInfo().DeclaredProperties)
            {
                svc.SelectFields.Add(prop.Name);
            }
            svc.WhereClause = "id in " + ids_str;
            svc.Execute();

            foreach (MPerson person in svc.GetSObjects())
            {
                SOI_AccountPersonLocation acct = new SOI_AccountPersonLocation();
                acct.Person = person;

                this.listAccountPersonLocation.Add(acct);
            }
        }

        /// <summary>
        /// Collects the distinct values present in the affiliations for each filter, resets any
        /// selection whose key is no longer present, then narrows each WithAll list to the present
        /// values. Null role, influence or strength values are collected too, but they match no
        /// list entry.
        /// </summary>
        private void SetupPickListFilters(ObservableCollection<SOI_Affiliation> affiliations)
        {
            if (affiliations == null)
            {
                return;
            }
            HashSet<string> rolePicklist = new HashSet<string>();
            HashSet<string> influencePicklist = new HashSet<string>();
            HashSet<string> recordTypeList = new HashSet<string>();
            HashSet<string> relationshipStrengthPicklist = new HashSet<string>();
            HashSet<string> therapeuticAreaPicklist = new HashSet<string>();
            foreach (SOI_Affiliation item in affiliations)
            {
                rolePicklist.Add(item.Affiliation.role__v);
                influencePicklist.Add(item.Affiliation.influence__v);
                relationshipStrengthPicklist.Add(item.Affiliation.relationship_strength__v);
                // Worked case: "a;b" adds a and b, "c" adds c, and a blank value adds nothing.
                if (!string.IsNullOrWhiteSpace(item.Affiliation.therapeutic_area__v))
                {
                    if (item.Affiliation.therapeutic_area__v.Contains(";"))
                    {
                        // Multi-select therapeutic areas are stored separated by semicolons, so
                        // each part becomes a separate filter value.
                        therapeuticAreaPicklist.UnionWith(item.Affiliation.therapeutic_area__v.Split(Convert.ToChar(";")));
                    }
                    else
                    {
                        therapeuticAreaPicklist.Add(item.Affiliation.therapeutic_area__v);
                    }
                }
                // Person rows contribute no record type.
                if (!item.IsPerson)
                {
                    if (!item.IsOutofTerritory)
                    {
                        // An in-territory account supplies its record type from the loaded
                        // account, while an out-of-territory one uses the record type copied onto
                        // the affiliation.
                        recordTypeList.Add(item.AccountPersonLocation.Account.object_type__v);
                    }
                    else
                    {
                        recordTypeList.Add(item.Affiliation.to_account_record_type__v);
                    }
                }
            }
            // If the current selection's key is no longer present in the data, the filter falls
            // back to the leading "All" entry at index 0. That entry is put there by
            // ResetListWithAll in InitPicklistValues, so InitPicklistValues must run before this.
            if (!rolePicklist.Contains(this.SelectedAffiliationRole.Key))
            {
                this.SelectedAffiliationRole = DataAffiliationRoleWithAll[0];
            }
            // Each narrowing follows its selection check and uses the plain list as the full
            // source of entries.
            this.PutFilteredDataInListWithAll(DataAffiliationRole, DataAffiliationRoleWithAll, rolePicklist);
            if (!influencePicklist.Contains(this.SelectedAffiliationInfluence.Key))
            {
                this.SelectedAffiliationInfluence = DataAffiliationInfluenceWithAll[0];
            }
            this.PutFilteredDataInListWithAll(DataAffiliationInfluence, DataAffiliationInfluenceWithAll, influencePicklist);
            if (!recordTypeList.Contains(this.SelectedAccountRecordType.Key))
            {
                this.SelectedAccountRecordType = DataAccountRecordTypeWithAll[0];
            }
            this.PutFilteredDataInListWithAll(DataAccountRecordType, DataAccountRecordTypeWithAll, recordTypeList);
            if (!relationshipStrengthPicklist.Contains(this.SelectedAffiliationRelationshipStrength.Key))
            {
                this.SelectedAffiliationRelationshipStrength = DataAffiliationRelationshipStrengthWithAll[0];
            }
            this.PutFilteredDataInListWithAll(DataAffiliationRelationshipStrength, DataAffiliationRelationshipStrengthWithAll, relationshipStrengthPicklist);
            // The null check matters only for therapeutic area, whose list is replaced rather than
            // cleared.
            if (this.DataAffiliationTherapeuticArea != null)
            {
                if (!therapeuticAreaPicklist.Contains(this.SelectedAffiliationTherapeuticArea.Key))
                {
                    this.SelectedAffiliationTherapeuticArea = DataAffiliationTherapeuticAreaWithAll[0];
                }
                this.PutFilteredDataInListWithAll(DataAffiliationTherapeuticArea, DataAffiliationTherapeuticAreaWithAll, therapeuticAreaPicklist);
            }
        }

        /// <summary>
        /// Narrows dest to the entries of src whose keys occur in filterData. Entries with an empty
        /// key, such as the "All" row, are never removed. New matches are appended after the
        /// existing ones rather than kept in src order.
        /// </summary>
        private void PutFilteredDataInListWithAll(ObservableCollection<MyKeyValue> src, ObservableCollection<MyKeyValue> dest, ISet<string> filterData)
        {
            // Worked case: with src holding a, b, c, dest holding All, a, c, and data holding b
            // and c, a is removed and b appended, giving All, c, b; a comes back on a later call
            // once the data holds it again. Keys are compared with ordinal string Equals.
            List<MyKeyValue> selectedList = new List<MyKeyValue>();
            foreach (string role in filterData)
            {
                MyKeyValue tempRole = src.FirstOrDefault(s => s.Key.Equals(role));
                if (tempRole != null)
                {
                    selectedList.Add(tempRole);
                }
            }
            var sourceKeys = selectedList.Select(x => x.Key).ToHashSet();
            // ToList takes a snapshot first, because removing items from dest while enumerating it
            // would throw.
            foreach (var toRemove in dest.Where(x => x.Key.IsSomething() && sourceKeys.Contains(x.Key) == false).ToList())
            {
                dest.Remove(toRemove);
            }
            var destKeys = dest.Select(x => x.Key).ToHashSet();
            foreach (var toAdd in selectedList.Where(x => destKeys.Contains(x.Key) == false))
            {
                dest.Add(toAdd);
            }
        }

        /// <summary>
        /// Same narrowing as the overload above, but matches on the picklist entry's Value and
        /// copies it into a new key/value pair.
        /// </summary>
        private void PutFilteredDataInListWithAll(ObservableCollection<TortenexPicklistEntry> src, ObservableCollection<MyKeyValue> dest, ISet<string> filterData)
        {
            List<MyKeyValue> selectedList = new List<MyKeyValue>();
            foreach (string role in filterData)
            {
                // Matches on the entry's Value and builds a new pair with Value as key and Label
                // as label, so the WithAll keys are picklist names.
                TortenexPicklistEntry tempRole = src.FirstOrDefault(s => s.Value.Equals(role));
                if (tempRole != null)
                {
                    selectedList.Add(new MyKeyValue(tempRole.Value, tempRole.Label));
                }
            }
            var sourceKeys = selectedList.Select(x => x.Key).ToHashSet();
            foreach (var toRemove in dest.Where(x => x.Key.IsSomething() && sourceKeys.Contains(x.Key) == false).ToList())
            {
                dest.Remove(toRemove);
            }
            var destKeys = dest.Select(x => x.Key).ToHashSet();
            foreach (var toAdd in selectedList.Where(x => destKeys.Contains(x.Key) == false))
            {
                dest.Add(toAdd);
            }
        }
    }
}
