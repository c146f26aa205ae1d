/*
 * Provides the shared view model behind record pages. It holds one SObject model, its picklist
 * lists, per-field error lists and record-level errors. It builds the data services and describe
 * page that load and show the record, and turns layout actions into save, submit, delete and
 * attachment commands. Setup runs in order: GetDataService comes before InitInstance, which reads
 * the data service's parents, and PostInitInstance comes afterwards to build the page config and
 * compute lookup fields. Saving goes through Validate, which by default runs the offline rules on
 * a deep clone whose error collections are shared with this instance, then DoSave, then navigation
 * chosen by overlay mode, the current command and ReturnState.
 */
using AutoMapper;
using DataModelsShared;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Prism.Events;
using ReactiveUI;
using SQLite;
using System.Windows.Input;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Model.CLM.FullScreenCLM;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Service.CookieService;
using SeltaVo.Service.WebService;
using SeltaVo.Settings;
using SeltaVo.Sync;
using SeltaVo.Validation;
using SeltaVo.View;
using SeltaVo.View.Controls;
using SeltaVo.View.CLM;
using SeltaVo.View.CLM.FullScreenCLM;
using SeltaVo.View.Metadata;
using SeltaVo.View.Styles;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel.Utility;
using SeltaVo.ViewModel.CLM.Media;
using CallChannelActionItem = SeltaVo.ViewModel.Call.CallChannelActionItem;
using SeltaVo.Navigation;
using CommonServiceLocator;
using ViewModels;
using CommonViews;
using CommonMetadata;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using SeltaVo.Localization;
using Tortenex.CrmDesktop.Universal;
using Tortenex.CrmDesktop.Common.Models.Visuals;
using Tortenex.CrmDesktop.ValroNor;
using System.Security.Policy;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.WinUI.UI.Controls;
using Metadata;
using Microsoft.UI.Xaml.Media;
using SeltaVo.View.Utility.Service;
using SeltaVo.Views;
using ViewModels.Interfaces;
using SeltaVo.Utils;
using MelneDor.Common.Wrappers;
using Microsoft.UI.Text;
using SeltaVo.Sync.AutoSyncMerge;
using Tortenex.CrmDesktop.Common.Services;
using SeltaVo.Analytics;
using MelneDor.Common;

namespace SeltaVo.ViewModel
{
    /// <summary>
    /// Implements the error, VM field, describe page, related list and title contracts so that
    /// clone cleanup and related list pages can treat any record VM alike. Subclasses change
    /// behaviour through the virtual hooks, for example ShouldGoBack, RunValidationRules,
    /// RelatedChildrenToSave, AddCurrentValue and InlineAttachmentsReadOnly, rather than by
    /// replacing the save and validation flow.
    /// </summary>
    public class VMBase : TortenexObservableObject, IFieldErrorSupport, IRecordErrorSupport, IVMFieldsSupport, IDescribePageSupport, IRelatedListSelectable, INavigationTitle
    {
        /// <summary>
        /// Resolved once in the constructor and exposed through NavigationService. A few methods
        /// use this field directly, but it is the same instance as the property.
        /// </summary>
        private readonly Service.INavigationService _navigationService;

        // Init parameter keys: SObject.InitInstance sets the model property of the same name.
        public const string FROM_ERROR_EDIT_MODE = nameof(SObject.IsFromErrorEdit);
        public const string FROM_UNLOCK_EDIT_MODE = nameof(SObject.IsFromUnlockAndEdit);

        /// <summary>
        /// Country code and locale are prepared only when a user is logged in; otherwise
        /// CountryCode stays null until PostInitInstance tries again. The handler raises
        /// ErrorMessage whenever the record error list changes, so the summary text follows adds,
        /// removes and clears.
        /// </summary>
        public VMBase()
        {
            _navigationService = CommonServiceLocator.ServiceLocator.Current.GetInstance<Service.INavigationService>();
            if (MUser.LoginUser != null)
            {
                CountryCode = SeltaVo.Model.MUser.LoginUser.country_code__v;
                LocalizationUtils.PrepareLocaleCultureLanguageWithUserInfo();
            }

            RecordErrors.CollectionChanged += (s, e) =>
            {
                this.RaisePropertyChanged("ErrorMessage");
            };
        }

        /// <summary>
        /// Goes to the service locator on every call and caches nothing, so it returns whatever
        /// provider is registered at that moment. Static so that code without an instance can reach
        /// it too.
        /// </summary>
        protected static IMetadataProvider GetMetadataProvider()
        {
            return CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();
        }

        /// <summary>
        /// Each read goes back through GetMetadataProvider, so a method that touches it several
        /// times performs several locator lookups.
        /// </summary>
        protected IMetadataProvider MetadataProvider => GetMetadataProvider();

        /// <summary>
        /// Builds the view model for the next page whenever this VM navigates to edit, details,
        /// view-all or clone, or back to the main record's edit page from an overlay.
        /// </summary>
        private IViewModelBuilder ViewModeBuilder => CommonServiceLocator.ServiceLocator.Current.GetInstance<IViewModelBuilder>();

        public SeltaVo.Service.INavigationService NavigationService => _navigationService;
        /// <summary>
        /// Set by GetDataService from a shared factory instance. DoSave, Delete,
        /// SyncReferenceObject and InitInstance read it and expect it to be set, while
        /// HasValidationRules treats a null service as possibly having rules.
        /// </summary>
        internal IDataService DataSvc { get; set; }

        /// <summary>
        /// populatePicklist adds each picklist field that has a default entry while the VM is
        /// inserting or cloning, whether or not the default was actually written. As a set, it
        /// holds a field only once.
        /// </summary>
        internal ISet<Field> FieldsWithDefaultValue = new HashSet<Field>();

        /// <summary>
        /// Field names here get no empty None entry in populatePicklist. ResetPicklistValues does
        /// not read this set, so a reset still adds None to these fields.
        /// </summary>
        internal HashSet<string> ExcludeNonePicklistFields = new HashSet<string>();

        /// <summary>
        /// Raised at the end of a ResetPicklistValues run that gets past its two early returns,
        /// with the field that was rebuilt.
        /// </summary>
        public event EventHandler<Field> ResetPicklistValuesDone;

        /// <summary>
        /// The null check lets the event stay unsubscribed without failing.
        /// </summary>
        private void OnResetPicklistValuesDone(Field args)
        {
            ResetPicklistValuesDone?.Invoke(this, args);
        }

        private SeltaVo.Metadata.eObjectState _vmState;
        /// <summary>
        /// The state drives edit or view mode, picklist loading, titles, commands and the data
        /// service cache key. The setter calls VMStateHasChanged on every assignment, even when the
        /// value did not change, because the result of SetProperty is not checked.
        /// </summary>
        public SeltaVo.Metadata.eObjectState VMState
        {
            get { return _vmState; }
            set
            {
                SetProperty(ref _vmState, value, nameof(VMState));
                VMStateHasChanged(_vmState);
            }
        }

        /// <summary>
        /// Keyed by field name. LoadPicklistValues creates each list once, and ResetPicklistValues
        /// and RemovePicklistEntry later edit that same list in place. Deep clones share this
        /// dictionary by reference.
        /// </summary>
        protected IDictionary<string, ObservableCollection<TortenexPicklistEntry>> _pickListDictionary = new Dictionary<string, ObservableCollection<TortenexPicklistEntry>>();
        /// <summary>
        /// Keyed by the definition field name. It is filled through SetVMFields or AddVMFields and
        /// read by validation, error labels, picklist resets and UpdateDefaultPickList.
        /// </summary>
        public Dictionary<string, VMField> VMFields { get; protected set; } = new Dictionary<string, VMField>();

        public IDictionary<string, ObservableCollection<TortenexPicklistEntry>> PickListDictionary
        {
            get { return _pickListDictionary; }
            set { _pickListDictionary = value; }
        }

        /// <summary>
        /// Rebuilt by InitInstance from the init parameters. Callers can still add entries to the
        /// dictionary directly, as OpenObject does for the page type.
        /// </summary>
        private Dictionary<string, object> _parameters = new Dictionary<string, object>();

        private SObject _model;
        /// <summary>
        /// Requires a non-null value, since the setter writes IsOnLayout on the model it receives.
        /// The field _model is read directly by GetTitle and HasRequiredValue.
        /// </summary>
        public SObject Model
        {
            get { return _model; }
            set
            {
                _model = value;
                _model.IsOnLayout = true;
            }
        }

        private string _sObjectName;
        public string SObjectName
        {
            get { return _sObjectName; }
            set { _sObjectName = value; }
        }

        /// <summary>
        /// Defaults to the object name. Because the SObjectName setter raises no change,
        /// RaiseModuleNameChanged is the way to refresh bindings to this value.
        /// </summary>
        public virtual string ModuleName
        {
            get
            {
                return this.SObjectName;
            }
        }

        public void RaiseModuleNameChanged()
        {
            RaisePropertyChanged(nameof(this.ModuleName));
        }

        private string _sObjectId;
        public string SObjectId
        {
            get { return _sObjectId; }
            set { _sObjectId = value; }
        }

        private string _recordtypeId;
        /// <summary>
        /// Part of the data service cache key and passed to the page builders. Its setter raises no
        /// change notification.
        /// </summary>
        public string RecordTypeId
        {
            get { return _recordtypeId; }
            set { _recordtypeId = value; }
        }

        /// <summary>
        /// Read-only reference to _parameters, so callers see the dictionary that InitInstance
        /// refills.
        /// </summary>
        public Dictionary<string, object> Parameters
        {
            get { return _parameters; }
        }

        /// <summary>
        /// Invoked by DoSave with the saved model only after the data service reports success, and
        /// not while the VM is a clone-validation copy.
        /// </summary>
        public Action<SObject> OnSaveSucceeded { get; set; }

        private Dictionary<string, ObservableCollection<string>> _fieldErrors = new Dictionary<string, ObservableCollection<string>>();
        /// <summary>
        /// Key is the name of the field belonging to this VM, value is error description
        /// </summary>
        public Dictionary<string, ObservableCollection<string>> FieldErrors
        {
            get { return _fieldErrors; }
            set { _fieldErrors = value; }
        }

        private ObservableCollection<string> _recordErrors = new ObservableCollection<string>();
        /// <summary>
        /// Record-wide messages. Field errors enter it as "label: message" text during
        /// RunOfflineValidationRules and leave it through ClearFieldError. Both sides build that
        /// text with GetRecordErrorFromFieldError, so the two strings match.
        /// </summary>
        public ObservableCollection<string> RecordErrors
        {
            get { return _recordErrors; }
            set { _recordErrors = value; }
        }

        /// <summary>
        /// With exactly one error the message itself is shown. Any other count, zero included,
        /// shows the count followed by the catalog word. For example, three errors with the
        /// catalog's default text give "3 Errors".
        /// </summary>
        public virtual string ErrorMessage
        {
            get
            {
                return RecordErrors.Count == 1 ? RecordErrors.First() : $"{RecordErrors.Count} {SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(SeltaVo.Settings.MessageCatalogConstants.MSG_TABLET_ERRORS, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_TABLET, "Errors", Array.Empty<string>())}";
            }
        }

        public virtual string ViewErrorMessage
        {
            get
            {
                return SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(SeltaVo.Settings.MessageCatalogConstants.MSG_SYNC_VIEW_ERRORS, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_SYNC, "View Errors", Array.Empty<string>());
            }
        }

        /// <summary>
        /// Assigns a new collection rather than clearing the old one, so another holder of the old
        /// list keeps its messages. The property change lets bindings pick up the new instance.
        /// </summary>
        public void ClearRecordErrorCollection()
        {
            _recordErrors = new ObservableCollection<string>();
            RaisePropertyChanged(nameof(RecordErrors));
        }

        /// <summary>
        /// Assigns a new dictionary, so a dictionary shared with another VM keeps its fields.
        /// </summary>
        public void ClearVMFieldCollection()
        {
            VMFields = new Dictionary<string, VMField>();
        }

        /// <summary>
        /// Dropping the page control also makes ValidateRequiredByPageDescribe return true and
        /// makes CreateVMCommands unusable until a new control is built.
        /// </summary>
        public void ClearDescribePageControl()
        {
            DescrPageControl = null;
        }

        private VMActionItems _actionFlyoutVM;
        /// <summary>
        /// Both action menu VMs are handed to the deep clone by ObjectsToSkipForClone. This setter
        /// raises the change by name on every assignment.
        /// </summary>
        public VMActionItems ActionFlyoutVM
        {
            get { return _actionFlyoutVM; }
            set
            {
                _actionFlyoutVM = value;
                RaisePropertyChanged("ActionFlyoutVM");
            }
        }

        // iPad Tablet on CLM needs Action Menu
        VMActionItems _titleBarRightPanelActionsVM = null;
        /// <summary>
        /// Uses SetProperty, so bindings are notified only when a different instance is assigned.
        /// </summary>
        public VMActionItems TitleBarRightPanelActionsVM
        {
            get
            {
                return _titleBarRightPanelActionsVM;
            }
            set
            {
                SetProperty(ref _titleBarRightPanelActionsVM, value, nameof(TitleBarRightPanelActionsVM));
            }
        }

        /// <summary>
        /// InitInstance sets it from GetRTManagedMode whenever the state is not Details. Otherwise
        /// it keeps its default value.
        /// </summary>
        internal global::Metadata.RTManageMode RecordTypeManageMode;

        /// <summary>
        /// The command that started the current save. Save reads it to decide that a Submit in a
        /// closable overlay goes back instead of closing. SaveAction, SubmitAction, ImplicitSave
        /// and SaveWithoutNavigation set it.
        /// </summary>
        public KnownCommand CommandName;
        /// <summary>
        /// Set to true at the end of PostInitInstance, after the page config and lookup fields are
        /// ready.
        /// </summary>
        internal bool Initialized;
        /// <summary>
        /// When set, cancel, save and NavigateBack return to this state instead of simply going
        /// back. AutoSendSave also holds back the send when this state is a page other than details
        /// or view-all.
        /// </summary>
        internal SeltaVo.Service.TortenexNavigationState ReturnState;
        private Dictionary<string, string> _lookUpTextErrors = new Dictionary<string, string>();
        /// <summary>
        /// Messages per field name that RunOfflineValidationRules writes back as field errors on
        /// every run. A key with an empty message is ignored.
        /// </summary>
        public Dictionary<string, string> LookUpTextErrors => _lookUpTextErrors;
        /// <summary>
        /// Built in PostInitInstance. CreateVMCommands reads its layout actions and needs it to be
        /// set, while ValidateRequiredByPageDescribe returns true when it is null.
        /// </summary>
        public DescribePageConfigBase DescrPageControl { get; set; }

        private string _relatedObjToDisplay;
        /// <summary>
        /// Raises a change only when the value actually differs.
        /// </summary>
        public virtual string RelatedObjToDisplay
        {
            get { return _relatedObjToDisplay; }
            set { if (_relatedObjToDisplay != value) { _relatedObjToDisplay = value; RaisePropertyChanged("RelatedObjToDisplay"); } }
        }

        public int PreviousRelatedListSelectedIndex { get; set; }

        public double PreviousRelatedListVerticalOffset { get; set; }

        /// <summary>
        /// Read by IsLinkDisabled together with the two exception lists. OpenObject sets this flag,
        /// DisableHyperlink and WithoutRelatedLists on the target VM of a key message info page.
        /// </summary>
        internal bool DisableLink { get; set; }
        internal List<string> DisableLinkExceptionList { get; set; }
        internal bool DisableHyperlink { get; set; }
        internal List<string> EnableLinkExceptionList { get; set; }
        internal bool WithoutRelatedLists { get; set; }
        /// <summary>
        /// When true, ShowOverlayCloseButton reports false even inside a closable overlay, so
        /// Cancel and Save navigate instead of closing.
        /// </summary>
        internal bool AllowBackButtonInOverlay { get; set; }
        internal string InitializationError;

        /// <summary>
        /// Prefix put before each validation message this class writes into RecordErrors. It is
        /// empty here, so a field message reads "Label: message".
        /// </summary>
        protected virtual string ValidationErrorMsgLabel
        {
            get
            {
                return string.Empty;
            }
        }

        private List<Button> _extraButtons = new List<Button>();

        /// <summary>
        /// In the base class there is no extra header button: no style, an empty label whose setter
        /// discards values, and a null ExtraHeaderCommand.
        /// </summary>
        public virtual bool ShowExtraHeaderButton
        {
            get
            {
                return false;
            }
        }

        public virtual Style ExtraHeaderStyle
        {
            get
            {
                return null;
            }
        }

        public virtual string ExtraButtonLabel
        {
            get
            {
                return string.Empty;
            }
            set
            {
            }
        }

        private string _countryCode;
        public string CountryCode
        {
            get { return _countryCode; }
            set
            {
                SetProperty(ref _countryCode, value, nameof(CountryCode));
            }
        }

        public List<Button> ExtraButtons
        {
            get { return _extraButtons; }
            set { _extraButtons = value; }
        }

        public bool ConnectedVM
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Virtual, so pages can compute the flag. The base version notifies only when the value
        /// changes.
        /// </summary>
        public virtual bool Loading
        {
            get
            {
                return _loading;
            }
            set
            {
                SetProperty(ref _loading, value, nameof(Loading));
            }
        }

        private bool _loading;

        private bool _isRLSelected;
        /// <summary>
        /// Notifies only on a real change. RLItemSelectedCommand sets it to true, and nothing in
        /// this class sets it back to false.
        /// </summary>
        public virtual bool IsRLSelected
        {
            get
            {
                return _isRLSelected;
            }
            set
            {
                if (_isRLSelected != value)
                {
                    _isRLSelected = value;
                    this.RaisePropertyChanged("IsRLSelected");
                }
            }
        }

        private RelayCommand _rlItemSelectedCommand;
        /// <summary>
        /// Created on first read and then reused, unlike most commands in this class, which are
        /// built anew on every read.
        /// </summary>
        public virtual RelayCommand RLItemSelectedCommand
        {
            get
            {
                if (_rlItemSelectedCommand == null)
                {
                    _rlItemSelectedCommand = new RelayCommand(SetRLSelected);
                }
                return _rlItemSelectedCommand;
            }
        }

        private void SetRLSelected()
        {
            IsRLSelected = true;
        }

        public bool SkipNavigationCheckFromErrorPage { get; set; }

        /// <summary>
        /// CreateVMCommands reads it to decide whether the save command wraps SaveActionAsync or
        /// SaveAction. It must therefore be set before the commands are created.
        /// </summary>
        public bool UsesAsyncSave
        {
            get; protected set;
        }

        /// <summary>
        /// Changes the flow of Cancel, Save and AutoSendSave. The setter raises nothing, so
        /// CheckOverlay is the way to notify bindings.
        /// </summary>
        public bool IsInOverlayMode { get; set; }

        /// <summary>
        /// OpenSingleButtonModal and OpenTwoButtonModal replace it with a new open modal. The
        /// initial value is a plain, closed control.
        /// </summary>
        public VmTortenexModalControl VmTortenexModalControl
        {
            get
            {
                return _vmTortenexModalControl;
            }

            set
            {
                SetProperty(ref _vmTortenexModalControl, value, nameof(VmTortenexModalControl));
            }
        }

        public VMTortenexProgressModalControl VmTortenexProgressModalControl
        {
            get
            {
                return _vmTortenexProgressModalControl;
            }

            set
            {
                SetProperty(ref _vmTortenexProgressModalControl, value, nameof(VmTortenexProgressModalControl));
            }
        }
        private VmTortenexModalControl _vmTortenexModalControl = new VmTortenexModalControl();
        private VMTortenexProgressModalControl _vmTortenexProgressModalControl = new VMTortenexProgressModalControl();
        /// <summary>
        /// Computed on every read from the overlay controller. It is true only when an overlay is
        /// active, the overlay can be closed and this VM does not ask for a back button. Cancel and
        /// Save use it to choose between closing and navigating.
        /// </summary>
        public bool ShowOverlayCloseButton
        {
            get
            {
                var overlayController = CommonServiceLocator.ServiceLocator.Current.GetInstance<OverlayController>();

                return overlayController.IsOverlayActive && overlayController.CanOverlayBeClosed && !AllowBackButtonInOverlay;
            }
        }

        /// <summary>
        /// A new command on every read, so its Execute can be called directly, as CancelAction and
        /// Save do.
        /// </summary>
        public virtual RelayCommand CloseOverlay
        {
            get
            {
                return new RelayCommand(CloseOverlayAction);
            }
        }
        /// <summary>
        /// Cleanup runs after the overlay closes and releases the model and the registered
        /// subscriptions, so this VM should not be used afterwards.
        /// </summary>
        private void CloseOverlayAction()
        {
            CommonServiceLocator.ServiceLocator.Current.GetInstance<OverlayController>().CloseOverlay();
            Cleanup();
        }

        internal CallChannelActionItem _callChannelVM;
        public CallChannelActionItem CallChannelVM
        {
            get
            {
                return _callChannelVM;
            }
            set
            {
                SetProperty(ref _callChannelVM, value, nameof(CallChannelVM));
            }
        }
        public FlyoutPlacementMode _callChannelPlacementMode;
        internal Button _callChannelTargetBtn;

        private RelayCommand<Button> _goOnlineCommand;
        /// <summary>
        /// Created once and cached, like RLItemSelectedCommand.
        /// </summary>
        public RelayCommand<Button> GoOnlineCommand
        {
            get
            {
                return _goOnlineCommand ?? (_goOnlineCommand = new RelayCommand<Button>(OnGoOnlineButtonClicked));
            }
        }
        /// <summary>
        /// Passes the object name and id, both null when no model is set.
        /// </summary>
        void OnGoOnlineButtonClicked(Button sender)
        {
            IGoOnlineService goOnlineService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IGoOnlineService>();
            goOnlineService.GoOnline(Model?.SObjName, Model?.id); //iPad Tablet on-premise, supporting for each type of goonline urls instead of just SF.
        }

        /// <summary>
        /// Returns the URL of the first tab whose object name is set and whose label equals
        /// SObjectName. It returns null when nothing matches or when no tab set is given. The
        /// label, not the object name, is what is compared.
        /// </summary>
        string getTabUrlFromSObject(DescribeTabSetResult descTabs)
        {
            if (descTabs == null)
                return null;
            string tabUrl = null;
            foreach (DescribeTab descTab in descTabs.tabs)
            {
                if (descTab.sobjectName != null && descTab.label.Equals(SObjectName))
                {
                    tabUrl = descTab.url;
                    break;
                }
            }
            return tabUrl;
        }

        /// <summary>
        /// A new command on every read. GoBackAction goes one step back through the navigation
        /// service, without checking ReturnState.
        /// </summary>
        public RelayCommand GoBack
        {
            get
            {
                return new RelayCommand(GoBackAction);
            }
        }
        private void GoBackAction()
        {
            _navigationService.GoBack();
        }

        #region base commands

        /// <summary>
        /// The commands in this region are new RelayCommand instances on every read, so two reads
        /// return two different objects.
        /// </summary>
        public RelayCommand Commandedit__v
        {
            get
            {
                return new RelayCommand(Edit);
            }
        }

        public virtual RelayCommand Commandclone__v
        {
            get
            {
                return new RelayCommand(SalesforceClone);
            }
        }

        

        public virtual RelayCommand Commandcancel__v
        {
            get
            {
                return new RelayCommand(CancelAction);
            }
        }

        /// <summary>
        /// Set to true only on the deep copy made by ValidateByClone. DoSave and
        /// SavePhotoAttachmentsIfNeeded check it to skip persistence.
        /// </summary>
        public virtual bool InCloneValidation { get; set; }

        /// <summary>
        /// Chooses one of four exits: close a closable overlay, go back from an overlay insert,
        /// reopen the main record in edit for other overlay states, or, outside an overlay, go to
        /// ReturnState or back.
        /// </summary>
        private void CancelAction()
        {
            // The overlay checks run in order: a closable overlay wins over the state test, so an
            // insert in a closable overlay closes instead of navigating back.
            if (IsInOverlayMode)
            {
                // if overlay can be closed, then go ahead and close now.
                if (ShowOverlayCloseButton)
                {
                    CloseOverlay.Execute(null);
                    return;
                }

                if (VMState == eObjectState.Insert)
                {
                    // Per DS guidance, we should just navigate back to prior screen (CLM Manage Entities).
                    NavigationService.GoBack();
                    return;
                }
                else
                {
                    //First we navigate to parent (main) object
                    NavigationService.Pop();
                    //Then we navigate to main object edit page.
                    NavigationService.Navigate(SObjectName, ViewModeBuilder.CreateInstance(Model.id, SObjectName, _recordtypeId, eObjectState.Edit));
                }
            }
            else
            {
                // Outside an overlay, a stored ReturnState takes priority over plain back
                // navigation, the same rule NavigateBack applies.
                if (ReturnState != null)
                {
                    NavigationService.NavigateTo(ReturnState);
                }
                else
                {
                    NavigationService.GoBack();
                }
            }
        }

        #endregion

        public virtual RelayCommand ExtraHeaderCommand
        {
            get
            {
                return null;
            }
        }

        

        /// <summary>
        /// Built anew on every read. The parameter carries the id, object name and record type that
        /// OpenObject uses to build a details-state VM.
        /// </summary>
        public RelayCommand<TortenexOpenObjectCmdParam> OpenRefObjectCommand
        {
            get
            {
                return new RelayCommand<TortenexOpenObjectCmdParam>(OpenObject);
            }
        }

        protected virtual void OpenObject(TortenexOpenObjectCmdParam p)
        {
            // disabled the link for key message object in CLM
            VMBase vm = ViewModeBuilder.CreateInstance(p.Id, p.SObjectName, p.RecordTypeId, eObjectState.Details);
            // When this VM shows key message info, the target opens as a restricted details page.
            // Links, hyperlinks and related lists are off, the back button is kept in the overlay,
            // and the navigation key is KeyMsgInfo instead of the object name.
            if (SeltaVo.ViewModel.CLM.VMCLM.IsShowKeyMsgInfo(this))
            {
                vm.DisableLink = true;
                vm.DisableHyperlink = true;
                vm.WithoutRelatedLists = true;
                vm.AllowBackButtonInOverlay = true;
                vm.Parameters.Add("PageType", "KeyMsgInfo");
                NavigationService.Navigate("KeyMsgInfo", vm);
            }
            else
            {

                NavigationService.Navigate(p.SObjectName, vm);
            }
        }

        /// <summary>
        /// The lambda forwards the argument dictionary to the virtual NewAction. The argument must
        /// not be null, because NewAction looks up a key in it.
        /// </summary>
        public RelayCommand<Dictionary<string, object>> CommandNew
        {
            get
            {
                return new RelayCommand<Dictionary<string, object>>((_newAction) => { NewAction(_newAction); });
            }
        }



        public virtual RelayCommand<Button> Commandaddattachment__v
        {
            get
            {
                return new RelayCommand<Button>(AddAttachmentAction);
            }
        }


        /// <summary>
        /// In an edit state the current record is saved first, and a failed validation or save
        /// keeps the user on this page. In view states ImplicitSave returns true without saving.
        /// </summary>
        protected virtual void NewAction(Dictionary<string, object> args)
        {
            if (!ImplicitSave())
            {
                return;
            }

            // Only a boolean true under ContainsPopover opens the new record in an overlay. A
            // missing key, or any other value or type, navigates normally.
            if (args.TryGetValue("ContainsPopover", out var showModalValue) && showModalValue is bool b && b)
            {
                var overlayController = CommonServiceLocator.ServiceLocator.Current.GetInstance<OverlayController>();
                overlayController.OpenNewObjectInOverlay(args);
            }
            else
            {
                NavigationService.NavigateToNewObject(args);
            }

        }

        public RelayCommand<Dictionary<string, object>> CommandShowAll
        {
            get
            {
                return new RelayCommand<Dictionary<string, object>>(ShowAll);
            }
        }

        /// <summary>
        /// Defaults to the page title. Overrides can make the navigation title differ from
        /// GetTitle.
        /// </summary>
        public virtual string GetNavTitle()
        {
            return GetTitle();
        }

        /// <summary>
        /// Whether the command can run follows IsLaunchMediaEnabled at the moment the command is
        /// queried. The base LaunchMediaAction does nothing.
        /// </summary>
        [Obsolete]
        public RelayCommand Commandlaunch_media__v
        {
            get
            {
                return new RelayCommand(LaunchMediaAction, () => { return IsLaunchMediaEnabled; });
            }
        }

        /// <summary>
        /// Starts the argument dictionary for a new child record with only the child object name
        /// under SObjName. Overrides can add more keys, such as the parent id.
        /// </summary>
        public virtual Dictionary<string, object> GetCommandNewParameters(string childObj)
        {
            Dictionary<string, object> args = new Dictionary<string, object>
            {
                { "SObjName", childObj }
            };
            return args;
        }

        /// <summary>
        /// Notifies bindings that IsInOverlayMode may have changed, because the property's own
        /// setter raises nothing.
        /// </summary>
        public void CheckOverlay()
        {
            RaisePropertyChanged(nameof(IsInOverlayMode));
        }

        /// <summary>
        /// Passing validate as false skips validation entirely. A failed validation or save stays
        /// on the page, with no navigation and no overlay change.
        /// </summary>
        public virtual void Save(bool validate = true, bool allowAutoSend = true)
        {
            if (validate && !Validate())
            {
                return;
            }

            // allowAutoSend goes to DoSave, which passes it on to decide whether AutoSendSave runs
            // after a successful save.
            if (DoSave(allowAutoSend))
            {
                // From here on the save has succeeded, and only the navigation choice remains.
                if (IsInOverlayMode)
                {
                    // if overlay cannot be closed, go back to previous page.
                    if (ShowOverlayCloseButton)
                    {
                        // A Submit in a closable overlay goes back instead of closing. Other
                        // commands switch the VM to Edit state before the overlay closes and the
                        // VM is cleaned up.
                        if (CommandName != KnownCommand.Submit)
                        {
                            VMState = eObjectState.Edit;
                            CloseOverlay.Execute(null);
                        }
                        else
                        {
                            NavigationService.GoBack();
                        }
                    }
                    else
                    {
                        NavigationService.GoBack();
                    }
                }
                else
                {
                    // Outside an overlay the order of checks matters. The subclass hook comes
                    // first. Then records opened from error or unlock editing return to the home
                    // page with the history cleared. Last, the saved record either opens in
                    // details or returns to ReturnState.
                    if (this.ShouldGoBack())
                    {
                        NavigationService.GoBack();
                    }
                    else if (this.Model.IsFromErrorEdit || this.Model.IsFromUnlockAndEdit)
                    {
                        NavigationService.ClearHistory();
                        this.NavigationService.Navigate(typeof(VHomePage));
                    }
                    else
                    {
                        // Without a ReturnState a fresh details VM for the saved record is built,
                        // so the page shows stored values rather than this edit VM.
                        if (ReturnState == null)
                        {
                            NavigationService.Navigate(_sObjectName, ViewModeBuilder.CreateInstance(Model.id, _sObjectName, _recordtypeId, eObjectState.Details));
                        }
                        else
                        {
                            NavigateBacktoReturnState();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Base pages do not go back after a save. Overrides returning true take precedence over
        /// the error-edit and details navigation in Save.
        /// </summary>
        protected virtual bool ShouldGoBack()
        {
            return false;
        }

        public virtual void NavigateBack()
        {
            if (ReturnState != null)
            {
                NavigateBacktoReturnState();
            }
            else
            {
                NavigationService.GoBack();
            }
        }

        /// <summary>
        /// Validation runs first with its default arguments, and DoSave runs only when it passes,
        /// with auto send left on. It returns false when either step fails, and it never navigates.
        /// </summary>
        public virtual bool SaveWithoutNavigation()
        {
            CommandName = KnownCommand.Save;
            return Validate() && DoSave();
        }

        /// <summary>
        /// Collects the definitions of changed, writable, non-formula, non-rollup VM fields. With
        /// checkForRequired true only required fields are kept. For example, a changed optional
        /// text field appears only when false is passed.
        /// </summary>
        protected virtual HashSet<Field> GetChangedFields(bool checkForRequired = true)
        {
            return VMFields.Values.Where(x => (x.IsChanged && !x.ReadOnly && !x.DescribeControl.DescribeField.DefnField.FormulaField && !x.DescribeControl.DescribeField.DefnField.Rollup && (!checkForRequired || x.IsRequired))).Select(y => y.DescribeControl.DescribeField.DefnField).ToHashSet();
        }

        internal virtual void NavigateBacktoReturnState()
        {
            NavigationService.NavigateTo(ReturnState);
        }

        /// <summary>
        /// Gate for the rule-based checks in RunOfflineValidationRules and RunChildValidationRules.
        /// It is true here, so an override can turn rule checks off while the required, lookup text
        /// and number checks still run.
        /// </summary>
        internal virtual bool RunValidationRules()
        {
            return true;
        }

        /// <summary>
        /// Entries are "Type.field" names the deep clone must not copy at all: navigation, this
        /// list itself, parent links and attachment collections, which would otherwise be
        /// duplicated or loaded.
        /// </summary>
        private List<string> _cloneIgnoreFields = new List<string>{
            "VMBase._navigationService",
            "VMBase._cloneIgnoreFields",
            "DescribeBaseConfig.Parent",
            "VMBase._photoAttachments",
            "VMBase._attachments"
        };

        public List<string> CloneIgnoreFields => _cloneIgnoreFields;


        /// <summary>
        /// Entries are "Type.field" names the clone shares by reference with the original instead
        /// of copying. This is how errors produced on the clone reach this VM, and why CleanUpClone
        /// replaces these fields on the copy rather than clearing them.
        /// </summary>
        private List<string> _fieldsToKeep = new List<string>
        {
            "SObject._references",
            "VMBase._recordErrors",
            "VMBase._fieldErrors",
            "VMBase.<DataSvc>k__BackingField",
            "VMBase.DescrPageControl",
            "VMBase.VMFields",
            "VMBase._pickListDictionary"
        };

        public List<string> CloneFieldsToKeep => _fieldsToKeep;

        /// <summary>
        /// Both action menu VMs go into the lookup of objects that DeepClone is given to skip.
        /// Overrides can add more objects to the same lookup.
        /// </summary>
        public virtual ReferenceObjectLookup ObjectsToSkipForClone()
        {
            var lookup = new ReferenceObjectLookup();
            lookup.Add(this.ActionFlyoutVM);
            lookup.Add(this.TitleBarRightPanelActionsVM);
            return lookup;
        }

        /// <summary>
        /// Child list keys that RunChildValidationRules skips. The base returns none, and a null
        /// from an override is treated as an empty set.
        /// </summary>
        public virtual HashSet<string> ChildrenToExclude()
        {
            return new HashSet<string>();
        }

        /// <summary>
        /// Called after the copy has been validated, with the map from originals to copies. It runs
        /// while the copies are still filled, before CleanUpClone empties them.
        /// </summary>
        protected virtual void ExtraCloneValidation(CloneReferenceLookup objectMap) { }

        /// <summary>
        /// Order matters: the copy is flagged InCloneValidation before DoSave, so DoSave skips
        /// persistence, photo saves and auto send and only the validation side effects run.
        /// CleanUpClone must come last, after ExtraCloneValidation has read the object map.
        /// </summary>
        protected virtual bool ValidateByClone(bool usePageLayout = false)
        {
            CloneReferenceLookup objectMap = new CloneReferenceLookup();
            // The object map collects each original and its copy during the clone, and
            // CleanUpClone later walks that map.
            var clone = DeepCloneHelper.DeepClone(this, objectMap, ObjectsToSkipForClone(), CloneFieldsToKeep, CloneIgnoreFields);
            clone.InCloneValidation = true;
            clone.PreSaveCloneValidation();
            clone.DoSave(false);
            // The result comes from the copy's offline rules. Because the copy writes into this
            // VM's shared error collections, the messages remain here after CleanUpClone gives the
            // copy new ones.
            bool valid = clone.RunOfflineValidationRules(usePageLayout);
            ExtraCloneValidation(objectMap);
            CleanUpClone(objectMap);
            return valid;
        }

        /// <summary>
        /// Keys are the originals, values the copies. Originals get a FieldErrors change
        /// notification so the UI picks up errors written through shared collections. Copies have
        /// their error collections, page control, VM fields and references replaced with new empty
        /// instances instead of cleared, so the shared originals are not emptied.
        /// </summary>
        public virtual void CleanUpClone(CloneReferenceLookup objectMap)
        {
            foreach (var obj in objectMap.Keys)
            {
                if (obj is IFieldErrorSupport support)
                {
                    support.RaiseFieldErrorChanged();
                }
            }

            foreach (var obj in objectMap.Values)
            {
                if (obj is IFieldErrorSupport fieldErrorSupport)
                {
                    fieldErrorSupport.ClearFieldErrorCollection();
                }
                if (obj is IRecordErrorSupport recordErrorSupport)
                {
                    recordErrorSupport.ClearRecordErrorCollection();
                }
                if (obj is IDescribePageSupport describePageSupport)
                {
                    describePageSupport.ClearDescribePageControl();
                }
                if (obj is IVMFieldsSupport VMFieldSupport)
                {
                    VMFieldSupport.ClearVMFieldCollection();
                }
                if (obj is SObject sobjectCasted)
                {
                    sobjectCasted.References = new Dictionary<string, SObject>();
                }
            }
        }

        /// <summary>
        /// Without a data service it returns true, so callers assume rules may exist. Otherwise it
        /// is true when the object, or the object of any child service, has at least one rule; the
        /// first child with rules ends the search.
        /// </summary>
        public virtual bool HasValidationRules()
        {
            var hasValidation = false;
            if (this.DataSvc != null)
            {
                if (RepoValidationRules.GetValidationRules(this.DataSvc.ObjectName).Count > 0)
                {
                    hasValidation = true;
                }
                else
                {
                    foreach (var childSvc in this.DataSvc.GetChildren().Values)
                    {
                        if (RepoValidationRules.GetValidationRules(childSvc.ObjectName).Count > 0)
                        {
                            hasValidation = true;
                            break;
                        }
                    }
                }
            }
            else
            {
                hasValidation = true;
            }
            return hasValidation;
        }

        /// <summary>
        /// Temporarily fills a required but empty status__v with "active__v" so validation does not
        /// flag it, then restores the original value before returning. The return value reflects
        /// only _recordErrors, not the result of the validation call.
        /// </summary>
        public virtual bool Validate(bool usePageLayout = false, bool useCloneValidation = true)
        {
            // Model defaults are set before status is captured, so the value restored at the end
            // already includes them.
            this.Model.initDefaultValues(true);
            const string statusApiName = "status__v";
            var status = this.Model.status__v;
            // The status field is looked up by name on the model's object, and the required check
            // also takes the model's object type. For example, with no status value the field is
            // set to active__v before validation.
            var stateDfn = MetadataProvider.GetObjectField(statusApiName, this.Model.SObjName, true);
            if (MetadataProvider.GetIsRequired(this.Model.SObjName, stateDfn.Name,this.Model?.object_type__v) && string.IsNullOrEmpty(status))
            {
                this.Model.status__v = "active__v";
            }

            // enhancement to add additional data validation by mapping Model's data to a clone,
            // running logic from the clone and finally mapping the logic back to the Model
            if (useCloneValidation)
            {
                try
                {
                    // Clone validation runs on a deep copy of this VM; its field and record errors
                    // are kept shared with this instance through CloneFieldsToKeep, so errors
                    // raised on the copy show up here. Any exception from cloning falls back to
                    // validating this instance directly.
                    ValidateByClone(usePageLayout);
                }
                catch
                {
                    RunOfflineValidationRules(usePageLayout);
                }
            }
            else
            {
                RunOfflineValidationRules(usePageLayout);
            }

            // Handlers of CustomValidationInvoked run here. Any errors they add to RecordErrors
            // count in the result returned below.
            CustomValidations();
            // Restores the caller's status value; this must run after every validation path, or
            // the placeholder status would be saved.
            this.Model.status__v = status;
            return (_recordErrors.Count == 0);
        }

        /// <summary>
        /// The name used to read the value from the model. Overrides can map a VM field to a
        /// different model field, while error keys still use the definition name.
        /// </summary>
        public virtual string GetModelFieldName(VMField field)
        {
            return field.DescribeControl.DefnField.Name;
        }

        public virtual bool SkipFieldRequiredCheck(VMField field)
        {
            //required check for media thumbnail need to be skipped since this is view only
            return ConstantsAPI.SkipRequiredCheckFields.Contains(field.DescribeControl.DefnField.Name) || (field.IsHiddenByRule);
        }

        //Check RequiredFieldError
        public void CheckRequiredFieldError(VMField item)
        {
            // Only fields that already own an error list are checked, that is, those registered
            // through SetVMFields or AddVMFields. The value is read through GetModelFieldName,
            // while the error is keyed by the definition name. A pass clears only the required
            // message and leaves other errors on the field.
            var fieldName = GetModelFieldName(item);
            if (!_fieldErrors.ContainsKey(item.DescribeControl.DefnField.Name))
            {
                return;
            }
            if (!SkipFieldRequiredCheck(item) && item.CheckRequired(this) && !HasRequiredValue(fieldName))
            {
                SetFieldError(item.DescribeControl.DefnField, SeltaVo.Settings.MessageManager.ErrFieldRequired);
            }
            else
            {
                ClearFieldError(item.DescribeControl.DefnField, SeltaVo.Settings.MessageManager.ErrFieldRequired);
            }
        }

        /// <summary>
        /// Returns true without checking when there is no model or the model is to be discarded
        /// before save. When a page layout is requested but VMFields was never filled, it validates
        /// from the page describe instead.
        /// </summary>
        public virtual bool RunOfflineValidationRules(bool usePageLayout = false)
        {
            //Do not do reqired validation if DiscardBeforeSave
            if (Model == null || Model.DiscardBeforeSave())
            {
                return true;
            }

            // First LocalValidation
            if (usePageLayout && VMFields.Count == 0)
            {
                return ValidateRequiredByPageDescribe();
            }
            // Cleared before per-field checks; field errors gathered later are merged back in at
            // the end, so any record error not derived from a field is rebuilt on every run.
            RecordErrors.Clear();
            //found that there was a case where deleting a CLM Objective would result in an exception being thrown on CLMPresentationPage for a required validation rule against primary_selling_message__c field.
            //After debugging, it appears that this was due to a recent CLM record being synced (with the field populated) and so the legacy Primary Selling Message appearing in the list of available picklist items that the deleted Objective was unable to navigate away from
            //To prevent this from happening, only consider required and validation rule checking for fields that are on the current active page describe config. By changing the condition to also validate the page layout when the vmField has not been initialized yet.
            HashSet<string> fldsOnLayout = new HashSet<string>();
            // Each VM field goes through the same steps: its model name is recorded as on the
            // layout, then the dependent picklist metadata is refreshed, then the required check,
            // the lookup text error and the field rules run.
            foreach (var item in VMFields)
            {
                var fieldName = GetModelFieldName(item.Value);
                if (!string.IsNullOrEmpty(fieldName))
                {
                    fldsOnLayout.Add(fieldName);
                }

                DescribeFieldConfig dfc = item.Value.DescribeControl;
                Field field = dfc.DefnField;

                // Dependent picklist metadata is refreshed from the controlling field's current
                // value before the required check, since whether the field is required can depend
                // on it.
                if (dfc.ControllingField != null)
                {
                    var controllingFieldCurrentValue = string.Empty;
                    if (field.ControllingField.IsSomething())
                    {
                        controllingFieldCurrentValue = GetValue(field.ControllingField)?.ToString() ?? string.Empty;
                    }
                    item.Value.UpdatePicklistFieldMetadata(controllingFieldCurrentValue, SObjectName, this.Model?.object_type__v);
                }

                CheckRequiredFieldError(item.Value);

                // Lookup text errors are re-applied on every run because they are not produced by
                // rules.
                if (_lookUpTextErrors.TryGetValue(fieldName, out var lookUpTextErrorMsg) &&
                   !string.IsNullOrEmpty(lookUpTextErrorMsg))
                {
                    SetFieldError(field, lookUpTextErrorMsg);
                }

                foreach (var rule in RepoValidationRules.GetValidationRules(Model.SObjName, fieldName))
                {
                    var ruleError = ValidationHelpers.RunValidationRule(rule, this.Model);
                    // A rule can report on several fields. A passing rule clears only its own
                    // message from each location, so errors set by other sources stay.
                    foreach (var location in rule.ErrorLocations)
                    {
                        if (ruleError.IsSomething())
                        {
                            SetFieldError(location, ruleError);
                        }
                        else
                        {
                            ClearFieldError(location, rule.ErrorMsg);
                        }
                    }
                }
            }

            // The number checks walk every field of the object's describe, not just the layout,
            // and write directly into RecordErrors. A value that is too large on a field not shown
            // still blocks the save.
            var describe = MetadataProvider.GetDescribeObjectResult(this.Model.SObjName);
            if (describe != null)
            {
                // Check number field precision if user present value that exceed Field Length.
                // Turn on the number validation
                foreach (var field in describe.Fields)
                {
                    var fieldName = field.Name;
                    if (field.Type == FieldType.Number && !field.IsLookupField && !field.FormulaField && !field.Rollup)
                    {
                        int valueLength = 0;

                        // Integral case counts all digits of the absolute value, e.g. -12345 gives
                        // length 5, failing when Precision is 4.
                        if (field.IsIntegralType)
                        {
                            var value = ValidationHelpers.GetValueFromObject<long>(this.Model.GetValue(fieldName), false);
                            if (value != null)
                            {
                                var absValue = Math.Abs(value.Value);
                                valueLength = absValue.ToString(CultureInfo.InvariantCulture).Length;
                            }
                            if (valueLength > field.Precision)
                            {
                                RecordErrors.Add(ValidationErrorMsgLabel + field.Label + ": " + SeltaVo.Settings.MessageManager.ErrLargeNumber);
                            }
                            // A null value compares false on both sides, so empty fields never
                            // trigger the range message.
                            if (value > field.MaxValue || value < field.MinValue)
                            {
                                // The integral range message formats its limits with N0, so the
                                // group separators follow the current culture. For example, a
                                // maximum of 1000000 may show as 1,000,000.
                                var msg = VaultCrmCommonMessageManager.GetNumberValueValidationMessage(field.MinValue.ToString("N0", LocalizationUtils.Culture)
                                    , field.MaxValue.ToString("N0", LocalizationUtils.Culture)
                                    , field.Label);
                                RecordErrors.Add(ValidationErrorMsgLabel + field.Label + ": " + msg);
                            }
                        }
                        else
                        {
                            // Decimal case counts only integer digits against Precision minus
                            // Scale, e.g. 1234.5 with Precision 5 and Scale 2 gives 4 > 3, an
                            // error.
                            var value = ValidationHelpers.GetValueFromObject<decimal>(this.Model.GetValue(fieldName), false);
                            if (value != null)
                            {
                                var absValue = Math.Abs((decimal)value);
                                valueLength = absValue.ToString(CultureInfo.InvariantCulture).Split('.')[0].Length;
                            }
                            if (valueLength > field.Precision - field.Scale)
                            {
                                RecordErrors.Add(ValidationErrorMsgLabel + field.Label + ": " + SeltaVo.Settings.MessageManager.ErrLargeNumber);
                            }
                            if (value > field.MaxValue || value < field.MinValue)
                            {
                                // Decimal limits use the culture's default number format, which
                                // keeps their fraction digits, instead of N0.
                                var msg = VaultCrmCommonMessageManager.GetNumberValueValidationMessage(field.MinValue.ToString(LocalizationUtils.Culture)
                                    , field.MaxValue.ToString(LocalizationUtils.Culture)
                                    , field.Label);
                                RecordErrors.Add(ValidationErrorMsgLabel + field.Label + ": " + msg);
                            }

                        }
                    }
                }
            }

            // The rule checks below, including child rules, run only when the RunValidationRules
            // hook allows them. The required, lookup text and number checks above have already run
            // either way.
            if (RunValidationRules())
            {
                //Adding remaining validation rules where no field list is specified
                //exclude those rules for which we had a field in the layout (already did the check in the previous steps)
                foreach (var tmp in RepoValidationRules.GetValidationRules(this.Model.SObjName, string.Empty).Where(x => !fldsOnLayout.Contains(x.AssignedField)).ToList())
                {
                    var result = ValidationHelpers.RunValidationRule(tmp, this.Model);
                    // Unassigned rules produce record errors directly, while assigned rules go
                    // through field errors and are merged in below.
                    if (string.IsNullOrEmpty(tmp.AssignedField))
                    {
                        if (!string.IsNullOrWhiteSpace(result))
                        {
                            _recordErrors.Add(ValidationErrorMsgLabel + result);
                        }
                    }
                    else
                    {
                        foreach (var location in tmp.ErrorLocations)
                        {
                            if (result.IsSomething())
                            {
                                SetFieldError(location, result);
                            }
                            else
                            {
                                ClearFieldError(location, tmp.ErrorMsg);
                            }
                        }
                    }
                }
                RunChildValidationRules();
            }

            //These fields errors are returned for only specific platform from vault.
            //so it need to check whether the field erros equalt to records erros or not.
            var fieldErrors = GetFieldErrors();
            // Each message in a non-empty field error list becomes one record error of the form
            // "label: message". For example, a Required message on a field labelled Name becomes
            // "Name: Required" with the base prefix. Text that is already present is not added
            // twice.
            foreach (var fieldError in fieldErrors)
            {
                if (!_recordErrors.Contains(fieldError))
                {
                    _recordErrors.Add(fieldError);
                }
            }

            //Migration from GE Project
            return (_recordErrors.Count == 0);
        }

        //Clone Tablet Validation not Working as Expected for Bulk Shipment
        //Support bulk shipment during clone validation
        public virtual void PreSaveCloneValidation() { }

        //Migration from GE Project
        public virtual void CustomValidations()
        {
            // The base version only raises the event. An override that does not call the base
            // stops the handlers from running.
            CustomValidationInvoked?.Invoke(this, EventArgs.Empty);
        }
        //Migration from GE Project
        public event EventHandler CustomValidationInvoked;
        /// <summary>
        /// Checks RunValidationRules again because ValidateRequiredByPageDescribe calls this
        /// without checking it first.
        /// </summary>
        protected virtual void RunChildValidationRules()
        {
            if (!RunValidationRules())
                return;

            // Only the first child of each list is used to find the describe and rules; every
            // child in a list is assumed to be of the same object.
            var childToExclude = ChildrenToExclude() ?? new HashSet<string>();
            foreach (string key in this.Model.Children.Keys)
            {
                if (this.Model.Children[key] == null || !this.Model.Children[key].Any() || childToExclude.Contains(key))
                    continue;
                    
                var firstChild = this.Model.Children[key].FirstOrDefault();
                    
                if (firstChild == null)
                    continue;
                        
                var childDesc = MetadataProvider.GetDescribeObjectResult(firstChild.SObjName);
                    
                if (childDesc == null)
                    continue;
                        
                var childRules = RepoValidationRules.GetValidationRules(firstChild.SObjName);

                //when required by user we can have these references before entering "ValidateChildren"
                //but we do not rely on it since we cannot be sure it is ok to leave it pending
                foreach (var child in this.Model.Children[key])
                {
                    if (child.DiscardBeforeSave() || child.IsDeleted)
                        continue;
                    
                    foreach (var childField in childDesc.Fields)
                    {
                        // Before child rules run, each child that points to this record by id gets
                        // this Model as its reference, so parent fields in child rules read the
                        // unsaved values.
                        if (!string.IsNullOrEmpty(childField.ReferenceTo) && childField.RelationshipOutboundName!= null)
                        {
                            if (string.Equals(childField.ReferenceTo, Model.SObjName, StringComparison.OrdinalIgnoreCase))
                            {
                                if ((child.GetValue(childField.Name) as string) == this.Model.id)
                                {
                                    child.References[childField.RelationshipOutboundName] = Model;
                                }
                            }
                        }
                    }

                    foreach (var rule in childRules)
                    {
                        var ruleError = ValidationHelpers.RunValidationRule(rule, child);
                        // Child errors are deduplicated by message text only, so identical
                        // messages from different children show once.
                        if (!string.IsNullOrEmpty(ruleError) && !_recordErrors.Contains(ruleError))
                        {
                            _recordErrors.Add(ruleError);
                        }
                    }


                }
            }
        }

        /// <summary>
        /// Converts every message of every field that has errors, and skips empty lists. The
        /// enumeration is deferred, so it reflects FieldErrors at the time it is iterated.
        /// </summary>
        public virtual IEnumerable<string> GetFieldErrors()
        {
            return FieldErrors.Where(x => x.Value.Count > 0)
                .SelectMany(entry => entry.Value.Select(error => GetRecordErrorFromFieldError(entry.Key, error)));
        }

        /// <summary>
        /// Prefers the VM field's label, and falls back to the metadata label, with an empty
        /// default, for fields not on the VM. For example, name__v labelled Name with the message
        /// Required gives "Name: Required". ClearFieldError relies on getting the same text back.
        /// </summary>
        public virtual string GetRecordErrorFromFieldError(string fieldName, string errorMessage)
        {
            string fieldLabel;
            if (VMFields.TryGetValue(fieldName, out var vmField))
            {
                fieldLabel = vmField.DescribeControl.DefnField.Label ?? string.Empty;
            }
            else
            {
                fieldLabel = MetadataProvider.GetObjectFieldLabel(fieldName, SObjectName, "");
            }

            return ValidationErrorMsgLabel + fieldLabel + ": " + errorMessage;
        }

        /// <summary>
        /// Fallback used when no VM fields exist. It walks the page describe sections directly and
        /// reports all errors as record errors, never as field errors.
        /// </summary>
        private bool ValidateRequiredByPageDescribe()
        {
            //local validation is not needed when there is no page describe control.
            //return true in that case, to avoid an index error on the details page.
            if (DescrPageControl == null)
            {
                return true;
            }

            // Errors are rebuilt from scratch on this path too. Field errors are neither read nor
            // written here.
            RecordErrors.Clear();
            HashSet<string> fldsOnLayout = new HashSet<string>();
            foreach (var section in DescrPageControl.VSections)
            {
                foreach (var baseControl in section.PageFields)
                {
                    //handle custom leaks which are not browsable
                    var fieldName = baseControl.GetFieldName();
                    if (!string.IsNullOrEmpty(fieldName))
                    {
                        fldsOnLayout.Add(fieldName);
                        // The definition is looked up by SObjectName, while the rules and the
                        // describe below use the model's object name.
                        Field fieldDefinition = MetadataProvider.GetFieldDefn(SObjectName, fieldName);
                        if (fieldDefinition != null)
                        {
                            var requiredCheck = baseControl.Required;
                            // A dependent picklist with no options, or only the empty "--None--"
                            // entry, cannot be filled, so its required check is turned off.
                            if (!string.IsNullOrEmpty(fieldDefinition.ControllingField)
                                && !(fieldDefinition.Type == FieldType.Picklist && fieldDefinition.Multivalue)
                                && _pickListDictionary.TryGetValue(fieldDefinition.Name, out var _pickList))
                            {
                                if (_pickList.Count == 0 || (_pickList.Count == 1 && string.IsNullOrEmpty(_pickList[0].Value)))
                                {                                    
                                    requiredCheck = false;
                                }
                            }
                            if (requiredCheck)
                            {
                                if (!HasRequiredValue(fieldDefinition.Name))
                                {
                                    ObservableCollection<TortenexPicklistEntry> tortenexPicklistEntries = null;
                                    // Also skips the required error when the field's picklist
                                    // exists but is empty.
                                    if (!(_pickListDictionary.TryGetValue(fieldDefinition.Name, out tortenexPicklistEntries) && tortenexPicklistEntries.Count == 0))
                                        RecordErrors.Add(ValidationErrorMsgLabel + fieldDefinition.Label + ": " + SeltaVo.Settings.MessageManager.ErrFieldRequired);
                                }
                            }

                            // Field rule messages get the field label as a prefix and go directly
                            // to record errors. The VM-field path stores them as field errors
                            // instead.
                            foreach (var tmp in RepoValidationRules.GetValidationRules(this.Model.SObjName, fieldDefinition.Name))
                            {
                                var ruleError = ValidationHelpers.RunValidationRule(tmp, this.Model);
                                if (!string.IsNullOrEmpty(ruleError))
                                {
                                    RecordErrors.Add(ValidationErrorMsgLabel + fieldDefinition.Label + ": " + ruleError);
                                }
                            }
                        }
                    }
                }
            }

            var describe = MetadataProvider.GetDescribeObjectResult(this.Model.SObjName);
            if (describe != null)
            {
                // Check number field precision if user present value that exceed Field Length.
                foreach (var field in describe.Fields ?? Enumerable.Empty<Field>())
                {
                    var fieldName = field.Name;
                    if (field.Type == FieldType.Number)
                    {
                        int valueLength = 0;
                        // Unlike the VM-field path, this uses Scale == 0 to choose the integral
                        // case and has no min or max range check.
                        if (field.Scale == 0)
                        {
                            var value = ValidationHelpers.GetValueFromObject<long>(this.Model.GetValue(fieldName), false);
                            if (value != null)
                            {
                                var absValue = Math.Abs(value.Value);
                                valueLength = absValue.ToString(CultureInfo.InvariantCulture).Length;
                            }
                        }
                        else
                        {
                            var value = ValidationHelpers.GetValueFromObject<decimal>(this.Model.GetValue(fieldName), false);
                            if (value != null)
                            {
                                var absValue = Math.Abs((decimal)value);
                                valueLength = absValue.ToString(CultureInfo.InvariantCulture).Split('.')[0].Length;
                            }
                        }

                        if (valueLength > field.Precision - field.Scale)
                        {
                            RecordErrors.Add(ValidationErrorMsgLabel + field.Label + ": " + SeltaVo.Settings.MessageManager.ErrLargeNumber);
                        }
                    }
                }
            }
            //Adding remaining validation rules where no field list is specified
            //exclude those rules for which we had a field in the layout (already did the check in the previous steps)
            foreach (var tmp in RepoValidationRules.GetValidationRules(this.Model.SObjName, string.Empty).ToList().Where(x => !fldsOnLayout.Contains(x.AssignedField)))
            {
                var result = ValidationHelpers.RunValidationRule(tmp, this.Model);
                if (!string.IsNullOrWhiteSpace(result))
                {
                    _recordErrors.Add(ValidationErrorMsgLabel + result);
                }
            }
            RunChildValidationRules();
            return RecordErrors.Count == 0;
        }

        //injects validation errors after other validation has run
        protected void AddRecordError(string errorMsg)
        {
            // Duplicate text is ignored, so running the same check again does not stack identical
            // messages.
            if (!RecordErrors.Contains(errorMsg))
            {
                RecordErrors.Add(errorMsg);
            }
        }

        //ViewModel property for checking required fields.

        // Checks if the value corresponding to the input string exists and is not null/whitespace
        internal virtual bool HasRequiredValue(string name)
        {
            // Whitespace-only strings count as missing; non-string values such as 0 or false count
            // as present.
            if (_model == null || name == null)
            {
                return false;
            }
            var value = _model.GetValue(name);
            if (value == null)
            {
                return false;
            }
            if (value is string && (value as string).Trim() == String.Empty)
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Saves without navigating only when in edit, insert or clone state. Any other state
        /// returns true without saving, so callers may go on.
        /// </summary>
        public virtual bool ImplicitSave()
        {
            if (IsEditMode())
            {
                // CommandName becomes Save, and the save below runs with auto send off. A failed
                // validation returns false before anything is written.
                CommandName = KnownCommand.Save;
                if (!Validate())
                {
                    return false;
                }
                else
                {
                    if (!DoSave(false))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public virtual bool DoSave(bool allowAutoSend = true)
        {
            // Starts as true, so a clone-validation copy reports success without saving anything.
            bool ret = true;
            // A VM flagged for clone validation must never persist, auto send or fire
            // OnSaveSucceeded; ValidateByClone relies on this.
            if (!InCloneValidation)//make sure important functions are not triggered if vm only used for validation
            {
                SavePhotoAttachmentsIfNeeded();
                // Formula fields are recalculated after photo attachments are saved and just
                // before the data service save, so the stored values match the final model.
                CalculateFormulaFields();
                // RelatedChildrenToSave is null in the base class. Subclasses list the child keys
                // to save together with the parent.
                ret = DataSvc.Save(this.Model, RelatedChildrenToSave());
                if (ret)
                {
                    if (allowAutoSend)
                    {
                        AutoSendSave();
                    }
                    // Lookup data fetchers learn about the saved model before OnSaveSucceeded
                    // runs.
                    NotifyDataFetcher(this.Model);
                    OnSaveSucceeded?.Invoke(this.Model);
                }
            }
            return ret;
        }


        protected virtual void AutoSendSave()
        {
            // A save made inside an overlay never triggers auto send.
            if (!IsInOverlayMode)
            {
                //if ReturnState is the page where only LicenseGroup hasn't been created, but others are ready, we shouldn't sync now.
                if (ReturnState == null || ReturnState.State == eObjectState.Details || ReturnState.State == eObjectState.ViewAll)
                {
                    RealTimeSyncUtils.TriggerAutoSend();
                }
            }
        }

        protected virtual void AutoSendDelete()
        {
            RealTimeSyncUtils.TriggerAutoSend(); // schedule AutoSend after current active sync completes or when next sync starts
        }
        /// <summary>
        /// Copies a non-empty object type into Parameters under object_type__v, overwriting any
        /// earlier value. An empty object type leaves Parameters as they are.
        /// </summary>
        protected virtual void AddDefaultParameters()
        {
            if (!string.IsNullOrEmpty(Model.object_type__v))
            {
                Parameters["object_type__v"] = Model.object_type__v;
            }
        }

        /// <summary>
        /// Does nothing without a model. Otherwise it opens a fresh VM for the same id in Edit
        /// state, keyed by this VM's object name and record type.
        /// </summary>
        public virtual void Edit()
        {
            if (this.Model == null)
            {
                return;
            }
            NavigationService.Navigate(_sObjectName, ViewModeBuilder.CreateInstance(this.Model.id, _sObjectName, _recordtypeId, eObjectState.Edit));
        }

        /// <summary>
        /// Builds a Clone-state VM for the same id. It passes the model's object type where other
        /// navigations pass _recordtypeId, and passes no extra parameters.
        /// </summary>
        internal void SalesforceClone()
        {
            if (this.Model == null)
            {
                return;
            }
            // When the builder returns null nothing happens. Otherwise the new VM prepares its
            // copied model before navigation shows it.
            VMBase vm = ViewModeBuilder.CreateInstance(this.Model.id, this.Model.SObjName, this.Model.object_type__v, eObjectState.Clone, null);
            if (vm != null)
            {
                //share alotment icon is invisible after cloned in Catetory 2
                vm.InitializeClonedObject();
                this._navigationService.Navigate(this.Model.SObjName, vm);
            }
        }

        internal virtual void InitializeClonedObject()
        {
            this.Model.InitializeClonedObject();
        }

        /// <summary>
        /// Opens a ViewAll VM for this record with the given arguments, and needs a model to take
        /// the id from.
        /// </summary>
        protected virtual void ShowAll(Dictionary<string, object> args)
        {
            _navigationService.Navigate(_sObjectName, ViewModeBuilder.CreateInstance(this.Model.id, _sObjectName, _recordtypeId, eObjectState.ViewAll, args));
        }

        private bool _IsAddAttachmentEnabled;
        /// <summary>
        /// The four enabled flags have protected setters. Through WhenAnyValue they drive the
        /// can-execute state of the matching commands once CreateVMCommands has built them.
        /// </summary>
        public virtual bool IsAddAttachmentEnabled
        {
            get
            {
                return _IsAddAttachmentEnabled;
            }
            protected set
            {
                SetProperty(ref _IsAddAttachmentEnabled, value, nameof(IsAddAttachmentEnabled));
            }
        }
        /// <summary>
        /// Each command VM starts as a no-op. It is replaced only when the layout lists the
        /// matching action, so pages without that action keep the no-op.
        /// </summary>
        private VMCommand<Button, Unit> _addAttachmentCmdVM = VMCommand<Button, Unit>.NoOp;
        public VMCommand<Button, Unit> AddAttachmentCmdVM
        {
            get { return _addAttachmentCmdVM; }
            set { SetProperty(ref _addAttachmentCmdVM, value, nameof(AddAttachmentCmdVM)); }
        }

        private bool _IsSaveEnabled;
        public virtual bool IsSaveEnabled
        {
            get
            {
                return _IsSaveEnabled;
            }
            protected set
            {
                SetProperty(ref _IsSaveEnabled, value, nameof(IsSaveEnabled));
            }
        }
        private VMCommand _saveCmdVM = VMCommand.NoOp;
        public VMCommand SaveCmdVM
        {
            get { return _saveCmdVM; }
            private set { SetProperty(ref _saveCmdVM, value, nameof(SaveCmdVM)); }
        }

        private bool _IsSubmitEnabled;
        public virtual bool IsSubmitEnabled
        {
            get
            {
                return _IsSubmitEnabled;
            }
            protected set
            {
                SetProperty(ref _IsSubmitEnabled, value, nameof(IsSubmitEnabled));
            }
        }
        private VMCommand _submitCmdVM = VMCommand.NoOp;
        public VMCommand SubmitCmdVM
        {
            get { return _submitCmdVM; }
            set { SetProperty(ref _submitCmdVM, value, nameof(SubmitCmdVM)); }
        }

        private bool _IsDeleteEnabled;
        public virtual bool IsDeleteEnabled
        {
            get
            {
                return _IsDeleteEnabled;
            }
            protected set
            {
                SetProperty(ref _IsDeleteEnabled, value, nameof(IsDeleteEnabled));
            }
        }
        private VMCommand _deleteCmdVM = VMCommand.NoOp;
        public VMCommand DeleteCmdVM
        {
            get { return _deleteCmdVM; }
            set { SetProperty(ref _deleteCmdVM, value, nameof(DeleteCmdVM)); }
        }

        private bool _IsLaunchMediaEnabled;
        public virtual bool IsLaunchMediaEnabled
        {
            get
            {
                return _IsLaunchMediaEnabled;
            }
            protected set
            {
                SetProperty(ref _IsLaunchMediaEnabled, value, nameof(IsLaunchMediaEnabled));
            }
        }

        /// <summary>
        /// Subscriptions registered through AddRxDisposable. Cleanup disposes them together with
        /// the model.
        /// </summary>
        private readonly List<IDisposable> _rxDisposables = new List<IDisposable>();
        /// <summary>
        /// Needs DescrPageControl. For each layout action it maps the name to a known command and
        /// builds a reactive command whose can-execute follows the matching enabled flag. Unknown
        /// action names are skipped, and a name that appears twice replaces the earlier command.
        /// </summary>
        internal virtual void CreateVMCommands()
        {
            //Changes to the Details Page of Clone and Save are made
            IsDeleteEnabled = IsDeleteable();

            foreach (var action in DescrPageControl.DescribeLayoutActions)
            {
                var known = action.Name switch
                {
                    "addattachment__v" => KnownCommand.AddAttachment,
                    "delete__v" => KnownCommand.Delete,
                    "save__v" => KnownCommand.Save,
                    "submit__v" => KnownCommand.Submit,
                    _ => KnownCommand.None,
                };

                // IsDeleteEnabled was set before this loop, so the delete command starts with the
                // right can-execute value.
                switch (known)
                {
                    case KnownCommand.AddAttachment:
                        AddAttachmentCmdVM = new VMCommand<Button, Unit>(
                        ReactiveCommand.Create<Button>(button => AddAttachmentAction(button),
                        this.WhenAnyValue(vm => vm.IsAddAttachmentEnabled)),
                        action.Name, GetAddAttachmentButtonLabel(), known, isAllowing: true, isShowing: true);
                        break;
                    case KnownCommand.Delete:
                        DeleteCmdVM = new VMCommand(
                        ReactiveCommand.Create(ConfirmDelete,
                        this.WhenAnyValue(vm => vm.IsDeleteEnabled)),
                        action.Name, GetDeleteButtonLabel(), known, isAllowing: true, isShowing: true);
                        break;
                    case KnownCommand.Save:
                        // Save is allowed only when the model is editable, and Submit only when
                        // the object may be updated. Both are shown either way.
                        SaveCmdVM = new VMCommand(
                        UsesAsyncSave
                            ? ReactiveCommand.CreateFromTask(() => SaveActionAsync(KnownCommand.Save), this.WhenAnyValue(vm => vm.IsSaveEnabled))
                            : ReactiveCommand.Create(SaveAction, this.WhenAnyValue(vm => vm.IsSaveEnabled)),
                        action.Name, GetSaveButtonLabel(), known, isAllowing: IsEditable(), isShowing: true);
                        break;
                    case KnownCommand.Submit:
                        SubmitCmdVM = new VMCommand(
                        ReactiveCommand.Create(SubmitAction, this.WhenAnyValue(vm => vm.IsSubmitEnabled)),
                        action.Name, GetSubmitButtonLabel(), known, isAllowing: MetadataProvider.CanUpdate(DescrPageControl.ObjectName), isShowing: true);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Async void because it is bound as a command; Delete runs only from the dialog's confirm
        /// button.
        /// </summary>
        public async virtual void ConfirmDelete()
        {
            await new TortenexWarning(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CONFIRM_DELETE, MessageCatalogConstants.MSG_CAT_COMMON, "Are you sure?"),
                         MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_DELETE, MessageCatalogConstants.MSG_CAT_COMMON, "Delete"),
                         MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel"),
                         (Object o, RoutedEventArgs e) => { Delete(true); }).Show();
        }

        /// <summary>
        /// Does nothing when no data service is set. The merge status is set back from the current
        /// navigation after the delete, whatever it was before.
        /// </summary>
        public virtual void Delete(bool goBack)
        {
            if (this.DataSvc == null)
            {
                return;
            }
            // Merge is turned off around the delete so a background sync merge cannot act on the
            // record in between, then restored to match the current page.
            var autoSyncMergeMgr = ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>();
            autoSyncMergeMgr.SetMergeStatus(false);

            this.DataSvc.Delete(this.Model);
            // Logs the delete with text such as "Delete account__v with id 123", then notifies
            // lookup fetchers and schedules auto send.
            ActivityLog.updateActionLog("Delete", this.Model.SObjName, string.Format("Delete {0} with id {1}", this.Model.SObjName, this.Model.id));
            NotifyDataFetcher(this.Model);
            AutoSendDelete();

            var autoSyncNavHelpers = ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>();
            autoSyncMergeMgr.SetMergeStatus(autoSyncNavHelpers.CheckCurrentNavMergeStatus());

            // The caller chooses whether to leave the page. ConfirmDelete passes true.
            if (goBack)
            {
                _navigationService.GoBack();
            }
        }

        protected virtual string GetDeleteButtonLabel()
        {
            return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_DELETE, MessageCatalogConstants.MSG_CAT_COMMON, "Delete");
        }

        /// <summary>
        /// Marks the command as Save and then calls Save with validation and auto send on.
        /// </summary>
        private void SaveAction()
        {
            CommandName = KnownCommand.Save;
            Save();
        }

        protected virtual string GetSaveButtonLabel()
        {
            return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SAVE, MessageCatalogConstants.MSG_CAT_COMMON, "Save");
        }

        /// <summary>
        /// Runs synchronously despite the Task signature; Save is not awaited.
        /// </summary>
        protected virtual async Task SaveActionAsync(KnownCommand saveType, bool validate = true)
        {
            CommandName = saveType;
            Save(validate);
        }
        protected virtual string GetSubmitButtonLabel()
        {
            return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SUBMIT, MessageCatalogConstants.MSG_CAT_COMMON, "Submit");
        }

        protected virtual void SubmitAction()
        {
            // In view mode the record is reloaded first; if it is gone or no longer editable,
            // submission stops and the merge state is restored.
            if (IsViewMode())
            {
                var autoSyncMergeMgr = ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>();
                autoSyncMergeMgr.SetMergeStatus(false);
                var submitted = DataServiceUtils.GetObjectFromId(SObjectName, Model.id);
                if (submitted == null || !submitted.IsEditable())
                {
                    var autoSyncNavHelpers = ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>();
                    autoSyncMergeMgr.SetMergeStatus(autoSyncNavHelpers.CheckCurrentNavMergeStatus());
                    MessageUtils.DisplayPageRefreshNeeded(SObjectName + " Submission");
                    return;
                }
            }

            // Merge stays off for the submit path here; it is not re-enabled in this method.
            var autoSyncMergeMgr2 = ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>();
            autoSyncMergeMgr2.SetMergeStatus(false);
  
            // After the checks, the save goes through Save with validation, so a failed validation
            // ends the submit without navigating.
            CommandName = KnownCommand.Submit;
            Save();
        }

        protected virtual string GetAddAttachmentButtonLabel()
        {
            return AttachmentAndContentDocumentUtil.GetAddAttachmentLabel();
        }

        /// <summary>
        /// The flyout is attached to the button rather than shown, so it opens on the button's next
        /// activation. An empty list occurs when neither camera nor file attach is available.
        /// </summary>
        protected virtual void AddAttachmentAction(Button btn)
        {
            // Generate the flyout menu
            Flyout flyout = new Flyout() { AreOpenCloseAnimationsEnabled = false, Placement = FlyoutPlacementMode.BottomEdgeAlignedLeft };
            // The flyout is rebuilt on every call and replaces any flyout already on the button.
            flyout.FlyoutPresenterStyle = Microsoft.UI.Xaml.Application.Current.Resources["MoreButtonFlyoutStyle"] as Style;

            ActionItemListCtrl flyoutCtrl = new ActionItemListCtrl();
            flyoutCtrl.PlacementTargetButton = btn;

            var listItems = new List<ActionItem>();
            if (PhotoAttachmentHelpers.IsWindowsCameraInstalled())
            {
                //Need "Capture photo" instead of "Use Camera"
                listItems.Add(new ActionItem(null)
                {
                    DisplayName = MessageManager.getMessageCatalogWithDefault("CAPTURE_PHOTO", MessageCatalogConstants.MSG_CAT_IPAD, "Capture Photo"),
                    CommandPath = nameof(this.Commandattachfromcamera__v),
                    DSButtonStyle = DSButtonStyle.Default,
                    DSButtonType = DSButtonType.None
                });
            }
            if (PhotoAttachmentHelpers.IsFilePhotoAttachEnabled())
            {
                listItems.Add(new ActionItem(null)
                {
                    DisplayName = MessageManager.getMessageCatalogWithDefault("PHOTO_LIBRARY", MessageCatalogConstants.MSG_CAT_IPAD, "Photo Library"),
                    CommandPath = nameof(this.Commandattachfromphotolibrary__v),
                    DSButtonStyle = DSButtonStyle.Default,
                    DSButtonType = DSButtonType.None
                });
            }

            // Each item's CommandPath names one of this VM's attach commands, and the VM itself is
            // given as the action object.
            flyoutCtrl.DataContext = new VMActionItems(this, listItems) { ActionObject = this };

            flyout.Content = flyoutCtrl;
            btn.Flyout = flyout;
        }

        /// <summary>
        /// Empty in the base class. It is the action behind the obsolete launch media command.
        /// </summary>
        protected virtual void LaunchMediaAction()
        {

        }


        public string AddAttachmentText
        {
            get { return AttachmentAndContentDocumentUtil.GetAddAttachmentLabel(); }
        }

        public bool ShowAddAttachmentProperty
        {
            get { return ShowAddAttachment(); }
        }

        /// <summary>
        /// Shown only when photo attachments are enabled and the VM is in an edit state. Other
        /// states hide the control.
        /// </summary>
        public virtual bool ShowAddAttachment()
        {
            return PhotoAttachmentHelpers.IsPhotoAttachmentEnabled() && IsEditMode();
        }

        // [Mobile Attachment] iPad support attachment
        /// <summary>
        /// Attach from photo library.
        /// </summary>
        public virtual RelayCommand Commandattachfromphotolibrary__v
        {
            get { return new RelayCommand(AttachFromPhotoLibrary); }
        }

        /// <summary>
        /// Attach photograph from the photo library.
        /// </summary>
        private async void AttachFromPhotoLibrary()
        {
            // A null result adds nothing. Otherwise the new attachment goes into both lists
            // whatever its extension. Reading PhotoAttachments first loads the stored attachments
            // if they were not loaded yet, so the new entry lands after them.
            var photoAttachment = await AttachmentPhotoHelpers.AddPhotoLibraryAttachment(this.Model, false);
            if (photoAttachment != null)
            {
                var vmAttach = new ViewModel.NotesAndAttachments.VMAttachment(photoAttachment, this);
                PhotoAttachments.Add(vmAttach);
                Attachments.Add(vmAttach);
            }
        }

        /// <summary>
        /// Attach from camera - same as windows camera
        /// </summary>
        public virtual RelayCommand Commandattachfromcamera__v
        {
            get { return new RelayCommand(AttachFromCamera); }
        }


        /// <summary>
        /// Attach photo from camera
        /// </summary>
        private async void AttachFromCamera()
        {
            // Follows the same steps as the photo library path: a null result is ignored, and a
            // captured photo is added to both lists.
            var photoAttachment = await AttachmentPhotoHelpers.CapturePhotoAttachment(this.Model, false);
            if (photoAttachment != null)
            {
                var vmAttach = new ViewModel.NotesAndAttachments.VMAttachment(photoAttachment, this);
                PhotoAttachments.Add(vmAttach);
                Attachments.Add(vmAttach);
            }
        }

        private ObservableCollection<ViewModel.NotesAndAttachments.VMAttachment> _photoAttachments;
        public ObservableCollection<ViewModel.NotesAndAttachments.VMAttachment> PhotoAttachments
        {
            get
            {
                // Both collections load together; the check on _attachments covers
                // _photoAttachments too.
                if (_attachments == null)
                {
                    LoadAttachment();
                }

                return _photoAttachments;
            }
            set
            {
                if (_photoAttachments != value)
                {
                    _photoAttachments = value;
                }
            }
        }
        private ObservableCollection<ViewModel.NotesAndAttachments.VMAttachment> _attachments;
        public ObservableCollection<ViewModel.NotesAndAttachments.VMAttachment> Attachments
        {
            get
            {
                if (_attachments == null)
                {
                    LoadAttachment();
                }

                return _attachments;
            }
            set
            {
                if (_attachments != value)
                {
                    _attachments = value;
                }
            }
        }

        /// <summary>
        /// Replaces both collections, dropping any unsaved entries they held, then fills them from
        /// the stored attachments and content documents of the model. Each entry's read-only flag
        /// comes from InlineAttachmentsReadOnly.
        /// </summary>
        internal void LoadAttachment()
        {
            _attachments = new ObservableCollection<ViewModel.NotesAndAttachments.VMAttachment>();
            _photoAttachments = new ObservableCollection<ViewModel.NotesAndAttachments.VMAttachment>();

            var attachments = AttachmentAndContentDocumentUtil.GetAttachmentAndContentDocumentForSObject(this.Model);
            foreach (var attach in attachments)
            {
                var vmAttach = new ViewModel.NotesAndAttachments.VMAttachment(attach, this);
                vmAttach.IsReadOnly = InlineAttachmentsReadOnly;
                _attachments.Add(vmAttach);
                // Image attachments are placed in both collections as the same VMAttachment
                // instance.
                if (attach.IsImageFileExtension())
                {
                    _photoAttachments.Add(vmAttach);
                }
            }
        }

        protected virtual void SavePhotoAttachmentsIfNeeded()
        {
            //if IsAttachmentOnLayout, we need to save the Attachment and Content Document to the respective source tables.
            if (DescrPageControl?.IsAttachmentOnLayout ?? false)
            {
                // Reading Attachments here loads the stored entries if needed. Only entries
                // flagged as new or changed are written.
                if (Attachments?.Count > 0 && !InCloneValidation)
                {
                    foreach (var attach in Attachments)
                    {
                        var photo = attach.Attachment;
                        if (photo.IsNew_vod || photo.IsChanged_vod)
                        {
                            AttachmentAndContentDocumentUtil.DoAttachmentAndContentDocumentSave(photo);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// flag to indicate if editing of the attachments displayed on the details page via the inline attachment list view is allowed
        /// </summary>
        protected virtual bool InlineAttachmentsReadOnly
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Null in the base class, which DoSave passes to the data service as the set of children
        /// to save.
        /// </summary>
        protected virtual ISet<string> RelatedChildrenToSave()
        {
            return null;
        }

        /// <summary>
        /// For example, asking for Loading returns this VM's Loading flag, not a model field. The
        /// lookup is by exact public property name.
        /// </summary>
        public virtual object GetValue(string fieldName)
        {
            // A VM property with the field's name takes precedence over the model field when
            // reading.
            PropertyInfo property = GetType().GetRuntimeProperty(fieldName);
            if (property != null)
            {
                return property.GetValue(this);
            }
            if (this.Model != null)
            {
                return this.Model.GetValue(fieldName);
            }
            return null;
        }

        /// <summary>
        /// For example, a name that is only a model field, such as name__v, writes only the model,
        /// and a name that is only a VM property writes only the VM.
        /// </summary>
        public virtual void SetValue(string fieldName, object value)
        {
            // When both exist, both the VM property and the model field are written.
            PropertyInfo property = GetType().GetRuntimeProperty(fieldName);
            if (property != null)
            {
                property.SetValue(this, value);
            }
            if (this.Model != null)
            {
                this.Model.SetValue(fieldName, value);
            }
        }

        /// <summary>
        /// Edit, Insert and Clone count as edit mode. Details and ViewAll count as view mode in
        /// IsViewMode, and any other state is neither.
        /// </summary>
        public virtual bool IsEditMode()
        {
            return VMState == eObjectState.Edit || VMState == eObjectState.Insert || VMState == eObjectState.Clone;
        }

        internal virtual bool IsViewMode()
        {
            return VMState == eObjectState.Details || VMState == eObjectState.ViewAll;
        }

        /// <summary>
        /// New and cloned records, a missing model or an empty name__v fall back to a generic
        /// title: a task's subject, else the object label, else empty. Otherwise the model's
        /// display name is used.
        /// </summary>
        public virtual string GetTitle()
        {
            if (_model == null || VMState == eObjectState.Insert || VMState == eObjectState.Clone || string.IsNullOrEmpty(_model.name__v))
            {
                if (SObjectName.Equals("Task") && _model is MTask task)
                {
                    return task.Subject ?? string.Empty;
                }
                var describe = MetadataProvider.GetDescribeObjectResult(SObjectName);
                if (describe != null)
                {
                    return describe.Label;
                }
                return string.Empty;
            }
            return _model.DisplayName;
        }

        /// <summary>
        /// Uses the object type's label with _vod and __c removed; for example, the label
        /// Sample_vod__c becomes Sample. When an object type is set but has no label, the result is
        /// empty. It needs a model.
        /// </summary>
        internal virtual string GetSubTitle()
        {
            if (!string.IsNullOrEmpty(this.Model.object_type__v))
            {
                string objectTypeLabel = MetadataProvider.GetObjectTypeLabelById(this.Model.object_type__v, this.Model.SObjName, default(ObjectTypeFilter));
                if (!string.IsNullOrEmpty(objectTypeLabel))
                {
                    return objectTypeLabel.Replace("_vod", "").Replace("__c", "");
                }
            }
            else
            {
                var describe = MetadataProvider.GetDescribeObjectResult(SObjectName);
                if (describe != null)
                {
                    return describe.Label;
                }
            }
            return string.Empty;
        }

        internal virtual UIElement GetDetailPageListViewHeader()
        {
            return null;
        }

        internal virtual string GetObjectId(string id)
        {
            return id;
        }

        /// <summary>
        /// Returns the values in list order, including the empty value of the None entry when there
        /// is one. An unknown field gives an empty list.
        /// </summary>
        public List<string> GetPicklistValues(string fieldName)
        {
            List<string> values = new List<string>();
            if (_pickListDictionary.TryGetValue(fieldName, out var pickList))
            {
                foreach (var entry in pickList)
                {
                    values.Add(entry.Value);
                }
            }
            return values;
        }

        /// <summary>
        /// Removes only the first entry with that value. A null value or an unknown field does
        /// nothing. The list is edited in place.
        /// </summary>
        public void RemovePicklistEntry(string fieldName, string entryValue)
        {
            if (entryValue == null)
            {
                return;
            }
            if (_pickListDictionary.TryGetValue(fieldName, out var pickList))
            {
                var entry = pickList.FirstOrDefault(x => x.Value == entryValue);
                if (entry != null)
                {
                    pickList.Remove(entry);
                }
            }
        }

        /// <summary>
        /// The columns the data service selects for one layout field: here just the field's own
        /// name, and overrides can add related columns.
        /// </summary>
        protected virtual ISet<string> ToSelectFieldName(Field field)
        {
            return new HashSet<string> { field.Name };
        }

        /// <summary>
        /// Must run before InitInstance, which reads the parents of DataSvc. The layout is resolved
        /// only when this VM implements ILayoutResolver.
        /// </summary>
        internal virtual void GetDataService()
        {
            // Cache key is object, record type and whether the page is editable, plus the layout
            // name when one resolves, e.g. "account__v.R1.True.L1". Services with the same key are
            // shared.
            string key = SObjectName + "." + RecordTypeId + "." + (VMState != eObjectState.Details && VMState != eObjectState.ViewAll).ToString();
            DescribeLayout layout = (this as ILayoutResolver)?.ResolveLayout();
            if (layout != null)
            {
                key = key + "." + layout.Name;
            }
            DataSvc = DataServiceFactory.GetInstance(key);
            // A null ObjectName marks a new factory instance; setup runs only once per key.
            if (DataSvc.ObjectName == null)
            {
                DataSvc.ObjectName = SObjectName;
                InitDataService();
            }
        }

        /// <summary>
        /// Sets up a new factory service: base columns, the id lookup and, for each layout field,
        /// its columns plus a parent service for each reference. Related list setup runs at the
        /// end.
        /// </summary>
        protected virtual void InitDataService()
        {
            DataSvc.ObjectName = SObjectName;
            DataSvc.SelectFields = new HashSet<string> { "id", "name__v", "local_currency__sys", "object_type__v", "ownerid__v", "mobile_id__v" };
            if (MetadataProvider.DoesFieldExist(SObjectName, "mobile_id__v"))
            {
                // ":1" is bound to a single id and matches either the server id or the mobile id,
                // so records not yet synced can be found.
                DataSvc.WhereClause = "id = :1 or mobile_id__v = :1";
            }
            else
            {
                DataSvc.WhereClause = "id = :1";
            }

            // A layout with no fields returns here, which also skips InitRelatedListDataSvc, so no
            // child services are added.
            var fieldsOnLayout = MetadataProvider.GetFieldsOnLayout(SObjectName, RecordTypeId, false).ToList();
            if (fieldsOnLayout.Count == 0)
            {
                return;
            }

            foreach (var field in fieldsOnLayout)
            {
                DataSvc.SelectFields.UnionWith(ToSelectFieldName(field));
                if (!string.IsNullOrEmpty(field.RelationshipOutboundName) && !string.IsNullOrEmpty(field.ReferenceTo))
                {
                    // Parent services are keyed under this service's key plus the relationship
                    // name. Each gets a fixed column set plus any extra columns listed for the
                    // referenced object.
                    IDataService parentSvc = DataServiceFactory.GetInstance(DataSvc.Key + "." + field.RelationshipOutboundName);
                    parentSvc.ObjectName = field.ReferenceTo;
                    parentSvc.SelectFields = new HashSet<string> { "id", "name__v", "CaseNumber", "object_type__v" };
                    if (ConstantsAPI.AdditionalSelectFieldsByObjectName.TryGetValue(parentSvc.ObjectName, out var additionalFields))
                    {
                        parentSvc.SelectFields.UnionWith(additionalFields);
                    }
                    if (parentSvc.ObjectName == "person__sys")
                    {
                        parentSvc.SelectFields.Add("account_name__v");
                    }
                    if (parentSvc.ObjectName == "object_type__v")
                    {
                        parentSvc.SelectFields.Add("object_name__v");
                    }
                    DataSvc.AddParent(field.RelationshipOutboundName, parentSvc);
                }
            }
            InitRelatedListDataSvc();
        }

        /// <summary>
        /// Builds a page config only to read its related lists. With a resolved layout it passes
        /// the view-mode flag and country code; otherwise it passes the state. A null config leaves
        /// the children unset.
        /// </summary>
        protected virtual void InitRelatedListDataSvc()
        {
            DescribeLayout layout = (this as ILayoutResolver)?.ResolveLayout();
            bool isViewMode = VMState == eObjectState.Details || VMState == eObjectState.ViewAll;
            DescribePageConfigBase pageConfig = layout != null
                ? DescribePageBuilder.CreatePageConfig(SObjectName, _recordtypeId, isViewMode, CountryCode, layout)
                : DescribePageBuilder.CreatePageConfig(SObjectName, _recordtypeId, VMState);
            if (pageConfig == null)
            {
                return;
            }

            // These objects get editable child lists even in view mode.
            bool editableChildren = IsEditMode() || "order__v" == SObjectName || "order_line__v" == SObjectName || "inventory_monitoring__v" == SObjectName || "inventory_monitoring_line__v" == SObjectName || "affiliation__v" == SObjectName || "contract__v" == SObjectName || "contract_line__v" == SObjectName || "content_acknowledgement_item__v" == SObjectName;
            foreach (var relatedList in pageConfig.VRelatedLists)
            {
                // Child keys extend the parent's key, so the same related list under a different
                // parent key gets its own factory service.
                string key = DataSvc.Key + "." + relatedList.Name;
                // Attachments use a dedicated service selecting every attachment__sys field, keyed
                // by object_record_id__sys instead of the factory key.
                if (relatedList.Name == "Attachments")
                {
                    AttachmentDataService attachmentSvc = new AttachmentDataService();
                    attachmentSvc.ObjectName = "attachment__sys";
                    var attachmentDescribe = MetadataProvider.GetDescribeObjectResult("attachment__sys");
                    HashSet<string> selectFields = new HashSet<string>();
                    foreach (var field in attachmentDescribe.Fields)
                    {
                        selectFields.Add(field.Name);
                    }
                    attachmentSvc.SelectFields = selectFields;
                    attachmentSvc.ReferenceField = "object_record_id__sys";
                    DataSvc.GetChildren()["Attachments"] = attachmentSvc;
                }
                else
                {
                    // Each other related list gets a factory service that the list itself
                    // configures, using the editable flag, before it is added as a child.
                    IDataService childSvc = DataServiceFactory.GetInstance(key);
                    relatedList.InitDataService(childSvc, editableChildren);
                    DataSvc.AddChild(relatedList.Name, childSvc);
                }
            }
        }

        /// <summary>
        /// Expects DataSvc to be set. Parameters from an earlier init are discarded before the new
        /// ones are copied in.
        /// </summary>
        internal virtual void InitInstance(Dictionary<string, object> initParams)
        {
            _parameters.Clear();
            if (initParams != null)
            {
                foreach (var param in initParams)
                {
                    _parameters.Add(param.Key, param.Value);
                }
            }

            // Parameters or a new record trigger model init and reference sync. Otherwise only the
            // object type reference is loaded, when a parent service exists for it.
            if (this.Model != null && (this.Model.IsNew_vod || _parameters.Count > 0))
            {
                this.Model.InitInstance(_parameters);
                SyncReferenceObject();
            }
            else if (this.Model != null && DataSvc.GetParent("object_type__vr") != null)
            {
                MObjectType objectType = (MObjectType)MetadataProvider.GetObjectTypeById(this.Model.object_type__v, this.Model.SObjName, default(ObjectTypeFilter));
                this.Model.References["object_type__vr"] = objectType;
            }

            // Details pages are read-only, so picklists and record type mode are not prepared.
            if (VMState != eObjectState.Details)
            {
                LoadPicklistValues();
                RecordTypeManageMode = GetRTManagedMode();
            }
        }

        /// <summary>
        /// Brings each parent reference in line with its id field. Parents without a reference
        /// field are skipped.
        /// </summary>
        public void SyncReferenceObject()
        {
            foreach (var parent in DataSvc.GetParents())
            {
                if (parent.Value.ReferenceField == null)
                {
                    continue;
                }

                // If the id is empty, it is taken from an existing reference or a blank reference
                // object is created. If the id differs from the loaded reference, the reference is
                // reloaded, with a blank object when the record is not found.
                string referenceId = this.Model.GetValue(parent.Value.ReferenceField) as string;
                SObject reference = this.Model.GetParent(parent.Key);
                if (string.IsNullOrEmpty(referenceId))
                {
                    if (reference != null)
                    {
                        this.Model.SetValue(parent.Value.ReferenceField, reference.id);
                    }
                    else
                    {
                        reference = SObjectBuilder.CreateInstance(parent.Value.ObjectName);
                        this.Model.References[parent.Key] = reference;
                    }
                }
                else if (reference == null || reference.id != referenceId)
                {
                    // The object type reference comes from metadata rather than the data store, so
                    // it never falls back to a blank object.
                    if (parent.Key == "object_type__vr")
                    {
                        reference = (MObjectType)MetadataProvider.GetObjectTypeById(this.Model.object_type__v, this.Model.SObjName, default(ObjectTypeFilter));
                    }
                    else
                    {
                        reference = DataServiceUtils.GetObjectFromId(parent.Value.ObjectName, referenceId, parent.Value.SelectFields);
                        if (reference == null)
                        {
                            reference = SObjectBuilder.CreateInstance(parent.Value.ObjectName);
                        }
                    }
                    this.Model.References[parent.Key] = reference;
                }
            }
        }

        /// <summary>
        /// Runs after InitInstance. It fills a missing country code from the user, builds the
        /// describe page config for the current layout and mode, and hands this VM to the config
        /// when there is no configuration error. Then it computes the lookup fields.
        /// </summary>
        internal virtual void PostInitInstance()
        {
            if (string.IsNullOrEmpty(CountryCode) && MUser.LoginUser != null)
            {
                CountryCode = MUser.LoginUser.country_code__v;
            }
            DescribeLayout layout = (this as ILayoutResolver)?.ResolveLayout();
            bool isViewMode = VMState == eObjectState.Details || VMState == eObjectState.ViewAll;
            DescrPageControl = DescribePageBuilder.CreatePageConfig(SObjectName, RecordTypeId, isViewMode, CountryCode, layout);
            if (DescrPageControl != null && !DescrPageControl.HasConfigurationError())
            {
                DescrPageControl.InitViewModel(this);
            }
            InitLookupFields();
            if (this.Model != null)
            {
                // Cleared last so default values and lookup calculations made during init do not
                // mark the record as changed.
                this.Model.IsChanged_vod = false;
            }
            Initialized = true;
        }

        public virtual void Loaded(object sender)
        {
        }

        /// <summary>
        /// Needs the model to be set, because populating a list reads current values and may write
        /// defaults on insert or clone.
        /// </summary>
        internal void LoadPicklistValues()
        {
            foreach (var field in MetadataProvider.GetObjectFields(SObjectName))
            {
                bool addCurrentValue = AddCurrentValue(field.Name);
                // Only fields with active picklist values get a list, and an existing list is
                // never rebuilt here.
                if (field.ActivePicklistValues?.Any() ?? false)
                {
                    if (!_pickListDictionary.TryGetValue(field.Name, out var pickList))
                    {
                        pickList = new ObservableCollection<TortenexPicklistEntry>();
                        populatePicklist(field, ref pickList, addCurrentValue);
                        _pickListDictionary.Add(field.Name, pickList);
                    }
                }
            }
        }

        private bool IsControllingFieldDisabled(string fieldName)
        {
            return DescrPageControl?.GetDescrFieldControl(fieldName)?.DisableControllingField ?? false;
        }

        /// <summary>
        /// Appends to the given list: an optional None entry, the metadata entries for the current
        /// controlling value, then perhaps the current value. On insert or clone it may write
        /// default values into the model.
        /// </summary>
        internal virtual void populatePicklist(Field field, ref ObservableCollection<TortenexPicklistEntry> coll, bool toAddCurrentValue)
        {
            // When the controlling field's control is disabled, no controlling value is read, and
            // the provider is told about the disabled control.
            bool controllingFieldDisabled = IsControllingFieldDisabled(field.Name);
            string controllingValue = string.Empty;
            if (!controllingFieldDisabled && !string.IsNullOrEmpty(field.ControllingField))
            {
                controllingValue = GetValue(field.ControllingField)?.ToString() ?? string.Empty;
            }

            var entries = MetadataProvider.GetTortenexPicklistEntries(field, _sObjectName, this.Model?.object_type__v, controllingValue, controllingFieldDisabled).ToList();
            if (field.Name == "country_code__v")
            {
                // The user's own country is added to the allowed list so it is never filtered out;
                // the filter matches on entry labels.
                List<string> validCountries = MUser.LoginUser.ValidCountries();
                if (validCountries != null && validCountries.Count > 0)
                {
                    validCountries.Add(MUser.LoginUser.country_code__v);
                    entries.RemoveAll(entry => !validCountries.Contains(entry.Label));
                }
            }

            // Adds an empty "None" first entry except for currency, multi-value fields and fields
            // opted out.
            if (field.Name != "CurrencyIsoCode" && !field.Multivalue && !ExcludeNonePicklistFields.Contains(field.Name))
            {
                coll.Add(new TortenexPicklistEntry(MessageManager.StringNone, string.Empty, false));
            }

            // The current value is read before defaults are applied, so a default never replaces a
            // value that was present at this point.
            string curValue = GetValue(field.Name) as string;
            foreach (var entry in entries)
            {
                coll.Add(entry);
                // Defaults apply only on insert or clone and never overwrite a value already
                // present.
                if (entry.DefaultValue && (VMState == eObjectState.Insert || VMState == eObjectState.Clone))
                {
                    if (string.IsNullOrEmpty(curValue))
                    {
                        SetValue(field.Name, entry.Value);
                    }
                    FieldsWithDefaultValue.Add(field);
                }
            }

            // A value not in the options is kept as an extra entry when allowed. It is cleared on
            // insert when a dependent field has no options, but call_channel__v on call reports is
            // left alone.
            if (!string.IsNullOrEmpty(curValue) && coll.FirstOrDefault(x => x.Value == curValue) == null && !(field.Type == FieldType.Picklist && field.Multivalue))
            {
                // For example, on insert where the controlling value yields no entries, a leftover
                // value is not added. It is cleared, unless it is the call channel on a call
                // report.
                bool noDependentValues = !string.IsNullOrEmpty(field.ControllingField) && entries.Count == 0 && VMState == eObjectState.Insert;
                if (toAddCurrentValue && !noDependentValues)
                {
                    var activeEntry = field.ActivePicklistValues.FirstOrDefault(x => x.Name == curValue);
                    string label = activeEntry != null ? activeEntry.Label : curValue;
                    coll.Add(new TortenexPicklistEntry(label, curValue, false));
                    return;
                }
                if (this is VMCallReport && "call_channel__v" == field.Name)
                {
                    return;
                }
                SetValue(field.Name, "");
            }
        }

        /// <summary>
        /// For each lookup field it evaluates relationship.sourceField against the model's loaded
        /// references and stores the result, reducing a record type result to its id. A null
        /// result, a missing reference or a missing source field sets the field to null and logs
        /// why.
        /// </summary>
        private void InitLookupFields()
        {
            if (this.Model == null)
            {
                return;
            }

            var describe = MetadataProvider.GetDescribeObjectResult(this.Model.SObjName);
            if (describe == null)
            {
                return;
            }

            foreach (var field in describe.Fields)
            {
                string fieldName = field.Name;
                if (string.IsNullOrEmpty(fieldName))
                {
                    continue;
                }

                // The return value is not used; the field is read before its lookup value is
                // computed.
                this.Model.GetValue(fieldName);
                string logMessage = this.Model.SObjName + "." + fieldName + " could not be calculated in the app ";
                // Any failure in a lookup calculation logs the reason and sets the field to null
                // rather than stopping the loop.
                try
                {
                    if (field.IsLookupField)
                    {
                        Field sourceField = MetadataProvider.GetObjectField(field.SourceField, field.SourceObject, true);
                        if (sourceField != null)
                        {
                            if (this.Model.References.ContainsKey(field.RelationshipName))
                            {
                                // For example, RelationshipName account__vr with SourceField
                                // name__v parses the expression account__vr.name__v.
                                FunctionBase function = ParsingEngine.ParseValidationString(field.RelationshipName + "." + field.SourceField);
                                object result = function.Result(this.Model, sourceField.BlankAsBlank);
                                if (result != null)
                                {
                                    if (result is RecordTypeHelper recordType)
                                    {
                                        result = recordType.ID;
                                    }
                                    this.Model.SetValue(fieldName, result);
                                }
                                else
                                {
                                    if (function.MissingFLS.Count > 0)
                                    {
                                        logMessage += "due to the user missing FLS Read to the following field(s): ";
                                        foreach (string missingField in function.MissingFLS)
                                        {
                                            logMessage = logMessage + "'" + missingField + "' ";
                                        }
                                        ActivityLog.updateActionLog("Lookup Field Calculation", this.Model.SObjName, logMessage);
                                    }
                                    this.Model.SetValue(fieldName, null);
                                }
                            }
                            else
                            {
                                logMessage = logMessage + " because the record referenced by the following relationship(s) was not available to the app at the time of calculation: '" + field.RelationshipName + "'.";
                                ActivityLog.updateActionLog("Lookup Field Calculation", this.Model.SObjName, logMessage);
                                this.Model.SetValue(fieldName, null);
                            }
                        }
                        else
                        {
                            logMessage += $"due to the user missing FLS Read to the following field(s): '{field.SourceObject}.{field.SourceField}'.";
                            ActivityLog.updateActionLog("Lookup Field Calculation", this.Model.SObjName, logMessage);
                            this.Model.SetValue(fieldName, null);
                        }
                    }
                }
                catch (Exception ex)
                {
                    logMessage = logMessage + "due to: " + ex.GetAllMessages("; ");
                    ActivityLog.updateActionLog("Lookup Field Calculation", this.Model.SObjName, logMessage);
                    this.Model.SetValue(fieldName, null);
                }
            }
        }

        private void CalculateFormulaFields()
        {
            CalculateFormulaFields(this.Model);
        }

        /// <summary>
        /// Null lists are ignored, and each model in the list is calculated on its own.
        /// </summary>
        protected void CalculateFormulaFields(List<SObject> models)
        {
            models?.ForEach(model => CalculateFormulaFields(model));
        }

        /// <summary>
        /// A null model is ignored. The flag passed to the model is true only when this VM is a
        /// call report.
        /// </summary>
        protected void CalculateFormulaFields(SObject model)
        {
            model?.CalculateFormulaFields(this is VMCallReport);
        }

        /// <summary>
        /// Decides whether a current value missing from the options is kept as an extra entry. It
        /// is true here, so stale values stay visible.
        /// </summary>
        protected virtual bool AddCurrentValue(string fieldName)
        {
            return true;
        }

        /// <summary>
        /// Rebuilds one picklist for the current controlling value and then picks a value. isNew
        /// chooses between keeping a stale current value and applying a default or fallback.
        /// </summary>
        internal virtual void ResetPicklistValues(Field field, bool isNew)
        {
            if (IsControllingFieldDisabled(field.Name))
            {
                return;
            }

            // Captured before the list changes, so the fallback below can test whether the old
            // value is still offered.
            object oldValue = GetValue(field.Name);
            if (!_pickListDictionary.TryGetValue(field.Name, out var pickList))
            {
                return;
            }

            var newEntries = new ObservableCollection<TortenexPicklistEntry>();
            if (field.Name != "CurrencyIsoCode")
            {
                // Here the None entry depends only on currency. Multi-value and opted-out fields
                // still get it, unlike in populatePicklist.
                newEntries.Add(new TortenexPicklistEntry(MessageManager.StringNone, "", false));
            }

            string controllingValue = string.Empty;
            if (!string.IsNullOrEmpty(field.ControllingField))
            {
                controllingValue = GetValue(field.ControllingField)?.ToString() ?? string.Empty;
            }

            if (VMFields.TryGetValue(field.Name, out var vmField))
            {
                vmField.UpdatePicklistFieldMetadata(controllingValue, SObjectName, this.Model?.object_type__v);
            }

            // The disabled flag is false because a disabled controlling field already returned at
            // the start.
            var entries = MetadataProvider.GetTortenexPicklistEntries(field, _sObjectName, this.Model?.object_type__v, controllingValue, false);
            foreach (var entry in entries)
            {
                newEntries.Add(entry);
            }

            // The list is updated in place only when it differs, so bindings keep the same
            // collection instance.
            bool changed = !pickList.SequenceEqual(newEntries);
            if (changed)
            {
                pickList.Replace(newEntries, 0);
            }

            if (pickList.Count > 0)
            {
                if (!isNew)
                {
                    object defValue = this.Model.GetFieldDefaultValue(field, false);
                    if (defValue != null && pickList.Any(x => defValue.Equals(x.Value)))
                    {
                        // Default value is set on the UI thread at low priority after this method
                        // returns, so it lands after OnResetPicklistValuesDone has run.
                        Task.Run(() =>
                        {
                            ThreadingUtil.RunOnUILow(() => SetValue(field.Name, defValue));
                        });
                    }
                    else if (changed)
                    {
                        // When there is one real option and the field is required, it is chosen.
                        // Otherwise a stale old value falls back to the first entry, which is
                        // "None" except for currency.
                        if (entries.Count == 1 && vmField != null && vmField.IsRequired)
                        {
                            SetValue(field.Name, entries[0].Value);
                        }
                        else if (oldValue == null || !entries.Any(v => oldValue.Equals(v.Value)))
                        {
                            SetValue(field.Name, pickList[0].Value);
                        }
                    }
                    this.Model.ForceRaisePropertyChangedForCustomFields(field.Name);
                }
                else
                {
                    // For new records, a current value missing from the rebuilt list is either
                    // kept as an extra entry or cleared, by the same rule populatePicklist uses.
                    string curValue = GetValue(field.Name) as string;
                    bool addCurrentValue = AddCurrentValue(field.Name);
                    if (!string.IsNullOrEmpty(curValue) && pickList.FirstOrDefault(x => x.Value == curValue) == null && !(field.Type == FieldType.Picklist && field.Multivalue))
                    {
                        bool noDependentValues = !string.IsNullOrEmpty(field.ControllingField) && entries.Count == 0 && VMState == eObjectState.Insert;
                        if (addCurrentValue && !noDependentValues)
                        {
                            var activeEntry = field.ActivePicklistValues.FirstOrDefault(x => x.Name == curValue);
                            string label = activeEntry != null ? activeEntry.Label : curValue;
                            pickList.Add(new TortenexPicklistEntry(label, curValue, false));
                        }
                        else
                        {
                            SetValue(field.Name, "");
                        }
                    }
                }
            }
            else
            {
                // An empty list clears the value.
                SetValue(field.Name, "");
            }
            OnResetPicklistValuesDone(field);
        }

        internal bool IsPicklistEmpty(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            // A list with one entry, normally just "None", counts as empty.
            if (_pickListDictionary.TryGetValue(name, out var pickList) && pickList.Count <= 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Applies only to insert or clone. Each controlling picklist on the VM that has a default
        /// entry resets every field it controls with isNew false, so defaults and fallbacks are
        /// applied.
        /// </summary>
        public virtual void UpdateDefaultPickList()
        {
            if (VMState != eObjectState.Insert && VMState != eObjectState.Clone)
            {
                return;
            }

            foreach (string fieldName in _pickListDictionary.Keys)
            {
                if (VMFields.TryGetValue(fieldName, out var vmField)
                    && vmField.DescribeControl != null
                    && vmField.DescribeControl.DescribeField != null
                    && vmField.DescribeControl.DescribeField.ControlledFields != null
                    && vmField.DescribeControl.DescribeField.ControlledFields.Count != 0)
                {
                    if (_pickListDictionary[fieldName].Any(x => x.DefaultValue))
                    {
                        foreach (var controlledField in vmField.DescribeControl.DescribeField.ControlledFields)
                        {
                            ResetPicklistValues(controlledField, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears VMFields in place, keeping the same dictionary, and gives each layout field and
        /// each object field an error list.
        /// </summary>
        internal virtual void SetVMFields(IDictionary<string, VMField> fields, bool keepErrors = false)
        {
            VMFields.Clear();
            // With keepErrors, the lists are not cleared up front, but any key written below still
            // gets a new empty list.
            if (!keepErrors)
            {
                _fieldErrors.Clear();
            }

            foreach (var item in fields)
            {
                Field defnField = item.Value.DescribeControl.DefnField;
                if (defnField == null)
                {
                    continue;
                }

                VMFields[defnField.Name] = item.Value;
                _fieldErrors[defnField.Name] = new ObservableCollection<string>();
                if (!string.IsNullOrEmpty(defnField.ControllingField)
                    && !(defnField.Type == FieldType.Picklist && defnField.Multivalue)
                    && _pickListDictionary.TryGetValue(defnField.Name, out var pickList))
                {
                    // Dependent picklists with no real options become optional and read-only.
                    if (pickList.Count == 0 || (pickList.Count == 1 && string.IsNullOrEmpty(pickList[0].Value)))
                    {
                        VMFields[defnField.Name].IsRequired = false;
                        VMFields[defnField.Name].ReadOnly = true;
                    }
                }
            }

            // Every field of the object gets an empty error list, so fields not on the layout can
            // still hold errors; existing errors on them are reset.
            foreach (var field in MetadataProvider.GetDescribeObjectResult(SObjectName).Fields)
            {
                _fieldErrors[field.Name] = new ObservableCollection<string>();
            }
        }

        /// <summary>
        /// Adds or replaces fields by definition name without clearing the others. An error list is
        /// created only when missing, so errors already on a field stay. Null entries and fields
        /// without a definition are skipped.
        /// </summary>
        internal void AddVMFields(IList<VMField> list)
        {
            foreach (var vmField in list)
            {
                if (vmField == null || vmField.DescribeControl.DefnField == null)
                {
                    continue;
                }

                string fieldName = vmField.DescribeControl.DefnField.Name;
                if (!VMFields.ContainsKey(fieldName))
                {
                    VMFields.Add(fieldName, vmField);
                }
                else
                {
                    VMFields[fieldName] = vmField;
                }
                if (!_fieldErrors.ContainsKey(fieldName))
                {
                    _fieldErrors[fieldName] = new ObservableCollection<string>();
                }
            }
        }

        /// <summary>
        /// Returns null for a field that is not registered.
        /// </summary>
        internal VMField GetVMField(string fieldName)
        {
            if (!VMFields.ContainsKey(fieldName))
            {
                return null;
            }
            return VMFields[fieldName];
        }

        public virtual void PostNavigationInit()
        {
        }

        public void SetFieldError(string fieldName, string msg)
        {
            // An empty message clears all errors for the field instead of adding one.
            if (msg.IsNothing())
            {
                ClearFieldError(fieldName);
                return;
            }

            // A message already stored for the field is not added again. Record errors are not
            // touched here; RunOfflineValidationRules merges field errors into them.
            if (!_fieldErrors.TryGetValue(fieldName, out var errors))
            {
                _fieldErrors[fieldName] = new ObservableCollection<string> { msg };
            }
            else if (!errors.Contains(msg))
            {
                errors.Add(msg);
            }

            // A failing change notification is swallowed, so storing the error itself still
            // stands.
            try
            {
                RaisePropertyChanged(nameof(FieldErrors));
            }
            catch (Exception)
            {
            }
        }

        public void SetFieldError(Field field, string msg)
        {
            SetFieldError(field.Name, msg);
        }

        public void ClearFieldError(string fieldName, string errorToClear = null)
        {
            // A field with no error list gets an empty one; nothing else happens.
            if (!_fieldErrors.TryGetValue(fieldName, out var errors))
            {
                _fieldErrors[fieldName] = new ObservableCollection<string>();
                return;
            }

            if (!HasFieldError(fieldName))
            {
                return;
            }

            if (errorToClear != null)
            {
                if (!errors.Contains(errorToClear))
                {
                    return;
                }
                errors.Remove(errorToClear);
                // The matching record error is removed by rebuilding the same "label: message"
                // text, so labels must not change between set and clear.
                _recordErrors.Remove(GetRecordErrorFromFieldError(fieldName, errorToClear));
            }
            else
            {
                foreach (string error in errors)
                {
                    _recordErrors.Remove(GetRecordErrorFromFieldError(fieldName, error));
                }
                errors.Clear();
            }

            try
            {
                RaisePropertyChanged(nameof(FieldErrors));
                RaisePropertyChanged(nameof(RecordErrors));
            }
            catch (Exception)
            {
            }
        }

        public void ClearFieldError(Field field, string errorToClear = null)
        {
            ClearFieldError(field.Name, errorToClear);
        }

        /// <summary>
        /// Without a message it returns true whenever the field has an error list, even an empty
        /// one; for example, after SetVMFields a field with no messages still answers true. With a
        /// message it checks for that exact text.
        /// </summary>
        public bool HasFieldError(string fieldName, string errorMessage = null)
        {
            return FieldErrors.TryGetValue(fieldName, out var errors) && (errorMessage.IsNothing() || errors.Contains(errorMessage));
        }

        /// <summary>
        /// Joins the field's messages with one per line. An unknown field or an empty list gives an
        /// empty string.
        /// </summary>
        public string GetFieldErrorMessage(string fieldName)
        {
            if (!FieldErrors.TryGetValue(fieldName, out var errors))
            {
                return string.Empty;
            }
            return string.Join(Environment.NewLine, errors);
        }

        public void RaiseFieldErrorChanged()
        {
            RaisePropertyChanged(nameof(FieldErrors));
        }

        /// <summary>
        /// Assigns a new dictionary, so any other holder of the old one keeps its lists, then
        /// notifies bindings.
        /// </summary>
        public void ClearFieldErrorCollection()
        {
            _fieldErrors = new Dictionary<string, ObservableCollection<string>>();
            RaiseFieldErrorChanged();
        }

        /// <summary>
        /// Bound custom properties are initialized only for a model that is new.
        /// </summary>
        internal virtual bool ToInitBoundCustomProps()
        {
            return this.Model != null && this.Model.IsNew_vod;
        }

        internal void InitBoundCustomProperties(HashSet<string> fields)
        {
            if (!ToInitBoundCustomProps())
            {
                return;
            }

            foreach (string path in fields)
            {
                // For example, the path Model.rating__c walks the VM's Model property to an
                // SObject and sets rating__c to its implicit default when the model has no such
                // custom field. A one-part path stays on this VM, which is then swapped for its
                // model.
                string[] parts = path.Split('.');
                object target = this;
                for (int i = 0; i < parts.Length - 1; i++)
                {
                    // Each path segment except the last is read as a runtime property. A missing
                    // property there throws, because GetRuntimeProperty returns null before
                    // GetValue is called.
                    target = target.GetType().GetRuntimeProperty(parts[i]).GetValue(target);
                    if (target == null)
                    {
                        break;
                    }
                }

                if (target == null)
                {
                    continue;
                }

                // A VM reached along the path stands for its model, so paths may end at a VM as
                // well as at a record.
                if (target is VMBase vm)
                {
                    target = vm.Model;
                }

                if (target is SObject sobj)
                {
                    string fieldName = parts[parts.Length - 1];
                    if (!sobj.CustomFields.ContainsKey(fieldName))
                    {
                        Field field = MetadataProvider.GetObjectField(fieldName, sobj.SObjName, true);
                        if (field != null)
                        {
                            sobj.SetValue(fieldName, field.GetImplicitDefaultValue());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gives the object name, followed by the model's text when a model is set.
        /// </summary>
        public override string ToString()
        {
            if (this.Model != null)
            {
                return SObjectName + " " + this.Model.ToString();
            }
            return SObjectName;
        }

        /// <summary>
        /// Evaluates a binding path against this VM by binding a helper's target property and
        /// reading it back, so nested paths resolve the way XAML bindings do.
        /// </summary>
        internal object GetValue(PropertyPath path)
        {
            var binding = new Binding { Path = path, Source = this };
            var evaluator = new BindingEvaluator();
            BindingOperations.SetBinding(evaluator, BindingEvaluator.TargetProperty, binding);
            return evaluator.Target;
        }

        /// <summary>
        /// Without a model the record counts as not deletable. CreateVMCommands copies this value
        /// into IsDeleteEnabled.
        /// </summary>
        public virtual bool IsDeleteable()
        {
            return this.Model?.IsDeleteable() ?? false;
        }

        public virtual bool IsEditable()
        {
            return this.Model != null && this.Model.IsEditable();
        }

        internal virtual bool IsCloneable()
        {
            if (this.Model == null)
            {
                return false;
            }

            var objectTypes = MetadataProvider.GetObjectTypes(this.Model.SObjName, ObjectTypeFilter.Creatable);
            // An empty object type, or this specific value, counts as the default. It can be
            // cloned only when the object has no creatable object types.
            if (string.IsNullOrEmpty(this.Model.object_type__v) || this.Model.object_type__v == "012000000000000AAA")
            {
                return !objectTypes.Any();
            }
            // Otherwise the model's object type must be one of the creatable object types.
            return objectTypes.FirstOrDefault(x => x.Id == this.Model.object_type__v) != null;
        }

        internal virtual Brush GetBackgroundColor()
        {
            return null;
        }

        /// <summary>
        /// Tells the lookup data fetcher that this record changed, with an optional reason. Save
        /// and delete call it.
        /// </summary>
        protected void NotifyDataFetcher(SObject sobj, string reason = null)
        {
            LookupDataFetcher.DataFetcher.NotifyChanged(sobj, reason);
        }

        internal virtual global::Metadata.RTManageMode GetRTManagedMode()
        {
            return default(global::Metadata.RTManageMode);
        }

        /// <summary>
        /// For example, with DisableLink on and owner in DisableLinkExceptionList, owner stays
        /// linked. With DisableLink off, a field in EnableLinkExceptionList returns true and is
        /// treated as disabled.
        /// </summary>
        internal bool IsLinkDisabled(string fieldName)
        {
            if (DisableLink)
            {
                if (!string.IsNullOrEmpty(fieldName) && DisableLinkExceptionList != null && DisableLinkExceptionList.Contains(fieldName))
                {
                    return false;
                }
                return true;
            }
            if (!string.IsNullOrEmpty(fieldName) && EnableLinkExceptionList != null && EnableLinkExceptionList.Contains(fieldName))
            {
                return true;
            }
            return false;
        }

        internal virtual bool IsPerson()
        {
            return false;
        }

        public virtual void InitOverlay()
        {
        }

        /// <summary>
        /// Called from the VMState setter after the value is stored, on every assignment.
        /// </summary>
        protected virtual void VMStateHasChanged(eObjectState eObjectState)
        {
        }

        public void OpenSingleButtonModal(string title, string body, string primaryBtnText, VmTortenexModalControl.PrimaryActionDelegate primaryAction = null)
        {
            // A missing action becomes a no-op delegate, so the modal can always invoke its
            // primary action.
            this.VmTortenexModalControl = new VmTortenexSingleButtonModalControl(title, body, primaryBtnText, primaryAction ?? new VmTortenexModalControl.PrimaryActionDelegate(() => { }))
            {
                IsOpen = true
            };
        }

        /// <summary>
        /// Works like the single-button form and adds the secondary button text. Each call assigns
        /// a new control, so bindings see a property change.
        /// </summary>
        public void OpenTwoButtonModal(string title, string body, string primaryBtnText, string secondaryBtnText, VmTortenexModalControl.PrimaryActionDelegate primaryAction = null)
        {
            this.VmTortenexModalControl = new VmTortenexTwoButtonModalControl(title, body, primaryBtnText, secondaryBtnText, primaryAction ?? new VmTortenexModalControl.PrimaryActionDelegate(() => { }))
            {
                IsOpen = true
            };
        }

        /// <summary>
        /// Cleans up the model first, then disposes the registered subscriptions, then runs the
        /// base cleanup.
        /// </summary>
        public override void Cleanup()
        {
            if (this.Model != null)
            {
                this.Model.Cleanup();
            }
            CleanupRxDisposables();
            base.Cleanup();
        }

        /// <summary>
        /// Registers a subscription so that Cleanup disposes it. There is no duplicate check, so
        /// adding one twice disposes it twice.
        /// </summary>
        protected void AddRxDisposable(IDisposable disposable)
        {
            _rxDisposables.Add(disposable);
        }

        protected void CleanupRxDisposables()
        {
            // Subscriptions are disposed and then forgotten, so calling Cleanup twice disposes
            // nothing again.
            _rxDisposables.ForEach(x => x.Dispose());
            _rxDisposables.Clear();
        }
    }

}
