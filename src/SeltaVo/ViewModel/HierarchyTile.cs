/*
 * Models one tile in an account hierarchy view: an account, a parent or child affiliation, or an
 * out-of-territory affiliation known only through its MChildAccount record. The constructors fill
 * the display fields (name, identifier, icon, affiliation count) and then call
 * UpdateActionVisibility, which stores in private flags which actions the tile offers.
 * DisplayActionsFlyout turns those flags into ActionItems whose command paths name this class's
 * RelayCommand properties. Navigation and centering go out through the static delegates
 * NavigateToPage and CenterAccountAsync, which the host assigns. CenterAccountAsync has no
 * default, so it must be set before CenterHierarchy reaches a tile whose built view model has a
 * model.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.Threading.Tasks;
using Windows.UI.Popups;
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Services.Interfaces;
using Tortenex.CrmDesktop.ViewModels.Webview;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Model.GlobalAccounts;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.View.Controls;
using SeltaVo.ViewModel.CLM;
using SeltaVo.ViewModel.Interfaces;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using System.Collections.Generic;

namespace SeltaVo.ViewModel
{
    public class HierarchyTile : TortenexObservableObject
    {
        /// <summary>
        /// Builds a non-primary tile with no affiliation record. The chained constructor already
        /// runs UpdateActionVisibility, and it runs once more here.
        /// </summary>
        public HierarchyTile(VMAccountHierarchy hierarchyVM, VMBase centeredAccountVM, MAccount account)
            : this(hierarchyVM, centeredAccountVM, account, false)
        {
            UpdateActionVisibility();
        }

        /// <summary>
        /// The field initializer runs before any constructor body, so the provider is already set
        /// when UpdateActionVisibility first reads it.
        /// </summary>
        readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        /// <summary>
        /// In-territory constructor: account is dereferenced at once, so it must not be null. Icon
        /// choice: with no childAccount it uses the account's type and KOL flag; for a parent tile
        /// it uses the record type of parent_account__v, otherwise that of child_account__v.
        /// </summary>
        public HierarchyTile(VMAccountHierarchy hierarchyVM, VMBase centeredAccountVM, MAccount account, bool primary, MChildAccount childAccount = null, bool isParent = false)
        {
            _hierarchyVM = hierarchyVM;
            _centeredAccountVM = centeredAccountVM;
            IsParent = isParent;
            Model = account;
            // If primary is true, this setter runs UpdateActionVisibility before ChildAccountModel
            // is assigned. The call at the end of the constructor recomputes every flag from the
            // final state.
            IsPrimary = primary;
            Icon = (childAccount == null)
                    ? MAccount.GetAccountIconSource(account.object_type__v, account.kol_cda__v)
                    : (isParent)
                        ? MAccount.GetAccountIconSource(AccountUtils.getRecordTypeId(childAccount.parent_account__v))
                        : MAccount.GetAccountIconSource(AccountUtils.getRecordTypeId(childAccount.child_account__v));

            // A null or empty name or identifier becomes an empty string.
            Name = (!string.IsNullOrEmpty(account.formatted_name__v)) ? account.formatted_name__v : "";
            Identifier = (!string.IsNullOrEmpty(account.account_identifier__v)) ? account.account_identifier__v : "";
            // The affiliation supplies the ID and the badge count from the side the tile stands
            // for. A null count becomes 0.
            if (childAccount != null)
            {
                ChildAccountID = childAccount.id;
                if (isParent)
                {
                    CountBadge = childAccount.parent_affiliation_count__v.GetValueOrDefault();
                }
                else
                {
                    CountBadge = childAccount.child_affiliation_count__v.GetValueOrDefault();
                }
                // For a child tile with the child-account feature on, the affiliation's names
                // replace the account's. parent_child_name__v wins unless it is null or
                // whitespace, then child_name__v is used, and null ends as empty. The identifier
                // is copied without the empty-string fallback.
                if (TortenexSettings.EnableChildAccount && !isParent)
                {
                    ChildAccountModel = childAccount;
                    Name = (string.IsNullOrWhiteSpace(childAccount.parent_child_name__v) ? childAccount.child_name__v : childAccount.parent_child_name__v) ?? string.Empty;
                    Identifier = childAccount.child_account_identifier__v;
                }
            }
            UpdateActionVisibility();
        }
        /// <summary>
        /// Out-of-territory constructor: Model stays null and every value comes from childAccount,
        /// which must not be null. IsOutOfTerritory is set before UpdateActionVisibility so that
        /// method skips the branch that dereferences Model. isPrimary is applied only to parent
        /// tiles.
        /// </summary>
        public HierarchyTile(VMAccountHierarchy hierarchyVM, MChildAccount childAccount, bool IsParent, bool isPrimary = false)
        {
            _hierarchyVM = hierarchyVM;
            // The parameter shadows the property, so this is needed to assign the property.
            this.IsParent = IsParent;
            ChildAccountModel = childAccount;
            IsOutOfTerritory = true;
            ChildAccountID = childAccount.id;
            if (IsParent)
            {
                Name = string.IsNullOrEmpty(childAccount.parent_name__v) ? string.Empty : childAccount.parent_name__v;
                Identifier = string.IsNullOrEmpty(childAccount.parent_account_identifier__v) ? string.Empty : childAccount.parent_account_identifier__v;
                Icon = MAccount.GetOutOfTerritoryAccountIconSource(childAccount.parent_record_type__v);
                CountBadge = childAccount.parent_affiliation_count__v.GetValueOrDefault();
                IsPrimary = isPrimary;
            }
            else
            {
                if (TortenexSettings.EnableChildAccount)
                {
                    // Unlike the in-territory constructor, only an empty name falls back, not a
                    // whitespace one. A null fallback gives an empty name.
                    Name = (string.IsNullOrEmpty(childAccount.parent_child_name__v) ? childAccount.child_name__v : childAccount.parent_child_name__v) ?? string.Empty;
                }
                else
                {
                    Name = string.IsNullOrEmpty(childAccount.child_name__v) ? string.Empty : childAccount.child_name__v;
                }
                Identifier = string.IsNullOrEmpty(childAccount.child_account_identifier__v) ? string.Empty : childAccount.child_account_identifier__v;
                // Out-of-territory tiles take their icon from the record type stored on the
                // affiliation, through the separate out-of-territory icon lookup.
                Icon = MAccount.GetOutOfTerritoryAccountIconSource(childAccount.child_record_type__v);
                CountBadge = childAccount.child_affiliation_count__v.GetValueOrDefault();
            }
            UpdateActionVisibility();
        }

        public string ChildAccountID { get; private set; }

        public bool IsParent
        {
            get; private set;
        }

        public bool IsPrimary
        {
            get { return _isPrimary; }
            // Action flags are recomputed only when the value actually changes.
            set { if (SetProperty(ref _isPrimary, value)) { UpdateActionVisibility(); } }
        }

        public MAccount Model
        {
            get; private set;
        }

        public MChildAccount ChildAccountModel
        {
            get; private set;
        }

        public bool IsOutOfTerritory
        {
            get; private set;
        }

        public int CountBadge
        {
            get
            {
                return _countBadge;
            }
            set
            {
                // ShowCountBadge is computed, so its change notification is raised by hand
                // whenever the count changes.
                if (SetProperty(ref _countBadge, value))
                {
                    RaisePropertyChanged(nameof(ShowCountBadge));
                }
            }
        }
        
        public bool ShowCountBadge
        {
            get
            {
                // Both count fields must exist in child_account__v metadata and the count must
                // exceed 1. A count of 1 hides the badge and 2 shows it. The metadata is queried
                // on every read.
                return (_metadataProvider.GetObjectField("parent_affiliation_count__v", "child_account__v") != null) && (_metadataProvider.GetObjectField("child_affiliation_count__v", "child_account__v") != null) && (CountBadge > 1);
            }
        }

        public SvgImageSource Icon
        {
            get { return _icon; }
            set { SetProperty(ref _icon, value); }
        }

        public string Name
        {
            get; private set;
        }

        public string Identifier
        {
            get; private set;
        }

        /// <summary>
        /// Out-of-territory tiles never report related accounts. Parent tiles always do, and other
        /// tiles defer to their account model, false when there is none.
        /// </summary>
        public bool HasRelatedAccounts
        {
            get
            {
                if (IsOutOfTerritory)
                    return false;
                if (IsParent)
                    return true;
                return Model != null && Model.HasRelatedAccounts;
            }
        }

        public override string ToString()
        {
            // Name is set in every constructor, at minimum to an empty string.
            return Name.ToString();
        }

        /// <summary>
        /// The action list is rebuilt on each call, so it reflects the current flags. The new
        /// flyout is attached to the button and replaces any flyout attached before. The presenter
        /// style is null if the resource is not a Style.
        /// </summary>
        public void DisplayActionsFlyout(Button btn)
        {
            InitVMActionFlyout();
            var flyout = new Flyout
            {
                FlyoutPresenterStyle = Application.Current.Resources["SunriseDropShadowFlyoutStyle"] as Style,
                Placement = Microsoft.UI.Xaml.Controls.Primitives.FlyoutPlacementMode.Right,
                Content = new ActionItemListCtrl()
                {
                    PlacementTargetButton = btn,
                    DataContext = VMActionFlyout,
                }
            };
            FlyoutBase.SetAttachedFlyout(btn, flyout);
            FlyoutBase.ShowAttachedFlyout(btn);
        }

        /// <summary>
        /// Defaults to a no-op, so navigation calls do nothing until the host assigns a handler.
        /// </summary>
        public static Action<(string pageName, VMBase viewModel)> NavigateToPage = a => { };

        public VMActionItems VMActionFlyout
        {
            get { return _vmActionFlyout; }
            set
            {
                _vmActionFlyout = value;
                RaisePropertyChanged(nameof(VMActionFlyout));
            }
        }

        /// <summary>
        /// Items appear in a fixed order: Make Primary, Record a Call, View Account. Each
        /// CommandPath equals the name of a command property of this class, so a rename must change
        /// both.
        /// </summary>
        private void InitVMActionFlyout()
        {
            var items = new List<ActionItem>();
            if (_isMakePrimaryVisible)
            {
                items.Add(new ActionItem()
                {
                    DisplayName = MessageManager.getMessageCatalogWithDefault("MAKE_PRIMARY", MessageCatalogConstants.MSG_CAT_IPAD, "Make Primary"),
                    CommandPath = "MakePrimaryCommand",
                    DSButtonStyle = DSButtonStyle.Default,
                    DSButtonType = DSButtonType.Primary,
                });
            }
            if (_isRecordACallVisible)
            {
                items.Add(new ActionItem()
                {
                    DisplayName = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_RECORD_CALL, MessageCatalogConstants.MSG_CAT_TABLET, "Record a Call"),
                    CommandPath = "RecordACallCommand",
                    DSButtonStyle = DSButtonStyle.Default,
                    DSButtonType = DSButtonType.Primary,
                });
            }
            if(_isViewActionVisible)
            {
                items.Add(new ActionItem()
                {
                    DisplayName = MessageManager.getMessageCatalogWithDefault("VIEW_ACCOUNT", MessageCatalogConstants.MSG_CAT_IPAD, "View Account"),
                    CommandPath = "ViewAccountCommand",
                    DSButtonStyle = DSButtonStyle.Default,
                    DSButtonType = DSButtonType.Primary,
                });
            }
            // The tile is passed as the owner and also as ActionObject, the object the listed
            // commands belong to.
            VMActionFlyout = new VMActionItems(this, items)
            {
                ActionObject = this
            };
        }

        public RelayCommand ViewAccountCommand
        {
            get
            {
                return _viewAccountCommand ??= new RelayCommand(ViewAccount);
            }
        }

        /// <summary>
        /// An affiliation record takes precedence, and the tile opens the child_account__v page for
        /// it. Otherwise Model is used, which is only non-null on in-territory tiles.
        /// </summary>
        private void ViewAccount()
        {
            if (ChildAccountModel != null)
            {
                // View child account
                NavigateToPage(("child_account__v",
                    ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(
                                                ChildAccountModel.id,
                                                "child_account__v",
                                                ChildAccountModel.object_type__v)));
                return;
            }
            // View regular account
            NavigateToPage(("account__v",
                ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(
                                                Model.id,
                                                "account__v",
                                                Model.object_type__v)));
        }

        public async Task CenterHierarchy()
        {
            // Returns early when centering is turned off, or for an out-of-territory tile while
            // Global Accounts is disabled.
            if(!_isCenterActionVisible || (IsOutOfTerritory && !GlobalAccountsFeatureFlag.IsEnabled))
                // Center out-of-territory accounts only when Global Accounts is enabled
                return;
            VMBase centeredTile;
            // The affiliation record is handed over as the Model init parameter along with its id
            // and object type.
            if (ChildAccountModel != null)
            {
                // Center child account
                centeredTile = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(id: ChildAccountModel.id,
                                                                    objectName: "child_account__v",
                                                                    objectTypeId: ChildAccountModel.object_type__v,
                                                                    initParams: new Dictionary<string, object>() { { "Model", ChildAccountModel } });
            }
            else
            { 
                // Center regular account
                centeredTile = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(id: Model.id,
                    objectName: "account__v",
                    objectTypeId: Model.object_type__v);
            }
            // Nothing is centered when the builder produced no model.
            if (centeredTile.Model != null)
            {
                // For out-of-territory tiles this is the account on the tile's side of the
                // affiliation: the parent account for a parent tile, else the child account.
                // In-territory tiles pass null.
                var outOfTerritoryAccountId = IsOutOfTerritory ? (IsParent ? ChildAccountModel.parent_account__v : ChildAccountModel.child_account__v) : null;
                await CenterAccountAsync((centeredTile, IsOutOfTerritory, outOfTerritoryAccountId));
            }
        }

        /// <summary>
        /// Receives the built view model, the out-of-territory flag and the out-of-territory
        /// account id, in that order.
        /// </summary>
        public static Func<(VMBase, bool, string), Task> CenterAccountAsync;

        public RelayCommand RecordACallCommand
        {
            get
            {
                return _recordACallCommand ??= new RelayCommand(RecordACall);
            }
        }

        /// <summary>
        /// An affiliation tile hands the call to VMChildAccount. An account tile first checks the
        /// do-not-call rule. A null message means calling is allowed, and any other value is shown
        /// as a blocking dialog and no call is created.
        /// </summary>
        private void RecordACall()
        {
            if (ChildAccountModel != null)
            {
                // ChildAccount was selected
                VMChildAccount.Record_A_Call(ChildAccountModel);
                return;
            }

            if (Model != null)
            {
                // Check Do Not Call flag
                var isDoNotCallMessageVisible = AccountUtils.CheckAndGetDoNotCallAccountMessage(Model.id);
                if (isDoNotCallMessageVisible == null)
                {
                    // Initialize new Call record for selected account
                    var metadataPathParameters = new Dictionary<string, object>();
                    // The account id is passed as a metadata path parameter. The call's object
                    // type is the default call type mapped from the account's object type.
                    metadataPathParameters.Add("account__v", Model.id);
                    var objectTypeName = _metadataProvider.GetDefaultCallObjectTypeId(Model.object_type__v);
                    // The call is created with no id and in the ToBeCreated state, so it opens as
                    // a new record.
                    var callVM = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(id: null,
                    objectName: "call2__v",
                    objectTypeId: objectTypeName,
                    state: eObjectState.ToBeCreated,
                    metadataPathParameters);
                    // Navigate
                    NavigateToPage(("call2__v", callVM));
                }
                else
                {
                    //Show blocking message
                    AccountUtils.ShowDoNotCallMessageDialog(isDoNotCallMessageVisible);
                }
            }
        }

        public RelayCommand MakePrimaryCommand
        {
            get
            {
                return _makePrimaryCommand ??= new RelayCommand(MakePrimary);
            }
        }

        /// <summary>
        /// Hands this tile's account to the hierarchy view model. The action is only offered on
        /// in-territory parent tiles.
        /// </summary>
        private void MakePrimary()
        {
            _hierarchyVM.MakePrimaryTile(Model);
        }
        public bool IsAddAccountVisible
        {
            get { return _isAddAccountVisible; }
            private set { SetProperty(ref _isAddAccountVisible, value); }
        }
        /// <summary>
        /// Record a Call and Launch Media are computed only for in-territory tiles whose account
        /// type has a default call object type; otherwise those fields keep their earlier values,
        /// false on first run. Record a Call also needs the record_call__v layout action on the
        /// object for the fixed record type id given.
        /// </summary>
        private void UpdateActionVisibility()
        {
            string objectName = (ChildAccountModel == null) ? "account__v" : "child_account__v";
            
            if (!IsOutOfTerritory && _metadataProvider.GetDefaultCallObjectTypeId(Model.object_type__v) != null)
            {
                _isRecordACallVisible = _metadataProvider.GetDescribeLayoutAction(objectName, "012000000000000AAA", "record_call__v") != null;
                _isLaunchMediaVisible = VMCLM.IsClmEnabled();
            }
            // Center and View start enabled for every tile and are narrowed below.
            _isCenterActionVisible = true;
            _isViewActionVisible = true;
            // Affiliation tiles never offer Make Primary. Out-of-territory ones keep only Center,
            // and show Add Account when the child-account feature is off and network customer
            // master mode is on.
            if (ChildAccountModel != null)
            {
                _isMakePrimaryVisible = false;
                if (IsOutOfTerritory)
                {
                    _isCenterActionVisible = true;
                    IsAddAccountVisible = TortenexSettings.EnableChildAccount == false && ServiceLocator.Current.GetInstance<ITortenexAccountSettingsProvider>().IsNetworkCustomerMasterModeEnabled;
                    _isViewActionVisible = false;
                    _isLaunchMediaVisible = false;
                    _isMakePrimaryVisible = false;
                    _isRecordACallVisible = false;
                }
            }
            else
            {
                // Plain account tiles never show Add Account.
                IsAddAccountVisible = false;
                _isMakePrimaryVisible = false;
                var account = Model;
                if (account != null)
                {
                    var centeredAccount = _centeredAccountVM?.Model as MAccount;
                    // Make Primary needs a centered account, a parent tile that is not already the
                    // centered account's primary parent, and edit rights. Example: if the centered
                    // account's primary_parent__v is A, tile B shows the action and tile A does
                    // not.
                    if (centeredAccount != null && IsParent && account.id != centeredAccount.primary_parent__v && CanMakePrimaryParent())
                    {
                        _isMakePrimaryVisible = true;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when child-account data change requests cannot be created and both the
        /// child_account__v object and account__v.primary_parent__v are editable. A null describe
        /// or field result gives false.
        /// </summary>
        private bool CanMakePrimaryParent()
        {
            if (!ServiceLocator.Current.GetInstance<IDataChangeRequestService>().CanCreateDCRRecords(VObjectTypeName.ChildAccount))
            {
                var objectPermission = _metadataProvider.GetDescribeObjectResult("child_account__v");
                if (objectPermission != null && objectPermission.Editable)
                {
                    var fieldPermission = _metadataProvider.GetFieldDefn("account__v", "primary_parent__v");
                    if (fieldPermission != null && fieldPermission.Editable)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the account id on the tile's side of the affiliation, or null when the tile has
        /// no affiliation record.
        /// </summary>
        public string OutOfTerritoryAccountId
        {
            get
            {
                if(!IsParent)
                    return ChildAccountModel?.child_account__v;
                else
                    return ChildAccountModel?.parent_account__v;
            }
        }

        /// <summary>
        /// Null for out-of-territory tiles. It is read only for the Make Primary check.
        /// </summary>
        private readonly VMBase _centeredAccountVM;
        private readonly VMAccountHierarchy _hierarchyVM;

        private bool _isPrimary;
        private int _countBadge;
        private SvgImageSource _icon;
        private VMActionItems _vmActionFlyout;
        private RelayCommand _viewAccountCommand;
        private RelayCommand _recordACallCommand;
        private RelayCommand _makePrimaryCommand;
        /// <summary>
        /// Set by UpdateActionVisibility and read by InitVMActionFlyout and CenterHierarchy.
        /// </summary>
        private bool _isMakePrimaryVisible;
        private bool _isRecordACallVisible;
        private bool _isLaunchMediaVisible;
        private bool _isCenterActionVisible;
        private bool _isViewActionVisible;
        private bool _isAddAccountVisible;
    }
}
