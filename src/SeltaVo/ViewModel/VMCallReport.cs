/*
 * Holds the state behind a call report screen: the call record and its user, call and ship-to
 * addresses, product and sample lists, attendees, locations, key messages, expenses, follow-ups,
 * remote meeting flags and settings fields filled elsewhere in the class. The address and ship-to
 * location setters turn null into the None sentinels, raise change notifications and then cascade
 * into state distributor, location and ship-to address updates, so setting one property can change
 * several others. Services come from the common service locator, some resolved only on first
 * access and then cached. The constructor switches on async saving, extends the clone field lists
 * and subscribes to the remote CLM session stream.
 */
namespace SeltaVo.ViewModel 
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Diagnostics;
	using System.Linq;

	using System.Xml.Serialization;
	using System.Text.Json;
	using System.Windows.Input;
	using System.Reactive;

	using CommunityToolkit.Mvvm.Input;
	using Data;
	using Enterprise.Collections;
	using Prism.Services.Dialogs;
	using ReactiveUI;
	using ReactiveUI.Fody.Helpers;
	using Tortenex.CrmDesktop.Common;
	using Tortenex.CrmDesktop.Common.Extensions;
	using Tortenex.CrmDesktop.Common.Features;
	using Tortenex.CrmDesktop.Common.Interfaces;
	using Tortenex.CrmDesktop.Common.Models.Visuals;
	using Tortenex.CrmDesktop.Universal;
	using Tortenex.CrmDesktop.ValroNor;
	using MelneDor.Common.Applications.Interfaces;
	using MelneDor.Common.Applications.Models;
	using MelneDor.Common.Core.Models;
	using SeltaVo.Utils;
	using SeltaVo.Events;
	using SeltaVo.Validation;

	using Microsoft.UI;
	using Microsoft.UI.Xaml.Controls;

	using SeltaVo.Model.Query;
	using DataModels.SeltaVo.Database.Model;
	using Tortenex.CrmDesktop.Services.Features;
	using SeltaVo.Base;
	using SeltaVo.Model;
    using DynamicData;
	using SeltaVo.ViewModel.Call.S2S;
    using StringExtensions = Tortenex.CrmDesktop.Common.Features.StringExtensions;
    using global::Metadata.SeltaVo.Metadata.VaultObject;

    using SeltaVo.ViewModel.Call;
	using SeltaVo.ViewModel.MedicalInqFF;
	using SeltaVo.ViewModel.Call.S2S;
	using SeltaVo.ViewModel.Call.TDDD;
	using SeltaVo.Service.Tsf.Security;
	using SeltaVo.Service.Validation;
	using SeltaVo.Service.DataPersister;
	using SeltaVo.Service.PathOfSelectionTracking;
	using Microsoft.UI.Xaml;
	using SeltaVo.ViewModel.Call.CallFollowup;
	using SeltaVo.ViewModel.Email;
	using SeltaVo.Repository;
	using SeltaVo.Repository.RemoteMeeting;

	public partial class VMCallReport : VMBase, IEmailReceiptVM, ICallReportForRemoteMeeting, IModal, IHpcrVM
    {
        private SeltaVo.Service.IHpcrService _hpcrService;
        /// <summary>
        /// Resolved through the service locator the first time it is read; the ??= assignment
        /// stores the result in _hpcrService, so every later read returns that same instance
        /// without another lookup.
        /// </summary>
        public SeltaVo.Service.IHpcrService HpcrService => _hpcrService ??= CommonServiceLocator.ServiceLocator.Current.GetInstance<SeltaVo.Service.IHpcrService>();
        // Properties
        private SeltaVo.Model.MCall _call;
        public SeltaVo.Model.MCall Call { get { return _call; } set { _call = value; } }
		public MUser User { get; private set; }
		/// <summary>
		/// Reads as false when User is null or its Teams flag is null, so bindings never receive a
		/// null.
		/// </summary>
		public bool IsUserMSTeamsEnabled => User?.enable_ms_teams__v ?? false;

		/// <summary>
		/// The == true comparison turns the null that ?. yields for a missing Call into false; the
		/// result is true only when a call exists and its Teams meeting field passes IsSomething.
		/// </summary>
		public bool IsMSTeamsMeetingScheduled => Call?.ms_teams_remote_meeting__v.IsSomething() == true;

		/// <summary>
		/// Same pattern as the Teams check, applied to the Engage meeting field: no call gives
		/// false.
		/// </summary>
		public bool IsEngageMeetingScheduled => Call?.remote_meeting__v.IsSomething() == true;

		/// <summary>
		/// Disable user from changing the call date/time as legacy iPad code did if attendees are involved.
		/// </summary>
		public bool CanAccessCallDateTime { get; private set; }

		public bool CanAccessCallRemoteMeetingType { get; private set; }

		public bool CanAccessUserEnableMSTeams { get; private set; }

		/// <summary>
		/// A null Call counts as RemoteMeetingType.None, so the result is false rather than an
		/// exception.
		/// </summary>
		public bool IsCallRemoteMeeting => (Call?.RemoteMeetingType ?? RemoteMeetingType.None) != RemoteMeetingType.None;
        
        public MSAuthEntryPoint MSAuthEntryPoint { get; private set; }

		/// <summary>
		/// Default texts for meeting, Engage, Teams and line buttons; the private setters mean only
		/// code inside this class can replace them.
		/// </summary>
		public string ScheduleMeetingLabel { get; private set; } = "Schedule Meeting";
		public string ScheduleEngageLabel { get; private set; } = "Schedule Engage Meeting";
		public string ScheduleMSTeamsLabel { get; private set; } = "Schedule Microsoft Teams Meeting";
		public string SwitchToEngageLabel { get; private set; } = "Switch to Engage Meeting";
		public string SwitchToMSTeamsLabel { get; private set; } = "Switch to Microsoft Teams Meeting";
		public string SwitchToEngageAlertTitleLabel { get; private set; } = "Schedule Engage Meeting?";
		public string SwitchToMSTeamsAlertTitleLabel { get; private set; } = "Schedule Microsoft Teams Meeting?";
		public string SwitchToEngageAlertLabel { get; private set; } = "This will remove your scheduled Microsoft Teams meeting.";
		public string SwitchToMSTeamsAlertLabel { get; private set; } = "This will remove your scheduled Engage meeting.";
		public string ScheduleLabel { get; private set; } = "Schedule";
		public string MeetNowLabel { get; private set; } = "Meet Now";
		public string AddExpenseLineLabel { get; private set; } = "Add Line";
		public string AddFollowupLineLabel { get; private set; } = "Add Line";

		/// <summary>
		/// Unlike the remote meeting checks above, this reads Call.id without a null check, so Call
		/// must be assigned before the property is read.
		/// </summary>
		public string CurrentCallId
		{
			get { return Call.id;  }
		}

		public string CurrentCallMobileId
		{
			// Also dereferences Call directly, so it has the same precondition as CurrentCallId.
			get { return Call.mobile_id__v; }
		}

		// Controller events
		public event EventHandler ClmCallKeyMessageRemoved;

        /// <summary>
        /// A public field, so callers add to and read this same set by reference; it feeds the mass
        /// detail check below.
        /// </summary>
        public HashSet<MProduct> RequireDiscussionProductsFromCLM = new HashSet<MProduct>();
        
        /// <summary>
        /// True only in mass detail mode with at least one product in the set; an empty set gives
        /// false whatever the mode.
        /// </summary>
        public bool CLMMassDetailWithRequireDiscussionProducts =>
            IsMassDetailMode && RequireDiscussionProductsFromCLM.Count() > 0;

		private List<VMMedicalInqFF> _vmMIFFs = new List<VMMedicalInqFF>();

		public VMMedicalInqFF DefaultVMMIFF { get { return _defaultVMMIFF; } }

		/// <summary>
		/// Returns the backing list itself, so additions made by a caller change the list this
		/// class holds.
		/// </summary>
		public List<VMMedicalInqFF> VMMIFFs
		{
			get
			{
				return _vmMIFFs;
			}
		}

		private VMMedicalInqFF _defaultVMMIFF = null;


		private string _defaultedLocationFromCA = null;
		private MAccount _defaultedLocationFromLocationSelector = null;
		public string DefaultLocationFromCA
		{
			get { 
                return _defaultedLocationFromCA;
			}
		}

		public MAccount DefaultLocationFromLocationSelector
		{
			get
			{
				return _defaultedLocationFromLocationSelector;
			}
		}

		private VMCallEntity _entity;
		public VMCallEntity Entity { get { return _entity; } }
		public MAccount Account { get; set; }

		/// <summary>
		/// Starts at the AddressNone sentinel, and the setter keeps it there instead of null, so
		/// readers can compare against AddressNone without null checks.
		/// </summary>
		private MAddress _callAddress = MAddress.AddressNone;
		public MAddress CallAddress
		{
			get { return _callAddress; }
			// Null becomes AddressNone first, so clearing the address and setting None behave the
			// same. Nothing happens unless the value differs by !=. After the change notification,
			// the state distributor status is recomputed before each location refreshes its state
			// distributor addresses and before the allowed and enabled flags are re-announced, so
			// those flags reflect the new address.
			set
			{
				if (value == null) {
					value = MAddress.AddressNone;
				}
				if (_callAddress != value) {
					_callAddress = value;
					RaisePropertyChanged("CallAddress");
					UpdateStateDistributorStatus();
					// Every location entity refreshes its state distributor addresses, because
					// which ones apply depends on the call address just set.
					foreach (var e in Locations) {
						e.UpdateStateDistribAddresses();
					}
					RaisePropertyChanged(nameof(IsStateDistribAddrAllowed));
					RaisePropertyChanged(nameof(IsStateDistribAddrEnabled));
					// When the new address no longer allows a state distributor address, the
					// stored one is reset to AddressNone so a stale value does not stay on the
					// call.
					if (IsStateDistribAddrAllowed == false) {
						UpdateStateDistribAddress(MAddress.AddressNone, false);
					}
					// The CDS indicator is updated only for the main call; in child call mode this
					// step is skipped.
					if (IsChildCallMode == false) {
						UpdateCdsIndicatorVisibility();
					}
				}
			}
		}

		private MAddress _shipToAddress = MAddress.AddressNone;
		public MAddress ShipToAddress {
			get { return _shipToAddress; }
			// Null is mapped to AddressNone. Change is detected with Equals rather than !=, unlike
			// CallAddress. While postInitForEditInProgress is set, the entity's ship-to fields are
			// not reinitialized from the call; otherwise _entity must already exist when this
			// setter runs.
			set {
				if (value == null) {
					value = MAddress.AddressNone;
				}
				if (_shipToAddress.Equals(value) == false) {
					_shipToAddress = value;
					RaisePropertyChanged("ShipToAddress");
					if (!postInitForEditInProgress)
					{
						_entity.InitZvodShipToAddrFields(Call);
					}
				}
			}
		}
		
		private bool _enableHVPromoRecipient = true;
		/// <summary>
		/// Defaults to true and raises a notification only when the value actually changes.
		/// </summary>
		public bool EnableHVPromoRecipient {
			get { return _enableHVPromoRecipient; }
			set
			{
				if (_enableHVPromoRecipient != value)
				{
					_enableHVPromoRecipient = value;
					RaisePropertyChanged("EnableHVPromoRecipient");
				}			
			}
		}

		public string HVPromoRecipientId {
			// Reads the account from the first HV promotion sample. With a null or empty
			// collection the result is String.Empty, not null.
			get {
				if (CallHVPromotions != null && CallHVPromotions.Count > 0) {
					return CallHVPromotions[0].Sample.account__v;
				}
				return String.Empty;
			}
			// Writes the same account to every HV promotion sample, which keeps them in step so
			// the getter can read the first one for all. The notification is raised once, after
			// the loop.
			set {
				foreach (CallSample cs in CallHVPromotions) {
					cs.Sample.account__v = value;
				}
				RaisePropertyChanged("HVPromoRecipientId");
			}
		}

		private MAccount _shipToLocation = MAccount.AccountNone;
		private VMCallEntity _shipToLocationEntity;
		public MAccount ShipToLocation
		{
			get { return _shipToLocation; }
			// Passing null and passing AccountNone differ. For example, with location X current,
			// setting null stores AccountNone, drops the entity and skips InitShipToAddresses.
			// Setting AccountNone directly stores it, drops the entity and still calls
			// InitShipToAddresses. No change by Equals means no work and no notification.
			set
			{
				bool isInitShipToAddresses = true;
				if (value == null) {
					value = MAccount.AccountNone;
					isInitShipToAddresses = false;
				}
				
				if (_shipToLocation.Equals(value) == false)
				{
					_shipToLocation = value;
					if (_shipToLocation == MAccount.AccountNone)
					{	
						_shipToLocationEntity = null;
					}
					else
					{
						// A non-None location gets its own call entity with this report as owner,
						// so ship-to addresses can be built from it.
						_shipToLocationEntity = new VMCallEntity(this, ShipToLocation, false, null);
					}
					if (isInitShipToAddresses) {
						InitShipToAddresses();
					}
					RaisePropertyChanged("ShipToLocation");
				}
			}
		}

		private MAddress _childCallModeAddress = MAddress.AddressNone;
		private ObservableCollection<MAddress> _addresses = new ObservableCollection<MAddress>();
		private ObservableCollection<MAddress> _shipToAddresses = new ObservableCollection<MAddress>();
		private ObservableCollection<MAccount> _shipToLocations = new ObservableCollection<MAccount>();
		private bool _IsSampleOptInConsentActive;
		/// <summary>
		/// Starts at the text "Invalid" until the opt-in status is set elsewhere.
		/// </summary>
		private string _SampleOptInStatus = "Invalid";

		/// <summary>
		/// Get-only, so the list instance is fixed for the report's lifetime and only its contents
		/// change.
		/// </summary>
		public List<CallProduct> IncludeNonFavoriteDetailProducts { get; } = new List<CallProduct>();

		public List<CallProduct> IncludeAllDetailProducts { get; } = new List<CallProduct>();

		private ObservableCollection<CallProduct> _detailProducts = new ObservableCollection<CallProduct>();

		private List<CallProduct> _sampleProducts = new List<CallProduct>();
		private List<CallProduct> _altSampleProducts = new List<CallProduct>();
		private List<CallProduct> _BRCProducts = new List<CallProduct>();
		private List<CallProduct> _hvPromoProducts = new List<CallProduct>();
		private List<CallProduct> _promoProducts = new List<CallProduct>();
		private List<CallProduct> _otherProducts = new List<CallProduct>();
		internal ISet<string> AllowedProdutsOnCall = new HashSet<string>();
		/// <summary>
		/// Public field sets, so other classes can read and change the same instances directly.
		/// </summary>
		public HashSet<string> DetailProductsInSignedCall = new HashSet<string>();
		internal HashSet<string> SampleProductsInSignedCall = new HashSet<string>();
		private IList<MAddress> _receivedByIdAddresses = new List<MAddress>();
		private ObservableCollection<CallSample> _callSamples = new ObservableCollection<CallSample>();
		private ObservableCollection<CallSample> _callAltSamples = new ObservableCollection<CallSample>();
		private ObservableCollection<CallSample> _callBRCSamples = new ObservableCollection<CallSample>();
		private ObservableCollection<CallSample> _callPromotions = new ObservableCollection<CallSample>();
		private ObservableCollection<CallSample> _callHVPromotions = new ObservableCollection<CallSample>();
		private ObservableCollection<CallSample> _callOtherSamples = new ObservableCollection<CallSample>();
		private RelayCommand<CallSample> _sampleDeleted;
		private bool _enableSampleSelect;

		/// <summary>
		/// The setter is private, so outside code can fill the collection but cannot swap it for
		/// another one.
		/// </summary>
		public BatchObservableCollection<CallDetail> CallDetails { get; private set; } = new BatchObservableCollection<CallDetail>();
		public ObservableCollection<VMCallObjectiveInCallReport> CallObjectives = new ObservableCollection<VMCallObjectiveInCallReport>();
		private ObservableCollection<VMKeyMessage> _keyMessages = new ObservableCollection<VMKeyMessage>();
		private List<VMKeyMessages> _groupedKeyMessages = new List<VMKeyMessages>();
		private ObservableCollection<CallKeyMessage> _callKeyMessages = new ObservableCollection<CallKeyMessage>();
		private ObservableCollection<VMGroupedCallKeyMessages> _callkeyMessagesGroups;
		public bool? _canEditCallKeyMessageVehicle;
		public bool? _canEditCallKeyMessageCustomVehicle;
		public bool? _canEditCallKeyMessageReaction;
		public bool? _canEditCallKeyMessageCustomReaction;

		private List<VMCallDiscussion> _callDiscussions = new List<VMCallDiscussion>();
		private List<VMMedicalDiscussion> _medicalDiscussions = new List<VMMedicalDiscussion>();
		private string _callDiscussionDefaultAccountTactic;
		public ObservableCollection<VMCallFollowup> CallFollowups = new ObservableCollection<VMCallFollowup>();
		private VMCallEntity _selectedLocation;

		private MAddress _receiverSampleAddr = MAddress.AddressNone;

		private List<LogicalKeyMessage> _CLMkeyMessages = new List<LogicalKeyMessage>();
		private ObservableCollection<CallKeyMessage> _callCLMKeyMessages = new ObservableCollection<CallKeyMessage>();
		private List<MCallClickstream> _callClickStreams = new List<MCallClickstream>();
		private ISet<string> _attendeeSpecificFieldNames = new HashSet<string>();

		/// <summary>
		/// Readonly, so the attendee collection is never replaced; bindings to it stay valid while
		/// attendees are added or removed.
		/// </summary>
		private readonly  ObservableCollection<VMCallEntity> _attendees = new ObservableCollection<VMCallEntity>();
		/// <summary>
		/// Internal field; holds a single attendee entity rather than a list.
		/// </summary>
		internal VMCallEntity RemovedAttendee;
        private ObservableCollection<VMCallAccountEntityInHub> _suggestedAccountAttendees = new ObservableCollection<VMCallAccountEntityInHub>();

		private VMCallTDDDWizard _businessLocationWizard;

		private ObservableCollection<VMCallEntity> _locations = new ObservableCollection<VMCallEntity>();

		// parentless HCPs for HCO account (list contains all, some or not distinct)
		private ICollection<MAccount> _affiliatedAccounts = new List<MAccount>();
		// contains both PD (primary) and NPD (non-primary) parents for each parentless HCP (Locations collection of VMCallEntities)
		private IDictionary<MAccount, SObject> _parentAccounts = new Dictionary<MAccount, SObject>();
		// NPD (non-primary) children belong to each parent account (call filters them by its own address ids)
		private IDictionary<MAccount, MChildAccount> _childAccounts = new Dictionary<MAccount, MChildAccount>();
		// ALL child accounts NPD+PD (for Swapping)
		private IDictionary<MAccount, MChildAccount> _childAccountsForSwap = new Dictionary<MAccount, MChildAccount>();

		private ObservableCollection<VMCallEntity> _availableReceivers = new ObservableCollection<VMCallEntity>();

		private VMCallEntity _sampleReceiver;
		private MAddress _stateDistribAddress = MAddress.AddressNone;

		/// <summary>
		/// Internal list that other code in the assembly can add calls to or read.
		/// </summary>
		internal List<MCall> RemovedCalls = new List<MCall>();	

		private ICommand _commandAddCommercialInsight;
		private ICommand _commandRemoveCommercialInsight;

		private List<PicklistEntry> _defaultReactions;
		private List<PicklistEntry> _defaultVehicles;
		private VMCallReportSamples _callDataSamples;
       
		private ObservableCollection<MAccountAuthorization> _supervisingdAccounts = new ObservableCollection<MAccountAuthorization>();
		/// <summary>
		/// Defaults to true.
		/// </summary>
		private bool _isSupervisingAccountRequired = true;

		private List<MCall> _childCalls = new List<MCall>();
		private List<String> _idsInChildCalls = new List<string>();
		private List<VMCallEntity> _availableSignees = new List<VMCallEntity>();
		public bool IsCallCreatedFromCLM;
		public bool IsCallLaunchedFromCLM;
		internal HashSet<VMField> ChildVMFields = new HashSet<VMField>();

		RelayCommand _commandcancel__v;
		RelayCommand _addline_new_task_command;

		private ObservableCollection<VMFollowup> _followUps = new ObservableCollection<VMFollowup>();
		RelayCommand _addline_new_call_expense_command;
		private ObservableCollection<VMCallExpense> _expenses = new ObservableCollection<VMCallExpense>();
		/// <summary>
		/// Get-only, so the multi-expense collection instance cannot be replaced, only its items.
		/// </summary>
		public ObservableCollection<VMCallMultiExpense> MultiExpenses { get; } = new ObservableCollection<VMCallMultiExpense>();
		private SeltaVo.Service.CallMultiExpenseMode? _multiExpenseMode;
		RelayCommand _addMultiExpenseCommand;

		internal bool EnableSamplesOnSave;

		private int _maxSamplesAllowed;

		/// <summary>
		/// VaultSettings(loaded from Vault): BYPASS_VALIDATION_SAMPLE_CARD_IS_NEGATIVE
		/// </summary>
		private bool _bypassLicenseExpDate;

		/// <summary>
		/// VaultSettings(loaded from Vault): PREVENT_CALL_SIGN_WITH_NEGATIVE_SAMPLES
		/// </summary>
		private bool _isPreventNegSampleEnabled;

		/// <summary>
		/// DefaultSettings: USE_SAMPLE_CARD_LICENSE_CHECK
		/// </summary>
		internal bool EnableSampleCardLicenseCheck;
		
		/// <summary>
		/// VaultSettings(loaded from Vault): ENABLE_MY_SCHEDULE_ADDRESS_DEFAULTING
		/// </summary>
		internal  bool EnableMyScheduleCallLocation;
		/// <summary>
		/// VaultSettings(loaded from Vault): ENABLE_CALL_LOCATION_NONE
		/// </summary>
		internal  bool DisableCallLocationNone;
		internal VMField CardReasonVMField;
		internal bool DisableSignButton;
 		internal bool DualLicenseCheck;

 		/// <summary>
		/// VaultSettings(loaded from Vault): ena_sample_receipt_message__v
		/// </summary>
		public string MsgLotLabel;
		/// <summary>
		/// VaultSettings(loaded from Vault): ena_sample_received_by_message__v
		/// </summary>
		public string MsgDistributedBy;
		/// <summary>
		/// VaultSettings(loaded from Vault): ena_sample_rcv_ship_to_loc_logic__v
		/// </summary>
		public bool ShowDistributedBy;
		/// <summary>
		/// DefaultSettings: ENABLE_SAMPLES_ON_SIGN_SAVE
		/// </summary>
		internal bool EnableSamplesOnSignSave;
		/// <summary>
		/// VaultSettings(loaded from Vault): give_samples_back_date__v
		/// </summary>
		private string _msgBackDate;
		/// <summary>
		/// DefaultSettings: ENABLE_SHIP_TO_DEA_ADDRESS
		/// </summary>
		internal bool UseShipToDEAAddress;
		/// <summary>
		/// VaultSettings(loaded from Vault): ena_clm_after_signature__v
		/// </summary>
		public bool EnableClmAfterSign;
		/// <summary>
		/// VaultSettings(loaded from Vault): ena_supervising_physician__v
		/// </summary>
		public bool EnableSupvisingPhysician;
        internal  int DetailDiscussionSetting;
		
		private bool _isMultiExpenseInViewMode;
        private MMultiChannelActivity _multiChannelActivity;
		private bool _isScheduling;
		private bool _hasUserAttemptedMSGraphAuth;
        /// <summary>
        /// Starts as the NoOp command, and the sign command also starts as its NoOp, so neither is
        /// null before real commands are assigned.
        /// </summary>
        private VMCommand _launchMediaCmdVM=VMCommand.NoOp;
		private VMCommand<Button, Unit> _signCmdVM = VMCommand<Button,Unit>.NoOp;

		/// <summary>
		/// Public and defaults to true, so remote meeting actions are on for call save unless a
		/// caller sets it to false.
		/// </summary>
		public bool PerformRemoteMeetingActionsOnCallSave { get; set; } = true;

        // Relay commands
        RelayCommand<VMCallRelatedOrder> _commandOpenRelatedOrder;
		private ObservableCollection<VMCallRelatedOrder> _relatedOrders = new ObservableCollection<VMCallRelatedOrder>();
		private bool _isSignEnabled = false;

        private ICommand _commandScheduleMSTeams;
        private ICommand _commandMeetNowMSTeams;
        private ICommand _commandSwitchToEngage;
        private ICommand _commandSwitchToMSTeams;
        /// <summary>
        /// Names of call fields, written with collection expression syntax; readonly fixes the list
        /// reference, not its contents.
        /// </summary>
        private readonly List<string> AsyncSignatureLockFields = ["record_type__v", "account__v", "address__v", "call_datetime__v",
	        "call_date__v", "sample_card__v", "sample_send_card__v", "supervising_physician__v","ship_to_location__v"];
        /// <summary>
        /// Holds two names, address__v and record_type__v, that also appear in the longer list
        /// above.
        /// </summary>
        private readonly List<string> AsyncSignatureLockFieldsForParent = ["address__v", "record_type__v"];

        /// <summary>
        /// Flag to not rebuild attendees while opening existing call review for editing
        /// </summary>
        private bool postInitForEditInProgress;
        private List<ValidationRule> _sampleRules;
        /// <summary>
        /// The Lazy wrapper delays creating the remote signature view model, and resolving its two
        /// services through the locator, until Value is first read. The default Lazy mode builds
        /// the value once even if several threads read it together. Each report has its own
        /// instance because the field is not static.
        /// </summary>
        public readonly Lazy<VMRemoteSignature> VmRemoteSignature = new Lazy<VMRemoteSignature>(() =>
        {
            return new VMRemoteSignature(new RemoteSignatureController(CommonServiceLocator.ServiceLocator.Current.GetInstance<ICrmDesktopRemoteSignatureService>(), CommonServiceLocator.ServiceLocator.Current.GetInstance<SeltaVo.Service.RemoteMeeing.IRemoteMeetingServiceAPI>(), string.Empty));
        });
		
        /// <summary>
        /// Constant key, so the name is spelled the same in every place that passes or reads the
        /// selected email info.
        /// </summary>
        private const string SELECTED_EMAIL_INFO_PARAM = "SelectedEmailInfo";

        private AccountEmailInfo _AccountEmailInfo;

        private RelayCommand _ShowManageEmailPopupCommand;
        private RelayCommand<EmailInfo> _EmailSelectedCommand;
        private RelayCommand<FrameworkElement> _showEmailFlyout;

        private FrameworkElement _receiptSelection;
        private EmailInfo _selectedEmailInfo;
        private bool _isRemoteMeetingScheduledWithAttendees;
        internal string _prevRemoteUserContactError;
        internal string _prevRemoteNewAccountError;
        private IDataService _remoteMeetingSvc;
        private IScheduleRemoteMeetingUtils _remoteMeetingUtils;
        private VMRemoteMeeting _remoteMeetingVM;
        private IRemoteClmService _remoteClmService;
		/// <summary>
		/// Get-only batch collections; the instances stay fixed while their items are replaced.
		/// </summary>
		public BatchObservableCollection<VMCommercialInsight> CommercialInsights { get; } = new BatchObservableCollection<VMCommercialInsight>();
		public BatchObservableCollection<TortenexPicklistEntry> CommercialInsightAccountPicklistEntries { get; } = new BatchObservableCollection<TortenexPicklistEntry>();
        /// <summary>
        /// Nullable, so besides true and false it can hold null when no value has been stored.
        /// </summary>
        private bool? _callDocumentedInterestsEnabled;
		public BatchObservableCollection<VMCallDocumentedInterest> DocumentedInterests { get; } = new BatchObservableCollection<VMCallDocumentedInterest>();

		/// <summary>
		/// A collection of all scientific interests obtained via the scientific interest query. (may include active or inactive interests)
		/// </summary>
		private ObservableCollection<MScientificInterest> _scientificInterests = new ObservableCollection<MScientificInterest>();

		/// <summary>
		/// A collection of only active scientific interests obtained via the scientific interest query.
		/// </summary>
		public ObservableCollection<MScientificInterest> ActiveScientificInterests { get; } = new ObservableCollection<MScientificInterest>();

		private bool _canCreateDocumentedInterest;
		private VMCallActionItems _vmCallActionItems;
        /// <summary>
        /// Nullable like the documented interests flag: null is a third state besides true and
        /// false.
        /// </summary>
        private bool? _callActionItemsEnabled;

		private bool? _stateDistributorStatus;  // null - Unknown / Undefined

		private ICallReportStateDistributorStatusUtils _stateDistributorStatusUtils;
		/// <summary>
		/// Nullable flag; the separate _showCdsIndicator field holds the plain visibility value.
		/// </summary>
		private bool? _cdsIndicatorOnLayout;
		private bool _showCdsIndicator;

    	private IList<MMySetupProduct> _mySetupProducts;

    	private VMCallSampling _callSampling;

        public VMCallReport()
        {
            // Async save is turned on for every report built through this constructor, before
            // anything else runs.
            UsesAsyncSave = true;
            // Extends the inherited clone lists with the call-specific fields to keep and to
            // ignore.
            CloneFieldsToKeep.AddAll(CallCloneFieldsToKeep);
            CloneIgnoreFields.AddAll(CallCloneIgnoreFields);
            // The CLM service is resolved here instead of lazily because the subscription on the
            // next line needs it at once.
            _remoteClmService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IRemoteClmService>();
            // OnRemoteClmSessionOpen runs for each value the observable emits. The subscription is
            // passed to AddRxDisposable so it is tracked with the report's other reactive
            // disposables rather than left to run on its own.
            AddRxDisposable(_remoteClmService.IsRemoteClmSessionOpenObservable.Subscribe(OnRemoteClmSessionOpen));
        }

		private MObjectType _MSTeamsRecordType;
		private ICallReportMedicalDiscussionRequiredValidator _medicalDiscussionRequiredValidator;

    }
}
